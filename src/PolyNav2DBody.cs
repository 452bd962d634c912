/*
 * Body that hands movement to a PolyNavAgent for 2D pathfinding and reports each new path point
 * through the objective-change event. IsMoving is set when a move or jump starts and cleared by
 * the agent's callback or when the jump tween completes.
 */
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(PolyNavAgent))]
public class PolyNav2DBody : Body
{
    [SerializeField]
    private PolyNavAgent m_PolynavAgent;

    public override Vector3 Direction { get { return m_PolynavAgent.movingDirection; } }

    public override float Speed { get { return m_PolynavAgent.currentSpeed; } set { m_PolynavAgent.maxSpeed = value; } }

    public override Vector3 Objective { get { return m_PolynavAgent.nextPoint; } }

    /// <summary>
    /// Reset runs in the editor when the component is added, filling the serialized reference.
    /// </summary>
    private void Reset()
    {
        m_PolynavAgent = GetComponent<PolyNavAgent>();
    }

    private void Start()
    {
        // Both events report the agent's next point as the new objective.
        m_PolynavAgent.OnNavigationStarted += PolyNavAgent_OnNavigationStarted;
        m_PolynavAgent.OnNavigationPointReached += PolyNavAgent_OnNavigationPointReached;
    }

    private void PolyNavAgent_OnNavigationPointReached(Vector2 obj)
    {
        ThrowOnObjectiveChange(m_PolynavAgent.nextPoint);
    }

    private void PolyNavAgent_OnNavigationStarted()
    {
        ThrowOnObjectiveChange(m_PolynavAgent.nextPoint);
    }

    public override void MoveTo(Vector3 pos)
    {
        IsMoving = true;
        // The callback clears IsMoving whatever result it reports.
        m_PolynavAgent.SetDestination(pos, b => IsMoving = false);
    }

    public override void Stop()
    {
        m_PolynavAgent.Stop();
        IsMoving = false;
    }

    public override void Jump(float v)
    {
        IsMoving = true;
        
        // A single hop in place, of height v, lasting a quarter of a second.
        transform.DOJump(transform.position, v, 1, 0.25f)
                                               .OnComplete(() => { IsMoving = false; });
    }
}
