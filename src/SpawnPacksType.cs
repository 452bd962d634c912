/// <summary>
/// What a DungeonSpawn places, which decides the register its prefab is looked up in.
/// </summary>
public enum SpawnPacksType
{
    Obstacles,
    Enemies,
    Chests
}
