/*
 * Holds the per-save state of one game, kept as a single serializable object: progression
 * counters, discoveries, inventory, quests, shop and DLC records. The constructor gives every
 * collection a non-null value and marks the slot Empty, so a fresh slot reports IsValid false
 * until a seed, a save time and a game type are set. FixGameSlot rebuilds the per-dungeon array at
 * eight entries when stored data holds another length. The NonSerialized DLC fields are not saved
 * and start empty on every construction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvsaLin.Platforms;

[System.Serializable]
public class GameSlot
{
    public enum GameType
    {
        Empty,
        Normal,
        NewGamePlus,
        Custom
    }

    public GameSlot.GameType gameType;
    public int seed;
    public int playedTutorial;
    public DayTime dayTime;
    public int daysPassed;
    public AchievementsSaveInfo achievements;
    public DungeonSaveInfo emblemDungeon;
    public List<ItemDiscoverSaveInfo> itemsDiscovered;
    public List<RecipeDiscoverSaveInfo> recipesSeen;
    public List<RecipeDiscoverSaveInfo> enchantmentsSeen;
    public List<ShowcasePrizeSaveInfo> lastPrizePerItem;
    public ItemPriceManagerInfo itemPriceInfo;
    public List<ItemSaveInfo> willInventory;
    public List<ItemSaveInfo> willEquippedItems;
    public string willWishlistedRecipes;

    /// <summary>
	/// Index of the equipped weapon set
    /// </summary>
    public int equippedWeaponSet;
    public int willGold;

    public ShopSaveInfo shopSaveInfo;
    public TownboardSaveInfo townboardSaveInfo;
    /// <summary>
    /// Read elsewhere as a bit mask: culture c counts as defeated when bit (1 &lt;&lt; c) is set,
    /// so the constructor's value of 1 sets only bit 0.
    /// </summary>
    public int culturesDefeated;
    public int[] maxDungeonLevelVisited;
    public List<ActiveQuest> willActiveQuests;
    public Dictionary<int, ActiveQuest> completedQuests;
    public List<string> decorativeItemsDiscovered;
    public List<string> familiarsDiscovered;
    public string equippedFamiliar;
    public List<FamiliarEggSaveInfo> familiarEggs;
    public ChestSaveInfo mimicFamiliarChest;
    public BankerSaveInfo bankerSaveInfo;

    public List<StorySaveInfo> storiesSaveInfo;
    public List<DLCSaveInfo> dlc;

    public System.DateTime timeLastSave;

    /// <summary>
    /// Only matters when gameType is NewGamePlus, where HawkerPanel uses it to pick between its two
    /// price factor constants, the post-DLC one when true.
    /// </summary>
    public bool wasDlcCompleted;

    /// <summary>
    /// Indicates if the game slot has dlc that is invalid
    /// </summary>
    [NonSerialized]
    public bool hasInvalidDLC;

    /// <summary>
    /// List of DLCs that are valid before but became invalid
    /// </summary>
    [NonSerialized]
    public List<DLCHandle> invalidDLC;

    /// <summary>
    /// DLCs that need to be handled
    /// </summary>
    [NonSerialized]
    public List<string> notFoundDLCs;

    /// <summary>
    /// False for a freshly constructed slot, since the constructor leaves seed at 0, timeLastSave
    /// at MinValue and gameType Empty; all three must change before the slot counts as valid.
    /// </summary>
    public bool IsValid
    {
        get { return seed != 0 && timeLastSave != System.DateTime.MinValue && gameType != GameType.Empty; }
    }

    public GameSlot()
    {
        playedTutorial = 0;
        achievements = new AchievementsSaveInfo();
        itemsDiscovered = new List<ItemDiscoverSaveInfo>();
        recipesSeen = new List<RecipeDiscoverSaveInfo>();
        enchantmentsSeen = new List<RecipeDiscoverSaveInfo>();
        lastPrizePerItem = new List<ShowcasePrizeSaveInfo>();
        itemPriceInfo = new ItemPriceManagerInfo();
        willInventory = new List<ItemSaveInfo>();
        willEquippedItems = new List<ItemSaveInfo>();
        willActiveQuests = new List<ActiveQuest>();
        completedQuests = new Dictionary<int, ActiveQuest>();
        // HawkerPanel treats every name in this list as already owned, so these two start out
        // owned in each new slot.
        decorativeItemsDiscovered = new List<string>() { "MerchantTablePot", "MerchantWallPot" };
        familiarsDiscovered = new List<string>();
        equippedFamiliar = string.Empty;
        familiarEggs = new List<FamiliarEggSaveInfo>();
        mimicFamiliarChest = new ChestSaveInfo();
        shopSaveInfo = new ShopSaveInfo();
        townboardSaveInfo = new TownboardSaveInfo();
        culturesDefeated = 1;
        // Every dungeon entry starts at -1; FixMaxLevelVisitedDLC keeps the same length of eight
        // and the same fill value.
        maxDungeonLevelVisited = new int[8];
        for(int i = 0; i < maxDungeonLevelVisited.Length; ++i)
        {
            maxDungeonLevelVisited[i] = -1;
        }
        bankerSaveInfo = new BankerSaveInfo();
        storiesSaveInfo = new List<StorySaveInfo>();
        dlc = new List<DLCSaveInfo>();
        timeLastSave = DateTime.MinValue;

        gameType = GameType.Empty;

        hasInvalidDLC = false;
        invalidDLC = new List<DLCHandle>();
        notFoundDLCs = new List<string>();
    }

    public void FixGameSlot()
    {
        FixMaxLevelVisitedDLC();
    }

    /// <summary>
    /// Rebuilds the array when its length is anything but eight, keeping existing entries by index,
    /// padding with -1 and dropping any past index 7. Example: [3, 5, 2] becomes [3, 5, 2, -1, -1,
    /// -1, -1, -1].
    /// </summary>
    void FixMaxLevelVisitedDLC()
    {
        if (maxDungeonLevelVisited.Length != 8)
        {
            int[] copy = new int[8];
            for (int i = 0; i < copy.Length; i ++)
            {
                copy[i] = i >= maxDungeonLevelVisited.Length ? -1 : maxDungeonLevelVisited[i];
            }

            maxDungeonLevelVisited = new int[8];
            maxDungeonLevelVisited = copy;
        }
    }
}
