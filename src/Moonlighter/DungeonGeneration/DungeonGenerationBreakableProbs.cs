/*
 * Designer-edited asset holding two lists that pair item names with probability values, one for
 * breakables and one for skeletons, creatable from the editor menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Moonlighter.DungeonGeneration
{
    [CreateAssetMenu(menuName = "Moonlighter/DungeonGeneration/BreakableData")]
    public class DungeonGenerationBreakableProbs : ScriptableObject
    {
        [Serializable]
        public class ItemProbEntry
        {
            public string itemName;
            public float prob;
        }

        public List<ItemProbEntry> breakableProbs;
        public List<ItemProbEntry> sekeletonProbs;
    }
}
