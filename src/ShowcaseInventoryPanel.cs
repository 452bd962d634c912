using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Panel for putting bag stacks on a showcase and pricing them. The first
/// showcase.itemPositions.Count showcase slots stand for the showcase's positions; a slot keeps
/// its position in sync itself (ShowcaseSlotGUI.SetItemStack). Pricing: A on a stocked slot's
/// price label starts editing its digits (up/down through the ButtonPrizeHandlers), X while
/// editing puts the suggested price back, A or B ends editing and commits the label's price.
/// Closing the panel commits an open edit too.
/// </summary>
public class ShowcaseInventoryPanel : InventoryPanel
{
	[Header("-Showcase Inventory Panel")]
	public Showcase currentShowcase;
	public List<ShowcaseSlotGUI> showcaseSlots;

	private ShowcaseSlotGUI _editingSlot;

	public ShowcaseSlotGUI EditingSlot
	{
		get { return _editingSlot; }
	}

	/// <summary>
	/// Must be called before Enable: binds the slots to the showcase's positions.
	/// </summary>
	public void SetShowcase(Showcase showcase)
	{
		currentShowcase = showcase;
		for (int i = 0; i < showcaseSlots.Count; i++)
		{
			ShowcaseSlotGUI slot = showcaseSlots[i];
			bool used = showcase != null && i < showcase.itemPositions.Count;
			slot.gameObject.SetActive(used);
			if (used)
			{
				slot.ownerShowcase = showcase;
				// Not SetInventorySlotIndex: that would bind the slot to a bag slot.
				slot.slotIndex = i;
			}
		}
	}

	public override void Enable()
	{
		base.Enable();
		_editingSlot = null;

		for (int i = 0; i < ActiveSlotCount; i++)
		{
			ShowcaseSlotGUI slot = showcaseSlots[i];
			slot.Enable();
			slot.SetItemStack(currentShowcase.itemPositions[i].itemStack, true);
		}

		GameManager.Instance.PauseGame(0);
	}

	public override void Disable()
	{
		if (_editingSlot)
		{
			StopEditingPrize();
		}

		for (int i = 0; i < ActiveSlotCount; i++)
		{
			showcaseSlots[i].Disable();
		}

		base.Disable();

		if (currentShowcase)
		{
			currentShowcase.Close();
		}
		if (GameManager.Instance.isGamePaused)
		{
			GameManager.Instance.UnpauseGame();
		}
	}

	private int ActiveSlotCount
	{
		get { return currentShowcase == null ? 0 : Mathf.Min(showcaseSlots.Count, currentShowcase.itemPositions.Count); }
	}

	#region Price editing

	/// <summary>
	/// Starts editing the price of a stocked slot: the lowest price digit gets the selection.
	/// </summary>
	public bool StartEditingPrize(ShowcaseSlotGUI slot)
	{
		if (slot == null || !slot.itemStack || _editingSlot)
		{
			return false;
		}
		_editingSlot = slot;
		if (slot.buttonPrizeHandlers.Count > 0 && EventSystem.current)
		{
			EventSystem.current.SetSelectedGameObject(slot.buttonPrizeHandlers[slot.buttonPrizeHandlers.Count - 1].gameObject);
		}
		return true;
	}

	/// <summary>
	/// Ends editing: the price on the label becomes the stack's unit price.
	/// </summary>
	public void StopEditingPrize()
	{
		if (!_editingSlot)
		{
			return;
		}
		ShowcaseSlotGUI slot = _editingSlot;
		_editingSlot = null;
		if (slot.itemStack)
		{
			slot.CommitEditingPrize();
			PlayDropItemSound();
		}
		if (EventSystem.current)
		{
			EventSystem.current.SetSelectedGameObject(slot._selectableWithItem ? slot._selectableWithItem.gameObject : slot.gameObject);
		}
	}

	private ShowcaseSlotGUI GetSlotOfSelectedLabel()
	{
		GameObject selected = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;
		if (!selected)
		{
			return null;
		}
		for (int i = 0; i < ActiveSlotCount; i++)
		{
			ShowcaseSlotGUI slot = showcaseSlots[i];
			if (slot._selectableWithItem && slot._selectableWithItem.gameObject == selected)
			{
				return slot;
			}
		}
		return null;
	}

	#endregion

	#region Input

	public override bool OnAButtonPressed(bool repeated)
	{
		if (_editingSlot || GetSlotOfSelectedLabel())
		{
			// Handled on release.
			return true;
		}
		return base.OnAButtonPressed(repeated);
	}

	public override bool OnAButtonReleased()
	{
		if (_editingSlot)
		{
			if (IsActive() && receiveInput && !blockInput)
			{
				StopEditingPrize();
			}
			return true;
		}

		ShowcaseSlotGUI labelSlot = GetSlotOfSelectedLabel();
		if (labelSlot)
		{
			if (IsActive() && receiveInput && !blockInput && !StartEditingPrize(labelSlot))
			{
				labelSlot.PlayWrongAnimation();
			}
			return true;
		}

		return base.OnAButtonReleased();
	}

	public override bool OnBButtonPressed()
	{
		if (_editingSlot)
		{
			if (IsActive() && receiveInput && !blockInput)
			{
				StopEditingPrize();
			}
			return true;
		}
		return base.OnBButtonPressed();
	}

	public override bool OnXButtonPressed()
	{
		if (_editingSlot)
		{
			if (IsActive() && receiveInput && !blockInput && _editingSlot.itemStack)
			{
				_editingSlot.ResetEditingPrize();
			}
			return true;
		}
		return base.OnXButtonPressed();
	}

	/// <summary>
	/// Left bumper moves every stack on the selected side to the other side.
	/// </summary>
	public override bool OnLeftBumperButtonPressed()
	{
		if (_editingSlot)
		{
			return true;
		}
		if (base.OnLeftBumperButtonPressed())
		{
			InventorySlotGUI selected = currentSelectedSlot ? currentSelectedSlot.GetComponent<InventorySlotGUI>() : null;
			if (selected)
			{
				int moved = 0;
				if (selected is ShowcaseSlotGUI)
				{
					for (int i = 0; i < ActiveSlotCount; i++)
					{
						moved += MoveToBag(showcaseSlots[i]);
					}
				}
				else
				{
					foreach (InventorySlotGUI slot in slots)
					{
						moved += MoveToShowcase(slot);
					}
				}
				if (moved == 0)
				{
					selected.PlayWrongAnimation();
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Right bumper moves only the selected slot's stack to the other side.
	/// </summary>
	public override bool OnRightBumperButtonPressed()
	{
		if (_editingSlot)
		{
			return true;
		}
		if (base.OnRightBumperButtonPressed())
		{
			InventorySlotGUI selected = currentSelectedSlot ? currentSelectedSlot.GetComponent<InventorySlotGUI>() : null;
			if (selected && selected.itemStack)
			{
				int moved = selected is ShowcaseSlotGUI ? MoveToBag(selected) : MoveToShowcase(selected);
				if (moved == 0)
				{
					selected.PlayWrongAnimation();
				}
			}
			return true;
		}
		return false;
	}

	#endregion

	/// <summary>
	/// Moves the whole stack of a bag slot onto the first empty showcase position, where it takes
	/// the suggested price. Returns the units moved: 0 when the slot is empty or the showcase full.
	/// </summary>
	public int MoveToShowcase(InventorySlotGUI bagSlot)
	{
		ItemStack stack = bagSlot.itemStack;
		if (!stack || currentShowcase == null)
		{
			return 0;
		}

		for (int i = 0; i < ActiveSlotCount; i++)
		{
			ShowcaseSlotGUI target = showcaseSlots[i];
			if (!target.itemStack)
			{
				int quantity = stack.Quantity;
				bagSlot.SetItemStack(null);
				target.SetItemStack(stack);
				OnInventorySlotSwap(bagSlot, target);
				return quantity;
			}
		}
		return 0;
	}
}
