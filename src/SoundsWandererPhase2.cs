using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// Sounds of the wanderer boss's second phase.
/// </summary>
public class SoundsWandererPhase2 : MonoBehaviour
{
    /// <summary>
    /// The arms being pulled back after a launch.
    /// </summary>
    public void PlayWandererPhaseArmRecover()
    {
        MasterAudio.PlaySound3DAtTransform("wanderer_phase2_arm_recover", transform);
    }
}
