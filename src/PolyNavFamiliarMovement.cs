/*
 * Implements IFamiliarMovement on top of a PolyNavAgent. There are three modes. SetFollowTarget
 * makes Update re-target the agent every frame. MoveTo sets a single destination and clears the
 * follow target. StopMoving halts and disables the agent. While following, a familiar found
 * outside the valid navigation area is teleported to an edge point near the hero. The agent and
 * FamiliarBase are fetched lazily, so callers may use them before Awake-time setup.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(PolyNavAgent), typeof(FamiliarBase))]
public class PolyNavFamiliarMovement : MonoBehaviour, IFamiliarMovement
{
    private PolyNavAgent _myPolyNavAgent;

	private FamiliarBase _familiarBase;

	private Vector2 _position2D;

	private Transform _followTarget;

    protected FamiliarBase FamiliarBase
    {
        get
        {
            if (this._familiarBase == null)
            {
                this._familiarBase = base.GetComponent<FamiliarBase>();
            }
            return this._familiarBase;
        }
    }

    public PolyNavAgent MyPolyNavAgent
    {
        get
        {
            if (this._myPolyNavAgent == null)
            {
                this._myPolyNavAgent = base.GetComponent<PolyNavAgent>();
            }
            return this._myPolyNavAgent;
        }
    }

    private void Update()
    {
        this._position2D = base.transform.position;
        float deltaTime = Time.deltaTime;
        this.UpdateFollowPath(deltaTime);
    }

    /// <summary>
    /// Without a follow target nothing happens, so MoveTo destinations are left to the agent alone.
    /// </summary>
    private void UpdateFollowPath(float delta)
    {
        if (!this._followTarget)
        {
            return;
        }
        if (PolyNav2D.current != null)
        {
            MyPolyNavAgent.SetDestination(_followTarget.transform.position);
            if (!PolyNav2D.current.PointIsValid(base.transform.position))
            {
                // The integer Random.Range gives 0–23 on each axis, so the teleport point is
                // offset only up and to the right of the hero before snapping to the nearest edge.
                var noisePosition = new Vector3(UnityEngine.Random.Range(0, 24), UnityEngine.Random.Range(0, 24), 0);
                var pos = PolyNav2D.current.GetCloserEdgePoint(HeroMerchant.Instance.transform.position + noisePosition);
                // The teleport is skipped when even the edge point is invalid; the check repeats
                // on the next frame.
                if (PolyNav2D.current.PointIsValid(pos))
                {
                    FamiliarBase.TeleportTo(pos, true, true);
                }
            }
        }
        return;
    }

    public void Enable()
    {
        base.enabled = true;
        this.MyPolyNavAgent.enabled = true;
    }

    public void Disable()
    {
        base.enabled = false;
        this.MyPolyNavAgent.enabled = false;
    }

    public Vector2 GetMovementDirection()
    {
        return this.MyPolyNavAgent.movingDirection;
    }

    public bool IsMoving()
    {
        // Speeds of 5 or below count as stopped. A disabled agent never counts as moving.
        return this.MyPolyNavAgent.currentSpeed > 5f && this.MyPolyNavAgent.enabled;
    }

    public bool IsPointReachable(Vector2 position)
    {
        // Returns true whenever there is no current room.
        return this.FamiliarBase.CurrentDungeonRoom == null || this.FamiliarBase.IsSameTileZoneThanMineAndValid(position);
    }

    public bool IsWalkablePos(Vector2 pos)
    {
        return this.MyPolyNavAgent.polyNav.PointIsValid(pos);
    }

    /// <summary>
    /// Snaps the hero's position to the world centre of its tile, then tests the four orthogonal
    /// neighbour tiles for being inside the room and walkable. Only if none qualifies is the hero's
    /// own tile used. A final navmesh check can still leave the list empty.
    /// </summary>
    public List<Vector2> GetValidDungeonRoomPositionsNearWill()
    {
        var result = new List<Vector2>();
        var willTile = FamiliarBase.CurrentDungeonRoom.TranslatePositionToTile(HeroMerchant.Instance.transform.position);
        var worldWillPosition = this.FamiliarBase.CurrentDungeonRoom.TranslateTileToPosition(willTile) + (Vector2)this.FamiliarBase.CurrentDungeonRoom.transform.position;
        var tileSize = Constants.GetFloat("tileSize");
        var posibleDirs = new List<Vector2>
        {
            Vector2.up,
            Vector2.right,
            Vector2.down,
            Vector2.left
        };
        foreach (var dir in posibleDirs)
        {
            var posibleWillWorldPosition = worldWillPosition + dir * tileSize;
            if (FamiliarBase.CurrentDungeonRoom.ContainsPoint(posibleWillWorldPosition))
            {
                var tile = FamiliarBase.CurrentDungeonRoom.TranslatePositionToTile(posibleWillWorldPosition);
                if (FamiliarBase.CurrentDungeonRoom.IsWalkable(tile))
                {
                    result.Add(posibleWillWorldPosition);
                }
            }
        }

        if (result.Count == 0 && this.FamiliarBase.CurrentDungeonRoom.IsWalkable(willTile))
        {
            result.Add(worldWillPosition);
        }

        result.RemoveAll(x => !IsWalkablePos(x));
        return result;
    }

    public void SetFollowTarget(Transform t)
    {
        _followTarget = t;
        this.MyPolyNavAgent.enabled = true;
    }

    public void MoveTo(Vector2 destination)
    {
        MyPolyNavAgent.enabled = true;
        _followTarget = null;
        MyPolyNavAgent.SetDestination(destination);
    }

    public void StopMoving()
    {
        MyPolyNavAgent.Stop();
        this._followTarget = null;
        MyPolyNavAgent.enabled = false;
    }

    public void SetAcceleration(float acceleration)
    {
        MyPolyNavAgent.accelerationRate = acceleration;
    }

    public void SetMaxSpeed(float maxSpeed)
    {
        MyPolyNavAgent.maxSpeed = maxSpeed;
    }

    public void SetStoppingDistance(float distance)
    {
        // The value is squared before being stored, for example 8 becomes 64. Slowing distance is
        // zeroed so the agent keeps full speed until that radius.
        MyPolyNavAgent.stoppingDistance = distance * distance;
        MyPolyNavAgent.slowingDistance = 0;
    }

    protected virtual void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(this.MyPolyNavAgent.nextPoint, 2f);
        Gizmos.DrawLine(transform.position, this.MyPolyNavAgent.nextPoint);
    }
}
