/*
 * Moves a flying familiar by steering in straight lines, with no walls or paths involved. Each
 * Update samples the transform, moves the destination onto the follow target if one is set, then
 * adds a seek or arrive steering term to a stored velocity and writes the new position back.
 * Callers, through IFamiliarMovement, either follow a Transform or move to a fixed point, and
 * MoveTo and StopMoving clear any follow target. The owner sets speed, acceleration and stopping
 * distance before moving, and the reachability checks always return true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class FlyingFamiliarMovement : MonoBehaviour, IFamiliarMovement {

    private Rigidbody2D _myBody;
    private FamiliarBase _familiarBase;

    private Vector2 _position2D;
    private Transform _followTarget;

    private Vector2 _destination;
    private float _stoppingDistance;

    private float _maxSpeed;
    private Vector2 _velocity;

    public float _acceleration = 100f;
    /// <summary>
    /// Ramp factor in 0..1 that scales velocity while seeking. It grows by _acceleration per second
    /// and resets to zero inside the stopping distance, so each new approach starts again from a
    /// standstill.
    /// </summary>
    private float _accelerationValue = 0f;
    /// <summary>
    /// Larger values slow the arrival. Arrive divides distance by decelerationRate * 0.1, so at 2
    /// the target speed is five times the remaining distance, capped at _maxSpeed.
    /// </summary>
    public float decelerationRate = 2f;

    protected Rigidbody2D MyBody {
        get {
            if (_myBody == null) {
                _myBody = GetComponent<Rigidbody2D>();
            }
            return _myBody;
        }
    }

    protected FamiliarBase FamiliarBase {
        get {
            if (_familiarBase == null) {
                _familiarBase = GetComponent<FamiliarBase>();
            }

            return _familiarBase;
        }
    }

    private void Update() {
        // Sampled first so that both steps below use this frame's position.
        _position2D = transform.position;
        float delta = Time.deltaTime;

        UpdateFollowPath(delta);
        MoveTowardsDestination(delta);
    }

    private void UpdateFollowPath(float delta) {
        if (_followTarget) {
            // The destination only moves while the target is farther than the stopping distance,
            // so the familiar holds still once it is close.
            if (Vector2.Distance(transform.position, _followTarget.position) > _stoppingDistance) {
                _destination = _followTarget.position;
            }
        }
    }

    private void MoveTowardsDestination(float delta) {
        float distanceToDestination = Vector2.Distance(_position2D, _destination);

        // Inside the stopping distance the familiar brakes instead of seeking.
        if (distanceToDestination < _stoppingDistance) {
            _accelerationValue = 0;
            _velocity += Arrive(_destination);

        } else {
            _velocity += Seek(_destination);
            // With the default of 100 and a frame delta of about 0.0167, the ramp reaches 1.67 and
            // clamps to 1 after one frame. Small values make the familiar creep at first, because
            // the whole velocity is scaled down each frame.
            _accelerationValue += _acceleration * delta;
            _accelerationValue = Mathf.Clamp01(_accelerationValue);
            _velocity *= _accelerationValue;
        }

        // Caps the combined result so that neither steering term can push the speed past
        // _maxSpeed.
        _velocity = Truncate(_velocity, _maxSpeed);


        _position2D += _velocity * delta;
        transform.position = _position2D;
    }

    private Vector2 Seek(Vector2 pos) {
        // The steer is the full-speed velocity toward the point minus the current velocity. Adding
        // it back in MoveTowardsDestination gives the desired velocity, unless the 1000 cap
        // shortens it.
        var desired = (pos - _position2D).normalized * _maxSpeed;
        var steer = desired - _velocity;
        steer = Truncate(steer, 1000);
        return steer;
    }

    private Vector2 Arrive(Vector2 pos) {
        // The offset is measured from _destination, and MoveTowardsDestination passes _destination
        // in. The distance is therefore zero, and the result is the negated velocity capped at
        // 100, which slows the familiar toward rest.
        var forcePower = pos - _destination;
        float distance = forcePower.magnitude;

        if (distance > 0) {
            float speed = distance / (decelerationRate * 0.1f);
            speed = Mathf.Min(speed, _maxSpeed);
            forcePower *= speed / distance;
        }

        var desired = forcePower - _velocity;
        desired = Truncate(desired, 100f);

        return desired;
    }

    private Vector2 Truncate(Vector2 vec, float max) {
        // Shortens vec to length max and keeps its direction. For example, (30, 40) with max 10
        // becomes (6, 8); shorter vectors pass through unchanged.
        if (vec.magnitude > max) {
            vec.Normalize();
            vec *= max;
        }

        return vec;
    }

    public void Enable() {
        enabled = true;
        Debug.LogFormat($"FlyingFamiliarMovement.Enable()");
    }

    public void Disable() {
        enabled = false;
        Debug.LogFormat($"FlyingFamiliarMovement.Disable()");
    }

    public Vector2 GetMovementDirection() {
        if (IsMoving()) {
            // Points at the destination rather than along the velocity, so it can differ from the
            // actual motion while the familiar is steering.
            return (_destination - _position2D).normalized;
        }

        return Vector2.zero;
    }

    public bool IsMoving() {
        // Any nonzero velocity counts, so the braking tail still reports movement until velocity
        // is exactly zero.
        return _velocity.magnitude > 0;
    }

    public bool IsPointReachable(Vector2 position) {
        return true;
    }

    public bool IsWalkablePos(Vector2 position) {
        return true;
    }

    public List<Vector2> GetValidDungeonRoomPositionsNearWill() {
        List<Vector2> validPositionsNearWill = new List<Vector2>();

        Vector2 willWorldPos2D = HeroMerchant.Instance.transform.position;

        DungeonRoom currentRoom = this.FamiliarBase.CurrentDungeonRoom;
        // Snaps the hero's world position to a tile and back to that tile's world position, so the
        // neighbour positions below line up with tiles.
        int myCurrentTilePos = currentRoom.TranslatePositionToTile(willWorldPos2D);
        Vector2 myRoomSpacePosClamped = currentRoom.TranslateTileToPosition(myCurrentTilePos) + (Vector2)currentRoom.transform.position;

        float tileSize = Constants.GetFloat("tileSize");

        List<Vector2> tileFactorOffsets = new List<Vector2>() { Vector2.up, Vector2.right, Vector2.down, Vector2.left };

        // Tries the four orthogonal neighbours one tile away and keeps the ones inside the room.
        foreach (var tileFactor in tileFactorOffsets) {
            Vector2 neighborTilePosition = myRoomSpacePosClamped + tileFactor * tileSize;
            if (currentRoom.ContainsPoint(neighborTilePosition)) {
                validPositionsNearWill.Add(neighborTilePosition);
            }
        }

        // If no neighbour is inside the room, the hero's own tile is returned, so callers always
        // get at least one position.
        if (validPositionsNearWill.Count == 0) {
            validPositionsNearWill.Add(myRoomSpacePosClamped);
        }

        return validPositionsNearWill;
    }

    public void SetFollowTarget(Transform t) {
        _followTarget = t;
        // t must not be null, because its name is read for the log.
        Debug.LogFormat("FlyingFamiliarMovement.SetFollowTarget({0})", t.name);
    }

    public void MoveTo(Vector2 destination) {
        _followTarget = null;
        _destination = destination;
        Debug.LogFormat($"FlyingFamiliarMovement.MoveTo({destination.x}, {destination.y})");
    }

    public void StopMoving() {
        _followTarget = null;
        // Holding the destination at the current position puts the familiar inside a positive
        // stopping distance, so the arrive branch brakes it.
        _destination = _position2D;
        Debug.LogFormat($"FlyingFamiliarMovement.StopMoving()");
    }

    public void SetAcceleration(float acceleration) {
        _acceleration = acceleration;
        Debug.LogFormat($"FlyingFamiliarMovement.SetAcceleration({acceleration})");
    }

    public void SetMaxSpeed(float maxSpeed) {
        _maxSpeed = maxSpeed;
        Debug.LogFormat($"FlyingFamiliarMovement.SetMaxSpeed({maxSpeed})");
    }

    public void SetStoppingDistance(float distance) {
        _stoppingDistance = distance;
        Debug.LogFormat($"FlyingFamiliarMovement.SetStoppingDistance({distance})");
    }

    protected virtual void OnDrawGizmos() {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(_destination, 2);
        Gizmos.DrawLine(transform.position, _destination);
    }
}
