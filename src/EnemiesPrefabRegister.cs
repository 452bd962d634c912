/*
 * Loads enemy prefabs and sprite animations from per-culture asset bundles held in a static
 * six-slot array, plus one common bundle. LoadAllBundles or LoadBundle fill the culture slots, and
 * LoadCommonBundle sets the common handle. The lookups call into those handles directly, so the
 * bundles they touch need to be loaded first. Lookups search the culture's own bundle; Unknown and
 * Developer also search every loaded culture bundle and the common bundle's Unknown folder. The
 * by-name and animation lookups then fall back to DLC bundles in the DUNGEON category, while
 * GetEnemiesByCulture always adds the DLC results. GetHandleByCulture reuses a slot's handle or
 * fetches a new one for the four named cultures.
 */
using EvsaLin;
using EvsaLin.Platforms;
using EvsaLin.Resources;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class EnemiesPrefabRegister
{
    /// <summary>
    /// One slot per culture, indexed by the culture's integer value and filled by LoadBundle.
    /// Unloading does not clear these slots, so their handles stay in place and GetHandleByCulture
    /// returns them again.
    /// </summary>
    private static BundleHandle[] _cultureBundles = new BundleHandle[6];
    /// <summary>
    /// Set by LoadCommonBundle. GetPrefabByName, GetCommonEnemyAnimation and the Unknown and
    /// Developer lookups all read from it.
    /// </summary>
    private static BundleHandle _commonBundle = default;

    public static IEnumerator LoadAllBundles()
    {
        // Loads the four cultures that have their own enemy bundles by yielding LoadBundle's
        // enumerator.
        yield return LoadBundle(ItemMaster.Culture.Golem, ItemMaster.Culture.Forest, ItemMaster.Culture.Desert, ItemMaster.Culture.Tech);
    }

    public static IEnumerator LoadBundle(params ItemMaster.Culture[] cultures)
    {
        for (int cultureCount = 0; cultureCount < cultures.Length; cultureCount++)
        {
            int cultureIndex = (int)cultures[cultureCount];
            // GetHandleByCulture returns the existing handle when the slot is already filled, so a
            // repeat call runs LoadBundleAsync on the same handle. Cultures without a bundle come
            // back null and are skipped here.
            BundleHandle bundle = GetHandleByCulture(cultures[cultureCount]);
            if (bundle != null)
            {
                bundle.LoadBundleAsync();
                _cultureBundles[cultureIndex] = bundle;
            }
        }
        // Yields every slot in order, including slots loaded by earlier calls or left empty.
        for (int i = 0; i < _cultureBundles.Length; i++)
            yield return _cultureBundles[i];
    }

    /// <summary>
    /// Resolves a culture to a bundle handle without storing it. It returns the slot's handle when
    /// present, otherwise a new handle from ResourceController for the four named cultures. Any
    /// other culture, or an index of 6 or more, gives default. Tech maps to enemies_tesla.
    /// </summary>
    private static BundleHandle GetHandleByCulture(ItemMaster.Culture culture)
    {
        BundleHandle bundle = default;
        int cultureIndex = (int)culture;
        if (cultureIndex < _cultureBundles.Length)
        {
            if (_cultureBundles[cultureIndex] == default)
            {
                switch (culture)
                {
                    case ItemMaster.Culture.Golem:
                        bundle = ResourceController.GetBundle("enemies_golem");
                        break;
                    case ItemMaster.Culture.Forest:
                        bundle = ResourceController.GetBundle("enemies_forest");
                        break;
                    case ItemMaster.Culture.Desert:
                        bundle = ResourceController.GetBundle("enemies_desert");
                        break;
                    case ItemMaster.Culture.Tech:
                        bundle = ResourceController.GetBundle("enemies_tesla");
                        break;
                }
            } 
            else
            {
                bundle = _cultureBundles[cultureIndex];
            }
        }
        return bundle;
    }

    public static IEnumerator LoadCommonBundle()
    {
        // Replaces any previous common handle and starts loading it.
        _commonBundle = ResourceController.GetBundle("enemies_common");
        _commonBundle.LoadBundleAsync();
        yield return _commonBundle;
    }

    public static void UnloadBundles(bool unloadAssets = false)
    {
        // The common bundle is unloaded whenever it is set, whatever its loading state. Culture
        // bundles are unloaded only if they loaded successfully.
        if (_commonBundle != default)
            _commonBundle.UnloadBundle(unloadAssets);
        for (int i = 0; i < _cultureBundles.Length; i++)
        {
            if (_cultureBundles[i] != default && _cultureBundles[i].loadingSucess)
            {
                _cultureBundles[i].UnloadBundle(unloadAssets);
            }
        }
    }

    public static void UnloadBundlesExcept(bool unloadAssets = false, params ItemMaster.Culture[] culturesToSkip)
    {
        // Sorting puts the skip list in ascending enum order, so one counter can walk it in step
        // with the slot index. For example, two cultures passed in either order are matched one
        // after the other as the loop reaches their slots. Array.Sort works in place, so an array
        // passed in by the caller comes back sorted.
        System.Array.Sort(culturesToSkip);
        int skipCounter = 0;
        for (int i = 0; i < _cultureBundles.Length; i++)
        {
            if (skipCounter < culturesToSkip.Length && i == (int)culturesToSkip[skipCounter])
            {
                skipCounter++;
                continue;
            }
            if (_cultureBundles[i] != default && _cultureBundles[i].loadingSucess)
            {
                _cultureBundles[i].UnloadBundle(unloadAssets);
            }
        }
    }

    public static List<GameObject> GetEnemiesByCulture(ItemMaster.Culture culture)
    {
        // Builds a new list on each call. For the four named cultures the matching slot is read
        // without a null check. Tech's prefabs live under the Tesla folder.
        List<GameObject> prefabList = new List<GameObject>();
        switch (culture)
        {
            case ItemMaster.Culture.Golem:
                prefabList.AddRange(_cultureBundles[(int)ItemMaster.Culture.Golem].LoadAllAssetsContaining<GameObject>("Enemies/Golem"));
                break;
            case ItemMaster.Culture.Forest:
                prefabList.AddRange(_cultureBundles[(int)ItemMaster.Culture.Forest].LoadAllAssetsContaining<GameObject>("Enemies/Forest"));
                break;
            case ItemMaster.Culture.Desert:
                prefabList.AddRange(_cultureBundles[(int)ItemMaster.Culture.Desert].LoadAllAssetsContaining<GameObject>("Enemies/Desert"));
                break;
            case ItemMaster.Culture.Tech:
                prefabList.AddRange(_cultureBundles[(int)ItemMaster.Culture.Tech].LoadAllAssetsContaining<GameObject>("Enemies/Tesla"));
                break;
            // Unknown and Developer combine every loaded culture bundle with the Unknown folder of
            // the common bundle.
            case ItemMaster.Culture.Unknown:
            case ItemMaster.Culture.Developer:
                if (_cultureBundles[(int)ItemMaster.Culture.Golem] != null)
                    prefabList.AddRange(_cultureBundles[(int)ItemMaster.Culture.Golem].LoadAllAssetsContaining<GameObject>("Enemies/Golem"));
                if (_cultureBundles[(int)ItemMaster.Culture.Forest] != null)
                    prefabList.AddRange(_cultureBundles[(int)ItemMaster.Culture.Forest].LoadAllAssetsContaining<GameObject>("Enemies/Forest"));
                if (_cultureBundles[(int)ItemMaster.Culture.Desert] != null)
                    prefabList.AddRange(_cultureBundles[(int)ItemMaster.Culture.Desert].LoadAllAssetsContaining<GameObject>("Enemies/Desert"));
                if (_cultureBundles[(int)ItemMaster.Culture.Tech] != null)
                    prefabList.AddRange(_cultureBundles[(int)ItemMaster.Culture.Tech].LoadAllAssetsContaining<GameObject>("Enemies/Tesla"));
                prefabList.AddRange(_commonBundle.LoadAllAssetsContaining<GameObject>("Enemies/Unknown"));
                break;
        }

        // DLC results are appended for every culture using the enum name. So Tech searches
        // Enemies/Tech in DLC bundles while its own bundle uses Enemies/Tesla.
        string cultureName = $"Enemies/{culture}";
        DLCHandle[] dls = Platform.DLC.GetByCategory("DUNGEON");
        for (int i = 0; i < dls.Length; i++)
            prefabList.AddRange(AssetBundleUtils.LoadAllAssetsContaining<GameObject>(dls[i].bundle, cultureName));
        return prefabList;
    }

    /// <summary>
    /// Searches all assets of the common bundle for the given name, without adding any folder
    /// prefix.
    /// </summary>
    public static GameObject GetPrefabByName(string name)
    {
        return _commonBundle.LoadAssetContaining<GameObject>(name);
    }

    /// <summary>
    /// Returns the first prefab found. For example, Tech with name N tries Enemies/Tesla/N in the
    /// Tech bundle, then Enemies/Tech/N in each DUNGEON DLC bundle until one matches.
    /// </summary>
    public static GameObject GetEnemyByName(ItemMaster.Culture culture, string name)
    {
        GameObject go = default;
        switch (culture)
        {
            case ItemMaster.Culture.Golem:
                go = _cultureBundles[(int)ItemMaster.Culture.Golem].LoadAssetContaining<GameObject>($"{"Enemies/Golem"}/{name}");
                break;
            case ItemMaster.Culture.Forest:
                go = _cultureBundles[(int)ItemMaster.Culture.Forest].LoadAssetContaining<GameObject>($"{"Enemies/Forest"}/{name}");
                break;
            case ItemMaster.Culture.Desert:
                go = _cultureBundles[(int)ItemMaster.Culture.Desert].LoadAssetContaining<GameObject>($"{"Enemies/Desert"}/{name}");
                break;
            case ItemMaster.Culture.Tech:
                go = _cultureBundles[(int)ItemMaster.Culture.Tech].LoadAssetContaining<GameObject>($"{"Enemies/Tesla"}/{name}");
                break;
            // The Unknown and Developer branches search in the same order: each loaded culture
            // bundle, then the common bundle's Unknown folder. Each step runs only while nothing
            // has been found.
            case ItemMaster.Culture.Unknown:
                if (!go && _cultureBundles[(int)ItemMaster.Culture.Golem] != null)
                    go = _cultureBundles[(int)ItemMaster.Culture.Golem].LoadAssetContaining<GameObject>($"{"Enemies/Golem"}/{name}");
                if (!go && _cultureBundles[(int)ItemMaster.Culture.Forest] != null)
                    go = _cultureBundles[(int)ItemMaster.Culture.Forest].LoadAssetContaining<GameObject>($"{"Enemies/Forest"}/{name}");
                if (!go && _cultureBundles[(int)ItemMaster.Culture.Desert] != null)
                    go = _cultureBundles[(int)ItemMaster.Culture.Desert].LoadAssetContaining<GameObject>($"{"Enemies/Desert"}/{name}");
                if (!go && _cultureBundles[(int)ItemMaster.Culture.Tech] != null)
                    go = _cultureBundles[(int)ItemMaster.Culture.Tech].LoadAssetContaining<GameObject>($"{"Enemies/Tesla"}/{name}");
                if (!go)
                    go = _commonBundle.LoadAssetContaining<GameObject>($"{"Enemies/Unknown"}/{name}");
                break;
            case ItemMaster.Culture.Developer:
                if (!go && _cultureBundles[(int)ItemMaster.Culture.Golem] != null)
                    go = _cultureBundles[(int)ItemMaster.Culture.Golem].LoadAssetContaining<GameObject>($"{"Enemies/Golem"}/{name}");
                if (!go && _cultureBundles[(int)ItemMaster.Culture.Forest] != null)
                    go = _cultureBundles[(int)ItemMaster.Culture.Forest].LoadAssetContaining<GameObject>($"{"Enemies/Forest"}/{name}");
                if (!go && _cultureBundles[(int)ItemMaster.Culture.Desert] != null)
                    go = _cultureBundles[(int)ItemMaster.Culture.Desert].LoadAssetContaining<GameObject>($"{"Enemies/Desert"}/{name}");
                if (!go && _cultureBundles[(int)ItemMaster.Culture.Tech] != null)
                    go = _cultureBundles[(int)ItemMaster.Culture.Tech].LoadAssetContaining<GameObject>($"{"Enemies/Tesla"}/{name}");
                if (!go)
                    go = _commonBundle.LoadAssetContaining<GameObject>($"{"Enemies/Unknown"}/{name}");
                break;
        }

        if (!go)
        {
            string cultureName = $"Enemies/{culture}/{name}";
            DLCHandle[] dls = Platform.DLC.GetByCategory("DUNGEON");
            for (int i = 0; i < dls.Length && go == null; i++)
                go = AssetBundleUtils.LoadAssetContaining<GameObject>(dls[i].bundle, cultureName);
        }
        return go;
    }

    /// <summary>
    /// Searches every filled slot in index order under Enemies/&lt;culture&gt;/name, with Tech
    /// mapped to Tesla, and stops at the first match. If none matches, it tries the Wanderer folder
    /// of each DUNGEON DLC bundle.
    /// </summary>
    public static GameObject GetEnemyByName(string name)
    {
        GameObject go = default;

        if (!go)
        {
            for (int i = 0; i < _cultureBundles.Length && !go; i++)
            {
                if (_cultureBundles[i] != null)
                {
                    string cultureName = string.Empty;
                    switch ((ItemMaster.Culture)i)
                    {
                        case ItemMaster.Culture.Golem:
                        case ItemMaster.Culture.Forest:
                        case ItemMaster.Culture.Desert:
                            cultureName = ((ItemMaster.Culture)i).ToString();
                            break;
                        case ItemMaster.Culture.Tech:
                            cultureName = "Tesla";
                            break;
                    }
                    go = _cultureBundles[i].LoadAssetContaining<GameObject>($"Enemies/{cultureName}/{name}");
                }
            }
        }

        if (!go)
        {
            var wanderer = "Wanderer";
            string cultureName = $"Enemies/{wanderer}/{name}";
            DLCHandle[] dls = Platform.DLC.GetByCategory("DUNGEON");
            for (int i = 0; i < dls.Length && go == null; i++)
                go = AssetBundleUtils.LoadAssetContaining<GameObject>(dls[i].bundle, cultureName);
        }
        return go;
    }

    public static SpriteAnimationData GetEnemyAnimation(ItemMaster.Culture culture, string name)
    {
        SpriteAnimationData animation = default;
        string folder = string.Empty;
        switch (culture)
        {
            case ItemMaster.Culture.Golem:
                folder = $"Enemies/Animations/Golem/{name}";
                break;
            case ItemMaster.Culture.Forest:
                folder = $"Enemies/Animations/Forest/{name}";
                break;
            case ItemMaster.Culture.Desert:
                folder = $"Enemies/Animations/Desert/{name}";
                break;
            case ItemMaster.Culture.Tech:
                folder = $"Enemies/Animations/Tesla/{name}";
                break;
            case ItemMaster.Culture.Unknown:
                folder = $"Enemies/Animations/Unknown/{name}";
                break;
        }

        // When a handle exists, the bundle is loaded synchronously so the animation can be read
        // within this call. DLC bundles are consulted only when there is no handle, not when the
        // asset is missing from the bundle.
        BundleHandle handle = GetHandleByCulture(culture);
        if (handle != default)
        {
            handle.LoadBundleSync();
            animation = handle.LoadAssetContaining<SpriteAnimationData>(folder);
        }
        else
        {
            // The DLC path uses the enum name. For example, Tech gives
            // Enemies/Animations/Tech/name, unlike the Tesla folder used in its own bundle.
            folder = $"Enemies/Animations/{culture}/{name}";
            DLCHandle[] dls = Platform.DLC.GetByCategory("DUNGEON");
            for (int i = 0; i < dls.Length && animation == null; i++)
                animation = AssetBundleUtils.LoadAssetContaining<SpriteAnimationData>(dls[i].bundle, folder);
        }
        return animation;
    }

    /// <summary>
    /// Reads from the common bundle, so LoadCommonBundle needs to have set it.
    /// </summary>
    public static SpriteAnimationData GetCommonEnemyAnimation(string name)
    {
        return _commonBundle.LoadAssetContaining<SpriteAnimationData>($"Enemies/Animations/Common/{name}");
    }
}
