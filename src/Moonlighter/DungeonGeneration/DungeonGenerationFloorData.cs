/*
 * Per-floor generation settings asset: the floor's culture and level, room-count and miner bounds,
 * and background sprites and materials. It also holds the door animation, the breakable skins, the
 * tag and layer names given to boundaries and closed doors, and nested hole, light and detail
 * assets shown inline for editing.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using static BreakableObjectBehaviour;

namespace Moonlighter.DungeonGeneration
{
    [CreateAssetMenu(menuName = "Moonlighter/DungeonGeneration/FloorData")]
    public class DungeonGenerationFloorData : ScriptableObject
    {
        [Header("DungeonGenerationData")]
        public ItemMaster.Culture   culture;
        public int                  level;

        /// <summary>
        /// The inspector slider keeps this within 0 to 1.
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float                probMinerRandomPos;
        /// <summary>
        /// Min and max room counts are drawn side by side; nothing here checks that min does not
        /// exceed max.
        /// </summary>
        [HorizontalGroup("MinMaxRoomCount")]
        public int                  minRoomCount;
        [HorizontalGroup("MinMaxRoomCount")]
        public int                  maxRoomCount;

        [HorizontalGroup("MinMaxChestRoomCount")]
        public int                  minChestRoomCount;
        [HorizontalGroup("MinMaxChestRoomCount")]
        public int                  maxChestRoomCount;

        /// <summary>
        /// The defaults of 5 initial and 200 maximum miners apply to newly created assets; values
        /// saved on an asset replace them.
        /// </summary>
        [HorizontalGroup("Floor Miners")]
        public int                  initialMiners = 5;
        [HorizontalGroup("Floor Miners")]
        public int                  maxMiners = 200;

        public int                  minPathLength = 5;
        
        [Header("Background")]
        public List<Sprite>         roomBackground;
        public List<Sprite>         roomBackgroundWall;

        public Material             backgroundMaterial;
        public Material             backgroundWallMaterial;

        [Header("Door Params")]
        public RuntimeAnimatorController
                                    basicDoorAnimator;
        public bool                 disableDoorColliderOnClose;

        [Header("References")]
        public bool                 hasBoss;
        public List<BreakableObjectSkin>
                                    skeletonBreakableSkins;

        /// <summary>
        /// Boundaries and closed doors default to the same tag, but closed doors use a different
        /// layer.
        /// </summary>
        public string               boundariesTag = "LevelBoundary";
        public string               boundariesLayer = "LevelBoundary";
        public string               closedDoorTag = "LevelBoundary";
        public string               closedDoorLayer = "EnemyBoundary";

        [Header("Holes")]
        [InlineEditor(InlineEditorObjectFieldModes.Foldout)]
        public DungeonGenerationHoleData
                                    holeData;

        [Header("Lights")]
        [InlineEditor(InlineEditorObjectFieldModes.Foldout)]
        public DungeonGenerationLightData
                                    lightData;

        [Header("Details")]
        [InlineEditor(InlineEditorObjectFieldModes.Foldout)]
        public DetailsPrefabRegister 
                                    detailData;
    }
}
