using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using EvsaLin.Platforms;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// GameManager as the start joins it: the boot, the slot menu's jobs, save and load,
    /// pause, and the travel between town and dungeon; then the rules they rest on.
    /// </summary>
    public class BootTests
    {
        private static readonly DateTime Day = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A slot saved once, as a finished save stands in the file.
        /// </summary>
        private static GameSlot SavedSlot(GameManager game, int index, int daysAfter, GameSlot.GameType type = GameSlot.GameType.Normal)
        {
            game.ResetSlot(index);
            GameSlot slot = game.gameSaveData.gameSlots[index];
            slot.gameType = type;
            slot.timeLastSave = Day.AddDays(daysAfter);
            return slot;
        }

        /// <summary>
        /// StartGamePanel's new game: a reset slot of type Normal, loaded until the town is up.
        /// </summary>
        private static GameSlot StartNewGame(GameManager game, int index)
        {
            game.ResetSlot(index);
            GameSlot slot = game.gameSaveData.gameSlots[index];
            slot.gameType = GameSlot.GameType.Normal;
            game.LoadSlot(slot);
            TestGame.StepUntil(() => game.IsTownSceneLoaded() && game.NotLoadingScene, 600);
            return slot;
        }

        [Fact]
        public void Boot_ReachesMainMenu_WithDataReadAndEmptySlots()
        {
            GameManager game = TestGame.Boot();

            Assert.True(SceneManager.GetSceneByName(GameManager.MAIN_MENU_SCENE).isLoaded);
            Assert.True(Platform.IsControllerInitialized);
            Assert.Equal(0.1f, Constants.GetFloat("damagedEffectTimeScaleDuration"));
            Assert.Equal(100, ItemDatabase.GetItemByName("Training Sword").goldValue);
            Assert.Equal(GameManager.SLOT_COUNT, game.gameSaveData.gameSlots.Length);
            Assert.All(game.gameSaveData.gameSlots, Assert.Null);
            Assert.Null(game.currentGameSlot);
            Assert.False(game.IsTownSceneLoaded());
        }

        /// <summary>
        /// A booted game with what the scenes hold for a slot's load: the HUD and the loading panel
        /// under the GUI, the main menu's slot menu (its option texts and slot art), and the town's
        /// managers and Will, who come with the town. The shop is not there (its prefab is not
        /// shipped), so Will's walk to it once the town is up finds none.
        /// </summary>
        private static HUDManager BootWithHudAndHero()
        {
            TestGame.Boot();
            HUDManager hud = TestScene.HudAndLoadingPanel();
            new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
            StartGamePanel menu = TestScene.Wired<StartGamePanel>(null, "StartGamePanel");
            menu.gameSlotGUIData = ScriptableObject.CreateInstance<GameSlotGUIData>();
            foreach (I2.Loc.Localize option in menu.GetComponentsInChildren<I2.Loc.Localize>(true))
            {
                option.mTarget = option.gameObject.AddComponent<Text>();
            }
            menu.gameObject.SetActive(true);
            TestScene.WhenTownLoads(TestScene.SceneManagers);
            TestScene.WhenTownLoads(() => TestScene.DungeonHero(false));
            return hud;
        }

        /// <summary>
        /// The slot menu's own start of a slot (StartNewNormalGame, as the normal difficulty's click
        /// calls it for an empty slot; StartGame, as a saved slot's click calls it): the fade, the
        /// loading panel, then GameManager.LoadSlot; stepped until the town is up.
        /// </summary>
        private static void StartFromSlotMenu(string start, object slot)
        {
            var menu = UnityEngine.Object.FindObjectOfType<StartGamePanel>();
            typeof(StartGamePanel).GetMethod(start, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new[] { slot });
            GameManager game = GameManager.Instance;
            TestGame.StepUntil(() => game.IsTownSceneLoaded() && game.NotLoadingScene, 600);
        }

        [Fact]
        public void NewGameAndContinue_WithHudAndHero_TownUpShowingTheSlotsGoldAndHealth()
        {
            HUDManager hud = BootWithHudAndHero();
            GameManager game = GameManager.Instance;
            int raised = 0;
            game.OnTownLoadedFromMainMenu += () => raised++;

            StartFromSlotMenu("StartNewNormalGame", 1);
            GameSlot slot = game.gameSaveData.gameSlots[1];

            Assert.Equal(1, raised);
            Assert.Same(slot, game.currentGameSlot);
            Assert.NotEqual(0, slot.seed);
            Assert.True(game.isTownLoadedFromMainmenu);
            // The main menu unloads over the next frame.
            TestGame.StepUntil(() => !SceneManager.GetSceneByName(GameManager.MAIN_MENU_SCENE).isLoaded, 2);
            TestGame.Step(90);
            Assert.Equal("100/100", hud.willHealthBar.textHealth.text);
            // A new game's first tutorial scene closes the loading panel.
            Assert.True(GUIManager.Instance.dungeonLoadingPanel.IsActive());

            // Continue: a saved slot past the tutorial; the loading panel closes once the town is up.
            hud = BootWithHudAndHero();
            game = GameManager.Instance;
            GameSlot saved = SavedSlot(game, 2, 1);
            saved.willGold = 250;
            saved.playedTutorial = TutorialManager.SCENE_COUNT;
            StartFromSlotMenu("StartGame", saved);
            TestGame.Step(120);
            Assert.False(GUIManager.Instance.dungeonLoadingPanel.IsActive());
            Assert.Null(GUIManager.Instance.currentInventory);
            Assert.Equal("250", hud.goldHUDText.text);
            Assert.Equal("100/100", hud.willHealthBar.textHealth.text);
        }

        [Fact]
        public void Continue_MostRecentSlot_IsNewestValidOne()
        {
            GameManager game = TestGame.Boot();
            SavedSlot(game, 0, 1);
            GameSlot newest = SavedSlot(game, 2, 3);
            // A slot reset but never given a type is not a save, however late its time.
            SavedSlot(game, 1, 9, GameSlot.GameType.Empty);

            Assert.Same(newest, game.GetMostRecentSlot());

            // Read back from the file, the newest slot is the one the menu continues.
            game.SerializeGameSlot();
            game.PreloadGameSlot();
            Assert.Same(game.gameSaveData.gameSlots[2], game.currentGameSlot);
            Assert.Equal(newest.seed, game.currentGameSlot.seed);
        }

        [Fact]
        public void NewGameAfterAnother_StartsItsOwnStatsAtZero_GlobalStatsCarryOn()
        {
            GameManager game = TestGame.Boot();
            StartNewGame(game, 0);
            Platform.Achievements.AddToStatValue("CRAZY_PETE_READ_NOTES", 5f);
            Platform.Achievements.AddToStatValue("ENEMIES_KILLED", 3f);
            game.SaveAll();
            game.ReturnToMainMenu();
            TestGame.StepUntil(() => SceneManager.GetSceneByName(GameManager.MAIN_MENU_SCENE).isLoaded && !game.IsTownSceneLoaded(), 600);

            GameSlot slot = StartNewGame(game, 1);
            game.SaveAll();
            Assert.All(new[] { HeroMerchantInventory.EquipmentSlot.Ability1, HeroMerchantInventory.EquipmentSlot.Ability2 }, x => Assert.Equal("Roll", slot.willEquippedItems[(int)x].name));

            Assert.Equal(0f, slot.achievements.stats["CRAZY_PETE_READ_NOTES"]);
            Assert.Equal(5f, game.gameSaveData.gameSlots[0].achievements.stats["CRAZY_PETE_READ_NOTES"]);
            Assert.Equal(3f, Platform.Achievements.GetStatValue("ENEMIES_KILLED"));
        }

        [Fact]
        public void CopyAndErase_CopyIsIndependent_EraseLeavesMostRecentOfTheRest()
        {
            GameManager game = TestGame.Boot();
            GameSlot source = SavedSlot(game, 0, 1);
            source.willGold = 500;
            source.townboardSaveInfo.UpgradeShop(1);
            GameSlot other = SavedSlot(game, 1, 2);

            // The panel's copy (reached only through its slot GUI): a FullSerializer round trip.
            typeof(StartGamePanel).GetMethod("CopySlot", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { 0, 2 });
            GameSlot copy = game.gameSaveData.gameSlots[2];
            Assert.NotSame(source, copy);
            Assert.Equal(TestGame.Json(source), TestGame.Json(copy));
            copy.willGold = 1;
            copy.townboardSaveInfo.UpgradeShop(3);
            Assert.Equal(500, source.willGold);
            Assert.Equal(1, source.townboardSaveInfo.GetShopLevel());

            // Erasing the slot in play: its entry becomes null and the newest remaining one takes over.
            game.currentGameSlot = other;
            game.gameSaveData.gameSlots[1] = null;
            game.currentGameSlot = game.GetMostRecentSlot();
            game.SerializeGameSlot();
            Assert.Same(source, game.currentGameSlot);

            game.PreloadGameSlot();
            Assert.Null(game.gameSaveData.gameSlots[1]);
            Assert.Equal(1, game.gameSaveData.gameSlots[2].willGold);
        }

        [Fact]
        public void NewGamePlus_Upgrade_SellsGoodsAtHalfValue_KeepsEquipment_ResetsProgress()
        {
            GameManager game = TestGame.Boot();
            GameSlot slot = SavedSlot(game, 0, 1);
            slot.willGold = 1000;
            slot.bankerSaveInfo.moneyInvested = 2000;
            slot.culturesDefeated = 1 | 2 | 4 | 8 | 16;
            slot.willInventory.Add(new ItemSaveInfo(ItemDatabase.GetItemByName("Tech Bolt"), 1));
            slot.willInventory.Add(new ItemSaveInfo(ItemDatabase.GetItemByName("Cloth Hat"), 1));
            slot.willInventory.Add(new ItemSaveInfo());
            slot.willEquippedItems[(int)HeroMerchantInventory.EquipmentSlot.Weapon1] = new ItemSaveInfo(ItemDatabase.GetItemByName("Soldier Sword"), 1);
            slot.shopSaveInfo.salesBox.items.Add(new ItemSaveInfo(ItemDatabase.GetItemByName("Iron Bar"), 1));
            slot.shopSaveInfo.bedChest.items.Add(new ItemSaveInfo(ItemDatabase.GetItemByName("Golem Shard"), 1));
            slot.shopSaveInfo.shopShowcases.Add(new ItemSaveInfo(ItemDatabase.GetItemByName("Forest Seed"), 1));
            var chest = new ChestSaveInfo();
            chest.items.Add(null);
            chest.items.Add(new ItemSaveInfo(ItemDatabase.GetItemByName("Desert Glass"), 1));
            slot.shopSaveInfo.shopChests.Add(chest);
            slot.townboardSaveInfo.UpgradeShop(3);
            slot.townboardSaveInfo.UnlockWitch();
            slot.emblemDungeon = new DungeonSaveInfo();

            StartGamePanel.UpdateSlotToNewGamePlus(slot);

            // Half of each good's value, rounded down: Tech Bolt 250, Iron Bar 25, Golem Shard 60,
            // Forest Seed 90, Desert Glass 150; plus the banker's investment back.
            Assert.Equal(1000 + 2000 + 125 + 12 + 30 + 45 + 75, slot.willGold);
            Assert.Equal(new[] { "Cloth Hat", string.Empty, "Broom Spear", "Soldier Sword" }, slot.willInventory.ConvertAll(x => x.name));
            ItemSaveInfo weapon = slot.willEquippedItems[(int)HeroMerchantInventory.EquipmentSlot.Weapon1];
            Assert.Equal("Training Sword", weapon.name);
            Assert.Equal(1, weapon.plusLevel);
            Assert.Empty(slot.shopSaveInfo.salesBox.items);
            Assert.Empty(slot.shopSaveInfo.shopChests);
            Assert.Equal(0, slot.townboardSaveInfo.GetShopLevel());
            Assert.False(slot.townboardSaveInfo.witchAvailable);
            Assert.Equal(0, slot.bankerSaveInfo.moneyInvested);
            Assert.Equal(1, slot.culturesDefeated);
            Assert.False(slot.wasDlcCompleted);
            Assert.Null(slot.emblemDungeon);
        }

        [Fact]
        public void NewGamePlus_AfterAGameWasPlayed_CraftedGoodRefundsHalfItsRecipeCost()
        {
            GameManager game = TestGame.Boot();
            StartNewGame(game, 0);
            game.ReturnToMainMenu();
            TestGame.StepUntil(() => SceneManager.GetSceneByName(GameManager.MAIN_MENU_SCENE).isLoaded && !game.IsTownSceneLoaded(), 600);

            GameSlot slot = SavedSlot(game, 1, 1);
            slot.shopSaveInfo.salesBox.items.Add(new ItemSaveInfo(ItemDatabase.GetItemByName("HP Potion I"), 1));

            StartGamePanel.UpdateSlotToNewGamePlus(slot);

            // Its recipe: 10 gold of labour and a Rich Jelly (5), so 15 >> 1 = 7, not goldValue 20 >> 1.
            Assert.Equal(7, slot.willGold);
        }

        [Fact]
        public void SaveAndLoad_SaveAllWritesFile_PreloadReadsSlotBackEqual()
        {
            GameManager game = TestGame.Boot();
            GameSlot slot = SavedSlot(game, 1, 0);
            slot.willGold = 777;
            slot.daysPassed = 4;
            slot.willInventory.Add(new ItemSaveInfo(ItemDatabase.GetItemByName("Iron Bar"), 7));
            slot.townboardSaveInfo.UnlockBlacksmith();
            slot.bankerSaveInfo.moneyInvested = 300;
            game.currentGameSlot = slot;

            game.SaveAll();

            string file = Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA_PATH"), "steam-remote", GameManager.SAVE_FILE);
            Assert.True(File.Exists(file));
            Assert.True(slot.timeLastSave > Day);
            string saved = TestGame.Json(slot);

            game.PreloadGameSlot();
            GameSlot back = game.gameSaveData.gameSlots[1];
            Assert.NotSame(slot, back);
            Assert.Same(back, game.currentGameSlot);
            Assert.Equal(777, back.willGold);
            Assert.Equal(7, back.willInventory[0].quantity);
            Assert.Equal(saved, TestGame.Json(back));
        }

        [Fact]
        public void Pause_StopsTimeAndRaisesOnGamePaused_UnpauseRestoresGameSpeed()
        {
            GameManager game = TestGame.Boot();
            var raised = new List<bool>();
            Action<bool> handler = raised.Add;
            GameManager.OnGamePaused += handler;
            try
            {
                game.SetGameSpeed(1.5f);
                game.PauseGame();
                float time = Time.time;
                TestGame.Step(10);
                Assert.True(game.isGamePaused);
                Assert.Equal(0f, Time.timeScale);
                Assert.Equal(time, Time.time);

                // A speed change while paused waits for the unpause.
                game.SetGameSpeed(2f);
                Assert.Equal(0f, Time.timeScale);

                game.UnpauseGame();
                Assert.False(game.isGamePaused);
                Assert.Equal(2f, Time.timeScale);
                Assert.Equal(new[] { true, false }, raised);
            }
            finally
            {
                GameManager.OnGamePaused -= handler;
            }
        }

        /// <summary>
        /// Town to dungeon and back behind the real loading panel (the GUI with its HUD and loading
        /// panel, the scene managers and Will, who stay across the loads), then through the emblem
        /// portal.
        /// </summary>
        [Fact]
        public void Travel_TownDungeonAndEmblemPortal_FlagsAndEvents()
        {
            GameManager game = TestGame.Boot();
            HUDManager hud = TestScene.HudAndLoadingPanel();
            hud.minimap.roomWidth = hud.minimap.roomHeight = 32;
            GUIManager gui = GUIManager.Instance;
            Func<bool> loadingPanelClosed = () => !gui.dungeonLoadingPanel.IsActive() && gui.currentInventory == null && !gui.fade.enabled;
            TestScene.Wire(TestScene.SceneManagers().gameObject.AddComponent<PlaylistManager>());
            TestScene.DungeonHero(false);
            GameSlot slot = StartNewGame(game, 0);
            var razer = new GameObject("Razer");
            foreach (string area in new[] { "Unknown", "Town", "GolemDungeon", "DesertDungeon", "ForestDungeon", "TechDungeon", "Hit", "Random_Keyboard" })
            {
                TestScene.Child(razer, area).SetActive(false);
            }
            razer.AddComponent<RazerChromaController>();
            var dungeonLoads = new List<bool>();
            int townLoads = 0;
            game.OnDungeonLoaded += dungeonLoads.Add;
            game.OnTownLoaded += () => townLoads++;

            game.LoadDungeonScene(ItemMaster.Culture.Golem, 0);
            Assert.False(game.NotLoadingScene);
            Assert.True(gui.dungeonLoadingPanel.IsActive());
            TestGame.StepUntil(() => dungeonLoads.Count == 1, 600);
            // The culture's generator prefab (its bundle's) is not shipped: the floor is built as
            // DungeonTests builds it once the dungeon scene is up, and its end closes the panel.
            DungeonTests.Scene.Prefabs();
            DungeonTests.Floor.Start(ItemMaster.Culture.Golem, 0);
            TestGame.StepUntil(loadingPanelClosed, 600);
            Assert.True(game.IsDungeonSceneLoaded() && !game.IsTownSceneLoaded() && game.NotLoadingScene);
            Assert.False(dungeonLoads[0]);
            Assert.False(game.isSceneLoadedFromEmblemPortal || game.isTownLoadedFromMainmenu);
            Assert.True(slot.IsValid, "entering the dungeon saves the slot");
            // The keyboard lights the dungeon's culture, then the town's on the way back.
            Assert.True(razer.transform.Find("GolemDungeon").gameObject.activeSelf);

            game.LoadTownSceneFromDungeon(false);
            Assert.True(gui.dungeonLoadingPanel.IsActive());
            TestGame.StepUntil(() => townLoads == 1, 600);
            TestGame.StepUntil(loadingPanelClosed, 600);
            Assert.True(game.IsTownSceneLoaded() && !game.IsDungeonSceneLoaded() && game.NotLoadingScene);
            Assert.True(razer.transform.Find("Town").gameObject.activeSelf && !razer.transform.Find("GolemDungeon").gameObject.activeSelf);
            Assert.False(game.isSceneLoadedFromEmblemPortal);

            // The emblem portal's prefab is not shipped either, so its legs go without the panel.
            gui.dungeonLoadingPanel = null;
            slot.emblemDungeon = new DungeonSaveInfo() { culture = ItemMaster.Culture.Golem, floor = 1 };
            game.LoadDungeonSceneFromEmblemPortal();
            TestGame.StepUntil(() => dungeonLoads.Count == 2, 600);
            Assert.True(game.IsDungeonSceneLoaded() && game.isSceneLoadedFromEmblemPortal);

            game.LoadTownSceneFromEmblemPortal();
            TestGame.StepUntil(() => townLoads == 2, 600);
            Assert.True(game.IsTownSceneLoaded() && !game.IsDungeonSceneLoaded() && game.isSceneLoadedFromEmblemPortal);
        }

        /// <summary>
        /// The slot loaded after a return to the main menu gets the Will its town brings.
        /// </summary>
        [Fact]
        public void SlotAfterReturnToMainMenu_HasItsOwnHero_SavesItsOwnEquipment_OneFloorPerDoor()
        {
            GameManager game = TestGame.Boot();
            TestScene.HudAndLoadingPanel();
            // The bare hands' art (its animator): a Will with no weapon holds them at the door.
            TestScene.SceneManagers().prefabs.Add(TestScene.WeaponArt("BareHands"));
            // The town brings a Will on each load, left outside it as he outlives it; Awake keeps
            // the first. The door's static listeners start empty, as in a new process (the heroes
            // of earlier tests skip their removal once their world's GameManager is gone).
            Action<Scene, LoadSceneMode> willWithTheTown = (scene, mode) =>
            {
                if (scene.name == GameManager.TOWN_SCENE)
                {
                    TestScene.DungeonHero(false);
                }
            };
            SceneManager.sceneLoaded += willWithTheTown;
            WorldDungeonDoor.OnDungeonPortalActivate = null;
            try
            {
                GameSlot armed = SavedSlot(game, 2, 1);
                armed.playedTutorial = TutorialManager.SCENE_COUNT;
                armed.willEquippedItems[(int)HeroMerchantInventory.EquipmentSlot.Weapon1] = new ItemSaveInfo(ItemDatabase.GetItemByName("Training Sword"), 1);
                game.LoadSlot(armed);
                TestGame.StepUntil(() => game.IsTownSceneLoaded() && game.NotLoadingScene, 600);

                // A second and a third slot, neither with a weapon.
                for (int index = 0; index < 2; index++)
                {
                    game.ReturnToMainMenu();
                    TestGame.StepUntil(() => SceneManager.GetSceneByName(GameManager.MAIN_MENU_SCENE).isLoaded && !game.IsTownSceneLoaded(), 600);
                    GameSlot slot = SavedSlot(game, index, 2);
                    slot.playedTutorial = TutorialManager.SCENE_COUNT;
                    game.LoadSlot(slot);
                    TestGame.StepUntil(() => game.IsTownSceneLoaded() && game.NotLoadingScene, 600);
                    HeroMerchantInventory inventory = HeroMerchant.Instance.heroMerchantInventory;
                    Assert.Null(inventory.equippedItems[(int)HeroMerchantInventory.EquipmentSlot.Weapon1]);
                    Assert.Equal((int)HeroMerchantInventory.EquipmentSlot.Count, inventory.equippedItems.Count);
                    game.SaveAll();
                    Assert.Equal((int)HeroMerchantInventory.EquipmentSlot.Count, slot.willEquippedItems.Count);
                    Assert.DoesNotContain(slot.willEquippedItems, x => x.name == "Training Sword");
                }

                // The third slot's door loads one floor.
                int dungeonLoads = 0;
                game.OnDungeonLoaded += isTest => dungeonLoads++;
                WorldDungeonDoor.OnDungeonPortalActivate(ItemMaster.Culture.Golem, false);
                TestGame.StepUntil(() => dungeonLoads > 0, 600);
                TestGame.Step(60);
                Assert.Equal(1, dungeonLoads);
            }
            finally
            {
                SceneManager.sceneLoaded -= willWithTheTown;
            }
        }

        [Theory]
        [InlineData(GameSlot.GameType.Normal, true, 0)]
        [InlineData(GameSlot.GameType.NewGamePlus, false, 1)]
        [InlineData(GameSlot.GameType.NewGamePlus, true, 2)]
        public void GamePlusLevel_FromSlotTypeAndDlcCompleted(GameSlot.GameType type, bool dlcCompleted, int level)
        {
            GameManager game = TestGame.Boot();
            GameSlot slot = SavedSlot(game, 0, 0, type);
            slot.wasDlcCompleted = dlcCompleted;
            game.currentGameSlot = slot;

            Assert.Equal(level, game.GetCurrentGamePlusLevel());
        }

        [Fact]
        public void PreloadGameSlot_SlotNeedingUnownedOrUnknownDlc_IsMarkedInvalid()
        {
            GameManager game = TestGame.Boot();
            // The bundle of this DLC is installed (test data) but the platform reports it unpaid.
            SavedSlot(game, 0, 0).dlc.Add(new DLCSaveInfo() { id = "WANDERER_DLC", data = string.Empty });
            SavedSlot(game, 1, 0).dlc.Add(new DLCSaveInfo() { id = "NO_SUCH_DLC", data = string.Empty });
            SavedSlot(game, 2, 0);
            game.SerializeGameSlot();

            game.PreloadGameSlot();

            GameSlot[] slots = game.gameSaveData.gameSlots;
            Assert.True(slots[0].hasInvalidDLC);
            Assert.Equal("WANDERER_DLC", Assert.Single(slots[0].invalidDLC).info.internalId);
            Assert.True(slots[1].hasInvalidDLC);
            Assert.Equal(new[] { "NO_SUCH_DLC" }, slots[1].notFoundDLCs);
            Assert.False(slots[2].hasInvalidDLC);
        }

        [Fact]
        public void SetGameSpeedForTime_RestoresGameSpeedAfterRealTime_UnlessPaused()
        {
            GameManager game = TestGame.Boot();

            game.SetGameSpeedForTime(0.1f, 0.5f);
            Assert.Equal(0.1f, Time.timeScale);
            TestGame.Step(20);
            Assert.Equal(0.1f, Time.timeScale);
            // A second hit that must not override leaves the running one.
            game.SetGameSpeedForTime(0.5f, 5f, false);
            Assert.Equal(0.1f, Time.timeScale);
            TestGame.StepUntil(() => Time.timeScale == 1f, 30);

            // Paused when the moment ends: the pause holds.
            game.SetGameSpeedForTime(0.1f, 0.5f);
            game.PauseGame();
            TestGame.Step(60);
            Assert.Equal(0f, Time.timeScale);
            game.UnpauseGame();
        }
    }
}
