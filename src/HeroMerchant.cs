/*
 * Drives the player character as a scene singleton. It switches between shop and dungeon modes,
 * tracks the current dungeon floor and the last dungeon culture, runs incoming damage through
 * shield, absorption and health, and handles the gold-charged pendant, emblem and mirror actions.
 * Init wires the stats, inventory and controller components and subscribes to the GameManager
 * scene-load and save events and to the day-time event; OnDestroy removes those handlers. Every
 * dungeon load goes through LoadNextLevelDungeonScene, which advances _currentDungeonLevel, the
 * same value the pendant and emblem costs scale with. Active quests are read from the save slot in
 * Init, expired on each day-time change and on each save, and written back in OnSave.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using InControl;
using System.Collections;
using DarkTonic.MasterAudio;
using Sirenix.OdinInspector;
using DG.Tweening;
using Moonlighter;
using Moonlighter.Weapons;
using Moonlighter.DLC.WandererDungeon;

public class HeroMerchant : MonoBehaviour {
  [HideInInspector]
  public HeroMerchantInventory heroMerchantInventory;
  [HideInInspector]
  public HeroMerchantStats heroMerchantStats;
  public List<FamiliarBase> familiars;
  public HeroMerchantController heroMerchantController;
  public SpriteDepthOrderRender depthOrderer;

  /// <summary>
  /// Quests still running; CompleteQuest moves entries from here into completedQuests, and OnSave
  /// copies what is left into the save slot.
  /// </summary>
  public List<ActiveQuest> activeQuests;
  /// <summary>
  /// Quests finished or failed since the last save; OnSave hands them to the slot and then clears
  /// this list, so each one is written only once.
  /// </summary>
  public List<ActiveQuest> completedQuests;

  public string localizationFile;

  private static HeroMerchant _instance;

  public WishlistManager wishlistManager;

  private bool _isGodModeEnabled;

  public HeroMerchantMode currentMode = HeroMerchantMode.ShopMode;

  /// <summary>
  /// Floor counter within the current dungeon run. LoadDungeonScene sets it to -1 so the first
  /// increment makes it 0, LoadTownScene resets it to 0, and the pendant and emblem costs multiply
  /// by it.
  /// </summary>
  private int _currentDungeonLevel;
  private Vector3 _lastPendantPosition;
  private DungeonManager _lastPendantDungeon;

  /// <summary>
  /// Culture of the last dungeon entered; it indexes the cost tables and is reused by SwapScene and
  /// LoadDungeonSceneWithLastCulture. Init sets it to Golem.
  /// </summary>
  private ItemMaster.Culture _lastDungeonCulture;

  public bool canUseEmblem = true;
  public bool canUseMirror = true;
  public bool canUsePendant = true;

  /// <summary>
  /// Raised by LoadNextLevelDungeonScene after each floor increment, with the culture and the new
  /// floor number.
  /// </summary>
  public static event Action<ItemMaster.Culture, int> OnFloorChange;

  public static event Action OnDie;

  /// <summary>
  /// Raised on every assignment to IsInCombat, even when the value does not change.
  /// </summary>
  public static event Action<bool> OnCombatStanceChange;

  private float timeToExitCombat = 5f;

  /// <summary>
  /// True when no active quest is due on the given day; a day that has any active quest due returns
  /// false.
  /// </summary>
  public bool IsDayFreeOfQuests(int completeDay) {
    return activeQuests.Find(x => x.completeDay == completeDay) == null;
  }

  /// <summary>
  /// Raised at the end of DealDamageToPlayer with the damage that got past the shield and
  /// absorption (0 when a shield charge took the hit) and the enemy passed in, which may be null.
  /// </summary>
  public static event Action<float, Enemy> OnDealedDamage;

  private string _lastObjectToDealDamage;

  public bool isGodModeEnabled {
    get {
      return _isGodModeEnabled;
    }
  }

  /// <summary>
  /// Lazy singleton accessor; when the cached reference is null (before Awake, or after OnDestroy
  /// cleared it) it searches the scene for a HeroMerchant.
  /// </summary>
  public static HeroMerchant Instance {
    get {
      if (_instance == null) {
        _instance = GameObject.FindObjectOfType<HeroMerchant>();
      }

      return _instance;
    }
  }

  /// <summary>
  /// Write-only; GetDungeonLevel is the reader.
  /// </summary>
  public int currentDungeonLevel {
    set {
      _currentDungeonLevel = value;
    }
  }

  /// <summary>
  /// Spawns a fresh copy of the given effect's GameObject, activates the copy and returns it; the
  /// argument itself is left untouched, and a null argument returns null.
  /// </summary>
  public Effect AddEffect(Effect effect) {
    if (effect != null) {
      GameObject obj = Instantiate(effect.gameObject);
      Effect newEffect = obj.GetComponent<Effect>();
      newEffect.SetActive(true);
      return newEffect;
    }

    return null;
  }

  private bool isInCombat;
  /// <summary>
  /// Setting this to true raises EnteredInCombat and hides the bag HUD only on a false-to-true
  /// change; setting it to false raises ExitInCombat and shows the bag HUD (when panels may open)
  /// only on a true-to-false change. The field is stored after those transition checks so they
  /// compare against the old value.
  /// </summary>
  public bool IsInCombat {
    get {
      return isInCombat;
    }
    set {
      if (value == true) {
        if (isInCombat == false) {
          if (EnteredInCombat != null) {
            EnteredInCombat();
          }

          HUDManager.Instance.HideBagInfo();
        }
      } else {
        if (isInCombat == true) {
          if (ExitInCombat != null) {
            ExitInCombat();
          }

          if (GUIManager.Instance.canOpenPanels) {
            HUDManager.Instance.ShowBagInfo();
          }
        }
      }

      isInCombat = value;

      if (OnCombatStanceChange != null) {
        OnCombatStanceChange(isInCombat);
      }
    }
  }

  /// <summary>
  /// The pendant needs to be allowed for the current dungeon and Will's gold must be at least
  /// GetPendantCost.
  /// </summary>
  public bool CanUsePendant {
    get {
      return IsPendantAvailable && ((float)heroMerchantStats.gold.Value >= GetPendantCost());
    }
  }

  /// <summary>
  /// Returns false when no DungeonManager exists. For any Wanderer dungeon one of the two Wanderer
  /// flags holds, so the result reduces to: Will is in a dungeon, canUsePendant is set, and the
  /// culture is neither Unknown nor Merchant.
  /// </summary>
  public bool IsPendantAvailable {
    get {
      if (!DungeonManager.Instance) {
        return false;
      }

      bool isIntermediateAvailableForPendant = DungeonManager.Instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate;

      bool isWandererCountryPortal = DungeonManager.Instance.culture == ItemMaster.Culture.Wanderer && !isIntermediateAvailableForPendant;
      bool isWandererIntermediate = DungeonManager.Instance.culture == ItemMaster.Culture.Wanderer && isIntermediateAvailableForPendant;
      bool isUnknownOrMerchant = DungeonManager.Instance.culture == ItemMaster.Culture.Unknown ||
                                 DungeonManager.Instance.culture == ItemMaster.Culture.Merchant;

      bool isAvailableForDungeon = isWandererIntermediate || isWandererCountryPortal || !isUnknownOrMerchant;

      return GameManager.Instance.IsWillInDungeon() && canUsePendant && isAvailableForDungeon;
    }
  }

  /// <summary>
  /// Unlike the pendant and mirror, the emblem is refused in every Wanderer dungeon, intermediate
  /// or not. It also needs no dungeon portal already open, enough gold, a room that is not secret,
  /// no ongoing boss battle in a boss room, and UnlockedEmblem.
  /// </summary>
  public bool CanUseEmblem {
    get {
      if (!DungeonManager.Instance) {
        return false;
      }

      bool isIntermediateAvailableForEmblem = DungeonManager.Instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate;
      bool isWandererCountryPortal = DungeonManager.Instance.culture == ItemMaster.Culture.Wanderer && !isIntermediateAvailableForEmblem;
      bool isWandererIntermediate = DungeonManager.Instance.culture == ItemMaster.Culture.Wanderer && isIntermediateAvailableForEmblem;
      bool isUnknownOrMerchant = DungeonManager.Instance.culture == ItemMaster.Culture.Unknown ||
                                 DungeonManager.Instance.culture == ItemMaster.Culture.Merchant;

      bool isAvailableForDungeon = !isWandererCountryPortal && !isUnknownOrMerchant && !isWandererIntermediate;

      return GameManager.Instance.IsWillInDungeon()
        && !GameManager.Instance._dungeonPortal
        && GetEmblemCost() <= Instance.heroMerchantStats.gold.Value
        && canUseEmblem
        && !DungeonManager.Instance.currentDungeonRoom.isSecret
        && !(DungeonManager.Instance.currentDungeonRoom is DungeonBossRoom && ((DungeonBossRoom)DungeonManager.Instance.currentDungeonRoom).isBossBattle)
        && UnlockedEmblem
        && isAvailableForDungeon;
    }
  }

  /// <summary>
  /// Needs an element at index 1 of maxDungeonLevelVisited greater than 1; an array of length 0 or
  /// 1 counts as locked.
  /// </summary>
  public bool UnlockedEmblem {
    get {
      return GameManager.Instance.currentGameSlot.maxDungeonLevelVisited.Length > 1 &&
             GameManager.Instance.currentGameSlot.maxDungeonLevelVisited[1] > 1;
    }
  }

  /// <summary>
  /// Same dungeon rule as IsPendantAvailable: any culture except Unknown and Merchant. It also
  /// requires canUseMirror and UnlockedMirror but checks no gold.
  /// </summary>
  public bool CanUseMirror {
    get {
      if (!DungeonManager.Instance) {
        return false;
      }

      bool isIntermediateAvailableForMirror = DungeonManager.Instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate;
      bool isWandererCountryPortal = DungeonManager.Instance.culture == ItemMaster.Culture.Wanderer && !isIntermediateAvailableForMirror;
      bool isWandererIntermediate = DungeonManager.Instance.culture == ItemMaster.Culture.Wanderer && isIntermediateAvailableForMirror;
      bool isUnknownOrMerchant = DungeonManager.Instance.culture == ItemMaster.Culture.Unknown ||
                                 DungeonManager.Instance.culture == ItemMaster.Culture.Merchant;

      bool isAvailableForDungeon = isWandererIntermediate || isWandererCountryPortal || !isUnknownOrMerchant;

      return GameManager.Instance.IsWillInDungeon() && canUseMirror && UnlockedMirror && isAvailableForDungeon;
    }
  }

  /// <summary>
  /// Needs the element at index 1 of maxDungeonLevelVisited to be above 0, one step lower than
  /// UnlockedEmblem's threshold.
  /// </summary>
  public bool UnlockedMirror {
    get {
      return GameManager.Instance.currentGameSlot.maxDungeonLevelVisited.Length > 1 &&
             GameManager.Instance.currentGameSlot.maxDungeonLevelVisited[1] > 0;
    }
  }
  /// <summary>
  /// Static, but it reads _instance fields, so a HeroMerchant must already exist. Cost is a base
  /// from merchantPendantNeededMoney times (1 + pendantIncrementPerLevel × floor), cut to int. For
  /// example, a base of 1000, an increment of 0.1 and floor 2 give 1000 × 1.2 = 1200, and a New
  /// Game Plus factor of 1.5 would make it 1800.
  /// </summary>
  public static int GetPendantCost() {
    float ngpCostFactor = 1f;
    GameSlot slot = GameManager.Instance.currentGameSlot;
    // In New Game Plus exactly one of these two flags holds, so ngpCostFactor is always replaced
    // there; outside New Game Plus it stays 1 and is not applied anyway.
    bool isNewGamePlusDLC = slot.gameType == GameSlot.GameType.NewGamePlus && !slot.wasDlcCompleted;
    bool isPostDLC = slot.gameType == GameSlot.GameType.NewGamePlus && slot.wasDlcCompleted;

    if (isNewGamePlusDLC) {
      ngpCostFactor = Constants.GetFloat("ngpItemsValueFactor");
    }

    if (isPostDLC) {
      ngpCostFactor = Constants.GetFloat("ngpPostDLCItemsValueFactor");
    }

    // An intermediate dungeon takes its base price from the entry for its intermediateCulture
    // instead of _lastDungeonCulture.
    if (DungeonManager.Instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate) {
      float cost = (float)Constants.GetIntArray("merchantPendantNeededMoney")[(int)DungeonManager.Instance.intermediateInfo.intermediateCulture] * (1f + Constants.GetFloat("pendantIncrementPerLevel") * _instance._currentDungeonLevel);
      if (GameManager.Instance.currentGameSlot.gameType == GameSlot.GameType.NewGamePlus) {
        cost *= ngpCostFactor;
      }

      return (int)cost;
    }
    else {
      float cost = (float)Constants.GetIntArray("merchantPendantNeededMoney")[(int)_instance._lastDungeonCulture] * (1f + Constants.GetFloat("pendantIncrementPerLevel") * _instance._currentDungeonLevel);

      // Wanderer dungeons discard the value just computed and use the last entry of the money
      // table together with their own per-level increment.
      if (DungeonManager.Instance.culture == ItemMaster.Culture.Wanderer) {
        cost = Constants.GetIntArray("merchantPendantNeededMoney").LastOrDefault() * (1f + Constants.GetFloat("pendantIncrementPerLevelForWanderer") * _instance._currentDungeonLevel);
      }

      if (GameManager.Instance.currentGameSlot.gameType == GameSlot.GameType.NewGamePlus) {
        cost *= ngpCostFactor;
      }

      return (int)cost;
    }
  }

  /// <summary>
  /// Same formula as GetPendantCost, using merchantEmblemNeededMoney, emblemIncrementPerLevel and
  /// always _lastDungeonCulture. The starting factor of 0 is never applied, because New Game Plus
  /// always sets one of the two factors before the multiply.
  /// </summary>
  public static int GetEmblemCost()
  {
    float ngpCostFactor = 0f;
    GameSlot slot = GameManager.Instance.currentGameSlot;
    bool isNewGamePlusDLC = slot.gameType == GameSlot.GameType.NewGamePlus && !slot.wasDlcCompleted;
    bool isPostDLC = slot.gameType == GameSlot.GameType.NewGamePlus && slot.wasDlcCompleted;

    if (isNewGamePlusDLC) {
      ngpCostFactor = Constants.GetFloat("ngpItemsValueFactor");
    }

    if (isPostDLC) {
      ngpCostFactor = Constants.GetFloat("ngpPostDLCItemsValueFactor");
    }

    float cost = (float)Constants.GetIntArray("merchantEmblemNeededMoney")[(int)_instance._lastDungeonCulture] * (1f + Constants.GetFloat("emblemIncrementPerLevel") * _instance._currentDungeonLevel);

    if (GameManager.Instance.currentGameSlot.gameType == GameSlot.GameType.NewGamePlus) {
      cost *= ngpCostFactor;
    }

    return (int)cost;
  }

  /// <summary>
  /// Assigns through the property so the combat exit events and HUD changes run.
  /// </summary>
  public void ExitCombatState() {
    Debug.Log("Exiting combat state");
    IsInCombat = false;
  }

  public event Action EnteredInCombat;

  public event Action ExitInCombat;

  /// <summary>
  /// Keeps the first HeroMerchant as the singleton and destroys the GameObject of any later one.
  /// </summary>
  private void Awake() {
    if (_instance == null) {
      _instance = gameObject.GetComponent<HeroMerchant>();
    }
    else if (this != _instance) {
      GameObject.Destroy(gameObject);
    }
  }

  /// <summary>
  /// Must run before the hero is used: it sets the singleton, then initialises stats, inventory and
  /// controller before the mode change, which calls into all three. Test sessions start in dungeon
  /// mode, other sessions in the shop.
  /// </summary>
  public void Init() {
    _instance = this;

    heroMerchantStats = gameObject.GetComponent<HeroMerchantStats>();
    heroMerchantInventory = gameObject.GetComponent<HeroMerchantInventory>();
    heroMerchantController = gameObject.GetComponent<HeroMerchantController>();

    heroMerchantStats.Init();
    heroMerchantInventory.Init();
    heroMerchantController.Init();

    if (GameManager.Instance.isTest) {
      ChangeToDungeonModeWithReposition();
    }
    else {
      ChangeToShopModeWithReposition();
    }

    _lastDungeonCulture = ItemMaster.Culture.Golem;

    //Load quests from save file
    activeQuests = new List<ActiveQuest>();
    // Each restored quest also asks QuestManager to generate its item again.
    for (int i = 0; i < GameManager.Instance.currentGameSlot.willActiveQuests.Count; i++) {
      ActiveQuest ongoingQuest = GameManager.Instance.currentGameSlot.willActiveQuests[i];
      activeQuests.Add(ongoingQuest);
      QuestManager.GenerateItemForQuest(ongoingQuest.quest);
    }

    wishlistManager = new WishlistManager();
    wishlistManager.LoadFromString(GameManager.Instance.currentGameSlot.willWishlistedRecipes);

    isInCombat = false;
    // Each handler added from here on is removed again in OnDestroy.
    WorldDungeonDoor.OnDungeonPortalActivate += LoadDungeonScene;

    GameManager.Instance.OnTownLoaded += OnLevelTownWasLoaded;
    GameManager.Instance.OnTownLoaded += RepositionInShopPortal;
    GameManager.Instance.OnTownLoadedFromMainMenu += RepositionInShopOrDungeon;

    GameManager.Instance.OnDungeonLoaded += OnLevelDungeonWasLoaded;

    // Added after OnLevelTownWasLoaded and RepositionInShopPortal, so on a town load delegate
    // order runs healing and placement before the mode is chosen.
    GameManager.Instance.OnTownLoaded += ChangeModeOnSceneLoaded;
    GameManager.Instance.OnTownLoadedFromMainMenu += ChangeModeOnSceneLoaded;

    GameManager.Instance.OnSaveToDungeon += OnSave;
    GameManager.Instance.OnSaveFromDungeon += OnSave;

    TimeManagerV2.Instance.OnDayTimeChange += TimeManagerV2_OnDayTimeChange;
  }

  /// <summary>
  /// Reloads the wishlist from the current save slot; before Init has created the manager it does
  /// nothing.
  /// </summary>
  public void RefreshDLCRelatedData() {
    if (wishlistManager == null) return;
    wishlistManager.LoadFromString(GameManager.Instance.currentGameSlot.willWishlistedRecipes);
  }

  /// <summary>
  /// Every change of day time re-checks quest deadlines, so a quest due today fails once the
  /// afternoon begins.
  /// </summary>
  private void TimeManagerV2_OnDayTimeChange(DayTime obj) {
    CheckQuestsCompletion();
  }

  /// <summary>
  /// Drops one random database item at Will's position, then schedules itself again after 1.5
  /// seconds; the CancelInvoke first keeps more than one repeat from being queued.
  /// </summary>
  void DropRandomItem() {
    ItemMaster item = ItemDatabase.GetItems().GetRandom();

    if (item != null) {
      ItemStack stack = ItemStack.Create(item, 1);
      stack.Drop(transform.position, 30f);
    }

    CancelInvoke("DropRandomItem");
    Invoke("DropRandomItem", 1.5f);
  }

  /// <summary>
  /// Expires overdue quests first, so quests that failed since the last check are saved as
  /// completed rather than active.
  /// </summary>
  private void OnSave(GameSlot slot) {
    CheckQuestsCompletion();

    slot.willActiveQuests.Clear();
    for (int i = 0; i < activeQuests.Count; i++) {
      slot.willActiveQuests.Add(activeQuests[i]);
    }

    foreach (ActiveQuest activeQuest in completedQuests) {
      slot.completedQuests.Add(activeQuest.completeDay, activeQuest);
    }

    completedQuests.Clear();

    slot.willWishlistedRecipes = wishlistManager.SaveToString();
  }

  /// <summary>
  /// A quest counts as expired when its day is before today, or it is today and the time is
  /// Afternoon; for example, with a completeDay of 10 it fails on day 11, or on day 10 once
  /// afternoon starts. The loop runs over a copy because CompleteQuest removes entries from
  /// activeQuests.
  /// </summary>
  public void CheckQuestsCompletion()
  {
    int today = MoonlighterCalendar.TotalDays;

    List<ActiveQuest> questsToCheck = new List<ActiveQuest>(activeQuests);
    for (int i = 0; i < questsToCheck.Count; i++) {
      ActiveQuest activeQuest = questsToCheck[i];

      bool questDateExpired = activeQuest.completeDay < today;
      bool questTimeExpired = activeQuest.completeDay == today && TimeManagerV2.Instance.CurrrentDayTime == DayTime.Afternoon;

      if (questDateExpired || questTimeExpired) {
        activeQuest.failed = true;
        CompleteQuest(activeQuest);
      }
    }

    activeQuests.RemoveAll(x => x.completeDay < today || x.completeDay == today && TimeManagerV2.Instance.CurrrentDayTime == DayTime.Afternoon);
  }

  /// <summary>
  /// The body runs once per quest thanks to the completed flag: it removes the quest's items from
  /// the shop and records the quest in completedQuests. Removal from activeQuests happens whether
  /// or not the quest was already completed.
  /// </summary>
  public void CompleteQuest(ActiveQuest activeQuest) {
    if (!activeQuest.completed) {
      activeQuest.completed = true;
      ItemMaster targetItem = ItemDatabase.GetItemByName(activeQuest.quest.target);
      int limit = activeQuest.quest.quantity;

      if (targetItem == null) {
        // If there's no target item, it should be a "Kill X enemies" quest, which doesn't require deliver the shard
        targetItem = ItemDatabase.GetItemByName(activeQuest.quest.killQuestTarget);
        limit = -1; // Only one shard should be required, so removing any of them is valid
      }

      ShopManager.Instance.RemoveItems(targetItem, limit);
      completedQuests.Add(activeQuest);
    }

    activeQuests.RemoveAll(x => x == activeQuest);
  }

  /// <summary>
  /// Clears the singleton, destroys the familiars' objects, and unhooks the event handlers from
  /// Init when their owners still exist.
  /// </summary>
  public void OnDestroy() {
    _instance = null;

    if (familiars != null && familiars.Count > 0) {
      foreach (FamiliarBase familiar in familiars) {
        Destroy(familiar.gameObject);
      }
    }

    if (GameManager.Instance) {
      WorldDungeonDoor.OnDungeonPortalActivate -= LoadDungeonScene;

      GameManager.Instance.OnTownLoaded -= OnLevelTownWasLoaded;
      GameManager.Instance.OnTownLoaded -= RepositionInShopPortal;
      GameManager.Instance.OnTownLoadedFromMainMenu -= RepositionInShopOrDungeon;

      GameManager.Instance.OnDungeonLoaded -= OnLevelDungeonWasLoaded;

      GameManager.Instance.OnTownLoaded -= ChangeModeOnSceneLoaded;
      GameManager.Instance.OnTownLoadedFromMainMenu -= ChangeModeOnSceneLoaded;

      GameManager.Instance.OnSaveToDungeon -= OnSave;
      GameManager.Instance.OnSaveFromDungeon -= OnSave;
    }

    if (TimeManagerV2.Instance) {
      TimeManagerV2.Instance.OnDayTimeChange -= TimeManagerV2_OnDayTimeChange;
    }
  }

  /// <summary>
  /// Debug-only shortcuts, each held with Left Control: C re-places Will, H gives a potion, Q
  /// teleports to the current room's camera point, T swaps town and dungeon, B jumps to the end of
  /// the floor.
  /// </summary>
  private void Update() {
    if (GameManager.IsDebugEnabled) {
      if (Input.GetKeyDown(KeyCode.C) && Input.GetKey(KeyCode.LeftControl)) {
        RepositionInShopOrDungeon();
      }

      if (Input.GetKeyDown(KeyCode.H) && Input.GetKey(KeyCode.LeftControl)) {
        ItemStack item = heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Potion);

        // When the equipped potion stack has room, one more potion is added to it.
        if (item && item.FreeStack > 0) {
          item.Quantity++;
          heroMerchantInventory.SetEquippedItemByType(item, HeroMerchantInventory.EquipmentSlot.Potion);
        }
        else if (!item) {
          ItemMaster potion = null;
          var gamePlusLvl = GameManager.Instance.GetCurrentGamePlusLevel();
          // With the Wanderer DLC controller present the stronger potion is tried first, and HP
          // Potion IV is the fallback when that lookup gives null.
          if(WandererDLCController.Instance) potion = ItemDatabase.GetItemByName("HP Potion VIII", gamePlusLvl);
          if(potion == null) potion = ItemDatabase.GetItemByName("HP Potion IV", gamePlusLvl);
          if (potion != null) {
            item = ItemStack.Create(potion, 1);
            heroMerchantInventory.SetEquippedItemByType(item, HeroMerchantInventory.EquipmentSlot.Potion);
          }
        }
        else
        {
          // When the equipped stack is full, a new potion goes to the bag; if TryAddItem succeeds
          // and leaves the created stack with quantity 0, that stack's object is destroyed.
          ItemMaster newItem = ItemDatabase.GetItemByName("HP Potion IV");
          item = ItemStack.Create(newItem,1);

          if (heroMerchantInventory.TryAddItem(item) && item.Quantity == 0)
          {
            Destroy(item.gameObject);
          }
        }          
      }

      if (Input.GetKeyDown(KeyCode.Q) && Input.GetKey(KeyCode.LeftControl)) {
        DungeonManager dungeonManager = DungeonManager.Instance;

        if (dungeonManager != null) {
          heroMerchantController.TeleportTo(dungeonManager.currentDungeonRoom.cameraObjective.transform.position);
        }
      }

      if (Input.GetKeyDown(KeyCode.T) && Input.GetKey(KeyCode.LeftControl) && GameManager.Instance.NotLoadingScene && GUIManager.Instance.canOpenPanels) {
        SwapTestScene();
      }

      if (Input.GetKeyDown(KeyCode.B) && Input.GetKey(KeyCode.LeftControl)) {
        TeleportToFloorEnd();
      }
    }
  }

  /// <summary>
  /// This method can only be called on the debug mode on the editor or on a debug build
  /// To call this method directly hit Control + B with the game running
  /// </summary>
  public void TeleportToFloorEnd() {
    // The current room is exited first. With a boss room, Will is placed at the entry point of the
    // room behind the first non-null boss-room door; otherwise he is placed near the next-level
    // door. Each branch then updates the camera target, sets that room as current and activates
    // it.
    DungeonManager dungeonMng = DungeonManager.Instance;
    if(dungeonMng != null) {
      dungeonMng.currentDungeonRoom.ExitRoom();

      if(dungeonMng.bossRoom != null) {
        DungeonDoor doorToEntrance = dungeonMng.bossRoom.roomDoors.Find(x => x);
        heroMerchantController.TeleportTo(doorToEntrance.playerEnterDestinyRoomPoint.position);
        CameraManager.Instance.followTarget = doorToEntrance.destinationRoom.cameraObjective.gameObject;
        CameraManager.Instance.TeleportCameraToPoint(doorToEntrance.destinationRoom.cameraObjective.gameObject);
        dungeonMng.currentDungeonRoom = doorToEntrance.destinationRoom;
        dungeonMng.currentDungeonRoom.gameObject.SetActive(true);
      }
      else {
        var nextLevelDoor = DungeonManager.Instance.GetComponentInChildren<NextLevelDoor>(true);

        //We need to teleport Will closer to the door so rooms on the other side don't get loaded.
        var pathToRoomDoor = nextLevelDoor.doorRoom.transform.position - nextLevelDoor.transform.position;
        // A quarter of the way from the door toward its room: with the door at (0,0) and the room
        // at (0,20), Will lands at (0,5).
        heroMerchantController.TeleportTo(nextLevelDoor.transform.position + pathToRoomDoor * 0.25f);
        CameraManager.Instance.followTarget = nextLevelDoor.doorRoom.cameraObjective.gameObject;
        CameraManager.Instance.TeleportCameraToPoint(nextLevelDoor.doorRoom.cameraObjective.gameObject);
        dungeonMng.currentDungeonRoom = nextLevelDoor.doorRoom;
        dungeonMng.currentDungeonRoom.gameObject.SetActive(true);
      }

      FamiliarsManager.TeleportFamiliarsToWill();
    }
  }

  /// <summary>
  /// Only cultures whose numeric value lies from 1 to 5 start a dungeon; anything else is ignored.
  /// Setting the floor to -1 makes the increment in LoadNextLevelDungeonScene produce floor 0.
  /// </summary>
  public void LoadDungeonScene(ItemMaster.Culture culture, bool istest = false) {
    if (((int)culture >= 1) && ((int)culture <= 5)) {
      _lastDungeonCulture = culture;
      _currentDungeonLevel = -1;

      LoadNextLevelDungeonScene(culture, istest);
      heroMerchantController.UpdateTrailByCulture(culture);
    }
  }

  /// <summary>
  /// Unlike LoadDungeonScene, the floor counter is kept, so the next increment continues the run
  /// from the intermediate dungeon.
  /// </summary>
  public void LoadDungeonSceneFromIntermediateDungeon(ItemMaster.Culture culture, bool istest = false) {
    if (((int)culture >= 1) && ((int)culture <= 5)) {
      _lastDungeonCulture = culture;

      LoadNextLevelDungeonScene(culture, istest);
      heroMerchantController.UpdateTrailByCulture(culture);
    }
  }

  /// <summary>
  /// Restores culture and floor from the emblem data saved in the slot; the floor is not
  /// incremented because GameManager loads the scene directly.
  /// </summary>
  public void LoadDungeonSceneFromEmblemPortal() {
    GameSlot slot = GameManager.Instance.currentGameSlot;
    ItemMaster.Culture culture = slot.emblemDungeon.culture;

    if ((int)culture >= 1 && (int)culture <= 5) {
      _lastDungeonCulture = slot.emblemDungeon.culture;
      _currentDungeonLevel = slot.emblemDungeon.floor;

      GameManager.Instance.LoadDungeonSceneFromEmblemPortal();
      heroMerchantController.UpdateTrailByCulture(_lastDungeonCulture);
    }
  }

  /// <summary>
  /// Advances the floor and then loads it. Reaching floor 1 of the Golem dungeon outside a test
  /// session unlocks the rival once. OnFloorChange is raised whether or not the culture passed the
  /// range check.
  /// </summary>
  public void LoadNextLevelDungeonScene(ItemMaster.Culture culture, bool istest = false) {
    _currentDungeonLevel++;
    if (!istest && culture == ItemMaster.Culture.Golem && _currentDungeonLevel == 1 && !GameManager.Instance.currentGameSlot.townboardSaveInfo.rivalAvailable) {
      GameManager.Instance.currentGameSlot.townboardSaveInfo.UnlockRival();
    }
    if (((int)culture >= 1) && ((int)culture <= 5)) {
      GameManager.Instance.LoadDungeonScene(culture, _currentDungeonLevel, true, istest);
    }

    if (OnFloorChange != null) OnFloorChange(culture, _currentDungeonLevel);
  }

  public void LoadDungeonSceneWithLastCulture() {
    LoadNextLevelDungeonScene(_lastDungeonCulture);
  }

  /// <summary>
  /// Besides loading the town, the floor counter goes back to 0, which lowers later pendant and
  /// emblem costs.
  /// </summary>
  public void LoadTownScene() {
    GameManager.Instance.LoadTownSceneFromDungeon();
    _currentDungeonLevel = 0;
    heroMerchantController.UpdateTrailByCulture(ItemMaster.Culture.Merchant);
  }

  public void SwapTestScene() {
    if (GameManager.Instance.IsDungeonSceneLoaded()) {
      LoadTownScene();
    }
    else {
      LoadDungeonScene(_lastDungeonCulture, istest: false);
    }
  }

  /// <summary>
  /// From town, a pending emblem-portal load takes priority and its flag is cleared afterwards;
  /// otherwise the last dungeon culture starts a new run at floor 0.
  /// </summary>
  public void SwapScene() {
    if (GameManager.Instance.IsTownSceneLoaded()) {

      if (GameManager.Instance.isSceneLoadedFromEmblemPortal) {
        GameManager.Instance.LoadDungeonSceneFromEmblemPortal();
        ChangeToDungeonMode();
        GameManager.Instance.isSceneLoadedFromEmblemPortal = false;
      }
      else {
        LoadDungeonScene(_lastDungeonCulture);
      }
    }
    else if (GameManager.Instance.IsDungeonSceneLoaded()) {
      LoadTownScene();
    }
  }

  /// <summary>
  /// Destroys every live player effect except amulet and trick-weapon effects, so those survive
  /// death.
  /// </summary>
  public void DestroyEffects() {
    List<MoonlighterEffect> allPlayerEffects = MoonlighterEffectRegistry.GetEffects(MoonlighterEffect.EffectDamageTarget.Player);
    allPlayerEffects.ForEach(x => {
      if (x && !(x is AmuletMoonlighterEffect) && !(x is TrickWeaponEffect)) {
        x.Destroy();
      }
    });
  }

  /// <summary>
  /// When an angel amulet effect exists it is used up instead of running the death steps below.
  /// Otherwise effects are cleared, any active trigger is deactivated, OnDie is raised, and an
  /// achievement unlocks when the bag's item count reaches its slot count.
  /// </summary>
  public void OnWillDeathAnimationEnded() {
    if (MoonlighterEffectRegistry.GetEffect<AngelAmuletEffect>() == null) {
      PlayPixelatedEffect(1.5f);
      GUIManager.Instance.AllowPanelChange();
      DestroyEffects();

      if (heroMerchantController._activatedTrigger && heroMerchantController._activatedTrigger.IsActive) {
        heroMerchantController._activatedTrigger.DeactivateWithCollider();
      }

      if (OnDie != null) {
        OnDie();
      }

      if (heroMerchantInventory.GetBagItemCount() >= heroMerchantInventory.slots.Length) {
        EvsaLin.Platforms.Platform.Achievements.UnlockAchievement("DEATH_INVENTORY_FULL");
      }
    }
    else {
      MoonlighterEffectRegistry.GetEffect<AngelAmuletEffect>().UseAmuletEffect();
    }
  }

  /// <summary>
  /// Charges the cost before anything else, releases and blocks the current trigger, and locks the
  /// GUI. Panel changes are allowed only long enough to close the current panel, then prevented
  /// again while the pendant plays. The controller calls OnPendantUsed when it is done.
  /// </summary>
  public void UseMerchantPendant() {
    if (CanUsePendant) {
      addGold(-GetPendantCost());

      if (heroMerchantController._activatedTrigger) {
        heroMerchantController._activatedTrigger.DeactivateWithCollider();
        heroMerchantController._activatedTrigger.BlockInteraction();
        heroMerchantController._activatedTrigger = null;
      }

      GUIManager.Instance.canOpenPause = false;
      GUIManager.Instance.AllowPanelChange();
      GUIManager.Instance.DisableCurrentPanel();
      GUIManager.Instance.PreventPanelChange();

      HUDManager.Instance.DisableBossHealthBarAndName();

      heroMerchantController.UsePendant(OnPendantUsed);
      GameManager.Instance.PauseGame(0f);
    }
  }

  /// <summary>
  /// Unlocks panel changes just long enough to open the results panel, then locks them again.
  /// </summary>
  private void OnPendantUsed() {
      GUIManager.Instance.AllowPanelChange();
      GUIManager.Instance.GoToResultsPanel(false);
      GUIManager.Instance.PreventPanelChange();
  }

  /// <summary>
  /// Checks fewer conditions than CanUseEmblem: the flag, a secret room, being in a dungeon scene,
  /// enough gold, a cleared room and not being in combat. On success the cost is taken and a portal
  /// opens at Will's position.
  /// </summary>
  public void UseMerchantEmblem() {
    if(!canUseEmblem) {
      return;
    }

    if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom.isSecret)
    {
      return;
    }

    Debug.Log("Using merchant emblem");
    int cost = GetEmblemCost();

    if ((GameManager.Instance.IsDungeonSceneLoaded()) && ((float)heroMerchantStats.gold.Value >= cost) && DungeonManager.Instance.currentDungeonRoom.isRoomCleared && !IsInCombat) {
      addGold(-cost);
      GameManager.Instance.OpenPortalInDungeon(transform.position);
      GUIManager.Instance.DisableCurrentPanel();
    }
  }

  /// <summary>
  /// Pays the stack's raw price × quantity × a random factor between the configured minimum and
  /// maximum, truncated and never below minMirrorTotalGold. For example, a raw price of 100, 3
  /// items and a factor of 0.4 give 120 gold.
  /// </summary>
  public void UseMerchantMirror(ItemStack stack) {
    float mirrorPercentage = UnityEngine.Random.Range(Constants.GetFloat("minMirrorPercentage"), Constants.GetFloat("maxMirrorPercentage"));
    int rawPrice = ItemPriceManager.Instance.GetRawCorrectPrice(stack.master);
    int price = (int)(rawPrice * stack.Quantity * mirrorPercentage);
    price = Mathf.Max(Constants.GetInt("minMirrorTotalGold"), price);
    addGold(price);
  }

  /// <summary>
  /// Resets combat-related controller state, heals fully and deactivates familiars. The armor
  /// animator trigger is sent only when a character animator exists.
  /// </summary>
  public void ChangeToShopMode() {
    Debug.Log("Changing to shop mode");
    heroMerchantController.SetStepSound("will_step_town_wood");
    currentMode = HeroMerchantMode.ShopMode;
    heroMerchantController.HideHeroMerchantArmor();

    if (heroMerchantController.characterAnimator != null) {
      heroMerchantController.characterAnimator.SetTrigger("ChangeToShopMode");
      heroMerchantController.characterAnimator.SetBool("IsShopMode", true);
      heroMerchantController.SetArmorAnimatorTrigger("ChangeToShopMode");
    }

    heroMerchantController.SetDefaultMode();
    heroMerchantController.ResetCurrentWeaponAnimator();
    heroMerchantController.ResetCharacterSecondaryAttacks();
    heroMerchantController.ResetSpeedFactor();
    heroMerchantController.StopVibration();
    heroMerchantController.DisableAbilityTrail();
    heroMerchantController.canAttack = false;
    heroMerchantStats.RecoverAllHealth();
    FamiliarsManager.ActivateFamiliars(false);
  }

  /// <summary>
  /// Assigning IsInCombat here raises OnCombatStanceChange every time, and ExitInCombat too when
  /// Will was in combat. Familiars are spawned and activated before being teleported to Will.
  /// </summary>
  public void ChangeToDungeonMode() {
    Debug.Log("Changing to dungeon mode");
    currentMode = HeroMerchantMode.DungeonMode;
    heroMerchantController.ShowHeroMerchantArmor();
    
    if (heroMerchantController.characterAnimator != null) {
      heroMerchantController.characterAnimator.SetTrigger("ChangeToDungeonMode");
      heroMerchantController.characterAnimator.SetBool("IsShopMode", false);
    }
    heroMerchantController.SetDefaultMode();
    heroMerchantController.canAttack = true;
    IsInCombat = false;
    heroMerchantController.ResetSpeedFactor();
    FamiliarsManager.SpawnEquippedFamiliar();
    FamiliarsManager.ActivateFamiliars(true);
    FamiliarsManager.TeleportFamiliarsToWill();
  }

  /// <summary>
  /// Coroutine that loads a prefab asynchronously and hands the loaded asset itself to the
  /// callback; when nothing loads at that path the callback is skipped.
  /// </summary>
  IEnumerator LoadAndInstantiate(string resourcesPath, Action<GameObject> callback) {
    ResourceRequest req = Resources.LoadAsync<GameObject>(resourcesPath);
    yield return req;

    if (req.asset) {
      callback(req.asset as GameObject);
    }
  }

  #region Localization

  private void InitializeLocalization(string filepath) {
  }

  #endregion

  /// <summary>
  /// Runs only for a living Will after a boss culture has been recorded; he is healed, his movement
  /// and attacks are restored, and he is placed at the first object tagged PortalInitialPosition,
  /// or at the origin when none exists.
  /// </summary>
  private void OnLevelTownWasLoaded() {
    if (heroMerchantStats.isDead == false && GameManager.Instance.bossDefeatedCulture != ItemMaster.Culture.Unknown) {
      heroMerchantStats.RecoverAllHealth();
      heroMerchantController.ResetSpeedFactor();
      heroMerchantController.ResetCurrentWeaponAnimator();
      heroMerchantController.EnableMoveInput();
      heroMerchantController.canAttack = true;

      List<GameObject> merchantInitialPosition = new List<GameObject>(GameObject.FindGameObjectsWithTag("PortalInitialPosition"));

      if (merchantInitialPosition.Count != 0) {
        transform.localPosition = merchantInitialPosition[0].transform.position;
      }
      else {
        transform.localPosition = Vector3.zero;
      }
    }
  }

  /// <summary>
  /// Tutorial loads and emblem-portal loads leave the hero art and attack state alone.
  /// </summary>
  private void OnLevelDungeonWasLoaded(bool isTutorial) {
    if (!isTutorial && !GameManager.Instance.isSceneLoadedFromEmblemPortal) {
      heroMerchantController.EnableHeroMerchantArt();
      heroMerchantController.canAttack = true;
    }
  }

  /// <summary>
  /// Mode changes first and placement second; the placement uses the first object tagged
  /// InitialPosition, or the origin.
  /// </summary>
  public void ChangeToShopModeWithReposition() {
    ChangeToShopMode();

    List<GameObject> merchantInitialPosition = new List<GameObject>(GameObject.FindGameObjectsWithTag("InitialPosition"));
    if (merchantInitialPosition.Count != 0) {
      transform.localPosition = merchantInitialPosition[0].transform.position;
    }
    else {
      transform.localPosition = Vector3.zero;
    }

    InputManager.SetupInternal();
    heroMerchantStats.RecoverAllHealth();
  }

  /// <summary>
  /// Places Will before changing mode, because ChangeToDungeonMode teleports the familiars to his
  /// position and they should land at the new spot.
  /// </summary>
  public void ChangeToDungeonModeWithReposition() {
    List<GameObject> merchantInitialPosition = new List<GameObject>(GameObject.FindGameObjectsWithTag("InitialPosition"));
    if (merchantInitialPosition.Count != 0) {
      transform.localPosition = merchantInitialPosition[0].transform.position;
    }
    else {
      transform.localPosition = Vector3.zero;
    }

    ChangeToDungeonMode();

    InputManager.SetupInternal();
    heroMerchantStats.SetVencible();
  }

  /// <summary>
  /// With the Developer boss culture recorded and Will alive, the camera switches to the town area
  /// and Will moves to the portal marker. Both the transform and the Rigidbody2D are moved so he is
  /// in place at once and at the next physics step. For any other culture only the camera changes.
  /// </summary>
  public void RepositionInShopPortal() {
    if (GameManager.Instance.bossDefeatedCulture == ItemMaster.Culture.Developer && !heroMerchantStats.isDead) {
      List<GameObject> portalPosition = new List<GameObject>(GameObject.FindGameObjectsWithTag("PortalInitialPosition"));
      CameraManager.Instance.SetTownArea();
      CameraManager.Instance.SetFollowTarget();

      if (portalPosition.Count != 0) {
        transform.position = portalPosition[0].transform.position;
        GetComponent<Rigidbody2D>().MovePosition(portalPosition[0].transform.position);
      } else {
        transform.position = Vector3.zero;
        GetComponent<Rigidbody2D>().MovePosition(Vector2.zero);
      }
    } else if (GameManager.Instance.bossDefeatedCulture != ItemMaster.Culture.Developer) {
      CameraManager.Instance.SetDungeonEntrancesArea();
      CameraManager.Instance.SetFollowTarget();
    }
  }

  /// <summary>
  /// In town the camera first moves to the storage point. The bag HUD is shown only when no
  /// InitialPosition marker is found.
  /// </summary>
  public void RepositionInShopOrDungeon() {
    if(GameManager.Instance.IsTownSceneLoaded())
      CameraManager.Instance.MoveTo(ShopManager.Instance.references.storageCameraPoint.position,.1f);
    List<GameObject> merchantInitialPosition = new List<GameObject>(GameObject.FindGameObjectsWithTag("InitialPosition"));

    if (merchantInitialPosition.Count != 0) {
      transform.position = merchantInitialPosition[0].transform.position;
      GetComponent<Rigidbody2D>().MovePosition(merchantInitialPosition[0].transform.position);
    } else {
      transform.position = Vector3.zero;
      GetComponent<Rigidbody2D>().MovePosition(Vector2.zero);
      HUDManager.Instance.ShowBagInfo();
    }
  }

  /// <summary>
  /// A dead Will is left alone. A dungeon scene, or a town reached from a dungeon, gives dungeon
  /// mode; only a town loaded from the main menu gives shop mode.
  /// </summary>
  public void ChangeModeOnSceneLoaded() {
    if (heroMerchantStats.isDead == false) {
      if (GameManager.Instance.IsDungeonSceneLoaded()) {
        ChangeToDungeonMode();
      } else if (GameManager.Instance.isTownLoadedFromMainmenu) {
        ChangeToShopMode();
      } else {
        ChangeToDungeonMode();
      }
    }
  }

  public void PlayPixelatedEffect(float duration) {
    CameraManager.Instance.PlayPixelatedEffect(duration);
  }

  public void SetPixelatedEffet(float value) {
    CameraManager.Instance.SetPixelBoyShaderValue(value);
  }

  /// <summary>
  /// Applies a signed change and clamps at zero: with 50 gold, -80 or -50 both leave 0. The HUD
  /// receives the change and the new total.
  /// </summary>
  public void addGold(int amount) {
    if ((int)(float)heroMerchantStats.gold.Value + amount > 0) {
      heroMerchantStats.gold.Value += amount;
    }
    else {
      heroMerchantStats.gold.Value = 0;
    }
    GUIManager.Instance.HUDSPanel.UpdateGoldQuantity(amount, heroMerchantStats.gold.Value);
  }

  public int GetCurrentGold() {
    return (int)(float)heroMerchantStats.gold.Value;
  }

  public int GetCurrentSlimeCoins() {
    return (int)(float)heroMerchantStats.slimeCoins.Value;
  }

  /// <summary>
  /// Same clamping as addGold, applied to slime coins.
  /// </summary>
  public void AddSlimeCoins(int amount) {
    if ((int)(float)heroMerchantStats.slimeCoins.Value + amount > 0) {
      heroMerchantStats.slimeCoins.Value += amount;
    }
    else {
      heroMerchantStats.slimeCoins.Value = 0;
    }
    GUIManager.Instance.HUDSPanel.UpdatedSlimeCoinsQuantity(amount, heroMerchantStats.slimeCoins.Value);
  }

  /// <summary>
  /// The HUD receives the balance as it was before being zeroed as its change value.
  /// </summary>
  public void DepleteSlimeCoins() {
    int amount = (int)(float)heroMerchantStats.slimeCoins.Value;
    heroMerchantStats.slimeCoins.Value = 0;
    GUIManager.Instance.HUDSPanel.UpdatedSlimeCoinsQuantity(amount, heroMerchantStats.slimeCoins.Value);
  }

  public string GetLastObjectToDealDamage()
  {
    return _lastObjectToDealDamage;
  }

  /// <summary>
  /// Sets maximum and current absorption together, so the barrier starts full.
  /// </summary>
  public void SetAbsorption(float absorption)
  {
    heroMerchantStats.absorption.maxValue = absorption;
    heroMerchantStats.absorption.Value = absorption;
  }

  /// <summary>
  /// Town scenes zero the strength but still run the hit through. Self damage skips defense,
  /// invincibility, sound, vibration and closing the bag; ItemDrain also drops three bag items. The
  /// hit then goes through one shield charge, then absorption, then health, in that order.
  /// </summary>
  public void DealDamageToPlayer(float attackStrength, string damageSource, DamageType type = DamageType.Normal, Enemy enemySource = null) {
    if (GameManager.Instance.IsTownSceneLoaded()) {
      attackStrength = 0;
    }

    if (!heroMerchantStats.isDead) {
      float hitStrength = attackStrength;
      float targetDefense = heroMerchantStats.defense.Value;

      float totalDamage = hitStrength;
      if (type != DamageType.Self) {
        totalDamage = CalcHitDamage(hitStrength, targetDefense);
      }

      List<MoonlighterEffect> amuletEffects = MoonlighterEffectRegistry.GetEffects<AmuletMoonlighterEffect>();
      amuletEffects.ForEach(x => {
        if (x is IModifyEnemyDamage effect) {
          totalDamage += effect.GetEnemyExtraDamageValue(totalDamage, type);
        }
      });

      // The expression reduces to totalDamage clamped between 0 and health plus absorption: with
      // 40 health, 10 absorption and 70 damage, 50 goes on.
      float currentHealth = heroMerchantStats.currentHealth.Value + heroMerchantStats.absorption.Value;
      float leftoverDamage = Mathf.Clamp(currentHealth - (currentHealth - totalDamage), 0, currentHealth);

      //Close bag if enter in combat.
      if (leftoverDamage >= 0 && (GUIManager.Instance.CurrentInventory != null)) {
        if (type != DamageType.Self) {
          GUIManager.Instance.DisableCurrentPanel();
        }
      }

      _lastObjectToDealDamage = damageSource;

      // Shield damage
      if (heroMerchantStats.shield.Value > 0) {
        heroMerchantStats.shield.Value--;
        leftoverDamage = 0;

        if (type != DamageType.Self) {
          heroMerchantStats.SetInvencible(1);
          heroMerchantController.StartPlayingInvencibilityEffect(1);
          heroMerchantController.SetIntangibleMode();
        }

        PlayShieldAnimation();
        QuantitytIndicatorManager.Instance.InstantiateFloatingDamageIndicator(totalDamage, transform.position, heroMerchantStats.currentHealth.maxValue, heroMerchantStats.currentHealth.Value, gameObject, false);
      }

      // Absorption damage
      if (leftoverDamage > 0 && heroMerchantStats.absorption.Value > 0) {
        // With 30 damage and 10 absorption, 20 is left for health below.
        float missingDamage = Mathf.Max(0, leftoverDamage - heroMerchantStats.absorption.Value);
        heroMerchantStats.absorption.Value -= leftoverDamage;
        leftoverDamage = missingDamage;

        // What the absorption can't hold goes on to health below, which locks it itself.
        if (type != DamageType.Self && leftoverDamage <= 0) {
          MasterAudio.PlaySound("will_damaged");

          heroMerchantStats.SetInvencible(1);
          heroMerchantController.StartPlayingInvencibilityEffect(1);
          heroMerchantController.SetIntangibleMode();
        }

        QuantitytIndicatorManager.Instance.InstantiateFloatingDamageIndicator(totalDamage, transform.position, heroMerchantStats.currentHealth.maxValue, heroMerchantStats.currentHealth.Value, gameObject, false);
      }

      if(leftoverDamage > 0) {
        heroMerchantStats.currentHealth.Value -= leftoverDamage;

        if (type != DamageType.Self) {
          MasterAudio.PlaySound("will_damaged");

          heroMerchantStats.SetInvencible(1);
          heroMerchantController.StartPlayingInvencibilityEffect(1);
          heroMerchantController.SetIntangibleMode();

          if (damageSource != "DamageOverTime") {
            // Shake strength grows with the share of maximum health lost; damage-over-time hits
            // skip the shake and the red flash.
            CameraManager.Instance.Rumble(Constants.GetFloat("damagedScreenShakeDuration"), (leftoverDamage / heroMerchantStats.currentHealth.maxValue) * Constants.GetFloat("damagedScreenShakeForce"), UnityEngine.Random.insideUnitSphere.normalized);
            GUIManager.Instance.Flash(new Color(1, 0, 0, 0.5f), 0.02f);
          }
        }

        QuantitytIndicatorManager.Instance.InstantiateFloatingDamageIndicator(totalDamage, transform.position, heroMerchantStats.currentHealth.maxValue, heroMerchantStats.currentHealth.Value, gameObject, false);
      }

      if (OnDealedDamage != null) {
        OnDealedDamage(leftoverDamage, enemySource);
      }

      if (type != DamageType.Self) {
        heroMerchantController.VibrateForTime(Constants.GetFloat("willDamagedVibrationIntensity"), Constants.GetFloat("willDamagedVibrationDuration"));
      }

      if(type == DamageType.ItemDrain) {
        heroMerchantInventory.DropRandomItems(3);
      }
    }
  }

  public void PlayDamagedTimeScaleEffect()
  {
    GameManager.Instance.SetGameSpeedForTime(Constants.GetFloat("damagedEffectTimeScale"), Constants.GetFloat("damagedEffectTimeScaleDuration"));
  }

  Tween _tweenShieldLoss;
  Tween _tweenShieldLossWave;
  public SpriteAnimationData willShieldLossAnimation;
  public SpriteAnimationData willShieldLossWaveAnimation;
  public SpriteRenderer spriteRendererWillShieldLoss;
  public SpriteRenderer spriteRendererWillShieldLossWave;
  /// <summary>
  /// Restarts a tween that is still alive, otherwise enables the renderer and creates a new one.
  /// OnKill clears the field and hides the renderer, so the next call builds it again. Both tweens
  /// use SetUpdate(true), so they ignore time scale.
  /// </summary>
  void PlayShieldAnimation() {
    if (_tweenShieldLoss != null) {
      _tweenShieldLoss.Restart(true);
    } else {
      spriteRendererWillShieldLoss.enabled = true;
      _tweenShieldLoss = willShieldLossAnimation.PlayOnSpriteRenderer(spriteRendererWillShieldLoss).SetUpdate(true);
      _tweenShieldLoss.OnKill(() => {
        _tweenShieldLoss = null;
        spriteRendererWillShieldLoss.enabled = false;
      });
    }

    // The wave starts two frames of the main animation later: at 12 fps that is 2/12 ≈ 0.17
    // seconds.
    float delay = 2f / willShieldLossAnimation.fps;
    if (_tweenShieldLossWave != null) {
      _tweenShieldLossWave.Restart(true);
    } else {
      spriteRendererWillShieldLossWave.enabled = true;
      _tweenShieldLossWave = willShieldLossWaveAnimation.PlayOnSpriteRenderer(spriteRendererWillShieldLossWave).SetUpdate(true).SetDelay(delay);
      _tweenShieldLossWave.OnKill(() => {
        _tweenShieldLossWave = null;
        spriteRendererWillShieldLossWave.enabled = false;
      });
    }
  }

  /// <summary>
  /// Defense is a percentage of the hit, rounded to a whole number: strength 20 and defense 33
  /// block 6.6 → 7, leaving 13. Defense of 100 or more leaves 0.
  /// </summary>
  public virtual float CalcHitDamage(float hitStrength, float targetDefense) {
    //x% de defensa
    float totalDefense = Mathf.RoundToInt(hitStrength * (targetDefense / 100f));
    //Restamos el daño recibido con la defensa total del enemigo
    float totalDamage = Mathf.Clamp(hitStrength - totalDefense, 0, float.PositiveInfinity);

    return totalDamage;
  }

  public int GetDungeonLevel() {
    return _currentDungeonLevel;
  }

  public void ResetDungeonLevel() {
    _currentDungeonLevel = 0;
  }

  public void DoDeathVibration() {
    heroMerchantController.DoDeathVibration();
  }

  /// <summary>
  /// Heals fully, makes Will invincible through SetInvencible(0) and moves him to the flying layer.
  /// </summary>
  [ContextMenu("Set God Mode")]
  public void SetGodMode() {
    heroMerchantStats.RecoverAllHealth();
    heroMerchantStats.SetInvencible(0);

    SetFlying(true);

    _isGodModeEnabled = true;
  }

  LayerMask previousLayerToGodMode;
  private bool _flying;

  /// <summary>
  /// SetFlying(true) stores the current layer before the controller switches to the flying layer;
  /// SetFlying(false) restores the layer saved by the last SetFlying(true).
  /// </summary>
  public void SetFlying(bool newFlying) {
    _flying = newFlying;
    if (_flying) {
      previousLayerToGodMode = (LayerMask)gameObject.layer;
      heroMerchantController.SetFlyingLayer();
    }
    else {
      gameObject.layer = (int)previousLayerToGodMode;
    }
  }

  [ContextMenu("Set Normal Mode")]
  public void SetNormalMode() {
    heroMerchantStats.SetVencible();

    SetFlying(false);

    _isGodModeEnabled = false;
  }

  public bool IsGodModeEnabled() {
    return _isGodModeEnabled;
  }

  /// <summary>
  /// True while the ability in either ability slot is in use; both slots must hold an item for this
  /// to be read.
  /// </summary>
  public bool IsMerchantRolling()
  {
    return heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Ability1).Ability.isInUse || heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Ability2).Ability.isInUse;
  }

  internal bool IsFlying() {
    return _flying;
  }

  /// <summary>
  /// Self skips defense and all hit feedback in DealDamageToPlayer; ItemDrain also drops three bag
  /// items.
  /// </summary>
  public enum DamageType {
    Normal, ItemDrain, Self, Magic
  }

  public enum HeroMerchantMode {
    DungeonMode,ShopMode
  }
}
