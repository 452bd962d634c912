/*
 * Serializable spawn data. A DungeonSpawn resolves its prefab by name from a registry chosen by
 * SpawnPacksType and pairs it with a random spawn point. DungeonSpawnPack returns one such
 * selection per entry, in list order. DungeonSpawSelection.Spawn then instantiates the prefab
 * under its point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DungeonSpawSelection
{
    public GameObject prefab;

    public Transform spawnPoint;

    public GameObject Spawn()
    {
        // A point that already has a child is treated as occupied; nothing is instantiated and
        // null is returned.
        if (spawnPoint.childCount == 0)
        {
            GameObject gameObject = UnityEngine.Object.Instantiate(prefab);
            gameObject.transform.parent = spawnPoint;
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.localRotation = Quaternion.identity;
            gameObject.transform.localScale = Vector3.one;
            return gameObject;
        }
        UnityEngine.Debug.Log("Spawner " + spawnPoint.name + " has already something spawned");
        return null;
    }
}
[Serializable]
public class DungeonSpawn
{
    public string prefabName;

    public List<Transform> spawnPoints;

    public DungeonSpawSelection Select(ItemMaster.Culture culture, SpawnPacksType type)
    {
        GameObject gameObject = null;
        switch (type)
        {
            case SpawnPacksType.Obstacles:
                gameObject = ObstaclePrefabRegister.GetObstacleByName(culture, prefabName);
                // Obstacles fall back to the common set when the culture has no match; other types
                // have no fallback.
                if (!gameObject)
                {
                    gameObject = ObstaclePrefabRegister.GetCommonObstacleByName(prefabName);
                }

                break;
            case SpawnPacksType.Enemies:
                gameObject = EnemiesPrefabRegister.GetEnemyByName(culture, prefabName);
                break;
            case SpawnPacksType.Chests:
                gameObject = PrefabRegister.Instance.GetPrefabByName(prefabName);
                break;
        }

        // A selection is returned even when the lookup fails, with both prefab and spawnPoint
        // null, so callers need to check before calling Spawn.
        DungeonSpawSelection dungeonSpawSelection = new DungeonSpawSelection();
        if (gameObject != null)
        {
            dungeonSpawSelection.prefab = gameObject;
            dungeonSpawSelection.spawnPoint = spawnPoints.GetRandom();
        }
        else
        {
            UnityEngine.Debug.LogError("Prefab with name " + prefabName + " not found for culture " + culture);
        }

        return dungeonSpawSelection;
    }
}
[Serializable]
public class DungeonSpawnPack
{
    [SerializeField] public List<DungeonSpawn> packs;

    public List<DungeonSpawSelection> Select(ItemMaster.Culture culture, SpawnPacksType type)
    {
        List<DungeonSpawSelection> list = new List<DungeonSpawSelection>();
        foreach (DungeonSpawn pack in packs)
        {
            list.Add(pack.Select(culture, type));
        }

        return list;
    }
}
