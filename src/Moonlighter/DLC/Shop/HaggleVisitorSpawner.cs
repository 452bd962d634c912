/*
 * Spawns haggling visitors into the shop from shop level 5 upward. CalculateSpawns resets the base
 * spawner's schedule and queues maxHaggleVisitors spawn times spread across the shop period.
 * TrySpawn is then polled with the current time. When a scheduled time is due and fewer hagglers
 * than the cap are present, it spawns one visitor with an animator that no generated visitor is
 * using yet, and advances the schedule.
 */
using EvsaLin;
using EvsaLin.Utils;
using System;
using Moonlighter.Shop;
using UnityEngine;
using Debug = EvsaLin.Utils.Debug;

namespace Moonlighter.DLC.Shop
{
    public class HaggleVisitorSpawner : TimedVisitorSpawner
    {
        [Space]
        public GameObject haggleVisitorPrefab;

        public readonly int maxHaggleVisitors = 3;

        public AnimatorVisitorGenerationParams[] haggleVisitorGeneration;

        public bool test;

        public override void CalculateSpawns(int shopLevel)
        {
            // Below level 5 the schedule is not reset here, so no haggler times are queued.
            if (shopLevel >= 5)
            {
                ResetSpawns(maxHaggleVisitors);

                float[] timePerShopLvl = Constants.GetFloatArray("timePerShopLvl");
                // Levels past the end of the configured array reuse its last entry.
                float spawnTimeRange = shopLevel < timePerShopLvl.Length ? timePerShopLvl[shopLevel] : timePerShopLvl[timePerShopLvl.Length - 1];

				spawnTimeRange *= 60;
                // The period is cut into equal slices, with one spawn at a random point inside
                // each slice. For example, a range of 300 gives slices of 100, so spawns fall in
                // [0,100), [100,200) and [200,300).
                float timeSliceLength = 1f / maxHaggleVisitors * spawnTimeRange;
                for (int i = 0; i < maxHaggleVisitors; i++)
                {
                    ScheduleSpawn(i * timeSliceLength + UnityEngine.Random.value * timeSliceLength);
                }
            }
        }

        public override bool TrySpawn(float time)
        {
            Debug.AddLine("HaggleVisitorSpawner.TrySpawn({0})".FormatAs(time.ToString()));
            Debug.AddLine("HasToSpawn(time) is {0}".FormatAs(HasToSpawn(time).ToString()));

            // Only visitors whose mind is a HaggleVisitorMind count toward the cap.
            int haggleVisitorAlreadyInShop = _visitorGenerator.generatedVisitors.FindAll(x => x.Mind() is WandererDungeon.Shop.HaggleVisitorMind).Count;
            Debug.AddLine("haggleVisitorAlreadyInShop is {0}".FormatAs(haggleVisitorAlreadyInShop.ToString()));

            if (HasToSpawn(time)
                && haggleVisitorAlreadyInShop < maxHaggleVisitors)
            {
                // filter haggleVisitorGeneration for not already instanced visitors
                AnimatorVisitorGenerationParams[] validHagglers = Array.FindAll(haggleVisitorGeneration, x => 
                    _visitorGenerator.generatedVisitors.Find(y =>
                        x.runtimeAnimatorController.name.Equals(y.GetComponent<Animator>().runtimeAnimatorController.name)) == false);

                Debug.AddLine("validHagglers.Count is {0}".FormatAs(validHagglers.Length.ToString()));
                
                // If every haggler animator is already in use, nothing spawns and the schedule is
                // not advanced. The method still returns true, so the same due time is tried again
                // on a later call.
                if (validHagglers != null && validHagglers.Length > 0)
                {
                    AnimatorVisitorGenerationParams randomHaggler =
                        validHagglers[UnityEngine.Random.Range(0, validHagglers.Length)];

                    Agent haggleVisitor =
                        _visitorGenerator.SpawnVisitor(haggleVisitorPrefab, false);

                    // The shared prefab is told apart only by the animator controller set here,
                    // which is what the filter above compares by name.
                    haggleVisitor.GetComponent<Animator>().runtimeAnimatorController =
                        randomHaggler.runtimeAnimatorController;

                    MoveToNextSpawn();
                }

                return true;
            }

            return false;
        }
    }
}
