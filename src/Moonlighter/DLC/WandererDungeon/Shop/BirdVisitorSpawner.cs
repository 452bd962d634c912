using UnityEngine;
using Moonlighter.Shop;

namespace Moonlighter.DLC.WandererDungeon.Shop
{
    // This component controls its own spawn, as it doesn't extend from VisitorSpawner
    public class BirdVisitorSpawner : ConditionalVisitorSpawner
    {
        #region INSPECTOR

        /// <summary>
        /// Roll against this value once per shop day in CalculateSpawns.
        /// </summary>
        [Range(0, 1f)]
        // This percentage relates to the chance of satisfying 
        // condition for this bird visitor to appear
        public float probabilityPercentage = 0;

        /// <summary>
        /// Minimum shop occupation from the generator needed before the bird can spawn.
        /// </summary>
        [Range(0, 1f)]
        public float occupationPercentage = 0;

        // If the conditions for this bird visitor to appear are met, its minimum shop level
        public int minShopLevel = 0;

        // The bird visitor Prefab
        public GameObject birdPrefab;

        #endregion

        private bool _hasToSpawn;
        private bool _alreadySpawned;

        #region ConditionalVisitor impl

        /// <summary>
        /// Spawns at most once per day, only if the daily roll passed and occupation has reached
        /// the threshold.
        /// </summary>
        public override bool CheckCondition()
        {
            EvsaLin.Utils.Debug.AddLine("BirdVisitorSpawner.CheckCondition()");

            EvsaLin.Utils.Debug
                .AddLine("alreadySpawned is " + _alreadySpawned);

			EvsaLin.Utils.Debug
				.AddLine("hasToSpawn is " + _hasToSpawn);

			EvsaLin.Utils.Debug
				.AddLine("visitorGenerator.OccupationPercentage is " + _visitorGenerator.OccupationPercentage);

            return (!_alreadySpawned && _hasToSpawn) &&
                    _visitorGenerator.OccupationPercentage >= occupationPercentage;
        }

        public override void CalculateSpawns(int shopLevel)
        {
            // Calculates whether this visitor should spawn or 
            // not during this shop day, based on a probability percentage
            _hasToSpawn = (minShopLevel <= shopLevel) &&
                (Random.value < probabilityPercentage);
        }

        public override bool TrySpawn(float time)
        {
			EvsaLin.Utils.Debug.AddLine("BirdVisitorSpawner.TrySpawn(" + time +")");

			EvsaLin.Utils.Debug.AddLine("birdPrefab is " +
                (birdPrefab == null? "NULL" : "CORRECT"));

            if (birdPrefab != null)
            {
                GameObject.Instantiate(birdPrefab);
                // Blocks further spawns until ShopClosed resets it.
                _alreadySpawned = true;
                return true;
            }

            // With no prefab, nothing spawns and the spawn stays available for the next check.
            return false;
        }

        public override void ShopClosed()
        {
            base.ShopClosed();

            // _hasToSpawn is left as is and is recalculated by the next CalculateSpawns.
            _alreadySpawned = false;
        }
        #endregion
    }
}
