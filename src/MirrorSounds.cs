/*
 * Plays the mirror sounds through MasterAudio groups. The cycle sound's group volume is read once,
 * on the first play, and reapplied instantly before each later play. The cycle sound fades out
 * over 0.2 s when stopped or when the component is disabled.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class MirrorSounds : MonoBehaviour {

    private float cycleVolume = 0;
    public void PlayMirrorAbsorbSound()
    {
        MasterAudio.PlaySoundAndForget("gui_inventory_mirror_action");
    }

    public void PlayMirrorCycleSound()
    {
        // Zero means the volume has not been read yet. A group whose real volume is zero is read
        // again on every play.
        if(cycleVolume == 0)
        {
            cycleVolume = MasterAudio.GetGroupVolume("gui_inventory_mirror_cycle");
        }
        MasterAudio.PlaySound("gui_inventory_mirror_cycle");
        // A zero-length fade snaps the group straight back to the cached volume.
        MasterAudio.FadeSoundGroupToVolume("gui_inventory_mirror_cycle", cycleVolume, 0);
    }
    private void OnDisable()
    {
        StopMirrorCycleSound();
    }
    public void StopMirrorCycleSound()
    {
        MasterAudio.FadeOutAllOfSound("gui_inventory_mirror_cycle", 0.2f);
    }

}
