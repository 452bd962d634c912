using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How a familiar moves: FamiliarBase holds one for the town and one for the dungeon, enables the
/// one of the current scene and steers the familiar only through these calls.
/// </summary>
public interface IFamiliarMovement
{
    void Enable();

    void Disable();

    /// <summary>
    /// Unit vector of the current heading; zero when standing.
    /// </summary>
    Vector2 GetMovementDirection();

    bool IsMoving();

    bool IsPointReachable(Vector2 position);

    /// <summary>
    /// World positions near the hero, inside the current dungeon room, where the familiar may stand.
    /// </summary>
    List<Vector2> GetValidDungeonRoomPositionsNearWill();

    /// <summary>
    /// Keeps moving toward the target until another order replaces it.
    /// </summary>
    void SetFollowTarget(Transform t);

    void MoveTo(Vector2 destination);

    void StopMoving();

    void SetAcceleration(float acceleration);

    void SetMaxSpeed(float maxSpeed);

    void SetStoppingDistance(float distance);
}
