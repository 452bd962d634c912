/*
 * Runs the familiars yard once the shop has loaded. It turns egg items held in the shop into
 * hatching familiars, finishes those whose hatching cycles have run out, and sets up the slots. It
 * then repeats the hatching check and a slot refresh on every day-time change. The familiars panel
 * it opens drives slot selection and equip events, and each slot is found by its familiar value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FamiliarsYard : MonoBehaviour, IActionable {
    public ActionTrigger actionTrigger;
    public List<FamiliarSlot> familiarSlots;
    public FamiliarSlotResources familiarSlotResources;

    /// <summary>
    /// Start is a coroutine that waits a frame at a time until the shop is ready, because
    /// CheckEggItems removes items from the shop.
    /// </summary>
    private IEnumerator Start() {
        while (!ShopManager.Instance.IsShopInited)
            yield return null;

        Init();
    }

    private void OnDestroy() {
        if (TimeManagerV2.Instance != null)
            TimeManagerV2.Instance.OnDayTimeChange -= OnDayTimeChanged;
    }

    public void OpenFamiliarsPanel() {
        // Interaction is blocked when the panel opens.
        actionTrigger.BlockInteraction();
        GUIManager.Instance.GoToFamiliarsPanel(this);
    }

    private void Init() {
        CheckEggItems();
        CheckHatchingEggs();
        InitSlots();
        // Subscribed after setup; OnDestroy removes the handler if the time manager still exists.
        TimeManagerV2.Instance.OnDayTimeChange += OnDayTimeChanged;
    }

    private void InitSlots() {
        familiarSlots.ForEach(x => x.Init(this));
    }

    private void RefreshSlots() {
        familiarSlots.ForEach(x => x.RefreshGraphics());
    }

    private void CheckEggItems() {
        // Covers every item whose name contains "Egg". A positive return from RemoveItems with -1
        // counts as the shop having held that egg; hatching starts only if CanHatchEgg allows it.
        string[] eggs = ItemDatabase.GetItems(x => x.name.Contains("Egg")).ConvertAll(x => x.name).ToArray();
        foreach (string egg in eggs) {
            if (ShopManager.Instance.RemoveItems(ItemDatabase.GetItemByName(egg), -1) > 0) {
                FamiliarBase.Familiars familiar = FamiliarsManager.GetFamiliarFromEggName(egg);
                if (FamiliarsManager.CanHatchEgg(familiar)) {
                    FamiliarsManager.StartHatching(familiar);
                }
            }
        }
    }

    private void CheckHatchingEggs() {
        // Loops over a copy, so the loop is unaffected if FinishHatching changes the saved egg
        // list.
        List<FamiliarEggSaveInfo> familiars = new List<FamiliarEggSaveInfo>(GameManager.Instance.currentGameSlot.familiarEggs);
        foreach (FamiliarEggSaveInfo familiar in familiars) {
            if (familiar.GetRemainingHatchingCycles() <= 0) {
                FamiliarsManager.FinishHatching(familiar.familiar);
            }
        }
    }

    public void SelectSlot(FamiliarBase.Familiars familiar) {
        // When no slot matches, Find returns null and nothing is selected.
        FamiliarSlot slot = familiarSlots.Find(x => x.familiar == familiar);
        if (slot)
            slot.SetSelector(true);
    }

    public void DeselectSlot(FamiliarBase.Familiars familiar) {
        FamiliarSlot slot = familiarSlots.Find(x => x.familiar == familiar);
        if (slot)
            slot.SetSelector(false);
    }

    public void DeselectAllSlots() {
        familiarSlots.ForEach(x => x.SetSelector(false));
    }

    public void OnFamiliarEquipped(FamiliarBase.Familiars familiar) {
        FamiliarSlot slot = familiarSlots.Find(x => x.familiar == familiar);
        slot.OnEquipped();
    }

    public void OnFamiliarUnequipped(FamiliarBase.Familiars familiar) {
        FamiliarSlot slot = familiarSlots.Find(x => x.familiar == familiar);
        slot.OnUnequipped();
    }

    private void OnDayTimeChanged(DayTime dayTime) {
        CheckHatchingEggs();
        RefreshSlots();
    }

    public string GetInstantActionText() {
        return EvsaLin.Languages.I2.Localization.Get("GUI/FAMILIARS_YARD_INTERACT_SIGN");
    }

    public string GetLongPressedActionText() {
        throw new NotImplementedException();
    }

    public bool IsInstantActionBlocked() {
        return false;
    }

    public bool IsLongPressedActionBlocked() {
        throw new NotImplementedException();
    }
}
