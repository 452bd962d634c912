using System.Collections.Generic;
using UnityEngine;

namespace Moonlighter.DungeonGeneration
{
    /// <summary>
    /// Normal room pool, filled from JSON and indexed by culture and floor.
    /// </summary>
    [CreateAssetMenu(menuName = "Moonlighter/DungeonGeneration/RoomDatabase")]
    public class DungeonRoomDatabase : ScriptableObject
    {
        public List<DungeonRoomInfo>                    rooms;

        private Dictionary<ItemMaster.Culture, List<List<DungeonRoomInfo>>> 
                                                        _roomsByLevelCulture;

        /// <summary>
        /// Overwrites the serialized rooms from JSON and then rebuilds the index;
        /// GetRoomsByCultureAndLevel fails until this has run.
        /// </summary>
        public void ReadFromString(string json)
        {
            JsonUtility.FromJsonOverwrite(json, this);

            _roomsByLevelCulture = new Dictionary<ItemMaster.Culture, List<List<DungeonRoomInfo>>>();
            for (var i = 0; i < rooms.Count; i++)
            {
                var roomInfo = rooms[i];

                if (!_roomsByLevelCulture.ContainsKey(roomInfo.culture))
                    _roomsByLevelCulture[roomInfo.culture] = new List<List<DungeonRoomInfo>>();

                // Grows the per-culture list so index floors.y exists; a room spanning floors 2 to
                // 4 is added to slots 2, 3 and 4.
                while (_roomsByLevelCulture[roomInfo.culture].Count <= roomInfo.floors.y)
                    _roomsByLevelCulture[roomInfo.culture].Add(new List<DungeonRoomInfo>());

                for (var j = roomInfo.floors.y; j >= roomInfo.floors.x; j--)
                    _roomsByLevelCulture[roomInfo.culture][j].Add(roomInfo);
            }
        }

        public List<DungeonRoomInfo> GetRoomsByCultureAndLevel(ItemMaster.Culture culture, int level)
        {
            List<List<DungeonRoomInfo>> rooms = null;
            if(_roomsByLevelCulture.TryGetValue(culture, out rooms))
            {
                // Slots are looked up at level + 1, so level 0 reads slot 1. Returns null for an
                // unknown culture or a level past the last slot.
                var levelIt = level + 1;
                if (levelIt < rooms.Count)
                    return rooms[levelIt];
            }

            return null;
        }
    }
}
