using System.Collections.Generic;

/// <summary>
/// Drives one town bird. BirdBehaviour binds it, hands it the path it may fly along and forwards
/// its animation ends and the hits on nearby trees; the season file names the class to add.
/// </summary>
public interface IBirdController
{
    void Bind(BirdBehaviour birdBehaviour);

    void SetPath(List<UnityEngine.Vector2> path);

    void Activate();

    void Deactivate();

    void OnAnimationEnded();

    void TreeBeingHit();
}
