/*
 * Empty subclass of InventorySlotAction; all of its behaviour comes from the base class.
 */
using Moonlighter.Weapons;
using UnityEngine;

public class TrickDisappearEffectController : InventorySlotAction
{
}
