/*
 * One serializable drop-table entry. It rolls once against dropProbability, adjusted by the luck
 * amulet effects, and on success spawns a random number of the named item near a position. The
 * spawned stacks are returned as a list.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[System.Serializable]
public class ItemDrop {

    public string item;

    public float dropProbability;

    public int minDropRate;
    public int maxDropRate;

    public List<ItemStack> DropItem(Vector3 position, float radius = 30f, int _minDropRate = 0, Transform parent = null)
    {
        int itemsDroped = 0;
        // The serialized minDropRate is replaced by the argument on every call, and that argument
        // defaults to 0.
        minDropRate = _minDropRate;
        float plus = 0;
        float less = 0;

        if(MoonlighterEffectRegistry.GetEffect<LuckAmuletEffect>() != null)
        {
            plus = MoonlighterEffectRegistry.GetEffect<LuckAmuletEffect>().moreDropFromEnemiesPercent;
        }

        if (MoonlighterEffectRegistry.GetEffect<BlackCatAmuletEffect>() != null)
        {
            less = MoonlighterEffectRegistry.GetEffect<BlackCatAmuletEffect>().lessDropFromEnemiesPercent;
        }


        // LuckAmuletEffect lowers the threshold and BlackCatAmuletEffect raises it; for example,
        // 0.3 probability, 0.1 plus and 0.05 less give 1 - 0.3 - 0.1 + 0.05 = 0.65, so about a 35%
        // chance.
        if (Random.value >= 1 - dropProbability - plus + less)
            itemsDroped = Random.Range(minDropRate, maxDropRate + 1);

        List<ItemStack> itemsDroppedList = new List<ItemStack>();

        for (int i = 0; i < itemsDroped; i++)
        {
            // SpawnItem returns null for an unknown item name, so the list can hold nulls.
            itemsDroppedList.Add(SpawnItem(item, position, radius, parent));
        }
        return itemsDroppedList;
    }

    private ItemStack SpawnItem(string prefabName, Vector3 position, float radius, Transform parent = null)
    {
        // The item is looked up for the current new-game-plus level.
        ItemMaster prefab = ItemDatabase.GetItemByName(prefabName, GameManager.Instance.GetCurrentGamePlusLevel());

        if (prefab != null)
        {
            ItemStack drop = ItemStack.Create(prefab, 1);
            drop.Drop(position, radius, parent);
            return drop;
        }

        return null;
    }
}
