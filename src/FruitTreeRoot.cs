/*
 * Drives the root that a fruit tree sends rolling from side to side during its root attack.
 * Activation resets the attack timer, and GrowComplete then starts the first roll through
 * SetDirection and StartMove. Each roll tweens to just short of the next obstacle. When a roll
 * ends, StopProjectile waits timeBetweenRolls and rolls the other way. This repeats until
 * currentAttackDuration runs out in Update, which calls StopAttack to play the hide animation.
 * HideComplete then tells parentFruitTree to end its attack, moves the root back to its local
 * origin and deactivates it.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class FruitTreeRoot : MonoBehaviour
{
    private const string GROW_TRIGG_KEY = "Grow";
    private const string HIDE_TRIGG_KEY = "Hide";
    private const string ROLL_RIGHT_TRIGG_KEY = "RollRight";
    private const string ROLL_LEFT_TRIGG_KEY = "RollLeft";

    public float checkAngle = 45f;

    public FruitTreeBehaviour parentFruitTree;

    public ParticleSystem dustParticleSystem;
    
    
    public int speed = 100;

    public float colliderDistace;

    [Header("Rumble settings")]
    public float rumbleStrength;
    public float rumbleDuration;
    public Vector2 rumbleDir;
    public float curvePercentageForRumble;
    public float curvePercentageForInitialRumble;

    
    [Header("Curves")]
    public AnimationCurve normalCurve;
    public AnimationCurve initialCurve;

    [Header("AttackParameters")]
    public float timeBetweenRolls = 1f;

    public float attackDuration = 15f;

    [HideInInspector] public Vector2 projectileDirection;

    [HideInInspector] public GameObject projectileOwner;

    private Animator rootAnimator;

    private Rigidbody2D body;

    private LayerMask mask;

    private RaycastHit2D hit;

    private bool growing;

    private bool movingLeft;

    private bool movingRight;

    private float currentAttackDuration;

    private bool firstMovePending;

    private bool executingFirstMove;

    private Tweener currentTween;
    
    private bool rumbleFired;

    private void Start()
    {
        // The owner is the parent object; collisions are routed to its FruitTreeBehaviour.
        projectileOwner = transform.parent.gameObject;
        rootAnimator = GetComponent<Animator>();
        if (body == null)
        {
            body = gameObject.GetComponent<Rigidbody2D>();
        }
    }

    /// <summary>
    /// Resets per-attack state on every activation. movingLeft and movingRight are kept, so the
    /// first roll of a new attack goes opposite to the last roll of the previous one.
    /// </summary>
    private void OnEnable()
    {
        rootAnimator = GetComponent<Animator>();
        growing = true;
        currentAttackDuration = attackDuration;
        firstMovePending = true;
        executingFirstMove = true;
        MasterAudio.PlaySound("fruittree_branch_grow");
    }

    public void SetDirection()
    {
        // Each roll goes opposite to the last one; a coin flip decides only when there is no
        // previous direction.
        bool rollRight = false;
        if (movingLeft)
        {
            rollRight = true;
        }
        else if (movingRight)
        {
            rollRight = false;
        }
        else if (Random.value > 0.5)
        {
            rollRight = true;
        }
        else
        {
            rollRight = false;
        }

        // velocityX is a struct copy of the module's x curve, so the change takes effect only when
        // it is written back below. Dust drifts against the roll: negative x when rolling right,
        // positive when rolling left.
        var velocityOverLifetime = dustParticleSystem.velocityOverLifetime;
        var velocityX = dustParticleSystem.velocityOverLifetime.x;

        if (rollRight)
        {
            movingLeft = false;
            movingRight = true;
            projectileDirection = new Vector3(1,0,0).normalized;
            rootAnimator.SetTrigger(ROLL_RIGHT_TRIGG_KEY);
            velocityX.constant = -Mathf.Abs(velocityX.constant);
        }
        else
        {
            movingRight = false;
            movingLeft = true;
            projectileDirection = new Vector3(-1,0,0).normalized;
            rootAnimator.SetTrigger(ROLL_LEFT_TRIGG_KEY);
            velocityX.constant = Mathf.Abs(velocityX.constant);
        }

        velocityOverLifetime.x = velocityX;
        StartMove();
    }

    public void StartMove()
    {
        mask = 1 << LayerMask.NameToLayer("LevelBoundary") | 1 << LayerMask.NameToLayer("RisenObstacle") | 1 << LayerMask.NameToLayer("EnemyBoundary");
        // Allows one rumble per roll; Update sets the flag once the rumble fires.
        rumbleFired = false;
        currentTween = MoveTowards(projectileDirection).OnComplete(StopProjectile);
        MasterAudio.PlaySound("fruittree_branch_attack");
    }

    /// <summary>
    /// Uses a 36-unit box and moves only while attack time remains. The first roll uses
    /// initialCurve and clears firstMovePending. Later rolls use normalCurve and clear
    /// executingFirstMove, which stays true for the whole first roll. Example at the default speed
    /// of 100: a hit 236 units away gives a target 200 units away and a 2.36 s tween.
    /// </summary>
    private Tweener MoveTowards(Vector2 _direction)
    {
        projectileDirection = _direction;
        float width = 36;
        hit = Physics2D.BoxCast(transform.position, Vector2.one * width, 0,
            projectileDirection, 1000, mask);

        transform.DOKill();
        if ((hit.collider != null && currentAttackDuration > 0))
        {
            Vector2 _dirWidthOffset = (hit.point) - (Vector2)transform.position;
            _dirWidthOffset =
                (_dirWidthOffset.magnitude - width) * _dirWidthOffset.normalized + (Vector2)transform.position;
            if (firstMovePending)
            {
                firstMovePending = false;
                return transform
                    .DOMove(_dirWidthOffset,
                        Vector2.Distance(transform.position, hit.point) / speed, false).SetEase(initialCurve).SetUpdate(false);
            }

            executingFirstMove = false;
            return transform
                .DOMove(_dirWidthOffset,
                    Vector2.Distance(transform.position, hit.point) / speed, false).SetEase(normalCurve).SetUpdate(false);
        }

        // Reached with no obstacle or no time left. StopProjectile schedules no further roll once
        // the duration is over.
        StopProjectile();
        return null;
    }

    public void Update()
    {
        // Rumble, vibration and the hit sound fire once per roll, when tween progress passes
        // curvePercentageForInitialRumble on the first roll or curvePercentageForRumble on later
        // ones. Example: a threshold of 0.8 on a 2 s roll fires after about 1.6 s.
        if ((this.currentTween != null && this.currentTween.ElapsedPercentage(true) > curvePercentageForRumble && !executingFirstMove && !rumbleFired)
            ||
            (this.currentTween != null && this.currentTween.ElapsedPercentage(true) > curvePercentageForInitialRumble && executingFirstMove && !rumbleFired)
            )
        {
            MasterAudio.StopAllOfSound("fruittree_branch_attack");
            CameraManager.Instance.Rumble(rumbleDuration, rumbleStrength, rumbleDir);
            DoRootAttackVibrationFromAnimation();
            MasterAudio.PlaySound("fruittree_branch_hit");
            rumbleFired = true;
        }
        // When the duration ends, StopAttack is called once; OnEnable resets the duration.
        if (currentAttackDuration > 0)
        {
            currentAttackDuration -= Time.deltaTime;
            if (currentAttackDuration <= 0)
            {
                StopAttack();
            }
        }
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("Shield"))
        {
            projectileOwner.GetComponent<FruitTreeBehaviour>().AttackHit(other.gameObject);
        }
    }


    /// <summary>
    /// Runs as each tween's OnComplete and from StopAttack. It schedules another roll only while
    /// currentAttackDuration is above zero.
    /// </summary>
    public void StopProjectile()
    {
        MasterAudio.StopAllOfSound("fruittree_branch_attack");
        transform.DOKill();
        if (body != null)
        {
            body.velocity = Vector2.zero;
        }

        if (currentAttackDuration > 0)
        {
            StartCoroutine(WaitAndMoveAgain());
        }
    }

    /// <summary>
    /// Also called by FruitTreeBehaviour when the player leaves the room or the tree dies. The hide
    /// trigger leads to HideComplete.
    /// </summary>
    public void StopAttack()
    {
        StopProjectile();
        MasterAudio.PlaySound("fruittree_branch_ungrow");
        rootAnimator.SetTrigger(HIDE_TRIGG_KEY);
    }

    private IEnumerator WaitAndMoveAgain()
    {
        yield return new WaitForSeconds(timeBetweenRolls);
        SetDirection();
    }

    #region Animation

    /// <summary>
    /// Guarded by growing, so only the first call after each activation freezes Y movement and
    /// rotation and starts rolling. From then on the root moves only horizontally.
    /// </summary>
    public void GrowComplete()
    {
        if (growing)
        {
            GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation;
            growing = false;
            SetDirection();
        }
    }

    /// <summary>
    /// Acts only after growing has finished, and ends the tree's root attack before deactivating
    /// the root.
    /// </summary>
    public void HideComplete()
    {
        if (!growing)
        {
            transform.DOKill();
            StopCoroutine(WaitAndMoveAgain());

            parentFruitTree.QuitRootAttack();
            this.transform.localPosition = new Vector3(0, 0, this.transform.localPosition.z);
            gameObject.SetActive(false);
        }
    }

    #endregion

    #region SFX

    public void PlayLeafMoveSound()
    {
    }

    public void StopLeafMoveSound()
    {
    }

    public void PlayLeafBreakSound()
    {
    }

    #endregion

    #region Vibrations

    public void DoRootAttackVibrationFromAnimation()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(
            Constants.GetFloat("fruitTreeRootAttacksVibrationIntensity"),
            Constants.GetFloat("fruitTreeRootAttacksVibrationDuration"));
    }

    #endregion
}
