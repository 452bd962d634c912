/*
 * Ties the gas cloud sound to this object's lifetime. Start plays it and keeps the returned play
 * result, and OnDestroy stops that exact variation, so other instances of the same sound keep
 * playing.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundGasSpear : MonoBehaviour
{
    PlaySoundResult areaPlayResult;

    public void Start()
    {
        PlayGasAreaSound();
    }
    private void OnDestroy()
    {
        StopGasAreaSound();
    }

    public void PlayGasAreaSound()
    {
        areaPlayResult = MasterAudio.PlaySound("gas_spear_cloud");
    }

    public void StopGasAreaSound()
    {
        // Guards against OnDestroy running when no play result was stored, since there is then no
        // variation to stop.
        if(areaPlayResult != null)
        {
            areaPlayResult.ActingVariation.Stop();
        }
    }
}
