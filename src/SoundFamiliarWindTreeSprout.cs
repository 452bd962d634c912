/*
 * Plays the "familiar_windtreesprout_attack" MasterAudio sound each time the attack method is
 * called.
 */
using UnityEngine;
using DarkTonic.MasterAudio;


public class SoundFamiliarWindTreeSprout : MonoBehaviour
{
    public void PlayFamiliarWindTreeAttack ()
    {
        MasterAudio.PlaySound("familiar_windtreesprout_attack");
    }
}
