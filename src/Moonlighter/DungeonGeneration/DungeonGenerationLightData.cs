/*
 * Sprite lists for floor lights and shadows, plus the material used for the shadows.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Moonlighter.DungeonGeneration
{
    [CreateAssetMenu(menuName = "Moonlighter/DungeonGeneration/LightData")]
    public class DungeonGenerationLightData : ScriptableObject
    {
        [Header("Lights")]
        public List<Sprite> lights;
        public List<Sprite> shadows;
        public Material     shadowsMaterial;
    }
}
