/*
 * Asset types holding three result sprites for a dungeon. The subclasses add no fields; each one
 * gives a separate create-menu entry and a distinct type that code can test.
 */
using UnityEngine;
using I2.Loc;

public class DungeonData : ScriptableObject
{
    public Sprite resultBaseReason;
    public Sprite resultBaseChests;
    public Sprite resultBaseEnemies;
}

[CreateAssetMenu(menuName = "Scriptables/Dungeon Data/Common")]
public class CommonDungeonData : DungeonData
{
}

[CreateAssetMenu(menuName = "Scriptables/Dungeon Data/Desert")]
public class DesertDungeonData : DungeonData
{
}

[CreateAssetMenu(menuName = "Scriptables/Dungeon Data/Forest")]
public class ForestDungeonData : DungeonData
{
}

[CreateAssetMenu(menuName = "Scriptables/Dungeon Data/Golem")]
public class GolemDungeonData : DungeonData
{
}

[CreateAssetMenu(menuName = "Scriptables/Dungeon Data/Tesla")]
public class TeslaDungeonData : DungeonData
{
}

[CreateAssetMenu(menuName = "Scriptables/Dungeon Data/Uknown")]
public class UknownDungeonData : DungeonData
{
}
