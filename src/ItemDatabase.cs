/*
 * Keeps the game's item definitions in a lazily created singleton holding three parallel
 * collections, one per plus level (0 is base, 1 and 2 are upgraded copies). ReadDefaultFile must
 * run first: ReadFile replaces every collection with separately deserialized copies of one JSON
 * text asset and scales levels 1 and 2, then extra items are appended to single levels only. DLC
 * items are added to every level and recorded per handle so a reload can strip them first, and
 * CloneItem adds runtime items to every level and also tracks them as created. Lookups take a
 * plus-level index into the collections, and assets come from the set bundle first, then from DLC
 * bundles.
 */
using System.Collections.Generic;
using UnityEngine;
using EvsaLin.Platforms;

public class ItemDatabase : ScriptableObject
{

    /// <summary>
    /// Reading Instance is enough to find or create the singleton; the value is discarded.
    /// </summary>
    public static void Init()
    {
        var obj = Instance;
    }

    /// <summary>
    /// ReadFile replaces all collections, so the appends must follow it or they would be lost. The
    /// same file is deserialized once for level 1 and once for level 2 so that each level gets its
    /// own objects, each scaled once.
    /// </summary>
    public static void ReadDefaultFile()
    {
        ReadFile("items");
        AppendItemsToPlusLevel("ngpitems", 1);
        AppendItemsToPlusLevel("ngpitems", 2);
    }

    public static void SetAssetBundle(AssetBundle obj)
    {
        var instance = Instance;
        instance.bundle = obj;
    }

    private static void ReadFile(string file)
    {
        var instance = Instance;
        // Replacing the array drops every earlier item, including cloned and DLC items, from all
        // three levels.
        Instance.itemCollections = new ItemCollection[3];
        var textAsset = Resources.Load<TextAsset>(file);
        for (int i = 0; i < 3; i++)
        {
            instance.itemCollections[i] = new ItemCollection();
            // Each level gets its own deserialized copy of the same text, so scaling the level 1
            // objects leaves level 0 untouched.
            FsJSONManager.Deserialize(textAsset.text, ref instance.itemCollections[i].items);
        }

        // Starting at 1 leaves level 0 at its values as read; level i is upgraded to plus level i.
        for (int i = 1; i < Instance.itemCollections.Length; i++)
        {
            PrepareNewGamePlusItems(Instance.itemCollections[i].items, i);
        }
        instance.lastFile = file;
    }

    private static void PrepareNewGamePlusItems(List<ItemMaster> items, int plusLevel)
    {
        foreach (var item in items)
        {
            UpgradeItemToPlusLevel(item, plusLevel);
        }
    }
    /// <summary>
    /// Items already at or above the target level are skipped, and setting plusLevel first makes
    /// repeated calls no-ops. Gold becomes value × factor × level, truncated: 100 gold with factor
    /// 1.5 at level 2 gives 300. For any level other than 1 or 2 the factor stays 0, so gold
    /// becomes 0.
    /// </summary>
    private static void UpgradeItemToPlusLevel(ItemMaster item, int plusLevel)
    {
        if (item.plusLevel >= plusLevel)
        {
            return;
        }
        item.plusLevel = plusLevel;
        float goldFactor = 0;
        if (plusLevel == 1)
        {
            goldFactor = Constants.GetFloat("ngpItemsValueFactor");
        }
        if (plusLevel == 2)
        {
            goldFactor = Constants.GetFloat("ngpPostDLCItemsValueFactor");
        }
        item.goldValue = (int)((float)item.goldValue * goldFactor * plusLevel);
        // Weapons use the weapon factors. Every other equipment subclass (abilities, consumables,
        // amulets, decorations, familiars) falls into the armor branch. Plain ItemMaster objects
        // only get the gold change. Each stat is truncated toward zero after scaling, so strength
        // 7 × 1.5 = 10.5 becomes 10.
        var eq = item as EquipmentItemMaster;
        if (eq != null)
        {
            var w = item as WeaponEquipmentMaster;
            if (w != null)
            {
                if (plusLevel == 1)
                {
                    eq.stats.strength = (int)((float)eq.stats.strength * Constants.GetFloat("ngpWeaponsStrengthFactor"));
                    eq.stats.armor = (int)((float)eq.stats.armor * Constants.GetFloat("ngpWeaponsDefenseFactor"));
                    eq.stats.health = (int)((float)eq.stats.health * Constants.GetFloat("ngpWeaponsHealthFactor"));
                    eq.stats.speed = (int)((float)eq.stats.speed * Constants.GetFloat("ngpWeaponsSpeedFactor"));
                }
                if (plusLevel == 2)
                {
                    eq.stats.strength = (int)((float)eq.stats.strength * Constants.GetFloat("ngpPostDLCWeaponsStrengthFactor"));
                    eq.stats.armor = (int)((float)eq.stats.armor * Constants.GetFloat("ngpPostDLCWeaponsDefenseFactor"));
                    eq.stats.health = (int)((float)eq.stats.health * Constants.GetFloat("ngpPostDLCWeaponsHealthFactor"));
                    eq.stats.speed = (int)((float)eq.stats.speed * Constants.GetFloat("ngpPostDLCWeaponsSpeedFactor"));
                }
            }
            else
            {
                if (plusLevel == 1)
                {
                    eq.stats.strength = (int)((float)eq.stats.strength * Constants.GetFloat("ngpArmorsStrengthFactor"));
                    eq.stats.armor = (int)((float)eq.stats.armor * Constants.GetFloat("ngpArmorsDefenseFactor"));
                    eq.stats.health = (int)((float)eq.stats.health * Constants.GetFloat("ngpArmorsHealthFactor"));
                    eq.stats.speed = (int)((float)eq.stats.speed * Constants.GetFloat("ngpArmorsSpeedFactor"));
                }
                if (plusLevel == 2)
                {
                    eq.stats.strength = (int)((float)eq.stats.strength * Constants.GetFloat("ngpPostDLCArmorsStrengthFactor"));
                    eq.stats.armor = (int)((float)eq.stats.armor * Constants.GetFloat("ngpPostDLCArmorsDefenseFactor"));
                    eq.stats.health = (int)((float)eq.stats.health * Constants.GetFloat("ngpPostDLCArmorsHealthFactor"));
                    eq.stats.speed = (int)((float)eq.stats.speed * Constants.GetFloat("ngpPostDLCArmorsSpeedFactor"));
                }
            }
        }
    }

    /// <summary>
    /// Needs the collections created by ReadFile. The file's items are added to one level only and
    /// scaled to it, unless they already carry that plus level or higher.
    /// </summary>
    private static void AppendItemsToPlusLevel(string file, int plusLevel)
    {
        var instance = Instance;
        var textAsset = Resources.Load<TextAsset>(file);
        List<ItemMaster> items = new List<ItemMaster>();
        FsJSONManager.Deserialize(textAsset.text, ref items);
        PrepareNewGamePlusItems(items, plusLevel);
        instance.itemCollections[plusLevel].items.AddRange(items);
    }

    public static ItemMaster GetItemByName(string name)
    {
        return GetItemByName(name, 0);
    }

    /// <summary>
    /// Linear search that returns the first item with a matching name, or null. plusLevel must be 0
    /// to 2, or indexing the array throws.
    /// </summary>
    public static ItemMaster GetItemByName(string name, int plusLevel)
    {
        foreach (var item in Instance.itemCollections[plusLevel].items)
        {
            if (item.name == name)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// Only name, keys, sprite name and max stack are copied, into a plain ItemMaster whatever the
    /// source type, so goldValue stays 0 at every level. A duplicate name is only logged and the
    /// clone is still added; GetItemByName then finds the earlier item first.
    /// </summary>
    public static ItemMaster CloneItem(string newName, string newNameKey, ItemMaster from)
    {
        if (string.IsNullOrEmpty(newName) || string.IsNullOrEmpty(newNameKey))
        {
            Debug.Log("Item name cannot be null or empty.");
            return null;
        }
        if (GetItemByName(newName) != null)
        {
            Debug.LogFormat("ItemMaster with name {0} already exists.", newName);
        }
        if (from == null)
        {
            Debug.Log("Item to clone is null.");
            return null;
        }
        var item = new ItemMaster();
        item.name = newName;
        item.nameKey = newNameKey;
        item.worldSpriteName = from.worldSpriteName;
        item.descriptionKey = from.descriptionKey;
        item.maxStack = from.maxStack;
        Instance.itemCollections[0].createdItems.Add(item);
        Instance.itemCollections[0].items.Add(item);
        // Serializing the level 0 clone and deserializing it once per upgraded level gives each
        // level an independent object that can be scaled without touching the others.
        FullSerializer.fsData data;
        FsJSONManager.Serialize<ItemMaster>(item, out data);
        for (int i = 1; i < Instance.itemCollections.Length; i++)
        {
            var plusLevelItem = new ItemMaster();
            FsJSONManager.Deserialize<ItemMaster>(FullSerializer.fsJsonPrinter.CompressedJson(data), ref plusLevelItem, false);
            UpgradeItemToPlusLevel(plusLevelItem, i);
            Instance.itemCollections[i].createdItems.Add(plusLevelItem);
            Instance.itemCollections[i].items.Add(plusLevelItem);
        }

        return item;
    }

    /// <summary>
    /// Unlike GetItemByName, this checks all three plus levels.
    /// </summary>
    public static bool HasItem(string name)
    {
        foreach (var collection in Instance.itemCollections)
        {
            foreach (var item in collection.items)
            {
                if (item.name == name)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Both branches return a new list, so callers can change the list itself, but the items in it
    /// are the database's own objects.
    /// </summary>
    public static List<ItemMaster> GetItems(System.Predicate<ItemMaster> predicate = null, int plusLevel = 0)
    {
        var instance = Instance;
        return predicate == null ? new List<ItemMaster>(instance.itemCollections[plusLevel].items) : instance.itemCollections[plusLevel].items.FindAll(predicate);
    }

    /// <summary>
    /// The DLC is matched by its internal id. The inner list index is the plus level, as built by
    /// ReadFromDLC, and an unknown id yields an empty list.
    /// </summary>
    public static List<ItemMaster> GetDLCItems(string dlcId, System.Predicate<ItemMaster> predicate = null, int plusLevel = 0)
    {
        var instance = Instance;
        var dlcs = new List<DLCHandle>(instance._itemsByDLC.Keys);
        var dlc = dlcs.Find(x => x.info.internalId == dlcId);
        if (dlc != null)
        {
            return predicate == null ? new List<ItemMaster>(instance._itemsByDLC[dlc][plusLevel]) : instance._itemsByDLC[dlc][plusLevel].FindAll(predicate);
        }
        var itemsToReturn = new List<ItemMaster>();
        return itemsToReturn;
    }

    /// <summary>
    /// Returns only the items made by CloneItem at that level.
    /// </summary>
    public static List<ItemMaster> GetGeneratedItems(System.Predicate<ItemMaster> predicate = null, int plusLevel = 0)
    {
        var instance = Instance;

        return predicate == null ? new List<ItemMaster>(instance.itemCollections[plusLevel].createdItems) : instance.itemCollections[plusLevel].createdItems.FindAll(predicate);
    }

    public static Sprite GetSpriteByItemName(string name)
    {
        return LoadFromBundle<Sprite>(name);
    }

    public static Sprite GetSprite(ItemMaster master)
    {
        if (master == null)
        {
            return null;
        }
        return LoadFromBundle<Sprite>(master.worldSpriteName);
    }

    public static GameObject GetPrefab(string name)
    {
        return LoadFromBundle<GameObject>(name);
    }

    /// <summary>
    /// Returns null when no main bundle is set or the name is empty. Otherwise it tries an
    /// exact-name load from the main bundle, then searches each DLC bundle for an asset whose name
    /// contains the given one, and the first hit wins. The order of DLC bundles follows the
    /// dictionary's enumeration.
    /// </summary>
    public static T LoadFromBundle<T>(string name) where T : Object
    {
        var instance = Instance;
        if (instance.bundle == null)
        {
            return null;
        }
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        var candidate = instance.bundle.LoadAsset<T>(name);
        if (!candidate)
        {
            foreach (var dlc in instance._itemsByDLC.Keys)
            {
                candidate = AssetBundleUtils.LoadAssetContaining<T>(dlc.bundle, name);
                if (candidate)
                {
                    break;
                }
            }
        }

        return candidate;
    }

    /// <summary>
    /// The item's own plusLevel picks the collection; Contains compares references, since
    /// ItemMaster does not override Equals.
    /// </summary>
    public static bool IsGenerated(ItemMaster master)
    {
        var instance = Instance;
        return instance.itemCollections[master.plusLevel].createdItems.Contains(master);
    }

    /// <summary>
    /// True if any DLC's list for the item's plus level holds this exact object.
    /// </summary>
    public static bool IsFromDLC(ItemMaster master)
    {
        var instance = Instance;
        foreach (var item in instance._itemsByDLC)
        {
            if (item.Value[master.plusLevel].Contains(master))
            {
                return true;
            }
        }
        return false;
    }

    public static bool IsFromDLC(ItemMaster master, string dlcId)
    {
        var instance = Instance;
        var dlcs = new List<DLCHandle>(instance._itemsByDLC.Keys);
        var dlc = dlcs.Find(x => x.info.internalId == dlcId);
        return dlc != null && instance._itemsByDLC[dlc][master.plusLevel].Contains(master);
    }

    /// <summary>
    /// Earlier DLC items are removed from each level by reference before the map is cleared and
    /// both categories are read again, so a reload does not duplicate them. Backer items are read
    /// before regular DLC items.
    /// </summary>
    public static void LoadDLCItems()
    {
        var instance = Instance;
        if (instance._itemsByDLC.Count > 0)
        {
            foreach (var item in instance._itemsByDLC)
            {
                for (int i = 0; i < item.Value.Count; i++)
                {
                    // The DLC's list i holds the objects that were added to collection i, so only
                    // those are removed.
                    instance.itemCollections[i].items.RemoveAll(x => item.Value[i].Contains(x));
                }
            }
        }

        instance._itemsByDLC.Clear();

        LoadDLCItems("BACKER_ITEMS");
        LoadDLCItems("ITEMS");

        instance._loadedDLCItems = true;
    }

    static void LoadDLCItems(string category)
    {
        var itemsDlc = Platform.DLC.GetByCategory(category);
        foreach (var item in itemsDlc)
        {
            ReadFromDLC(item);
        }
    }

    /// <summary>
    /// The items file is found by a name containing "items.json". A missing or empty file logs an
    /// error and returns before any entry is made for the handle.
    /// </summary>
    public static void ReadFromDLC(DLCHandle handle)
    {
        var instance = Instance;

        var file = AssetBundleUtils.LoadAssetContaining<TextAsset>(handle.bundle, "items.json");
        if (!file)
        {
            Debug.LogErrorFormat("ItemDatabase.ReadFromDLC({0}) - DLC has no items file", handle.info.internalId);
            return;
        }
        var text = file.text;
        if (string.IsNullOrEmpty(text))
        {
            Debug.LogErrorFormat("ItemDatabase.ReadFromDLC({0}) - DLC items file is empty", handle.info.internalId);
            return;
        }

        List<List<ItemMaster>> itemLists;
        if (!instance._itemsByDLC.TryGetValue(handle, out itemLists))
        {
            itemLists = new List<List<ItemMaster>>();
            instance._itemsByDLC.Add(handle, itemLists);
        }
        // An existing entry is reused and emptied, which keeps one record per handle. Only
        // LoadDLCItems removes earlier DLC objects from the collections.
        itemLists.Clear();

        // Each level gets a fresh deserialization; only levels above 0 are upgraded. Adding the
        // list at index i keeps the record aligned with collection i.
        for (int i = 0; i < instance.itemCollections.Length; i++)
        {
            List<ItemMaster> items = new List<ItemMaster>();
            FsJSONManager.Deserialize(text, ref items);
            if (i > 0)
            {
                PrepareNewGamePlusItems(items, i);
            }
            instance.itemCollections[i].items.AddRange(items);
            itemLists.Add(items);
        }
    }


    /// <summary>
    /// items holds every item at a level; createdItems holds the subset added by CloneItem, which
    /// IsGenerated and GetGeneratedItems rely on.
    /// </summary>
    [System.Serializable]
    class ItemCollection
    {
        public List<ItemMaster> items;
        public List<ItemMaster> createdItems;

        public ItemCollection()
        {
            items = new List<ItemMaster>();
            createdItems = new List<ItemMaster>();
        }
    }
    /// <summary>
    /// The index is the plus level; the entries stay null until ReadFile fills them.
    /// </summary>
    [SerializeField]
    ItemCollection[] itemCollections = new ItemCollection[3];
    private static ItemDatabase _instance;

    AssetBundle bundle;
    Dictionary<string, Sprite> spriteDatabase;
    bool _loadedDLCItems;
    string lastFile;

    /// <summary>
    /// Maps each loaded DLC to three lists, indexed by plus level, holding the same objects that
    /// were added to itemCollections.
    /// </summary>
    public Dictionary<DLCHandle, List<List<ItemMaster>>> _itemsByDLC = new Dictionary<DLCHandle, List<List<ItemMaster>>>();
    /// <summary>
    /// Reuses any loaded ItemDatabase object found by Resources, otherwise creates a hidden one
    /// that is never saved. A created instance has null collections until ReadFile runs.
    /// </summary>
    private static ItemDatabase Instance
    {
        get
        {
            if (!_instance)
            {
                var items = Resources.FindObjectsOfTypeAll<ItemDatabase>();
                _instance = items.Length > 0 ? items[0] : null;
            }

            if (!_instance)
            {
                _instance = CreateInstance<ItemDatabase>();
                _instance.hideFlags = HideFlags.HideAndDontSave;
            }
            return _instance;
        }
    }
}
