/*
 * Plays the tesla dungeon's boss-door closing sound through MasterAudio when called.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundBossTeslaDoor : MonoBehaviour
{
    public void PlayTeslaBossDoor()
    {
        MasterAudio.PlaySound("tesla_dungeon_boss_door_closing");
    }
}
