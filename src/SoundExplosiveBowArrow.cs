/*
 * Plays the "explosive_bow" MasterAudio sound each time PlayExplosionArrowSound is called.
 */
using DarkTonic.MasterAudio;
using UnityEngine;


public class SoundExplosiveBowArrow : MonoBehaviour
{
    public void PlayExplosionArrowSound() 
    {
        MasterAudio.PlaySound("explosive_bow");
    }
}
