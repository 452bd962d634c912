/*
 * Blacksmith NPC built on ShopkeeperInteractive. It supplies the blacksmith panel, a title
 * parameter for dialog text, its own per-slot unlock flag and a warning sign. The sign is shown
 * when RecipeManager reports an unseen blacksmith recipe at the current game-plus level. It is
 * rechecked whenever an item is added to the hero's inventory or the time of day changes. The
 * static inventory event is subscribed in Init and removed in OnDestroy.
 */
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using UnityEngine;
using EvsaLin.Languages.I2;

public class BlackSmithInteractive : ShopkeeperInteractive, IActionable
{
    public GameObject Blacksmith;

    /// <summary>
    /// Read fresh on every use, so the check always follows the current game-plus level.
    /// </summary>
    private int PlusLevel
    {
        get
        {
            return GameManager.Instance.GetCurrentGamePlusLevel();
        }
    }

    protected override void Init()
    {
        base.Init();
        HeroMerchantInventory.OnItemAddedToInventory += HeroMerchantInventory_OnItemAddedToInventory;
    }

    private void HeroMerchantInventory_OnItemAddedToInventory(ItemStack arg1, int arg2)
    {
        RefreshHasToSeeSomething();
    }

    public override void RefreshHasToSeeSomething()
    {
        bool hasSomethingToSee = false;
        hasSomethingToSee = RecipeManager.Instance.HasAnyBlacksmithRecipeUnseen(PlusLevel);
        gameObjectWarningSignal.SetActive(hasSomethingToSee);
    }

    protected override void TimeManagerV2_OnDayTimeChange(DayTime obj)
    {
        RefreshHasToSeeSomething();
    }

    protected override void OpenPanel()
    {
        GUIManager.Instance.GoToBlacksmithPanel();
    }

    protected override bool HasToPlayUnlockText()
    {
        // The unlock text plays only when the shared base condition holds and this slot has not
        // yet played the blacksmith's own text.
        return base.HasToPlayUnlockText() && !GameManager.Instance.currentGameSlot.townboardSaveInfo.blacksmithPlayedUnlockedText;
    }

    protected override void MarkUnlockTextAsPlayed()
    {
        GameManager.Instance.currentGameSlot.townboardSaveInfo.blacksmithPlayedUnlockedText = true;
    }

    /// <summary>
    /// Provides BLACKSMITH_TITLE, filled with the localized title, as a substitution for the dialog
    /// text.
    /// </summary>
    protected override KeyValuePair<string, string>[] GetDialogParams()
    {
        return new KeyValuePair<string, string>[]
        {
            new KeyValuePair<string, string>("BLACKSMITH_TITLE", Localization.Get("GUI/BLACKSMITH_TITLE"))
        };
    }

    public string GetInstantActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_TALK");
    }

    public bool IsInstantActionBlocked()
    {
        return false;
    }

    public string GetLongPressedActionText()
    {
        return string.Empty;
    }

    public bool IsLongPressedActionBlocked()
    {
        return true;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        HeroMerchantInventory.OnItemAddedToInventory -= HeroMerchantInventory_OnItemAddedToInventory;
    }
}
