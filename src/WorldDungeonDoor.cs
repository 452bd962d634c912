/*
 * Drives a dungeon entrance portal that opens and closes as the hero comes within a set distance,
 * absorbs the hero into the dungeon and spits them back out on return. UpdateByCulturesDefeated
 * decides from the save slot's defeated-culture bit flags whether the door is locked, which turns
 * distance opening and the action trigger off or on. Update then toggles OpenPortal and
 * ClosePortal, which set animator triggers and enable the trigger and collider only while the
 * portal is open. Entering runs AbsorbPlayerAndTeleportPlayerToDungeon, then PlayAbsorbAnimation
 * once the hero reaches the absorb point. Returning runs PlaySpitAnimation, then
 * OnFinishedSpitAnimation, which restores the hero at the spawn point.
 */
using EvsaLin.Languages.I2;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;
using System;
using Sirenix.OdinInspector;

public class WorldDungeonDoor : MonoBehaviour, IActionable {

    [HideInInspector]
    public Animator portalAnimator;

    public ItemMaster.Culture dungeonType;
    public Transform sign;
    public GameObject blockedGameObject;

    public Transform pointToAbsorbPlayer;
    public Transform pointToSpawnPlayer;

    public bool isCinematic;

    public ParticleSystem warpParticleSystem;

    public static Action<ItemMaster.Culture, bool> OnDungeonPortalActivate;
    public Action<ItemMaster.Culture> OnWillHitTheFloorOnSpit;
	public static Action<ItemMaster.Culture> OnFinishedSpitAnimationEvent;

    /// <summary>
    /// When false, Update never opens or closes the portal; LockDoor clears it and UnlockDoor sets
    /// it.
    /// </summary>
    public bool openByDistance = true;
    public float distanceToOpenPortal = 70;

    /// <summary>
    /// Tracks the portal's open state so Update calls OpenPortal or ClosePortal only once per
    /// change, not every frame.
    /// </summary>
    public bool isPortalOpen = false;
    private bool isPortalAbsorbingPlayer = false;

    private ActionTrigger trigger;
    private BoxCollider2D triggerCollider;

    private Vector2 signPos;

    /// <summary>
    /// Handle of the looping "opened" sound, kept so ClosePortal, PlayAbsorbAnimation and the next
    /// PlayPortalDoorOpenedSound can stop it.
    /// </summary>
    private PlaySoundResult doorOpenned = null;

    virtual public void Awake() {
        // The sign's starting position is saved here so UnlockDoor can put it back after LockDoor
        // has moved it.
        if (sign)
            signPos = sign.position;
        Init();
    }

    public void Init() {
        portalAnimator = GetComponent<Animator>();
        isPortalOpen = false;
        isPortalAbsorbingPlayer = false;
        trigger = GetComponent<ActionTrigger>();
        triggerCollider = GetComponent<BoxCollider2D>();
        // The portal starts closed and cannot be used until OpenPortal enables these.
        trigger.enabled = false;
        triggerCollider.enabled = false;
    }

    public void UpdateByCulturesDefeated() {

        GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;
        ItemMaster.Culture lastCultureDefeated = ItemMaster.Culture.Merchant;
        ItemMaster.Culture currentDungeonCultureStatus = ItemMaster.Culture.Golem;

        // Bit i of culturesDefeated marks culture i as defeated; the highest set bit wins. For
        // example, with flags 0b0101, the last match is i = 2, so lastCultureDefeated is culture 2
        // and the status is culture 3. With no bits set, the Merchant and Golem defaults stay.
        for (int i = 0; i < 5; i++) { //Set the dungeon status by each culture
            if (((int)Math.Pow(2, i) & currentGameSlot.culturesDefeated) > 0) {
                lastCultureDefeated = (ItemMaster.Culture)i;
                currentDungeonCultureStatus = (ItemMaster.Culture)i + 1;
            }
        }

        // Wanderer doors are always unlocked, whatever the progress.
        if (dungeonType == ItemMaster.Culture.Wanderer) {
            UnlockDoor();
            return;
        }

        // Unknown doors, and any progress whose last defeated culture is Developer, leave the lock
        // state unchanged. A door is locked only when its culture comes after the current status
        // and it is not the Golem door.
        if (dungeonType != ItemMaster.Culture.Unknown && lastCultureDefeated != ItemMaster.Culture.Developer) {
            if (dungeonType > currentDungeonCultureStatus && dungeonType != ItemMaster.Culture.Golem) {
                LockDoor();
            } else {
                UnlockDoor();
            }
        }
    }

    public void LockDoor() {
        // Moves the sign to the door's x, keeping its own y and setting z to 0.
        if (sign)
            sign.transform.position = new Vector3(transform.position.x, sign.position.y, 0);

        if (blockedGameObject != null) {
            blockedGameObject.SetActive(true);
        }
        trigger.DeactivateWithCollider();
        openByDistance = false;
    }

    public void UnlockDoor() {
        if (sign)
            sign.transform.position = signPos;

        if (blockedGameObject != null) {
            blockedGameObject.SetActive(false);
        }
        openByDistance = true;
        trigger.ActivateWithCollider();
    }

    public void SetDistanceToOpenPortal(float distance) {
        distanceToOpenPortal = distance;
    }

    public void PlaySpitAnimation() {

        HeroMerchantController heroMerchantController = HeroMerchant.Instance.heroMerchantController;

        //Forbid player to make any movement
        heroMerchantController.ForbidMovement();

        //Prevent player from changing panels
        GUIManager.Instance.PreventPanelChange();

        // Clears any pending open or close trigger so it cannot fire after the spit animation.
        portalAnimator.ResetTrigger("ClosePortal");
        portalAnimator.ResetTrigger("OpenPortal");
        portalAnimator.SetTrigger("SpitPlayerOut");
        MasterAudio.PlaySound("dungeon_entrance_slime_door_spit");
    }

    public void OnWillHitTheFloor() {
        if (OnWillHitTheFloorOnSpit != null)
            OnWillHitTheFloorOnSpit(dungeonType);
    }

    public void OnFinishedSpitAnimation() {

        // The static event fires for every spit, including cinematic ones. The hero restore below
        // runs only for non-cinematic spits.
        if (OnFinishedSpitAnimationEvent != null)
            OnFinishedSpitAnimationEvent(dungeonType);

        if (!isCinematic) {

            HeroMerchantController heroMerchantController = HeroMerchant.Instance.heroMerchantController;

            HeroMerchant.Instance.heroMerchantStats.RecoverAllHealth();

            HeroMerchant.Instance.ChangeToDungeonMode();

            if(HeroMerchant.Instance.familiars != null) {
                int length = HeroMerchant.Instance.familiars.Count;
                for (int i = 0; i < length; i++) {
                    HeroMerchant.Instance.familiars[i].OnChangeToDungeonEntranceArea();
                }
            }

            // The hero is teleported before the art is shown and movement is allowed.
            heroMerchantController.TeleportTo(pointToSpawnPlayer.position);
            heroMerchantController.EnableHeroMerchantArt(true);
            heroMerchantController.AllowMovement();
            heroMerchantController.EnableMoveInput();
            heroMerchantController.SetDirection(HeroMerchantController.Direction.Front);

            //Allow player to change panels
            GUIManager.Instance.AllowPanelChange();

            //Camera Changes
            CameraManager.Instance.SetDungeonEntrancesArea();
            CameraManager.Instance.SetFollowTarget(null);

            ShopManager.GiveWillBedBenefits(GameManager.Instance.currentGameSlot.townboardSaveInfo.GetBedLevel());

            //Play unlock boss animation
            ItemMaster.Culture culture = GameManager.Instance.bossDefeatedCulture;
            // The unlock boss animation plays only when the recorded defeated boss culture is
            // Golem, Forest, Desert, Tech or Unknown.
            if (culture == ItemMaster.Culture.Golem || culture == ItemMaster.Culture.Forest || culture == ItemMaster.Culture.Desert || culture == ItemMaster.Culture.Tech ||
                GameManager.Instance.bossDefeatedCulture == ItemMaster.Culture.Unknown) {
                GameManager.Instance.PlayUnlockBossAnimationAfterEmblem(true);
            }


        }

        // Reset even for cinematic spits, so Update will reopen the portal if the hero stays
        // within range.
        isPortalOpen = false;
    }

    public void AbsorbPlayerAndTeleportPlayerToDungeon() {

        GUIManager.Instance.canOpenPanels = false;
        GUIManager.Instance.canOpenPause = false;

        //Disable movement input to player
        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();

        // The hero walks to the absorb point over 0.5 seconds, and the absorb animation starts
        // only when that move completes.
        HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint(new Vector2(pointToAbsorbPlayer.position.x, pointToAbsorbPlayer.position.y), 0.5f, true, false).OnComplete(PlayAbsorbAnimation);

        // Turned off at once so the enter action cannot be triggered again while the hero is being
        // moved in.
        trigger.DeactivateWithCollider();
    }

    virtual public void LoadDungeon() {

        // Sets the hero's step sound for the dungeon's culture; Unknown reuses the desert sound,
        // and Merchant and Developer leave it unchanged.
        switch (dungeonType) {
            case ItemMaster.Culture.Merchant:
                break;
            case ItemMaster.Culture.Golem:
                HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_golem_dungeon");
                break;
            case ItemMaster.Culture.Forest:
                HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_forest_dungeon");
                break;
            case ItemMaster.Culture.Desert:
                HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_desert_dungeon");
                break;
            case ItemMaster.Culture.Tech:
                HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_tech_dungeon");
                break;
            case ItemMaster.Culture.Unknown:
                HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_desert_dungeon");
                break;
            case ItemMaster.Culture.Developer:
                break;
        }

        // Listeners are told which culture's dungeon to load; the flag passed is always false
        // here.
        if (OnDungeonPortalActivate != null)
            OnDungeonPortalActivate(dungeonType, false);
    }

    public void PlayAbsorbAnimation() {
        MasterAudio.PlaySound("dungeon_entrance_slime_door_absorb");
        // Stops the open-portal loop so it does not keep playing during absorption.
        if (doorOpenned != null)
            doorOpenned.ActingVariation.Stop(false, false);
        // While this is true, Update does not close the portal even if the hero leaves the
        // distance check. FinishedPlayingAbsorbAnimation clears it.
        isPortalAbsorbingPlayer = true;
        portalAnimator.SetTrigger("AbsorbPlayer");
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("dungeonEntranceAbsorbVibrationIntensity"), Constants.GetFloat("dungeonEntranceAbsorbVibrationDuration"));

        if(HeroMerchant.Instance.familiars != null) {
            //Delayed familiars fade hiding so they don't get fade by the game starting the game scene while animation is still playing
            DOVirtual.DelayedCall(1.0f, () => { FamiliarsManager.TeleportFamiliarsTo(new Vector3(15000, 15000, 0), true, false); });
        }
    }

    public void DisableHeroMerchantArtFromPortalAnimation() {
        HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
    }

    public void FinishedPlayingAbsorbAnimation() {
        isPortalAbsorbingPlayer = false;
        warpParticleSystem.Stop();
    }

    public void Update() {
        if (openByDistance && !isPortalAbsorbingPlayer) {
            // The distance is measured in 2D between the door and the hero. A missing hero
            // instance counts as out of range and closes an open portal.
            if (HeroMerchant.Instance != null && Vector2.Distance(transform.position, HeroMerchant.Instance.transform.position) < distanceToOpenPortal) {
                if (!isPortalOpen) {
                    isPortalOpen = true;
                    OpenPortal();
                    warpParticleSystem.Play();
                }
            } else {
                if (isPortalOpen) {
                    isPortalOpen = false;
                    ClosePortal();
                    warpParticleSystem.Stop();
                }
            }
        }
    }

    /// <summary>
    /// Sets the "opened" animator trigger and marks the portal open without changing the trigger or
    /// collider.
    /// </summary>
    public void OpennedPortal() {
        portalAnimator.SetTrigger("OpennedPortal");
        isPortalOpen = true;
    }

    virtual public void OpenPortal() {
        // Wanderer portals open silently and without vibration but still enable the trigger.
        if (dungeonType != ItemMaster.Culture.Wanderer) {
            MasterAudio.PlaySound("dungeon_entrance_slime_door_open");
        }
        portalAnimator.ResetTrigger("ClosePortal");
        portalAnimator.SetTrigger("OpenPortal");
        trigger.enabled = true;
        triggerCollider.enabled = true;
        if (dungeonType != ItemMaster.Culture.Wanderer) {
            HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("dungeonEntranceOpenVibrationIntensity"), Constants.GetFloat("dungeonEntranceOpenVibrationDuration"));
        }
    }

    virtual public void ClosePortal() {
        if (dungeonType != ItemMaster.Culture.Wanderer)
            MasterAudio.PlaySound("dungeon_entrance_slime_door_close");
        if (doorOpenned != null) {
            doorOpenned.ActingVariation.Stop(false, false);
        }
        portalAnimator.ResetTrigger("OpenPortal");
        portalAnimator.SetTrigger("ClosePortal");
        trigger.enabled = false;
        triggerCollider.enabled = false;
        // The close vibration reuses the open-vibration constants and starts 0.2 seconds after the
        // close.
        if (dungeonType != ItemMaster.Culture.Wanderer)
            DOVirtual.DelayedCall(0.2f, () => { HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("dungeonEntranceOpenVibrationIntensity"), Constants.GetFloat("dungeonEntranceOpenVibrationDuration")); });
    }

    public void UpdatePortalState() {
        // Copies the tracked open state into the animator's bool parameter.
        portalAnimator.SetBool("isPortalOpen", isPortalOpen);
    }

    virtual public void PlayPortalDoorOpenedSound() {

        // Only one loop handle is kept, so the previous loop is stopped before a new one is
        // started.
        if (doorOpenned != null) doorOpenned.ActingVariation.Stop(false, false);

        doorOpenned = MasterAudio.PlaySound("dungeon_entrance_slime_door_opened_loop");
    }
    
    
    
    /// <summary>
    /// The instant enter action is never blocked. Availability is controlled by enabling or
    /// disabling the trigger instead.
    /// </summary>
    public bool IsInstantActionBlocked() {
        return false;
    }

    public string GetInstantActionText() {
        return Localization.Get("GUI/ACTION_TRIGGER_ENTER");
    }


    public string GetLongPressedActionText() {
        return string.Empty;
    }

    /// <summary>
    /// There is no long-press action: it is always blocked, and its text is empty.
    /// </summary>
    public bool IsLongPressedActionBlocked() {
        return true;
    }
}
