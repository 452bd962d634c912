/*
 * Throws a chained ball from the start point toward a target, then swings it around that point
 * while drawing it back in. ThrowBall tweens the ball and two middle links outward along the aimed
 * angle, and the chain texture scale grows with them. When the ball arrives, StartSpinning tells
 * the main enemy and runs three angle tweens. Their callbacks place each piece on a circle whose
 * radius shrinks from its full distance to zero over numberOfSpins turns. The launchAngle set by
 * ThrowBall is the shared starting angle that every placement callback reads.
 */
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;
using Sirenix.OdinInspector;

public class SpikeChainedBall : MonoBehaviour
{
    [Header("Main enemy")]
    public SpikeChainedArmour mainEnemy;

    [Header("Ball movement section")]
    public float launchDuration = 1f;
    public float rollDuration = 2f;
    public float numberOfSpins = 3f;
    public AnimationCurve launchCurve;
    public float preRecoverAnimationDuration = 0.95f;
    public Transform start;

    public Transform ball;
    /// <summary>
    /// Radius the ball reaches at the end of the throw; it also sets the chain texture scale as
    /// distance / 10 + 3.
    /// </summary>
    public float ballDistance;
    public float ballDelay;
    public AnimationCurve ballEase;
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

    /// <summary>
    /// Material of the first child LineRenderer, rescaled along x so the chain texture tiles with
    /// the ball's distance.
    /// </summary>
    private Material chainMaterial;
    private Transform target;
    public float launchAngle = 60f;

    private void Start()
    {
        chainMaterial = GetComponentInChildren<LineRenderer>().material;
    }

    public void EndAttack()
    {
    }

    [ContextMenu("Launch Ball")]
    public void ThrowBall(Transform _target)
    {
        this.target = _target;
        // The aim comes from the start-to-target vector with z dropped, so only the 2D direction
        // counts.
        launchAngle = Vector2.right.GetAngleFromVector((Vector2)target.position - (Vector2)start.position);

        // Scales the texture from 1 up to the value PlaceBallFromAngle writes at full distance, so
        // spinning starts without a jump; for example, ballDistance 50 gives 50 / 10 + 3 = 8.
        DOVirtual.Float(1, ballDistance / 10f + 3, launchDuration, UpdateChainMaterial).SetEase(launchCurve).SetUpdate(false);

        // Each throw starts every piece from its parent's origin, whatever state the last attack
        // left it in.
        ball.localPosition = Vector3.zero;
        midOne.localPosition = Vector3.zero;
        midTwo.localPosition = Vector3.zero;

        Vector3 dir = launchAngle.GetVectorFromAngle();

        // The ball takes 0.1 s longer than the links, so StartSpinning runs after both links have
        // arrived; SetUpdate(false) keeps these tweens on scaled time.
        ball.DOMove(start.position + dir.normalized*ballDistance, launchDuration+0.1f).SetEase(launchCurve).OnComplete(StartSpinning).SetUpdate(false);
        midOne.DOMove(start.position + dir.normalized * midOneDistance, launchDuration).SetEase(launchCurve).SetUpdate(false);
        midTwo.DOMove(start.position + dir.normalized * midTwoDistance, launchDuration).SetEase(launchCurve).SetUpdate(false);
    }

    public void UpdateChainMaterial(float newSize)
    {
        chainMaterial.SetTextureScale("_MainTex", new Vector2(newSize, 1));
    }

    private void StartSpinning()
    {
        mainEnemy.ThrowBallComplete();

        // The three tweens share one angle range but each has its own ease and delay, so the links
        // and the ball trail one another; during its delay a piece stays where the throw left it.
        DOVirtual.Float(launchAngle, launchAngle + 360f * numberOfSpins, rollDuration, PlaceMidOneFromAngle).SetEase(midOneEase).SetDelay(midOneDelay).SetUpdate(false);
        DOVirtual.Float(launchAngle, launchAngle + 360f * numberOfSpins, rollDuration, PlaceMidTwoFromAngle).SetEase(midTwoEase).SetDelay(midTwoDelay).SetUpdate(false);
        DOVirtual.Float(launchAngle, launchAngle + 360f * numberOfSpins, rollDuration, PlaceBallFromAngle).SetEase(ballEase).SetDelay(ballDelay).OnComplete(EndAttack).SetUpdate(false);

        // Starts the recover animation this many seconds before rollDuration ends; for example, 2
        // − 0.95 = 1.05 s after spinning begins.
        DOVirtual.DelayedCall(rollDuration - preRecoverAnimationDuration, CheckSpinPercentage).SetUpdate(false);

        ball.transform.rotation = Quaternion.Euler(0, 0, launchAngle + 360f * numberOfSpins);
        ball.DORotate(new Vector3(0, 0, launchAngle + 360f * numberOfSpins), rollDuration, RotateMode.FastBeyond360).SetEase(ballRotationEase).SetUpdate(false);
    }

    private void CheckSpinPercentage()
    {
        mainEnemy.enemyAnimator.SetTrigger("Recover");
    }

    public void PlaceBallFromAngle(float angle)
    {
        Vector3 dir = angle.GetVectorFromAngle();

        // The InverseLerp bounds are reversed, so t is 1 at launchAngle and 0 after the last spin;
        // with launchAngle 0, three spins and distance 50, angle 540 gives t 0.5 and dist 25.
        float dist = Mathf.Lerp(0, ballDistance, Mathf.InverseLerp(launchAngle + 360f * numberOfSpins, launchAngle, angle));

        ball.position = start.position + dir.normalized * (dist);

        // Keeps the chain tiling matched to the shrinking radius; dist 25 gives a scale of 5.5.
        chainMaterial.SetTextureScale("_MainTex", new Vector2(dist / 10f + 3, 1));
    }


    public void PlaceMidOneFromAngle(float angle)
    {
        Vector3 dir = angle.GetVectorFromAngle();

        float dist = Mathf.Lerp(0, midOneDistance, Mathf.InverseLerp(launchAngle + 360f * numberOfSpins, launchAngle, angle));

        midOne.position = start.position + dir.normalized * (dist);
    }


    public void PlaceMidTwoFromAngle(float angle)
    {
        Vector3 dir = angle.GetVectorFromAngle();

        float dist = Mathf.Lerp(0, midTwoDistance, Mathf.InverseLerp(launchAngle + 360f * numberOfSpins, launchAngle, angle));

        midTwo.position = start.position + dir.normalized * (dist);
    }

    void OnDisable()
    {
        DOTween.Kill(ball);
        DOTween.Kill(midOne);
        DOTween.Kill(midTwo);

        DOTween.Kill(transform);
    }
}
