/*
 * Moves a decorative bug in short DOTween hops in random directions, stopping short of obstacles,
 * and waits a random time between hops. When the player touches the bug, it explodes once,
 * optionally launches a spawned object, and adds one to the bugs-killed stat.
 */
using DG.Tweening;
using EvsaLin.Platforms;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class Buggies : MonoBehaviour
{
    public float speed = 40;
    public float moveDistance = 40;
    public float minRandomTimeBetweenMoves = 3.5f;
    public float maxRandomTimeBetweenMoves = 10f;
    public bool freezeY;
    public bool lookToDirection;
    public Ease movementEase;
    public GameObject spawnAtDeath;
    private bool isDead;
    private LayerMask mask;

    private Animator bugAnimator;

    private Tween nextMovemment;
    private void Start()
    {
        bugAnimator = GetComponent<Animator>();

        // Bit mask of four obstacle layers; raycasts against it keep hops from crossing walls and
        // obstacles.
        mask = (1 << LayerMask.NameToLayer("LevelBoundary") |
                1 << LayerMask.NameToLayer("RisenObstacle") |
                1 << LayerMask.NameToLayer("SunkenObstacle") |
                1 << LayerMask.NameToLayer("EnemyBoundary"));
        Move();
    }

    private void Move()
    {
        if (transform != null && !isDead)
        {
            // freezeY drops the vertical part before normalizing, so those bugs only move left or
            // right.
            Vector2 dir = Random.insideUnitCircle;
            if (freezeY)
            {
                dir.y = 0;
            }

            dir.Normalize();
            var hit = Physics2D.Raycast(transform.position, dir, moveDistance, mask);

            Vector2 point = transform.position + (Vector3)dir * moveDistance;

            // On a hit, the goal is pulled 10 units short of the hit point: an obstacle 30 units
            // away gives a 20-unit hop.
            if (hit.collider != null)
            {
                point = hit.point - (Vector2)transform.position;
                point = point.normalized * (point.magnitude - 10);
                point += (Vector2)transform.position;
            }

            var distance = Vector2.Distance(transform.position, point);

            // Hops of 15 units or less are skipped. The duration is distance over speed, so 40
            // units at speed 40 takes 1 second; OnMoveEnded then schedules the next hop.
            if (distance > 15)
            {
                bugAnimator.SetTrigger("StartMoving");
                distance /= speed;
                transform.DOMove(point, distance).SetEase(movementEase).SetUpdate(false).OnComplete(OnMoveEnded);

                if (lookToDirection)
                {
                    transform.DORotate(Vector3.forward * Extensions.GetAngleFromVector(Vector2.right, dir * 0.5f), distance).SetUpdate(false);
                }
                else
                {
                    // Facing is set by mirroring X: moving left keeps scale 1, moving right flips
                    // it to -1.
                    transform.localScale = new Vector3(dir.x < 0 ? 1 : -1, 1, 1);
                }
            }
            else
            {
                bugAnimator.SetTrigger("Stop");
            }
        }
    }

    private void OnEnable()
    {
        // bugAnimator is set only in Start, so this skips the first enable and restarts movement
        // only on later re-enables.
        if (bugAnimator)
        {
            Move();
        }
    }

    private void OnMoveEnded()
    {
        // An inactive bug schedules nothing; the pause before the next hop is random between the
        // two limits.
        if (gameObject.activeInHierarchy)
        {
            bugAnimator.SetTrigger("Stop");
            nextMovemment = DOVirtual.DelayedCall(Random.Range(minRandomTimeBetweenMoves, maxRandomTimeBetweenMoves), Move).SetUpdate(false);
        }
    }

    private void OnDestroy()
    {
        if (nextMovemment != null)
        {
            nextMovemment.Kill();
        }

        DOTween.Kill(this, false);
    }

    public void OnTriggerEnter2D(Collider2D collision)
    {
        // isDead makes this fire only once and blocks Move; killing the transform's tweens halts
        // the bug where it explodes.
        if (collision.CompareTag("Player") && !isDead)
        {
            bugAnimator.SetTrigger("Explode");
            DOTween.Kill(transform, false);
            isDead = true;
            if (spawnAtDeath)
            {
                spawnAtDeath.SetActive(true);
                // Pushes the spawned object horizontally toward the bug's facing, taken from
                // localScale.x.
                spawnAtDeath.GetComponent<Rigidbody2D>().AddForce(transform.localScale.x * Vector2.right * 3000);
            }
            Platform.Achievements.AddToStatValue("BUG_KILLED_NUM", 1f);
        }
    }
}
