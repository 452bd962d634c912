/*
 * Body that moves in a straight line with a DOTween tween at constant speed, with no pathfinding.
 * MoveTo starts the tween and raises the objective-change event at the start and again on arrival;
 * Stop kills the tween. State lives in private fields, and the setters of the overridden
 * properties discard whatever is assigned.
 */
using DG.Tweening;
using UnityEngine;

public class DummyBody : Body
{
    /// <summary>
    /// Units per second; the tween lasts distance divided by this value.
    /// </summary>
    public float speed;

    private bool m_ReachedObjective = false;
    private bool m_IsMoving = false;
    private Vector3 m_Objective;
    private Vector3 m_Direction;

    public override Vector3 Direction { get { return m_Direction; } protected set { } }

    public override Vector3 Objective { get { return m_Objective; } protected set { } }

    public override bool IsMoving { get { return m_IsMoving; } protected set { } }

    public override bool ReachedObjective { get { return m_ReachedObjective; } protected set { } }

    /// <summary>
    /// Reads 0 while not moving, but the setter still changes the configured speed.
    /// </summary>
    public override float Speed { get { return m_IsMoving ? speed : 0f; } set { speed = value; } }

    public override void MoveTo(Vector3 pos)
    {
        base.MoveTo(pos);

        // A target within one unit counts as reached at once, with no tween and no event.
        if (CheckDistanceToObjective(pos) > 1f)
        {
            m_Objective = pos;
            m_Direction = (m_Objective - transform.position).normalized;
            // Example: a target 10 units away at speed 5 gives a 2-second linear tween.
            float d = CheckDistanceToObjective(m_Objective);

            // DOKill(false) drops the running tween without completing it, so its OnComplete can't
            // mark the new target as reached.
            transform.DOKill(false);
            // SetUpdate(false) ties the tween to scaled time, so setting the time scale to zero
            // freezes the walk.
            transform.DOMove(pos, d / speed, false).SetEase(Ease.Linear).SetUpdate(false).OnComplete(() => {
                m_IsMoving = false;
                m_ReachedObjective = true;
                ThrowOnObjectiveChange(m_Objective);
            });
            m_ReachedObjective = false;
            ThrowOnObjectiveChange(pos);

            m_IsMoving = true;
        }
        else
        {
            m_ReachedObjective = true;
            m_IsMoving = false;
        }
    }

    public override void Stop()
    {
        // m_ReachedObjective keeps its value; only the moving flag and the tween are cleared.
        base.Stop();

        m_IsMoving = false;
        transform.DOKill(false);
    }

    public override void Tick(float delta)
    {
        base.Tick(delta);
    }

    private float CheckDistanceToObjective(Vector3 objective)
    {
        return Vector3.Distance(transform.position, objective);
    }
}
