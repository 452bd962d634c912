/*
 * Holds the world-yard resources for each familiar, namely a weighted list of idle animations and
 * an egg sprite, along with the shared materials and the blocked tint. Each entry builds its
 * WeightedList on first request and then reuses it. Before serialization, each weights list is
 * trimmed or padded to the length of its sprites list, so editor edits keep the two lists
 * parallel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SpriteAnimationDataWeightedList
{
    public List<SpriteAnimationData> sprites;
    public List<float> weights;
}

[CreateAssetMenu(fileName = "FamiliarSlotResources", menuName = "Scriptables/GUI/FamiliarSlotResources", order = 1)]
public class FamiliarSlotResources : ScriptableObject, ISerializationCallbackReceiver
{
    [Serializable]
    public class WorldSlotResources
    {
        public FamiliarBase.Familiars familiar;
        public SpriteAnimationDataWeightedList idleSprites;
        public Sprite eggSprite;

        /// <summary>
        /// Private and not marked for serialization, so it is rebuilt after each load; changes to
        /// idleSprites after the first request are not picked up until then.
        /// </summary>
        private WeightedList<SpriteAnimationData> _weightedIdleSprites;

        public SpriteAnimationData GetWeightedSpriteAnimationData()
        {
            if(_weightedIdleSprites == null)
            {
                InitWeightedList();
            }
            return _weightedIdleSprites.GetRandom();
        }

        private void InitWeightedList()
        {
            _weightedIdleSprites = new WeightedList<SpriteAnimationData>();
            _weightedIdleSprites.SetItems(idleSprites.sprites, idleSprites.weights);
        }
    }

    public List<WorldSlotResources> familiars;
    public Color blockedColor;

    public Material familiarMaterial;
    public Material eggMaterial;

    public WorldSlotResources GetSlotResources(FamiliarBase.Familiars familiar)
    {
        return familiars.Find(x => x.familiar == familiar);
    }

    /// <summary>
    /// Left empty; weights are corrected only on the way out, in OnBeforeSerialize.
    /// </summary>
    public void OnAfterDeserialize()
    {

    }

    public void OnBeforeSerialize()
    {
        foreach (WorldSlotResources data in familiars)
        {
            var count = data.idleSprites.sprites.Count;
            // Example: 5 weights against 3 sprites keeps the first 3.
            if (data.idleSprites.weights.Count > count)
            {
                data.idleSprites.weights = data.idleSprites.weights.GetRange(0, count);
            }
            else
            {
                // Pads with zeros until the counts match: 1 weight against 5 sprites adds 4 zeros.
                while (data.idleSprites.weights.Count < count)
                {
                    data.idleSprites.weights.Add( 0f );
                }
            }

            // A single weight of 0 is raised to 1 so a lone idle animation is not left with zero
            // weight.
            if (data.idleSprites.weights.Count == 1 && 
                data.idleSprites.weights[0] == 0f )
            {
                data.idleSprites.weights[0] = 1f;
            }
        }
    }

}
