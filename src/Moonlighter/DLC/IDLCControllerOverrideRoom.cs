namespace Moonlighter.DLC
{
    /// <summary>
    /// A DLC controller that may replace a dungeon room of the base database by name; null keeps
    /// the base room.
    /// </summary>
    public interface IDLCControllerOverrideRoom
    {
        DungeonRoomInfo GetOverridenRoomInfo(ItemMaster.Culture roomCulture, string roomName, int roomLevel);
    }
}
