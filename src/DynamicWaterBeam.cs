using UnityEngine;

/// <summary>
/// A water beam (patrol golem side beams, the wanderer's melting ray): the end effect sits where
/// the beam stops.
/// </summary>
public class DynamicWaterBeam : Beam
{
    public Transform endEffectContainer;

    protected override void UpdateBeam()
    {
        base.UpdateBeam();
        if (endEffectContainer && mesh && mesh.End)
        {
            endEffectContainer.position = mesh.End.position;
        }
    }
}
