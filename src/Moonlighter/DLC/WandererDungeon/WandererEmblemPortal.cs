/*
 * Declares the Wanderer dungeon's emblem portal, adding nothing to EmblemPortal.
 */
namespace Moonlighter.DLC.WandererDungeon
{
    public class WandererEmblemPortal : EmblemPortal
    {
    }
}
