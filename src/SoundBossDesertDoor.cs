/*
 * Plays the desert dungeon's boss-door closing sound and next-level door sound through
 * MasterAudio, one sound group per public method.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
public class SoundBossDesertDoor : MonoBehaviour
{
    public void PlayDesertBossdoor()
    {
        MasterAudio.PlaySound("desert_dungeon_boss_door_closing");
    }

    public void PlayDesertLevelDoor()
    {
        MasterAudio.PlaySound("desert_dungeon_next_level_door");
    }
}
