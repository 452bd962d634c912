/*
 * Drives the bag screen: while enabled it mirrors the hero's inventory into a grid of slot widgets
 * plus three utility slots. It routes gamepad buttons to picking, swapping, consuming, dropping
 * and sorting items, and plays the sounds and effect animations for those actions. Enable
 * subscribes to static slot, inventory and item-action events and Disable removes the same
 * handlers, so the two must run in pairs. Inventory events carry a bag index and update the widget
 * that LoadSlots gave that index. Static state shared with InventorySlotGUI (current selection,
 * carried swap item, auto-consume) decides what each button does.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using EvsaLin.Languages.I2;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Main Panel responsable of useful inventory logic
/// </summary>
public class InventoryPanel : Panel
{

	/// <summary>
	/// Shared by every instance: Enable sets it to firstSelectedGameObject, and the A, X and
	/// left-stick handlers read it to find the slot the button acts on.
	/// </summary>
	public static GameObject currentSelectedSlot;
	/// <summary>
	/// Sort modes in cycle order: SortInventory moves NoShorting to Priece, Priece to Culture and
	/// Culture back to Priece, so NoShorting is only the initial state and the state set by
	/// ResetSrotedMethod.
	/// </summary>
	public enum InventorySortingType
	{
		NoShorting,
		Priece,
		Culture
	}

	/// <summary>
	/// Reservation for a stack that MoveToBag is still animating into an empty bag slot: from is
	/// the source widget, to is the target bag widget, and itemStack is the stack object that
	/// SetItem places there when the flight ends.
	/// </summary>
	protected class AnimatingItemStack
	{
		public InventorySlotGUI from;
		public InventorySlotGUI to;
		public ItemStack itemStack;
		public Tween tween;
	}

	/// <summary>
	/// Animation controls the openning and closing states of the panel
	/// </summary>
	[HeaderAttribute("-Inventory Panel")]
	public Animator animator;

	/// <summary>
	/// First slot selected when openning Inventory Panel
	/// </summary>
	public GameObject firstSelectedGameObject;

	/// <summary>
	/// Slots inside the bag
	/// </summary>
	public List<InventorySlotGUI> slots;

	/// <summary>
	/// 3 special slots outside the bag wich represents the 3 usable equipments
	/// </summary>
	public List<UtilityInventorySlot> utilitySlots;
	/// <summary>
	/// Label bellow the slots that shows the selected item name
	/// </summary>
	public Text labelSelectedItem;

	/// <summary>
	/// tempBagOccupiedIndexes keeps track of the indexes the will be occupied by stacking no-effected items in the case of using them to increase item stack
	/// </summary>
	private List<AnimatingItemStack> _tempBagOccupiedIndexes = new List<AnimatingItemStack>();
	/// <summary>
	/// Effect objects spawned by the break and send-to-shop handlers; Disable kills their pending
	/// timers and destroys any that are still alive.
	/// </summary>
	private List<GameObject> itemEffectsAnimations = new List<GameObject>();
	/// <summary>
	/// Last sort mode applied to the bag; OnLeftStickPressed advances it and an item removal resets
	/// it to NoShorting.
	/// </summary>
	protected InventorySortingType currentInventorySorting = InventorySortingType.NoShorting;
	/// <summary>
	/// Optional; ShowSortInfo skips it when unassigned.
	/// </summary>
	public SortInfoController sortedInfoController;

	/// <summary>
	/// Whether or not the itemChart was never showed yet when the inventory got openned
	/// </summary>
	bool _itemChartWasHidden = false;
	/// <summary>
	/// True while the current A press is a held repeat; OnAButtonReleased reads it to skip the
	/// pick-or-swap that the repeat already replaced, then clears it.
	/// </summary>
	bool _aRepeated;
	/// <summary>
	/// Working copy of the widget stacks built by the widget-list SortInventory; after sorting it
	/// holds the non-pinned stacks in sorted order, empty entries last.
	/// </summary>
	public List<ItemStack> itemsList;
	/// <summary>
	/// Result of the widget-list SortInventory, one entry per widget, with pinned stacks at their
	/// old indexes and sorted stacks filling the gaps.
	/// </summary>
	public List<ItemStack> sortedItemsList;

	/// <summary>
	/// Sets explicit gamepad links for the bag and utility slots. It expects slots to hold 20
	/// widgets in row order, as 4 rows of 5, and utilitySlots to hold at least three. The
	/// ContextMenu attribute lets it be run from the component's menu in the editor.
	/// </summary>
	[ContextMenu("RecalculateSlotNavigation")]
	protected virtual void RecalculateSlotNavigation()
	{
		int gridColumns = 5;
		int gridLines = 4;

		Selectable selectable;
		Navigation navigation;
		for (int i = 0; i < slots.Count; i++)
		{
			selectable = slots[i].GetComponent<Selectable>();
		
			navigation = selectable.navigation;
			// Explicit mode makes Unity follow only the links set below instead of picking
			// neighbours from screen positions.
			navigation.mode = Navigation.Mode.Explicit;

			// Column within the row (0-4) and row index (0-3): index 7 gives column 2, row 1.
			int column = i % gridColumns;
			int row = i / gridColumns; 

			// Three column bands, each tied to the utility slot reached from the top and bottom
			// rows: columns 0-1 to utilitySlots[0], column 2 to utilitySlots[1], columns 3-4 to
			// utilitySlots[2].
			if (column < 2)
			{
				// The top row goes up to its utility slot and the bottom row (row 3) goes down to
				// it; every other vertical move goes to the slot one row away, index i ± 5.
				if(row == 0)
				{
					navigation.selectOnUp = utilitySlots[0].GetComponent<Selectable>();
					navigation.selectOnDown = slots[i + gridColumns].GetComponent<Selectable>();
				}
				else if (row == gridLines - 1)
				{
					navigation.selectOnUp = slots[i - gridColumns].GetComponent<Selectable>();
					navigation.selectOnDown = utilitySlots[0].GetComponent<Selectable>();
				}
				else
				{
					navigation.selectOnUp = slots[i - gridColumns].GetComponent<Selectable>();
					navigation.selectOnDown = slots[i + gridColumns].GetComponent<Selectable>();
				}
				// Column 0 wraps left to the last column of the same row: index 10 links to 14.
				if(column == 0)
				{
					navigation.selectOnLeft = slots[i + (gridColumns - 1)].GetComponent<Selectable>();
				}
				else
				{
					navigation.selectOnLeft = slots[i - 1].GetComponent<Selectable>();
				}
				navigation.selectOnRight = slots[i + 1].GetComponent<Selectable>();
			}
			else if (column > 2)
			{
				if (row == 0)
				{
					navigation.selectOnUp = utilitySlots[2].GetComponent<Selectable>();
					navigation.selectOnDown = slots[i + gridColumns].GetComponent<Selectable>();
				}
				else if (row == gridLines - 1)
				{
					navigation.selectOnUp = slots[i - gridColumns].GetComponent<Selectable>();
					navigation.selectOnDown = utilitySlots[2].GetComponent<Selectable>();
				}
				else
				{
					navigation.selectOnUp = slots[i - gridColumns].GetComponent<Selectable>();
					navigation.selectOnDown = slots[i + gridColumns].GetComponent<Selectable>();
				}

				// The last column gets no right neighbour, so Right does nothing there instead of
				// wrapping.
				if (column == gridColumns - 1)
				{
					navigation.selectOnRight = null;
				}
				else
				{
					navigation.selectOnRight = slots[i + 1].GetComponent<Selectable>();
				}

				navigation.selectOnLeft = slots[i - 1].GetComponent<Selectable>();
			}
			else
			{
				if (row == 0)
				{
					navigation.selectOnUp = utilitySlots[1].GetComponent<Selectable>();
					navigation.selectOnDown = slots[i + gridColumns].GetComponent<Selectable>();
				}
				else if (row == gridLines - 1)
				{
					navigation.selectOnUp = slots[i - gridColumns].GetComponent<Selectable>();
					navigation.selectOnDown = utilitySlots[1].GetComponent<Selectable>();
				}
				else
				{
					navigation.selectOnUp = slots[i - gridColumns].GetComponent<Selectable>();
					navigation.selectOnDown = slots[i + gridColumns].GetComponent<Selectable>();
				}

				navigation.selectOnLeft = slots[i - 1].GetComponent<Selectable>();
				navigation.selectOnRight = slots[i + 1].GetComponent<Selectable>();
			}
	
			// Navigation is a struct, so the edited copy must be assigned back before the change
			// takes effect.
			selectable.navigation = navigation;
		}


		// Utility slot 0: Up goes to the first slot of the bottom row (index 15 of 20), Down goes
		// to slot 0, and Left and Right ring to utility slots 2 and 1.
		selectable = utilitySlots[0].GetComponent<Selectable>();
		navigation = selectable.navigation;
		navigation.mode = Navigation.Mode.Explicit;
		navigation.selectOnLeft = utilitySlots[2].GetComponent<Selectable>();
		navigation.selectOnRight = utilitySlots[1].GetComponent<Selectable>();
		navigation.selectOnUp = slots[slots.Count - gridColumns].GetComponent<Selectable>();
		navigation.selectOnDown = slots[0].GetComponent<Selectable>();
		selectable.navigation = navigation;


		selectable = utilitySlots[1].GetComponent<Selectable>();
		navigation = selectable.navigation;
		navigation.mode = Navigation.Mode.Explicit;
		navigation.selectOnLeft = utilitySlots[0].GetComponent<Selectable>();
		navigation.selectOnRight = utilitySlots[2].GetComponent<Selectable>();
		// Integer division gives 20 - 2 - 1 = 17, the middle of the bottom row; Down goes to slot
		// 2, the middle of the top row.
		navigation.selectOnUp = slots[slots.Count - gridColumns /2 - 1].GetComponent<Selectable>();
		navigation.selectOnDown = slots[gridColumns / 2].GetComponent<Selectable>();
		selectable.navigation = navigation;
	
		selectable = utilitySlots[2].GetComponent<Selectable>();
		navigation = selectable.navigation;
		navigation.mode = Navigation.Mode.Explicit;
		navigation.selectOnLeft = utilitySlots[1].GetComponent<Selectable>();
		navigation.selectOnRight = utilitySlots[0].GetComponent<Selectable>();
		// Utility slot 2 reaches the last slot of the bottom row (19) going up and the last slot
		// of the top row (4) going down.
		navigation.selectOnUp = slots[slots.Count - 1].GetComponent<Selectable>();
		navigation.selectOnDown = slots[gridColumns - 1].GetComponent<Selectable>();
		selectable.navigation = navigation;
	}

    /// <summary>
    /// Opens the panel and prepares it for input. The first selection is pushed through
    /// OnInventorySlotSelected so the name label is filled without waiting for a selection event.
    /// GUI input is switched off for 0.3 seconds after opening, so button presses in that window
    /// are ignored.
    /// </summary>
    public override void Enable()
	{
        InventorySlotGUI.CreateDialog();
		GUIManager.Instance.preventInputPropagation = true;
        base.Enable();

        InventorySlotGUI.OnSlotSelected += OnInventorySlotSelected;
        InventorySlotGUI.OnSlotDeselected += OnInventorySlotDeselected;
        HeroMerchantInventory.OnItemAddedToInventory += OnItemAddedToInventory;
        HeroMerchantInventory.OnItemChanged += OnItemChanged;
        HeroMerchantInventory.OnItemRemovedFromInventory += OnItemRemovedFromInventory;

        // In a dungeon scene the minimap and wanderer feedback are hidden while the panel is open;
        // Disable restores both.
        if (GameManager.Instance.IsDungeonSceneLoaded())
        {
            HUDManager.Instance.DisableMinimap();
            HUDManager.Instance.wandererFeedback.PlayHideAnimation(true);
        }

        if (animator)
        {
            // Re-point the animator's open-state behaviours at this instance before triggering the
            // open animation.
            RefreshAnimatorStatesReferences();
            animator.SetBool("Opened", true);
        }
        
        if (HeroMerchant.Instance)
            HeroMerchant.Instance.heroMerchantController.StopMovement();

        // Give every bag widget its inventory index before inventory events can address it.
        LoadSlots();

        _itemChartWasHidden = false;
        _aRepeated = false;

        if (labelSelectedItem)
            labelSelectedItem.transform.parent.parent.gameObject.SetActive(false);
        
        // Emblem and mirror slots are shown only once they are unlocked; other utility slots keep
        // their current active state.
        utilitySlots.ForEach(delegate(UtilityInventorySlot slot)
                             {
                                 slot.Enable();
                                 
                                 switch (slot.utility)
                                 {
                                     case UtilityItem.Emblem:
                                         slot.gameObject.SetActive(HeroMerchant.Instance.UnlockedEmblem);
                                         break;
                                     case UtilityItem.Mirror:
                                         slot.gameObject.SetActive(HeroMerchant.Instance.UnlockedMirror);
                                         break;
                                 }
                             });

        if (EventSystem.current && firstSelectedGameObject)
            EventSystem.current.SetSelectedGameObject(firstSelectedGameObject);

        currentSelectedSlot = firstSelectedGameObject;
        
        if (firstSelectedGameObject)
        {
            InventorySlotGUI slot = firstSelectedGameObject.GetComponent<InventorySlotGUI>();
            
            if (slot)
                this.OnInventorySlotSelected(slot);
        }
        
        BreakEffectAction.OnBreakEffectApplied += OnBreakEffectApplied;
		SendItemToShopAction.OnSendToShopActionApplied += OnSendToShopActionApplied;
        
        MoonlighterAnalytics.OpenInventory();

        GUIManager.Instance.input.Enabled = false;
        // DelayedCall is a DOTween timer; input stays off until it fires.
        DOVirtual.DelayedCall(0.3f, delegate
                                           {
                                               GUIManager.Instance.input.Enabled = true;
                                           });
	}

	/// <summary>
	/// Closes the panel by reversing Enable. It stops auto-consuming, unsubscribes the handlers
	/// Enable added and returns movement control to the hero. It restores the dungeon HUD, destroys
	/// leftover effect animations and cancels any swap in progress. It also clears the event-system
	/// selection and destroys the slot dialog.
	/// </summary>
	public override void Disable()
	{
        base.Disable();

        if (InventorySlotGUI.isAutoConsuming)
            InventorySlotGUI.StopAutoConsuming();
            
        if (animator)
            animator.SetBool("Opened", false);

		HeroMerchant.Instance.heroMerchantController.AllowMovement();
		HeroMerchant.Instance.heroMerchantController.EnableMoveInput();

        InventorySlotGUI.OnSlotSelected -= OnInventorySlotSelected;
        InventorySlotGUI.OnSlotDeselected -= OnInventorySlotDeselected;

        if (GameManager.Instance.IsDungeonSceneLoaded())
        {
            HUDManager.Instance.EnableMinimap();
            HUDManager.Instance.wandererFeedback.RestoreStatus();
        }
        
        // DOKill on the transform also kills the 2-second destroy timer, because those timers were
        // given the transform as their target; the object is then destroyed at once.
        for (int i = 0; i < itemEffectsAnimations.Count; i++)
        {
            if (itemEffectsAnimations[i])
            {
                itemEffectsAnimations[i].transform.DOKill();
                Destroy(itemEffectsAnimations[i]);
            }
        }

        itemEffectsAnimations.Clear();

        HeroMerchantInventory.OnItemAddedToInventory -= OnItemAddedToInventory;
        HeroMerchantInventory.OnItemChanged -= OnItemChanged;
        HeroMerchantInventory.OnItemRemovedFromInventory -= OnItemRemovedFromInventory;

		SendItemToShopAction.OnSendToShopActionApplied -= OnSendToShopActionApplied;

		InventorySlotGUI.CancelSwap();
			
		utilitySlots.ForEach(delegate (UtilityInventorySlot slot)
		{
			slot.Disable();
		});

		if (labelSelectedItem)
			labelSelectedItem.transform.parent.parent.gameObject.SetActive(false);

        BreakEffectAction.OnBreakEffectApplied -= OnBreakEffectApplied;

        EventSystem.current.SetSelectedGameObject(null);
        InventorySlotGUI.DestroyDialog();
	}
	
    /// <summary>
    /// The base check is always made with repeated set to false. A first press only records the
    /// flag. A repeated (held) press picks the item through PickItem with true, and the release
    /// handler then skips its own pick. Returns true whenever the base accepted the press.
    /// </summary>
    public override bool OnAButtonPressed(bool repeated)
    {
        if (base.OnAButtonPressed(false))
        {
            if (currentSelectedSlot != null && currentSelectedSlot.GetComponent<InventorySlotGUI>())
            {
                InventorySlotGUI slot = currentSelectedSlot.GetComponent<InventorySlotGUI>();
                _aRepeated = repeated;
                if (_aRepeated)
                {
                    InventorySlotGUI.PickItem(slot, true);
                }
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Acts on release. A pickable utility slot, while nothing is auto-consuming, runs its own
    /// action: the mirror picks or swaps if an item is already carried and otherwise starts
    /// auto-consuming, while emblem and pendant use their item. Any other slot picks or swaps,
    /// unless the press was a held repeat already handled in OnAButtonPressed.
    /// </summary>
    public override bool OnAButtonReleased()
    {
        if (base.OnAButtonReleased())
        {
            if (currentSelectedSlot != null && currentSelectedSlot.GetComponent<InventorySlotGUI>())
            {
                InventorySlotGUI slot = currentSelectedSlot.GetComponent<InventorySlotGUI>();
                UtilityInventorySlot utilitySlot = slot as UtilityInventorySlot;

                if (utilitySlot && utilitySlot.canPick && !InventorySlotGUI.isAutoConsuming)
                {
                    switch (utilitySlot.utility)
                    {
                        case UtilityItem.Mirror:
                            if (InventorySlotGUI.swapItem)
                                InventorySlotGUI.PickOrSwap(slot);
                            else if (utilitySlot.canPick)
                                InventorySlotGUI.StartAutoConsuming(slot);
                            break;
                        case UtilityItem.Emblem:
                            utilitySlot.UseUtilityItem();
                            break;

                        case UtilityItem.Pendant:
                            utilitySlot.UseUtilityItem();
                            break;
                    }
                }
                else if (!_aRepeated)
                {
                    InventorySlotGUI.PickOrSwap(slot);
                }
            }

            // Clear the flag so the next press starts fresh.
            _aRepeated = false;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Works in priority order. A running auto-consume is stopped and nothing else happens.
    /// Otherwise a carried swap item is dropped, then the panel closes unless the mirror slot is
    /// busy. Returns true only when the panel actually became inactive, so false also covers a
    /// handled press that left it open.
    /// </summary>
    public override bool OnYButtonPressed()
    {
        if (base.OnYButtonPressed())
        {
            if (InventorySlotGUI.isAutoConsuming)
            {
                InventorySlotGUI.StopAutoConsuming();
				return true;
			}

			if (InventorySlotGUI.swapItem)
			{
				// The carried item drops at the hero's position and, inside a dungeon room, is
				// added to that room's drop list before the swap state is cleared.
				InventorySlotGUI.swapItem.Drop(HeroMerchant.Instance.transform.position);
				if (DungeonManager.Instance != null && DungeonManager.Instance.currentDungeonRoom != null)
				{
					DungeonRoom room = DungeonManager.Instance.currentDungeonRoom;
					room.AddDropItems(new List<ItemStack> { InventorySlotGUI.swapItem });
				}
				InventorySlotGUI.swapItem = null;
				InventorySlotGUI.CancelSwap();
			}

            // A missing mirror slot counts as not busy.
            UtilityInventorySlot mirrorSlot = utilitySlots.Find(x => x.utility == UtilityItem.Mirror);

            if (!mirrorSlot || !mirrorSlot.IsBusy)
            {
                GUIManager.Instance.DisableCurrentPanel();
                
                if (!_isActive)
                    return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Steps back one level per press, with auto-consuming always stopped first. An active swap is
    /// cancelled and nothing else happens. Otherwise the panel closes when no utility slot is busy;
    /// if some are busy, the dialogs of the busy non-mirror slots close instead. Returns true when
    /// a swap was cancelled or the panel became inactive.
    /// </summary>
    public override bool OnBButtonPressed()
    {
        if (base.OnBButtonPressed())
        {
            if (InventorySlotGUI.isAutoConsuming)
                InventorySlotGUI.StopAutoConsuming();

            if (InventorySlotGUI.swapOrigin)
            {
                InventorySlotGUI.CancelSwap();
                return true;
            }
            
            if (InventorySlotGUI.isAutoConsuming)
            {
                InventorySlotGUI.StopAutoConsuming();
                return true;
            }

			if (utilitySlots.TrueForAll(delegate(UtilityInventorySlot x) { return !x.IsBusy; }))
			{
				GUIManager.Instance.DisableCurrentPanel();
				if (!_isActive)
					return true;
			}
			else
			{
				for (int i = 0; i < utilitySlots.Count; i++)
				{
					if (utilitySlots[i].IsBusy && utilitySlots[i].utility != UtilityItem.Mirror)
						utilitySlots[i].DisableDialog();
				}
			}
		}

        return false;
    }

    /// <summary>
    /// Consumes the item in the selected slot. If SendConsumeEvent refuses, the slot plays its
    /// wrong animation; if it succeeds, the slot that held the item is refreshed according to its
    /// kind. Returns true whenever the base accepted the press, whether or not anything was
    /// consumed.
    /// </summary>
    public override bool OnXButtonPressed()
    {
        if (base.OnXButtonPressed())
        {
            if (currentSelectedSlot)
            {
                InventorySlotGUI slot = currentSelectedSlot.GetComponent<InventorySlotGUI>();

				if (slot.itemStack && slot.itemStack.Consumable)
				{
					ConsumableItemMaster item = slot.item as ConsumableItemMaster;
					// Checked before the consume; a guidance item closes the panel 0.1 seconds
					// after a successful use.
					bool isGuidance = item.consumableEffectName.Contains("Guidance");

					Consumable potion = slot.itemStack.Consumable;

					if (potion.SendConsumeEvent())
					{
						slot.PlaySelectedAnimation(Constants.GetFloat("inventorySlotPressPunchValue"));

						BagInventorySlotGUI bagSlot = currentSelectedSlot.GetComponent<BagInventorySlotGUI>();

						// Bag slot: an emptied stack is cleared from the inventory by index;
						// otherwise the inventory slot is refreshed so it shows the new quantity.
						if (bagSlot)
						{
							if (bagSlot.itemStack.Quantity == 0)
							{
								HeroMerchant.Instance.heroMerchantInventory.SetItem(null, bagSlot.slotIndex);
							}
							else
							{
								HeroMerchant.Instance.heroMerchantInventory.RefreshSlotAt(bagSlot.slotIndex);
							}
						}
						else
						{
							EquipmentInventorySlotGUI equipmentSlot = currentSelectedSlot.GetComponent<EquipmentInventorySlotGUI>();

							if (equipmentSlot)
							{
								// Equipped potion: the HUD potion counter follows the remaining
								// quantity, and an emptied potion is unequipped while the HUD
								// shows the empty icon.
								if (equipmentSlot.type == HeroMerchantInventory.EquipmentSlot.Potion)
								{
									if (equipmentSlot.itemStack.Quantity > 0)
									{
										equipmentSlot.UpdateItem();
										HUDManager.Instance.SetPotionQuantity(equipmentSlot.itemStack.Quantity);
									}
									else
									{
										HeroMerchant.Instance.heroMerchantInventory.SetEquippedItemByType(null, HeroMerchantInventory.EquipmentSlot.Potion);
										HUDManager.Instance.SetEmptyConsumableIcon();
									}
								}
							}
							else
							{
								ChestSlotGUI chestSlot = currentSelectedSlot.GetComponent<ChestSlotGUI>();

								if (chestSlot)
								{
									chestSlot.UpdateItem();
								}
							}
						}
						// The panel closes on a 0.1-second DOTween timer rather than immediately.
						if (isGuidance)
						{
							DOVirtual.DelayedCall(0.1f, delegate
								{
									GUIManager.Instance.DisableCurrentPanel();
								});
						}
					}
					else
					{
						slot.PlayWrongAnimation();
					}
				}
			}
				
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Spawns the break-effect prefab from Resources under the bag widget at the given index,
    /// resets its transform under that parent and destroys it after 2 seconds. Nothing happens if
    /// the prefab does not load. The object is tracked so Disable can remove it sooner.
    /// </summary>
    private void OnBreakEffectApplied(int slot)
	{
        GameObject prefabTemp = Resources.Load("ItemEffects/BreakEffectAnimation") as GameObject;
        
        if (prefabTemp)
        {	
            GameObject animationObject = GameObject.Instantiate(prefabTemp.gameObject);

            DOVirtual.DelayedCall(2.0f, () => 
                                  {
                                        Destroy(animationObject);
                                  }).SetTarget(animationObject.transform);

            this.itemEffectsAnimations.Add(animationObject);
            animationObject.transform.SetParent(this.slots[slot].transform);

			animationObject.transform.Reset();
        }
    }
    
    /// <summary>
    /// Same pattern as OnBreakEffectApplied, using the trick-disappear prefab.
    /// </summary>
    private void OnTrickDisappearEffectApplied(int slot)
	{
        GameObject prefabTemp = Resources.Load("ItemEffects/TrickDisappearEffectAnimation") as GameObject;
        
        if (prefabTemp)
        { 
            GameObject animationObject = GameObject.Instantiate(prefabTemp.gameObject);

            DOVirtual.DelayedCall(2.0f, () => 
                                        {
                Destroy(animationObject);
            }).SetTarget(animationObject.transform);

            this.itemEffectsAnimations.Add(animationObject);
            animationObject.transform.SetParent(this.slots[slot].transform);

			animationObject.transform.Reset();
        }
    }

    /// <summary>
    /// Same lifetime handling as the break effect, but the object is parented to the GUI dynamic
    /// foreground and placed at the slot's world position with unit scale, instead of under the
    /// slot.
    /// </summary>
    private void OnSendToShopActionApplied(int slot)
    {
        GameObject prefabTemp = Resources.Load("ItemEffects/SendToShopEffectAnimation") as GameObject;
        
        if (prefabTemp)
        {	
            GameObject animationObject = GameObject.Instantiate(prefabTemp.gameObject);

            DOVirtual.DelayedCall(2.0f, () => 
                                  {
                                        Destroy(animationObject);
                                  }).SetTarget(animationObject.transform);

            this.itemEffectsAnimations.Add(animationObject);
            animationObject.transform.SetParent(GUIManager.Instance.dynamicForeground.transform);

            animationObject.transform.position = this.slots[slot].transform.position;
            animationObject.transform.localScale = Vector3.one;
        }
    }
    
    /// <summary>
    /// Falls back to the Animator on this object when none was assigned, then binds the state
    /// behaviours.
    /// </summary>
    protected virtual void Awake()
    {
	    if (animator == null)
            animator = GetComponent<Animator>();

	    RefreshAnimatorStatesReferences();
    }

    /// <summary>
    /// Since many Panels can share the same prefab, we need to force the scene reference of the panel in the StateMachine Behaviours
    /// </summary>
    private void RefreshAnimatorStatesReferences()
    {
	    if (!animator) return;
		
	    // GetBehaviours returns this Animator's StateMachineBehaviour instances of that type.
	    InventroyPanelOpenState[] inventoryPanelState = animator.GetBehaviours<InventroyPanelOpenState>();
	    foreach (var state in inventoryPanelState)
	    {
		    state.inventoryPanel = this;
	    }
    }

	void Start () {}

	/// <summary>
	/// Enable's other subscriptions are removed only by Disable; these three are also removed here
	/// so a destroyed panel does not stay on the static inventory events.
	/// </summary>
	protected virtual void OnDestroy()
	{
		HeroMerchantInventory.OnItemAddedToInventory -= OnItemAddedToInventory;
		HeroMerchantInventory.OnItemChanged -= OnItemChanged;
		HeroMerchantInventory.OnItemRemovedFromInventory -= OnItemRemovedFromInventory;
	}
	
	/// <summary>
	/// Slot i gets inventory index i, as a short; the inventory events and MoveToBag use that index
	/// to address slots.
	/// </summary>
	protected void LoadSlots()
	{
	    for (short i = 0; i < this.slots.Count; i++)
	    {
		    this.slots[i].SetInventorySlotIndex(i);
            this.slots[i].AnimateAffectArrows();
	    }
	}

    /// <summary>
    /// Hides the label box two levels up and clears its text.
    /// </summary>
    protected virtual void OnInventorySlotDeselected(InventorySlotGUI obj)
    {
        if (this.labelSelectedItem != null)
        {
            this.labelSelectedItem.transform.parent.parent.gameObject.SetActive(false);
            this.labelSelectedItem.text = string.Empty;
        }
    }

    /// <summary>
    /// Updates the name label for the newly selected slot while the panel is active. Non-utility
    /// slots go through SetSelectedLabelText. A utility slot shows its localized name key, replaced
    /// by the stack's display name when it holds an item. The movement sound plays whenever input
    /// is being received, even without a label.
    /// </summary>
    protected virtual void OnInventorySlotSelected(InventorySlotGUI obj)
    {
        if (this.labelSelectedItem != null && IsActive())
        {
            UtilityInventorySlot utilitySlot = obj as UtilityInventorySlot;

            if (utilitySlot == null)
            {
                SetSelectedLabelText(obj.itemStack);
            }
            else
            {
                this.labelSelectedItem.transform.parent.parent.gameObject.SetActive(IsActive());

                string labelName = Localization.Get(utilitySlot.nameKey);

                if (utilitySlot.itemStack)
                {
                    Equipment equipment = utilitySlot.itemStack.GetComponent<Equipment>();
                    labelName = utilitySlot.itemStack.DisplayName;
                }

                this.labelSelectedItem.text = labelName;
            }
        }

        if (receiveInput)
            PlaySelectorMovementSound();
    }

    /// <summary>
    /// Chooses the label text for a stack. Items whose object name contains Notes use the
    /// localization key QUESTS/ plus the master's name key; others use DisplayName. A stack whose
    /// effect action is UknownAction shows ??? instead. A null stack hides and clears the label.
    /// </summary>
    private void SetSelectedLabelText(ItemStack itemStack)
    {
        if (itemStack != null)
        {
            string text = itemStack.name.Contains("Notes") ? Localization.Get("QUESTS/" + itemStack.master.nameKey) : itemStack.DisplayName;
            Equipment equipment = itemStack.GetComponent<Equipment>();

            this.labelSelectedItem.text = name;
            this.labelSelectedItem.transform.parent.parent.gameObject.SetActive(IsActive());

            UknownAction unknownAction = itemStack.effect != null && itemStack.effect.GetAction() is UknownAction ? itemStack.effect.GetAction() as UknownAction : null;

            if (unknownAction)
            {
                this.labelSelectedItem.text = "???";
            }
            else
            {
                this.labelSelectedItem.text = text;
            }
        }
        else 
        {
            this.labelSelectedItem.transform.parent.parent.gameObject.SetActive(false);
            this.labelSelectedItem.text = string.Empty;
        }
    }

    /// <summary>
    /// Hook called when a slot is picked; here it only plays the pick sound.
    /// </summary>
    public virtual void OnInventorySlotPicked(InventorySlotGUI slot)
    {
        PlayPickItemSound();
    }

    /// <summary>
    /// Hook for a completed move or swap: plays the drop sound and shows the destination's stack in
    /// the label. MoveToBag calls it once for each destination slot.
    /// </summary>
    public virtual void OnInventorySlotSwap(InventorySlotGUI origin, InventorySlotGUI destination)
    {
        PlayDropItemSound();
        SetSelectedLabelText(destination.itemStack);
    }

    /// <summary>
    /// Moves the stack in slot into the bag in three passes, animating an item icon to each
    /// destination, and returns how many items were placed. callback runs as each flight finishes,
    /// so it can run several times, or never if nothing moved. The source slot is emptied only when
    /// everything was placed; otherwise it is updated with what remains.
    /// </summary>
    protected int MoveToBag(InventorySlotGUI slot, System.Action callback = null)
    {
        int slotIndex = 0;
        int itemsAdded = 0;
        ItemStack stack = slot.itemStack;

        if (!stack) return 0;

        int originalQty = stack.Quantity;
        Sprite itemSprite = slot.imageItem.overrideSprite;
        HeroMerchantInventory inventory = HeroMerchant.Instance.heroMerchantInventory;
        // Pass one tops up existing stacks of the same master that CanPlaceItemAt accepts. With 7
        // items and a matching stack whose FreeStack is 3, 3 items move and 4 are left for the
        // later passes; the inventory slot is refreshed when the icon lands.
        List<int> foundIndexes = inventory.GetItemIndexes(stack.master);

        // Fill the same type
        while (slotIndex < foundIndexes.Count && stack.Quantity > 0)
        {
            int index = foundIndexes[slotIndex];

            if (inventory.CanPlaceItemAt(stack, index, true))
            {
                ItemStack stackInSlots = inventory.GetItem(index);

                if (stackInSlots != null)
                {
                    // Clamp bounds the move by both the room in the target and what is left:
                    // FreeStack 3 with 7 left gives 3.
                    int qty = Mathf.Clamp(stackInSlots.FreeStack, 0, stack.Quantity);
                    if (qty > 0)
                    {
                        stack.Quantity -= qty;
                        stackInSlots.Quantity += qty;
                        itemsAdded += qty;

                        OnInventorySlotSwap(slot, slots[index]);
                        HUDManager.Instance.PlayItemAnimation(itemSprite, slot.RectTransform.position, slots[index].RectTransform.position, 0.4f, false).OnComplete(() =>
                                                                                                                                                                       {
                                                                                                                                                                           if (callback != null)
                                                                                                                                                                               callback();
                                                                                                                                                                           inventory.RefreshSlotAt(index);
                                                                                                                                                                       });
                    }
                }
            }

            slotIndex++;
        }

        // Pass two tops up stacks that earlier MoveToBag calls are still flying into empty slots
        // and that the inventory does not hold yet.
        List<AnimatingItemStack> list = _tempBagOccupiedIndexes.FindAll(x => x.itemStack.CanStackWith(stack));

        slotIndex = 0;
        while (slotIndex < list.Count && stack.Quantity > 0)
        {
            AnimatingItemStack animation = list[slotIndex];
            ItemStack flyingStack = animation.itemStack;

            if (stack.CanStackWith(flyingStack))
            {
                // Room left in a flying stack is its FreeStack minus what already sits in its
                // target widget. FreeStack 6 with 2 in the target and 4 to move gives min(4, 4) =
                // 4.
                int freeQty = flyingStack.FreeStack;

                if (animation.to.itemStack)
                {
                    freeQty -= animation.to.itemStack.Quantity;
                }

                int qty = Mathf.Clamp(freeQty, 0, stack.Quantity);
                if (qty > 0)
                {
                    stack.Quantity -= qty;
                    flyingStack.Quantity += qty;
                    itemsAdded += qty;

                    int index = animation.to.slotIndex;

                    OnInventorySlotSwap(slot, slots[index]);
                    HUDManager.Instance.PlayItemAnimation(itemSprite, slot.RectTransform.position, slots[index].RectTransform.position, 0.4f, false).OnComplete(() =>
                                                                                                                                                                   {
                                                                                                                                                                       if (callback != null)
                                                                                                                                                                           callback();

                                                                                                                                                                       inventory.RefreshSlotAt(index);
                                                                                                                                                                   });
                }
            }

            slotIndex++;
        }

        // Pass three sends the whole remaining stack object to an empty slot that CanPlaceItemAt
        // allows and no flying stack has reserved. The reservation is added at once so later calls
        // skip that slot, and it is removed when SetItem places the stack at the end of the
        // flight.
        if (stack.Quantity > 0)
        {
            while (slotIndex < inventory.slots.Length && itemsAdded < originalQty)
            {
                if (inventory.GetItem(slotIndex) == null && inventory.CanPlaceItemAt(stack, slotIndex, false) && _tempBagOccupiedIndexes.Find(x => x.to == slots[slotIndex]) == null)
                {
                    int index = slotIndex;
                    AnimatingItemStack animatingItem = new AnimatingItemStack();
                    animatingItem.from = slot;
                    animatingItem.to = slots[slotIndex];
                    animatingItem.itemStack = stack;
                    _tempBagOccupiedIndexes.Add(animatingItem);
                    OnInventorySlotSwap(slot, slots[slotIndex]);
                    HUDManager.Instance.PlayItemAnimation(itemSprite, slot.RectTransform.position, slots[slotIndex].RectTransform.position, 0.4f, false).OnComplete(() =>
                                                                                                                                                                             {
                                                                                                                                                                                 _tempBagOccupiedIndexes.Remove(animatingItem);
                                                                                                                                                                                 if (callback != null)
                                                                                                                                                                                     callback();
                                                                                                                                                                                 inventory.SetItem(stack, index);
                                                                                                                                                                             });
                    // The remaining stack moves as one object, so everything counts as placed and
                    // the scan ends.
                    itemsAdded = originalQty;
                }

                slotIndex++;
            }
        }

        // A stack fully merged into other stacks (quantity 0) is destroyed; a stack that flew
        // whole to an empty slot keeps its object, which SetItem places in that slot.
        if (originalQty == itemsAdded)
        {
            slot.SetItemStack(null, false);

            if (stack.Quantity == 0)
            {
                Destroy(stack.gameObject);
            }
        }
        else slot.UpdateItem();

        PlayPickItemSound();

        return itemsAdded;
    }

	/// <summary>
	/// Indexes outside the bag widgets are ignored.
	/// </summary>
	protected virtual void OnItemAddedToInventory(ItemStack obj, int index)
	{
		if (this.slots.Count > 0 && index >= 0 && index < this.slots.Count)
		{
			this.slots[index].SetItemStack(obj, true);
		}
	}

	protected virtual void OnItemChanged(int index)
	{
		if (this.gameObject == null)
			Disable();

		// Refreshes the widget at the changed index; indexes outside the bag widgets are ignored.
		if (this.slots.Count > 0 && index >= 0 && index < this.slots.Count)
		{
			this.slots[index].UpdateItem();
		}
	}

	/// <summary>
	/// Clears the widget and resets the sort cycle, so the next left-stick sort starts again with
	/// price.
	/// </summary>
	private void OnItemRemovedFromInventory(ItemStack arg1, int index)
	{
		if (this.slots.Count > 0 && index >= 0 && index < this.slots.Count)
		{
			this.slots[index].SetItemStack(null, true);
		}
		ResetSrotedMethod();
	}

	/// <summary>
	/// The sound helpers play one-shot MasterAudio sounds by name.
	/// </summary>
	public void PlaySelectorMovementSound()
    {
		MasterAudio.PlaySoundAndForget("gui_selector_movement");
	}

    public void PlayPickItemSound()
    {
		MasterAudio.PlaySoundAndForget("gui_selector_pick"); 
    }
    
    public void PlayDropItemSound()
    {
		MasterAudio.PlaySoundAndForget("gui_selector_drop");
    }

	/// <summary>
	/// Sorts the bag widgets and returns the mode it used, which the caller stores for the next
	/// press. Stacks are copied out and partial stacks merged. Stacks whose effect action is
	/// PreferedPositionAction are pinned at their index. The rest are sorted and poured into the
	/// free indexes in order, and the widgets are then reassigned.
	/// </summary>
	protected InventorySortingType SortInventory(InventorySortingType lastSortingType, List<InventorySlotGUI> slots)
	{
		InventorySortingType nextSortType;
		if (lastSortingType == InventorySortingType.NoShorting)
		{
			nextSortType = InventorySortingType.Priece;
		}
		else if (lastSortingType == InventorySortingType.Priece)
		{
			nextSortType = InventorySortingType.Culture;
		}
		else
		{
			nextSortType = InventorySortingType.Priece;
		}

		// ConvertAll copies the references, so sorting this list leaves the widgets untouched
		// until the final loop.
		itemsList = new List<ItemStack>(slots.ConvertAll(x => x.itemStack));

		JoinItemStacksQuantity(itemsList);

		sortedItemsList = new List<ItemStack>(itemsList.Count);
		for (int i = 0; i < itemsList.Count; i++)
			sortedItemsList.Add(null);

		// Any stack with an effect marks the bag as cursed for the sort info. Only
		// PreferedPositionAction stacks are pinned: each moves to the output list at the same
		// index and leaves a null in the working list.
		bool inventoryIsCursed = false;
		for (int i = 0; i < itemsList.Count; i++) //find out if inventory have cursed items
		{
			if(itemsList[i] != null && itemsList[i].effect != null)
			{
				inventoryIsCursed = true;
				var action = itemsList[i].effect.GetAction();
				if (action is PreferedPositionAction)
				{
					sortedItemsList[i] = itemsList[i];
					itemsList[i] = null;
				}
			}
		}

		switch (nextSortType)
		{
			case InventorySortingType.Priece:
				// Price order: empty entries last, then higher goldValue first, with ties broken
				// by master name and then quantity, both descending.
				itemsList.Sort(delegate(ItemStack slot1, ItemStack slot2)
				{
					if (slot1 == null)
					{
						if (slot2 == null)
							return 0;
						return 1;
					}

					if (slot2 == null)
						return -1;

					int returnValue = slot2.master.goldValue.CompareTo(slot1.master.goldValue);

					if (returnValue == 0)
					{
						returnValue = slot2.master.name.CompareTo(slot1.master.name);
						if (returnValue == 0)
						{
							return slot2.Quantity.CompareTo(slot1.Quantity);
						}
						else
							return returnValue;
					}
					return returnValue;
				});
				break;

			case InventorySortingType.Culture:
				// Culture order: culture ascending, then the same price, name and quantity
				// tie-breaks as the price sort.
				itemsList.Sort(delegate (ItemStack slot1, ItemStack slot2)
							   {
								   if (slot1 == null)
								   {
									   if (slot2 == null)
										   return 0;
									   return 1;
								   }

								   if (slot2 == null)
									   return -1;

								   int returnValue = slot1.master.culture.CompareTo(slot2.master.culture);

								   if (returnValue == 0)
								   {
									   returnValue = slot2.master.goldValue.CompareTo(slot1.master.goldValue);

									   if (returnValue == 0)
									   {
										   returnValue = slot2.master.name.CompareTo(slot1.master.name);
										   if (returnValue == 0)
										   {
											   return slot2.Quantity.CompareTo(slot1.Quantity);
										   }
										   else
											   return returnValue;
									   }
									   return returnValue;
								   }
								   return returnValue;
							   });
				break;
		}

		// Fill the gaps left by pinned stacks with sorted stacks in order. A stack pinned at index
		// 2 and sorted stacks A, B, C give A, B, pinned, C. Nulls were sorted last, so empty slots
		// gather at the end except where pinned stacks sit.
		int j = 0;
		for (int i = 0; i < sortedItemsList.Count; i++)
		{
			if (sortedItemsList[i] == null)
			{
				sortedItemsList[i] = itemsList[j];
				j++;
			}
		}

		for (int i = 0; i < slots.Count; i++)
		{
			if (i <= sortedItemsList.Count)
			{
				slots[i].SetItemStack(sortedItemsList[i], false);
			}
			else
			{
				slots[i].SetItemStack(null, false);
			}
		}
		ShowSortInfo(nextSortType, inventoryIsCursed);
		return nextSortType;
	}

	/// <summary>
	/// List-only variant: merges partial stacks, then sorts the list itself with no pinned
	/// positions and no widget updates, and always reports the bag as not cursed. In price mode,
	/// ties compare the stacks' own names rather than the masters' names.
	/// </summary>
	protected InventorySortingType SortInventory(InventorySortingType lastSortingType, List<ItemStack> slots)
	{
		InventorySortingType nextSortType;
		if (lastSortingType == InventorySortingType.NoShorting)
		{
			nextSortType = InventorySortingType.Priece;
		}
		else if (lastSortingType == InventorySortingType.Priece)
		{
			nextSortType = InventorySortingType.Culture;
		}
		else
		{
			nextSortType = InventorySortingType.Priece;
		}

		JoinItemStacksQuantity(slots);

		switch (nextSortType)
		{
			case InventorySortingType.Priece:
				slots.Sort(delegate (ItemStack slot1, ItemStack slot2)
							   {
								   if (slot1 == null)
								   {
									   if (slot2 == null)
										   return 0;
									   return 1;
								   }

								   if (slot2 == null)
									   return -1;

								   int returnValue = slot2.master.goldValue.CompareTo(slot1.master.goldValue);

								   if (returnValue == 0)
								   {
									   returnValue = slot2.name.CompareTo(slot1.name);

									   if (returnValue == 0)
									   {
										   return slot2.Quantity.CompareTo(slot1.Quantity);
									   }
									   else
										   return returnValue;
								   }
								   return returnValue;
							   });
				break;

			case InventorySortingType.Culture:
				slots.Sort(delegate (ItemStack slot1, ItemStack slot2)
							   {
								   if (slot1 == null)
								   {
									   if (slot2 == null)
										   return 0;
									   return 1;
								   }

								   if (slot2 == null)
									   return -1;

								   int returnValue = slot1.master.culture.CompareTo(slot2.master.culture);
								   
								   if (returnValue == 0)
								   {
									   returnValue = slot2.master.goldValue.CompareTo(slot1.master.goldValue);

									   if (returnValue == 0)
									   {
										   returnValue = slot2.master.name.CompareTo(slot1.master.name);

										   if (returnValue == 0)
										   {
											   return slot2.Quantity.CompareTo(slot1.Quantity);
										   }
										   else
											   return returnValue;
									   }
									   return returnValue;
								   }
								   return returnValue;
							   });
				break;
		}
		ShowSortInfo(nextSortType, false);
		return nextSortType;
	}

	/// <summary>
	/// Merges partial stacks that share a master and have no effect. For each master, the earliest
	/// stack with room is drained into later ones. When it empties, its object is destroyed, its
	/// entry is set to null, and the stack that just received items becomes the new source.
	/// </summary>
	private void JoinItemStacksQuantity(List<ItemStack> slots)
	{
		Dictionary<ItemMaster, List<int>> masterToItemIndexes = new Dictionary<ItemMaster, List<int>>();

		for (int i = 0; i < slots.Count; i++)
		{
			if (slots[i] != null && slots[i].FreeStack > 0 && slots[i].effect == null)
			{
				if (!masterToItemIndexes.ContainsKey(slots[i].master))
				{
					masterToItemIndexes.Add(slots[i].master, new List<int>());
				}
				List<int> itemIndexes = null;
				if (masterToItemIndexes.TryGetValue(slots[i].master, out itemIndexes))
				{
					itemIndexes.Add(i);
					masterToItemIndexes[slots[i].master] = itemIndexes;
				}
			}
		}
		foreach (KeyValuePair<ItemMaster, List<int>> kvp in masterToItemIndexes)
		{
			List<int> itemIndexes = kvp.Value;
			int itemToFillIndex = 0;
			if (itemIndexes.Count > 1)
			{
				for (int i = 0; i < itemIndexes.Count; i++)
				{
					if (itemToFillIndex != i)
					{
						ItemStack itemToFillQuantity = slots[itemIndexes[itemToFillIndex]];
						ItemStack itemToCheckQuantity = slots[itemIndexes[i]];
						// Take quantities 4, 6 and 8 with FreeStack 6, 4 and 2. Position 1 takes
						// min(4, 4) = 4, so the first stack empties and is destroyed, and the
						// second, now 10, becomes the source. Position 2 takes min(10, 2) = 2,
						// leaving null, 8 and 10, with all 18 items kept.
						int addingQuantity = Mathf.Clamp(itemToFillQuantity.Quantity, 0, itemToCheckQuantity.FreeStack);

						if (addingQuantity > 0)
						{
							itemToFillQuantity.Quantity -= addingQuantity;
							itemToCheckQuantity.Quantity += addingQuantity;

							if (itemToFillQuantity.Quantity == 0)
							{
								Destroy(itemToFillQuantity.gameObject);
								slots[itemIndexes[itemToFillIndex]] = null;
								itemToFillIndex = i;
							}
						}
					}
				}
			}
		}
	}

    /// <summary>
    /// Sorts only when a bag widget is selected, cycling the mode on each press; returns true
    /// whenever the base accepted the press.
    /// </summary>
    public override bool OnLeftStickPressed()
    {
        if (base.OnLeftStickPressed())
        {
			if (currentSelectedSlot.GetComponent<BagInventorySlotGUI>() != null)
			{
				currentInventorySorting = SortInventory(currentInventorySorting, slots);
			}
			return true;
		}

		return false;
    }

	protected void ShowSortInfo(InventorySortingType sortType, bool isCursed)
	{
		if (sortedInfoController != null)
			sortedInfoController.ShowSortInfo(sortType, isCursed);
	}

	private void ResetSrotedMethod()
	{
		currentInventorySorting = InventorySortingType.NoShorting;
	}
}
