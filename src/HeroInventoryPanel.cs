/*
 * Shows the hero's equipped gear beside the bag slots, moves items between bag and equipment on
 * controller input, and keeps the equipment slot widgets, stat labels, weapon-set highlight and
 * character preview in step with HeroMerchantInventory. Enable fills every widget, subscribes to
 * the inventory's equip, unequip and weapon-set events, pauses the game and starts a preview
 * refresh that reschedules itself; Disable reverses each of these steps. MoveToEquipment picks a
 * target equipment slot and starts a flying-item animation, but the slot widgets only swap
 * contents when that animation completes. Until then, the shared _tempInventoryOccupiedIndexes
 * list marks the target as taken, so a second press during the 0.4 s flight neither claims the
 * same slot nor loses its items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Relies on the base container's slots, utilitySlots, right, currentSelectedSlot and
/// labelSelectedItem, and on its A, trigger and bumper handlers, which return true when the input
/// was accepted.
/// </summary>
public class HeroInventoryPanel : SideInventoryPanelContainer
{
    [Header("-Hero Inventory Panel")]
    public EquipmentInventorySlotGUI headSlot;
    public EquipmentInventorySlotGUI bodySlot;
    public EquipmentInventorySlotGUI bootsSlot;
    public EquipmentInventorySlotGUI potionSlot;
    public EquipmentInventorySlotGUI amulet1Slot;
    public EquipmentInventorySlotGUI amulet2Slot;
    public GameObject hideAmulet1GO;
    public GameObject hideAmulet2GO;
    /// <summary>
    /// Index 0 is the widget for Weapon1 and index 1 is the widget for Weapon2, in both
    /// GetSlotByEquipmentSlot and SetEquippedItems, so the list needs at least two entries.
    /// </summary>
    public List<EquipmentInventorySlotGUI> weaponSlot;

    int _equippedSlot = 0;

    public Text labelVitality;
    public Text labelStrength;
    public Text labelDefense;
    public Text labelSpeed;
    public Text labelIntelligence;
    public Image imageCombatEffect;

    /// <summary>
    /// The On and Off colours and sprites are swapped between the two weapon-set selector images by
    /// HeroMerchantInventory_OnEquippedWeaponSetChange.
    /// </summary>
    public Color colorWeaponSetOff;
    public Color colorWeaponSetOn;

    public Sprite spriteWeaponSet1Off;
    public Sprite spriteWeaponSet1On;

    public Sprite spriteWeaponSet2Off;
    public Sprite spriteWeaponSet2On;

    public Image imageWeaponSlot1Selector;
    public Image imageWeaponSlot2Selector;
    public Image imageWeaponSlot1;
    public Image imageWeaponSlot2;


    /// <summary>
    /// Layered character preview images, refreshed on each UpdateWillPreview pass; the Extra images
    /// carry the second art layer and take over its material colours.
    /// </summary>
    public Image imageBasePreview;
    public Image imageHeadPreview;
    public Image imageChestPreview;
    public Image imageBootsPreview;
    public Image imageExtraHeadPreview;
    public Image imageExtraChestPreview;
    public Image imageExtraBootsPreview;

    public Image imageQuickSearch;

    /// <summary>
    /// Faded fully in or out by UpdateBossKeys, depending on which boss cultures count as defeated.
    /// </summary>
    public Image golemKey;
    public Image forestKey;
    public Image desertKey;
    public Image techKey;


    [Header("-Panel References")]
    public NotebookPanel notebookPanel;

    /// <summary>
    /// Each entry is a bag-to-equipment move whose animation is still playing. It is added when the
    /// move starts and removed in the animation's OnComplete. MoveToEquipment looks up entries by
    /// target widget, either to avoid a slot already being filled or to add more items to the stack
    /// in flight.
    /// </summary>
    List<AnimatingItemStack> _tempInventoryOccupiedIndexes = new List<AnimatingItemStack>();
    /// <summary>
    /// Handle to the pending delayed call of UpdateWillPreview. It is replaced on every reschedule
    /// and killed in Disable, which is the only thing that stops the loop.
    /// </summary>
    Tween updateWill;




    /// <summary>
    /// The attribute also lets this be run from the component's context menu in the Inspector.
    /// </summary>
    [ContextMenu("RecalculateSlotNavigation")]
    protected override void RecalculateSlotNavigation()
    {
        // Which utility slot the top bag row leads up to depends on unlocks: with the Mirror
        // unlocked, slots 0 and 1 go to utilitySlots[0], otherwise to utilitySlots[1].
        int indexUtilitySlotWp1 = HeroMerchant.Instance.UnlockedMirror ? 0 : 1;
        Selectable selectable = slots[0].GetComponent<Selectable>();
        Navigation nav = selectable.navigation;
        nav.selectOnUp = utilitySlots[indexUtilitySlotWp1].GetComponent<Selectable>();
        // Navigation is a struct, so the edited copy must be written back to the Selectable or the
        // change is lost.
        selectable.navigation = nav;

        indexUtilitySlotWp1 = HeroMerchant.Instance.UnlockedMirror ? 0 : 1;
        selectable = slots[1].GetComponent<Selectable>();
        nav = selectable.navigation;
        nav.selectOnUp = utilitySlots[indexUtilitySlotWp1].GetComponent<Selectable>();
        selectable.navigation = nav;

        // Slots 3 and 4 lead up to utilitySlots[2] when the Emblem is unlocked, and to
        // utilitySlots[1] otherwise.
        indexUtilitySlotWp1 = HeroMerchant.Instance.UnlockedEmblem ? 2 : 1;
        selectable = slots[3].GetComponent<Selectable>();
        nav = selectable.navigation;
        nav.selectOnUp = utilitySlots[indexUtilitySlotWp1].GetComponent<Selectable>();
        selectable.navigation = nav;

        indexUtilitySlotWp1 = HeroMerchant.Instance.UnlockedEmblem ? 2 : 1;
        selectable = slots[4].GetComponent<Selectable>();
        nav = selectable.navigation;
        nav.selectOnUp = utilitySlots[indexUtilitySlotWp1].GetComponent<Selectable>();
        selectable.navigation = nav;



        // Same unlock rules for the bottom row: slots 15 and 16 lead down to the Mirror-dependent
        // utility slot, and slots 18 and 19 lead down to the Emblem-dependent one.
        indexUtilitySlotWp1 = HeroMerchant.Instance.UnlockedMirror ? 0 : 1;
        selectable = slots[15].GetComponent<Selectable>();
        nav = selectable.navigation;
        nav.selectOnDown = utilitySlots[indexUtilitySlotWp1].GetComponent<Selectable>();
        selectable.navigation = nav;

        indexUtilitySlotWp1 = HeroMerchant.Instance.UnlockedMirror ? 0 : 1;
        selectable = slots[16].GetComponent<Selectable>();
        nav = selectable.navigation;
        nav.selectOnDown = utilitySlots[indexUtilitySlotWp1].GetComponent<Selectable>();
        selectable.navigation = nav;

        indexUtilitySlotWp1 = HeroMerchant.Instance.UnlockedEmblem ? 2 : 1;
        selectable = slots[18].GetComponent<Selectable>();
        nav = selectable.navigation;
        nav.selectOnDown = utilitySlots[indexUtilitySlotWp1].GetComponent<Selectable>();
        selectable.navigation = nav;

        indexUtilitySlotWp1 = HeroMerchant.Instance.UnlockedEmblem ? 2 : 1;
        selectable = slots[19].GetComponent<Selectable>();
        nav = selectable.navigation;
        nav.selectOnDown = utilitySlots[indexUtilitySlotWp1].GetComponent<Selectable>();
        selectable.navigation = nav;



        // Both weapon slots lead down to amulet 1 and up to amulet 2.
        selectable = weaponSlot[0].GetComponent<Selectable>();
        nav = selectable.navigation;
        nav.selectOnDown = amulet1Slot.GetComponent<Selectable>();
        nav.selectOnUp = amulet2Slot.GetComponent<Selectable>();
        selectable.navigation = nav;

        selectable = weaponSlot[1].GetComponent<Selectable>();
        nav = selectable.navigation;
        nav.selectOnDown = amulet1Slot.GetComponent<Selectable>();
        nav.selectOnUp = amulet2Slot.GetComponent<Selectable>();
        selectable.navigation = nav;

        // Head leads right to amulet 1, boots lead right to amulet 2, and the potion slot sits
        // between the two amulets vertically.
        selectable = headSlot.GetComponent<Selectable>();
        nav = selectable.navigation;
        nav.selectOnRight = amulet1Slot.GetComponent<Selectable>();
        selectable.navigation = nav;

        selectable = bootsSlot.GetComponent<Selectable>();
        nav = selectable.navigation;
        nav.selectOnRight = amulet2Slot.GetComponent<Selectable>();
        selectable.navigation = nav;

        selectable = potionSlot.GetComponent<Selectable>();
        nav = selectable.navigation;
        nav.selectOnUp = amulet1Slot.GetComponent<Selectable>();
        nav.selectOnDown = amulet2Slot.GetComponent<Selectable>();
        selectable.navigation = nav;

        // Bag slots 5 and 15 lead left into the amulet column. Slot 15's navigation is read back
        // before Left is set, so the Down link assigned above is kept.
        selectable = slots[5].GetComponent<Selectable>();
        nav = selectable.navigation;
        nav.selectOnLeft = amulet1Slot.GetComponent<Selectable>();
        selectable.navigation = nav;

        selectable = slots[15].GetComponent<Selectable>();
        nav = selectable.navigation;
        nav.selectOnLeft = amulet2Slot.GetComponent<Selectable>();
        selectable.navigation = nav;
    }
    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// The order matters: widgets are filled from the inventory before labels read the active
    /// weapon, and navigation is rebuilt on each open because the Mirror and Emblem unlocks can
    /// change between openings.
    /// </summary>
    public override void Enable()
    {
        base.Enable();

        HUDManager.Instance.ShowAll(false);
        HUDManager.Instance.HideBagInfo();

        UpdateBossKeys();
        SetEquippedItems();
        UpdateLabels();
        RecalculateSlotNavigation();

        // These subscriptions stay active only while the panel is enabled; Disable removes the
        // same three handlers.
        HeroMerchantInventory.OnItemEquipped += OnItemEquipped;
        HeroMerchantInventory.OnItemUnequipped += OnItemUnequipped;
        HeroMerchantInventory.OnEquippedWeaponSetChange += HeroMerchantInventory_OnEquippedWeaponSetChange;
        // Hides the container two levels above the selected-item label.
        labelSelectedItem.transform.parent.parent.gameObject.SetActive(false);
        // Starts the preview loop. The final true makes the delay ignore the time scale, so the
        // loop keeps ticking while the game is paused.
        updateWill = DOVirtual.DelayedCall(.016f, UpdateWillPreview, true);
        GameManager.Instance.PauseGame(0);
    }

    /// <summary>
    /// obj is the active weapon-set index: 0 lights set 1 and dims set 2, and 1 does the reverse.
    /// Any other value leaves both images as they were, but the labels are still refreshed.
    /// SetEquippedItems also calls this directly to set the initial state.
    /// </summary>
    private void HeroMerchantInventory_OnEquippedWeaponSetChange(int obj)
    {
        if(obj == 0)
        {
            imageWeaponSlot1Selector.color = colorWeaponSetOn;
            imageWeaponSlot1.sprite = spriteWeaponSet1On;

            imageWeaponSlot2Selector.color = colorWeaponSetOff;
            imageWeaponSlot2.sprite = spriteWeaponSet2Off;
        }
        else
        if(obj == 1)
        {
            imageWeaponSlot1Selector.color = colorWeaponSetOff;
            imageWeaponSlot1.sprite = spriteWeaponSet1Off;

            imageWeaponSlot2Selector.color = colorWeaponSetOn;
            imageWeaponSlot2.sprite = spriteWeaponSet2On;
        }

        UpdateLabels();
    }
    /// <summary>
    /// Mirrors Enable: unsubscribes so inventory events no longer touch the hidden panel, stops the
    /// preview loop, restores the HUD bag info, and unpauses only if the game is still paused.
    /// </summary>
    public override void Disable()
    {
        base.Disable();
        HeroMerchantInventory.OnItemEquipped -= OnItemEquipped;
        HeroMerchantInventory.OnItemUnequipped -= OnItemUnequipped;
        HeroMerchantInventory.OnEquippedWeaponSetChange -= HeroMerchantInventory_OnEquippedWeaponSetChange;

        if (updateWill != null)
            updateWill.Kill();

        HUDManager.Instance.ShowBagInfo();
        HUDManager.Instance.KillAllItemAnimations();

        if (GameManager.Instance.isGamePaused)
        {
            GameManager.Instance.UnpauseGame();
        }
    }

    /// <summary>
    /// Stats are recomputed only when the base handler accepted the press.
    /// </summary>
    public override bool OnAButtonPressed(bool repeated)
    {
        if (base.OnAButtonPressed(repeated))
        {
            UpdateLabels();
            return true;
        }
        return false;
    }

    public override bool OnRightTriggerChange(float lastValue)
    {
        // The selection is read before the base handler runs, so the search uses this value
        // whatever the base call does to the selection.
        GameObject currentSelectedSlot = InventoryPanel.currentSelectedSlot;
        if (base.OnRightTriggerChange(lastValue))
        {
            // Acts only when the trigger was previously fully released, so holding the trigger
            // triggers one search rather than one per value change.
            if (lastValue == 0)
            {
                ItemMaster item2Find = null;

                if (currentSelectedSlot)
                {
                    InventorySlotGUI invGUI = currentSelectedSlot.GetComponent<InventorySlotGUI>();
                    if (invGUI.itemStack)
                    {
                        ItemStack slotStack = invGUI.itemStack;
                        // Equals "no effect, or an effect whose action is not UknownAction". An
                        // item with an UknownAction effect leaves item2Find null, so the notebook
                        // search receives null.
                        if (!slotStack.effect || (slotStack.effect && !(slotStack.effect.GetAction() is UknownAction)))
                            item2Find = slotStack.master;
                    }
                }
                // A trick weapon whose name lacks "final" (case-insensitive) is looked up under
                // its prefixed name instead; for example, "Blade" becomes "Final Blade".
                if(item2Find != null && !item2Find.name.ToLower().Contains("final") && item2Find is TrickWeaponMaster)
                {
                    item2Find = ItemDatabase.GetItemByName(item2Find.name.Insert(0, "Final "));
                }
                (right as NotebookPanel).SearchItem(item2Find);
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// A bag slot sends its item to equipment, and an equipment slot sends its item back to the bag
    /// through the base MoveToBag. A result of 0 means nothing moved and plays the wrong-move
    /// animation on the slot.
    /// </summary>
    public override bool OnRightBumperButtonPressed()
    {
        if (base.OnRightBumperButtonPressed())
        {
            if (currentSelectedSlot)
            {
                InventorySlotGUI invGUI = currentSelectedSlot.GetComponent<InventorySlotGUI>();
                int result = 0;

                if (!(invGUI is EquipmentInventorySlotGUI))
                {
                    result = MoveToEquipment(invGUI);
                    UpdateLabels();
                }
                else
                {
                    // Labels are not refreshed here; unequipping raises OnItemUnequipped, which
                    // refreshes them.
                    result = MoveToBag(invGUI);

                    // Coloca a próxima espada no primeiro slot de weapons caso essa está vazio
                    if (result > 0 && invGUI == weaponSlot[1] && !HeroMerchant.Instance.heroMerchantInventory.GetEquippedStackBySlot(HeroMerchantInventory.EquipmentSlot.Weapon1))
                    {
                        HeroMerchant.Instance.heroMerchantInventory.EquipWeaponSet(0);
                    }
                }

                if(result == 0)
                    invGUI.PlayWrongAnimation();
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// 1 - weapSet turns 0 into 1 and 1 into 0. The set is toggled only when the other set holds a
    /// weapon; otherwise the HUD plays its cannot-swap feedback.
    /// </summary>
    public override bool OnLeftBumperButtonPressed()
    {
        if (base.OnLeftBumperButtonPressed())
        {
            HeroMerchantInventory hm = HeroMerchant.Instance.heroMerchantInventory;
            int weapSet = hm.GetEquippedWeaponSet();
            if(hm.GetWeaponSetWeapon(1 - weapSet))
            {
                hm.ToggleWeaponSet();
            }
            else
            {
                HUDManager.Instance.PlayCannotSwapWeaponSet();
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// Returns how many items left the bag slot. A whole-stack swap reports the full quantity, and
    /// a top-up of an existing stack reports the amount added. The loop tries each equipment slot
    /// the inventory lists for the item. If it visits them all without moving anything, amulets and
    /// weapons fall back to the rules after the loop; other item types return 0.
    /// </summary>
    int MoveToEquipment(InventorySlotGUI slot)
    {
        ItemStack stack = slot.itemStack;
        if (!stack)
            return 0;

        if (!(stack.master is EquipmentItemMaster))
            return 0;

        // Captured before any move, because the bag slot may be cleared before the animation
        // plays.
        Sprite slotSpr = slot.imageItem.overrideSprite;

        HeroMerchantInventory heroInv = HeroMerchant.Instance.heroMerchantInventory;

        int slotIndex = 0;
        int swappedItens = 0;
        // A snapshot of the starting quantity. The loop ends once swappedItens reaches it, and the
        // comparison after the loop decides whether the bag slot is cleared.
        int quantityToSwap = stack.Quantity;
        int weaponSet = heroInv.GetEquippedWeaponSet();
        List<HeroMerchantInventory.EquipmentSlot> equipmentSlotts = heroInv.GetEquipmentSlotsByItem(stack.master);
        for (slotIndex = 0; slotIndex < equipmentSlotts.Count && swappedItens < quantityToSwap; slotIndex++)
        {
            // Re-read on every pass, and converted to bool by whether a stack is equipped in that
            // slot.
            bool wp1 = HeroMerchant.Instance.heroMerchantInventory.GetEquippedStackBySlot(HeroMerchantInventory.EquipmentSlot.Weapon1);
            bool wp2 = HeroMerchant.Instance.heroMerchantInventory.GetEquippedStackBySlot(HeroMerchantInventory.EquipmentSlot.Weapon2);

            // Weapon1 is a candidate only when set 0 is active and Weapon2 is filled, or set 1 is
            // active and Weapon1 is empty. For example, with set 0 active and both slots empty,
            // Weapon1 is skipped here and Weapon2 passes the next check.
            if (equipmentSlotts[slotIndex] == HeroMerchantInventory.EquipmentSlot.Weapon1 && !((weaponSet == 0 && wp2) || (weaponSet == 1 && !wp1)))
                continue;
            if (equipmentSlotts[slotIndex] == HeroMerchantInventory.EquipmentSlot.Weapon2 && !((weaponSet == 1 && wp1) || (weaponSet == 0 && !wp2)))
                continue;
            // Amulets are never filled in this loop; they go through the fallback after it.
            if (equipmentSlotts[slotIndex] == HeroMerchantInventory.EquipmentSlot.Amulet1 || equipmentSlotts[slotIndex] == HeroMerchantInventory.EquipmentSlot.Amulet2)
                continue;

            ItemStack equippedStack = heroInv.GetEquippedStackBySlot(equipmentSlotts[slotIndex]);
            InventorySlotGUI equipmentSlot = GetSlotByEquipmentSlot(equipmentSlotts[slotIndex]);

            // A whole-stack swap happens when the target is empty, holds a single-max item, or
            // holds something this stack cannot merge with.
            if (!equippedStack || (equippedStack && (equippedStack.MaxStack == 1 || !equippedStack.CanStackWith(stack))))
            {
                // Finds moves already flying to this same widget. With none, the slot is claimed
                // for a full swap; otherwise this stack tries to merge into the items in flight.
                List<AnimatingItemStack> animStack = _tempInventoryOccupiedIndexes.FindAll(x => x.to == equipmentSlot);
                if (animStack.Count == 0)
                {
                    AnimatingItemStack animatingItem = new AnimatingItemStack();
                    animatingItem.from = slot;
                    animatingItem.to = equipmentSlot;
                    animatingItem.itemStack = stack;
                    _tempInventoryOccupiedIndexes.Add(animatingItem);

                    OnInventorySlotSwap(slot, equipmentSlot);
                    // Counts the whole stack as moved, which ends the loop.
                    swappedItens = quantityToSwap;

                    // The widgets change only when the tween completes: the bag slot receives
                    // whatever was equipped before (possibly nothing), the equipment slot receives
                    // the moved stack, and the claim is released.
                    HUDManager.Instance.PlayItemAnimation(slotSpr, slot.RectTransform.position, equipmentSlot.RectTransform.position,
                        0.4f, false).OnComplete(() =>
                        {
                            slot.SetItemStack(equippedStack, false);
                            equipmentSlot.SetItemStack(stack, false);
                            _tempInventoryOccupiedIndexes.Remove(animatingItem);                            
                        });
                }
                else
                {
                    // Tops up stacks that are still in flight. For example, with FreeStack 3 and
                    // Quantity 5, changed is 3, this stack keeps 2, and swappedItens rises by 3.
                    for (int index = 0; index < animStack.Count && stack.Quantity > 0; index++)
                    {
                        ItemStack itemToStack = animStack[index].itemStack;

                        if (stack.CanStackWith(itemToStack))
                        {
                            int changed = Mathf.Clamp(itemToStack.FreeStack, 0, stack.Quantity);
                            if (changed > 0)
                            {
                                stack.Quantity -= changed;
                                itemToStack.Quantity += changed;
                                swappedItens += changed;
                                OnInventorySlotSwap(slot, equipmentSlot);
                                HUDManager.Instance.PlayItemAnimation(slotSpr, slot.RectTransform.position, equipmentSlot.RectTransform.position,
                                        0.4f, false);

                            }
                        }
                    }                            
                }
            }
            else if (equippedStack.CanStackWith(stack))
            {
                // Merges into the equipped stack as much as it has room for, capped by what this
                // stack holds. A FreeStack of 0 gives a changed value of 0, so nothing happens.
                int changed = Mathf.Clamp(equippedStack.FreeStack, 0, stack.Quantity);
                if (changed > 0)
                {

                    stack.Quantity -= changed;
                    equippedStack.Quantity += changed;
                    OnInventorySlotSwap(slot, equipmentSlot);
                    swappedItens += changed;
                    HUDManager.Instance.PlayItemAnimation(slotSpr, slot.RectTransform.position, equipmentSlot.RectTransform.position,
                        0.4f, false).OnComplete(() => {
                            equipmentSlot.UpdateItem();
                        });
                }
            }
        }

        // slotIndex equals the count only when the loop ran out of candidates rather than stopping
        // because everything had moved.
        if (slotIndex == equipmentSlotts.Count && swappedItens == 0)
        {
            // Uses Amulet1 if it is empty and no move is flying to it, otherwise Amulet2 under the
            // same test. If both are taken, equipmentSlot stays null and nothing moves.
            if(stack.Equipment.equipmentMaster.equipmentSlot == EquipmentItemMaster.EquipmentSlot.Amulet)
            {
                ItemStack equipedAmulet1 = heroInv.GetEquippedStackBySlot(HeroMerchantInventory.EquipmentSlot.Amulet1);
                ItemStack equipedAmulet2 = heroInv.GetEquippedStackBySlot(HeroMerchantInventory.EquipmentSlot.Amulet2);
                InventorySlotGUI equipmentSlot = null;
                if (!equipedAmulet1 && _tempInventoryOccupiedIndexes.Find(x => x.to is EquipmentInventorySlotGUI && (x.to as EquipmentInventorySlotGUI).type == HeroMerchantInventory.EquipmentSlot.Amulet1) == null)
                {
                    equipmentSlot = GetSlotByEquipmentSlot(HeroMerchantInventory.EquipmentSlot.Amulet1);
                }
                else if (!equipedAmulet2)
                {
                    var animStack = _tempInventoryOccupiedIndexes.Find(x => x.to is EquipmentInventorySlotGUI && (x.to as EquipmentInventorySlotGUI).type == HeroMerchantInventory.EquipmentSlot.Amulet2);
                    if (animStack == null)
                    {
                        equipmentSlot = GetSlotByEquipmentSlot(HeroMerchantInventory.EquipmentSlot.Amulet2);
                    }
                }

                if (equipmentSlot)
                {
                    AnimatingItemStack animatingItem = new AnimatingItemStack();
                    animatingItem.from = slot;
                    animatingItem.to = equipmentSlot;
                    animatingItem.itemStack = stack;
                    _tempInventoryOccupiedIndexes.Add(animatingItem);

                    OnInventorySlotSwap(slot, equipmentSlot);
                    swappedItens = quantityToSwap;

                    HUDManager.Instance.PlayItemAnimation(slotSpr, slot.RectTransform.position, equipmentSlot.RectTransform.position,
                        0.4f, false).OnComplete(() =>
                        {
                            // The bag slot takes whatever the amulet widget holds when the
                            // animation finishes, not the equipped stack that was read earlier.
                            slot.SetItemStack(equipmentSlot.itemStack, false);
                            equipmentSlot.SetItemStack(stack, false);
                            _tempInventoryOccupiedIndexes.Remove(animatingItem);
                        });
                }
            }
            else if(stack.Equipment.equipmentMaster.equipmentSlot == EquipmentItemMaster.EquipmentSlot.Weapon)
            {
                // Fallback for weapons: target the active set's slot (set 0 uses Weapon1,
                // otherwise Weapon2) and swap with whatever is there, without checking for moves
                // already in flight.
                HeroMerchantInventory.EquipmentSlot wupSlot = weaponSet == 0 ? HeroMerchantInventory.EquipmentSlot.Weapon1 : HeroMerchantInventory.EquipmentSlot.Weapon2;
                InventorySlotGUI equipmentSlot = GetSlotByEquipmentSlot(wupSlot);
                AnimatingItemStack animatingItem = new AnimatingItemStack();
                animatingItem.from = slot;
                animatingItem.to = equipmentSlot;
                animatingItem.itemStack = stack;
                _tempInventoryOccupiedIndexes.Add(animatingItem);

                OnInventorySlotSwap(slot, equipmentSlot);
                swappedItens = quantityToSwap;

                HUDManager.Instance.PlayItemAnimation(slotSpr, slot.RectTransform.position, equipmentSlot.RectTransform.position,
                    0.4f, false).OnComplete(() =>
                    {
                        slot.SetItemStack(equipmentSlot.itemStack, false);
                        equipmentSlot.SetItemStack(stack, false);
                        _tempInventoryOccupiedIndexes.Remove(animatingItem);
                    });
            }
        }

        // When the full quantity is counted as moved, the bag slot is emptied at once instead of
        // waiting for the animation. The stack object is destroyed only when top-ups drained it to
        // zero; a whole-stack swap keeps it alive for the equipment slot. A partial move just
        // redraws the bag slot.
        if (quantityToSwap == swappedItens)
        {
            slot.SetItemStack(null, false);
            if (stack.Quantity == 0)
                Destroy(stack.gameObject);
        }
        else
            slot.UpdateItem();

        // The pick sound plays even when nothing moved.
        PlayPickItemSound();
        return swappedItens;
    }

    public override void Show()
    {
        base.Show();

    }

    /// <summary>
    /// Reads the hero's current stats and active weapon; called after every equip change,
    /// weapon-set change or accepted A press.
    /// </summary>
    void UpdateLabels()
    {

        // This custom format shows no fractional digits, so a value of 12.6 is displayed as 13.
        var formatString = "0.";
        labelVitality.text = HeroMerchant.Instance.heroMerchantStats.currentHealth.maxValue.ToString(formatString);
        labelStrength.text = HeroMerchant.Instance.heroMerchantStats.strength.Value.ToString(formatString);
        labelDefense.text = HeroMerchant.Instance.heroMerchantStats.defense.Value.ToString(formatString);
        labelSpeed.text = HeroMerchant.Instance.heroMerchantStats.speed.Value.ToString(formatString);
        labelIntelligence.text = HeroMerchant.Instance.heroMerchantStats.intelligence.Value.ToString(formatString);


        HeroMerchantInventory inv = HeroMerchant.Instance.heroMerchantInventory;
        // The combat-effect icon stays on only if the active set has a weapon, its master is a
        // WeaponEquipmentMaster, and that master names a combat effect. Each check turns the icon
        // off and skips the next check when it fails.
        Weapon weapon = inv.GetWeaponSetWeapon(inv.GetEquippedWeaponSet());

        imageCombatEffect.enabled = weapon;
        if (imageCombatEffect.enabled)
        {
            ItemMaster master = weapon.weaponMaster as ItemMaster;
            imageCombatEffect.enabled = master is WeaponEquipmentMaster;
            if (imageCombatEffect.enabled)
            {
                string combatEffectName = (master as WeaponEquipmentMaster).combatEffect;
                imageCombatEffect.enabled = !string.IsNullOrEmpty(combatEffectName);
                if (imageCombatEffect.enabled)
                {
                    // The icon sprite comes from the effect prefab registered under that name, via
                    // its MoonlighterEffect component.
                    MoonlighterEffect effectInstance = PrefabRegister.Instance.GetPrefabByName(combatEffectName).GetComponent<MoonlighterEffect>();
                    imageCombatEffect.sprite = effectInstance.sprite;
                }
            }
        }
    }
    /// <summary>
    /// A key is shown if its culture is the one in bossDefeatedCulture, or if that culture's bit is
    /// set in the slot's culturesDefeated mask. The bit is 2 raised to the culture's enum value;
    /// for example, a value of 2 tests mask bit 4.
    /// </summary>
    void UpdateBossKeys()
    {
        var instance = GameManager.Instance;
        var gameSlot = instance.currentGameSlot;

        if (instance.bossDefeatedCulture == ItemMaster.Culture.Golem || (gameSlot.culturesDefeated & (int)Mathf.Pow(2, (int)ItemMaster.Culture.Golem)) > 0)
            golemKey.DOFade(1, 0.1f);
        else
            golemKey.DOFade(0, 0.1f);

        if (instance.bossDefeatedCulture == ItemMaster.Culture.Forest || (gameSlot.culturesDefeated & (int)Mathf.Pow(2, (int)ItemMaster.Culture.Forest)) > 0)
            forestKey.DOFade(1, 0.1f);
        else
            forestKey.DOFade(0, 0.1f);

        if (instance.bossDefeatedCulture == ItemMaster.Culture.Desert || (gameSlot.culturesDefeated & (int)Mathf.Pow(2, (int)ItemMaster.Culture.Desert)) > 0)
            desertKey.DOFade(1, 0.1f);
        else
            desertKey.DOFade(0, 0.1f);

        if (instance.bossDefeatedCulture == ItemMaster.Culture.Tech || (gameSlot.culturesDefeated & (int)Mathf.Pow(2, (int)ItemMaster.Culture.Tech)) > 0)
            techKey.DOFade(1, 0.1f);
        else
            techKey.DOFade(0, 0.1f);
    }
    /// <summary>
    /// Fills every equipment widget from the inventory's current state. The amulet slots are forced
    /// visible and their hiding overlays are switched off before they are filled. It ends by
    /// running the weapon-set handler so the highlight and labels match.
    /// </summary>
    void SetEquippedItems()
    {
        HeroMerchantInventory heroInv = HeroMerchant.Instance.heroMerchantInventory;

        headSlot.SetItemStack(heroInv.GetEquippedStackBySlot(headSlot.type), true);
        bodySlot.SetItemStack(heroInv.GetEquippedStackBySlot(bodySlot.type), true);
        bootsSlot.SetItemStack(heroInv.GetEquippedStackBySlot(bootsSlot.type), true);
        potionSlot.SetItemStack(heroInv.GetEquippedStackBySlot(potionSlot.type), true);
        amulet1Slot.gameObject.SetActive(true);
        amulet2Slot.gameObject.SetActive(true);
        hideAmulet1GO.SetActive(false);
        hideAmulet2GO.SetActive(false);
        amulet1Slot.SetItemStack(heroInv.GetEquippedStackBySlot(amulet1Slot.type), true);
        amulet2Slot.SetItemStack(heroInv.GetEquippedStackBySlot(amulet2Slot.type), true);

        weaponSlot[0].SetItemStack(heroInv.GetEquippedStackBySlot(HeroMerchantInventory.EquipmentSlot.Weapon1), true);
        weaponSlot[1].SetItemStack(heroInv.GetEquippedStackBySlot(HeroMerchantInventory.EquipmentSlot.Weapon2), true);

        HeroMerchantInventory_OnEquippedWeaponSetChange(heroInv.GetEquippedWeaponSet());

    }
    /// <summary>
    /// An empty slot leaves the previous quick-search icon in place.
    /// </summary>
    protected override void OnInventorySlotSelected(InventorySlotGUI obj)
    {
        base.OnInventorySlotSelected(obj);
        if (obj.itemStack)
        {
            imageQuickSearch.overrideSprite = ItemDatabase.GetSprite(obj.item);
        }           
    }

    /// <summary>
    /// Handles an unequip by clearing the matching widget and refreshing labels; an unequipped
    /// weapon therefore also hides the combat-effect icon.
    /// </summary>
    private void OnItemUnequipped(ItemStack stack, HeroMerchantInventory.EquipmentSlot slot)
    {
        EquipmentInventorySlotGUI gui = null;
        gui = GetSlotByEquipmentSlot(slot);

        gui.SetItemStack(null, true);
        UpdateLabels();
    }
    private void OnItemEquipped(ItemStack stack, HeroMerchantInventory.EquipmentSlot slot)
    {
        EquipmentInventorySlotGUI gui = null;
        gui = GetSlotByEquipmentSlot(slot);

        // Equip events for slots that GetSlotByEquipmentSlot does not map return null and are
        // ignored.
        if (gui)
        {
            gui.SetItemStack(stack, true);
            UpdateLabels();
        }
    }

    /// <summary>
    /// Maps an inventory equipment slot to its widget; values not listed here give null.
    /// </summary>
    private EquipmentInventorySlotGUI GetSlotByEquipmentSlot(HeroMerchantInventory.EquipmentSlot slot)
    {
        EquipmentInventorySlotGUI gui = null;
        switch (slot)
        {
            case HeroMerchantInventory.EquipmentSlot.Head:
                gui = headSlot;
                break;
            case HeroMerchantInventory.EquipmentSlot.Body:
                gui = bodySlot;
                break;
            case HeroMerchantInventory.EquipmentSlot.Boots:
                gui = bootsSlot;
                break;
            case HeroMerchantInventory.EquipmentSlot.Weapon1:
                gui = weaponSlot[0];
                break;
            case HeroMerchantInventory.EquipmentSlot.Weapon2:
                gui = weaponSlot[1];
                break;
            case HeroMerchantInventory.EquipmentSlot.Potion:
                gui = potionSlot;
                break;
            case HeroMerchantInventory.EquipmentSlot.Amulet1:
                gui = amulet1Slot;
                break;
            case HeroMerchantInventory.EquipmentSlot.Amulet2:
                gui = amulet2Slot;
                break;
        }

        return gui;
    }
    /// <summary>
    /// Runs once per loop tick. For head, body and boots, it copies the equipped item's in-game
    /// sprite into the preview image or clears it; it also copies the base body sprite, then
    /// schedules itself again. The Kill at the start acts on the call that just fired, so only one
    /// pending call exists at a time.
    /// </summary>
    void UpdateWillPreview()
    {
        if (updateWill != null)
            updateWill.Kill();

        ItemStack equipment = HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Head);
        // In ShopMode the gear layers are cleared even when something is equipped.
        if (equipment && HeroMerchant.Instance.currentMode != HeroMerchant.HeroMerchantMode.ShopMode)
        {
            // Expects the item's InGameArt to have a child named "InGameArt" whose first child
            // carries a SpriteRenderer; the extra art uses the same layout.
            imageHeadPreview.overrideSprite = equipment.GetComponent<Equipment>().InGameArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().sprite;
            if (equipment.GetComponent<Equipment>().InGameExtraArt != null)
            {
                imageExtraHeadPreview.overrideSprite = equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().sprite;

                // Copies the three _ColorOrigin and three _ColorDesired values from the in-game
                // renderer's material onto the preview image's material, so the preview uses the
                // same colour settings.
                imageExtraHeadPreview.material.SetColor("_ColorOrigin1", equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().material.GetColor("_ColorOrigin1"));
                imageExtraHeadPreview.material.SetColor("_ColorOrigin2", equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().material.GetColor("_ColorOrigin2"));
                imageExtraHeadPreview.material.SetColor("_ColorOrigin3", equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().material.GetColor("_ColorOrigin3"));

                imageExtraHeadPreview.material.SetColor("_ColorDesired1", equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().material.GetColor("_ColorDesired1"));
                imageExtraHeadPreview.material.SetColor("_ColorDesired2", equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().material.GetColor("_ColorDesired2"));
                imageExtraHeadPreview.material.SetColor("_ColorDesired3", equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().material.GetColor("_ColorDesired3"));
            }
            else
            {
                // Without extra art, only the sprite is cleared; the material colours from the
                // last item stay set.
                imageExtraHeadPreview.overrideSprite = null;
            }
        }
        else
        {
            imageHeadPreview.overrideSprite = null;
            imageExtraHeadPreview.overrideSprite = null;
        }

        equipment = HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Body);
        if (equipment && HeroMerchant.Instance.currentMode != HeroMerchant.HeroMerchantMode.ShopMode)
        {
            imageChestPreview.overrideSprite = equipment.GetComponent<Equipment>().InGameArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().sprite;
            if (equipment.GetComponent<Equipment>().InGameExtraArt != null)
            {
                imageExtraChestPreview.overrideSprite = equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().sprite;

                imageExtraChestPreview.material.SetColor("_ColorOrigin1", equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().material.GetColor("_ColorOrigin1"));
                imageExtraChestPreview.material.SetColor("_ColorOrigin2", equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().material.GetColor("_ColorOrigin2"));
                imageExtraChestPreview.material.SetColor("_ColorOrigin3", equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().material.GetColor("_ColorOrigin3"));

                imageExtraChestPreview.material.SetColor("_ColorDesired1", equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().material.GetColor("_ColorDesired1"));
                imageExtraChestPreview.material.SetColor("_ColorDesired2", equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().material.GetColor("_ColorDesired2"));
                imageExtraChestPreview.material.SetColor("_ColorDesired3", equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().material.GetColor("_ColorDesired3"));
            }
            else
            {
                imageExtraChestPreview.overrideSprite = null;
            }
        }
        else
        {
            imageChestPreview.overrideSprite = null;
            imageExtraChestPreview.overrideSprite = null;
        }

        equipment = HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Boots);
        if (equipment && HeroMerchant.Instance.currentMode != HeroMerchant.HeroMerchantMode.ShopMode)
        {
            imageBootsPreview.overrideSprite = equipment.GetComponent<Equipment>().InGameArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().sprite;
            if (equipment.GetComponent<Equipment>().InGameExtraArt != null)
            {
                imageExtraBootsPreview.overrideSprite = equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().sprite;

                imageExtraBootsPreview.material.SetColor("_ColorOrigin1", equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().material.GetColor("_ColorOrigin1"));
                imageExtraBootsPreview.material.SetColor("_ColorOrigin2", equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().material.GetColor("_ColorOrigin2"));
                imageExtraBootsPreview.material.SetColor("_ColorOrigin3", equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().material.GetColor("_ColorOrigin3"));

                imageExtraBootsPreview.material.SetColor("_ColorDesired1", equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().material.GetColor("_ColorDesired1"));
                imageExtraBootsPreview.material.SetColor("_ColorDesired2", equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().material.GetColor("_ColorDesired2"));
                imageExtraBootsPreview.material.SetColor("_ColorDesired3", equipment.GetComponent<Equipment>().InGameExtraArt.transform.Find("InGameArt").GetChild(0).GetComponent<SpriteRenderer>().material.GetColor("_ColorDesired3"));
            }
            else
            {
                imageExtraBootsPreview.overrideSprite = null;
            }
        }
        else
        {
            imageBootsPreview.overrideSprite = null;
            imageExtraBootsPreview.overrideSprite = null;
        }

        // Copied on every pass, so the base preview tracks whatever sprite the hero's depthOrderer
        // renderer currently shows.
        imageBasePreview.overrideSprite = HeroMerchant.Instance.depthOrderer.gameObject.GetComponent<SpriteRenderer>().sprite;


        // 0.016 s is roughly one frame at 60 fps; unscaled time keeps the loop running during the
        // pause set in Enable.
        updateWill = DOVirtual.DelayedCall(.016f, UpdateWillPreview, true);
    }
}
