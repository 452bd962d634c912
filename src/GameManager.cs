/*
 * Runs the game's top level from a single object kept in Instance. Start boots the platform
 * services and data files, reads the save file, then opens the main menu additively.
 * PreloadGameSlot normalizes the save to SLOT_COUNT slots and picks the newest valid one, while
 * SaveAll and SaveSlotOnGoToDungeon let listeners and managers write into currentGameSlot before
 * the file is written. Scene changes are additive coroutines that clear NotLoadingScene while they
 * run and raise events when they finish. It also owns the time scale, keeping the chosen game
 * speed apart from pauses and short hit-pauses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using EvsaLin.Languages.I2;
using EvsaLin.Platforms;
using EvsaLin.Resources;
using EvsaLin.SaveData;
using FullSerializer;
using I2.Loc;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Conducts the game: boots the platform and the data, keeps the save file with its slots, loads a
/// slot and moves between the main menu, the town and the dungeon scenes.
/// </summary>
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the static handlers check it before touching the slot.
    /// </summary>
    public static GameManager Instance;
    public static bool IsDebugEnabled;

    /// <summary>
    /// Raised with true by PauseGame and with false by UnpauseGame.
    /// </summary>
    public static Action<bool> OnGamePaused;
    /// <summary>
    /// Raised after the town scene is up, both when a slot loads and when the game returns from a
    /// dungeon.
    /// </summary>
    public static Action OnTownLoadStarted;
    /// <summary>
    /// Each handler returns a coroutine; LoadTownSceneCoroutine awaits them one at a time with
    /// bossDefeatedCulture.
    /// </summary>
    public static Func<ItemMaster.Culture, IEnumerator> PrepareCinematicOnReturnFromDungeonEvent;

    /// <summary>
    /// PreloadGameSlot pads or trims the saved slot array to this length.
    /// </summary>
    public const int SLOT_COUNT = 3;
    public const string SAVE_FILE = "gamesave.json";
    /// <summary>
    /// Scenes are loaded additively and found again by these names, so they must match the build's
    /// scene names.
    /// </summary>
    public const string MAIN_MENU_SCENE = "MainMenu";
    public const string TOWN_SCENE = "Town";
    public const string DUNGEON_SCENE = "Dungeon";

    public event Action OnTownLoaded;
    public event Action OnTownLoadedFromMainMenu;
    public event Action OnExitToMainMenu;
    public event Action<bool> OnDungeonLoaded;
    /// <summary>
    /// Raised before the save made when entering a dungeon from the town, so listeners can write
    /// their state into the slot.
    /// </summary>
    public event Action<GameSlot> OnSaveToDungeon;
    /// <summary>
    /// Raised by SaveAll and by the save on returning to town, before the file is written.
    /// </summary>
    public event Action<GameSlot> OnSaveFromDungeon;

    public GameSaveData gameSaveData;
    /// <summary>
    /// Null when the save holds no valid slot; the save methods return early in that case.
    /// </summary>
    public GameSlot currentGameSlot;
    /// <summary>
    /// Handed to the return-from-dungeon cinematic handlers.
    /// </summary>
    public ItemMaster.Culture bossDefeatedCulture;

    public bool isGamePaused;
    /// <summary>
    /// False while a scene-loading coroutine runs.
    /// </summary>
    public bool NotLoadingScene = true;
    public bool isSceneLoadedFromEmblemPortal;
    public bool isTownLoadedFromMainmenu;
    /// <summary>
    /// Kept from LoadDungeonScene and passed on by OnDungeonLoaded; a test run skips the save on
    /// entry.
    /// </summary>
    public bool isTest;
    public bool debug;
    public bool consoleDebug;
    public bool CanSave = true;

    /// <summary>
    /// Set by OpenPortalInDungeon; null when the portal prefab can't be loaded.
    /// </summary>
    public EmblemPortal _dungeonPortal;
    public EmblemPortal _townPortal;
    /// <summary>
    /// Filled in Awake from child objects, inactive ones included.
    /// </summary>
    public List<Moonlighter.DLC.IDLCController> dlcControllers = new List<Moonlighter.DLC.IDLCController>();

    /// <summary>
    /// The speed chosen by SetGameSpeed, restored after a pause or a hit-pause.
    /// </summary>
    private float _gameSpeed = 1f;
    /// <summary>
    /// The pending restore of a hit-pause, killed when a new one replaces it.
    /// </summary>
    private Tween _gameSpeedTween;
    private bool _isPlayingGlitchForRazer;
    private bool _isPlayingGlitchForLogitech;
    /// <summary>
    /// Fraction of a second carried between frames so that only whole seconds reach the slot.
    /// </summary>
    private float _playTime;

    /// <summary>
    /// The handlers are static methods, so removing them before adding keeps at most one
    /// subscription of each, even if Awake runs again.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        // The game-content DLC controllers live on the managers' objects beside this one.
        dlcControllers.AddRange(GetComponentsInChildren<Moonlighter.DLC.IDLCController>(true));
        // A finished tutorial scene is kept in the slot, so loading it again resumes at the next.
        TutorialManager.OnTutorialSceneFinished -= KeepTutorialProgress;
        TutorialManager.OnTutorialSceneFinished += KeepTutorialProgress;
        // The slot counts the hero's deaths for the end-game achievement.
        HeroMerchant.OnDie -= CountDeath;
        HeroMerchant.OnDie += CountDeath;
    }

    /// <summary>
    /// Ignored when no slot is loaded.
    /// </summary>
    private static void CountDeath()
    {
        if (Instance && Instance.currentGameSlot != null)
        {
            Instance.currentGameSlot.achievements.willDeaths++;
        }
    }

    /// <summary>
    /// Example: finishing tutorial scene 2 stores 3, the scene to resume at.
    /// </summary>
    private static void KeepTutorialProgress(int scene)
    {
        if (Instance && Instance.currentGameSlot != null)
        {
            Instance.currentGameSlot.playedTutorial = scene + 1;
        }
    }

    /// <summary>
    /// Counts the time played in the loaded slot, in whole seconds.
    /// </summary>
    private void Update()
    {
        // Time spent in the main menu is not counted.
        if (currentGameSlot == null || !(IsTownSceneLoaded() || IsDungeonSceneLoaded()))
        {
            return;
        }
        // Unscaled time keeps counting while the game is paused. Example: 0.4 carried over plus a
        // 0.7 frame gives 1.1, so 1 second is added and 0.1 is kept.
        _playTime += Time.unscaledDeltaTime;
        currentGameSlot.achievements.totalPlayTime += (long)_playTime;
        _playTime -= (long)_playTime;
    }

    /// <summary>
    /// The order matters: the platform must report its controller ready before the DLC and
    /// achievement services start, the items bundle is loaded before ItemDatabase is given it, and
    /// the familiars' bundle comes before their resources.
    /// </summary>
    private IEnumerator Start()
    {
        Platform.Init();
        while (!Platform.IsControllerInitialized)
        {
            yield return null;
        }

        Platform.DLC.Init();
        Platform.DLC.CheckOwnership();

        Platform.Achievements.Init(new MoonlighterAchievements());
        Platform.Achievements.AddExpansion(new MoonlighterAchievementsExpansion1());
        // The platform's services are components added by Init; they start on the next frame.
        yield return null;

        Constants.ReadDefaultFile();
        ItemDatabase.ReadDefaultFile();
        var itemsBundle = ResourceController.GetBundle("items");
        itemsBundle.LoadBundleSync();
        ItemDatabase.SetAssetBundle(itemsBundle.bundle);
        QuestManager.ReadDefaultFile();
        EnemyStatManager.Instance.ReadDefaultFile();
        OptionsManager.ReadDefaultFile();

        yield return FamiliarsManager.LoadBundle();
        yield return FamiliarsManager.LoadResources();

        PreloadGameSlot();
        // No slot is loaded yet, so the local stats start empty; PreloadGameSlot guarantees the
        // global dictionary exists.
        Platform.Achievements.LoadStats(new Dictionary<string, float>(), gameSaveData.globalAchievementStats);

        if (PlaylistManager.Instance)
        {
            PlaylistManager.Instance.StartMainMenuPlaylist();
        }
        if (RazerChromaController.Instance)
        {
            RazerChromaController.Instance.PlayAnimation(RazerChromaController.RazerAnimationRegistry.Town);
        }

        // Loaded additively, so this manager's own scene stays loaded.
        yield return SceneManager.LoadSceneAsync(MAIN_MENU_SCENE, LoadSceneMode.Additive);
        Debug.Log("GameManager - Main menu reached");
    }

    #region Save

    public void HardResetSave()
    {
        // An empty save with SLOT_COUNT slots; every saved slot is dropped.
        gameSaveData = new GameSaveData(SLOT_COUNT);
    }

    /// <summary>
    /// A fresh slot with a nonzero seed; callers set its type and save time.
    /// </summary>
    public void ResetSlot(int index)
    {
        var slot = new GameSlot();
        // Random.Range excludes its integer maximum, so the seed lies between 1 and int.MaxValue
        // minus 1 and is never 0.
        slot.seed = UnityEngine.Random.Range(1, int.MaxValue);
        // One entry per equipment slot, as the hero's inventory saves them; the hero starts with
        // the roll in both ability slots.
        for (int i = 0; i < (int)HeroMerchantInventory.EquipmentSlot.Count; i++)
        {
            slot.willEquippedItems.Add(new ItemSaveInfo());
        }
        var roll = ItemDatabase.GetItemByName("Roll");
        slot.willEquippedItems[(int)HeroMerchantInventory.EquipmentSlot.Ability1] = new ItemSaveInfo(roll, 1);
        slot.willEquippedItems[(int)HeroMerchantInventory.EquipmentSlot.Ability2] = new ItemSaveInfo(roll, 1);
        // index must lie from 0 to SLOT_COUNT minus 1, or the array write throws.
        gameSaveData.gameSlots[index] = slot;
    }

    /// <summary>
    /// Reads the save file and marks, in every slot, the DLC it needs that this platform can't
    /// give.
    /// </summary>
    public void PreloadGameSlot()
    {
        // The reset comes first so a missing file leaves an empty save, and the deserializer fills
        // that object in place.
        HardResetSave();
        byte[] bytes = Platform.CloudSave.ReadBytes(SAVE_FILE);
        if (bytes != null)
        {
            FsJSONManager.Deserialize(Encoding.UTF8.GetString(bytes), ref gameSaveData);
        }
        // Example: a file with 2 slots gives a 3-slot array whose last slot is null; one with 4
        // keeps the first 3.
        if (gameSaveData.gameSlots == null || gameSaveData.gameSlots.Length != SLOT_COUNT)
        {
            var slots = new GameSlot[SLOT_COUNT];
            if (gameSaveData.gameSlots != null)
            {
                Array.Copy(gameSaveData.gameSlots, slots, Mathf.Min(SLOT_COUNT, gameSaveData.gameSlots.Length));
            }
            gameSaveData.gameSlots = slots;
        }
        if (gameSaveData.globalAchievementStats == null)
        {
            gameSaveData.globalAchievementStats = new Dictionary<string, float>();
        }

        foreach (var slot in gameSaveData.gameSlots)
        {
            // Empty slots are skipped here and by GetMostRecentSlot.
            if (slot == null)
            {
                continue;
            }
            slot.FixGameSlot();
            // The DLC checks are redone on every read, so nothing from an earlier read carries
            // over.
            slot.hasInvalidDLC = false;
            slot.invalidDLC = new List<DLCHandle>();
            slot.notFoundDLCs = new List<string>();
            foreach (var dlcSave in slot.dlc)
            {
                // An unknown DLC name is kept as its raw id for the pop-ups; a known but invalid
                // DLC is kept as its handle. Either one flags the slot.
                var handle = Platform.DLC.GetByName(dlcSave.id);
                if (handle == null)
                {
                    slot.notFoundDLCs.Add(dlcSave.id);
                    slot.hasInvalidDLC = true;
                }
                else if (!handle.IsValid)
                {
                    slot.invalidDLC.Add(handle);
                    slot.hasInvalidDLC = true;
                }
            }
        }
        // Null when no slot is valid.
        currentGameSlot = GetMostRecentSlot();
    }

    public void SerializeGameSlot()
    {
        fsData data;
        FsJSONManager.Serialize(gameSaveData, out data);
        // Written as compressed JSON in UTF-8 through the platform's cloud save.
        Platform.CloudSave.WriteBytes(SAVE_FILE, Encoding.UTF8.GetBytes(fsJsonPrinter.CompressedJson(data)));
    }

    /// <summary>
    /// Lets every manager write its state into the current slot, then writes the file.
    /// </summary>
    public void SaveAll()
    {
        // Listeners write into the slot first, then the managers; the time is stamped before
        // serializing so the file holds it.
        if (currentGameSlot == null)
        {
            return;
        }
        if (OnSaveFromDungeon != null)
        {
            OnSaveFromDungeon(currentGameSlot);
        }
        SaveCultureInfo();
        SaveLastPrizePerItem();
        SaveRecipesSeen();
        SaveStats();
        currentGameSlot.timeLastSave = DateTime.UtcNow;
        SerializeGameSlot();
    }

    /// <summary>
    /// Unlike SaveAll, this skips the culture and price data and raises OnSaveToDungeon instead of
    /// OnSaveFromDungeon.
    /// </summary>
    public void SaveSlotOnGoToDungeon(bool showSaveIcon = false)
    {
        if (currentGameSlot == null)
        {
            return;
        }
        if (showSaveIcon && HUDManager.Instance)
        {
            HUDManager.Instance.ShowSavingAnimation();
        }
        if (OnSaveToDungeon != null)
        {
            OnSaveToDungeon(currentGameSlot);
        }
        SaveRecipesSeen();
        SaveStats();
        currentGameSlot.timeLastSave = DateTime.UtcNow;
        SerializeGameSlot();
    }

    /// <summary>
    /// The recipes and enchantments the player has seen, by item name, for RecipeManager.Init.
    /// </summary>
    private void SaveRecipesSeen()
    {
        // Both lists are replaced entirely, each entry marked as seen.
        currentGameSlot.recipesSeen = RecipeManager.Instance.GetSeenRecipes().ConvertAll(x => new RecipeDiscoverSaveInfo() { name = x.craftedItemName, seen = true });
        currentGameSlot.enchantmentsSeen = RecipeManager.Instance.GetSeenEnchantments().ConvertAll(x => new RecipeDiscoverSaveInfo() { name = x.itemName, seen = true });
    }

    private void SaveStats()
    {
        if (Platform.Achievements == null)
        {
            return;
        }
        // The dictionaries are copied, so later stat changes don't alter what the slot holds until
        // the next save.
        currentGameSlot.achievements.stats = new Dictionary<string, float>(Platform.Achievements.GetLocalStats());
        gameSaveData.globalAchievementStats = new Dictionary<string, float>(Platform.Achievements.GetGlobalStats());
    }

    public void SaveCultureInfo()
    {
        if (currentGameSlot == null || CultureManager.Instance == null)
        {
            return;
        }
        var discovered = new List<ItemDiscoverSaveInfo>();
        // Goes through every culture value and skips those the manager has no info for; the whole
        // discovered list is replaced.
        foreach (ItemMaster.Culture culture in Enum.GetValues(typeof(ItemMaster.Culture)))
        {
            var info = CultureManager.Instance.GetCultureInfo(culture);
            if (info == null)
            {
                continue;
            }
            foreach (var item in info.GetDiscoveredItems())
            {
                discovered.Add(new ItemDiscoverSaveInfo() { name = item.name, plusLevel = item.plusLevel });
            }
        }
        currentGameSlot.itemsDiscovered = discovered;
    }

    /// <summary>
    /// Records the price last set for each item placed in the shop's showcases.
    /// </summary>
    public void SaveLastPrizePerItem()
    {
        if (currentGameSlot == null || ShopManager.Instance == null)
        {
            return;
        }
        // Rebuilt from scratch, holding only items with a price above 0.
        currentGameSlot.lastPrizePerItem = new List<ShowcasePrizeSaveInfo>();
        foreach (var item in ItemDatabase.GetItems())
        {
            int price = ItemPriceManager.Instance.GetLastSettedPrice(item);
            if (price > 0)
            {
                currentGameSlot.lastPrizePerItem.Add(new ShowcasePrizeSaveInfo() { name = item.name, prize = price });
            }
        }
    }

    /// <summary>
    /// The valid slot saved last, or null when none is valid.
    /// </summary>
    public GameSlot GetMostRecentSlot()
    {
        GameSlot result = null;
        foreach (var slot in gameSaveData.gameSlots)
        {
            // The comparison is strict, so when two slots share a save time the one with the lower
            // index wins.
            if (slot != null && slot.IsValid && (result == null || slot.timeLastSave > result.timeLastSave))
            {
                result = slot;
            }
        }
        return result;
    }

    /// <summary>
    /// 0 for a normal game, 1 for New Game Plus, 2 for New Game Plus after the DLC was completed.
    /// </summary>
    public int GetCurrentGamePlusLevel()
    {
        // Any game type other than NewGamePlus gives 0.
        if (currentGameSlot == null || currentGameSlot.gameType != GameSlot.GameType.NewGamePlus)
        {
            return 0;
        }
        return currentGameSlot.wasDlcCompleted ? 2 : 1;
    }

    public static void SaveOptions(string file, byte[] bytes)
    {
        Platform.CloudSave.WriteBytes(file, bytes);
    }

    public static byte[] LoadOptions(string file)
    {
        return Platform.CloudSave.ReadBytes(file);
    }

    public static string LoadBindings(string name)
    {
        return LoadText(name);
    }

    public static string LoadGUIBindings(string name)
    {
        return LoadText(name);
    }

    private static string LoadText(string name)
    {
        // Returns an empty string when the file is missing or can't be read.
        byte[] bytes = Platform.CloudSave.Exists(name) ? Platform.CloudSave.ReadBytes(name) : null;
        return bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// One pop-up for each DLC that the slot needs and this platform can't give.
    /// </summary>
    public static IEnumerator ShowInvalidDLCPopUps(GameSlot slot)
    {
        // Ids that were not found appear as stored; invalid DLCs appear under their localized
        // display names.
        var names = new List<string>(slot.notFoundDLCs);
        names.AddRange(slot.invalidDLC.ConvertAll(x => Localization.Get(x.info.displayNameKey)));
        foreach (var name in names)
        {
            bool closed = false;
            InfoPopUp.Show(name, () => closed = true);
            // Each pop-up must be closed before the next one opens.
            while (!closed)
            {
                yield return null;
            }
        }
    }

    #endregion

    #region Slot

    /// <summary>
    /// Makes the slot current, loads the town, enables the owned DLC and runs the per-slot inits.
    /// </summary>
    public void LoadSlot(GameSlot slot)
    {
        // The slot becomes current at once, before the coroutine does any loading.
        currentGameSlot = slot;
        StartCoroutine(LoadSlotCoroutine(slot));
    }

    private IEnumerator LoadSlotCoroutine(GameSlot slot)
    {
        NotLoadingScene = false;
        // The slot's stats go to the platform before the town and its managers start.
        Platform.Achievements.LoadStats(slot.achievements.stats, gameSaveData.globalAchievementStats);

        // The DLC controllers follow the town's managers (its time of day), so the town comes first.
        isTownLoadedFromMainmenu = true;
        yield return SceneManager.LoadSceneAsync(TOWN_SCENE, LoadSceneMode.Additive);
        PlayLightsForRazer("Town");
        // Every controller is disabled first, then each one enabled for a valid DLC it can manage;
        // a controller that manages several loaded DLCs gets OnSlotLoaded once for each of them.
        foreach (var controller in dlcControllers)
        {
            controller.Disable();
        }
        foreach (var handle in Platform.DLC.GetLoadedDLCs(x => x.IsValid))
        {
            foreach (var controller in dlcControllers.FindAll(x => x.CanManageDLC(handle)))
            {
                controller.OnSlotLoaded(slot);
                controller.Enable();
            }
        }

        // The managers take the slot before the town's shop, hero, time and HUD are initialized
        // below.
        CultureManager.Instance.Init(slot);
        // The recipe files are scaled by the slot's game type, so they are read per slot.
        RecipeManager.Instance.LoadFromFile("recipes");
        RecipeManager.Instance.LoadNewGamePlusRecipes();
        RecipeManager.Instance.Init(slot);
        ItemPriceManager.Instance.Init();
        ItemEffectManager.Instance.Init();

        // Raised while the main menu is still loaded; the menu is unloaded right after, without
        // waiting.
        if (OnTownLoadStarted != null)
        {
            OnTownLoadStarted();
        }
        UnloadMainMenuScene();

        if (ShopManager.Instance)
        {
            ShopManager.Instance.Init();
        }
        // The day's listeners (an owned expansion's morning offers) read Will's bag, and the HUD
        // reads his stats: his Init makes both.
        if (HeroMerchant.Instance)
        {
            HeroMerchant.Instance.Init();
        }
        if (TimeManagerV2.Instance)
        {
            TimeManagerV2.Instance.Init();
        }
        if (HUDManager.Instance)
        {
            HUDManager.Instance.Init();
        }

        // A new game's first tutorial scene closes the loading panel itself.
        if (slot.playedTutorial > 0)
        {
            CloseLoadingPanel();
        }
        NotLoadingScene = true;
        if (OnTownLoadedFromMainMenu != null)
        {
            OnTownLoadedFromMainMenu();
        }

        if (slot.playedTutorial < TutorialManager.SCENE_COUNT)
        {
            // The tutorial resumes at the stored scene index; once every scene has been played, no
            // tutorial manager is created.
            new GameObject("TutorialManager").AddComponent<TutorialManager>().Start(slot.playedTutorial);
        }
    }

    #endregion

    #region Scenes

    public bool IsTownSceneLoaded()
    {
        return SceneManager.GetSceneByName(TOWN_SCENE).isLoaded;
    }

    public bool IsDungeonSceneLoaded()
    {
        return SceneManager.GetSceneByName(DUNGEON_SCENE).isLoaded;
    }

    public bool IsWillInDungeon()
    {
        return IsDungeonSceneLoaded();
    }

    public bool IsWillInWandererDLCDungeon()
    {
        // Requires the dungeon manager to exist as well as the scene.
        return IsDungeonSceneLoaded() && DungeonManager.Instance && DungeonManager.Instance.culture == ItemMaster.Culture.Wanderer;
    }

    public void LoadDungeonScene(ItemMaster.Culture culture, int level, bool showLoading = true, bool isTest = false, bool saveOnEnter = true)
    {
        // Wanderer floors are built by WandererDLCController, which answers the same calls.
        if (culture == ItemMaster.Culture.Wanderer) return;
        // Stored here for OnDungeonLoaded to pass on.
        this.isTest = isTest;
        isSceneLoadedFromEmblemPortal = false;
        isTownLoadedFromMainmenu = false;
        // Only floor 0, the entry from town, saves, and a test run doesn't.
        if (level == 0 && saveOnEnter && !isTest)
        {
            SaveSlotOnGoToDungeon();
        }
        if (showLoading)
        {
            GUIManager.Instance.GoToDungeonLoadingPanel(true, culture, level, isTest);
        }
        PlayLightsForRazer(culture.ToString());
        StartCoroutine(LoadDungeonSceneCoroutine());
    }

    public void LoadDungeonSceneFromEmblemPortal()
    {
        isSceneLoadedFromEmblemPortal = true;
        isTownLoadedFromMainmenu = false;
        GUIManager.Instance.GoToDungeonLoadingPanel(true, currentGameSlot.emblemDungeon);
        PlayLightsForRazer(currentGameSlot.emblemDungeon.culture.ToString());
        StartCoroutine(LoadDungeonSceneCoroutine());
    }

    private IEnumerator LoadDungeonSceneCoroutine()
    {
        // The town and any previous dungeon are unloaded before the new dungeon loads, and loose
        // items are cleared in between.
        NotLoadingScene = false;
        if (IsTownSceneLoaded())
        {
            yield return SceneManager.UnloadSceneAsync(TOWN_SCENE);
        }
        if (IsDungeonSceneLoaded())
        {
            yield return SceneManager.UnloadSceneAsync(DUNGEON_SCENE);
        }
        DeleteAllDroppedItems();
        yield return SceneManager.LoadSceneAsync(DUNGEON_SCENE, LoadSceneMode.Additive);
        NotLoadingScene = true;
        if (OnDungeonLoaded != null)
        {
            OnDungeonLoaded(isTest);
        }
    }

    /// <summary>
    /// With showResults the results panel comes first, and it calls back here without it.
    /// </summary>
    public void LoadTownSceneFromDungeon(bool showResults = true)
    {
        if (showResults)
        {
            // The results panel calls back with false.
            GUIManager.Instance.GoToResultsPanel(false);
            return;
        }
        isSceneLoadedFromEmblemPortal = false;
        StartCoroutine(LoadTownSceneCoroutine());
    }

    public void LoadTownSceneFromEmblemPortal()
    {
        isSceneLoadedFromEmblemPortal = true;
        StartCoroutine(LoadTownSceneCoroutine());
    }

    private IEnumerator LoadTownSceneCoroutine()
    {
        // After the town loads, the cinematics run one at a time, then the slot is saved, the
        // loading panel closes and OnTownLoaded fires, in that order.
        NotLoadingScene = false;
        isTownLoadedFromMainmenu = false;
        GUIManager.Instance.GoToDungeonLoadingPanel(false);
        if (IsDungeonSceneLoaded())
        {
            yield return SceneManager.UnloadSceneAsync(DUNGEON_SCENE);
        }
        DeleteAllDroppedItems();
        yield return SceneManager.LoadSceneAsync(TOWN_SCENE, LoadSceneMode.Additive);
        PlayLightsForRazer("Town");
        if (OnTownLoadStarted != null)
        {
            OnTownLoadStarted();
        }

        if (PrepareCinematicOnReturnFromDungeonEvent != null)
        {
            // Handlers remove themselves, so the list is copied first.
            foreach (Func<ItemMaster.Culture, IEnumerator> handler in PrepareCinematicOnReturnFromDungeonEvent.GetInvocationList())
            {
                yield return StartCoroutine(handler(bossDefeatedCulture));
            }
        }

        // Only the listeners write into the slot here; SaveAll's manager steps are not run.
        if (OnSaveFromDungeon != null)
        {
            OnSaveFromDungeon(currentGameSlot);
        }
        currentGameSlot.timeLastSave = DateTime.UtcNow;
        SerializeGameSlot();

        CloseLoadingPanel();
        NotLoadingScene = true;
        if (OnTownLoaded != null)
        {
            OnTownLoaded();
        }
    }

    public void OpenPortalInDungeon(Vector3 position)
    {
        _dungeonPortal = SpawnPortal(position, DUNGEON_SCENE);
    }

    public void OpenPortalInTown(Vector3 position)
    {
        _townPortal = SpawnPortal(position, TOWN_SCENE);
    }

    private EmblemPortal SpawnPortal(Vector3 position, string scene)
    {
        // The prefab comes from Resources by name, and the target scene must already be loaded.
        var prefab = Resources.Load<GameObject>("EmblemPortal");
        if (prefab == null)
        {
            Debug.LogWarning("GameManager - No emblem portal prefab");
            return null;
        }
        var portal = Instantiate(prefab, position, Quaternion.identity);
        // Moved into that scene so it unloads with it.
        SceneManager.MoveGameObjectToScene(portal, SceneManager.GetSceneByName(scene));
        return portal.GetComponent<EmblemPortal>();
    }

    public void MoveGameObjectToDungeon(GameObject go)
    {
        SceneManager.MoveGameObjectToScene(go, SceneManager.GetSceneByName(DUNGEON_SCENE));
    }

    public void MoveGameObjectToTown(GameObject go)
    {
        SceneManager.MoveGameObjectToScene(go, SceneManager.GetSceneByName(TOWN_SCENE));
    }

    /// <summary>
    /// Only stacks without a parent are destroyed, so those held in inventories or showcases
    /// survive; FindObjectsOfType skips inactive objects.
    /// </summary>
    public void DeleteAllDroppedItems()
    {
        foreach (var stack in FindObjectsOfType<ItemStack>())
        {
            if (stack.transform.parent == null)
            {
                Destroy(stack.gameObject);
            }
        }
    }

    public void UnloadMainMenuScene()
    {
        if (SceneManager.GetSceneByName(MAIN_MENU_SCENE).isLoaded)
        {
            // Not awaited; the caller carries on while the menu unloads.
            SceneManager.UnloadSceneAsync(MAIN_MENU_SCENE);
        }
    }

    public void ReturnToMainMenu()
    {
        StartCoroutine(ReturnToMainMenuCoroutine());
    }

    /// <summary>
    /// The loading panel that covered a town load closes once the town is up.
    /// </summary>
    private static void CloseLoadingPanel()
    {
        var gui = GUIManager.Instance;
        if (gui && gui.dungeonLoadingPanel && gui.currentInventory == gui.dungeonLoadingPanel)
        {
            gui.DisableCurrentPanel();
        }
    }

    private IEnumerator ReturnToMainMenuCoroutine()
    {
        // Unpausing first puts the time scale back to the game speed.
        UnpauseGame();
        // The panel the game was left from (the pause panel) doesn't stay over the main menu.
        if (GUIManager.Instance)
        {
            GUIManager.Instance.DisableCurrentPanel();
        }
        if (OnExitToMainMenu != null)
        {
            OnExitToMainMenu();
        }
        foreach (var controller in dlcControllers)
        {
            controller.Disable();
        }
        if (IsDungeonSceneLoaded())
        {
            yield return SceneManager.UnloadSceneAsync(DUNGEON_SCENE);
        }
        if (IsTownSceneLoaded())
        {
            yield return SceneManager.UnloadSceneAsync(TOWN_SCENE);
        }
        // Will lasts for one slot: the next slot's town brings its own.
        if (HeroMerchant.Instance)
        {
            Destroy(HeroMerchant.Instance.gameObject);
        }
        // The save is read again from the file, so anything not yet written is lost and the
        // current slot becomes the newest valid one.
        PreloadGameSlot();
        if (PlaylistManager.Instance)
        {
            PlaylistManager.Instance.StartMainMenuPlaylist();
        }
        yield return SceneManager.LoadSceneAsync(MAIN_MENU_SCENE, LoadSceneMode.Additive);
    }

    public void ExitGame()
    {
        Application.Quit();
    }

    public void GoToCreditsEndGame()
    {
        CreditsPanel.ShowCredits(true);
    }

    /// <summary>
    /// After the credits: in the main menu its music comes back; in the town (the end-game credits,
    /// followed there by the New Game+ offer) the slot, now with the ending reached, is saved.
    /// </summary>
    public void ClosedCreditsPopup()
    {
        if (IsTownSceneLoaded())
        {
            SaveAll();
        }
        else if (PlaylistManager.Instance)
        {
            PlaylistManager.Instance.StartMainMenuPlaylist();
        }
    }

    public void PlayUnlockBossAnimationAfterEmblem(bool isWillDead)
    {
        var cinematics = FindObjectOfType<TownCinematics>();
        if (cinematics)
        {
            cinematics.PlayBossDoorUnlockAnimation(isWillDead);
        }
    }

    #endregion

    #region Time

    /// <summary>
    /// A time scale other than 0 gives a slowed pause.
    /// </summary>
    public void PauseGame(float timeScale = 0)
    {
        isGamePaused = true;
        Time.timeScale = timeScale;
        if (OnGamePaused != null)
        {
            OnGamePaused(true);
        }
    }

    public void UnpauseGame()
    {
        isGamePaused = false;
        // Restores the chosen game speed rather than 1.
        Time.timeScale = _gameSpeed;
        if (OnGamePaused != null)
        {
            OnGamePaused(false);
        }
    }

    public void SetGameSpeed(float speed)
    {
        _gameSpeed = speed;
        // While paused the new speed is only stored, and UnpauseGame applies it.
        if (!isGamePaused)
        {
            Time.timeScale = speed;
        }
    }

    public float GetCurrentGameSpeed()
    {
        return _gameSpeed;
    }

    /// <summary>
    /// A hit-pause: the time scale drops for a moment of real time, then comes back.
    /// </summary>
    public void SetGameSpeedForTime(float timeScale, float duration, bool overridePrevious = true)
    {
        // Does nothing while paused; with overridePrevious false, a hit-pause still running is
        // kept.
        if (isGamePaused || (!overridePrevious && _gameSpeedTween != null && _gameSpeedTween.IsActive()))
        {
            return;
        }
        if (_gameSpeedTween != null)
        {
            _gameSpeedTween.Kill();
        }
        Time.timeScale = timeScale;
        // The final true makes the delay ignore the time scale. Example: a scale of 0.1 for 0.2
        // lasts 0.2 real seconds. The restore is skipped if the game was paused meanwhile, so the
        // pause is not undone.
        _gameSpeedTween = DOVirtual.DelayedCall(duration, () =>
        {
            if (!isGamePaused)
            {
                Time.timeScale = _gameSpeed;
            }
        }, true);
    }

    #endregion

    #region Lighting

    public void StartGlitchEffectForRazen(bool loop)
    {
        _isPlayingGlitchForRazer = true;
        if (RazerChromaController.Instance)
        {
            RazerChromaController.Instance.PlayAnimation(RazerChromaController.RazerAnimationRegistry.Glitch);
        }
    }

    public void StopGlitchEffectForRazen()
    {
        _isPlayingGlitchForRazer = false;
        if (RazerChromaController.Instance)
        {
            RazerChromaController.Instance.PlayAnimation(RazerChromaController.RazerAnimationRegistry.None);
        }
    }

    public bool IsPlayingGlitchEffectForRazen()
    {
        return _isPlayingGlitchForRazer;
    }

    public void StartGlitchEffectForLogitech()
    {
        _isPlayingGlitchForLogitech = true;
    }

    public void StopGlitchEffectForLogitech()
    {
        _isPlayingGlitchForLogitech = false;
    }

    public bool IsPlayingGlitchEffectForLogitech()
    {
        return _isPlayingGlitchForLogitech;
    }

    /// <summary>
    /// The lights of an area by name: the town's, or a dungeon culture's; a culture without its own
    /// (not in the registry) parses to the registry's first, Unknown.
    /// </summary>
    private static void PlayLightsForRazer(string area)
    {
        RazerChromaController.RazerAnimationRegistry animation;
        Enum.TryParse(area, out animation);
        if (RazerChromaController.Instance)
        {
            RazerChromaController.Instance.PlayAnimation(animation);
        }
    }

    public void SetDamageRedFlashLightsForRazer()
    {
        if (RazerChromaController.Instance)
        {
            RazerChromaController.Instance.PlayAnimation(RazerChromaController.RazerAnimationRegistry.Hit);
        }
    }

    public void SetDamageRedFlashLightsForLogitech()
    {
    }

    #endregion
}

/// <summary>
/// Data asset describing one notebook tab: its culture, name, ornaments, background colour and an
/// optional DLC id.
/// </summary>
[CreateAssetMenu(menuName = "Scriptables/NotebookTabInfo")]
public class NotebookTabInfo : ScriptableObject
{
    public ItemMaster.Culture culture;
    public string cultureName;
	public string DLC_ID = string.Empty;

    public Sprite ornament1;
    public Sprite ornament2;
    public Color backgroundColor;
}

[CreateAssetMenu(menuName = "Scriptables/Color Table")]
public class RichTextColorTable : ScriptableObject
{
    [System.Serializable]
    public class RichTextColorTableEntry
    {
        public string key;
        public Color32 color;
    }

    [System.Serializable]
    public class RichTextSpriteTableEntry
    {
        public string key;
        public string spriteName;
    }

    public List<RichTextColorTableEntry> colorTable;
    public List<RichTextSpriteTableEntry> spriteTable;

    /// <summary>
    /// Each colour key marks paired spans that get the key's colour; each sprite key is replaced by
    /// an inline sprite tag with no closing tag. Entries apply in list order, each to the output of
    /// the one before.
    /// </summary>
    public string CheckTable(string sentence)
    {
        // Change all color tags
        string colorHexEnd = "</color>";
        for (int i = 0; i < colorTable.Count; i++)
        {
            // Get and build hex code
            Color32 color = colorTable[i].color;
            // The colour is written as #RRGGBBAA in hex; example: r 255, g 0, b 0, a 255 gives
            // #FF0000FF.
            string colorHexStart = "<color=" + string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.r, color.g, color.b, color.a) + ">";
            string token = colorTable[i].key;

            sentence = ChangeAllReferences(sentence, colorHexEnd, colorHexStart, token);
        }

        // With an empty end tag, ChangeAllReferences replaces every occurrence alone instead of in
        // pairs.
        colorHexEnd = string.Empty;

        // Change all sprite tags
        for (int i = 0; i < spriteTable.Count; i++)
        {
            string colorHexStart = "<sprite=\"" + spriteTable[i].spriteName + "\" index=0>";
            string token = spriteTable[i].key;

            sentence = ChangeAllReferences(sentence, colorHexEnd, colorHexStart, token);
        }

        return sentence;
    }

    /// <summary>
    /// Occurrences alternate between the start and end tags when an end tag is given. Example:
    /// token "*" in "a *b* c" becomes "a &lt;color=#...&gt;b&lt;/color&gt; c"; with an empty end
    /// tag each "*" becomes the start tag.
    /// </summary>
    private static string ChangeAllReferences(string sentence, string colorHexEnd, string colorHexStart, string token)
    {
        // Append all we need
        string newSentence = string.Empty;
        int initialIndex = 0;
        int tokenIndex = sentence.IndexOf(token);

        while (tokenIndex != -1)
        {
            newSentence += sentence.Substring(initialIndex, tokenIndex - initialIndex);
            newSentence += colorHexStart;

            initialIndex = tokenIndex + token.Length;

            // We only want to change the ending color in case there is one (this way we can support
            // other tags too, like images)
            if (!string.IsNullOrEmpty(colorHexEnd))
            {
                tokenIndex = sentence.IndexOf(token, initialIndex);
                // An odd number of paired tokens colours the rest of the sentence.
                if (tokenIndex == -1) return newSentence + sentence.Substring(initialIndex) + colorHexEnd;
                newSentence += sentence.Substring(initialIndex, tokenIndex - initialIndex);
                newSentence += colorHexEnd;

                initialIndex = tokenIndex + token.Length;
            }

            tokenIndex = sentence.IndexOf(token, initialIndex);
        }

        newSentence += sentence.Substring(initialIndex);
        sentence = newSentence;
        return sentence;
    }
}

[CreateAssetMenu(menuName = "Scriptables/OutsideZones/StorytellerStories")]
public class StorytellerStories : ScriptableObject
{
    public List<StorytellerStory> stories;

    private void Awake()
    {
        // The stories are sorted by ascending order when the asset wakes.
        stories.Sort((a, b) => a.order.CompareTo(b.order));
    }
}

[System.Serializable]
public class StorytellerStory
{
    public int order;
    [TermsPopup]
    public string titleKey;
    [TermsPopup]
    public string bodyKey;
    public ItemMaster.Culture cultureRequirement;
    [Tooltip("0, 1 or 2")]
    public int floorRequirement;

    public virtual bool IsUnlocked()
    {
        // The slot's deepest visited floor for the required culture must reach floorRequirement;
        // example: floor 2 visited and a requirement of 1 unlocks the story.
        int visitedFloor = GameManager.Instance.currentGameSlot.maxDungeonLevelVisited[(int)cultureRequirement];
        return visitedFloor >= floorRequirement;
    }

    public virtual bool HasBeenSelected()
    {
        // Save entries are matched by title key; a story with no entry counts as not selected.
        var storySaveInfo = GameManager.Instance.currentGameSlot.storiesSaveInfo.Find(x => x.key == titleKey);
        return storySaveInfo != null && storySaveInfo.hasBeenSelected;
    }

    public virtual bool IsRead()
    {
        var storySaveInfo = GameManager.Instance.currentGameSlot.storiesSaveInfo.Find(x => x.key == titleKey);
        return storySaveInfo != null && storySaveInfo.isRead;
    }
}
