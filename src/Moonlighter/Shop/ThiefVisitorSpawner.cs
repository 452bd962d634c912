/*
 * Spawns thief visitors into the shop up to a per-level cap. CalculateSpawns sets the cap and
 * collects the Thief entries allowed at the shop level. TrySpawn adds one thief that is not
 * already present, as long as the number of thieves this spawner has spawned is under the cap.
 */
using System;
using UnityEngine;
using EvsaLin;

namespace Moonlighter.Shop
{
    public class ThiefVisitorSpawner : WeightedVisitorSpawner
    {
        private int _maxNumberOfThiefs;
        private int _thiefsInShop;

        public override void CalculateSpawns(int shopLevel)
        {
            int[] maxNumberOfThiefsPerShop = Constants.GetIntArray("maxNumberOfThiefsPerShop");

            // Levels beyond the table use its last entry, and the clamped level is also the one
            // compared with minShopLvl.
            if (shopLevel >= maxNumberOfThiefsPerShop.Length)
            {
                shopLevel = maxNumberOfThiefsPerShop.Length - 1;
            }

            _maxNumberOfThiefs = maxNumberOfThiefsPerShop[shopLevel];

            _validVisitors.Clear();
            for (int i = 0; i < visitorGeneration.Count; i++)
            {
                VisitorGenerationParams v = visitorGeneration[i];
                // Inclusive comparison: an entry needs minShopLvl at or below the level and must
                // be a Thief.
                if (v.minShopLvl <= shopLevel && v.agent is Thief)
                    _validVisitors.AddItem(v.agent, v.weight);
            }
        }

        /// <summary>
        /// Editor context-menu action that removes every non-Thief entry from the generation list.
        /// </summary>
        [ContextMenu("Remove Normies")]
        void RemoveNormies()
        {
            visitorGeneration.RemoveAll(x => !(x.agent is Thief));
        }

        public override bool TrySpawn(float time)
        {
            EvsaLin.Utils.Debug.AddLine("ThiefVisitorSpawner.TrySpawn({0})".FormatAs(time.ToString()));
            EvsaLin.Utils.Debug.AddLine("validVisitors.Count is {0}".FormatAs(_validVisitors.Count.ToString()));
            if (_validVisitors.Count == 0)
            {
                return false;
            }

            EvsaLin.Utils.Debug.AddLine("_thievessInShop is {0}, and maxNumberOfThieves is {1}".FormatAs(_thiefsInShop.ToString(), _maxNumberOfThiefs.ToString()));
            if (_thiefsInShop < _maxNumberOfThiefs)
            {
                // Spawned instances are compared by name with "(Clone)" removed, so a thief whose
                // prefab is already in the shop is skipped.
                Agent uniqueThief = _validVisitors.GetRandom((x) =>
                    // True if the thief is not already in queue
                    {
                        return !_visitorGenerator.generatedVisitors.Find((y) =>
                        { return x.item.name.Equals(y.name.Replace("(Clone)", string.Empty)); });
                    });
                EvsaLin.Utils.Debug.AddLine("uniqueThief is {0}".FormatAs(uniqueThief == null ? "NULL" : uniqueThief.name));
                if (uniqueThief)
                {
                    _visitorGenerator.SpawnVisitor(uniqueThief.gameObject, false);
                    HeroStatistics.Instance.RegisterThief();
                    // Counts the thieves this spawner has spawned; the cap check above compares
                    // against it.
                    _thiefsInShop++;
                    return true;
                }
            }
            return false;
        }
    }
}
