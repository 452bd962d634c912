/*
 * Tracks, for each item culture, which items the player has discovered and seen. The state is
 * rebuilt from a save slot and updated when items enter the inventory or are equipped. One
 * ScriptableObject instance holds a list of CultureInfo objects indexed by the integer value of
 * ItemMaster.Culture, and each holds one ItemDiscovery entry per eligible item from ItemDatabase.
 * Init must run before lookups: it rebuilds the lists for the slot's game type and replays the
 * saved discoveries through DiscoverItem. A discovery may raise OnItemDiscovered, register a
 * recipe ingredient unlock and trigger platform achievement checks for the notebook and the weapon
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaLin;
using EvsaLin.Platforms;
using UnityEngine;

public class CultureManager : ScriptableObject
{
    private static CultureManager _instance;
    /// <summary>
    /// Returns the first loaded CultureManager found by Resources.FindObjectsOfTypeAll. If none is
    /// loaded, it creates a new in-memory instance whose infos list starts empty. The result is
    /// cached in _instance until Unity reports the object destroyed.
    /// </summary>
    public static CultureManager Instance
    {
        get
        {
            if(!_instance)
            {
                var instances = Resources.FindObjectsOfTypeAll<CultureManager>();
                _instance = instances.Length > 0 ? instances[0] : null;
            }

            if (!_instance)
            {
                _instance = ScriptableObject.CreateInstance<CultureManager>();
            }

            return _instance;
        }
    }

    [Serializable]
    public class CultureInfo
    {
        [Serializable]
        public class ItemDiscovery
        {
            public ItemMaster master;
            public bool discovered;
            public bool seen;
            /// <summary>
            /// Looked up once when the entry is added and may be null; DiscoverItem checks for
            /// that.
            /// </summary>
            public Recipe recipe;
        }

        [SerializeField] public ItemMaster.Culture   culture;
        [SerializeField] private List<ItemDiscovery> _discoveries;
        [SerializeField] private int _knowledge;
        [SerializeField] private bool _knowledgeChanged;

        /// <summary>
        /// Must run before AddItem, since it creates the list AddItem appends to; it also zeroes
        /// the knowledge fields.
        /// </summary>
        public void Init(ItemMaster.Culture culture)
        {
            this.culture = culture;
            _discoveries = new List<ItemDiscovery>();
            _knowledge = 0;
            _knowledgeChanged = false;
        }

        /// <summary>
        /// Null items are ignored and duplicates are not checked, so lookups by item always hit the
        /// first matching entry.
        /// </summary>
        public void AddItem(ItemMaster item)
        {
            if(item != null)
                _discoveries.Add(new ItemDiscovery { master = item, discovered = false, seen = false, recipe = RecipeManager.Instance.GetRecipe(item.name, item.plusLevel) });
        }

        /// <summary>
        /// Without a comparison this returns the internal list itself, so changes made by the
        /// caller alter this culture's state; with one it returns a sorted copy.
        /// </summary>
        public List<ItemDiscovery> Items(Comparison<ItemDiscovery> comp = null)
        {
            if (comp != null)
            {
                List<ItemDiscovery> discoveries = new List<ItemDiscovery>(_discoveries);
                discoveries.Sort((a, b) => comp(a, b));
                return discoveries;
            }
            return _discoveries;
        }

        /// <summary>
        /// Always returns a new list with one flag per entry, in list order or in the order given
        /// by comparing the entries' items.
        /// </summary>
        public List<bool> DiscoveredList(Comparison<ItemMaster> comp = null)
        {
            if (comp != null)
            {
                List<ItemDiscovery> discoveries = new List<ItemDiscovery>(_discoveries);
                discoveries.Sort((a, b) => comp(a.master, b.master));
                return discoveries.ConvertAll(d => d.discovered);
            }
            return _discoveries.ConvertAll((d) => d.discovered);
        }

        public bool IsItemDiscovered(ItemMaster item)
        {
            // Items never added to this culture count as undiscovered.
            var d = _discoveries.Find(x => x.master == item);
            return d != null && d.discovered;
        }

        /// <summary>
        /// Discovered items are collected first and the optional filter is applied to that result;
        /// the returned list is new.
        /// </summary>
        public ICollection<ItemMaster> GetDiscoveredItems(Predicate<ItemMaster> filter = null)
        {
            var ret = _discoveries.FindAll(x => x.discovered).ConvertAll(d => d.master);

            if (filter != null)
                ret = ret.FindAll(filter);

            return ret;
        }

        /// <summary>
        /// Unknown items are ignored. For a known item the recipe unlock is registered on every
        /// call, so CultureManager calls this only when the item was not yet discovered.
        /// </summary>
        public void DiscoverItem(ItemMaster item)
        {
            var d = _discoveries.Find(x => x.master == item);

            if (d != null)
            {
                d.discovered = true;

                if (d.recipe != null)
                {
                    d.recipe.RegisterIngredientUnlock();
                }
            }
        }

        public bool IsSeen(ItemMaster item)
        {
            var d = _discoveries.Find(x => x.master == item);
            return d != null && d.seen;
        }

        public void MarkAsSeen(ItemMaster item)
        {
            var d = _discoveries.Find(x => x.master == item);
            if (d != null)
                d.seen = true;
        }

        /// <summary>
        /// Resets only the discovered flags; seen flags and the entries themselves stay.
        /// </summary>
        public void Clear()
        {
            for(int i = 0; i < _discoveries.Count; i++)
            {
                _discoveries[i].discovered = false;
            }
        }
    }

    [SerializeField]
    private List<CultureInfo> infos = new List<CultureInfo>();

    /// <summary>
    /// Tier i of each pirate weapon type sits at index i of these arrays, which is how
    /// CheckNGPWeaponAchievements matches them.
    /// </summary>
    private string[] ngpShortSwordNames = new string[] { "Pirate Sword", "Pirate Sword II", "Pirate Sword III", "Pirate Sword IV" };
    private string[] ngpBigSwordNames = new string[] { "Pirate Big Sword", "Pirate Big Sword II", "Pirate Big Sword III", "Pirate Big Sword IV" };
    private string[] ngpGlovesNames = new string[] { "Pirate Gloves", "Pirate Gloves II", "Pirate Gloves III", "Pirate Gloves IV" };
    private string[] ngpBowNames = new string[] { "Pirate Bow", "Pirate Bow II", "Pirate Bow III", "Pirate Bow IV" };
    private string[] ngpSpearNames = new string[] { "Pirate Spear", "Pirate Spear II", "Pirate Spear III", "Pirate Spear IV" };

    /// <summary>
    /// Each array lists every weapon name needed for the matching CRAFT_ALL achievement.
    /// </summary>
    private string[] shortSwordNames = new string[] { "Training Sword", "Soldier Sword", "Knight Sword", "Commander Sword", "King Sword", "Rusty Sword", "Venom Sword", "Reborn Sword", "Tesla Sword" };
    private string[] bigSwordNames = new string[] { "Training Big Sword", "Buster Big Sword", "Wild Big Sword", "Vulcan Big Sword", "Fusion Big Sword", "Fusion Big Sword", "Toxic Big Sword", "Blaze Big Sword", "Storm Big Sword" };
    private string[] glovesNames = new string[] { "Training Gloves", "Fighter Gloves", "Forest Spirit Gloves", "Captain Gloves", "Star Platinum Gloves", "Rough Gloves", "Venom Twins Gloves", "Flame Gloves", "Thunder Gloves" };
    private string[] bowNames = new string[] { "Training Bow", "Hunter Bow", "Natural Bow", "Soldier Bow", "Exeter Bow", "Catapult Bow", "Poison Bow", "Flamethrower Bow", "Lightning Bow" };
    private string[] spearNames = new string[] { "Training Spear", "Warrior Spear", "Wood's Spear", "Monkey Spear", "Fighter Spear", "Golem Drill Spear", "Venom Sting Spear", "Hell Spear", "Lightning Rod Spear" };

    private string[] dlcWeaponsNames = new string[] { "Ether Saber", "Ragnarok Big Sword", "Valkyrie Spear", "Master Fists", "Runic Bow" };
    /// <summary>
    /// All of these names are needed for TRICK_WEAPON_COLLECTOR; any one is enough for
    /// STRANGE_WEAPON.
    /// </summary>
    private string[] dlcTrickWeaponsNames = new string[]
    {
        "Thief Gloves", "Ghost Gauntlets", "Morning Star Big Sword", "Mechanic Big Sword", "Bone Sword",
        "Spore Sword", "Parasite Spear", "Staff Spear", "Explosive Bow", "Composite Bow",
        "Final Thief Gloves", "Final Ghost Gauntlets", "Final Morning Star Big Sword", "Final Mechanic Big Sword", "Final Bone Sword",
        "Final Spore Sword", "Final Parasite Spear", "Final Staff Spear", "Final Explosive Bow", "Final Composite Bow"
    };

    /// <summary>
    /// Raised before the item is marked discovered, so handlers still see IsItemDiscovered return
    /// false for it.
    /// </summary>
    public event Action<ItemMaster> OnItemDiscovered;

    /// <summary>
    /// Rebuilds infos from scratch, with every entry undiscovered and unseen.
    /// </summary>
    void ResetCultureInfo(GameSlot gameSlot)
    {
        this.infos.Clear();

        // Setup discoveries.
        int enumElements = Enum.GetValues(typeof(ItemMaster.Culture)).Length;
        for (int i = 0; i <= enumElements; i++)
        {
            // Each enum value is used as its own list index, which GetCultureInfo relies on.
            ItemMaster.Culture culture = (ItemMaster.Culture)i;

            if (culture == ItemMaster.Culture.Developer || culture == ItemMaster.Culture.Unknown)
            {
                this.infos.Add(null);
                continue;
            }

            CultureInfo discovery = new CultureInfo();
            discovery.Init(((ItemMaster.Culture)i));

            this.infos.Add(discovery);
        }

        // Setup list based on current ngp level.
        int level = 0;
        // Level is 0 for a normal game, 1 for New Game Plus, and 2 for New Game Plus after the DLC
        // was completed; it is passed to ItemDatabase.GetItems.
        if (gameSlot.gameType == GameSlot.GameType.NewGamePlus)
        {
            if (gameSlot.wasDlcCompleted)
                level = 2;
            else
                level = 1;
        }

        // Fill discoveries.
        foreach (var item in ItemDatabase.GetItems(null, level))
        {
            // Autoconsume does not count.
            if (item is AutoConsumableItemMaster) 
                continue;

            // Dependant loot items from ngp2 do not count.
            if (ItemDatabase.IsGenerated(item)) continue;

            int index = (int)item.culture;

            // Items whose culture value is past the end of the list are dropped instead of
            // throwing.
            if (index >= this.infos.Count)
                continue;

            var info = this.infos[index];

            if(info != null)
                info.AddItem(item);

        }
    }

    private void Awake()
    {
        // Hooks the static inventory events, so adding or equipping any stack counts as
        // discovering its item.
        HeroMerchantInventory.OnItemAddedToInventory += this.OnItemAddedToInventory;
        HeroMerchantInventory.OnItemEquipped += this.OnItemEquipped;
    }

    /// <summary>
    /// Clears the old flags, rebuilds the lists for the slot, then replays each saved entry.
    /// Because the replay goes through DiscoverItem, OnItemDiscovered and the achievement checks
    /// run for every saved item that resolves.
    /// </summary>
    public void Init(GameSlot gameSlot)
    {        
        Debug.Log("Culture Info Init");

        for (int i = 0; i < this.infos.Count; i++)
        {
            if (this.infos[i] != null)
                this.infos[i].Clear();
        }

        ResetCultureInfo(gameSlot);

        // Load discoveries
        for (int i = 0; i < gameSlot.itemsDiscovered.Count; i++)
        {
            ItemDiscoverSaveInfo discoverInfo = gameSlot.itemsDiscovered[i];
            this.DiscoverItem(discoverInfo);
            this.MarkAsSeen(discoverInfo);
        }
    }

    private void OnItemEquipped(ItemStack stack, HeroMerchantInventory.EquipmentSlot arg2)
    {
        if (stack)
        {
            this.DiscoverItem(stack.master);
            // Saves after every equip, whether or not the item was new.
            GameManager.Instance.SaveCultureInfo();
        }
    }

    void OnItemAddedToInventory(ItemStack stack, int arg2)
    {
        if (stack)
        {
            this.DiscoverItem(stack.master);
            GameManager.Instance.SaveCultureInfo();
        }
    }

    /// <summary>
    /// Skips null, auto-consumable and generated items, and items whose culture has no info. The
    /// event fires only for a newly discovered item, but the notebook and weapon checks run on
    /// every call that gets past those guards.
    /// </summary>
    public void DiscoverItem(ItemMaster master)
    {
        if (master == null) return;

        // Autoconsume does not count.
        if (master is AutoConsumableItemMaster)
            return;

        // Dependant loot items from ngp2 do not count.
        if (ItemDatabase.IsGenerated(master)) return;

        var info = this.GetCultureInfo(master.culture);
        if (info == null)
            return;

        if (!info.IsItemDiscovered(master))
        {
            if (this.OnItemDiscovered != null)
                this.OnItemDiscovered(master);

            info.DiscoverItem(master);
        }

        // Check full notebook discovery.
        bool achiev = true;

        // Starts at index 1, so the entry at index 0 is not part of the check. Null slots count as
        // complete, and a culture with no entries also passes because TrueForAll on an empty list
        // is true.
        for (int i = 1; i < this.infos.Count; i++)
        {
            var itens = this.infos[i];
            achiev = (achiev && (itens == null || itens.DiscoveredList().TrueForAll(x => x)));
        }

        if(achiev)
            Platform.Achievements.UnlockAchievement("COMPLETE_NOTEBOOK");

        // Check weapon achievements
        if (master is WeaponEquipmentMaster)
        {
            // Weapon names are kept in the save slot, separate from the culture lists, and matched
            // by name only, so every plus-level variant of a weapon shares one entry.
            List<string> discoveredWeapons = GameManager.Instance.currentGameSlot.achievements.weaponsDiscovered;
            discoveredWeapons.AddUnique(master.name);
            CheckDefaultWeaponAchievements(discoveredWeapons);
            CheckNGPWeaponAchievements(discoveredWeapons);

            // DLC weapon achievements are checked only when the DLC handle exists and is valid.
            var dlcHandle = Platform.DLC.GetByName("WANDERER_DLC");
            if ( dlcHandle != null && dlcHandle.IsValid)
                CheckDLCWeaponAchievements(discoveredWeapons);
        }
    }

    /// <summary>
    /// The tier loop stops at the first tier with any matching weapon. For example, owning only
    /// Pirate Bow III matches at i = 2 and unlocks FIRST_DIMENSIONAL_WEAPON, so in effect any of
    /// the twenty names is enough.
    /// </summary>
    void CheckNGPWeaponAchievements(List<string> weapons)
    {
        // First Dimension weapons are unlocked, Regardless of weapon type
        for (int i = 0; i < 4; i++)
        {
            var has = weapons.Exists(x =>
                x == this.ngpShortSwordNames[i] ||
                x == this.ngpBigSwordNames[i] ||
                x == this.ngpGlovesNames[i] ||
                x == this.ngpBowNames[i] ||
                x == this.ngpSpearNames[i]);
            
            if (has)
            {
                Platform.Achievements.UnlockAchievement("FIRST_DIMENSIONAL_WEAPON");
                break;
            }
        }
    }

    /// <summary>
    /// Each category needs all of its names, and CRAFT_ALL_WEAPONS needs all five categories.
    /// Achievements already met are requested again on each weapon discovery.
    /// </summary>
    private void CheckDefaultWeaponAchievements(List<string> weaponsDiscovered)
    {
        // Check if this weapon can be used to unlock an achievement
        var spear = Array.TrueForAll(spearNames, x => weaponsDiscovered.Contains(x));
        var swrd1 = Array.TrueForAll(shortSwordNames, x => weaponsDiscovered.Contains(x));
        var swrd2 = Array.TrueForAll(bigSwordNames, x => weaponsDiscovered.Contains(x));
        var bow = Array.TrueForAll(bowNames, x => weaponsDiscovered.Contains(x));
        var gnts = Array.TrueForAll(glovesNames, x => weaponsDiscovered.Contains(x));

        if (spear)
            Platform.Achievements.UnlockAchievement("CRAFT_ALL_SPEARS");
        if (swrd1)
            Platform.Achievements.UnlockAchievement("CRAFT_ALL_SHORT_SWORDS");
        if (swrd2)
            Platform.Achievements.UnlockAchievement("CRAFT_ALL_BIG_SWORDS");
        if (bow)
            Platform.Achievements.UnlockAchievement("CRAFT_ALL_BOWS");
        if (gnts)
            Platform.Achievements.UnlockAchievement("CRAFT_ALL_GLOVES");

        if (spear && swrd1 && swrd2 && bow && gnts)
            Platform.Achievements.UnlockAchievement("CRAFT_ALL_WEAPONS");
    }

    private void CheckDLCWeaponAchievements(List<string> weapons)
    {
        bool hasAnyWeapon = false;

        List<string> names = null;

        names = this.dlcWeaponsNames.ToList();
        hasAnyWeapon = weapons.Exists(x => names.Contains(x));
        if (hasAnyWeapon)
        {
            Platform.Achievements.UnlockAchievement("FIRST_ICT_WEAPON");
        }

        names = this.dlcTrickWeaponsNames.ToList();
        hasAnyWeapon = weapons.Exists(x => names.Contains(x));
        if (hasAnyWeapon)
            Platform.Achievements.UnlockAchievement("STRANGE_WEAPON");

        names = this.dlcTrickWeaponsNames.ToList();
        // Equal counts mean a full set only while the discovered list holds no repeated names.
        hasAnyWeapon = (weapons.FindAll(x => names.Contains(x)).Count == names.Count);
        if (hasAnyWeapon)
        {
            Platform.Achievements.UnlockAchievement("TRICK_WEAPON_COLLECTOR");
            return;
        }
    }

    private void DiscoverItem(ItemDiscoverSaveInfo discoverInfo)
    {
        // Resolves the saved name and plus level to an item; a null result is ignored by
        // DiscoverItem.
        var master = ItemDatabase.GetItemByName(discoverInfo.name, discoverInfo.plusLevel);
        this.DiscoverItem(master);

    }

    private void MarkAsSeen(ItemDiscoverSaveInfo discoverInfo)
    {
        var master = ItemDatabase.GetItemByName(discoverInfo.name, discoverInfo.plusLevel);

        if (master == null)
            return;

        var info = this.GetCultureInfo(master.culture);
        if (info == null)
            return;

        info.MarkAsSeen(master);
    }

    public void MarkAsSeen(ItemMaster master)
    {
        if (master == null)
            return;

        var info = this.GetCultureInfo(master.culture);
        if (info == null)
            return;

        info.MarkAsSeen(master);
    }

    public bool IsSeen(ItemMaster master)
    {
        if (master == null)
            return false;

        var info = this.GetCultureInfo(master.culture);
        if (info == null)
            return false;

        return info.IsSeen(master);
    }

    /// <summary>
    /// A culture value beyond the list, including any value while the list is still empty, gives
    /// null, which every caller here treats as nothing to track.
    /// </summary>
    public CultureManager.CultureInfo GetCultureInfo(ItemMaster.Culture culture)
    {
        int index = (int)culture;
        return  (index < this.infos.Count) ? this.infos[index] : null;
    }

    public bool IsItemDiscovered(ItemMaster item)
    {
        if (item != null)
        {
            var info = this.GetCultureInfo(item.culture);
            if (info == null)
                return false;

            return info.IsItemDiscovered(item);
        }

        return false;
    }

    /// <summary>
    /// Checks the item of the object's ItemStack component; objects without one count as
    /// undiscovered.
    /// </summary>
    public bool IsItemDiscovered(GameObject itemgo)
    {
        if (itemgo != null)
        {
            var stack = itemgo.GetComponent<ItemStack>();
            if (stack != null)
            {
                return this.IsItemDiscovered(stack.master);
            }
        }

        return false;
    }

    /// <summary>
    /// Rewrites the plus level of every saved discovery, then rebuilds through Init so each name
    /// resolves at the new level. For example, a saved Knight Sword at level 0 is then looked up as
    /// Knight Sword at plusLevel.
    /// </summary>
    public void UpgradeDiscoveriesToPlusLeve(int plusLevel)
    {
        GameSlot gameSlot = GameManager.Instance.currentGameSlot;

        for (int i = 0; i < gameSlot.itemsDiscovered.Count; i++)
        {
            gameSlot.itemsDiscovered[i].plusLevel = plusLevel;
        }

        this.Init(gameSlot);
    }
}
