/*
 * Plays the "ghost_gloves_shoot" MasterAudio sound each time the projectile method is called.
 */
using UnityEngine;
using DarkTonic.MasterAudio;


public class SoundGhostGloves : MonoBehaviour
{
    public void PlayGhostProjectileSound() {
        MasterAudio.PlaySound("ghost_gloves_shoot");
    }
}
