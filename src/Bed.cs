/*
 * Lets the hero sleep in the bed, which offers only a long-press action. SleepInBed locks panels,
 * pause, movement and the bed's trigger, then fades the screen out. ChangeDayTimeEffectFromBed
 * saves, swaps the day time and schedules the static ReturnToGame two seconds later. ReturnToGame
 * fades back in and, through the static instance, reactivates the trigger 3.5 seconds after that.
 */
using EvsaLin.Platforms;
using EvsaLin.Languages.I2;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class Bed : MonoBehaviour, IActionable
{
    #region Instance Fields
    /// <summary>
    /// Lets the static ReturnToGame reach the bed; OnDestroy clears it so the delayed callback
    /// skips a destroyed bed.
    /// </summary>
    static Bed _instance;
    public bool blocked;
    ActionTrigger trigger;
    #endregion

    #region Static Fields
    /// <summary>
    /// Delegate to the static ReturnToGame, so the delayed call needs no bed instance.
    /// </summary>
    public static TweenCallback ReturnToGameAction = (ReturnToGame);
    #endregion

    #region Methods
    private void Start()
    {
        _instance = this;
        trigger = GetComponentInChildren<ActionTrigger>();
    }

    private void OnDestroy()
    {
        _instance = null;
    }

    public string GetInstantActionText()
    {
        return string.Empty;
    }

    public bool IsInstantActionBlocked()
    {
        return true;
    }

    public string GetLongPressedActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_SLEEP");
    }

    public void SleepInBed()
    {
        // Ignored unless the shop is closed and the hero can move.
        if (ShopManager.Instance.IsShopClosed && HeroMerchant.Instance.heroMerchantController.canMove)
        {
            GUIManager.Instance.canOpenPanels = false;
            GUIManager.Instance.canOpenPause = false;
            MasterAudio.PlaySound("shop_bed_sleep");
            GUIManager.Instance.FadeOut(ChangeDayTimeEffectFromBed, 0.5f);
            HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
            // Stays off until ActivateAction turns it back on after the fade-in.
            trigger.DeactivateWithCollider();
        }
    }

    //Bed mechanic manager
    private void ChangeDayTimeEffectFromBed()
    {
        GameManager.Instance.SaveLastPrizePerItem();
        GameManager.Instance.SaveCultureInfo();
        TimeManagerV2.Instance.SwapDayTime();
        GameManager.Instance.SaveSlotOnGoToDungeon(true);
        ShopManager.Instance.GameSlot_OnSaveToDungeon(GameManager.Instance.currentGameSlot);
        // ReturnToGame fires two seconds later; the price registration and helper removal below
        // run at once, before it.
        DOVirtual.DelayedCall(2.0f, ReturnToGameAction);
        ItemPriceManager.Instance.RegisterEndOfRun();

        // Any ShopHelper in the scene is destroyed when the day ends.
        ShopHelper helper = FindObjectOfType<ShopHelper>();
        if (helper)
        {
            Destroy(helper.gameObject);
        }
    }

    public static void ReturnToGame()
    {
        HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
        GUIManager.Instance.FadeIn(delegate
        {
            if (_instance)
            {
                _instance.Invoke("ActivateAction", 3.5f);
            }
            ShopManager.Instance.PlayWillBedAnimation();
            GUIManager.Instance.DisableCurrentPanel();
            GUIManager.Instance.dayAfternoonPanel.SetAngle(TimeManagerV2.Instance.CurrrentDayTime);
            GUIManager.Instance.dayAfternoonPanel.PlayWheelBounceAnimation();
        }, 0.5f, false);
    }

    void ActivateAction()
    {
        trigger.ActivateWithCollider();
    }

    /// <summary>
    /// Sleeping is blocked while the flag is set, the shop is not closed, or the shop is still
    /// closing or waiting for a result.
    /// </summary>
    public bool IsLongPressedActionBlocked()
    {
        return blocked || !ShopManager.Instance.IsShopClosed || ShopManager.Instance.IsWaitingToCloseShop || ShopManager.Instance.IsShopWaitingForResult;
    }

    public void PlayPavementStepSounds()
    {
        MasterAudio.PlaySound("will_step_town_pavement");
    }
    #endregion
}
