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

        /// <summary>
        /// Names of the rooms that take the exit room's place with a miniboss: the plain one on the
        /// first floor, the corrupted one on the second. They are read from the rooms file with the
        /// rooms, and an empty name means no miniboss.
        /// </summary>
        public string                                   GolemMinibossRoomName;
        public string                                   ForestMinibossRoomName;
        public string                                   DesertMinibossRoomName;
        public string                                   TeslaMinibossRoomName;
        public string                                   CorruptedGolemMinibossRoomName;
        public string                                   CorruptedForestMinibossRoomName;
        public string                                   CorruptedDesertMinibossRoomName;
        public string                                   CorruptedTeslaMinibossRoomName;

        /// <summary>
        /// Room prefab that every room of a base-game floor is built from; set on the asset.
        /// </summary>
        public GameObject                               dungeonRoomPrefab;

        /// <summary>
        /// Base-game special rooms, taken from the special rooms file by LoadFromJSON.
        /// </summary>
        public DungeonRoomInfo initRoomInfo { get; private set; }
        public DungeonRoomInfo healingRoomInfo { get; private set; }
        public DungeonRoomInfo campRoomInfo { get; private set; }
        public DungeonRoomInfo waveRoomInfo { get; private set; }
        public DungeonRoomInfo sendToHomeRoomInfo { get; private set; }
        public DungeonRoomInfo wandererNestRoomInfo { get; private set; }
        public DungeonRoomInfo abandonedItemsRoomInfo { get; private set; }

        /// <summary>
        /// The rooms file's content as the base-game generator reads it (its rooms and miniboss
        /// names), which is this asset's own fields.
        /// </summary>
        public DungeonRoomDatabase database
        {
            get { return this; }
        }

        private const string                            roomsFile = "rooms";
        private const string                            specialRoomsFile = "specialRooms";

        private List<DungeonRoomInfo>                   _specialRooms = new List<DungeonRoomInfo>();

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

        /// <summary>
        /// Reads the rooms and the special rooms from their files in Resources again, so every
        /// floor starts from fresh room infos (weights and cultures as the files hold them).
        /// </summary>
        public void LoadFromJSON()
        {
            ReadFromString(Resources.Load<TextAsset>(roomsFile).text);

            SpecialRoomDatabase specialRoomDatabase = CreateInstance<SpecialRoomDatabase>();
            specialRoomDatabase.ReadFromString(Resources.Load<TextAsset>(specialRoomsFile).text);
            _specialRooms = specialRoomDatabase.specialRooms ?? new List<DungeonRoomInfo>();

            initRoomInfo = specialRoomDatabase["INITIAL"];
            healingRoomInfo = specialRoomDatabase["ONSEN"];
            campRoomInfo = specialRoomDatabase["CRAZY_PETE"];
            waveRoomInfo = specialRoomDatabase["WAVES"];
            sendToHomeRoomInfo = specialRoomDatabase["DUNGEON_TO_HOME"];
            wandererNestRoomInfo = specialRoomDatabase["WANDERER_NEST"];
            abandonedItemsRoomInfo = specialRoomDatabase["ABANDONED_ITEMS"];
            Destroy(specialRoomDatabase);
        }

        /// <summary>
        /// The common rooms of a floor: its rooms without the timed and the chest rooms.
        /// </summary>
        public List<DungeonRoomInfo> GetRoomsByCulture(ItemMaster.Culture culture, int level)
        {
            return GetRoomsOfLevel(culture, level).FindAll(x => !x.isTimedRoom && !HasChestTile(x));
        }

        public List<DungeonRoomInfo> GetTimedChestRoomsByCulture(ItemMaster.Culture culture, int level)
        {
            return GetRoomsOfLevel(culture, level).FindAll(x => x.isTimedRoom);
        }

        public List<DungeonRoomInfo> GetChestRoomsByCulture(ItemMaster.Culture culture, int level)
        {
            return GetRoomsOfLevel(culture, level).FindAll(x => HasChestTile(x));
        }

        /// <summary>
        /// Rooms that can break into a floor of this culture as its corrupted room: the common rooms
        /// of the other base-game cultures, from any floor, each once.
        /// </summary>
        public List<DungeonRoomInfo> GetCorruptedRooms(ItemMaster.Culture culture)
        {
            List<DungeonRoomInfo> corruptedRooms = new List<DungeonRoomInfo>();
            foreach (var roomsByLevel in _roomsByLevelCulture)
            {
                if (roomsByLevel.Key == culture || roomsByLevel.Key < ItemMaster.Culture.Golem || roomsByLevel.Key > ItemMaster.Culture.Tech)
                    continue;

                // Slot 0 holds the rooms of no floor, which are never placed.
                for (int i = 1; i < roomsByLevel.Value.Count; i++)
                    corruptedRooms.AddRange(roomsByLevel.Value[i].FindAll(x => !x.isTimedRoom && !HasChestTile(x) && !corruptedRooms.Contains(x)));
            }
            return corruptedRooms;
        }

        /// <summary>
        /// The culture's own special room, named SPECIAL_ and the culture in capitals (for example
        /// SPECIAL_GOLEM), or null when the special rooms file has none.
        /// </summary>
        public DungeonRoomInfo GetSpecialDungeonRoom(ItemMaster.Culture culture)
        {
            string roomName = "SPECIAL_" + culture.ToString().ToUpperInvariant();
            return _specialRooms.Find(x => x.name == roomName);
        }

        /// <summary>
        /// A room of a saved floor: the room of that culture and name, else the special room of
        /// that name, whose culture the generator has set to the floor's.
        /// </summary>
        public DungeonRoomInfo GetRoomByName(ItemMaster.Culture culture, string roomName)
        {
            DungeonRoomInfo room = rooms.Find(x => x.culture == culture && x.name == roomName);
            if (room == null)
                room = _specialRooms.Find(x => x.culture == culture && x.name == roomName);
            return room;
        }

        List<DungeonRoomInfo> GetRoomsOfLevel(ItemMaster.Culture culture, int level)
        {
            List<DungeonRoomInfo> levelRooms = GetRoomsByCultureAndLevel(culture, level);
            return levelRooms != null ? new List<DungeonRoomInfo>(levelRooms) : new List<DungeonRoomInfo>();
        }

        static bool HasChestTile(DungeonRoomInfo room)
        {
            return room.obstaclesSpawnPacks.Count > 0 && room.obstaclesSpawnPacks[0].spawns.FindIndex(y => y.tile == DungeonRoomInfo.DungeonTile.Chest) > -1;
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
