using System.Collections;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The corrupted fruit tree's root: it grows out, rolls between obstacles in alternating
/// directions until attackDuration ends, then hides and hands control back to the tree. The tree
/// only shoots through its flowers while the root is fully out (neither growing nor hiding).
/// </summary>
public class FruitTreeRoot_Corrupted : MonoBehaviour
{
    private const string GROW_TRIGG_KEY = "Grow";
    private const string HIDE_TRIGG_KEY = "Hide";
    private const string ROLL_RIGHT_TRIGG_KEY = "RollRight";
    private const string ROLL_LEFT_TRIGG_KEY = "RollLeft";

    public FruitTreeBehaviour_Corrupted parentFruitTree;

    public int speed = 100;
    public float timeBetweenRolls = 1f;
    public float attackDuration = 15f;
    public AnimationCurve normalCurve;

    [HideInInspector] public bool growing;
    [HideInInspector] public bool hiding;
    [HideInInspector] public Vector2 projectileDirection;
    [HideInInspector] public GameObject projectileOwner;

    private Animator rootAnimator;
    private LayerMask mask;
    private bool movingLeft;
    private float currentAttackDuration;

    /// <summary>
    /// The tree reuses this object by toggling it, so every activation starts a new attack.
    /// </summary>
    private void OnEnable()
    {
        rootAnimator = GetComponent<Animator>();
        if (parentFruitTree == null)
        {
            parentFruitTree = GetComponentInParent<FruitTreeBehaviour_Corrupted>();
        }
        projectileOwner = parentFruitTree ? parentFruitTree.gameObject : null;
        mask = 1 << LayerMask.NameToLayer("LevelBoundary") | 1 << LayerMask.NameToLayer("RisenObstacle") | 1 << LayerMask.NameToLayer("EnemyBoundary");
        growing = true;
        hiding = false;
        currentAttackDuration = attackDuration;
        if (rootAnimator)
        {
            rootAnimator.SetTrigger(GROW_TRIGG_KEY);
        }
        MasterAudio.PlaySound("fruittree_branch_grow");
    }

    private void Update()
    {
        if (growing || hiding)
        {
            return;
        }

        currentAttackDuration -= Time.deltaTime;
        if (currentAttackDuration <= 0)
        {
            StopAttack();
        }
    }

    /// <summary>
    /// Each roll reverses the last one; the box cast finds the obstacle the root stops short of.
    /// </summary>
    private void Roll()
    {
        movingLeft = !movingLeft;
        projectileDirection = movingLeft ? Vector2.left : Vector2.right;
        if (rootAnimator)
        {
            rootAnimator.SetTrigger(movingLeft ? ROLL_LEFT_TRIGG_KEY : ROLL_RIGHT_TRIGG_KEY);
        }

        float width = 36;
        RaycastHit2D hit = Physics2D.BoxCast(transform.position, Vector2.one * width, 0, projectileDirection, 1000, mask);
        transform.DOKill();
        if (hit.collider == null)
        {
            StopProjectile();
            return;
        }

        Vector2 offset = hit.point - (Vector2)transform.position;
        Vector2 destination = (offset.magnitude - width) * offset.normalized + (Vector2)transform.position;
        MasterAudio.PlaySound("fruittree_branch_attack_corrupted");
        transform.DOMove(destination, offset.magnitude / speed, false).SetEase(normalCurve).SetUpdate(false).OnComplete(StopProjectile);
    }

    private void StopProjectile()
    {
        MasterAudio.StopAllOfSound("fruittree_branch_attack_corrupted");
        transform.DOKill();
        if (currentAttackDuration > 0 && !hiding && gameObject.activeInHierarchy)
        {
            StartCoroutine(WaitAndRollAgain());
        }
    }

    private IEnumerator WaitAndRollAgain()
    {
        yield return new WaitForSeconds(timeBetweenRolls);
        if (!hiding)
        {
            Roll();
        }
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (projectileOwner && (other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("Shield")))
        {
            projectileOwner.GetComponent<FruitTreeBehaviour_Corrupted>().AttackHit(other.gameObject);
        }
    }

    /// <summary>
    /// Stops rolling and hides; HideComplete gives the turn back to the tree.
    /// </summary>
    public void StopAttack()
    {
        if (hiding)
        {
            return;
        }

        hiding = true;
        StopAllCoroutines();
        StopProjectile();
        MasterAudio.PlaySound("fruittree_branch_ungrow");
        if (rootAnimator)
        {
            rootAnimator.SetTrigger(HIDE_TRIGG_KEY);
        }
    }

    #region Animation

    public void GrowComplete()
    {
        if (growing)
        {
            growing = false;
            Roll();
        }
    }

    public void HideComplete()
    {
        transform.DOKill();
        hiding = false;
        if (parentFruitTree)
        {
            parentFruitTree.QuitRootAttack();
        }
        gameObject.SetActive(false);
    }

    #endregion
}
