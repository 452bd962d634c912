/*
 * Plays and stops the dimensional police sounds through MasterAudio, keeping the PlaySoundResult
 * of most of them so a later stop can halt that exact variation and then every instance of the
 * same sound by name. The idle sound is played in 3D at this object's transform and tracked by a
 * flag. The pause handler stops idle on pause while keeping the flag, then restarts idle on
 * unpause if the flag is still set. The pause subscription follows enable and disable, and
 * disabling also stops idle.
 */
using DarkTonic.MasterAudio;
using UnityEngine;


public class SoundsDimensionalPolice : MonoBehaviour
{
    PlaySoundResult playSoundIdle;
    PlaySoundResult playSoundWave;
    PlaySoundResult playResultShotgun;
    PlaySoundResult playResultCrash;
    PlaySoundResult playResultStartAttack;
    PlaySoundResult playResultShutDown;

    public Transform soundTransform;

    /// <summary>
    /// Set by PlayDimensionalPoliceIdle and cleared by StopDimensionalPoliceIdle; the pause handler
    /// preserves it across its own stop call.
    /// </summary>
    bool idleIsPlaying;

    public void OnEnable() {
        GameManager.OnGamePaused += GameManager_OnGamePaused;
    }

    void OnDisable ()
    {
        StopDimensionalPoliceIdle();
        GameManager.OnGamePaused -= GameManager_OnGamePaused;
    }

    private void GameManager_OnGamePaused(bool isGamePaused)
    {
        if (isGamePaused)
        {
            if (playSoundIdle != null && playSoundIdle.ActingVariation != null)
            {
                // StopDimensionalPoliceIdle clears idleIsPlaying, so the value is saved and put
                // back; without this, unpausing would never restart idle.
                bool wasIdlePlaying = idleIsPlaying;
                StopDimensionalPoliceIdle();
                idleIsPlaying = wasIdlePlaying;
            }
        }
        else
        {
            // Requires idle to have been played at least once, and restarts it from the start
            // since the pause stopped it rather than pausing it.
            if (playSoundIdle != null && playSoundIdle.ActingVariation != null && idleIsPlaying)
            {
                PlayDimensionalPoliceIdle();
            }
        }
    }
    
    public void PlayDimensionalPoliceIdle ()
    {
        Debug.Log("Play IDLE");
        idleIsPlaying = true;
        playSoundIdle = MasterAudio.PlaySound3DAtTransform("dimensionalpolice_idle", this.transform);
    }

    public void PlayDimensionalPoliceWave ()
    {
        playSoundWave = MasterAudio.PlaySound("dimensionalpolice_wave");
    }

    public void PlayDimensionalPoliceShotgun ()
    {
        Debug.Log("Call shorgun SOUND");
        playResultShotgun = MasterAudio.PlaySound("dimensionalpolice_shotgun");
    }

    public void PlayDimensionalPoliceCrash ()
    {
        playResultCrash = MasterAudio.PlaySound("dimensionalpolice_crash");
    }

    public void PlayDimensionalPoliceStartAttack ()
    {
        playResultStartAttack = MasterAudio.PlaySound("dimensionalpolice_startattack");
    }

    public void PlayDimensionalPoliceShutDown ()
    {
        playResultShutDown = MasterAudio.PlaySound("dimensionalpolice_shutdown");
    }


    public void StopDimensionalPoliceIdle ()
    {
        // Each play replaces playSoundIdle, so the transform-wide and by-name stops also reach
        // idle instances started by earlier calls.
        if (playSoundIdle != null)
            playSoundIdle.ActingVariation.Stop();

        MasterAudio.StopAllSoundsOfTransform(this.transform);
        MasterAudio.StopAllOfSound("dimensionalpolice_idle");
        idleIsPlaying = false;
    }

    public void StopDimensionalPoliceWave ()
    {
        if (playSoundWave != null)
            playSoundWave.ActingVariation.Stop();
        
        MasterAudio.StopAllOfSound("dimensionalpolice_wave");
    }

    public void StopDimensionalPoliceShotgun ()
    {
        if (playResultShotgun != null)
            playResultShotgun.ActingVariation.Stop();
        MasterAudio.StopAllOfSound("dimensionalpolice_shotgun");
    }

    public void StopDimensionalPoliceCrash ()
    {
        if (playResultCrash != null)
            playResultCrash.ActingVariation.Stop();

        MasterAudio.StopAllOfSound("dimensionalpolice_crash");
    }

    public void StopDimensionalPoliceStartAttack ()
    {
        if (playResultStartAttack != null)
            playResultStartAttack.ActingVariation.Stop();

        MasterAudio.StopAllOfSound("dimensionalpolice_startattack");
    }

    public void StopDimensionalPoliceShutDown ()
    {
        if (playResultShutDown != null)
            playResultShutDown.ActingVariation.Stop();

        MasterAudio.StopAllOfSound("dimensionalpolice_shutdown");
    }

    /// <summary>
    /// Covers the crash, start-attack and shutdown sounds; idle, wave and shotgun are not stopped
    /// here.
    /// </summary>
    public void StopAllDimensionalPoliceSounds ()
    {
        StopDimensionalPoliceCrash() ;
        StopDimensionalPoliceStartAttack() ;
        StopDimensionalPoliceShutDown() ;
        StopDimensionalPoliceShutDown() ;
    }


    /// <summary>
    /// Reload and start-wave keep no result and have no stop method in this class.
    /// </summary>
    public void PlayDimensionalPoliceReload ()
    {
        MasterAudio.PlaySound("dimensionalpolice_reload");
    }

    public void PlayDimensionalPoliceStartWave ()
    {
        MasterAudio.PlaySound("dimensionalpolice_startwave");
    }
}
