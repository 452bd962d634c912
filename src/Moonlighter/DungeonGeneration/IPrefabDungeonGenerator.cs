using System.Collections;
using UnityEngine;

namespace Moonlighter.DungeonGeneration
{
    /// <summary>
    /// Builds a dungeon floor from a prebuilt dungeon prefab, as a coroutine.
    /// </summary>
    public interface IPrefabDungeonGenerator
    {
        IEnumerator GenerateDungeon(GameObject prefab);
    }
}
