/*
 * Animates a chained ball swing around a start point in three tween phases: an opening spin that
 * pushes the ball out, a steady spin at full reach, and a closing spin that pulls it back. Each
 * phase runs DOTween float tweens over angles that place two middle chain links and the ball, plus
 * a rotation tween on the ball. The ball's float tween starts the next phase from its OnComplete,
 * and the last phase calls EndAttack, which clears Launch and hands control back to the owning
 * familiar through AttackEnded. All twelve tweens carry fixed ids so EnterRoom can end a swing
 * early, and the chain texture tiling follows the ball's distance.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class SpikeChainedBallFamiliar : MonoBehaviour
{
    [Header("Main enemy")]
    public SpikeChainFamiliar owner;
    public Transform start;
    public Transform ball;
    public float ballDistance;
    public float startSpins;
    public float numberOfSpins;
    public float endSpins;
    public float ballDelay;
    public AnimationCurve startBallEase;
    public AnimationCurve endBallEase;
    public AnimationCurve ballRotationEase;
    
    [Header("Middle One Controller")]
    public Transform midOne;
    public float midOneDistance;
    public float midOneDelay;
    public AnimationCurve midOneEase;

    [Header("Middle Two Controller")]
    public Transform midTwo;
    public float midTwoDistance;
    public float midTwoDelay;
    public AnimationCurve midTwoEase;
    
    [Header("Ball movement section")]
    public float launchDuration = 1f;
    public float startRollDuration = 2f;
    public float keepRollDuration = 2f;
    public float endRollDuration = 2f;
    public float preRecoverAnimationDuration = 0.95f;
    public float launchAngle = 60f;

    /// <summary>
    /// Material of the first LineRenderer among the children, fetched in Start; its x tiling is
    /// rescaled as the chain length changes.
    /// </summary>
    private Material chainMaterial;
    private Transform target;

    void Start()
    {
        chainMaterial = GetComponentInChildren<LineRenderer>().material;
    }

    [ContextMenu("Launch Ball")]
    public void ThrowBall(Transform _target)
    {
        
    }

    public void UpdateChainMaterial(float newSize)
    {
        chainMaterial.SetTextureScale("_MainTex", new Vector2(newSize,1));        
    }
    
    public void StartSpinning()
    {
        ball.position = start.position; // Start at original position, consider this as a reset button.

        // All three float tweens sweep launchAngle up by startSpins full turns, e.g. launchAngle
        // 60 and startSpins 2 run from 60 to 780 degrees over startRollDuration, each after its
        // own delay; SetUpdate(false) keeps them on scaled time.
        DOVirtual.Float(launchAngle, launchAngle + 360f * startSpins, startRollDuration, PlaceMidOneFromAngle)
            .SetEase(midOneEase).SetDelay(midOneDelay).SetUpdate(false).SetId("spike01");
            
        DOVirtual.Float(launchAngle, launchAngle + 360f * startSpins, startRollDuration, PlaceMidTwoFromAngle)
            .SetEase(midTwoEase).SetDelay(midTwoDelay).SetUpdate(false).SetId("spike02");
            

        // Only the ball tween chains onward, so KeepSpinning starts after ballDelay plus
        // startRollDuration; with the default durations and a ballDelay of 0.1, the whole swing
        // lasts 3 × 0.1 + 2 + 2 + 2 = 6.3 seconds before EndAttack.
        DOVirtual.Float(launchAngle, launchAngle + 360f * startSpins, startRollDuration, StartPlaceBallFromAngle)
            .SetEase(startBallEase).SetDelay(ballDelay).OnComplete(KeepSpinning).SetUpdate(false).SetId("spike03");
            
        ball.transform.rotation = Quaternion.Euler(0, 0, launchAngle + 360f * startSpins);
        ball.DORotate(new Vector3(0, 0, launchAngle + 360f * startSpins), startRollDuration, RotateMode.FastBeyond360)
            .SetEase(ballRotationEase).SetUpdate(false).SetId("spike04");
        
        MasterAudio.PlaySound("familiar_spikechained_attack");
    }

    public void KeepSpinning()
    {
        DOVirtual.Float(launchAngle, launchAngle + 360f * numberOfSpins, keepRollDuration, PlaceMidOneFromAngle)
            .SetEase(midOneEase).SetDelay(midOneDelay).SetUpdate(false).SetId("spike05");
            
        DOVirtual.Float(launchAngle, launchAngle + 360f * numberOfSpins, keepRollDuration, PlaceMidTwoFromAngle)
            .SetEase(midTwoEase).SetDelay(midTwoDelay).SetUpdate(false).SetId("spike06");
            

        // Linear ease keeps the ball at an even angular speed during the full-reach phase, and
        // completion moves on to EndSpinning.
        DOVirtual.Float(launchAngle, launchAngle + 360f * numberOfSpins, keepRollDuration, KeepPlaceBallFromAngle)
            .SetEase(Ease.Linear).SetDelay(ballDelay).OnComplete(EndSpinning).SetUpdate(false).SetId("spike07");
        
        ball.transform.rotation = Quaternion.Euler(0, 0, launchAngle + 360f * numberOfSpins);
        ball.DORotate(new Vector3(0, 0, launchAngle + 360f * numberOfSpins), keepRollDuration, RotateMode.FastBeyond360)
            .SetEase(ballRotationEase).SetUpdate(false).SetId("spike08");
    }
    
    public void EndSpinning()
    {
        DOVirtual.Float(launchAngle, launchAngle + 360f * endSpins, endRollDuration, PlaceMidOneFromAngle)
            .SetEase(midOneEase).SetDelay(midOneDelay).SetUpdate(false).SetId("spike09");
            
        DOVirtual.Float(launchAngle, launchAngle + 360f * endSpins, endRollDuration, PlaceMidTwoFromAngle)
            .SetEase(midTwoEase).SetDelay(midTwoDelay).SetUpdate(false).SetId("spike10");

        DOVirtual.Float(launchAngle, launchAngle + 360f * endSpins, endRollDuration, EndPlaceBallFromAngle)
            .SetEase(endBallEase).SetDelay(ballDelay).OnComplete(EndAttack).SetUpdate(false).SetId("spike11");
        
        ball.transform.rotation = Quaternion.Euler(0, 0, launchAngle + 360f * endSpins);
        ball.DORotate(new Vector3(0, 0, launchAngle + 360f * endSpins), endRollDuration, RotateMode.FastBeyond360)
            .SetEase(ballRotationEase).SetUpdate(false).SetId("spike12");

        // Stops the attack sound started in StartSpinning as the ball begins to retract.
        MasterAudio.StopAllOfSound("familiar_spikechained_attack");
    }

    public void EndAttack()
    {
        owner.animator.SetBool("Launch", false); // We tell the animator to start recovering
        owner.AttackEnded(); // Change to familiar behaviour to decide what to do
    }

    public void EnterRoom()
    {
        // Passing true makes each running tween jump to its end before being killed; EndAttack
        // then hands control back as if the swing had finished.
        DOTween.Kill("spike01", true);
        DOTween.Kill("spike02", true);
        DOTween.Kill("spike03", true);
        DOTween.Kill("spike04", true);
        DOTween.Kill("spike05", true);
        DOTween.Kill("spike06", true);
        DOTween.Kill("spike07", true);
        DOTween.Kill("spike08", true);
        DOTween.Kill("spike09", true);
        DOTween.Kill("spike10", true);
        DOTween.Kill("spike11", true);
        DOTween.Kill("spike12", true);
        
        EndAttack();
    }

    public void StartPlaceBallFromAngle(float angle)
    {
        Vector3 dir = angle.GetVectorFromAngle();
        // Distance grows as the angle advances: InverseLerp runs from 1 at launchAngle to 0 at the
        // phase end, so e.g. with launchAngle 60, startSpins 2 and ballDistance 8, angle 420 gives
        // t 0.5 and a distance of 4.
        float dist = Mathf.Lerp(ballDistance, 0f, Mathf.InverseLerp(launchAngle + 360f * startSpins, launchAngle, angle));
        
        ball.position = start.position + dir.normalized * dist;
        // Tiling is dist/10 + 3, e.g. 3 at the start point and 3.8 at distance 8.
        chainMaterial.SetTextureScale("_MainTex", new Vector2(dist/10 + 3, 1));
    }
    
    public void KeepPlaceBallFromAngle(float angle)
    {
        Vector3 dir = angle.GetVectorFromAngle();
        // Full reach throughout this phase; only the direction changes.
        float dist = ballDistance;
        
        ball.position = start.position + dir.normalized * dist;
        chainMaterial.SetTextureScale("_MainTex", new Vector2(dist/10 + 3, 1));
    }
    
    public void EndPlaceBallFromAngle(float angle)
    {
        Vector3 dir = angle.GetVectorFromAngle();
        // Mirror of the opening phase: distance falls from ballDistance at launchAngle to 0 at
        // launchAngle + 360 × endSpins.
        float dist = Mathf.Lerp(0f, ballDistance, Mathf.InverseLerp(launchAngle + 360f * endSpins, launchAngle, angle));
        
        ball.position = start.position + dir.normalized * dist;
        chainMaterial.SetTextureScale("_MainTex", new Vector2(dist/10 + 3, 1));
    }

    public void PlaceMidOneFromAngle(float angle)
    {
        Vector3 dir = angle.GetVectorFromAngle();
        // The link sits at midOneDistance at launchAngle and reaches the start point at
        // launchAngle + 360 × numberOfSpins; InverseLerp clamps, so angles outside that range hold
        // the nearer end value.
        float dist =Mathf.Lerp(0f, midOneDistance, Mathf.InverseLerp(launchAngle + 360 * numberOfSpins, launchAngle, angle));
        midOne.position = start.position + dir.normalized * dist;
    }
    
    public void PlaceMidTwoFromAngle(float angle)
    {
        Vector3 dir = angle.GetVectorFromAngle();
        float dist =Mathf.Lerp(0f, midTwoDistance, Mathf.InverseLerp(launchAngle + 360 * numberOfSpins, launchAngle, angle));
        midTwo.position = start.position + dir.normalized * dist;
    }
}
