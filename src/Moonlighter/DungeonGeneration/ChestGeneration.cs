/*
 * Builds and uses a cache that picks chest loot in two stages: the outer weighted list picks a
 * tier using the chest type's tier probabilities from Constants, and the inner list picks an item
 * of that tier by its chestWeight. The cache is keyed by chest type and then culture. One of the
 * two Refresh methods must run before GenerateChestContent, which indexes the cache directly. Each
 * Refresh method replaces the whole cache, so after RefreshWandererWeightLists only the Wanderer
 * culture can be looked up. GenerateChestContent draws distinct items, sets their quantities,
 * places them into a fixed number of slots through TryAddItem, and then shuffles the slots.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Moonlighter.DungeonGeneration
{

    //Responsible for generating chest contents
    [System.Serializable]
    public static class ChestGeneration
    {
        //weights
        private static Dictionary<Chest.chestType, Dictionary<ItemMaster.Culture, WeightedList<WeightedList<ItemMaster>>>> _weightItemLists;

        public static void RefreshWeightLists()
        {
            //store the culture weighted list in a list index by chest type
            var probabilities = GetConstantsProbArrays();

            _weightItemLists = new Dictionary<Chest.chestType, Dictionary<ItemMaster.Culture, WeightedList<WeightedList<ItemMaster>>>>();
            int currentPlusLevel = 0;
            if (GameManager.Instance)
            {
                currentPlusLevel = GameManager.Instance.GetCurrentGamePlusLevel();
            }

            // Chest types are walked from value 0 through PURPLE. A type whose index has no
            // probability row gets an empty tier list, so its lists never yield an item.
            for (Chest.chestType j = 0; j <= Chest.chestType.PURPLE; j++)
            {
                List<float> probs;
                if ((int)j < probabilities.Count)
                    probs = probabilities[(int)j];
                else
                    probs = new List<float>();

                //key is culture, value is weight list of item lists
                var dict = new Dictionary<ItemMaster.Culture, WeightedList<WeightedList<ItemMaster>>>();
                // Builds one tier list for each culture with integer values 1 through 5.
                for (int i = 1; i <= 5; i++)
                {
                    WeightedList<WeightedList<ItemMaster>> wl = new WeightedList<WeightedList<ItemMaster>>();
                    for (int k = 0; k < probs.Count; k++)
                    {
                        float tierWeight = probs[k];
                        // A tier with zero or negative weight is left out, so it can never be
                        // picked for this chest type.
                        if (tierWeight <= 0)
                            continue;

                        // The position in the probability row is used as the tier value, so index
                        // 2 of a row is the weight of Tier 2.
                        ItemMaster.Tier tier = (ItemMaster.Tier)k;
                        var items = ItemDatabase.GetItems(x => x.tier == tier && x.canAppearInChest && (int)x.culture == i, currentPlusLevel);
                        var weights = new List<float>();
                        for (int l = 0; l < items.Count; l++)
                        {
                            weights.Add(items[l].chestWeight);
                        }
                        var subWL = new WeightedList<ItemMaster>();
                        subWL.SetItems(items, weights);

                        wl.AddItem(subWL, tierWeight);
                    }

                    dict.Add((ItemMaster.Culture)i, wl);


                }

                _weightItemLists.Add(j, dict);
            }
        }

        public static void RefreshWandererWeightLists()
        {
            //store the culture weighted list in a list index by chest type
            var probabilities = GetConstantsProbArrays();

            _weightItemLists = new Dictionary<Chest.chestType, Dictionary<ItemMaster.Culture, WeightedList<WeightedList<ItemMaster>>>>();
            int currentPlusLevel = 0;
            if (GameManager.Instance)
            {
                currentPlusLevel = GameManager.Instance.GetCurrentGamePlusLevel();
            }



            for (Chest.chestType j = 0; j <= Chest.chestType.PURPLE; j++)
            {
                List<float> probs;
                if ((int)j < probabilities.Count)
                    probs = probabilities[(int)j];
                else
                    probs = new List<float>();

                //key is culture, value is weight list of item lists
                var dict = new Dictionary<ItemMaster.Culture, WeightedList<WeightedList<ItemMaster>>>();
                WeightedList<WeightedList<ItemMaster>> wl = new WeightedList<WeightedList<ItemMaster>>();
                // The Wanderer items are fetched once per chest type and then split by tier,
                // instead of being queried again for each tier.
                var allWandererItems = ItemDatabase.GetItems(x => x.canAppearInChest && x.culture == ItemMaster.Culture.Wanderer, currentPlusLevel);
                for (int k = 0; k < probs.Count; k++)
                {
                    float tierWeight = probs[k];
                    if (tierWeight <= 0)
                        continue;

                    ItemMaster.Tier tier = (ItemMaster.Tier)k;
                    var items = allWandererItems.FindAll(x => x.tier == tier);
                    var weights = new List<float>();
                    for (int l = 0; l < items.Count; l++)
                    {
                        weights.Add(items[l].chestWeight);
                    }
                    var subWL = new WeightedList<ItemMaster>();
                    subWL.SetItems(items, weights);

                    wl.AddItem(subWL, tierWeight);
                }

                dict.Add(ItemMaster.Culture.Wanderer, wl);
                _weightItemLists.Add(j, dict);
            }
        }

        /// <summary>
        /// The row order must match the integer values of Chest.chestType, because the Refresh
        /// methods index this list by (int)chestType.
        /// </summary>
        private static List<List<float>> GetConstantsProbArrays()
        {
            List<List<float>> probabilities = new List<List<float>>();
            probabilities.Add(new List<float>(Constants.GetFloatArray("woodChestTierProbabilities")));
            probabilities.Add(new List<float>(Constants.GetFloatArray("ironChestTierProbabilities")));
            probabilities.Add(new List<float>(Constants.GetFloatArray("goldChestTierProbabilities")));
            probabilities.Add(new List<float>(Constants.GetFloatArray("magicChestTierProbabilities")));//ominous chest uses magic tier table
            probabilities.Add(new List<float>(Constants.GetFloatArray("magicChestTierProbabilities")));//iron lockbox uses magic tier table
            return probabilities;
        }

        public static List<ItemStack> GenerateChestContent(ItemMaster.Culture culture, Chest.chestType chestType, int capacity, int maxNumberOfDifferentItems, int maxItemQuantityPerStack, float dropIncrement)
        {
            List<ItemStack> content = new List<ItemStack>();
            for (int i = 0; i < capacity; i++)
            {
                content.Add(null);
            }

            // In an intermediate dungeon the dungeon's culture picks the lookup list. The culture
            // argument is still used below for the Wanderer quantity rule and for the amulet.
            bool intermediateLevel = DungeonManager.Instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate;

            ItemMaster.Culture chestCulture = intermediateLevel ? DungeonManager.Instance.intermediateInfo.intermediateCulture : culture;

            // This throws if the cache has not been refreshed, or if the last refresh did not
            // build this culture, for example a non-Wanderer culture after
            // RefreshWandererWeightLists.
            WeightedList<WeightedList<ItemMaster>> itemsList = _weightItemLists[chestType][chestCulture];

            WeightedList<ItemMaster> itemListToPickFrom = null;

            // This is the number of draw attempts, not a guaranteed item count. With a maximum of
            // 3 and dropIncrement 0.5, ceil(3 × 1.5) = ceil(4.5) = 5 attempts; with dropIncrement
            // 0 it stays at 3.
            int countDifferentItems = Mathf.CeilToInt(maxNumberOfDifferentItems * (1 + dropIncrement));
            while (countDifferentItems > 0)
            {
                itemListToPickFrom = itemsList.GetRandom();


                // When the outer list yields no tier list there is nothing left to draw from, so
                // drawing stops early.
                if (itemListToPickFrom == null)
                {
                    break;
                }
                //attempt to get an item that isn't already in the content
                var item = itemListToPickFrom.GetRandom(x => !content.Exists(y => y && y.master == x.item));
                // The filter skips items already present in a slot, so a tier whose items are all
                // placed returns null and uses up one attempt.
                if (item == null)
                {
                    //item already exist, so lower the amount of different items we need to fill
                    countDifferentItems--;
                    continue;
                }

                //let's add the selected item
                var itemStack = ItemStack.Create(item, 1);
                //effect could already be defined
                if (itemStack.effect == null)
                    itemStack.GenerateEffect(ItemEffectManager.Instance.GetRandomEffect(chestType));

                if (culture == ItemMaster.Culture.Wanderer)
                {
                    // For Wanderer chests a fixed stack size wins over the random one. The random
                    // value comes from the int overload of Random.Range, which excludes
                    // maxChestStack, so min 1 and max 4 give 1 to 3. The result is capped at
                    // maxStack.
                    itemStack.Quantity = Mathf.Min(item.fixedChestStack == 0 ? UnityEngine.Random.Range(item.minChestStack, item.maxChestStack) : item.fixedChestStack, item.maxStack);
                }
                else
                {
                    var action = itemStack.effect ? itemStack.effect.GetAction() as InventorySlotAction : null;

                    // With no slot action, or a fixedStack of 0, the quantity is random from 1 to
                    // maxItemQuantityPerStack inclusive, because of the +1 on the exclusive upper
                    // bound. Otherwise the action's fixed stack is used, capped at maxStack.
                    if (!action || action.fixedStack == 0)
                        itemStack.Quantity = UnityEngine.Random.Range(1, maxItemQuantityPerStack + 1);
                    else if (action)
                        itemStack.Quantity = Mathf.Min(action.fixedStack, item.maxStack);
                }

                bool added = TryAddItem(itemStack, content);
                // The new stack object is destroyed when it found no slot, or when it was left
                // with a quantity of 0 or less, for example after merging fully into an existing
                // stack or rolling zero.
                if (!added)
                {
                    GameObject.Destroy(itemStack.gameObject);
                }
                else if (itemStack.Quantity <= 0)
                {
                    GameObject.Destroy(itemStack.gameObject);
                }

                // Every path that reaches here counts as an attempt, whether or not the item was
                // placed.
                countDifferentItems--;
            }



            // The amulet is added after the regular items, so it gets a slot only if one is still
            // empty. The result of TryAddItem is ignored here.
            var amulet = AmuletUtility.Instance.GetAmuletToGenerate(chestType, culture);
            if (amulet != null)
            {
                var itemStack = ItemStack.Create(amulet, 1);
                TryAddItem(itemStack, content);
            }

            Shuffle(content);

            return content;
        }

        /// <summary>
        /// Moves each filled slot to a random empty slot; indices already filled by a move are
        /// skipped so an item is not moved twice. A list with no empty slot is left in its order.
        /// </summary>
        private static void Shuffle(List<ItemStack> content)
        {
            List<int> filled = new List<int>();
            // The early return is required: with no empty slot, the retry loop below would never
            // find one and would never end.
            if (!content.Exists(x => x == null))
                return;
            for (int i = 0; i < content.Count; i++)
            {
                if (filled.Contains(i))
                {
                    continue;
                }
                if (content[i])
                {
                    int idx = content.GetRandomIndex();
                    while (content[idx])
                        idx = content.GetRandomIndex();

                    // Moving an item leaves its old slot empty, so later moves can land there.
                    content[idx] = content[i];
                    content[i] = null;
                    // The target index is recorded so that, if it lies ahead of i, the item moved
                    // there is not moved a second time.
                    filled.Add(idx);
                }
            }
        }

        private static bool TryAddItem(ItemStack itemStack, List<ItemStack> content)
        {
            //lets check if the slots already have items of the same type that aren't stacked to the max
            var sameTypeStacks = content.FindAll(x => x && x.master == itemStack.master);
            foreach (var stack in sameTypeStacks)
            {
                int toFill = stack.FreeStack;
                // The amount moved is the smaller of the stack's free room and what is left to
                // place. For example, a free room of 3 and an incoming quantity of 5 moves 3 and
                // leaves 2.
                int current = Mathf.Clamp(toFill, 0, itemStack.Quantity);
                itemStack.Quantity -= current;
                stack.Quantity += current;
                if (itemStack.Quantity == 0)
                    return true;
            }

            //we still have some spaces to fill up, now we will brute-force over the slots until we find a free one and fill it
            if (itemStack.Quantity > 0)
            {
                // Any remainder goes whole into the first empty slot. If there is none, the method
                // returns false, and the amount already merged stays in the existing stacks.
                int freeIdx = content.FindIndex(x => x == null);
                if (freeIdx > -1)
                {
                    content[freeIdx] = itemStack;
                    return true;
                }
            }

            return false;
        }
    }
}
