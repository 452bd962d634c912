using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// Sounds of the oscillator mini-boss: the portals and second beams of its corrupted form, the
/// wave attack and the end of a beam discharge.
/// </summary>
public class SoundsOscillator : MonoBehaviour
{
    public void PlayOscillatorPortal()
    {
        MasterAudio.PlaySound3DAtTransform("oscillator_portal", transform);
    }

    public void PlayOscillatorWaveAttack()
    {
        MasterAudio.PlaySound3DAtTransform("oscillator_wave_attack", transform);
    }

    /// <summary>
    /// Cuts the wave attack and plays its end.
    /// </summary>
    public void PlayOscillatorWaveStop()
    {
        MasterAudio.StopAllOfSound("oscillator_wave_attack");
        MasterAudio.PlaySound3DAtTransform("oscillator_wave_stop", transform);
    }

    public void PlayOscillatorSecondBeamSound()
    {
        MasterAudio.PlaySound3DAtTransform("oscillator_second_beam", transform);
    }

    public void PlayOscillatorDischargeStop()
    {
        MasterAudio.PlaySound3DAtTransform("oscillator_discharge_stop", transform);
    }
}
