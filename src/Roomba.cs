/*
 * Makes a 2D rigidbody wander during the day. It drives at a constant speed in a random direction
 * and picks a new direction whenever its speed drops below a threshold, such as after hitting
 * something. At night it stops, turns off its collider and jumps to dayTimeTransform. It follows
 * day-time changes while enabled, and also checks the current time 3 seconds after enabling, since
 * no change event may come.
 */
using UnityEngine;

public class Roomba : MonoBehaviour
{
    public Transform dayTimeTransform;
    public float moveSpeed = 10;
    public float speedToChangeDirection = 3;

    private Vector3 moveDirection;
    private Rigidbody2D rb;
    private bool move = false;

    private void OnEnable()
    {
        rb = GetComponent<Rigidbody2D>();
        // Components lie in [-1, 1]. The vector is normalized when used, so only its direction
        // matters.
        moveDirection = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0);

        TimeManagerV2.Instance.OnDayTimeChange += OnTimeChanged;
        Invoke(nameof(CheckDayTime), 3f);

    }

    private void CheckDayTime()
    {
        OnTimeChanged(TimeManagerV2.Instance.CurrrentDayTime);
    }


    private void OnDisable()
    {
        TimeManagerV2.Instance.OnDayTimeChange -= OnTimeChanged;
    }

    private void FixedUpdate()
    {
        if (move)
        {
            Debug.DrawRay(transform.position, moveDirection.normalized * 5, Color.magenta);
            // Velocity is reapplied every physics step, so a collision slows the body only until
            // the next step.
            rb.velocity = moveDirection.normalized * moveSpeed;
        }
    }

    private void LateUpdate()
    {
        if (move)
        {
            // For example, with moveSpeed 10 and a threshold of 3, a collision that leaves the
            // body below 3 triggers a new random direction.
            if (rb.velocity.magnitude < speedToChangeDirection && rb.velocity.magnitude > -speedToChangeDirection)
            {
                FindNewDirection();
            }
        }
    }

    private void FindNewDirection()
    {
        moveDirection = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0);
    }

    private void OnTimeChanged(DayTime currentTime)
    {
        if (currentTime == DayTime.Night)
        {
            move = false;
            rb.velocity = Vector2.zero;
            GetComponent<Collider2D>().enabled = false;
            // The collider is disabled before the move, so the teleport does not collide with
            // anything.
            transform.position = dayTimeTransform.position;
        }
        else
        {
            GetComponent<Collider2D>().enabled = true;
            move = true;
        }
    }
}
