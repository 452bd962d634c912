/*
 * Plays the mother golem's sound groups through MasterAudio, one group per public method. Only the
 * movement sound is placed in 3D at this object's transform; the open, attack, close and fire
 * sounds play without a position.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class MotherGolemSounds : MonoBehaviour
{
    public void PlayMothergolemMove()
    {
        // Plays at this object's transform rather than as a 2D sound, so the movement is heard
        // from where the golem is.
        MasterAudio.PlaySound3DAtTransform("desert_dungeon_patrol_golem_move", this.transform);
    }

    public void PlayMotherGolemOpen()
    {
        MasterAudio.PlaySound("desert_dungeon_mother_golem_open");
    }

    public void PlayMotherGolemAttack()
    {
        MasterAudio.PlaySound("desert_dungeon_lava_catapult_attack");
    }
    public void PlayMotherGolemClose()
    {
        MasterAudio.PlaySound("desert_dungeon_mother_golem_close");
    }
    public void PlayMotherGolemFire()
    {
        MasterAudio.PlaySound("desert_dungeon_mother_golem_fire");
    }
}
