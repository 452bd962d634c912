/*
 * Plays the fire rhombus's beam, shot, hide and appear sounds through MasterAudio, and pauses the
 * whole "desert_dungeon_boss" bus while the game is paused. Hiding plays its sound and then pauses
 * every sound on the idle transform. Appearing unpauses that transform first and then plays its
 * sound. The pause subscription is made in Start and removed in OnDestroy.
 */
using DarkTonic.MasterAudio;
using UnityEngine;


public class Sounds_FireRhombus : MonoBehaviour
{
    /// <summary>
    /// Hide and appear pause and resume whatever sounds are playing at this transform.
    /// </summary>
    public Transform rhombusIdleSoundTransform;

    private void Start() {
        GameManager.OnGamePaused += PauseUnpauseSounds;
    }

    private void OnDestroy() {
        GameManager.OnGamePaused -= PauseUnpauseSounds;
    }

    private void PauseUnpauseSounds(bool isGamePaused) 
    {
        if (isGamePaused)
        {
            // Pausing the bus holds all its sounds in place so unpausing resumes them, unlike
            // stopping.
            MasterAudio.PauseBus("desert_dungeon_boss");
        }
        else
        {
            MasterAudio.UnpauseBus("desert_dungeon_boss");
        }
    }

    public void PlayFireRhombusBeamOpen ()
    {
        MasterAudio.PlaySound("firerhombus_beam_open");
    }

    public void PlayFireRhombusBeamClose ()
    {
        MasterAudio.PlaySound("firerhombus_beam_close");
    }

    public void PlayFireRhombusBeamAtttack ()
    {
        MasterAudio.PlaySound("firerhombus_beam");
    }


    public void PlayFireRhombusShotOpen ()
    {
        MasterAudio.PlaySound("firerhombus_shot_open");
    }

    public void PlayFireRhombusShotClose ()
    {
        MasterAudio.PlaySound("firerhombus_shot_close");
    }

    public void PlayFireRhombusShotFireBall ()
    {
        MasterAudio.PlaySound("firerhombus_shot_fireball");
    }


    public void PlayFireRhombusHide()
    {
        MasterAudio.PlaySound("firerhombus_hide");
        MasterAudio.PauseAllSoundsOfTransform(rhombusIdleSoundTransform);
    }

    public void PlayFireRhombusAppear ()
    {
        MasterAudio.UnpauseAllSoundsOfTransform(rhombusIdleSoundTransform);
        MasterAudio.PlaySound("firerhombus_appear");
    }
}
