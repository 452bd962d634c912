/*
 * Keeps the set of generated cave rooms and lets generation steps tag rooms with string ids and
 * query them afterwards. Rooms enter through AddRoom, which puts them in both the full list and
 * the not-marked list. MarkRoomAs files a room under an id and drops it from the not-marked list,
 * so later queries can pick only rooms not yet claimed. Lookups by id, by filter, and the
 * Manhattan distance from a room to the nearest tagged room all read the same collections, so Init
 * must run first to create them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Moonlighter.DungeonGeneration
{
    [Serializable]
    public class DungeonRoomRegistry
    {

        private List<CaveRoom> _caveRooms;
        private List<CaveRoom> _notMarkedCaveRooms;

        private Dictionary<int, List<CaveRoom>> roomsByConnections;
        private Dictionary<string, List<CaveRoom>> _roomsById;
        private Dictionary<string, int[]> _distanceToId;

        /// <summary>
        /// Must run before any other member, since every collection starts null; calling it again
        /// discards all rooms and marks.
        /// </summary>
        public void Init()
        {
            _caveRooms = new List<CaveRoom>();
            _notMarkedCaveRooms = new List<CaveRoom>();
            _distanceToId = new Dictionary<string, int[]>();
            roomsByConnections = new Dictionary<int, List<CaveRoom>>();
            _roomsById = new Dictionary<string, List<CaveRoom>>();
        }

        /// <summary>
        /// A room can be filed under several ids, and marking it twice under the same id adds it
        /// twice to that list.
        /// </summary>
        public void MarkRoomAs(CaveRoom caveRoom, string id)
        {
            if (!_roomsById.ContainsKey(id))
            {
                _roomsById.Add(id, new List<CaveRoom>());
            }
            _roomsById[id].Add(caveRoom);
            // Removing the room here is what keeps GetNotMarkedRooms from returning rooms already
            // given a role.
            _notMarkedCaveRooms.Remove(caveRoom);
        }

        /// <summary>
        /// When a room is under several ids, the first one met in dictionary enumeration order is
        /// returned; an unmarked room yields an empty string.
        /// </summary>
        public string GetRoomId(CaveRoom caveRoom)
        {
            foreach (var key in _roomsById.Keys)
            {
                if (_roomsById[key].Contains(caveRoom))
                {
                    return key;
                }
            }

            return string.Empty;
        }

        public bool IsRoomMarkedAs(CaveRoom caveRoom, string id)
        {
            return _roomsById.ContainsKey(id) && _roomsById[id].Contains(caveRoom);
        }

        public bool IsRoomMarked(CaveRoom caveRoom)
        {
            foreach (var key in _roomsById.Keys)
            {
                if (_roomsById[key].Contains(caveRoom))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null both for an unknown id and for an id whose list is empty.
        /// </summary>
        public CaveRoom GetFirstRoomMarkedAs(string id)
        {
            if (_roomsById.ContainsKey(id))
            {
                var caveRooms = _roomsById[id];
                if (caveRooms.Count > 0)
                {
                    return _roomsById[id][0];
                }
            }

            return null;
        }


        public void AddRoom(CaveRoom room)
        {
            _caveRooms.AddUnique(room);
            _notMarkedCaveRooms.AddUnique(room);
        }

        /// <summary>
        /// FindAll builds a new list, so callers can change the result without touching the
        /// registry; the unfiltered overloads copy explicitly for the same effect.
        /// </summary>
        public List<CaveRoom> GetRooms(Predicate<CaveRoom> filter)
        {
            return _caveRooms.FindAll(filter);
        }

        public List<CaveRoom> GetRooms()
        {
            return new List<CaveRoom>(_caveRooms);
        }

        public List<CaveRoom> GetNotMarkedRooms(Predicate<CaveRoom> filter)
        {
            return _notMarkedCaveRooms.FindAll(filter);
        }

        public List<CaveRoom> GetNotMarkedRooms()
        {
            return new List<CaveRoom>(_notMarkedCaveRooms);
        }

        /// <summary>
        /// Uses the dictionary indexer, so a connection count with no entry throws
        /// KeyNotFoundException rather than giving an empty list.
        /// </summary>
        public List<CaveRoom> GetRoomsByConnections(int desiredConnections)
        {
            return roomsByConnections[desiredConnections];
        }

        public List<CaveRoom> GetRoomsByConnections(int desiredConnections, Predicate<CaveRoom> filter)
        {
            return roomsByConnections[desiredConnections].FindAll(filter);
        }

        /// <summary>
        /// Positions are truncated to integers before measuring, and a null or empty id list means
        /// every id. With no matching marked room the result stays int.MaxValue. Example: a room at
        /// (2.7, 1) becomes (2, 1); a marked room at (-1, 4) gives 3 + 3 = 6.
        /// </summary>
        public int GetMinLinearDistanceTo(CaveRoom caveRoom, params string[] ids)
        {
            Vector2Int thisCaveRoomPosition = new Vector2Int((int)caveRoom.position.x, (int)caveRoom.position.y);
            int min = int.MaxValue;
            if (ids == null || ids.Length == 0)
            {
                ids = new string[_roomsById.Keys.Count];
                _roomsById.Keys.CopyTo(ids, 0);
            }

            for (int i = 0; i < ids.Length; i++)
            {
                if (_roomsById.TryGetValue(ids[i], out var rooms))
                {
                    for (int r = 0; r < rooms.Count; r++)
                    {
                        var caveRoomMarked = rooms[r];
                        Vector2Int caveRoomMarkedPosition = new Vector2Int((int)caveRoomMarked.position.x, (int)caveRoomMarked.position.y);
                        int distance = Distance(thisCaveRoomPosition.x, thisCaveRoomPosition.y, caveRoomMarkedPosition.x, caveRoomMarkedPosition.y);
                        min = Min(min, distance);
                    }
                }
            }

            return min;
        }

        /// <summary>
        /// Manhattan distance: the sum of the absolute x and y differences.
        /// </summary>
        private int Distance(int x1, int y1, int x2, int y2)
        {
            return Abs(Abs(x1 - x2) + Abs(y1 - y2));
        }

        private int Abs(int v)
        {
            if (v < 0)
                return -v;
            return v;
        }

        private int Min(params int[] values)
        {
            int min = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] < min)
                {
                    min = values[i];
                }
            }

            return min;
        }
    }
}
