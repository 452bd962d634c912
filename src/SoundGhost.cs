/*
 * Two public methods play the ghost's dash and vulnerable sounds through MasterAudio, one sound
 * each.
 */
using UnityEngine;
using DarkTonic.MasterAudio;


public class SoundGhost : MonoBehaviour
{
    public void PlayGhostDash() {
        MasterAudio.PlaySound("ghost_dash");
    }

    public void PlayGhostVulnerable() {
        MasterAudio.PlaySound("ghost_vulnerable");
    }
}
