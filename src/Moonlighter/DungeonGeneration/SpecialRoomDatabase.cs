/*
 * Holds the special rooms read from JSON text; ReadFromString overwrites the list from that text.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Moonlighter.DungeonGeneration
{
    [CreateAssetMenu(menuName = "Moonlighter/DungeonGeneration/SpecialRoomDatabase")]
    public class SpecialRoomDatabase : ScriptableObject
    {
        public List<DungeonRoomInfo>                    specialRooms;

        public DungeonRoomInfo this[string name] 
        {
            // Returns the first room whose name matches, or null when none does.
            get { return specialRooms.Find(x => x.name == name);}
        }   

        public void ReadFromString(string json)
        {
            JsonUtility.FromJsonOverwrite(json, this);
        }
    }
}
