/*
 * Sprite and material set for drawing holes in a floor, grouped as plain hole borders, walls and
 * slopes, with most entries being lists of sprite variants. An optional outline sprite and
 * material appear in the inspector only while generateOutline is on.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Moonlighter.DungeonGeneration
{
    [CreateAssetMenu(menuName = "Moonlighter/DungeonGeneration/HoleData")]
    public class DungeonGenerationHoleData : ScriptableObject
    {
        [Header("Simple")]
        public Material                 holeMaterial;
        public Sprite                   holeSprite;

        public List<Sprite>             holeBorderHorizontalUpSprite;

        public List<Sprite>             holeBorderHorizontalDownSprite;

        public List<Sprite>             holeBorderVerticalSprite;

        public List<Sprite>             holeBorderCornerUpSprites;

        public List<Sprite>             holeBorderCornerDownSprites;

        [Header("Wall")]
        public List<Sprite>             holeWallHorizontalSprite;

        public List<Sprite>             holeWallVerticalSprite;

        public List<Sprite>             holeWallCornerSprite;

        public List<Sprite>             holeWallBorderHorizontalUpSprite;

        public List<Sprite>             holeWallBorderHorizontalDownSprite;

        public List<Sprite>             holeWallBorderVerticalSprite;

        /// <summary>
        /// Slope pieces come as separate lists for the slope itself, its vertical and horizontal
        /// walls, and its corners.
        /// </summary>
        [Header("Slope")]
        public List<Sprite>             holeSlopeSprite;

        public List<Sprite>             holeWallSlopeVerticalSprite;

        public List<Sprite>             holeWallSlopeHorizontalSprite;

        public List<Sprite>             holeSlopeCornerSprite;

        /// <summary>
        /// Turning generateOutline off hides the outline fields but keeps their saved values.
        /// </summary>
        [Header("Wanderer Outline")]
        [FoldoutGroup("Outline")]
        public bool                     generateOutline;

        [FoldoutGroup("Outline"), ShowIf("generateOutline")]
        public Sprite                   outlineSprite;

        [FoldoutGroup("Outline"), ShowIf("generateOutline")]
        public Material                 outlineMaterial;
    }
}
