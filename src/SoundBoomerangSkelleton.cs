/*
 * Drives the boomerang skeleton's launch, loop and receive sounds through MasterAudio, with launch
 * chaining into the loop after a 1.3 second DOTween delay. A flag records whether the loop should
 * come back after a game pause: only the loop starter sets it, and every other play or stop method
 * clears it. The pause handler stops the loop on pause and starts it again on unpause only while
 * that flag is set. The loop's PlaySoundResult is kept so it can be stopped or faded, and the
 * pending delayed call is kept so stopping everything can cancel it before the loop begins.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;




public class SoundBoomerangSkelleton : MonoBehaviour
{
    /// <summary>
    /// Survives a pause because PauseUnpauseSounds never clears it, so the unpause branch can tell
    /// whether the loop was running.
    /// </summary>
    bool wasPlayingLoopSoundBeforePause;
    PlaySoundResult attackResult;
    Tween nextSoundTween;

    void Start()
    {
        GameManager.OnGamePaused += PauseUnpauseSounds;
    }

    void OnDestroy()
    {
        GameManager.OnGamePaused -= PauseUnpauseSounds;
    }

    void OnDisable()
    {
        Debug.Log("On Disable Boomerang Skeleton");
        StopBoomerangSkeletonAllSounds();
    }

    private void PauseUnpauseSounds(bool isGamePaused)
    {
        Debug.Log("IsGamePaused: "+isGamePaused);
        // The loop is stopped rather than paused, so on unpause it restarts from the beginning
        // with a new result.
        if (isGamePaused)
        {
            MasterAudio.StopAllOfSound("Boomerang_skelleton_loop");
        }
        else
        {
            if (wasPlayingLoopSoundBeforePause)
                attackResult = MasterAudio.PlaySound("Boomerang_skelleton_loop");
        }
    }

    public void PlayBoomerangSkelletonLaunch ()
    {
        wasPlayingLoopSoundBeforePause = false;
        MasterAudio.StopAllOfSound("Boomerang_skelleton_launch");
        MasterAudio.PlaySound("Boomerang_skelleton_launch");

        // The false argument makes the delay follow Time.timeScale instead of ignoring it.
        nextSoundTween = DOVirtual.DelayedCall(1.3f, PlayBoomerangSkelletonLoop, false);
    }

    public void PlayBoomerangSkelletonLoop ()
    {
        wasPlayingLoopSoundBeforePause = true;

        // Stops the earlier loop instance so repeated calls do not stack loops.
        if (attackResult != null) 
        {
            attackResult.ActingVariation.Stop();
        }

        attackResult = MasterAudio.PlaySound("Boomerang_skelleton_loop");
    }

    public void PlayBoomerangSkelletonRecieve ()
    {
        wasPlayingLoopSoundBeforePause = false;
        StopBoomerangSkeletonAllSounds();
        MasterAudio.PlaySound("Boomerang_skelleton_recieve");
    }

    public void StopBoomerangSkelletonLaunchSound ()
    {
        wasPlayingLoopSoundBeforePause = false;
        MasterAudio.StopAllOfSound("Boomerang_skelleton_launch");
    }

    public void StopBoomerangSkelletonLoopSound ()
    {
        wasPlayingLoopSoundBeforePause = false;

        if (attackResult != null) 
        {
            attackResult.ActingVariation.FadeOutNow(0.5f);
            // This delayed call is not stored in nextSoundTween, so StopBoomerangSkeletonAllSounds
            // does not cancel it.
            DOVirtual.DelayedCall(0.5f, ()=> { attackResult.ActingVariation.Stop();});
        }
    }

    public void StopBoomerangSkelletonRecieveSound ()
    {
        wasPlayingLoopSoundBeforePause = false;
        MasterAudio.StopAllOfSound("Boomerang_skelleton_recieve");
    }

    public void StopBoomerangSkeletonAllSounds()
    {
        wasPlayingLoopSoundBeforePause = false;
        StopBoomerangSkelletonLaunchSound() ;
        StopBoomerangSkelletonLoopSound() ;
        StopBoomerangSkelletonRecieveSound();
        // Cancels a pending launch-to-loop call so the loop cannot start after everything has been
        // stopped.
        if(nextSoundTween != null)
        {
            nextSoundTween.Kill();
            nextSoundTween = null;
        }
    }
}
