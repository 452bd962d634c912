/*
 * Weighted spawner for ordinary customers. CalculateSpawns fills the inherited _validVisitors pool
 * from the visitorGeneration entries unlocked at the current shop level. TrySpawn asks
 * GetUniqueValidVisitor for one of them and has the VisitorGenerator given through
 * SetVisitorGenerator instantiate it with shop stats applied. Two editor context-menu commands
 * prune the visitorGeneration table.
 */
using EvsaLin.Utils;
using UnityEngine;
using Debug = EvsaLin.Utils.Debug;

namespace Moonlighter.Shop
{
    public class NormalVisitorSpawner : WeightedVisitorSpawner
    {
        public System.Collections.Generic.List<VisitorGenerationParams> ps4SpecialVisitors = new System.Collections.Generic.List<VisitorGenerationParams> ();
        public System.Collections.Generic.List<VisitorGenerationParams> xboxSpecialVisitors = new System.Collections.Generic.List<VisitorGenerationParams> ();
        public System.Collections.Generic.List<VisitorGenerationParams> nintendoSpecialVisitors = new System.Collections.Generic.List<VisitorGenerationParams> ();

        /// <summary>
        /// Clears before refilling, so repeated calls never duplicate entries;
        /// DecrementRichProbability relies on this after changing entry weights. For example, an
        /// entry with minShopLvl 2 is added at shop level 2 or above and skipped at level 1.
        /// </summary>
        public override void CalculateSpawns(int shopLevel)
        {
            _validVisitors.Clear();

            for (int i = 0; i < visitorGeneration.Count; i++)
            {
                var info = visitorGeneration[i];
                if (info.minShopLvl <= shopLevel)
                {
                    _validVisitors.AddItem(info.agent, info.weight);
                }
            }
        }

        public override bool TrySpawn(float time)
        {
            Debug.AddLine("NormalVisitorSpawner.TrySpawn({0})".FormatAs(time.ToString()));
            Debug.AddLine("validVisitors.Count is {0}".FormatAs(_validVisitors.Count.ToString()));

            // Check for at least one valid visitor
            if (_validVisitors.Count == 0)
            {
                // The pool is empty when no entry is unlocked at this level or when
                // CalculateSpawns has not run yet.
                return false;
            }

            // Get unique chosen visitor
            var selectedVisitor = GetUniqueValidVisitor();
            Debug.AddLine("unique visitor is {0}".FormatAs(selectedVisitor ? selectedVisitor.name : "NULL"));
            if (selectedVisitor)
            {
                // affectedByStats is true, so shop stats scale this visitor's speed and patience.
                // The customer counter rises only after a visitor was actually chosen and spawned.
                var spawnedVisitor = _visitorGenerator.SpawnVisitor(selectedVisitor.gameObject, true);
                HeroStatistics.Instance.RegisterCustomerEnter();
                return true;
            }

            return false;
        }

        [ContextMenu("Remove Thiefs")]
        private void RemoveThiefs()
        {
            visitorGeneration.RemoveAll(x => x.agent is Thief);
        }

        [ContextMenu("Remove Rich")]
        private void RemoveRich()
        {
            // Drops rich entries, and also any entry whose agent has no VisitorMind.
            visitorGeneration.RemoveAll(x =>
            {
                var m = x.agent.GetComponent<VisitorMind>();
                return !m || m.hasHighBudget;
            });
        }
    }
}
