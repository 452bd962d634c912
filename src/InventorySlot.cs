/*
 * Holds one item stack, a safe flag and two counted flags that stay true until every true
 * assignment is matched by a false one.
 */
using System;
using UnityEngine;

[Serializable]
public class InventorySlot
{
    private int _blockCount;
    private int _affectedCount;
    public ItemStack item;
    public bool isSafe;

    public InventorySlot()
    {
        item = null;
        _blockCount = 0;
        isSafe= false;
        isAffected = false;
    }

    public InventorySlot(ItemStack stack)
    {
        SetItem(stack);
    }

    public bool isBlocked
    {
        get => _blockCount > 0;
        set {
            // True adds one and false subtracts one, floored at zero; after two true sets,
            // isBlocked needs two false sets to read false.
            _blockCount += value==false ? -1 : 1;
            _blockCount = Mathf.Max(0, _blockCount);}
    }

    public bool isAffected
    {
        get => _affectedCount > 0;
        set
        {
            _affectedCount += value == false ? -1 : 1;
            _affectedCount = Mathf.Max(0, _affectedCount);
        }
    }

    public void SetItem(ItemStack stack)
    {
        item = stack;
    }
}
