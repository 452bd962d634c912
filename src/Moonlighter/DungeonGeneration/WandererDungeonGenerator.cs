/*
 * Subclasses DungeonGenerator without adding or overriding anything.
 */
using UnityEngine;

namespace Moonlighter.DungeonGeneration
{
    public class WandererDungeonGenerator : DungeonGenerator
    {
    }
}
