/*
 * Shows an opened chest as pages of 7 by 4 slots beside the 5-column bag grid and moves items
 * between the two. SetChest stores the chest, resets the page offset and sizes the per-page tween
 * lists that Enable, SetChestSlots and MoveToChest then use. Enable wires navigation from the
 * bag's right column to the chest's left column, subscribes to the chest's add, change and remove
 * events, and binds every ChestSlotGUI to one chest index through SetChestSlots. MoveToChest
 * animates bag items into chest slots and reserves each target in a shared list until its tween
 * completes. ChestSlotGUI writes slot changes back into its chest, and EquipmentInventorySlotGUI
 * sends them to the hero's equipment.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Sirenix.OdinInspector;

public class ChestInventoryPanel : SideInventoryPanelContainer
{
	[Header("-ChestInventoryPanel")]
	public SpriteAnimationDataCollection stickAnimation;
	public GameObject gameObjectStickUp;
	public GameObject gameObjectStickDown;
	public GameObject chestBackgroundObject;
	/// <summary>
	/// Enable uses slimeChestBackgroundPosition for SLIME chests and this position for every other
	/// type.
	/// </summary>
	public Vector3 originalBackgroundPosition;
	public Vector3 slimeChestBackgroundPosition;
    public Text textPage;
	public Image chestBackground;
    /// <summary>
    /// Indexed by the chest type's enum value; a type past the end of the list uses the last
    /// sprite, so with 8 sprites, type 9 shows sprite 7.
    /// </summary>
    public List<Sprite> chestBackgrounds;
	public Chest currentOppenedChest;
	public List<ChestSlotGUI> chestSlots;

	/// <summary>
	/// Set to the selected slot when the right trigger opens the quick search; Show selects it
	/// again and then clears it.
	/// </summary>
	GameObject _lastObjectSelectedOnQuickSearch;
	/// <summary>
	/// Chest index shown by the first chest slot; it moves in whole pages, and offset /
	/// chestSlots.Count is the current page number.
	/// </summary>
	int offset;
	/// <summary>
	/// Passed to SortInventory and replaced by its result, so each sort press continues from the
	/// mode the previous press returned.
	/// </summary>
	InventoryPanel.InventorySortingType currentChestInventorySorting;

	/// <summary>
	/// One page holds 7 by 4 = 28 chest slots; with 5 bag columns, the bag's right-hand column is
	/// at indexes 4, 9, 14 and 19.
	/// </summary>
	const int chestColumns = 7;
	const int chestRows = 4;
	const int chestSize = chestColumns * chestRows;
	const int bagColumns = 5;

	/// <summary>
	/// Transfers still in flight, each with its destination chest slot and travelling stack; every
	/// entry is removed in its tween's OnComplete, and until then it blocks that slot in the
	/// empty-slot pass and counts against free space when stacking.
	/// </summary>
	List<InventoryPanel.AnimatingItemStack> _tempChestOccupiedIndexes = new List<InventoryPanel.AnimatingItemStack>();
	/// <summary>
	/// Tweens grouped by the chest page they land on; SetChest sizes it to capacity /
	/// chestSlots.Count entries.
	/// </summary>
	List<Tween>[] animationsPerPage;

	/// <summary>
	/// Makes s2 the right neighbour of s1 and s1 the left neighbour of s2. Navigation is a struct,
	/// so each copy is edited and then assigned back, which is what applies the change.
	/// </summary>
	void SwapNavigation(Selectable s1, Selectable s2) {
		Navigation s1_nav = s1.navigation;
		Navigation s2_nav = s2.navigation;

		s1_nav.selectOnRight = s2;
		s2_nav.selectOnLeft = s1;

		s1.navigation = s1_nav;
		s2.navigation = s2_nav;
	}

	[ContextMenu("RecalculateSlotNavigation")]
	protected override void RecalculateSlotNavigation()
	{
		base.RecalculateSlotNavigation();


		// Links each bag row's right slot (4, 9, 14, 19) to the chest row's left slot (0, 7, 14,
		// 21), so the bag needs at least 20 slots and the chest at least 22.
		Selectable s1 = slots[4].GetComponent<Selectable>();
		Selectable s2 = chestSlots[0].GetComponent<Selectable>();

		SwapNavigation(s1, s2);

		s1 = slots[9].GetComponent<Selectable>();
		s2 = chestSlots[7].GetComponent<Selectable>();

		SwapNavigation(s1, s2);

		s1 = slots[14].GetComponent<Selectable>();
		s2 = chestSlots[14].GetComponent<Selectable>();

		SwapNavigation(s1, s2);

		s1 = slots[19].GetComponent<Selectable>();
		s2 = chestSlots[21].GetComponent<Selectable>();

		SwapNavigation(s1, s2);

		// s2 still holds chest slot 21; only the utility slot gets a right link here, and the
		// chest slot's left link stays on bag slot 19.
		s1 = utilitySlots[2].GetComponent<Selectable>();

		Navigation s1_nav = s1.navigation;
		s1_nav.selectOnRight = s2;
		s1.navigation = s1_nav;
	}

	protected override void Awake()
	{
		base.Awake();

		// Chest slots have automatic navigation switched off, and moves go through OnMoveEvent
		// instead, so that stepping past the top or bottom row can turn the page.
		for(int i = 0; i < chestSlots.Count; ++i) {
			var slot = chestSlots[i];
			var s_slot = slot.GetComponent<Selectable>();
			s_slot.navigation = new Navigation() { mode = Navigation.Mode.None };
			SelectableEvents se = slot.GetOrAddComponent<SelectableEvents>();
			// A per-iteration copy of i; the lambda would otherwise capture the single loop
			// variable and see its final value.
			int index = 0;
        	index = i;
			se.OnMoveEvent += (dir)=> {

				InventorySlotGUI newSelectable = null;

				// A one-slot chest only lets the player leave to the left, to bag slot 4; every
				// other direction keeps slot 0 selected.
				if (index == 0 && hasChestOnlyOneSlot) {

					if (dir.x < 0) {
						newSelectable = slots[4];
					} else {
						newSelectable = slot;
					}

				} else {

					int indexOffset = offset / chestSlots.Count;

					// Moving up from the top row turns to the previous page when one exists, then
					// wraps to the same column on the bottom row: index 3 gives (3 + 28 - 7) % 28
					// = 24.
					if (dir.y > 0) {
						if (index - chestColumns < 0 && offset - chestSize >= 0) {
							offset -= chestSize;
							SetChestSlots(currentOppenedChest, offset);
						}

						newSelectable = chestSlots[(index + chestSize - chestColumns) % chestSize];
					} else if (dir.y < 0) {
						// Moving down from the bottom row turns to the next page while offset + 28
						// is below capacity, then wraps to the top row: index 23 gives (23 + 7) %
						// 28 = 2.
						if (index + chestColumns >= chestSize && offset + chestSize < currentOppenedChest.capacity) {
							offset += chestSize;
							SetChestSlots(currentOppenedChest, offset);
						}
						newSelectable = chestSlots[(index + chestColumns) % chestSize];
					}

					// Horizontal input is checked after vertical input and overrides it on a
					// diagonal. Moving right off column 6 jumps to the left bag slot of that row:
					// index 13 is row 1, so bag slot 5.
					if (dir.x > 0) {
						if (index % chestColumns == (chestColumns - 1)) {
							newSelectable = slots[(index / chestColumns) * bagColumns];
						} else {
							newSelectable = chestSlots[(index + 1) % chestSize];
						}
					} else if (dir.x < 0) {
						// Moving left off column 0 goes to the right bag slot of that row: index
						// 14 is row 2, so bag slot 14.
						if (index % chestColumns == 0) {
							newSelectable = slots[(index / chestColumns) * bagColumns + 4];
						} else {
							newSelectable = chestSlots[(index - 1) % chestSize];
						}
					}
				}

                // Stays null when the direction has no x or y component, and then nothing is
                // selected.
                if (newSelectable)
                {
                    newSelectable.GetComponent<Selectable>().Select();
                }
			};
		}
	}

	void PlayDownStickAnimation() {
		gameObjectStickDown.SetActive(true);
	}

	void PlayUpStickAnimation() {
		gameObjectStickUp.SetActive(true);
	}

	/// <summary>
	/// Hides the indicator and kills the DOTween tweens with that id, completing them first.
	/// </summary>
	void StopUpStickAnimation () {
		gameObjectStickUp.SetActive(false);
		DOTween.Kill("RightStick-Up", true);
	}

	void StopDownStickAnimation () {

		gameObjectStickDown.SetActive(false);
		DOTween.Kill("RightStick-Down", true);
	}

	/// <summary>
	/// The background is positioned before base.Enable runs.
	/// </summary>
	public override void Enable () {

		if (currentOppenedChest.type == Chest.chestType.SLIME) {
			chestBackground.transform.localPosition = slimeChestBackgroundPosition;
		} else {
			chestBackground.transform.localPosition = originalBackgroundPosition;
		}

		base.Enable();

		GameManager.Instance.PauseGame();
		currentOppenedChest.RefreshIndex();

		// Pedestal and slime chests are handled as one-slot chests by navigation and by the move
		// handler in Awake.
		hasChestOnlyOneSlot = 
            currentOppenedChest.type == Chest.chestType.PEDESTAL ||
            currentOppenedChest.type == Chest.chestType.SLIME;

		if (hasChestOnlyOneSlot) {
			Selectable chestSlot = chestSlots[0].GetComponent<Selectable>();

			// Every right-column bag slot (4, 9, 14, …) points right to the single chest slot 0.
			for (int i = 4; i < slots.Count; i += bagColumns) {
				Selectable slot = slots[i].GetComponent<Selectable>();
				Navigation slot_navigation = slot.navigation;

				slot_navigation.selectOnRight = chestSlot;
				slot.navigation = slot_navigation;
			}
		} else {
			// i steps through the chest's left column (0, 7, 14, 21) while j steps through the
			// bag's right column (4, 9, 14, 19); a chest of capacity 14 links only rows 0 and 1.
			for (int i = 0, j = 4; j < slots.Count && i < currentOppenedChest.capacity; i += chestColumns, j += bagColumns) {
				Selectable oSlot = slots[j].GetComponent<Selectable>();

				Navigation oSlot_navigation = oSlot.navigation;

				oSlot_navigation.selectOnRight = chestSlots[i].GetComponent<Selectable>();

				oSlot.navigation = oSlot_navigation;
			}
		}

		// Disable removes these three handlers, so each Enable must be paired with a Disable.
		currentOppenedChest.OnItemAdded += CurrentOppenedChest_OnItemAdded;
		currentOppenedChest.OnItemChanged += CurrentOppenedChest_OnItemChanged;
		currentOppenedChest.OnItemRemoved += CurrentOppenedChest_OnItemRemoved;

		HUDManager.Instance.DisableMinimap();
		HUDManager.Instance.HideBagInfo();

        HUDManager.Instance.wandererFeedback.PlayHideAnimation(true);

        var index = (int)currentOppenedChest.type;

        if (chestBackgrounds.Count > index)
        {
            chestBackground.sprite = chestBackgrounds[index];
        }
        else
        {
            chestBackground.sprite = chestBackgrounds[chestBackgrounds.Count - 1];
        }

		chestBackground.SetNativeSize();

		// When IsOpeningFromSide is true, the panel-change handler is not added again and the
		// current page is kept.
		if (IsOpeningFromSide == false) {
			GUIManager.OnPanelChange += GUIManager_OnPanelChange;

			offset = 0;
		}

		SetChestSlots(currentOppenedChest, offset);

		for (int i = 0; i < chestSlots.Count; i++) {
			chestSlots[i].AnimateAffectArrows();
		}
    }

    /// <summary>
    /// A change to no panel removes this handler and closes the chest, so the close runs once for
    /// each time the handler is added.
    /// </summary>
    private void GUIManager_OnPanelChange(Panel obj)
    {
        if(!obj)
        {
			GUIManager.OnPanelChange -= GUIManager_OnPanelChange;
			currentOppenedChest.CloseChest();
        }
    }

    private void CurrentOppenedChest_OnItemRemoved(ItemStack stack, int index)
    {
        // Removed items update the UI only when they were on the visible page; that slot is
        // cleared.
        if(index < offset + chestSlots.Count && index >= offset)
        {
			chestSlots[index % chestSlots.Count].SetItemStack(null, true);
        }
    }

    private void CurrentOppenedChest_OnItemChanged(int index)
    {
		if (index >= offset) {
			chestSlots[index % chestSlots.Count].UpdateItem();
		}
    }

    private void CurrentOppenedChest_OnItemAdded(ItemStack stack, int index)
    {
        // Only additions on the visible page reach a slot; the modulo maps a chest index to its
        // slot, so offset 28 and index 33 give slot 5.
        if(index < offset + chestSlots.Count && index >= offset)
        {
			chestSlots[index % chestSlots.Count].SetItemStack(stack, true);
        }
    }

    public override void Disable () {
		
		base.Disable();

        // The handlers are removed only when a chest is still assigned.
        if (currentOppenedChest)
        {
			currentOppenedChest.OnItemAdded -= CurrentOppenedChest_OnItemAdded;
			currentOppenedChest.OnItemChanged -= CurrentOppenedChest_OnItemChanged;
			currentOppenedChest.OnItemRemoved -= CurrentOppenedChest_OnItemRemoved;
        }

		// The minimap is restored only inside a dungeon, and the bag info only while panels may
		// open.
		if (GameManager.Instance.IsWillInDungeon()) {
			HUDManager.Instance.EnableMinimap();
		}

		if (GUIManager.Instance.canOpenPanels) {
			HUDManager.Instance.ShowBagInfo();
		}

		HUDManager.Instance.wandererFeedback.RestoreStatus();

		int killedAnimations = HUDManager.Instance.KillAllItemAnimations();

		StopDownStickAnimation();
		StopUpStickAnimation();

    	// Unpauses only if the game is still paused, balancing the PauseGame call in Enable.
    	if (GameManager.Instance.isGamePaused)
    	{
    		GameManager.Instance.UnpauseGame();
    	}
    }

	public override bool OnLeftStickPressed () {


		// With a chest slot selected, the sort info moves to x 125 and the chest contents are
		// sorted; the index is then refreshed and the page redrawn. Otherwise the info moves to x
		// -135 and nothing is sorted here.
		if (base.OnLeftStickPressed()) {

			if(InventoryPanel.currentSelectedSlot.GetComponent<ChestSlotGUI>() != null)
            {
                sortedInfoController.GetRectTransform().anchoredPosition = new Vector2(125f, 0f);

                currentChestInventorySorting = SortInventory(currentChestInventorySorting, currentOppenedChest.ChestContent);
                currentOppenedChest.RefreshIndex();
                SetChestSlots(currentOppenedChest, offset);
            }
            else
            {
                sortedInfoController.GetRectTransform().anchoredPosition = new Vector2(-135f, 0f);
            }

			return true;
		}

		return false;
	}

	/// <summary>
	/// Moves everything at once: from a bag slot, every bag slot goes to the chest; from a chest
	/// slot, every chest slot goes to the bag.
	/// </summary>
	public override bool OnLeftBumperButtonPressed () {

		if (base.OnLeftBumperButtonPressed()) {


			if (InventoryPanel.currentSelectedSlot != null) {
				PlayPickItemSound();
				InventorySlotGUI selectedSlot = InventoryPanel.currentSelectedSlot.GetComponent<InventorySlotGUI>();

				int moved = 0;

				// GetType is compared exactly, so subclasses of these slot types match neither
				// branch.
				if (typeof(BagInventorySlotGUI) == selectedSlot.GetType()) {
					foreach (var item in slots) {
						moved += MoveToChest(item);
					}

					// Completes the transfers aimed at other pages right away and redraws the
					// page.
					ClearAnimations();
				} else if (typeof(ChestSlotGUI) == selectedSlot.GetType()) {
					foreach (var item in chestSlots) {

						moved += MoveToBag(item);

                        if (!item.itemStack)
                        {
							// A chest slot left empty after MoveToBag has its chest entry set to
							// null, so the chest data matches the visible slot.
							currentOppenedChest.SetItem(null, item.slotIndex);
                        }
					}
				}

				// The wrong-item animation plays on the selected slot only when nothing moved at
				// all.
				if (moved == 0) {
					selectedSlot.PlayWrongAnimation();
				}
			}

			return true;
		}

		return false;
	}

	public override bool OnRightBumperButtonPressed () {

		if (base.OnRightBumperButtonPressed()) {

			if (InventoryPanel.currentSelectedSlot != null) {
				InventorySlotGUI slot = InventoryPanel.currentSelectedSlot.GetComponent<InventorySlotGUI>();
				if (typeof(BagInventorySlotGUI) == slot.GetType()) {
					int moved = MoveToChest(slot);
					ClearAnimations();

					if (moved == 0) {
						slot.PlayWrongAnimation();
					}
				} else if (typeof(ChestSlotGUI) == slot.GetType()) {
					int moved = MoveToBag(slot);

					if (moved == 0) { 
						slot.PlayWrongAnimation();
					}
				}
			}

			return true;
		}

		return false;
	}

	public override bool OnRightTriggerChange (float lastValue) {

		// Captured before the base call so the quick search keeps the slot that was selected when
		// the trigger was pressed.
		_lastObjectSelectedOnQuickSearch = InventoryPanel.currentSelectedSlot;
		if (base.OnRightTriggerChange(lastValue) && lastValue == 0) {

			ItemMaster itemMaster = null;
			if (_lastObjectSelectedOnQuickSearch)
			{
				InventorySlotGUI itemSlot = _lastObjectSelectedOnQuickSearch.GetComponent<InventorySlotGUI>();
				if (itemSlot.itemStack)
				{
					ItemStack itemStack = itemSlot.itemStack;
					// Sends the item's master to the notebook search, or null for an empty slot or
					// an item whose effect action is UknownAction.
					if (!itemStack.effect || (itemStack.effect && !(itemStack.effect.GetAction() is UknownAction)))
						itemMaster = itemStack.master;
				}
			}
			(right as NotebookPanel).SearchItem(itemMaster);

			return true;
		}

		return false;
	}

	Vector2 _lastRightStickDir = Vector2.zero;

	/// <summary>
	/// Paging is edge-triggered: a page turns only when the last recorded direction is zero, and
	/// the stick must return to within 0.35 on y before it can turn again.
	/// </summary>
	public override bool OnRightStickMove (Vector2 stickDir) {
		if (base.OnRightStickMove(stickDir)) {

			if (_lastRightStickDir == Vector2.zero) {

				// Paging down needs offset + 28 <= Size - 28; with Size 56, page 0 can go to 28,
				// but page 28 cannot go further.
				int MaxOffset = (currentOppenedChest.Size - chestSize);

				if (stickDir.y < -0.35f) {
					if (offset + chestSize <= MaxOffset) {
						offset += chestSize;
						SetChestSlots(currentOppenedChest, offset);
					}
				} else if (stickDir.y > 0.35f) {
					if (offset >= chestSize) {
						offset -= chestSize;
						SetChestSlots(currentOppenedChest, offset);
					}
				} else
					return true;

				// Clearing the EventSystem selection first makes Select count as a new selection
				// of the same slot, which now shows another chest index.
				ChestSlotGUI selectedSlot = InventoryPanel.currentSelectedSlot.GetComponent<ChestSlotGUI>();
                if (selectedSlot)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                    selectedSlot.GetComponent<Selectable>().Select();
                }

				// Stored even when no page turned at the first or last page, so holding the stick
				// does nothing more.
				_lastRightStickDir = stickDir;
			} else if (Mathf.Abs(stickDir.y) < 0.35f) {
				_lastRightStickDir = Vector2.zero;
			}

			return true;
		}

		return false;
	}

	protected override void OnInventorySlotSelected (InventorySlotGUI obj) {
		base.OnInventorySlotSelected(obj);
	}

	public override void OnInventorySlotPicked (InventorySlotGUI slot) {
		base.OnInventorySlotPicked(slot);


		animator.SetBool("HasItem", false);
	}

	public override void OnInventorySlotSwap (InventorySlotGUI origin, InventorySlotGUI dest) {
		base.OnInventorySlotSwap(origin, dest);
        // HasItem follows the same rule as the quick search: the destination has a stack, and that
        // stack has no effect or its effect action is not UknownAction.
        animator.SetBool("HasItem", dest.itemStack && (!dest.itemStack.effect || (dest.itemStack.effect && !(dest.itemStack.effect.GetAction() is UknownAction))));
	}


	#region CHEST INVENTORY



	/// <summary>
	/// Must be given the chest before Enable, which reads currentOppenedChest directly.
	/// </summary>
	public void SetChest (Chest c) {
		animator.SetInteger("From", 0);
		currentOppenedChest = c;
		offset = 0;

		// Integer division: capacity 56 gives 2 lists, and a capacity under 28 gives none, so
		// MoveToChest's offsetToGo < Length checks then skip recording.
		animationsPerPage = new List<Tween>[currentOppenedChest.capacity / chestSlots.Count];
		for (int i = 0; i < animationsPerPage.Length; i++) {
			animationsPerPage[i] = new List<Tween>();
		}
	}

	/// <summary>
	/// Selects again the slot recorded by the right trigger, then forgets it.
	/// </summary>
	public override void Show()
	{
		base.Show();

		_lastObjectSelectedOnQuickSearch.GetComponent<Selectable>().Select();
		_lastObjectSelectedOnQuickSearch = null;
	}

	/// <summary>
	/// Binds slot i to chest index start + i, so start 28 shows indexes 28 to 55.
	/// </summary>
	void SetChestSlots (Chest c, int start = 0) {
		int i = 0;
		for (i = 0; i < chestSlots.Count; i++) {
			chestSlots[i].Init(c, i + start);
		}


		// After the loop, i equals chestSlots.Count, so the down indicator shows whenever chest
		// indexes remain past this page.
		if(start > 0)
			PlayUpStickAnimation();
		else
			StopUpStickAnimation();

		if(i + start < c.Size)
			PlayDownStickAnimation();
		else
			StopDownStickAnimation();

        textPage.gameObject.SetActive(gameObjectStickUp.activeInHierarchy || gameObjectStickDown.activeInHierarchy);
        if (textPage.gameObject.activeInHierarchy)
        {
            // Page text is shown only while an indicator is active: start 28, Size 84 and 28 slots
            // give "2/3".
            textPage.text = $"{start / chestSlots.Count + 1}/{c.Size / chestSlots.Count}";
        }

		

        // Slots at or past capacity are hidden, so a capacity of 1 leaves only slot 0 visible.
        for (i = 0; i < chestSlots.Count; i++)
        {
            chestSlots[i].gameObject.SetActive(i < c.capacity);
        }
	}

	/// <summary>
	/// Moves the stack in a bag slot into the chest in three passes and returns the quantity moved,
	/// or 0 for an empty slot. The passes top up transfers still in flight, then fill matching
	/// chest stacks, then place the rest in the first free index. currentPage follows the pages
	/// being targeted, and the view moves there at the end.
	/// </summary>
	int MoveToChest(InventorySlotGUI slot) {
		ItemStack stack = slot.itemStack;

		int i = 0;
		int moved = 0;
		int currentPage = offset / chestSlots.Count;

		if (stack == null) {
			return 0;
		}

		int totalQuantity = stack.Quantity;
		Sprite stackSprite = slot.imageItem.overrideSprite;

		// Pass one: in-flight stacks that can stack with this one take more of it, so the extra
		// arrives with the tween already running.
		List<InventoryPanel.AnimatingItemStack> animatingItems = _tempChestOccupiedIndexes.FindAll((x) => x.itemStack.Quantity > 0 && x.itemStack.CanStackWith(stack));

		for (i = 0; i < animatingItems.Count && stack.Quantity > 0; i++) {
			InventoryPanel.AnimatingItemStack animatingItem = animatingItems[i];
			ItemStack currentStack = animatingItem.itemStack;


			if (stack.CanStackWith(currentStack)) {
				int quantityToMove;
				// Free space is the travelling stack's FreeStack minus what the destination slot
				// already holds, clamped to the bag quantity: FreeStack 12, destination 5 and bag
				// 4 move 4.
				int space = currentStack.FreeStack;
				if(animatingItem.to.itemStack) {
					space -= animatingItem.to.itemStack.Quantity;
				}

            	quantityToMove = Mathf.Clamp(space, 0, stack.Quantity);

				if (quantityToMove > 0) {
					animatingItem.itemStack.Quantity += quantityToMove;
					stack.Quantity -= quantityToMove;
					moved += quantityToMove;

					int chestSlotIndex = animatingItem.to.slotIndex;

					Debug.LogFormat("AnimatingStack - Remaining: {0}/{1}, Moving {2} from Bag_{3} to Chest_{4}", stack.Quantity, totalQuantity, quantityToMove, slot.slotIndex, chestSlotIndex);

				  	// In this pass the view only moves forward, to a later page.
				  	int offsetToGo = chestSlotIndex / chestSlots.Count;
					if (offsetToGo > currentPage) {
						currentPage = offsetToGo;
						HUDManager.Instance.KillAllItemAnimations();
					}
				}
			}
		}

		// Pass two: chest indexes that already hold this item's master.
		List<int> nextFreeChestSlots = currentOppenedChest.GetItemIndexes(stack.master);

		for (i = 0; i < nextFreeChestSlots.Count && stack.Quantity > 0; i++) {
			int openInventoryIndex = nextFreeChestSlots[i];
			int openChestSlotIndex = openInventoryIndex % chestSlots.Count;



			if (openInventoryIndex >= 0) {
				ItemStack currentInventoryStack = currentOppenedChest.ChestContent[openInventoryIndex];
				if (currentInventoryStack && stack.CanStackWith(currentInventoryStack)) {
					int quantityToMove = Mathf.Clamp(currentInventoryStack.FreeStack, 0, stack.Quantity);

					// Quantities already travelling to the same chest slot object are taken off
					// the space, so two transfers cannot overfill one stack.
					foreach(InventoryPanel.AnimatingItemStack animatingItem in animatingItems.FindAll((x) => x.to == chestSlots[openChestSlotIndex])) {
						quantityToMove -= animatingItem.itemStack.Quantity;
					}

					if (quantityToMove > 0) {               

						// A separate hidden stack of quantityToMove is created from the bag stack
						// and parented under it while it travels.
						ItemStack animatingItem = ItemStack.CreateFrom(stack, quantityToMove);
						animatingItem.transform.SetParent(stack.transform);
						animatingItem.Hide();

						moved += quantityToMove;
						Debug.LogFormat("ChestStack - Remaining: {0}/{1}, Moving {2} fom Bag_{3} to Chest_{4}", stack.Quantity, totalQuantity, quantityToMove, slot.slotIndex, openInventoryIndex);
					  
						int offsetToGo = openInventoryIndex / chestSlots.Count;

						if (offsetToGo != currentPage) {
							currentPage = offsetToGo;
							HUDManager.Instance.KillAllItemAnimations();
						}


						var item = new InventoryPanel.AnimatingItemStack() {
							from = slot,
							to = chestSlots[openChestSlotIndex],
							itemStack = animatingItem
						};

						Tween t = HUDManager.Instance.PlayItemAnimation(stackSprite, slot.RectTransform.position, chestSlots[openChestSlotIndex].RectTransform.position, 0.4F)
							.OnComplete(() => {
								currentOppenedChest.ChestContent[openInventoryIndex].Quantity += item.itemStack.Quantity;
								Destroy(item.itemStack);

								currentOppenedChest.RefreshSlotAt(openInventoryIndex);

								_tempChestOccupiedIndexes.Remove(item);
							});

						if (offsetToGo < animationsPerPage.Length) {
							animationsPerPage[offsetToGo].Add(t);
						}

						item.tween = t;
						_tempChestOccupiedIndexes.Add(item);
					}
				}
			}
		}

		// Pass three: the whole remaining stack travels to the first index that can take it and
		// has no transfer in flight, and SetItem places it on arrival.
		if (stack.Quantity > 0) {
			for (i = 0; i < currentOppenedChest.Size && moved < totalQuantity; i++) {
				int openInventoryIndex = i;
				int openChestSlotIndex = openInventoryIndex % chestSlots.Count;




				if (currentOppenedChest.CanPlaceItemAt(stack, openInventoryIndex) && _tempChestOccupiedIndexes.Find((x)=> x.to == chestSlots[openChestSlotIndex]) == null) {

					// Captured so the callback writes into the chest that was open when the
					// transfer started.
					Chest chest = currentOppenedChest;

					var item = new InventoryPanel.AnimatingItemStack() {
						from = slot,
						to = chestSlots[openChestSlotIndex],
						itemStack = stack
					};

					_tempChestOccupiedIndexes.Add(item);


					int offsetToGo = openInventoryIndex / chestSlots.Count;

					if (offsetToGo != currentPage) {
						currentPage = offsetToGo;
						HUDManager.Instance.KillAllItemAnimations();
					}

					Tween t = HUDManager.Instance.PlayItemAnimation(stackSprite, slot.GetRectTransform().position, chestSlots[openChestSlotIndex].GetRectTransform().position, 0.4F).OnComplete(
						() => {
							chest.SetItem(stack, openInventoryIndex);
							_tempChestOccupiedIndexes.Remove(item);
						}
					);


					if (offsetToGo < animationsPerPage.Length) {
						animationsPerPage[offsetToGo].Add(t);
					}

					item.tween = t;

					// Marks everything as moved, which also ends the loop after the first
					// placement.
					moved = totalQuantity;
				}
			}
		}

		// In pass three the bag stack still holds its quantity and is handed to the chest, so it
		// is destroyed only when emptied.
		if (totalQuantity == moved) {
			slot.SetItemStack(null);

			if (stack.Quantity == 0) {
				Destroy(stack.gameObject);
			}
		} else {
			slot.UpdateItem();
		}

		PlayPickItemSound();

		// Moves the view to the last targeted page: index 40 gives page 1 and offset 28.
		int finalOffset = currentPage * chestSlots.Count;
		if (offset != finalOffset) {
			offset = finalOffset;
			SetChestSlots(currentOppenedChest, offset);
		}

		return moved;
	}

	/// <summary>
	/// Kills and completes every tween aimed at pages other than the current one, so their
	/// OnComplete callbacks apply those transfers at once. Tweens on the current page keep playing,
	/// but every list is cleared.
	/// </summary>
	public void ClearAnimations () {
		int currentPage = offset / chestSlots.Count;

		for (int i = 0; i < animationsPerPage.Length; i++) {
			if (i != currentPage) {
				for (int j = 0; j < animationsPerPage[i].Count; j++) {
					if (animationsPerPage[i][j] != null) {
						animationsPerPage[i][j].Kill(true);
					}
				}
			}

			animationsPerPage[i].Clear();

		}


		SetChestSlots(currentOppenedChest, offset);
	}

	/// <summary>
	/// Set by Enable for PEDESTAL and SLIME chests.
	/// </summary>
	bool hasChestOnlyOneSlot;

	#endregion
}

/// <summary>
/// A slot bound to one index of a chest; changes to it are written back into that chest unless they
/// are only initialisation.
/// </summary>
public class ChestSlotGUI : InventorySlotGUI
{
	[Header("-ChestSlotGUI")]
	public Chest ownerChest;
	public bool doesNotChangeOutline;

	[ContextMenu("GetReferences")]
	public override void GetReferences()
	{
		base.GetReferences();

		textQuantity.color = Color.white;
	}



	/// <summary>
	/// An index past ChestContent.Count shows as empty; forInitialize keeps the chest data
	/// untouched.
	/// </summary>
	public void Init (Chest c, int index) {
		ownerChest = c;
		slotIndex = index;

		if (index < ownerChest.ChestContent.Count) {
			SetItemStack(ownerChest.ChestContent[slotIndex], true);
		} else {
			SetItemStack(null, true);
		}
	}

	/// <summary>
	/// Only an accepted change that is not initialisation writes the stack into the chest and
	/// refreshes its index; the outline updates for every accepted change.
	/// </summary>
	public override bool SetItemStack(ItemStack stack, bool forInitialize = false) {

		if (base.SetItemStack(stack, forInitialize)) {
			if (!forInitialize) {

				if (ownerChest.ChestContent[slotIndex] != stack) {
					ownerChest.SetItem(stack, slotIndex);
				}

				ownerChest.RefreshIndex();
			}

			SetChestOutline();


			return true;
		}

		return false;

	}

	void SetChestOutline()
	{
		if (doesNotChangeOutline) return;

		// Uses the effect outline sprite only when the slot holds an item with an effect.
		imageOutline.overrideSprite = item == null || !effect ? data.spriteChestOutline : data.spriteChestOutlineEffect;

		switch (ownerChest.type) {
			case Chest.chestType.WOOD:
				// Without a ShopManager a wooden chest uses the plain wooden colour; otherwise the
				// sales box gets its own colour and other wooden chests the shop colour. Types not
				// listed keep their current colour.
				imageOutline.color = ShopManager.Instance == null ? data.colorWoodenOutline : ownerChest == ShopManager.Instance.references.salesBox ? data.colorSalesBoxOutline : data.colorWoodenShopOutline;
				break;
			case Chest.chestType.IRON:
				imageOutline.color = data.colorIronOutline;
				break;
			case Chest.chestType.GOLD:
				imageOutline.color = data.colorGoldOutline;
				break;
			case Chest.chestType.BLUE:
				imageOutline.color = data.colorBlueOutline;
				break;
			case Chest.chestType.PURPLE:
				imageOutline.color = data.colorPurpleOutline;
				break;
			case Chest.chestType.PIRATE:
				imageOutline.color = data.colorPirateOutline;
				break;
			case Chest.chestType.PEDESTAL:
				imageOutline.color = data.colorPedestalOutline;
				break;
            case Chest.chestType.SHOP_5:
                imageOutline.color = new Color32(93, 87, 80, 255);
                break;
			case Chest.chestType.SLIME:
				imageOutline.color = new Color32(0, 255, 181, 255);
				break;
        }
	}

	/// <summary>
	/// An empty stack is set with forInitialize false, so the write-back clears the chest entry
	/// too.
	/// </summary>
	public override void UpdateItem()
	{
		if (ownerChest.ChestContent[slotIndex].Quantity <= 0)
		{
			SetItemStack(null);
		} else {
			SetItemStack(ownerChest.ChestContent[slotIndex], true);
		}
	}

	/// <summary>
	/// Clears the chest entry directly after the base drop.
	/// </summary>
	public override void DropItem () {
		base.DropItem();
		ownerChest.ChestContent[slotIndex] = null;
	}

    protected override void _Show(bool show)
    {
        base._Show(show);

		SetChestOutline();
    }

    /// <summary>
    /// A chest slot accepts any stack.
    /// </summary>
    protected override bool CanPlaceItem(ItemStack stack)
    {
        return true;
    }
}

/// <summary>
/// A slot bound to one equipment type of the hero's inventory; every placement must pass
/// CheckIfCanEquipItem.
/// </summary>
public class EquipmentInventorySlotGUI : InventorySlotGUI
{
	[Header("-Equipment Inventory Slot GUI")]
	public HeroMerchantInventory.EquipmentSlot type;

	[ContextMenu("GetReferences - EquipmentInventorySlot")]
	public override void GetReferences()
	{
		base.GetReferences();

		// Shows a placeholder sprite for the equipment type; ability slots and Count keep the
		// sprite they have.
		switch (type) {
			case HeroMerchantInventory.EquipmentSlot.Head:
				imageItem.sprite = data.imageHeadEquipmentBase;
				break;
			case HeroMerchantInventory.EquipmentSlot.Body:
				imageItem.sprite = data.imageHeadBodyEquipmentBase;
				break;
			case HeroMerchantInventory.EquipmentSlot.Boots:
				imageItem.sprite = data.imageHeadBootsEquipmentBase;
				break;
			case HeroMerchantInventory.EquipmentSlot.Weapon1:
				imageItem.sprite = data.imageWeaponEquipmentBase;
				break;
			case HeroMerchantInventory.EquipmentSlot.Weapon2:
				imageItem.sprite = data.imageWeaponEquipmentBase;
				break;
			case HeroMerchantInventory.EquipmentSlot.Ability1:
				break;
			case HeroMerchantInventory.EquipmentSlot.Ability2:
				break;
            case HeroMerchantInventory.EquipmentSlot.Potion:
                imageItem.sprite = data.imagePotionEquipmentBase;
                break;
            case HeroMerchantInventory.EquipmentSlot.Count:
				break;
		  
		}
	}

	/// <summary>
	/// The result is the equip check, then the base result, and for changes that are not
	/// initialisation, the inventory's SetEquippedItemByType.
	/// </summary>
	public override bool SetItemStack(ItemStack stack, bool forInitialize = false)
	{
		bool canEquip = HeroMerchant.Instance.heroMerchantInventory.CheckIfCanEquipItem(stack, type);

		if (canEquip)
		{
			canEquip = base.SetItemStack(stack, forInitialize);
			if (!forInitialize)
			{
				if(canEquip)
				{
					canEquip = HeroMerchant.Instance.heroMerchantInventory.SetEquippedItemByType(itemStack, type);
				}
			}
		}

        // The potion HUD icon follows the slot's current itemStack, which stays the previous stack
        // when the new one is refused.
        if(type == HeroMerchantInventory.EquipmentSlot.Potion)
        {
            if (itemStack != null)
            {
                GUIManager.Instance.HUDSPanel.SetPotionConsumableIcon();
            }
            else
            {
                GUIManager.Instance.HUDSPanel.SetEmptyConsumableIcon();
            }
        }
        // The image stays enabled, so the placeholder sprite is still visible when the slot is
        // empty.
        imageItem.enabled = true;
		return canEquip;
	}

	/// <summary>
	/// Reloads from the equipped item of this type, using forInitialize so the inventory is not
	/// written again.
	/// </summary>
	public override void UpdateItem()
	{
		SetItemStack(HeroMerchant.Instance.heroMerchantInventory.equippedItems[(int)type], true);
	}

	public override void DropItem () {
    	base.DropItem();
		HeroMerchant.Instance.heroMerchantInventory.SetEquippedItemByType(null, type);
	}

    /// <summary>
    /// Uses the same check as SetItemStack, so a stack that cannot be equipped is refused before
    /// any move.
    /// </summary>
    protected override bool CanPlaceItem(ItemStack stack)
    {
        return HeroMerchant.Instance.heroMerchantInventory.CheckIfCanEquipItem(stack, type);
    }
}
