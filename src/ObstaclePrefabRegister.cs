/*
 * Loads obstacle prefabs from per-culture dungeon bundles and a dungeon_common bundle, keeping the
 * handles in static fields of its own. LoadBundle and LoadCommonBundle start asynchronous loads
 * and yield the handles. The Get methods then read prefabs from
 * DungeonGeneration/Obstacles/<culture> paths in those bundles. The by-name lookups fall back to
 * DLC bundles in the DUNGEON category. The unload methods release bundles but leave the handles in
 * their fields.
 */
using System.Collections;
using System.Collections.Generic;
using EvsaLin;
using EvsaLin.Platforms;
using EvsaLin.Resources;
using UnityEngine;

public class ObstaclePrefabRegister
{
    private static BundleHandle[] _cultureBundles = new BundleHandle[6];
    private static BundleHandle _commonBundle = default;

    /// <summary>
    /// Tech maps to dungeon_tesla. Each requested handle is stored in its culture's slot, and then
    /// all six slots are yielded in order.
    /// </summary>
    public static IEnumerator LoadBundle(params ItemMaster.Culture[] cultures)
    {
        for (int cultureCount = 0; cultureCount < cultures.Length; cultureCount++)
        {
            int cultureIndex = (int)cultures[cultureCount];
            BundleHandle bundle = null;
            if (cultureIndex < _cultureBundles.Length)
            {
                switch (cultures[cultureCount])
                {
                    case ItemMaster.Culture.Golem:
                        bundle = ResourceController.GetBundle("dungeon_golem");
                        break;
                    case ItemMaster.Culture.Forest:
                        bundle = ResourceController.GetBundle("dungeon_forest");
                        break;
                    case ItemMaster.Culture.Desert:
                        bundle = ResourceController.GetBundle("dungeon_desert");
                        break;
                    case ItemMaster.Culture.Tech:
                        bundle = ResourceController.GetBundle("dungeon_tesla");
                        break;
                }
                bundle.LoadBundleAsync();
                _cultureBundles[cultureIndex] = bundle;
            }
        }
        for (int i = 0; i < _cultureBundles.Length; i++)
            yield return _cultureBundles[i];
    }

    public static IEnumerator LoadCommonBundle()
    {
        _commonBundle = ResourceController.GetBundle("dungeon_common");
        _commonBundle.LoadBundleAsync();
        yield return _commonBundle;
    }

    public static void UnloadBundles(bool unloadAssets = false)
    {
        // The common handle is used without a check here, so LoadCommonBundle is expected to have
        // run. Culture bundles are unloaded only if they loaded successfully.
        _commonBundle.UnloadBundle(unloadAssets);
        for (int i = 0; i < _cultureBundles.Length; i++)
        {
            if (_cultureBundles[i] != default && _cultureBundles[i].loadingSucess)
            {
                _cultureBundles[i].UnloadBundle(unloadAssets);
            }
        }
    }

    public static void UnloadBundlesExcept(bool unloadAssets = false, params ItemMaster.Culture[] cultures)
    {
        // Logs the call with its culture list before unloading, for example
        // ObstaclePrefabRegister.UnloadBundlesExcept(False, [Forest]).
        Debug.LogFormat("ObstaclePrefabRegister.UnloadBundlesExcept({0}, [{1}])", unloadAssets, string.Join(", ", System.Array.ConvertAll(cultures, x => x.ToString())));
        for (int i = 0; i < _cultureBundles.Length; i++)
        {
            // A slot is unloaded only when none of the given cultures maps to its index and its
            // bundle loaded successfully.
            if (System.Array.FindIndex(cultures, x => i == (int)x) == -1 && _cultureBundles[i] != default && _cultureBundles[i].loadingSucess)
            {
                _cultureBundles[i].UnloadBundle(unloadAssets);
            }
        }
    }

    public static GameObject[] GetObstacles(ItemMaster.Culture culture)
    {
        // The path uses the enum name, so Tech reads DungeonGeneration/Obstacles/Tech from its
        // slot.
        return _cultureBundles[(int)culture].LoadAllAssetsContaining<GameObject>($"DungeonGeneration/Obstacles/{culture.ToString()}");
    }

    public static GameObject[] GetCommonObstacles()
    {
        return _commonBundle.LoadAllAssetsContaining<GameObject>($"DungeonGeneration/Obstacles/Common");
    }

    /// <summary>
    /// Tries the culture's own bundle first, then each DLC bundle with the same path. It returns
    /// the first match, or null if none is found.
    /// </summary>
    public static GameObject GetObstacleByName(ItemMaster.Culture culture, string name)
    {
        GameObject go = default;
        string folder = $"DungeonGeneration/Obstacles/{culture.ToString()}/{name}";

        if (!go)
        {
            int index = (int)culture;
            if (index < _cultureBundles.Length)
            {
                go = _cultureBundles[index].LoadAssetContaining<GameObject>(folder);
            }
        }

        if (!go)
        {
            DLCHandle[] dls = Platform.DLC.GetByCategory("DUNGEON");
            for (int i = 0; i < dls.Length && go == null; i++)
                go = AssetBundleUtils.LoadAssetContaining<GameObject>(dls[i].bundle, folder);
        }
        return go;
    }

    /// <summary>
    /// Runs the same two-step search for the Common folder, starting with the common bundle.
    /// </summary>
    public static GameObject GetCommonObstacleByName(string name)
    {
        GameObject go = default;
        string folder = $"DungeonGeneration/Obstacles/Common/{name}";

        if (!go)
        {
            go = _commonBundle.LoadAssetContaining<GameObject>(folder);
        }

        if (!go)
        {
            DLCHandle[] dls = Platform.DLC.GetByCategory("DUNGEON");
            for (int i = 0; i < dls.Length && go == null; i++)
                go = AssetBundleUtils.LoadAssetContaining<GameObject>(dls[i].bundle, folder);
        }
        return go;
    }
}
