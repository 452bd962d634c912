/*
 * Runs a variant of the ball attack that swings the ball by turning this pivot transform. The ball
 * is first moved outward toward the target, and then the pivot spins with the ball attached. Next
 * the ball is pulled back to the pivot while the spin eases out. Finally the pivot notifies the
 * main enemy and deactivates, and OnEnable resets the pivot for the next use.
 */
using UnityEngine;
using DG.Tweening;

public class SpikeChainedBehaviourBall : MonoBehaviour {

    [Header("Main enemy")]
    public SpikeChainedArmour mainEnemy;

    [Header("Ball")]
    public GameObject ballObj;

    [Header("Chain")]
    public GameObject chainObj;

    public int maxBallDistance = 50;

    public float timeBetweenBallLandingAndRotationStart = 0.1f;
    public float timeUntilBallThrown = 0.2f;
    public float rotationDuration = 4;
    public int rotationSpeed = 180;
    public int movementSpeed = 130;

    private WaitForSeconds waitBetweenBallLandingAndRotationStart;

    private Tweener rotationTween;

    public void OnEnable()
    {
        transform.rotation = Quaternion.Euler(0, 0, 0);
        transform.localPosition = Vector3.zero;
        waitBetweenBallLandingAndRotationStart = new WaitForSeconds(timeBetweenBallLandingAndRotationStart);
    }

    public void ThrowBall(Vector3 willPos)
    {
        Vector3 ownerPosition = mainEnemy.transform.position;
        // Aims along the enemy-to-target direction, but the maxBallDistance offset is taken from
        // this pivot's position.
        Vector3 interimDestination = (willPos - mainEnemy.transform.position).normalized * maxBallDistance + transform.position;

        // Time is distance over speed; for example, a distance of 50 at speed 130 takes about 0.38
        // s, and it starts after timeUntilBallThrown.
        float travelTime = (interimDestination - ownerPosition).magnitude / movementSpeed;
        ballObj.transform.DOMove(interimDestination, travelTime).SetEase(Ease.Linear).SetDelay(timeUntilBallThrown).OnComplete(OnDestinationReached);
    }

    public void OnDestinationReached()
    {
        StartRotation();
    }

    public void StartRotation()
    {
        mainEnemy.ThrowBallComplete();
        float totalRotation = rotationSpeed * rotationDuration;
        // Turns three quarters of speed × duration; for example, 180 × 4 = 720, so 540 degrees
        // over 4 s. FastBeyond360 lets the turn pass 360 degrees.
        rotationTween = transform.DORotate(new Vector3(0, 0, totalRotation / 4 * 3), rotationDuration, RotateMode.FastBeyond360).SetEase(Ease.InSine).OnComplete(PickUpBall).SetUpdate(false);
    }

    private void PickUpBall()
    {
        // Returning takes three times as long as covering the same distance outward; for example,
        // a local distance of 50 gives 50 / 130 × 3 ≈ 1.15 s, which adds about 208 degrees to the
        // current z angle.
        float returnTime = (ballObj.transform.localPosition.magnitude / movementSpeed * 3f);
        float distanceToGo = rotationSpeed * returnTime;
        distanceToGo += transform.rotation.eulerAngles.z;

        rotationTween = transform.DORotate(new Vector3(0, 0, distanceToGo), returnTime, RotateMode.FastBeyond360).SetEase(Ease.OutSine).SetUpdate(false);
        // The attack ends when the ball reaches the pivot, not when the rotation tween finishes.
        ballObj.transform.DOLocalMove(new Vector3(0, 0, 0), returnTime).SetEase(Ease.Linear).OnComplete(EndAttack);
    }

    public void EndAttack()
    {
        mainEnemy.BallPickedUp();
        gameObject.SetActive(false);
    }
}
