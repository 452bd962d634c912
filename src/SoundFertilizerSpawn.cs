/*
 * Plays the forest fertilizer's spawning and spawned sounds through MasterAudio, one sound group
 * per public method.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundFertilizerSpawn : MonoBehaviour
{
    public void PlayFertilizedSpawn()
    {
        MasterAudio.PlaySound("forest_dungeon_fertilizer_spawn");
    }

    public void PlayFertilizerSpawned()
    {
        MasterAudio.PlaySound("forest_dungeon_fertilizer_spawned");
    }
}
