/*
 * Rival NPC built on ShopkeeperInteractive that opens the rival panel. Its stand is the
 * ActionTrigger on the same object. The stand is blocked when the time of day changes to afternoon
 * and unblocked on other changes, and the talk action is reported as blocked outside the morning.
 * It has its own per-slot unlock flag and a RIVAL_TITLE dialog parameter.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using EvsaLin.Languages.I2;

public class RivalInteractive : ShopkeeperInteractive, IActionable
{

    /// <summary>
    /// Replaces the base Init without calling it; the stand is the trigger found on this
    /// GameObject.
    /// </summary>
    protected override void Init()
    {
        stand = GetComponent<ActionTrigger>();
    }

    protected override void TimeManagerV2_OnDayTimeChange(DayTime obj)
    {
        if (obj == DayTime.Afternoon)
        {
            stand.BlockInteraction();
        }
        else
        {
            stand.UnblockInteraction();
        }
    }

    protected override void OpenPanel()
    {
        GUIManager.Instance.GoToRivalPanel();
    }

    protected override bool HasToPlayUnlockText()
    {
        // The unlock text plays only when the base condition holds and this slot has not yet
        // played the rival's own text.
        return base.HasToPlayUnlockText() && !GameManager.Instance.currentGameSlot.townboardSaveInfo.rivalPlayedUnlockedText;
    }

    protected override void MarkUnlockTextAsPlayed()
    {
        GameManager.Instance.currentGameSlot.townboardSaveInfo.rivalPlayedUnlockedText = true;
    }

    /// <summary>
    /// Provides RIVAL_TITLE, filled with the localized title, as a substitution for the dialog
    /// text.
    /// </summary>
    protected override KeyValuePair<string, string>[] GetDialogParams()
    {
        return new KeyValuePair<string, string>[]
        {
            new KeyValuePair<string, string>("RIVAL_TITLE", Localization.Get("GUI/RIVAL_TITLE"))
        };
    }

    public string GetInstantActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_TALK");
    }

    public bool IsInstantActionBlocked()
    {
        return TimeManagerV2.Instance.CurrrentDayTime != DayTime.Morning;
    }

    public string GetLongPressedActionText()
    {
        return string.Empty;
    }

    public bool IsLongPressedActionBlocked()
    {
        return true;
    }
}
