/*
 * Builds trade offers for the Wanderer DLC haggler NPC, in which the player gives up goods and
 * gets one DLC item. GetHagglerOffers either rolls a fresh stock of offers or rebuilds the saved
 * ones, and it stores the fresh stock together with the day it expires. Internal_GetNewHaggleOffer
 * fills in whichever sides of the trade the caller left empty. It picks the visitor's item from a
 * weighted mix of the shop's stock and regular database items. A static four-slot ring of recent
 * picks carries over between calls so that consecutive offers avoid reusing the same visitor item.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EvsaLin;
using UnityEngine;
using Sirenix.OdinInspector;

namespace Moonlighter.DLC.WandererDungeon
{
    [System.Serializable]
    public static class HaggleManager
    {
        /// <summary>
        /// Inspector-editable settings for one offer roll. An unset itemForWill or itemForVisitor
        /// is picked at random, and itemForWillQuantity 0 means it is rolled; GetHagglerOffers
        /// overwrites itemForWill and itemForWillQuantity on the caller's instance for each item it
        /// loops over.
        /// </summary>
        [System.Serializable]
        public class HaggleParams
        {
            public ItemMaster itemForWill;
            public int itemForWillQuantity;
            public ItemMaster itemForVisitor;
            
            public int itemForVisitorQuantity;
            public bool hasToClampItemForVisitorQuantity;
            [ShowIf("hasToClampItemForVisitorQuantity")]
            public int initialClamp;
            [ShowIf("hasToClampItemForVisitorQuantity")]
            public int minRandomClamp;
            [ShowIf("hasToClampItemForVisitorQuantity")]
            [LabelText("The actual random does \"maxRandomClamp + 1\" to make it inclusive")]
            public int maxRandomClamp;
            
            public int tries;
            public float mimimumMod = 0.3f;
            public float insultMod = 0.5f;
            public float twiceUnitsProb = 0.3f;
            /// <summary>
            /// Lower bound, in units of the visitor item, for one unit of the Will item: a
            /// candidate is kept only if itemForWill.goldValue / candidate.goldValue is at least
            /// this.
            /// </summary>
            public float minUnitsForInitialOffer = 6;
            public float maxUnitsForInitialOffer = 60;
            /// <summary>
            /// Share of the 100 weighted slots given to the player's shop items; probNormalItem
            /// weights the regular database items.
            /// </summary>
            public float probWillInventories = 0.85f;
            public float probNormalItem = 0.15f;
        }

        /// <summary>
        /// Ring buffer of the last four visitor items chosen. It is static, so it spans every call
        /// and every offer until the game domain reloads; tempIndex points at the slot to overwrite
        /// next.
        /// </summary>
        static readonly int tempMaxBuffer = 4;
        static ItemMaster[] tempBuffer = new ItemMaster[tempMaxBuffer];
        static int tempIndex = 0;

        /// <summary>
        /// Read again on every access, so each lookup uses the current save's plus level.
        /// </summary>
        static int PlusLevel => GameManager.Instance.GetCurrentGamePlusLevel();

        
        /// <summary>
        /// Restocks when the expiry day has been reached or nothing is saved; otherwise the saved
        /// offers are rebuilt as they were left.
        /// </summary>
        public static HaggleOffer[] GetHagglerOffers(HaggleParams p, int minQuantity, int maxQuantity)
        {
            var dlcHaggleItems = GetHaggleItems(PlusLevel);
            

            List<HaggleOffer> result = new List<HaggleOffer>();

            GameSlot gameSlot = GameManager.Instance.currentGameSlot;
            WandererDLCHagglerSaveInfo haggleSaveInfo = WandererDLCController.Instance.saveInfo.hagglerInfo;
            //if it must re-stock (NPCHaggleDaysToRestock)
            if (gameSlot.daysPassed >= haggleSaveInfo.expireDay || haggleSaveInfo.alreadyHaggledItems.Count == 0)
            {
                // One offer per eligible DLC item, with the Will side fixed at a single unit so
                // the visitor quantity works out as a per-unit rate before scaling.
                for (int i = 0; i < dlcHaggleItems.Count; i++)
                {
                    p.itemForWill = dlcHaggleItems[i];
                    p.itemForWillQuantity = 1;

                    
                    HaggleOffer offer = Internal_GetNewHaggleOffer(p, dlcHaggleItems);
                    if (offer == null)
                        continue;

                    // One random multiplier, inclusive on both ends, is drawn per offer and scales
                    // both sides equally.
                    int mul = GetQuantityForDay(Constants.GetInt("HaggleNPCMinQuantity"), Constants.GetInt("HaggleNPCMaxQuantity"));
                    // The ratio is taken from the unscaled quantities. Example: 1 Will unit for 12
                    // visitor units with mul 3 becomes 3 for 36 with ratio 12.
                    offer = new HaggleOffer(offer.ItemForWill, offer.ItemForWillQuantity * mul, offer.ItemForVisitor, offer.ItemForVisitorQuantity * mul, offer.ItemForVisitorQuantity / offer.ItemForWillQuantity);
                    
                    // The rebuilt offer is given no tries in its constructor arguments, so
                    // InitTries sets them.
                    offer.InitTries();
                    
                    result.Add(offer);
                }

                //we want to clear the "already haggled items" so the new should appear
                haggleSaveInfo.alreadyHaggledItems.Clear();

                //store them either way, if we are at the end of the days for day restock, or probably it was a new game
                haggleSaveInfo.alreadyHaggledItems.AddRange(result.ConvertAll(offer => (offer != null) ? new HaggleOfferSaveInfo(offer) : null));
                // The stock stays fixed until daysPassed reaches this day.
                haggleSaveInfo.expireDay = gameSlot.daysPassed + Constants.GetInt("NPCHaggleDaysToRestock");
            }
            else
            {
                for (int i = 0; i < haggleSaveInfo.alreadyHaggledItems.Count; i++)
                {
                    // Quantities and ratio come from the save, but the haggle thresholds are
                    // recomputed with the current modifiers.
                    result.Add(GetHaggleOfferFromSave(haggleSaveInfo.alreadyHaggledItems[i], p.mimimumMod, p.insultMod));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Items are resolved by their saved name at the current plus level, so prices follow that
        /// level.
        /// </summary>
        static HaggleOffer GetHaggleOfferFromSave(HaggleOfferSaveInfo saveInfo, float minMod, float insultMod)
        {

            ItemMaster itemForWill = ItemDatabase.GetItemByName(saveInfo.itemForWill, PlusLevel);
            ItemMaster itemForVisitor = ItemDatabase.GetItemByName(saveInfo.itemForVisitor, PlusLevel);
            
            int itemForWillQuantity = saveInfo.itemForWillQuantity;
            int itemForVisitorQuantity = saveInfo.itemForVisitorQuantity;
            int itemRatio = saveInfo.itemRatio;
            
            HaggleOffer result = new HaggleOffer(itemForWill, itemForWillQuantity, itemForVisitor, itemForVisitorQuantity, itemRatio);
            result.CalculateOffer(minMod, insultMod);
            // A saved count of 0 is treated as unset and gets the default tries; any other value
            // restores the tries left.
            if (saveInfo.tries == 0)
            {
                result.InitTries();
            }
            else
            {
                result.SetTries(saveInfo.tries);
            }
            return result;
        }

        
        static int GetQuantityForDay(int seed, int day, int windowSize, int offset, int minUnitsToHaggle, int maxUnitsToHaggle)
        {
            return 0;
        }
        
        //min and max inclusive
        static int GetQuantityForDay(int minUnitsToHaggle, int maxUnitsToHaggle)
        {
            //aditional +1 bc Range max is exclusive
            return UnityEngine.Random.Range(minUnitsToHaggle, maxUnitsToHaggle + 1);
        }

        /// <summary>
        /// Public entry for a single offer outside the daily stock, using the same DLC item pool as
        /// the restock.
        /// </summary>
        public static HaggleOffer GetNewHaggleOffer(HaggleParams p)
        {
            var dlcHaggleItems = GetHaggleItems(PlusLevel);
            
            return Internal_GetNewHaggleOffer(p, dlcHaggleItems);
        }
        
        /// <summary>
        /// Returns null when no visitor item can be found; otherwise it returns an offer with
        /// prices calculated and tries set. Every decision is appended to sb and written to the
        /// log.
        /// </summary>
        static HaggleOffer Internal_GetNewHaggleOffer(HaggleParams p, List<ItemMaster> dlcHaggleItems)
        {
            var sb = new StringBuilder();
            sb.Append("HaggleManager.Internal_GetNewHaggleOffer()\n");

            ItemMaster itemForWill = (p.itemForWill == null)
                ? dlcHaggleItems.GetRandom()
                : p.itemForWill;
            ItemMaster itemForVisitor = p.itemForVisitor;
            
            sb.AppendFormat("\tItemForWill = {0}\n\tItemForVisitor = {1}\n",
                itemForWill == null ? "NULL" : itemForWill.name,
                itemForVisitor == null ? "NULL" : itemForVisitor.name);
            
            // The visitor item is only searched for when the caller did not supply one.
            if (itemForVisitor == null)
            {
                List<ItemStack> playerItems = ShopManager.Instance.GetItems();

                //getting all items for player that can be selected
                List<ItemMaster> playerGoods = playerItems.ConvertAll(x => x.master);
                // Keeps items worth between minUnitsForInitialOffer and maxUnitsForInitialOffer
                // units per Will unit. Example: Will worth 300 and a candidate worth 25 gives 12
                // (kept with 6..60), while a candidate worth 100 gives 3 (dropped). Zero-valued
                // items are removed by the earlier clause before the division.
                playerGoods.RemoveAll(master => 
                                                         master == null ||
                                                         master == itemForWill ||
                                                         master is EquipmentItemMaster ||
                                                         master is AutoConsumableItemMaster ||
                                                         master.goldValue == 0f || 
                                                         (float) itemForWill.goldValue / master.goldValue < p.minUnitsForInitialOffer || 
                                                         (float) itemForWill.goldValue / master.goldValue > p.maxUnitsForInitialOffer
                );

                //items that are not WANDERER_DLC items, but are from the same "plus level", they will have the final price
                int itemsPlusLevel = PlusLevel;
                List<ItemMaster> normalItemsDB = ItemDatabase.GetItems(null, itemsPlusLevel);
                //filter that by non-null, non-equipment (weapon, armour, ring), non-acbusive (like potions - acbusive) , not in the WANDERER_DLC dlcHaggleItems
                normalItemsDB.RemoveAll((master) =>
                                                   master == null ||
                                                   master is EquipmentItemMaster ||
                                                   master is AutoConsumableItemMaster ||
                                                   master.goldValue == 0f || 
                                                   dlcHaggleItems.Contains(master) ||
                                                   master == itemForWill || 
                                                   (float) itemForWill.goldValue / master.goldValue < p.minUnitsForInitialOffer || 
                                                   (float) itemForWill.goldValue / master.goldValue > p.maxUnitsForInitialOffer
                );

                
                
                //list of list of random options, where you will select a random list
                //and then a random item from that list to do the offer
                int suffleCount = 100;
                // Each slot holds a reference to one of the two candidate lists, so choosing a
                // random slot chooses a source list with probability proportional to its slot
                // count.
                List<List<ItemMaster>> plusList = new List<List<ItemMaster>>(suffleCount);
                float willInventoriesPercent = p.probWillInventories * 100;
                float normalItemPercent = p.probNormalItem * 100;

                for (int i = 0; i < suffleCount; i++)
                {
                    // With probWillInventories 0.85, willInventoriesPercent is 85, so slots 0..83 go
                    // to the player's items.
                    if (i < willInventoriesPercent - 1)
                    {
                        if(playerGoods.Count > 0)
                            plusList.Add(playerGoods);
                    }
                    else if (i - willInventoriesPercent * 100 < normalItemPercent * 100)
                    {
                        if(normalItemsDB.Count > 0)
                            plusList.Add(normalItemsDB);
                    }
                }

                List<ItemMaster> randomResetOpt = new List<ItemMaster>();
                // Each attempt consumes one slot, so there are at most 100 tries. The loop stops
                // at the first pick that is not among the last four visitor items.
                while (plusList.Count > 0 && itemForVisitor == null)
                {
                    int randomIndex = plusList.GetRandomIndex();
                    List<ItemMaster> randomList = plusList[randomIndex];
                    plusList.RemoveAt(randomIndex);
                    
                    if(randomList.Count <= 0) continue;
                    


                    // Every slot shares the same list object, so this removal affects all later
                    // draws from that source.
                    if(randomList.Contains(itemForWill))
                        randomList.Remove(itemForWill);
                    itemForVisitor = randomList.GetRandom();

                    
                    sb.AppendFormat("\tSelected = {0}\n", itemForVisitor == null ? "NULL" : itemForVisitor.name);
                    
                    // Empty slots in the ring are null and only match a null pick.
                    bool itemWasAlreadyUsed = Array.Find(tempBuffer, item => item == itemForVisitor) != null;
                    if (itemWasAlreadyUsed)
                    {
                        sb.AppendFormat("\t\tDiscarded because it already appeared\n");
                        // Recently used picks are kept as a fallback in case every attempt is a
                        // repeat.
                        randomResetOpt.Add(itemForVisitor);
                        
                        itemForVisitor = null;
                    }
                }

                // A repeat is accepted only when no fresh item was found within the tries.
                if (itemForVisitor == null)
                {
                    itemForVisitor = randomResetOpt.GetRandom();
                    sb.AppendFormat("\tCould not find a not repeted item = {0}\n", itemForVisitor == null ? "NULL" : itemForVisitor.name);
                }
            }
            
            if (itemForVisitor != null)
            {
                // Records the pick, overwriting the oldest of the four entries.
                tempBuffer[tempIndex] = itemForVisitor;
                tempIndex = (tempIndex + 1) % tempMaxBuffer;


                // A rolled quantity is 2 with probability twiceUnitsProb (0.3 by default) and 1
                // otherwise.
                int quantityWill =
                    p.itemForWillQuantity == 0 ?
                        (UnityEngine.Random.value < p.twiceUnitsProb ? 2 : 1) :
                        p.itemForWillQuantity;


                HaggleOffer offer;
                
                //if visitor quantity is set, use that - the final quantities can let your lose money or loot 
                if (p.itemForVisitorQuantity > 0)
                {
                    // The ratio uses integer division: 25 visitor units for 2 Will units gives 12.
                    offer = new HaggleOffer(
                        itemForWill, quantityWill,
                        itemForVisitor, p.itemForVisitorQuantity,
                        p.itemForVisitorQuantity / quantityWill
                        );
                }
                else
                {
                    //limit the player gold
                    if (p.hasToClampItemForVisitorQuantity)
                    {
                        // The inclusive random range gives initialClamp 10, min 0 and max 5 a
                        // result of 10 to 15 units.
                        int clampQuantity = p.initialClamp + UnityEngine.Random.Range(p.minRandomClamp, p.maxRandomClamp + 1);
                        offer = new HaggleOffer(
                            itemForWill, quantityWill,
                            itemForVisitor, clampQuantity,
                            clampQuantity / quantityWill
                            );
                    }
                    else
                    {
                        //it will lose money
                        offer = new HaggleOffer(
                            itemForWill, quantityWill,
                            itemForVisitor 
                            );
                    }
                
                }

                //the mimimumMod and insultMod does not affect the static calculation, it only affects when haggling
                offer.CalculateOffer(p.mimimumMod, p.insultMod);
                offer.SetTries(p.tries);

                Debug.Log(sb);
                
                return offer;
            }
            
            // This is reached only when no visitor item was found.
            Debug.Log(sb);
            
            return null;
        }

        /// <summary>
        /// Gets selected items and filters as NPC Haggle uses
        /// </summary>
        static List<ItemMaster> GetHaggleItems(int plusLevel)
        {
            // Only Wanderer DLC items at the given plus level are used, and equipment and
            // consumables are left out.
            var dlcHaggleItems = ItemDatabase.GetDLCItems("WANDERER_DLC", null, plusLevel);

            
            
            //unwanted selected items
            dlcHaggleItems.RemoveAll(master => 
                                                  master == null ||
                                                  master is EquipmentItemMaster ||
                                                  master is ConsumableItemMaster
            );
            
            //only ICTs from the WANDERER_DLC pack
            return dlcHaggleItems.FindAll(x => x.culture == ItemMaster.Culture.ICT);
        }
    }
}
