using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An item curse that works on the bag: it marks the neighbouring slots in its affected
/// directions while applied, can forbid slots, and can force the stack size. The bag is a grid of
/// BagColumns columns; _slotIndex is the bag slot of the cursed item, -1 while it is not in the bag.
/// </summary>
public class InventorySlotAction : EffectAction
{
	/// <summary>
	/// Neighbour directions as bit flags, clockwise from the top; the bit order is the order of the
	/// direction arrows under each slot.
	/// </summary>
	[System.Flags]
	public enum Direction
	{
		Top = 1,
		TopRight = 2,
		Right = 4,
		BottomRight = 8,
		Bottom = 16,
		BottomLeft = 32,
		Left = 64,
		TopLeft = 128
	}

	public const int BagColumns = 5;

	[Header("Inventory Slot Action")]
	/// <summary>
	/// Row of the chest's effect probability table this curse is drawn from (0 mildest).
	/// </summary>
	public int evil;

	[EnumMaskField(typeof(Direction))]
	public int affectedDirections;

	/// <summary>
	/// While applied, the affected slots also refuse items.
	/// </summary>
	public bool blockAffectedSlots;

	/// <summary>
	/// A positive value replaces the item's stack limit.
	/// </summary>
	public int fixedStack;

	protected int _slotIndex = -1;
	protected ItemStack _item;

	private int _appliedIndex = -1;

	public void SetItem(ItemStack item)
	{
		_item = item;
	}

	/// <summary>
	/// Moves the action to a bag slot; the marks made at the old slot are undone.
	/// </summary>
	public virtual void SetSlotIndex(int slotIndex)
	{
		Undo();
		_slotIndex = slotIndex;
	}

	/// <summary>
	/// True when the cursed item may lie in bag slot index.
	/// </summary>
	public virtual bool CanPlaceItemAt(int index)
	{
		return true;
	}

	public override void Apply()
	{
		if (_slotIndex < 0 || _appliedIndex >= 0)
		{
			return;
		}
		_appliedIndex = _slotIndex;
		MarkNeighbours(_appliedIndex, true);
	}

	public override void Undo()
	{
		if (_appliedIndex < 0)
		{
			return;
		}
		int index = _appliedIndex;
		_appliedIndex = -1;
		MarkNeighbours(index, false);
	}

	public override void OnRelease()
	{
		Undo();
		_slotIndex = -1;
	}

	public override bool IsEqualTo(EffectAction other)
	{
		InventorySlotAction action = other as InventorySlotAction;
		return base.IsEqualTo(other) && action.affectedDirections == affectedDirections && action.fixedStack == fixedStack && action.blockAffectedSlots == blockAffectedSlots;
	}

	public override void CopyFrom(EffectAction other, ItemStack item)
	{
		InventorySlotAction action = other as InventorySlotAction;
		if (action)
		{
			affectedDirections = action.affectedDirections;
			fixedStack = action.fixedStack;
			blockAffectedSlots = action.blockAffectedSlots;
			evil = action.evil;
		}
		SetItem(item);
	}

	/// <summary>
	/// The affected directions in bit order (Top first).
	/// </summary>
	public List<Direction> GetAffectedDirections()
	{
		List<Direction> directions = new List<Direction>();
		GetAffectedDirectionsNonAlloc(directions);
		return directions;
	}

	public void GetAffectedDirectionsNonAlloc(List<Direction> directions)
	{
		directions.Clear();
		for (int i = 0; i < 8; i++)
		{
			if ((affectedDirections & (1 << i)) != 0)
			{
				directions.Add((Direction)(1 << i));
			}
		}
	}

	/// <summary>
	/// Index offset of the neighbour in a direction: one row is BagColumns slots.
	/// </summary>
	public static int GetIndexByDirection(Direction direction)
	{
		switch (direction)
		{
			case Direction.Top:
				return -BagColumns;
			case Direction.TopRight:
				return -BagColumns + 1;
			case Direction.Right:
				return 1;
			case Direction.BottomRight:
				return BagColumns + 1;
			case Direction.Bottom:
				return BagColumns;
			case Direction.BottomLeft:
				return BagColumns - 1;
			case Direction.Left:
				return -1;
			case Direction.TopLeft:
				return -BagColumns - 1;
		}
		return 0;
	}

	/// <summary>
	/// False when the direction would leave the row of index sideways (right of the last column or
	/// left of the first). Whether the row above or below exists is the caller's range check.
	/// </summary>
	public static bool CanAffectSlotFrom(int index, Direction direction)
	{
		int column = index % BagColumns;
		switch (direction)
		{
			case Direction.TopRight:
			case Direction.Right:
			case Direction.BottomRight:
				return column < BagColumns - 1;
			case Direction.BottomLeft:
			case Direction.Left:
			case Direction.TopLeft:
				return column > 0;
		}
		return true;
	}

	/// <summary>
	/// The bag slots the action reaches from index, in bit order.
	/// </summary>
	protected List<int> GetAffectedSlots(int index, int bagSize)
	{
		List<int> result = new List<int>();
		foreach (Direction direction in GetAffectedDirections())
		{
			int target = index + GetIndexByDirection(direction);
			if (target >= 0 && target < bagSize && CanAffectSlotFrom(index, direction))
			{
				result.Add(target);
			}
		}
		return result;
	}

	private void MarkNeighbours(int index, bool mark)
	{
		if (!HeroMerchant.Instance)
		{
			return;
		}
		HeroMerchantInventory inventory = HeroMerchant.Instance.heroMerchantInventory;
		foreach (int target in GetAffectedSlots(index, inventory.slots.Length))
		{
			InventorySlot slot = inventory.GetInventorySlot(target);
			slot.isAffected = mark;
			if (blockAffectedSlots)
			{
				slot.isBlocked = mark;
			}
			inventory.RefreshSlotAt(target);
		}
	}
}
