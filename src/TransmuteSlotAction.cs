/*
 * An inventory slot action that carries only an isReversed setting, with no behaviour here.
 */
using UnityEngine;

public class TransmuteSlotAction : InventorySlotAction
{
	[Header("Transmute")]
	public bool isReversed;
}
