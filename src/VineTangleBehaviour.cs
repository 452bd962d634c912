/*
 * Grows a vine tip from its spawn point toward the hero, holds it there, turns it venomous and
 * pulls it back before returning the object to the pool. OnEnable starts ChooseDirectionToGrow,
 * which raycasts toward the hero for an end point and tweens the tip a short first distance.
 * OnFirstMoveCompleted then sends the tip on to the ray hit and the two control transforms to
 * random offsets, and MoveComplete starts Life once. Tweens started by this class's movement
 * methods are kept in mTweens, so Confussion, EndConfussion and Disable can pause, resume or kill
 * them together.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class VineTangleBehaviour : MonoBehaviour
{
    public float waitBetweenFirstAndsecondMove = 5;
    public AnimationCurve exitMovementCurve;
    public int speed = 150;
    
    public Color venomousTintFirstPhase;
    public Color venomousTintSecondPhase;
    public float curveHorizontalIntensity;
    public float curveVerticalIntensity;
    public float lifetime;
    public float maxCurveFactor;
    public float minCurveFactor;
    public int firstMoveDistance = 25;

    /// <summary>
    /// Point where the ray toward the hero hit an obstacle or boundary; the tip's second move ends
    /// here.
    /// </summary>
    private Vector3 finalPos;
    private ItemStack stolenItem;
    public new MeshRenderer renderer;
    public ParticleSystem vineParticleSystem;
    public VineFlowerBehaviour parentVine;
    public Transform endPoint;
    public Transform controlEnd;
    public Transform controlBegin;
    private bool venomous;

    private Vector3 finalEndContolPos;
    private Vector3 finalBeginControlPos;

    private Color tintColor;
    private List<Tween> mTweens;
    /// <summary>
    /// Handle of the running Life coroutine; null means it hasn't started, which lets MoveComplete
    /// start it only once and lets Disable stop it.
    /// </summary>
    private Coroutine myLife;
    /// <summary>
    /// World distance: if the tip touches the player farther than this from the hero, the stolen
    /// item starts at the hero instead of at the tip.
    /// </summary>
    private int distanceToAppearInHeroPosition = 5;

    private void Awake()
    {
        mTweens = new List<Tween>();
        controlBegin.localPosition = Vector3.zero;
        controlEnd.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Runs on each activation from the pool: it snaps the tip back to the root and resets the
    /// venom state and tint before growing again.
    /// </summary>
    void OnEnable()
    {
        endPoint.transform.position = transform.position;
        StartCoroutine(ChooseDirectionToGrow());
        venomous = false;
        myLife = null;
        renderer.material.SetColor("_Color", venomousTintFirstPhase);
        tintColor = venomousTintFirstPhase;
    }

    public IEnumerator ChooseDirectionToGrow()
    {
        LayerMask layer = (1 << LayerMask.NameToLayer("RisenObstacle")) |
                          (1 << LayerMask.NameToLayer("LevelBoundary"))|
                          (1 << LayerMask.NameToLayer("EnemyBoundary"));
        RaycastHit2D hitStuff;
        do
        {
            // Waits a frame before each cast. A hit point of exactly the world origin is treated
            // as no hit, so the cast repeats every frame until it returns a point elsewhere.
            yield return null;
            hitStuff = Physics2D.Raycast(transform.position,
                (HeroMerchant.Instance.transform.position - transform.position).normalized,
                DungeonManager.Instance.currentDungeonRoom.GetRoomBounds().width * 10,layer);
            finalPos = hitStuff.point;
        } while (hitStuff.point == Vector2.zero);
        // The first move covers firstMoveDistance units straight toward the hero; with speed 150
        // and distance 25 it lasts 25 / 150 ≈ 0.17 s.
        Vector3 firstMovePos = transform.position +
                               (HeroMerchant.Instance.transform.position - transform.position).normalized *
                               (firstMoveDistance);
        mTweens.Add(endPoint.transform
            .DOMove(firstMovePos, Vector3.Distance(firstMovePos, transform.position) / speed).OnComplete(OnFirstMoveCompleted)
            .SetUpdate(true).SetEase(Ease.Linear));
        vineParticleSystem.transform.rotation = new Quaternion(0, 0, 0, 0);
        // Vector2.Angle is unsigned, so the sign chooses the turn: a target to the left gives a
        // positive z rotation, which turns the up axis toward -x.
        var sign = firstMovePos.x < transform.position.x ? 1 : -1;
        Vector3 growthDir = (firstMovePos - transform.position).normalized;
        vineParticleSystem.transform.Rotate(new Vector3(0, 0,
            Vector2.Angle(Vector2.up,
                (firstMovePos - transform.position).normalized) * sign));

        // The begin control is pushed forward along the growth direction and the end control
        // backward. Each shift is a random share of (maxCurveFactor - minCurveFactor), times the
        // intensity.
        finalBeginControlPos = controlBegin.transform.position + curveHorizontalIntensity * growthDir *
                               (Random.value * (maxCurveFactor - minCurveFactor));
        finalEndContolPos = controlEnd.transform.position - curveHorizontalIntensity * growthDir *
                            (Random.value * (maxCurveFactor - minCurveFactor));
        
        // (y, -x) is the growth direction turned 90 degrees clockwise. The two controls are then
        // shifted to opposite sides of it, which bends the vine sideways.
        Vector3 orientedNonNormalized = new Vector3(growthDir.y, -growthDir.x, growthDir.z);
        Vector3 perpendicular = orientedNonNormalized.normalized;
        finalBeginControlPos += curveVerticalIntensity * perpendicular *
                         (Random.value * (maxCurveFactor - minCurveFactor));
        finalEndContolPos -= curveVerticalIntensity * perpendicular *
                         (Random.value * (maxCurveFactor - minCurveFactor));
        
        yield return null;
        GetComponent<MeshRenderer>().enabled = true;
    }

    /// <summary>
    /// Pauses only tweens still running; EndConfussion resumes the same ones, so finished tweens
    /// are not restarted.
    /// </summary>
    public void Confussion()
    {
        foreach (var tween in mTweens)
        {
            if (!tween.IsComplete())
            {
                tween.Pause();
            }
        }
    }

    public void EndConfussion()
    {
        foreach (var tween in mTweens)
        {
            if (!tween.IsComplete())
            {
                tween.Play();
            }
        }
    }

    /// <summary>
    /// Reached both from the end of the second move and from a player hit; the null check keeps
    /// Life from running twice.
    /// </summary>
    void MoveComplete()
    {
        if (myLife == null)
        {
            myLife = StartCoroutine(Life());
        }
    }

    private void OnFirstMoveCompleted()
    {
        // The tip waits waitBetweenFirstAndsecondMove seconds, then moves at half speed along
        // exitMovementCurve. The control moves start at once, and their duration comes from the
        // hero's distance to the tip.
        mTweens.Add(endPoint.transform.DOMove(finalPos, Vector3.Distance(finalPos, endPoint.transform.position) / (speed/2))
            .OnComplete(MoveComplete).SetUpdate(true).SetEase(exitMovementCurve).SetDelay(waitBetweenFirstAndsecondMove));
        mTweens.Add(controlBegin.transform.DOMove(finalBeginControlPos,
            Vector3.Distance(HeroMerchant.Instance.transform.position, endPoint.transform.position) / (speed/2)));
        mTweens.Add(controlEnd.transform.DOMove(finalEndContolPos,
            Vector3.Distance(HeroMerchant.Instance.transform.position, endPoint.transform.position) / (speed/2)));
    }

    void OnRetreatCompleted()
    {
        DungeonManager.Instance.poolManager.ReturnObject(gameObject);
    }

    /// <summary>
    /// Example timeline with lifetime 8: the tip waits 4 s, then turns venomous with particles,
    /// sound and a tint change. It waits 2 s more, then retreats to the parent, and the object
    /// returns to the pool when it arrives.
    /// </summary>
    IEnumerator Life()
    {
        yield return new WaitForSeconds(lifetime / 2);
        vineParticleSystem.Play();
        StartCoroutine(UpdateVineColorProgressively());

        venomous = true;
        MasterAudio.PlaySound("vineflower_poison");
        yield return new WaitForSeconds(lifetime / 4);
        mTweens.Add(endPoint.transform.DOMove(parentVine.transform.position,
                Vector3.Distance(endPoint.transform.position, parentVine.transform.position) / (speed/2))
            .OnComplete(OnRetreatCompleted).SetUpdate(true).SetEase(Ease.Linear));
        mTweens.Add(controlBegin.transform
            .DOLocalMove(Vector3.zero,
                Vector3.Distance(endPoint.transform.position, parentVine.transform.position) / (speed/2)));
        mTweens.Add(controlEnd.transform
            .DOLocalMove(Vector3.zero,
                Vector3.Distance(endPoint.transform.position, parentVine.transform.position) / (speed/2)));
    }

    /// <summary>
    /// Pushes the tweened colour into the material every frame, because DOTween only changes the
    /// tintColor field.
    /// </summary>
    IEnumerator UpdateVineColorProgressively()
    {
        DOTween.To(() => tintColor, x => tintColor = x, venomousTintSecondPhase, 0.15f)
            .OnComplete(StopColorChangeCoroutine);
        while (true)
        {
            yield return null;
            renderer.material.SetColor("_Color", tintColor);
        }
    }
    private void StopColorChangeCoroutine()
    {
        StopCoroutine(UpdateVineColorProgressively());
    }

    /// <summary>
    /// Returns the object to the pool first, then stops Life and kills every tracked tween so
    /// nothing keeps moving the pooled object. Finally it tells the parent the vine is hidden and
    /// resets the controls as Awake does.
    /// </summary>
    public void Disable()
    {
        OnRetreatCompleted();
        if (myLife != null)
        {
            StopCoroutine(myLife);
        }

        foreach (var item in mTweens)
        {
            item.Kill();
        }

        mTweens.Clear();
        parentVine.VineHidden();
        GetComponent<MeshRenderer>().enabled = false;
        controlBegin.localPosition = Vector3.zero;
        controlEnd.localPosition = Vector3.zero;
    }

    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            parentVine.AttackHit(collision.gameObject, venomous);
            endPoint.transform.DOKill();
            // The item comes from the hero's inventory. When none is returned, the vine only
            // reports the hit and starts Life.
            stolenItem = HeroMerchant.Instance.heroMerchantInventory.GetRandomItemFromWill(true, true);
            transform.DOKill();
            if (stolenItem != null)
            {
                stolenItem.ShowArt();
                stolenItem.pickOnWalk.CanPick = false;
                Vector3 origin = parentVine.transform.position;
                Vector3 end = endPoint.transform.position;
                float theSpeed = speed / 2f;

                // If the tip is more than distanceToAppearInHeroPosition from the hero, the item
                // appears at the hero and flies from there; otherwise it starts at the tip. Either
                // way it travels at half speed to the parent.
                if (Vector3.Distance(HeroMerchant.Instance.transform.position, end) >
                    distanceToAppearInHeroPosition)
                {
                    stolenItem.transform.position = HeroMerchant.Instance.transform.position;
                    mTweens.Add(stolenItem.transform.DOMove(origin, Vector3.Distance(origin, stolenItem.transform.position) / theSpeed)
                        .SetUpdate(true));
                }
                else
                {
                    stolenItem.transform.position = end;
                    mTweens.Add(stolenItem.transform.DOMove(origin, Vector3.Distance(origin, end) / theSpeed)
                        .SetUpdate(true)); 
                }

                // Tip and controls are pulled back to the parent over the tip-to-parent distance
                // at half speed, trailing the item.
                mTweens.Add(endPoint.transform.DOMove(origin, Vector3.Distance(origin, end) / theSpeed)
                    .SetUpdate(true));
                mTweens.Add(controlBegin.transform
                    .DOLocalMove(Vector3.zero, Vector3.Distance(origin, end) / theSpeed));
                mTweens.Add(controlEnd.transform
                    .DOLocalMove(Vector3.zero, Vector3.Distance(origin, end) / theSpeed));
                parentVine.StealItem(stolenItem);
            }

            MoveComplete();
        }
    }
}
