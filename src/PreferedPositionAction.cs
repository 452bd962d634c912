/*
 * Limits item placement to bag edges, with rows and columns taken from the index and BagColumns.
 * The vertical flag allows rows 0 and 3, and the horizontal flag allows columns 0 and 4. The flags
 * also choose the effect's sprite and can be drawn at random on creation.
 */
using System.Collections.Generic;
using UnityEngine;

public class PreferedPositionAction : InventorySlotAction
{
	/// <summary>
	/// These are bit flags combined in affectedPositions, so a value of 3 means both.
	/// </summary>
	public enum Position
	{
		Vertical = 1,
		Horizontal = 2
	}

	[Header("Prefered Position")]
	[EnumMaskField(typeof(Position))]
	public int affectedPositions;

	public bool selectRandom;

	public List<Sprite> spritesPositions;

	public override bool CanPlaceItemAt(int index)
	{
		// With no flags, or if the base check refuses, every slot is rejected. With both flags
		// set, matching either edge is enough.
		if (base.CanPlaceItemAt(index) && affectedPositions > 0)
		{
			if ((affectedPositions & (int)Position.Vertical) > 0)
			{
				int row = index / BagColumns;
				if (row == 0 || row == 3)
				{
					return true;
				}
			}
			if ((affectedPositions & (int)Position.Horizontal) > 0)
			{
				int column = index % BagColumns;
				if (column == 0 || column == 4)
				{
					return true;
				}
			}
		}
		return false;
	}

	public override bool IsEqualTo(EffectAction other)
	{
		bool result = base.IsEqualTo(other);
		if (result)
		{
			PreferedPositionAction preferedPositionAction = other as PreferedPositionAction;
			if ((bool)preferedPositionAction)
			{
				result = preferedPositionAction.affectedPositions == affectedPositions;
			}
			else
			{
				result = false;
			}
		}
		return result;
	}

	public override void OnCreate()
	{
		base.OnCreate();
		if (selectRandom)
		{
			// Picks exactly one flag, never both.
			affectedPositions = (new List<int> { (int)Position.Vertical, (int)Position.Horizontal }).GetRandom();
		}
		SetAffectedPositionSprite();
	}

	private void SetAffectedPositionSprite()
	{
		// spritesPositions needs the vertical sprite at index 0 and the horizontal one at index 1.
		// With both flags set, the horizontal sprite wins because it is assigned last.
		if ((affectedPositions & (int)Position.Vertical) > 0)
		{
			GetComponent<Effect>().spriteEffect = spritesPositions[0];
		}
		if ((affectedPositions & (int)Position.Horizontal) > 0)
		{
			GetComponent<Effect>().spriteEffect = spritesPositions[1];
		}
	}

	public override void CopyFrom(EffectAction other, ItemStack item)
	{
		base.CopyFrom(other, item);
		PreferedPositionAction preferedPositionAction = other as PreferedPositionAction;
		if ((bool)preferedPositionAction)
		{
			affectedPositions = preferedPositionAction.affectedPositions;
			SetAffectedPositionSprite();
		}
	}
}
