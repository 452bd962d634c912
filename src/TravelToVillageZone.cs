/*
 * A trigger zone that moves the player into town. When the Player-tagged collider enters, it locks
 * panels, pause and movement, then fades out and calls GoToVillage. That call teleports the hero,
 * switches cameras, familiars and audio, then runs FadeIn 1.5 s later. isCinematic carries the
 * flag from GoToVillage to the fade-in callback, so control is restored only for non-cinematic
 * arrivals.
 */
using UnityEngine;
using EvsaLin;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class TravelToVillageZone : MonoBehaviour {

    private bool isCinematic;

	public void OnTriggerEnter2D(Collider2D other)
    {        
        if (other.CompareTag("Player") == true)
        {
            GUIManager.Instance.canOpenPanels = false;
            GUIManager.Instance.canOpenPause = false;
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();
            HeroMerchant.Instance.heroMerchantController.DisableMoveInput();

            GUIManager.Instance.FadeOut(GoToVillage, 0.5f);
        }
    }

    /// <summary>
    /// A parameterless overload, so the method can be passed to FadeOut as a callback.
    /// </summary>
    public void GoToVillage()
    {
        GoToVillage(false);
    }

    public void GoToVillage(bool iscinematic = false)
    {
        isCinematic = iscinematic;
        GUIManager.Instance.GoToDungeonLoadingPanel();

        GUIManager.Instance.DisableCurrentPanel();

        // New Hero merchant position
        HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_town_pavement");
        // Uses the last entrance the hero passed when one is recorded, else the east entrance.
        HeroMerchant.Instance.heroMerchantController.TeleportTo((VillageManager.Instance.lastVillageEntrancePoint != null)
            ? VillageManager.Instance.lastVillageEntrancePoint.transform.position
            : VillageManager.Instance.villageEntrancePointEast.transform.position);
                
        ShopManager.Instance.PlacePolynavInTown();

        // Change familiars varaibles
        if (HeroMerchant.Instance.familiars != null)
        {
            for (int i = 0, length = HeroMerchant.Instance.familiars.Count; i < length; i++)
            {
                HeroMerchant.Instance.familiars[i].OnChangeToTownArea();
            }            
        }

        // Extend cameras
        CameraManager.Instance.SetTownArea();
        CameraManager.Instance.SetFollowTarget();
        
        // Invoked by method name, so renaming FadeIn breaks this call.
        Invoke("FadeIn", 1.5f);
        
        // Music
        if (!iscinematic)
        {
            // AMBIENTS GSX
            if (TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning)
            {
                AmbientSoundManager.PlayTownMorningAmbient();
            }
            else
            {
                AmbientSoundManager.PlayTownNightAmbient();
            }
            PlaylistManager.Instance.StartTownPlaylist();
        }
        else
        {
            // Cinematic arrivals skip the ambient sound and playlist and only reset town volumes.
            PlaylistManager.Instance.TownResetVolumes();
        }
    }

    void FadeIn()
    {
        // Activate FadeIn/FadeOut Effect
        GUIManager.Instance.FadeIn(() =>
        {
            // Hero merchant should be able to move
            if (!isCinematic)
            {
                HeroMerchant.Instance.heroMerchantController.AllowMovement();
                HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
                GUIManager.Instance.canOpenPanels = true;
                GUIManager.Instance.canOpenPause = true;
            }
        }, 0.5f, true);
    }
}
