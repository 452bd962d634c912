using System.Collections;

namespace Moonlighter.DungeonGeneration
{
    /// <summary>
    /// Rebuilds a dungeon floor from its save data, as a coroutine.
    /// </summary>
    public interface ISavedDungeonGenerator
    {
        IEnumerator GenerateDungeon(DungeonSaveInfo saveInfo);
    }
}
