/*
 * Runs a shop entrance door through two animator bools, "ShopOpened" and "DoorOpened", plays the
 * matching sounds, and moves the hero between the shop interior and the village using fades,
 * teleports, camera moves and music changes. When a visitor arrives, the door opens on a short
 * timer. OpenDoorUntilCondition instead keeps the door open while FixedUpdate polls a condition.
 * The tutorial entry shows a chain of image panels for the current shop level, counted down
 * through ImageConfirmationPanel.OnImageConfirmed, before movement returns. The IActionable
 * members pick the prompt texts and block actions based on ShopManager state.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using EvsaLin.Languages.I2;
using UnityEngine;

public class ShopEntranceDoor : MonoBehaviour, IActionable
{





    /// <summary>
    /// Set by OpenShop and CloseShop, and read by SwapShopOpenOrClose to pick which of the two to
    /// call.
    /// </summary>
    public bool opened = false;

    public PolyNavObstacle obstacle;

    public Animator doorAnimator;
    public bool blocked;
    public GameObject popupPrefab;
    public ParticleSystem glowParticle;

    /// <summary>
    /// Popup spawned one second into the tutorial entry and destroyed 1.5 seconds later if it still
    /// exists.
    /// </summary>
    private Animator _popupanimator;
    [HideInInspector]
    public bool playerOnDoorEntranceTrigger;


    /// <summary>
    /// Switched between the enter and exit texts as the hero crosses the door.
    /// </summary>
    private string _actionText;
    private List<ActionTrigger> _actionTriggers = new List<ActionTrigger>();

    /// <summary>
    /// Number of tutorial panels still waiting for confirmation. It is set when entering with the
    /// tutorial and decremented on each confirmation.
    /// </summary>
    private int remainingPanels;

    /// <summary>
    /// Forced-open state. While _doorOpenForced is true, VisitiorOpenShop and
    /// OpenDoorUntilCondition return early, and FixedUpdate polls _doorOpenCondition.
    /// </summary>
    private float _doorOpenDelay;
    private bool _doorOpenForced;
    private Func<bool> _doorOpenCondition;



    private void Awake()
    {
        _actionText = Localization.Get("GUI/ACTION_TRIGGER_EXIT");
    }

    #region Mono Behaviors Methods

    private void Start()
    {
        // Resets both animator bools without sound, so the scene starts with the shop and door
        // closed.
        CloseShopWithoutSound();
        playerOnDoorEntranceTrigger = false;
        // Caches every ActionTrigger on this object; they are enabled on entering the shop and
        // disabled on leaving.
        _actionTriggers.AddRange(GetComponents<ActionTrigger>());
    }

    private void FixedUpdate()
    {
        if (!_doorOpenForced) return;
        // Checked every physics step. Once it returns true, the forced state is cleared and
        // CloseDoor is scheduled after the stored delay. For example, a delay of 2 closes the door
        // 2 seconds after the first true result.
        var r = _doorOpenCondition.Invoke();
        if (!r) return;
        _doorOpenForced = false;
        _doorOpenCondition = null;
        // Cancelling first replaces any pending close, so only one CloseDoor is scheduled.
        CancelInvoke(nameof(CloseDoor));
        Invoke(nameof(CloseDoor), _doorOpenDelay);
        _doorOpenDelay = 0;
    }

    /// <summary>
    /// Each visitor reopens the door and restarts a 4-second timer. With two visitors 3 seconds
    /// apart, the door closes 4 seconds after the second.
    /// </summary>
    public void VisitiorOpenShop()
    {
        if (_doorOpenForced) return;
        OpenDoor();
        CancelInvoke(nameof(CloseDoor));
        Invoke(nameof(CloseDoor), 4);
    }

    public void OpenDoorUntilCondition(Func<bool> close, float delay)
    {
        if (_doorOpenForced) return;
        OpenDoor();
        _doorOpenForced = true;
        _doorOpenCondition = close;
        _doorOpenDelay = delay;
    }

    /// <summary>
    /// Acts only while the shop is closed. It sends CloseShopMessage to each generated visitor,
    /// locks panels and pause, and fades out into GoToVillage.
    /// </summary>
    public void ExitShop()
    {
        if (ShopManager.Instance.IsShopClosed)
        {
            PlaylistManager.Instance.FadeOutAllMusic();
            OpenDoor();
            for (int i = 0; i < ShopManager.Instance.visitorGenerator.generatedVisitors.Count; i++)
            {
                var character = ShopManager.Instance.visitorGenerator.generatedVisitors[i] as Visitor;
                character.SendAgentMessage<CloseShopMessage>();
            }
            GUIManager.Instance.canOpenPanels = false;
            GUIManager.Instance.canOpenPause = false;
            GUIManager.Instance.FadeOut(GoToVillage);
            _actionTriggers.ForEach(trigger => trigger.DeactivateWithCollider());
        }
    }

    #endregion

    public void SwapShopOpenOrClose()
    {
        if (opened) CloseShop();
        else OpenShop();
    }

    public void OpenShop()
    {
        ShopManager.Instance.OpenShop();
        opened = true;
        PlayOpenShopSound();
        OpenVisitorDoor();
    }

    /// <summary>
    /// Closes the door at once only when no timed CloseDoor is pending; otherwise the timer closes
    /// it.
    /// </summary>
    public void CloseShop()
    {
        ShopManager.Instance.CloseShop();
        opened = false;
        CloseVisitorDoor();
        if (!IsInvoking("CloseDoor"))
        {
            CloseDoor();
        }
        PlayCloseShopSound();
    }

    private void CloseShopWithoutSound()
    {
        opened = false;
        doorAnimator.SetBool("ShopOpened", opened);
        doorAnimator.SetBool("DoorOpened", false);
    }

    /// <summary>
    /// Entry without the tutorial. GoToShop's default argument means movement returns when the
    /// fade-in ends.
    /// </summary>
    public void OpenDoorFromOutside()
    {
        MasterAudio.PlaySound("shop_door_opening");
        HUDManager.Instance.HideAll();
        GUIManager.Instance.canOpenPanels = false;
        GUIManager.Instance.canOpenPause = false;
        GUIManager.Instance.FadeOut(() =>
        {
            GoToShop();
        });
        _actionTriggers.ForEach(trigger => trigger.ActivateWithCollider());
    }

    /// <summary>
    /// Tutorial entry. Movement stays off until the panels are confirmed. Only at shop level 4 does
    /// the fade-in itself restore movement.
    /// </summary>
    public void OpenDoorFromOutsideAndShowTutorial()
    {
        MasterAudio.PlaySound("shop_door_opening");
        HUDManager.Instance.HideAll();
        GUIManager.Instance.canOpenPanels = false;
        GUIManager.Instance.canOpenPause = false;
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        remainingPanels = GetTutorialPanelsAmountPerShopLevel();

        GUIManager.Instance.FadeOut(() =>
        {
            GoToShop(ShopManager.Instance.shopLevel == 4);
        });

        // The DOTween calls here pass true for ignoring time scale, so the timings hold even when
        // the game is paused or slowed.
        DOVirtual.DelayedCall(1f, () =>
        {
            _popupanimator = Instantiate(popupPrefab).GetComponent<Animator>();
            // Places the popup 27 units up and 27 units right of the hero.
            _popupanimator.transform.position = (Vector2)HeroMerchant.Instance.heroMerchantController.transform.position +
                                                Vector2.one * 27;
            _popupanimator.speed = 1.2f;
            _popupanimator.SetTrigger("ShowBubble");
            _popupanimator.SetTrigger("Warning");
            glowParticle.Play();

            DOVirtual.DelayedCall(1.5f, () =>
            {
                if(_popupanimator) Destroy(_popupanimator.gameObject);
                glowParticle.Stop();
            }, true);
        }, true);

        DOVirtual.DelayedCall(3f, () =>
        {
            // Levels 1 to 3 show panels. Any other level, including 0, restores movement straight
            // away.
            if (ShopManager.Instance.shopLevel > 0 && ShopManager.Instance.shopLevel < 4)
            {
                ImageConfirmationPanel.OnImageConfirmed += OnTutorialNewShopConfirmed;
                ShowProperTipToShopLevel();
            }
            else
            {
                HeroMerchant.Instance.heroMerchantController.AllowMovement();
                HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
            }
        }, true);

        _actionTriggers.ForEach(trigger => trigger.ActivateWithCollider());
    }

    private void ShowProperTipToShopLevel()
    {
        var path = GetTutorialPanelPath(ShopManager.Instance.shopLevel,remainingPanels);

        GUIManager.Instance.ShowImageConfirmationPopUp(Resources.Load<Sprite>(path), 2f, GetTextTipToShowInTutorial(path));
    }

    /// <summary>
    /// Converts the remaining count into a 1-based panel index. At level 1 with 2 panels, a
    /// remaining count of 2 gives "Tutorial/Lvl1_1" and a count of 1 gives "Tutorial/Lvl1_2".
    /// </summary>
    private string GetTutorialPanelPath(int shopLevel, int remainingPanels)
    {
        return "Tutorial/Lvl" + shopLevel +"_" +
               (GetTutorialPanelsAmountPerShopLevel() - remainingPanels +1 );
    }

    /// <summary>
    /// Panels per level: 2 for levels 1 and 2, and 1 for any other level.
    /// </summary>
    private int GetTutorialPanelsAmountPerShopLevel()
    {
        switch (ShopManager.Instance.shopLevel)
        {
            case 1:
                return 2;
            case 2:
                return 2;
            case 3:
                return 1;
        }

        return 1;
    }

    /// <summary>
    /// Only the second panel of levels 1 and 2 carries a warning text; every other panel gets an
    /// empty string.
    /// </summary>
    private string GetTextTipToShowInTutorial(string imagePath)
    {
        switch (imagePath)
        {
            case "Tutorial/Lvl1_2":
                return Localization.Get("GUI/VALUATION_UPDATE_WARNING");
            case "Tutorial/Lvl2_2":
                return Localization.Get("GUI/VALUATION_UPDATE_WARNING");
        }

        return string.Empty;
    }

    /// <summary>
    /// Each confirmation decrements the count. At zero the handler unsubscribes and restores
    /// movement.
    /// </summary>
    void OnTutorialNewShopConfirmed()
    {
        remainingPanels--;
        if (remainingPanels <= 0)
        {
            ImageConfirmationPanel.OnImageConfirmed -= OnTutorialNewShopConfirmed;
            HeroMerchant.Instance.heroMerchantController.AllowMovement();
            HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
        }
        else
        {
            var path = GetTutorialPanelPath(ShopManager.Instance.shopLevel, remainingPanels);
            // The next panel is deferred through a zero-delay DOTween call instead of being shown
            // from inside the confirmation event.
            DOVirtual.DelayedCall(0f, () =>
            {
                GUIManager.Instance.ShowImageConfirmationPopUp(Resources.Load<Sprite>(path), 2f, GetTextTipToShowInTutorial(path));
            }, true);
        }
    }

    #region Door functions

    public void OpenVisitorDoor()
    {
        PlayOpenShopSound();
        doorAnimator.SetBool("ShopOpened", true);
    }

    public void CloseVisitorDoor()
    {
        doorAnimator.SetBool("ShopOpened", false);
        PlayCloseShopSound();
    }

    public void CloseDoor()
    {
        doorAnimator.SetBool("DoorOpened", false);
        PlayShopDoorClosing();
    }

    public void OpenDoor()
    {
        // The sound plays before the bool is set, because PlayShopDoorOpening stays silent once
        // DoorOpened is true; reopening an open door makes no sound.
        PlayShopDoorOpening();
        doorAnimator.SetBool("DoorOpened", true);
    }

    #endregion



    /// <summary>
    /// Moves the hero to the village's outdoor entrance point and switches hero, familiars,
    /// pathfinding, camera and music to the town. Movement, panels and pause return only after the
    /// fade-in completes.
    /// </summary>
    public void GoToVillage()
    {
        HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_town_pavement");
        HeroMerchant.Instance.heroMerchantController.TeleportTo(VillageManager.Instance.willShopOutdoorEntrancePoint.transform.position);
        HeroMerchant.Instance.ChangeToDungeonMode();

        if (HeroMerchant.Instance.familiars != null)
            foreach (var fam in HeroMerchant.Instance.familiars)
            {
                fam.OnChangeToTownArea();
            }

        ShopManager.Instance.PlacePolynavInTown();

        CameraManager.Instance.TeleportCameraToPoint(VillageManager.Instance.willShopOutdoorEntrancePoint.transform.position);
        CameraManager.Instance.SetTownArea();
        CameraManager.Instance.SetFollowTarget(null);
        PlaylistManager.Instance.StopAllMusic();
        HeroMerchant.Instance.heroMerchantController.ShowHeroMerchantArmor();
        GUIManager.Instance.FadeIn(() =>
        {
            HeroMerchant.Instance.heroMerchantController.AllowMovement();
            HeroMerchant.Instance.heroMerchantController.EnableMoveInput();

            _actionText = Localization.Get("GUI/ACTION_TRIGGER_ENTER");
            GUIManager.Instance.canOpenPanels = true;
            GUIManager.Instance.canOpenPause = true;
        });
        PlayShopDoorClosing();
        PlaylistManager.Instance.StartTownPlaylist();
        // Morning gets the morning ambient; any other time of day gets the night ambient.
        if (TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning)
        {
            AmbientSoundManager.PlayTownMorningAmbient();
        }
        else
        {
            AmbientSoundManager.PlayTownNightAmbient();
        }
    }

    /// <summary>
    /// The tutorial argument is passed on to TeleportCameraToShop as its move flag. True re-enables
    /// movement after the fade.
    /// </summary>
    public void GoToShop(bool tutorial = true)
    {
        HeroMerchant.Instance.heroMerchantInventory.ToggleWeaponSet();
        HeroMerchant.Instance.heroMerchantInventory.ToggleWeaponSet();

        TownManager.Instance.ThrowOnGoToShopEvent();

        HeroMerchant.Instance.heroMerchantController.TeleportTo(ShopManager.Instance.references.shopEntrancePoint.position);

        CameraManager.Instance.StopFollowingTarget();
        HeroMerchant.Instance.ChangeToShopMode();

        ShopManager.Instance.PlacePolynavInShop();

        // The camera jump and fade-in wait 0.5 seconds after the hero is teleported.
        DOVirtual.DelayedCall(0.5f, () =>
        {
            TeleportCameraToShop(tutorial);
        });

        // Set silently here; the closing sound plays later in TeleportCameraToShop.
        doorAnimator.SetBool("DoorOpened", false);
        _actionText = Localization.Get("GUI/ACTION_TRIGGER_EXIT");
        AmbientSoundManager.StopCurrentAmbient();
        PlaylistManager.Instance.StartShopPlaylist();
    }

    /// <summary>
    /// Panels and pause are always re-enabled after the fade; movement comes back only when move is
    /// true.
    /// </summary>
    private void TeleportCameraToShop(bool move = true)
    {


        PlayShopDoorClosing();
        CameraManager.Instance.TeleportCameraToPoint(ShopManager.Instance.references.shopCameraPoint.gameObject, false);
        GUIManager.Instance.FadeIn(() =>
        {
            if (move)
            {
                HeroMerchant.Instance.heroMerchantController.AllowMovement();
                HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
            }

            GUIManager.Instance.canOpenPanels = true;
            GUIManager.Instance.canOpenPause = true;
        });
    }
    

    #region Play sounds

    public void PlayShopDoorBell()
    {
        // The bell rings only if the door is not already open, the hero is in the shop, and the
        // shop is open.
        if (!doorAnimator.GetBool("DoorOpened") && ShopManager.Instance.isWillInShop && !ShopManager.Instance.IsShopClosed)
        {
            MasterAudio.PlaySound("shop_visitor_enters_shop_bell");
        }
    }

    public void PlayOpenShopSound()
    {
        // Silent while the door is open. PlayCloseShopSound plays the same event with no check.
        if (!doorAnimator.GetBool("DoorOpened"))
        {
            MasterAudio.PlaySound("shop_open_action");
        }
    }

    public void PlayCloseShopSound()
    {
        MasterAudio.PlaySound("shop_open_action");
    }

    public void PlayShopDoorOpening()
    {
        if (!doorAnimator.GetBool("DoorOpened"))
        {
            PlayShopDoorBell();
            MasterAudio.PlaySound("shop_door_opening");
        }
    }

    public void PlayShopDoorClosing()
    {
        MasterAudio.PlaySound("shop_door_closing");
    }
    #endregion

    public void ResetHUD() { }

    #region IActionable
    /// <summary>
    /// The enter and exit action is usable only while the shop is closed, not waiting to close or
    /// for a result, and not marked blocked.
    /// </summary>
    public bool IsInstantActionBlocked() => blocked || !ShopManager.Instance.IsShopClosed || ShopManager.Instance.IsWaitingToCloseShop || ShopManager.Instance.IsShopWaitingForResult;

    public string GetInstantActionText()
    {
        return !ShopManager.Instance.isWillInShop ? Localization.Get("GUI/ACTION_TRIGGER_ENTER") : Localization.Get("GUI/ACTION_TRIGGER_EXIT");
    }

    public string GetLongPressedActionText()
    {
        return !ShopManager.Instance.IsShopClosed ? Localization.Get("GUI/ACTION_TRIGGER_HOLD_TO_CLOSE_SHOP") : Localization.Get("GUI/ACTION_TRIGGER_HOLD_TO_OPEN_SHOP");
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||. Long press is blocked when the shop cannot open, or when
    /// it is closed but generated visitors still remain.
    /// </summary>
    public bool IsLongPressedActionBlocked() => !ShopManager.Instance.canOpenShop || ShopManager.Instance.IsShopClosed && ShopManager.Instance.visitorGenerator.generatedVisitors.Count > 0;

    #endregion
}
