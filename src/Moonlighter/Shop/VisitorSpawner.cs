/*
 * Base classes for the shop's visitor spawners. Each spawner keeps its generation entries, a
 * weighted list of the agents currently valid, and the VisitorGenerator it spawns through, which
 * SetVisitorGenerator supplies. Subclasses fill the valid list in CalculateSpawns and spawn
 * visitors in TrySpawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvsaLin;

namespace Moonlighter.Shop
{
    public abstract class VisitorSpawner : MonoBehaviour, IVisitorSpawner
    {
        public List<VisitorGenerationParams> visitorGeneration = new List<VisitorGenerationParams>();

        protected VisitorGenerator _visitorGenerator;

        protected AgentWeightList _validVisitors = new AgentWeightList();

        /// <summary>
        /// Skips any agent whose animator controller name matches a visitor that has already been
        /// generated.
        /// </summary>
        protected Agent GetUniqueValidVisitor()
        {
            return _validVisitors.GetRandom((x) =>
                        // True if the agent is not already in queue
                        { return !_visitorGenerator.generatedVisitors.Find((y) => { return x.item.GetComponent<Animator>().runtimeAnimatorController.name.Equals(y.GetComponent<Animator>().runtimeAnimatorController.name); }); });
        }

        public virtual void SetVisitorGenerator(VisitorGenerator visitorGenerator)
        {
            this._visitorGenerator = visitorGenerator;
        }

        /// <summary>
        /// Empty hook that subclasses may override.
        /// </summary>
        public virtual void ShopClosed()
        {
        }

        #region Abstract

        public abstract void CalculateSpawns(int shopLevel);
        public abstract bool TrySpawn(float time);

        #endregion
    }

    public abstract class WeightedVisitorSpawner : VisitorSpawner
    {
        public string id;
        public float weight;
        public float AssignedWeight { get; set; }
    }
}
