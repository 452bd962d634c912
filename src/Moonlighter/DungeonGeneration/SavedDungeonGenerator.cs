/*
 * Coroutine generator that yields once and builds nothing from the given save information.
 */
using System.Collections;
using UnityEngine;

namespace Moonlighter.DungeonGeneration
{
    public class SavedDungeonGenerator : ISavedDungeonGenerator
    {
        public IEnumerator GenerateDungeon(DungeonSaveInfo saveInfo)
        {
            yield return null;
        }
    }
}
