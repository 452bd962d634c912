/*
 * Plays one of three mechanic sword sound groups through MasterAudio, one group per public method,
 * so each sound can be triggered on its own.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundMechanicSword : MonoBehaviour
{
    public void PlayMechanicSwordSound()
    {
        MasterAudio.PlaySound("mechanig_sword_01");
    }
    public void PlayMechanicSwordSound2()
    {
        MasterAudio.PlaySound("mechanig_sword_02");
    }
    public void PlayMechanicSwordSound3()
    {
        MasterAudio.PlaySound("mechanig_sword_03");
    }

}
