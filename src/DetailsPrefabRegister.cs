/*
 * Caches per-culture, per-level detail asset sets that are read from asset bundles. LoadBundle
 * starts asynchronous loads for the requested cultures and keeps their handles in a shared
 * six-slot array. LoadDetails then reads the detail asset for a culture and level from that
 * culture's slot, falls back to DLC bundles in the DUNGEON category, and stores each hit in a
 * nested dictionary. Every Get…ByCulture accessor goes through LoadDetails and returns an empty
 * list when no asset is found. The unload methods release successfully loaded bundles and, when
 * asked, empty the cache first.
 */
using EvsaLin;
using EvsaLin.Platforms;
using EvsaLin.Resources;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Scriptables/DungeonGeneration/Details")]
public class DetailsPrefabRegister : ScriptableObject
{
    /// <summary>
    /// Two-level cache keyed by culture, then by level. Only LoadDetails fills it, and only with
    /// assets that were actually found. An unload called with unloadAssets set empties it.
    /// </summary>
    private static Dictionary<ItemMaster.Culture, Dictionary<int, DetailsPrefabRegister>> _details = new Dictionary<ItemMaster.Culture, Dictionary<int, DetailsPrefabRegister>>();
    /// <summary>
    /// One slot per culture, indexed by the culture's integer value. A culture whose value is 6 or
    /// more is never stored. LoadDetails reads a culture's detail assets from its slot.
    /// </summary>
    private static BundleHandle[] _cultureBundles = new BundleHandle[6];

    public List<GameObject> wallDetails;
    public List<GameObject> particlesDetails;
    public List<GameObject> creatureDetails;
    public List<Sprite> middleLayerDetails;
    public List<GameObject> breakableDetails;
    public List<Sprite> lowerLayerDetails;
    public List<Sprite> lowerGenerationProbabilityImages;
    public List<Sprite> lower2LayerDetails;
    public List<Sprite> lower2GenerationProbabilityImages;

    /// <summary>
    /// Starts an asynchronous load for each requested culture and stores the handle in the
    /// culture's slot. Afterwards it yields all six slots in order, including slots filled by
    /// earlier calls or still empty. Tech maps to the dungeon_tesla bundle.
    /// </summary>
    public static IEnumerator LoadBundle(params ItemMaster.Culture[] cultures)
    {
        for (int i = 0; i < cultures.Length; ++i)
        {
            int index = (int)cultures[i];
            BundleHandle bundle = null;
            if (index < _cultureBundles.Length)
            {
                switch (cultures[i])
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
                _cultureBundles[index] = bundle;
            }
        }
        for (int i = 0; i < _cultureBundles.Length; i++)
            yield return _cultureBundles[i];
    }

    public static void UnloadBundles(bool unloadAssets = false)
    {
        // Clearing the cache first makes the next LoadDetails read from bundles again instead of
        // returning assets cached before the unload.
        if (unloadAssets)
            _details.Clear();

        for (int i = 0; i < _cultureBundles.Length; i++)
        {
            // Only handles whose load succeeded are unloaded and cleared. A handle whose load
            // failed stays in its slot.
            if (_cultureBundles[i] != default && _cultureBundles[i].loadingSucess)
            {
                _cultureBundles[i].UnloadBundle(unloadAssets);
                _cultureBundles[i] = default;
            }
        }
    }

    public static void UnloadBundlesExcept(bool unloadAssets = false, params ItemMaster.Culture[] cultures)
    {
        if (unloadAssets)
            _details.Clear();

        for (int i = 0; i < _cultureBundles.Length; i++)
        {
            // FindIndex returns -1 when slot i matches none of the given cultures. For example,
            // passing Forest keeps the Forest bundle and unloads every other bundle that loaded
            // successfully. Unlike UnloadBundles, the handle stays in its slot afterwards.
            if (System.Array.FindIndex(cultures, x => i == (int)x) == -1 && _cultureBundles[i] != default && _cultureBundles[i].loadingSucess)
            {
                _cultureBundles[i].UnloadBundle(unloadAssets);
            }
        }
    }

    public static DetailsPrefabRegister LoadDetails(ItemMaster.Culture culture, int level)
    {
        // Creates the per-culture level map the first time a culture is requested, so the later
        // Add has a map to write into.
        if (!_details.TryGetValue(culture, out Dictionary<int, DetailsPrefabRegister> details)) 
        {
            details = new Dictionary<int, DetailsPrefabRegister>();
            _details.Add(culture, details);
        }

        if (!details.TryGetValue(level, out DetailsPrefabRegister levelDetails))
        {
            string detailsName = string.Empty;
            if (!levelDetails)
            {
                int cultureIndex = (int)culture;
                if (cultureIndex < _cultureBundles.Length)
                {
                    // The bundle path uses the enum name twice. For example, Golem at level 2
                    // gives DungeonGeneration/Details/Golem/GolemDetails2, which is read from the
                    // culture's loaded slot.
                    detailsName = $"DungeonGeneration/Details/{culture.ToString()}/{culture.ToString()}Details{level.ToString()}";
                    levelDetails = _cultureBundles[cultureIndex].LoadAssetContaining<DetailsPrefabRegister>(detailsName);
                }
            }

            // Unity's object test also treats a destroyed asset as missing. The fallback searches
            // DUNGEON DLC bundles for the short name, for example GolemDetails2, and the loop
            // stops at the first bundle that has it.
            if (!levelDetails)
            {
                detailsName = $"{culture}Details{level}";
                DLCHandle[] dls = Platform.DLC.GetByCategory("DUNGEON");
                for (int i = 0; i < dls.Length && levelDetails == null; i++)
                    levelDetails = AssetBundleUtils.LoadAssetContaining<DetailsPrefabRegister>(dls[i].bundle, detailsName);
            }


            // Only hits are cached, so a level with no asset is searched again on every call.
            if (levelDetails)
                details.Add(level, levelDetails);
        }
        return levelDetails;
    }

    /// <summary>
    /// Each accessor resolves the asset through LoadDetails and returns the asset's own list field,
    /// so editing the result changes the cached asset. When no asset exists, a new empty list is
    /// returned.
    /// </summary>
    public static List<GameObject> GetBreakableDetailsByCulture(ItemMaster.Culture culture, int level)
    {
        var details = LoadDetails(culture, level);
        return details != null ? details.breakableDetails : new List<GameObject>();
    }

    public static List<Sprite> GetLower1GenerationProbabilitiesByCulture(ItemMaster.Culture culture, int level)
    {
        var details = LoadDetails(culture, level);
        return details != null ? details.lowerGenerationProbabilityImages : new List<Sprite>();
    }

    public static List<Sprite> GetLower2GenerationProbabilitiesByCulture(ItemMaster.Culture culture, int level)
    {
        var details = LoadDetails(culture, level);
        return details != null ? details.lower2GenerationProbabilityImages : new List<Sprite>();
    }

    public static List<GameObject> GetCreatureDetailsByCulture(ItemMaster.Culture culture, int level)
    {
        var details = LoadDetails(culture, level);
        return details != null ? details.creatureDetails : new List<GameObject>();
    }

    public static List<GameObject> GetParticleDetailsByCulture(ItemMaster.Culture culture, int level)
    {
        var details = LoadDetails(culture, level);
        return details != null ? details.particlesDetails : new List<GameObject>();
    }

    public static List<GameObject> GetWallDetailsByCulture(ItemMaster.Culture culture, int level)
    {
        var details = LoadDetails(culture, level);
        return details != null ? details.wallDetails : new List<GameObject>();
    }

    public static List<Sprite> GetLowerLayerDetailsByCulture(ItemMaster.Culture culture, int level)
    {
        var details = LoadDetails(culture, level);
        return details != null ? details.lowerLayerDetails : new List<Sprite>();
    }

    public static List<Sprite> GetLower2LayerDetailsByCulture(ItemMaster.Culture culture, int level)
    {
        var details = LoadDetails(culture, level);
        return details != null ? details.lower2LayerDetails : new List<Sprite>();
    }

    public static List<Sprite> GetMiddleLayerDetailsByCulture(ItemMaster.Culture culture, int level)
    {
        var details = LoadDetails(culture, level);
        return details != null ? details.middleLayerDetails : new List<Sprite>();
    }
}
