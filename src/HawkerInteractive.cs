/*
 * Hawker NPC built on ShopkeeperInteractive that opens the hawker panel. Its stand is the
 * inspector-assigned initTrigger. The stand is blocked when the time of day changes to afternoon
 * and unblocked on any other change, and the talk action is reported as blocked outside the
 * morning. The unlock text uses its own per-slot flag, and dialog text gets a HAWKER_TITLE
 * parameter.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using EvsaLin.Languages.I2;

public class HawkerInteractive : ShopkeeperInteractive, IActionable
{
    public SpriteRenderer hawkerArt;
    public ActionTrigger initTrigger;

    protected override void Init()
    {
        // Replaces the base Init without calling it, so the only setup is taking the stand from
        // initTrigger.
        stand = initTrigger;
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
        GUIManager.Instance.GoToHawkerPanel();
    }

    protected override bool HasToPlayUnlockText()
    {
        return base.HasToPlayUnlockText() && !GameManager.Instance.currentGameSlot.townboardSaveInfo.hawkerPlayedUnlockedText;
    }

    protected override void MarkUnlockTextAsPlayed()
    {
        GameManager.Instance.currentGameSlot.townboardSaveInfo.hawkerPlayedUnlockedText = true;
    }

    protected override KeyValuePair<string, string>[] GetDialogParams()
    {
        return new KeyValuePair<string, string>[]
        {
            new KeyValuePair<string, string>("HAWKER_TITLE", Localization.Get("GUI/HAWKER_TITLE"))
        };
    }

    public string GetInstantActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_TALK");
    }

    /// <summary>
    /// Outside the morning the talk prompt is blocked, whatever state the stand trigger is in.
    /// </summary>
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
