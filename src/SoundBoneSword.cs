/*
 * Plays the "bone_sword" MasterAudio sound through three public entry points that all fire the
 * same sound.
 */
using DarkTonic.MasterAudio;
using UnityEngine;


public class SoundBoneSword : MonoBehaviour
{
	public void PlayBoneSwordAttack() 
    {
        MasterAudio.PlaySound("bone_sword");
    }

	public void PlayBoneSwordAttack2() 
    {
        MasterAudio.PlaySound("bone_sword");
    }

    public void PlayBoneSwordAttack3() 
    {
        MasterAudio.PlaySound("bone_sword");
    }

}
