/*
 * Plays the golem dungeon's flying repair pick sound through MasterAudio when called.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
public class SoundFlyingRepairPick : MonoBehaviour
{
    public void PlayFlyingRepairPick()
    {
        MasterAudio.PlaySound("golem_dungeon_flyingrepair_pick");
    }
}
