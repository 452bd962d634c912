/*
 * Runs an expansion's content: CanManageDLC keeps the matching DLC handle, and Enable reads enemy
 * stats, items and recipes from it and then hooks game, door, dungeon, results, time and floor
 * events, all of which Disable removes again before clearing Instance. Expansion floors and
 * intermediate dungeons are built by coroutines that run PrepareDungeonGeneration (fade, unload
 * Town and Dungeon, reload Dungeon additively), then a generator fed with base-game and bundle
 * room databases, then EndDungeonGeneration to place the hero and reopen input and GUI. Progress
 * lives in saveInfo, which is read from the slot's DLC entry on slot load and written back as JSON
 * on dungeon saves and town mornings. Once the base game's Developer culture is defeated, an
 * introduction is armed through the bed's return-to-game action. Playing it marks the intro as
 * played, registers end-game recipes and spawns town spawners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using EvsaLin;
using EvsaLin.Languages.I2;
using EvsaLin.Platforms;
using I2.Loc;
using Moonlighter;
using Moonlighter.DLC.WandererDungeon.Cinematics;
using Moonlighter.DLC.WandererDungeon.Town;
using Moonlighter.DungeonGeneration;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.SceneManagement;
using DLCSpawner = Moonlighter.DLC.WandererDungeon.Town.DLCSpawner;


namespace Moonlighter.DLC.WandererDungeon
{
    /// <summary>
    /// One component serves all of these interfaces. Its static Instance is non-null only between
    /// Enable and Disable, and that is the state IsEnabled and IsDisabled test.
    /// </summary>
    public class WandererDLCController : MonoBehaviour, IDLCController,IDLCControllerSeasonalSpawner,IDLCControllerOverrideRoom, IDLCControllerFamiliarsManager, IDLCNotebookController,IResourceManager_Bundles
    {
        /// <summary>
        /// Starts with defaults and is replaced by the slot's stored data in OnSlotLoaded. It is
        /// saved through JsonUtility.ToJson, so only fields JsonUtility serializes persist.
        /// </summary>
        public WandererDLCSaveInfo saveInfo = new WandererDLCSaveInfo();
        [BoxGroup("TESTING")] public int testDungeonLevel = -1;
        public static WandererDLCController Instance { get; private set; }
        
        /// <summary>
        /// Recipe file inside the DLC handle. LoadEndGameContent registers it once and Disable
        /// unregisters it.
        /// </summary>
        private readonly string DLCRecipeFile = "dlcRecipes.json";
        /// <summary>
        /// Compared with handle.info.internalId and with each slot DLC entry's id; it is also used
        /// to look up the handle by name and to filter spawners and items.
        /// </summary>
        private const string WandererDLCID = "WANDERER_DLC"; // Json Internal Id
        /// <summary>
        /// Set only when CanManageDLC accepts a handle. Enable, LoadAsset, the room override and
        /// recipe registration all read it, so a handle must be accepted before Enable runs.
        /// </summary>
        DLCHandle _handle;
        /// <summary>
        /// Floor of the latest StartDungeonGeneration. On a normal dungeon, EndDungeonGeneration
        /// resets run statistics only when this is 0 or less.
        /// </summary>
        int _floor;

        /// <summary>
        /// Built on the first room-override lookup and reused on later ones.
        /// </summary>
        DungeonRoomDatabase roomDatabase;
        /// <summary>
        /// Guards the intro subscribe and unsubscribe calls so the bed action and the wake popup
        /// hook are installed at most once at a time.
        /// </summary>
        bool _subscribedToDLCIntroTriggers;
        /// <summary>
        /// Stops LoadEndGameContent from registering the recipe file twice. Disable clears it
        /// together with the unregistration.
        /// </summary>
        bool _loadedRecipes;
        /// <summary>
        /// Intro instance created by LoadDLCContent; its end event is what marks the intro as
        /// played.
        /// </summary>
        private DLCIntroManager _dlcIntroManager;
        /// <summary>
        /// Filled asynchronously by InternalLoadFamiliarSlotGUIResources, and left null if the
        /// bundle has no such asset.
        /// </summary>
        private FamiliarSlotGUIResources _familiarSlotGUIResources;
        /// <summary>
        /// True only while PrepareDungeonGeneration runs for an intermediate dungeon, so that run
        /// refreshes the base chest weight lists instead of the expansion's lists.
        /// </summary>
        bool _generatingIntermediate;
        /// <summary>
        /// Receives the DLC trick weapons destroyed at run end each time Enable runs.
        /// GetAvailableItemsToShow returns it before the intro has played.
        /// </summary>
        List<ItemMaster> _itemsToShowWhenDLCIntroHasnotPlayer = new List<ItemMaster>();
        /// <summary>
        /// Both read the static Instance, so they reflect global enable state. The inspector
        /// DisableIf attributes use them as well.
        /// </summary>
        bool IsEnabled => Instance != null;
        bool IsDisabled => Instance == null;

        /// <summary>
        /// ICT items show only after the intro. Wanderer items show after the intro or as soon as
        /// any Wanderer item is discovered. Any other culture reports false.
        /// </summary>
        public bool HasItemsToShow(ItemMaster.Culture culture)
        {
            if (culture == ItemMaster.Culture.ICT)
            {
                return saveInfo.hasPlayedDLCIntro;
            }
            if (culture == ItemMaster.Culture.Wanderer)
            {
                //Once there is a cultureInfo, its because something of the Wanderer Culture was discovered.
                var anyCultureDiscovered = false;
                var cultureInfo = CultureManager.Instance.GetCultureInfo(ItemMaster.Culture.Wanderer);
                // A missing culture info or a null discovered list leaves the flag false.
                if (cultureInfo != null)
                {
                    var discoveredItems = cultureInfo.GetDiscoveredItems();
                    if (discoveredItems != null)
                    {
                        anyCultureDiscovered = discoveredItems.Count > 0;    
                    }
                }
                return saveInfo.hasPlayedDLCIntro || anyCultureDiscovered;
            }
            return false;
        }

        public List<ItemMaster> GetAvailableItemsToShow(ItemMaster.Culture culture)
        {
            // Before the intro, the Wanderer page gets the stored list itself rather than a copy.
            // In every other case a new empty list is returned.
            if (culture == ItemMaster.Culture.Wanderer && !saveInfo.hasPlayedDLCIntro)
            {
                return _itemsToShowWhenDLCIntroHasnotPlayer;
            }

            return new List<ItemMaster>();
        }


        public bool CanManageDLC(DLCHandle handle)
        {
            // Accepts only a non-null handle with a matching internal id, and stores it as a side
            // effect; a later matching call replaces the stored handle.
            var result = handle != null && handle.info.internalId == WandererDLCID;
            if (result) _handle = handle;
            return result;
        }

        public void OnSlotLoaded(GameSlot slot)
        {
            var handle = Platform.DLC.GetByName(WandererDLCID);

            // When the DLC is absent or invalid, nothing happens and saveInfo keeps its previous
            // contents.
            if (handle != null && handle.IsValid)
            {
                var save = slot.dlc.Find(x => x.id == handle.info.internalId);

                // A slot without an entry gets one seeded with a serialized default save, so the
                // read below always has data.
                if (save == null)
                {
                    save = new DLCSaveInfo(handle.info);
                    slot.dlc.Add(save);
                    save.data = JsonUtility.ToJson(new WandererDLCSaveInfo());
                }
                saveInfo = JsonUtility.FromJson<WandererDLCSaveInfo>(save.data);
                // Falls back to a fresh default save if deserialization returns null.
                if (saveInfo == null)
                {
                    saveInfo = new WandererDLCSaveInfo();
                }
            }
        }

        [BoxGroup("TESTING")]
        [ContextMenu("Enable"), DisableIf("IsEnabled"), Button]
        public void Enable()
        {
            // Requires _handle from CanManageDLC. The familiar GUI load starts as a coroutine, so
            // GetGUIResources can return null until it finishes.
            EnemyStatManager.Instance.ReadFromDLC(_handle);
            ItemDatabase.ReadFromDLC(_handle);
            RecipeManager.ReadFromDLC(_handle);
            LoadFamiliarGUIResource();

            Platform.Achievements.AddExpansion(new MoonlighterAchievmentsWandererDLC());
            // Each subscription here has a matching removal in Disable, so adding a hook means
            // adding both lines.
            GameManager.OnTownLoadStarted += GameManager_OnTownLoadStarted;
            GameManager.Instance.OnSaveToDungeon += GameManager_OnSaveToDungeon;
            GameManager.Instance.OnSaveFromDungeon += GameManager_OnSaveFromDungeon;

            WorldDungeonDoor.OnDungeonPortalActivate += WorldDungeonDoor_OnDungeonPortalActivate;
            WandererWorldDungeonDoor.OnDungeonPortalActivate += WorldDungeonDoor_OnDungeonPortalActivateToFloor;
            DungeonGenerator.PostprocessDungeonEvent += DungeonGenerator_PostprocessDungeonEvent;
            DungeonGenerator.GenerateSoundsEvent += DungeonGenerator_GenerateSoundsEvent;
            DungeonResultsPanel.OnReplayTriggered += DungeonResultsPanel_OnReplayTriggered;


            HeroMerchant.OnFloorChange += HeroMerchant_OnFloorChange;
            TimeManagerV2.Instance.OnDayTimeChange += TimeManagerV2_OnDayTimeChange;
            // Bit for culture N is 1 << N; the end-game cinematic sets the Developer bit when the
            // base game is finished.
            int developerCultureBit = 1 << (int) ItemMaster.Culture.Developer;
            // Masks the slot's defeated-culture bits; any non-zero result means the Developer
            // culture is defeated.
            var developerCultureDefeated = (GameManager.Instance.currentGameSlot.culturesDefeated & developerCultureBit) > 0;
            // Set before the intro hooks, because SubscribeToIntroductionTriggers subscribes
            // through Instance.ShowHowToStartDLCPopup.
            Instance = this;

            // Players who already finished the base game can start the intro right away. Everyone
            // else waits for the end-game cinematic, which then subscribes the triggers without
            // the wake-up popup.
            if (developerCultureDefeated)
            {
                // An intro that has already played is not armed again.
                if (!saveInfo.hasPlayedDLCIntro)
                {
                    SubscribeToIntroductionTriggers(false);
                }
            }
            else
            {
                // The handler detaches itself after its first call.
                EndGameCinematic.OnEndGameCinematicEnded += EndGameCinematic_OnEndGameCinematicEnded;
            }
            // Keeps only DLC items that are TrickWeaponMaster instances and are destroyed when a
            // run ends.
            _itemsToShowWhenDLCIntroHasnotPlayer.AddRange(ItemDatabase.GetDLCItems(WandererDLCID,
                master => master is TrickWeaponMaster && master.isDestroyedOnRunEnded));
        }

        [BoxGroup("TESTING")]
        [ContextMenu("Disable"), DisableIf("IsDisabled"), Button]
        public void Disable()
        {
            // GameManager disables every controller before a slot loads; one never enabled has
            // nothing to undo.
            if (IsDisabled) return;
            GameManager.OnTownLoadStarted -= GameManager_OnTownLoadStarted;
            GameManager.Instance.OnSaveToDungeon -= GameManager_OnSaveToDungeon;
            GameManager.Instance.OnSaveFromDungeon -= GameManager_OnSaveFromDungeon;

            WorldDungeonDoor.OnDungeonPortalActivate -= WorldDungeonDoor_OnDungeonPortalActivate;
            WandererWorldDungeonDoor.OnDungeonPortalActivate -= WorldDungeonDoor_OnDungeonPortalActivateToFloor;
            DungeonGenerator.PostprocessDungeonEvent -= DungeonGenerator_PostprocessDungeonEvent;
            DungeonGenerator.GenerateSoundsEvent -= DungeonGenerator_GenerateSoundsEvent;
            DungeonResultsPanel.OnReplayTriggered -= DungeonResultsPanel_OnReplayTriggered;
            HeroMerchant.OnFloorChange -= HeroMerchant_OnFloorChange;
            TimeManagerV2.Instance.OnDayTimeChange -= TimeManagerV2_OnDayTimeChange;
            // Removed unconditionally even though Enable adds it only for unfinished games;
            // removing a handler that is not subscribed is a no-op in C#.
            EndGameCinematic.OnEndGameCinematicEnded -= EndGameCinematic_OnEndGameCinematicEnded;

            // Puts the default bed action back if the intro was armed.
            UnsubscribeToIntroductionTriggers();

            RecipeManager.UnregisterDLCRecipesFromFile(_handle, DLCRecipeFile);
            // Cleared with the unregistration so a later Enable plus intro can register the
            // recipes again.
            _loadedRecipes = false;
            Instance = null;
        }

        public void StartDungeonGeneration()
        {
            // Starts at floor 0, the entry from town, which also saves the slot before leaving.
            StartCoroutine(StartDungeonGeneration(ItemMaster.Culture.Wanderer, 0));
        }

        public void StartIntermediateDungeonGeneration(ItemMaster.Culture currentCulture,int currentLevel,ItemMaster.Culture nextCulture)
        {
            // The argument order differs from the coroutine overload: currentLevel becomes its
            // floor parameter, the last one.
            StartCoroutine(StartIntermediateDungeonGeneration(currentCulture, nextCulture, currentLevel));
        }

        public DungeonRoomInfo GetOverridenRoomInfo(ItemMaster.Culture roomCulture, string roomName, int roomLevel)
        {
            // The room database is loaded lazily from the bundle's "rooms" asset and then cached
            // for later calls. The roomLevel argument is ignored. A disabled DLC overrides nothing.
            if (IsDisabled) return null;
            if (roomDatabase == null)
            {
                var bundle = _handle.bundle;
                var roomFile = AssetBundleUtils.LoadAssetContaining<TextAsset>(bundle,"rooms");
                roomDatabase = ScriptableObject.CreateInstance<DungeonRoomDatabase>();
                roomDatabase.ReadFromString(roomFile.text);
            }

            // Matches on name and culture. When there are duplicates, a log line is written and
            // the first match is returned; no match returns null.
            var rooms = roomDatabase.rooms.FindAll(x => x.name == roomName && x.culture == roomCulture);
            if (rooms.Count > 0)
            {
                
                if (rooms.Count > 1) Debug.Log("room " + roomName + " has more than 1 ocurrence");
                return rooms[0];
            }

            return null;
        }

        public bool HasToSpawnSeasonalObjects()
        {
            // Always false here. Expansion seasonal objects are spawned by SpawnDLCSpawners
            // instead.
            return false;
        }

        public T LoadAsset<T>(string path) where T : UnityEngine.Object
        {
            // Loads from the stored handle's bundle without checking enable state, unlike
            // LoadFromBundle.
            return AssetBundleUtils.LoadAssetContaining<T>(_handle.bundle, path);
        }

        /// <summary>
        /// Builds an intermediate dungeon for one of four base cultures. Preparation runs with
        /// _generatingIntermediate set, then the culture's generation data is loaded from the
        /// bundle, base and bundle rooms are merged, the dungeon is generated, and rooms are
        /// flagged before the hero is placed.
        /// </summary>
        public IEnumerator StartIntermediateDungeonGeneration(ItemMaster.Culture currentCulture, ItemMaster.Culture nextCulture, int floor)
        {
            HeroMerchant heroMerchant = HeroMerchant.Instance;
            _generatingIntermediate = true;
            yield return StartCoroutine(PrepareDungeonGeneration(heroMerchant));
            _generatingIntermediate = false;
            
            // Looks the bundle up again by name rather than using _handle.
            var wandererDLC =  Platform.DLC.GetByName(WandererDLCID).bundle;
            
            DungeonGenerationData data = null;
            string pathToDungeonData = string.Empty;
            
            switch (currentCulture)
            {
                case ItemMaster.Culture.Golem:
                    pathToDungeonData = "IntermediateLevelsData/GolemData/GolemIntermediateDungeonData";
                    break;
                case ItemMaster.Culture.Forest:
                    pathToDungeonData = "IntermediateLevelsData/ForestData/ForestIntermediateDungeonData";
                    break;
                case ItemMaster.Culture.Desert:
                    pathToDungeonData = "IntermediateLevelsData/DesertData/DesertIntermediateDungeonData";
                    break;
                case ItemMaster.Culture.Tech:
                    pathToDungeonData = "IntermediateLevelsData/TeslaData/TeslaIntermediateDungeonData";
                    break;
                
                default:
                    // Any other culture throws here, after PrepareDungeonGeneration has already
                    // unloaded Town and loaded Dungeon.
                    throw new NotImplementedException();
                    
            }
            
            data = AssetBundleUtils.LoadAssetContaining<DungeonGenerationData>(wandererDLC,pathToDungeonData);

            DungeonRoomDatabase roomDatabase = ScriptableObject.CreateInstance<DungeonRoomDatabase>();
            DungeonRoomDatabase wandererRoomDatabase = ScriptableObject.CreateInstance<DungeonRoomDatabase>();

            SpecialRoomDatabase specialRoomDatabase = ScriptableObject.CreateInstance<SpecialRoomDatabase>();
            SpecialRoomDatabase wandererSpecialRoomDatabase = ScriptableObject.CreateInstance<SpecialRoomDatabase>();
                
            // Base-game databases come from Resources and expansion ones from the bundle. Each
            // pair goes to the generator in that order, base first.
            roomDatabase.ReadFromString(Resources.Load<TextAsset>("rooms").text);
            specialRoomDatabase.ReadFromString(Resources.Load<TextAsset>("specialRooms").text);

            // Intermediate rooms come from their own bundle path. The special rooms use the same
            // path as the postprocess step's special rooms, not the normal floor's path.
            wandererRoomDatabase.ReadFromString(AssetBundleUtils.LoadAssetContaining<TextAsset>(wandererDLC, "IntermediateLevelsData/rooms").text);
            wandererSpecialRoomDatabase.ReadFromString(AssetBundleUtils.LoadAssetContaining<TextAsset>(wandererDLC, "WandererDungeon/ResourcesForBundles/specialRooms").text);

            List<DungeonRoomDatabase> roomDatabases = new List<DungeonRoomDatabase>
            {
                roomDatabase,
                wandererRoomDatabase
            }; 
            List<SpecialRoomDatabase> specialRoomDatabases = new List<SpecialRoomDatabase>
            {
                specialRoomDatabase,
                wandererSpecialRoomDatabase
            };
            
            // The given floor becomes the main floor and 0 the intermediate floor; the generator
            // itself runs at that intermediate floor.
            yield return StartCoroutine(LaunchIntermediateDungeonGenerator(data, floor, currentCulture, 0, roomDatabases, specialRoomDatabases));
            // Each room's dead-end flag is set to whether it has enemies: true when roomEnemies is
            // not empty.
            DungeonManager.Instance.dungeonRooms.ForEach(x => x.SetAsDeadEnd(!x.roomEnemies.IsEmpty()));
            yield return StartCoroutine(EndDungeonGeneration(heroMerchant, data, floor));
            yield return null;
        }

        private void EndGameCinematic_OnEndGameCinematicEnded()
        {
            // Subscribes without the wake popup, then detaches so this runs once.
            SubscribeToIntroductionTriggers(true);
            EndGameCinematic.OnEndGameCinematicEnded -= EndGameCinematic_OnEndGameCinematicEnded;
        }

        private void TimeManagerV2_OnDayTimeChange(DayTime obj)
        {
            // Only a morning change while the town scene is loaded rolls new haggle offers.
            if (obj == DayTime.Morning && GameManager.Instance != null && GameManager.Instance.IsTownSceneLoaded())
            {
                var parameters = new HaggleManager.HaggleParams();
    
                // Fixed tuning values. The clamp and quantity bounds are read from Constants by
                // key.
                parameters.mimimumMod = 0.3f;
                parameters.insultMod = 0.5f;
                parameters.twiceUnitsProb = 0.3f;
                parameters.minUnitsForInitialOffer = 6.0f;
                parameters.maxUnitsForInitialOffer = 60.0f;
                /* WANDERER DLC PROBABILITIES TO HAGGLE */
                parameters.probWillInventories = 0.85f;
                // The two probabilities together make 1.0 (0.85 + 0.15).
                parameters.probNormalItem = 0.15f;
                parameters.hasToClampItemForVisitorQuantity = true;
                parameters.initialClamp = Constants.GetInt("HaggleInitialClamp");
                parameters.minRandomClamp = Constants.GetInt("HaggleMinRandomClamp"); 
                parameters.maxRandomClamp = Constants.GetInt("HaggleMaxRandomClamp");
                HaggleManager.GetHagglerOffers(parameters, Constants.GetInt("HaggleNPCMinQuantity"), Constants.GetInt ("HaggleNPCMaxQuantity"));
                // Reuses the save hook so the current saveInfo is serialized into the slot's DLC
                // entry every town morning.
                GameManager_OnSaveFromDungeon(GameManager.Instance.currentGameSlot);
            }
        }

        private void GameManager_OnTownLoadStarted()
        {
            // Same Developer-bit test as in Enable.
            int developerCultureBit = 1 << (int) ItemMaster.Culture.Developer;
            var developerCultureDefeated = (GameManager.Instance.currentGameSlot.culturesDefeated & developerCultureBit) > 0;
            // DLC town content only appears after the base game is finished and the intro has
            // played. Before the intro ends, the intro itself spawns the spawners.
            if (developerCultureDefeated && saveInfo.hasPlayedDLCIntro)
            {
                // Spawners come first, then recipes. LoadEndGameContent ignores repeat calls until
                // Disable clears its flag.
                SpawnDLCSpawners();
                LoadEndGameContent();
            }
        }

        private void GameManager_OnSaveFromDungeon(GameSlot slot)
        {
            // Writes nothing when the slot has no entry for this DLC, for example when
            // OnSlotLoaded found the DLC invalid.
            var save = slot.dlc.Find(x => x.id == WandererDLCID);
            if (save != null)
            {
                save.data = JsonUtility.ToJson(saveInfo);
            }
        }

        private void GameManager_OnSaveToDungeon(GameSlot slot)
        {
            // Identical to the save-from-dungeon hook: the current saveInfo is serialized into the
            // slot's DLC entry.
            var save = slot.dlc.Find(x => x.id == WandererDLCID);
            if (save != null)
            {
                save.data = JsonUtility.ToJson(saveInfo);
            }
        }

        /// <summary>
        /// Installed as Bed.ReturnToGameAction. It restores the default bed action first, so the
        /// intro is triggered only once, and then starts it.
        /// </summary>
        void Bed_OnReturnToGame()
        {
            UnsubscribeToIntroductionTriggers();
            PlayDLCIntroductionAnimation();
        }

        void WorldDungeonDoor_OnDungeonPortalActivate(ItemMaster.Culture culture, bool isTest)
        {
            // Other cultures are ignored. This base door always opens the expansion at floor 0,
            // which saves the slot.
            if (culture == ItemMaster.Culture.Wanderer)
            {
                StartCoroutine(StartDungeonGeneration(ItemMaster.Culture.Wanderer, 0));
            }
        }

        void WorldDungeonDoor_OnDungeonPortalActivateToFloor(ItemMaster.Culture culture, int floor)
        {
            // The expansion's own doors can start at a chosen floor; any floor other than 0 skips
            // the slot save.
            if (culture == ItemMaster.Culture.Wanderer)
            {
                StartCoroutine(StartDungeonGeneration(ItemMaster.Culture.Wanderer, floor));
            }
        }

        void DungeonResultsPanel_OnReplayTriggered(ItemMaster.Culture culture)
        {
            if (culture == ItemMaster.Culture.Wanderer)
            {
                // An intermediate run is replayed by reloading its culture's scene through the
                // hero. A normal run restarts at the last lift floor selected, with the hero's
                // level synced to it first.
                var intermediateInfo = DungeonManager.Instance.intermediateInfo;
                if (intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate)
                {
                    HeroMerchant.Instance.LoadDungeonScene(intermediateInfo.intermediateCulture);
                }
                else
                {
                    HeroMerchant.Instance.currentDungeonLevel = saveInfo.lastLiftAccessOptionSelected;
                    StartCoroutine(StartDungeonGeneration(ItemMaster.Culture.Wanderer, saveInfo.lastLiftAccessOptionSelected));
                }
            }
        }

        void HeroMerchant_OnFloorChange(ItemMaster.Culture culture, int floor)
        {
            if (culture == ItemMaster.Culture.Wanderer)
            {
                // Keeps the highest floor reached. For example, a stored 3 and a move to floor 2
                // leaves 3.
                saveInfo.maxLevelReachedInWandererDungeon = Mathf.Max(floor, saveInfo.maxLevelReachedInWandererDungeon);
                StartCoroutine(StartDungeonGeneration(ItemMaster.Culture.Wanderer, floor));
            }
        }

        /// <summary>
        /// With fromEndGameCinematic set, the wake popup is not hooked; the bed action is installed
        /// either way.
        /// </summary>
        void SubscribeToIntroductionTriggers(bool fromEndGameCinematic = false)
        {
            if (_subscribedToDLCIntroTriggers) return;
            
            if (!fromEndGameCinematic)
            {
                // The popup method removes this subscription after its first showing.
                ShopManager.OnWillWakeAnimationEnded += Instance.ShowHowToStartDLCPopup;
            }
  
            Bed.ReturnToGameAction = Bed_OnReturnToGame;
            _subscribedToDLCIntroTriggers = true;
        }

        void UnsubscribeToIntroductionTriggers()
        {
            if (!_subscribedToDLCIntroTriggers) return;
            
            // Puts the bed's default return handler back.
            Bed.ReturnToGameAction = Bed.ReturnToGame;
            _subscribedToDLCIntroTriggers = false;
        }

        /// <summary>
        /// Locks hero movement, move input and panel changes until the popup closes. The close
        /// callback restores them only if the hero still exists.
        /// </summary>
        public void ShowHowToStartDLCPopup()
        {
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();
            HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
            GUIManager.Instance.PreventPanelChange();
            var text = Localization.Get("WANDERER_DLC/DLC_START_POPUP_INFO");
            // Adds a break after every period, so "A. B." becomes "A.\n B.\n", then passes the
            // text through SplitLines(35) and rejoins the pieces with newlines.
            text = string.Join("\n", text.Replace(".", ".\n").SplitLines(35));
            
            InfoPopUp.Show (text, () =>
            {
                if (HeroMerchant.Instance != null)
                {
                    HeroMerchant.Instance.heroMerchantController.AllowMovement();
                    HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
                    GUIManager.Instance.AllowPanelChange();
                }
            });
            // Unsubscribes itself so one subscription shows the popup once.
            ShopManager.OnWillWakeAnimationEnded -= ShowHowToStartDLCPopup;
        }

        void PlayDLCIntroductionAnimation()
        {
            // Blocks Will's movement, panels and pause before the intro is loaded.
            TutorialUtils.PreventWillMovement();
            GUIManager.Instance.canOpenPanels = false;
            GUIManager.Instance.canOpenPause = false;
            PrepareDLCIntroductionAnimation();
        }

        void PrepareDLCIntroductionAnimation()
        {
            StartCoroutine(LoadDLCContent());
        }


        /// <summary>
        /// New Game Plus path: discoveries are upgraded to +2, then every bag and equipped item
        /// that has a +2 version is replaced, one item per frame.
        /// </summary>
        IEnumerator UpgradesAllItemsToPlusLevelTwo()
        {
            CultureManager.Instance.UpgradeDiscoveriesToPlusLeve(2);

            var heroItems = HeroMerchant.Instance.heroMerchantInventory.slots;
            var inventory = HeroMerchant.Instance.heroMerchantInventory;

            for (int index = 0; index < heroItems.Length; index++)
            {
                InventorySlot item = heroItems[index];

                // The old stack is kept so its enchantment can be copied onto the replacement.
                var formerStack = item.item;

                if (item.item == null)
                {
                    continue;
                }

                // Items without a +2 variant stay as they are.
                ItemMaster upgradedItem = ItemDatabase.GetItemByName(item.item.master.name, 2);

                if (upgradedItem == null)
                {
                    continue;
                }

                // The replacement is always a single unit, whatever the old stack count was.
                ItemStack newItem = ItemStack.Create(upgradedItem, 1);

                item.item = newItem;

                // The old item object is destroyed before the new stack is placed in the same
                // index.
                var previousItem = inventory.GetItem(index);
                if (previousItem)
                {
                    Destroy(previousItem.gameObject);
                }

                inventory.SetItem(newItem, index);
                
                // Enchantment carries over only when the new item is equipment.
                if (newItem.master is EquipmentItemMaster)
                {
                    newItem.Equipment.EnchantWith(formerStack.Equipment.CurrentEnchantmentRecipe);
                }
                
                yield return null;
            }

            // Index i is cast to EquipmentSlot, so this list's order must match that enum's order.
            var equipmentItems = HeroMerchant.Instance.heroMerchantInventory.equippedItems;

            for (var i = 0; i < equipmentItems.Count; i++)
            {
                var item = equipmentItems[i];
                if (item != null)
                {
                    // Equipped items with no +2 variant are left untouched, as in the bag loop.
                    ItemMaster upgradedItem = ItemDatabase.GetItemByName(item.master.name, 2);
                    if (upgradedItem == null)
                    {
                        continue;
                    }
                    ItemStack newItem = ItemStack.Create(upgradedItem, 1);
                    
                    if (newItem.master is EquipmentItemMaster)
                    {
                        newItem.Equipment.EnchantWith(item.Equipment.CurrentEnchantmentRecipe);
                    }

                    var previousEquippedItem = inventory.GetEquippedItemByType((HeroMerchantInventory.EquipmentSlot) i);
                    if (previousEquippedItem)
                    {
                        Destroy(previousEquippedItem.gameObject);
                    }

                    inventory.SetEquippedItemByType(newItem, (HeroMerchantInventory.EquipmentSlot) i);
                    yield return null;
                }
            }
        }

        private IEnumerator LoadDLCContent()
        {
            // Waits one frame before doing anything.
            yield return null;
            if (GameManager.Instance.currentGameSlot.gameType == GameSlot.GameType.NewGamePlus)
            {
                // Marks the slot and starts the upgrade as a separate coroutine, so it runs
                // alongside the intro.
                GameManager.Instance.currentGameSlot.wasDlcCompleted = true;
                StartCoroutine(UpgradesAllItemsToPlusLevelTwo());
            }

            var introGO = AssetBundleUtils.LoadAssetContaining<GameObject>(_handle.bundle, "Town/DLCIntro");
            // If the bundle has no intro prefab, nothing plays and hasPlayedDLCIntro stays false.
            if (introGO)
            {
                var introInstance = Instantiate(introGO);
                _dlcIntroManager = introInstance.GetComponent<DLCIntroManager>();
                
                // The intro calls this delegate to spawn the town spawners during playback.
                _dlcIntroManager.spawnDLCItems = SpawnDLCSpawners;

                _dlcIntroManager.Play();
            
                // When the intro ends, it is marked as played and end-game content is loaded.
                _dlcIntroManager.OnDLCIntroEnded += DLCIntroManager_OnDLCIntroEnded;

            }
        }

        private void DLCIntroManager_OnDLCIntroEnded()
        {
            _dlcIntroManager.OnDLCIntroEnded -= DLCIntroManager_OnDLCIntroEnded;
            saveInfo.hasPlayedDLCIntro = true;
            LoadEndGameContent();
        }

        /// <summary>
        /// On floors below 2, one secret intermediate room is added. The expansion special room
        /// WND_INTERMEDIATE is placed over a qualifying generated room and linked to it through
        /// AddSecretRoom with the advisor prefab.
        /// </summary>
        private IEnumerator DungeonGenerator_PostprocessDungeonEvent(DungeonGenerator dungeonGenerator)
        {
            var wandererDLC =  Platform.DLC.GetByName(WandererDLCID).bundle;
            SpecialRoomDatabase wandererSpecialRoomDatabase = ScriptableObject.CreateInstance<SpecialRoomDatabase>();
            // The special-room database is rebuilt from the bundle on every postprocess call.
            wandererSpecialRoomDatabase.ReadFromString(AssetBundleUtils.LoadAssetContaining<TextAsset>(wandererDLC, "specialRooms").text);
            yield return null;
            
            
            if (DungeonManager.Instance.level < 2)
            {
                var roomInfo = wandererSpecialRoomDatabase.specialRooms.Find(x => x.name == "WND_INTERMEDIATE");
                var advisorPrefab = AssetBundleUtils.LoadAssetContaining<GameObject>("DungeonGeneration/IntermediateAdvisor");
                yield return null;
                
                var generatedRooms = dungeonGenerator.GeneratedRooms;
                // Candidates are rooms whose room info has exactly one obstacle spawn pack
                // containing a hole tile.
                var shuffledRooms =
                    (generatedRooms.FindAll(x => x.roomInfo.obstaclesSpawnPacks.Count == 1
                            && x.roomInfo.obstaclesSpawnPacks[0].spawns.Find(y=>y.tile == DungeonRoomInfo.DungeonTile.Holes) != null))
                    .ToList();
                // Candidates are ordered by a comparer that returns random values; the first
                // qualifying room afterwards gets the secret room.
                shuffledRooms.Sort((room, dungeonRoom) => UnityEngine.Random.Range(0, 1000)); //It should be faster than linq
                foreach (var dungeonRoom in shuffledRooms)
                {
                    // Skips the initial room, secret rooms and rooms that already own a secret.
                    // After the first placement the loop stops.
                    if (!dungeonRoom.isInit && !dungeonRoom.isSecret && dungeonRoom.secretRoom == null)
                    {
                        // The shared special-room entry is retagged with the generator's culture
                        // before it is placed.
                        roomInfo.culture = dungeonGenerator.culture;
                        
                        DungeonRoom newRoom;
                        GameObject newRoomGO;
                        
                        dungeonGenerator.AddSingleDungeonRoom(dungeonGenerator.culture, dungeonGenerator.level,
                            DungeonManager.Instance.gameObject, out newRoomGO, out newRoom, roomInfo, dungeonRoom.x,
                            dungeonRoom.y);

                        // Links both ways: the host room points at the new room, and the new room
                        // is flagged as secret.
                        dungeonRoom.secretRoom = newRoom;
                        newRoom.isSecret = true;

                        dungeonGenerator.AddSecretRoom(dungeonRoom, newRoom, advisorPrefab);
                        break;
                    }
                }
                
                
            }
        }

        private IEnumerator DungeonGenerator_GenerateSoundsEvent(ItemMaster.Culture culture, ItemMaster.Culture corruptedCulture)
        {
            // Yields one frame and adds no sounds.
            yield return null;
        }

        /// <summary>
        /// Shared preparation: locks input, pause and panels, fades out and in around the loading
        /// panel (0.5 s each), unloads Town and any previous Dungeon, clears run state and loads a
        /// fresh Dungeon additively.
        /// </summary>
        IEnumerator PrepareDungeonGeneration(HeroMerchant heroMerchant)
        {
            GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;

            heroMerchant.heroMerchantController.DisableMoveInput();
            heroMerchant.heroMerchantController.ForbidMovement();

            GUIManager.Instance.canOpenPause = false;
            GUIManager.Instance.canOpenPanels = false;

            // Marks a scene load in progress; EndDungeonGeneration sets it back to true.
            GameManager.Instance.NotLoadingScene = false;
            HUDManager.Instance.HideAll();

            GameManager.Instance.UnpauseGame();

            GUIManager.Instance.FadeOut(null, 0.5f);
            yield return new WaitForSeconds(0.5f);

            heroMerchant.heroMerchantController.DisableHeroMerchantArt();

            GUIManager.Instance.GoToDungeonLoadingPanel();

            
            yield return null;
            GUIManager.Instance.FadeIn(null, 0.5f, true);
            yield return new WaitForSeconds(0.5f);
            
            var townScene = SceneManager.GetSceneByName("Town");
            // Each unload is awaited before the next step, so the new Dungeon scene never loads
            // alongside an old one.
            if (townScene.isLoaded)
            {
                yield return SceneManager.UnloadSceneAsync("Town");
            }
            
            if (SceneManager.GetSceneByName("Dungeon").isLoaded)
            {
                yield return SceneManager.UnloadSceneAsync("Dungeon");
            }
            
            // Run-end bookkeeping: the emblem is cleared, the end of the run is registered with
            // prices, and dropped items are deleted.
            currentGameSlot.emblemDungeon = null;
            ItemPriceManager.Instance.RegisterEndOfRun();
            GameManager.Instance.UnpauseGame();
            GameManager.Instance.DeleteAllDroppedItems();

            if(_generatingIntermediate)
                ChestGeneration.RefreshWeightLists();
            else
                ChestGeneration.RefreshWandererWeightLists();

            AmuletUtility.Instance.MarkToResetAmuletLists();
            

            yield return SceneManager.LoadSceneAsync("Dungeon", LoadSceneMode.Additive);
        }

        IEnumerator StartDungeonGeneration(ItemMaster.Culture culture, int floor)
        {
            // Floor 0 means entry from town, so the slot is saved before leaving.
            if (floor == 0)
            {
                GameManager.Instance.SaveSlotOnGoToDungeon();
            }
            _floor = floor;
            HeroMerchant.Instance.currentDungeonLevel = floor;
            // Tracks the deepest floor per culture. For example, a stored 2 and floor 4 gives 4.
            GameManager.Instance.currentGameSlot.maxDungeonLevelVisited[(int)culture] = Mathf.Max(GameManager.Instance.currentGameSlot.maxDungeonLevelVisited[(int)culture], floor);

            HeroMerchant heroMerchant = HeroMerchant.Instance;
            yield return StartCoroutine(PrepareDungeonGeneration(heroMerchant));
            
            var wandererDLC =  Platform.DLC.GetByName(WandererDLCID).bundle;
            
            
            DungeonGenerationData data = AssetBundleUtils.LoadAssetContaining<DungeonGenerationData>(wandererDLC,"WandererDungeonData");
            DungeonRoomDatabase roomDatabase = ScriptableObject.CreateInstance<DungeonRoomDatabase>();
            SpecialRoomDatabase specialRoomDatabase = ScriptableObject.CreateInstance<SpecialRoomDatabase>();
            
            DungeonRoomDatabase wandererRoomDatabase = ScriptableObject.CreateInstance<DungeonRoomDatabase>();
            SpecialRoomDatabase wandererSpecialRoomDatabase = ScriptableObject.CreateInstance<SpecialRoomDatabase>();
                
            roomDatabase.ReadFromString(Resources.Load<TextAsset>("rooms").text);
            specialRoomDatabase.ReadFromString(Resources.Load<TextAsset>("specialRooms").text);

            // The normal expansion floors read rooms and special rooms from the bundle's
            // ResourcesForBundles paths.
            wandererRoomDatabase.ReadFromString(AssetBundleUtils.LoadAssetContaining<TextAsset>(wandererDLC,"ResourcesForBundles/rooms").text);
            wandererSpecialRoomDatabase.ReadFromString(AssetBundleUtils.LoadAssetContaining<TextAsset>(wandererDLC,"ResourcesForBundles/specialRooms").text);
            
            List<DungeonRoomDatabase> roomDatabases = new List<DungeonRoomDatabase>
            {
                roomDatabase,
                wandererRoomDatabase
            }; 
            
            List<SpecialRoomDatabase> specialRoomDatabases = new List<SpecialRoomDatabase>
            {
                specialRoomDatabase,
                wandererSpecialRoomDatabase
            };

            yield return StartCoroutine(LaunchDungeonGenerator(data, floor, roomDatabases, specialRoomDatabases));
            // Flags the dungeon as normal, which EndDungeonGeneration checks for the statistics
            // reset.
            DungeonManager.Instance.SetDungeonAsNormal(data.culture, floor);
            yield return StartCoroutine(EndDungeonGeneration(heroMerchant, data, floor));
        }

        /// <summary>
        /// Generates into a temporary generator object moved into the Dungeon scene and destroyed
        /// afterwards. A floor with neither a boss room nor a next-floor door is cleared and
        /// generated again with the same inputs.
        /// </summary>
        IEnumerator LaunchDungeonGenerator(DungeonGenerationData data, int floor, List<DungeonRoomDatabase> roomDatabases, List<SpecialRoomDatabase> specialRoomDatabases)
        {

            Scene dungeon = SceneManager.GetSceneByName("Dungeon");
            // For culture Wanderer and floor 3 the name reads "[DungeonGenerator - Wanderer- 3]".
            var generatorName = $"[DungeonGenerator - {data.culture}- {floor.ToString()}]";
            
            GameObject generatorGO = new GameObject(generatorName, typeof(Moonlighter.DungeonGeneration.DungeonGenerator));
            var generator = generatorGO.GetComponent<Moonlighter.DungeonGeneration.DungeonGenerator>();

            SceneManager.MoveGameObjectToScene(generator.gameObject, dungeon);

            // Databases are added in list order: base game first, then the expansion.
            roomDatabases.ForEach(x => generator.AddDatabase(x));
            specialRoomDatabases.ForEach(x => generator.AddSpecialDatabase(x));
         
            generator.CreateDungeonParent(data.culture, floor);
            yield return StartCoroutine(generator.GenerateDungeonCoroutine(data, floor));
            Destroy(generator.gameObject);

            
            NextLevelDoor nextFloorDoor = DungeonManager.Instance.GetComponentsInChildren<NextLevelDoor>(true).FirstOrDefault();
            DungeonBossRoom bossRoom = DungeonManager.Instance.bossRoom;

            // Arriving at the floor last chosen at the lift restores full health.
            if (saveInfo.lastLiftAccessOptionSelected == floor)
            {
                HeroMerchant.Instance.heroMerchantStats.RecoverAllHealth();
            }
            
            var isThereWay = true;
            
            if (bossRoom == null && ( nextFloorDoor == null || !isThereWay))
            {
                Debug.LogError("<b><color=\"#F616EF\">Dungeon generation error, trying to recreate it...</color></b>");

                // Each child of the dungeon manager is destroyed inside its own try block, so one
                // failure doesn't stop the rest.
                DungeonManager.Instance.transform.GetAllChilds().ToList().ForEach(x =>
                {
                    try
                    {
                        Destroy(x);
                    }
                    catch (Exception)
                    {
                        //ignore
                    }

                });
                yield return StartCoroutine(LaunchDungeonGenerator(data, floor, roomDatabases, specialRoomDatabases));
            }
        }

        /// <summary>
        /// Same pattern as LaunchDungeonGenerator, but the parent records both the main floor and
        /// the intermediate culture and floor, and generation runs at intermediateFloor.
        /// </summary>
        IEnumerator LaunchIntermediateDungeonGenerator(DungeonGenerationData data, int floor, ItemMaster.Culture intermediateCulture, int intermediateFloor, List<DungeonRoomDatabase> roomDatabases, List<SpecialRoomDatabase> specialRoomDatabases)
        {

            Scene dungeon = SceneManager.GetSceneByName("Dungeon");

            var generatorName = $"[DungeonGenerator - {data.culture}]";
            GameObject generatorGO = new GameObject(generatorName, typeof(Moonlighter.DungeonGeneration.DungeonGenerator));
            var generator = generatorGO.GetComponent<Moonlighter.DungeonGeneration.DungeonGenerator>();

            SceneManager.MoveGameObjectToScene(generator.gameObject, dungeon);

            roomDatabases.ForEach(x => generator.AddDatabase(x)); 
            specialRoomDatabases.ForEach(x => generator.AddSpecialDatabase(x));
         
            generator.CreateIntermediateDungeonParent(data.culture,floor,intermediateCulture,intermediateFloor);
            yield return StartCoroutine(generator.GenerateDungeonCoroutine(data, intermediateFloor));
            Destroy(generator.gameObject);

        }

        IEnumerator EndDungeonGeneration(HeroMerchant heroMerchant, DungeonGenerationData data, int floor)
        {
            DungeonManager dungeonManager = DungeonManager.Instance;
            // Run statistics reset only on a normal dungeon entered at floor 0 or below; _floor is
            // not updated by intermediate generation.
            if (dungeonManager.intermediateInfo.dungeonType == DungeonManager.DungeonType.Normal && _floor <= 0)
            {
                HeroStatistics.Instance.ResetDungeonThisRunStatistics();
            }
            
            DungeonRoom initialRoom = dungeonManager.initialDungeonRoom;

            // The spawn position below is an offset from this door in the initial room.
            DungeonLastLevelDoor incomingDoor = initialRoom.GetComponentInChildren<DungeonLastLevelDoor>();

            // The camera snaps to the initial room and the room is entered while the screen is
            // still faded.
            CameraManager.Instance.TeleportCameraToPoint(initialRoom.cameraObjective.gameObject, false);
            initialRoom.EnterRoom();
            if (heroMerchant.familiars != null)
            {
                foreach (FamiliarBase familiar in heroMerchant.familiars)
                {
                    familiar.OnChangeToDungeonArea();
                }
            }

            // Fades out for 0.5 s, restores hero art and closes the loading panel, then waits 0.2
            // s after the fade-in starts.
            GUIManager.Instance.FadeOut(null, 0.5f);
            yield return new WaitForSeconds(0.5f);

            CameraManager.Instance.nightFilter.UpdateTime();

            HeroMerchant.Instance.heroMerchantController.EnableHeroMerchantArt(true);
            GUIManager.Instance.DisableCurrentPanel();

            yield return null;
            GUIManager.Instance.FadeIn(null, 0.5f, true);
            yield return new WaitForSeconds(0.2f);

            float offset = 64f;
            // Places the hero 64 units from the incoming door on the side given by
            // specialRoomIndex 0 to 3, with a matching facing. Any other index leaves the hero
            // where it was.
            switch (initialRoom.specialRoomIndex)
            {
                case 0:
                    // Next floor
                    heroMerchant.heroMerchantController.TeleportTo(incomingDoor.transform.position + Vector3.down * offset);
                    heroMerchant.heroMerchantController.inputDirection = HeroMerchantController.Direction.Front;
                    break;
                case 1:
                    // Next floor
                    heroMerchant.heroMerchantController.TeleportTo(incomingDoor.transform.position + Vector3.up * offset);
                    heroMerchant.heroMerchantController.inputDirection = HeroMerchantController.Direction.Back;
                    break;
                case 2:
                    // Next floor
                    heroMerchant.heroMerchantController.TeleportTo(incomingDoor.transform.position + Vector3.right * offset);
                    heroMerchant.heroMerchantController.inputDirection = HeroMerchantController.Direction.Right;
                    break;
                case 3:
                    // Next floor
                    heroMerchant.heroMerchantController.TeleportTo(incomingDoor.transform.position + Vector3.left * offset);
                    heroMerchant.heroMerchantController.inputDirection = HeroMerchantController.Direction.Left;
                    break;
            }
            
            // Familiars follow after Will is placed.
            FamiliarsManager.TeleportFamiliarsToWill();
            heroMerchant.heroMerchantController.UseAbility();
            heroMerchant.canUsePendant = true;
            GUIManager.Instance.ShowDungeonWelcomeScroll(data.culture, floor);

          
            HeroMerchant.Instance.heroMerchantController.AllowMovement();
            HeroMerchant.Instance.heroMerchantController.EnableMoveInput();

            DungeonManager.Instance.OnGeneratedDungeon();
            MoonlighterAnalytics.GoToDungeonLogEvent();

            // Only intermediate dungeons turn on the pendant shortcut advice.
            if (dungeonManager.intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate)
            {
                HUDManager.Instance.pendantShortcutHUD.ActiveAdvice();
            }

            // Reopens pause, panels and the HUD, undoing what PrepareDungeonGeneration locked.
            GUIManager.Instance.canOpenPause = true;
            GUIManager.Instance.canOpenPanels = true;
            GameManager.Instance.NotLoadingScene = true;
            HUDManager.Instance.ShowAll(false);

            
            
        }

        void LoadEndGameContent()
        {
            // Runs once per enable: registers the recipe file, then refreshes the hero's
            // DLC-related data.
            if (_loadedRecipes) return;

            RecipeManager.RegisterDLCRecipesFromFile(_handle, DLCRecipeFile);
            _loadedRecipes = true;
            HeroMerchant.Instance.RefreshDLCRelatedData();
        }

        void SpawnDLCSpawners()
        {
            // Finds the active DLCSpawner components in loaded scenes, keeps those tagged with
            // this DLC's id, and spawns each one before starting the seasonal spawn for the
            // handle.
            foreach (var spawner in Array.FindAll(Array.ConvertAll(FindObjectsOfType<DLCSpawner>(), x => x),
                x => x.DLCId == WandererDLCID))
            {
                spawner.Spawn();
            }

            StartCoroutine(SeasonalBehaviours.SeasonManager.Instance.SpawnDLCSeasonalObjects(_handle));
        }

        [BoxGroup("TESTING")]
        [ContextMenu("TestDLCIntroduction"), PropertySpace, Button]
        public void TestDLCIntroduction()
        {
            // Inspector test hook that arms the intro with the wake popup, as a finished base game
            // would.
            SubscribeToIntroductionTriggers();
        }
        
        
        void Start()
        {
            // Registers with the resource manager when the component starts, whether or not the
            // DLC is enabled; LoadFromBundle returns null until Enable.
            var managers = ResourceManager.pInstance.mBundleManagers;
            managers.Add(this);
        }

        public FamiliarSlotGUIResources GetGUIResources()
        {
            // Returns null until the intro has played, even if the resources are already loaded.
            return saveInfo.hasPlayedDLCIntro ? _familiarSlotGUIResources : null;
        }

        public YieldInstruction LoadFamiliarGUIResource()
        {
            // Returns the coroutine so a caller can yield until loading finishes.
            return StartCoroutine(InternalLoadFamiliarSlotGUIResources());
        }

        IEnumerator InternalLoadFamiliarSlotGUIResources()
        {
            var req = AssetBundleUtils.LoadAssetAsyncContaining<FamiliarSlotGUIResources>(_handle.bundle,
                "Familiars/GUIResources");
            yield return req;
            // A missing request or asset leaves the cached resources as they were.
            if (req != null && req.asset)
            {
                _familiarSlotGUIResources = req.asset as FamiliarSlotGUIResources;
            }
        }

        /// <summary>
        /// Searches the loaded bundles by the literal name "wanderer_dlc" rather than using
        /// _handle. Returns null when disabled or when no such bundle is loaded.
        /// </summary>
        public T LoadFromBundle<T>(string path) where T : UnityEngine.Object
        {
            if (IsDisabled) return null;
            var bundles = AssetBundle.GetAllLoadedAssetBundles();

            foreach (var bundle in bundles)
            {
                if (bundle.name == "wanderer_dlc")
                {
                    return AssetBundleUtils.LoadAssetContaining<T>(bundle, path);
                }
            }

            return null;
        }
    }
}
