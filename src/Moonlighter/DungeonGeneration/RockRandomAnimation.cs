/*
 * Plays a random looping sprite animation on a rock, chosen from the collection for the current
 * floor level, or from index 4 in intermediate dungeons, starting on a random frame and optionally
 * mirrored at random.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Moonlighter.DungeonGeneration
{
    public class RockRandomAnimation : MonoBehaviour
    {
        public List<SpriteAnimationDataCollection> animations;
        public SpriteRenderer render;
        public bool flip;

        private void Start()
        {
            // The range check uses the floor level even in intermediate dungeons, so a short list
            // skips the rock there too.
            if (animations.Count <= DungeonManager.Instance.level)
            {
                Debug.LogWarning("There are no rock animations for the level: "+DungeonManager.Instance.level);
                return;
            }

            var anim = animations[DungeonManager.Instance.level].GetRandom();
            if (DungeonManager.Instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate)
            {
                anim = animations[4].GetRandom();
            }

            if (anim != null)
            {
                // SetLoops(-1) keeps the returned tween looping indefinitely.
                anim.PlayOnSpriteRenderer(render, Random.Range(0, anim.sprites.Count)).SetLoops(-1);

                if (flip)
                {
                    transform.localScale = new Vector3(Random.Range(0f, 1f) > 0.5 ? 1 : -1, 1, 1);
                }
            }
        }
    }
}
