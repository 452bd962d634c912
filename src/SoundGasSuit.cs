/*
 * Plays the "gassuit_shot" MasterAudio sound each time PlayGasSuitShot is called.
 */
using DarkTonic.MasterAudio;
using UnityEngine;


public class SoundGasSuit : MonoBehaviour
{
    public void PlayGasSuitShot()
    {
        MasterAudio.PlaySound("gassuit_shot");
    }
}
