/*
 * Plays the "compositebow_trick" MasterAudio sound each time PlayBowCompositeTrick is called.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsCompositeBow : MonoBehaviour
{
    public void PlayBowCompositeTrick() 
    {
        MasterAudio.PlaySound("compositebow_trick");
    }
}
