/*
 * Extends two sliced arm sprites and a trigger box collider to a target height, then shrinks them
 * back. InitArms must run first to cache the collider and the starting height. LaunchArms tweens
 * the height linearly, moving the end sprites and the collider by each frame's change. onHitWill
 * fires when the player touches the collider while launching, and onArmsHitWall fires when the
 * extension ends. HideArms disables the collider, tweens back to the starting height and then
 * raises onArmsLaunchedFinished through ArmsHiden.
 */
using DG.Tweening;
using UnityEngine;

public class WandererArmsController : MonoBehaviour
{
    public GameObject rightArm;
    public GameObject leftArm;
    public bool launchingArms = false;

    public SpriteRenderer slicedRightArmSprite;
    public SpriteRenderer slicedLeftArmSprite;
    public SpriteRenderer endRightArmSprite;
    public SpriteRenderer endLeftArmSprite;
    public SoundsWandererPhase2 soundsWandererPhase2;
    /// <summary>
    /// Height of the right sliced sprite when InitArms ran; HideArms shrinks both arms back to it.
    /// </summary>
    private float initialHeight;
    
    public delegate void OnArmsHitWall();
    public OnArmsHitWall onArmsHitWall;

    public delegate void OnHitWill();
    public OnHitWill onHitWill;
    
    public delegate void OnArmsLaunchedFinished();
    public OnArmsLaunchedFinished onArmsLaunchedFinished;

    private BoxCollider2D boxCollider;
    public void InitArms()
    {
        boxCollider = GetComponent<BoxCollider2D>();
        initialHeight = slicedRightArmSprite.size.y;
    }

    public void LaunchArms(float finalHeight, float time)
    {
        boxCollider.enabled = true;
        float currentHeight = initialHeight;
        launchingArms = true;
        DOTween.To(() => currentHeight, (value) => currentHeight = value, finalHeight, time)
            .SetUpdate(true).SetEase(Ease.Linear).OnUpdate(
                () =>
                {
                    // Works from the change since the previous update. For example, growing from
                    // 10 to 12 adds 2 to the collider height and lowers its centre by 1, so the
                    // top edge stays put. It also moves both end sprites down 2 so they stay at
                    // the arm tips.
                    var previousHeight = slicedRightArmSprite.size.y;
                    slicedRightArmSprite.size = new Vector2(slicedRightArmSprite.size.x, currentHeight);
                    slicedLeftArmSprite.size = new Vector2(slicedLeftArmSprite.size.x, currentHeight);
                    boxCollider.size = new Vector2(boxCollider.size.x, boxCollider.size.y + currentHeight - previousHeight);

                    boxCollider.offset =
                        new Vector2(boxCollider.offset.x, boxCollider.offset.y - (currentHeight - previousHeight) * 0.5f);
                    
                    endRightArmSprite.transform.localPosition = new Vector2(
                        endRightArmSprite.transform.localPosition.x,
                        endRightArmSprite.transform.localPosition.y - (currentHeight - previousHeight));
                    endLeftArmSprite.transform.localPosition = new Vector2(
                        endLeftArmSprite.transform.localPosition.x,
                        endLeftArmSprite.transform.localPosition.y - (currentHeight - previousHeight));
                }).OnComplete(() => { onArmsHitWall.Invoke(); });
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Hits count only while launchingArms is set, which LaunchArms turns on.
        if (collision.gameObject.CompareTag("Player") && launchingArms)
        {
            onHitWill.Invoke();
        }
    }

    public void HideArms()
    {
        soundsWandererPhase2.PlayWandererPhaseArmRecover();
        boxCollider.enabled = false;
        // The collider is disabled before the shrink. Its offset is set once to a fixed value
        // instead of being adjusted each frame as during launch.
        boxCollider.offset = new Vector2(boxCollider.offset.x, -107.6f);
        float currentHeight = slicedRightArmSprite.size.y;
        DOTween.To(() => currentHeight, (value) => currentHeight = value, initialHeight,0.3f)
            .SetUpdate(true).SetEase(Ease.Linear).OnUpdate(
                () =>
                {
                    var previousHeight = slicedRightArmSprite.size.y;
                    slicedRightArmSprite.size = new Vector2(slicedRightArmSprite.size.x, currentHeight);
                    slicedLeftArmSprite.size = new Vector2(slicedLeftArmSprite.size.x, currentHeight);
                    boxCollider.size = new Vector2(boxCollider.size.x, boxCollider.size.y + currentHeight - previousHeight);
                    endRightArmSprite.transform.localPosition = new Vector2(
                        endRightArmSprite.transform.localPosition.x,
                        endRightArmSprite.transform.localPosition.y - (currentHeight - previousHeight));
                    endLeftArmSprite.transform.localPosition = new Vector2(
                        endLeftArmSprite.transform.localPosition.x,
                        endLeftArmSprite.transform.localPosition.y - (currentHeight - previousHeight));
                }).OnComplete(() => { ArmsHiden(); });
    }

    public void ArmsHiden()
    {
        onArmsLaunchedFinished.Invoke();
    }
}
