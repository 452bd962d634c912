/*
 * Town board stand: its warning sign lights while unlocked shops or furniture tiers remain unseen,
 * and its two options open the staff and shop panels.
 */
using EvsaLin.Languages.I2;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

public class TownBoardInteractive : ShopkeeperInteractive, IActionable
{
    public override void RefreshHasToSeeSomething()
    {
        TownboardSaveInfo townboardInfo = GameManager.Instance.currentGameSlot.townboardSaveInfo;

        // Stays false while a TutorialManager exists, so the sign is hidden during the tutorial.
        bool show = false;
        //If is not playing the tutorial, we refresh it
        if (!FindObjectOfType<TutorialManager>())
        {
            //First we check new shops
            show = townboardInfo.HasBlacksmithUnlockToSee()
                || townboardInfo.HasWitchUnlockToSee()
                || townboardInfo.HasRivalUnlockToSee()
                || townboardInfo.HasHawkerUnlockToSee()
                || townboardInfo.HasBankerUnlockToSee();

            bool isNew;

            //Then new furniture

            for (int i = 0; i < 4; i++)
            {
                // Flags the tier whose index equals the seen value, if available. For example,
                // GetShopSeen() returning 1 with shop 1 available lights the sign; seen values
                // outside the loop range add nothing.
                isNew = (i == townboardInfo.GetShopSeen() && townboardInfo.IsShopAvailable(i));
                show |= isNew;
            }

            for (int i = 0; i < 3; i++)
            {
                isNew = (i == townboardInfo.GetSalesBoxSeen() && townboardInfo.IsSalesBoxAvailable(i));
                show |= isNew;
            }

            for (int i = 0; i < 3; i++)
            {
                isNew = (i == townboardInfo.GetCashMachineSeen() && townboardInfo.IsCashMachineAvailable(i));
                show |= isNew;
            }

            for (int i = 0; i < 3; i++)
            {
                isNew = (i == townboardInfo.GetBedSeen() && townboardInfo.IsBedAvailable(i));
                show |= isNew;
            }

            for (int i = 0; i < 3; i++)
            {
                isNew = (i == townboardInfo.GetBedChestSeen() && townboardInfo.IsBedChestAvailable(i));
                show |= isNew;
            }
        }


        gameObjectWarningSignal.SetActive(show);
    }

    protected override void OnOption1Selected()
    {
        // ShowDialogs turned panels off, so each option re-enables them before switching.
        GUIManager.Instance.canOpenPanels = true;
        GUIManager.Instance.GoToTownboardStaffPanel();
    }
    protected override void OnOption2Selected()
    {
        GUIManager.Instance.canOpenPanels = true;
        GUIManager.Instance.GoToTownboardShopPanel();
    }

    public string GetInstantActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_READ");
    }

    public string GetLongPressedActionText()
    {
        // Only the instant action exists here; both long-press members throw
        // NotSupportedException.
        throw new System.NotSupportedException();
    }

    public bool IsInstantActionBlocked()
    {
        return false;
    }

    public bool IsLongPressedActionBlocked()
    {
        throw new System.NotSupportedException();
    }
}
