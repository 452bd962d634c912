/*
 * Drives the game's GUI and the systems around it through their own components: pause and pop-up
 * input routing, fades, HUD counters, the quest table, localized and rich-text dialogs, the tree
 * item selector, the notebook, the tutorial, the debug give-item, analytics, lighting effects,
 * music and the end-game credits. Scene objects come from the nested Ui helpers, most after
 * TestGame.Boot and some in a bare world from TestGame.NewWorld. Ui.Scene steps once so that every
 * Start and panel Init has run before a test acts. Localization sources that a test adds are
 * removed in finally blocks. The Rules region checks the colour table, the CSV parser and when the
 * Doberman stays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DarkTonic.MasterAudio;
using EvsaLin.Languages.I2;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TestScene;

namespace Game.Tests
{
    /// <summary>
    /// GUI routing and the HUD, text and localization, the notebook, the tutorial start,
    /// credits, the debug give-item, analytics, Razer lighting and music.
    /// </summary>
    public class MenuTests
    {
        #region Jobs

        [Fact]
        public void PauseWithPopUp_RoutesInputAndReturnsToTheGame()
        {
            var gm = TestGame.Boot();
            var scene = Ui.Scene(gm);
            var gui = scene.Gui;

            // Pausing makes the pause panel the current inventory, flags the game paused and stops
            // time (time scale 0). The panel takes input only after its opening, which is given up
            // to 120 steps.
            gui.GoToPausePanel();
            Assert.Same(scene.Pause, gui.currentInventory);
            Assert.True(gm.isGamePaused);
            Assert.Equal(0f, Time.timeScale);
            TestGame.StepUntil(() => scene.Pause.receiveInput, 120);

            // A pop-up over the pause panel takes the input, and gives it back when closed.
            gui.ShowImageConfirmationPopUp(TestScene.Sprite(), 0.5f);
            // The pop-up becomes the current panel and takes input away from the pause panel at
            // once.
            Assert.Same(scene.Confirm, gui.CurrentPanel);
            Assert.False(scene.Pause.receiveInput);
            TestGame.StepUntil(() => scene.Confirm.receiveInput, 120);
            // A closes the pop-up: no pop-up is left, and the pause panel is current with input
            // again.
            scene.Confirm.OnAButtonPressed();
            Assert.Null(gui.currentPopUp);
            Assert.Same(scene.Pause, gui.CurrentPanel);
            Assert.True(scene.Pause.receiveInput);

            // Resume closes the pause panel after its animation and restores the time scale.
            Assert.True(scene.Pause.OnBButtonPressed());
            // The panel clears itself from currentInventory only once its closing ends; by then
            // the game is unpaused and the time scale is back at 1.
            TestGame.StepUntil(() => gui.currentInventory == null, 120);
            Assert.False(gm.isGamePaused);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(scene.Pause.IsActive());
        }

        [Fact]
        public void Fade_OutWhileFadingIn_EndsBlackAfterTheFadeInsCallback()
        {
            TestGame.Boot();
            Hud();
            var gui = GUIManager.Instance;
            bool black = false, clear = false;
            // A fade-out first, waited on until its callback sets black.
            gui.FadeOut(() => black = true);
            TestGame.StepUntil(() => black, 120);

            // A fade-out that starts while the fade-in runs: the fade-in's callback still comes, and
            // the screen ends black, its image on.
            gui.FadeIn(() => clear = true);
            // Ten steps into the fade-in, the second fade-out begins.
            TestGame.Step(10);
            // black is reset so that the wait below is on the second fade-out's callback, not the
            // first.
            black = false;
            gui.FadeOut(() => black = true);
            TestGame.StepUntil(() => black, 120);
            // Sixty steps past that callback, the fade image is still enabled at full alpha, so
            // the finished fade-in did not clear it.
            TestGame.Step(60);
            Assert.True(clear);
            Assert.True(gui.fade.enabled);
            Assert.Equal(1f, gui.fade.color.a);
        }

        [Fact]
        public void HudCounters_FollowGoldAndSlimeCoins()
        {
            var gm = TestGame.Boot();
            // The slot starts with 100 gold, shown once the HUD counter has had 90 steps.
            NewSlot(gm).willGold = 100;
            var scene = Ui.Scene(gm);
            TestGame.Step(90);
            Assert.Equal("100", scene.Hud.goldHUDText.text);

            // 250 more gold counts up to 350. The 40 slime coins show as 40, with +40 as the added
            // text.
            scene.Hero.addGold(250);
            scene.Hero.AddSlimeCoins(40);
            TestGame.Step(240);
            Assert.Equal("350", scene.Hud.goldHUDText.text);
            Assert.Equal("40", scene.Hud.slimeCoinsHUDText.text);
            Assert.Equal("+40", scene.Hud.addedSlimeCoinsHUDText.text);

            // Spending more than there is empties the purse; the counter follows down to zero.
            scene.Hero.addGold(-1000);
            // Slime coins go from 40 to 35. The added-gold text shows the requested -1000, while
            // the counter stops at 0.
            scene.Hero.AddSlimeCoins(-5);
            TestGame.Step(240);
            Assert.Equal("0", scene.Hud.goldHUDText.text);
            Assert.Equal("-1000", scene.Hud.addedGolHUDText.text);
            Assert.Equal("35", scene.Hud.slimeCoinsHUDText.text);
        }

        [Fact]
        public void QuestTable_IsReadAtBootIntoQuestObjects()
        {
            TestGame.Boot();

            // The quest table is read during boot. The first quest is checked field by field, the
            // second only for its giver type.
            var quests = QuestManager.GetQuests();
            Assert.NotEmpty(quests);
            Assert.Equal(ItemMaster.Culture.Golem, quests[0].culture);
            Assert.Equal("Iron Bar", quests[0].target);
            Assert.Equal(3, quests[0].quantity);
            Assert.Equal(150, quests[0].reward);
            Assert.Equal("BRING_IRON_BARS", quests[0].description);
            Assert.Equal(QuestVisitorMind.QuestVisitorType.Hero, quests[1].giverType);
        }

        [Fact]
        public void LocalizedDialog_IsWrappedColouredAndTyped()
        {
            TestGame.NewWorld();
            var gui = Ui.Gui();
            // A one-language source with a single term. The finally block removes it so that later
            // tests do not see it.
            var source = new LanguageSourceData();
            source.AddLanguage("English", "en");
            source.AddTerm("TUTORIAL/MOVE").SetTranslation(0, "Walk to the #door# and press :A: to open it");
            LocalizationManager.AddSource(source);
            try
            {
                // # marks coloured text and :A: a button sprite in the term's text.
                var table = ScriptableObject.CreateInstance<RichTextColorTable>();
                table.colorTable = new List<RichTextColorTable.RichTextColorTableEntry>
                {
                    new RichTextColorTable.RichTextColorTableEntry { key = "#", color = new Color32(66, 41, 9, 255) }
                };
                table.spriteTable = new List<RichTextColorTable.RichTextSpriteTableEntry>
                {
                    new RichTextColorTable.RichTextSpriteTableEntry { key = ":A:", spriteName = "button_a" }
                };
                var dialog = Ui.Dialog(table);

                // Shown with no delay; 400 steps let the typing finish before the text is read.
                dialog.ShowDialog(Localization.Get("TUTORIAL/MOVE"), 0f);
                var text = dialog.GetComponentInChildren<Text>();
                TestGame.Step(400);

                // Colour (66, 41, 9, 255) is written as hex 422909FF. The expected text also has a
                // line break after "and".
                Assert.Equal("Walk to the <color=#422909FF>door</color> and\npress <sprite=\"button_a\" index=0> to open it", text.text);
            }
            finally
            {
                LocalizationManager.RemoveSource(source);
            }
        }

        [Fact]
        public void CitizenDialog_NextLineDuringTheHideFade_StaysTheOpenConversation()
        {
            TestGame.Boot();
            var dialog = Ui.CitizenDialog();
            dialog.ShowDialog("Hello");
            // Waits up to 600 steps for the first line to finish typing.
            TestGame.StepUntil(() => !dialog.IsAnimatingText(), 600);

            // The next line comes while the first one still fades out: its callback runs first.
            bool hidden = false;
            // HideDialog starts the fade-out with a callback, and one step later the next line
            // arrives.
            dialog.HideDialog(() => hidden = true);
            TestGame.Step();
            dialog.ShowDialog("And goodbye");
            // The test expects the hide callback to have run already and the static
            // conversationOpened to still point at this bubble.
            Assert.True(hidden);
            Assert.Same(dialog, CitizenDialog.conversationOpened);
        }

        [Fact]
        public void TreeItemSelector_PageInfoBeforeAnyTabIsSelected_IsKeptWithoutShowingIt()
        {
            TestGame.NewWorld();
            var selector = Ui.TreeSelector();

            // Empty item and flag lists for page 0 of tab 0, given before any SelectTab. The test
            // expects this to leave exactly one tab.
            selector.SetTabPageInfo(0, 0, new List<ItemMaster>(), new List<bool>(), new List<bool>(), false);
            Assert.Equal(1, selector.TabCount);
        }

        [Fact]
        public void TreeItemSelector_MarkingSeenOnASpecialPage_MarksTheItemTheSlotShows()
        {
            TestGame.NewWorld();
            var selector = Ui.TreeSelector();
            // Ten plain items named Item0 to Item9, with the first flag list all true and the
            // second all false.
            var items = Enumerable.Range(0, 10).Select(i => new ItemMaster { name = "Item" + i }).ToList();
            selector.SetTabPageInfo(0, 0, items, items.ConvertAll(x => true), items.ConvertAll(x => false), false);
            selector.SelectTab(0);

            // Slot 5 (bottom row, first) shows item 6, the up side slot item 0.
            selector.SelectSlot(5);
            selector.MarkCurrentAsSeen();
            // SelectSlot(-1) reaches the up side slot.
            selector.SelectSlot(-1);
            selector.MarkCurrentAsSeen();
            // Page 0 is selected again before the marks are read. Only the two slots marked seen
            // lose their exclamation; slot 4 and the down side slot keep theirs.
            selector.SelectPage(0);

            Assert.Same(items[6], selector.slots[5].item);
            Assert.False(selector.slots[5].imageExclamation.enabled);
            Assert.False(selector.upNonFamilySlot.imageExclamation.enabled);
            Assert.True(selector.slots[4].imageExclamation.enabled);
            Assert.True(selector.downNonFamilySlot.imageExclamation.enabled);
        }

        [Fact]
        public void TreeItemSelector_PageUpToAFiveItemPage_SelectsAShownSlot()
        {
            TestGame.NewWorld();
            var selector = Ui.TreeSelector();
            // Page 0 gets 5 items and page 1 gets 10 (5 + page * 5), both on tab 0.
            foreach (int page in new[] { 0, 1 })
            {
                var items = Enumerable.Range(0, 5 + page * 5).Select(i => new ItemMaster { name = "Item" + i }).ToList();
                selector.SetTabPageInfo(0, page, items, new List<bool>(), new List<bool>(), false);
            }
            selector.SelectTab(0);
            selector.MovePageDown();

            // Up from the ten-item page onto the five-item page, whose down side slot is hidden.
            selector.MovePageUp();
            // Whatever is selected after paging up must be an active object, not the hidden side
            // slot.
            Assert.True(EventSystem.current.currentSelectedGameObject.activeInHierarchy);
        }

        [Fact]
        public void StepSlider_MoreStepsThanChildren_CreatesThemInPlaceUnderTheStepParent()
        {
            TestGame.NewWorld();
            // The object stays inactive while the slider's fields are set, so its start-up sees 3
            // steps and an empty step parent.
            var go = new GameObject("StepSlider", typeof(RectTransform));
            go.SetActive(false);
            var slider = go.AddComponent<StepSlider>();
            slider.stepParent = Child(go, "Steps", typeof(RectTransform)).GetRectTransform();
            slider.stepCount = 3;
            slider.stepWidth = 10;
            slider.stepSpacing = 2;
            go.SetActive(true);

            // All 3 steps were created under the step parent. With width 10 and spacing 2, the
            // third is expected at x = 29.
            Assert.Equal(3, slider.stepParent.childCount);
            Assert.Equal(new Vector2(29, 0), ((RectTransform)slider.stepParent.GetChild(2)).anchoredPosition);
        }

        [Fact]
        public void AnalyticsEvent_ReachesTheAnalyticsManager()
        {
            TestGame.NewWorld();
            var go = new GameObject("Analytics");
            go.SetActive(false);
            // The manager is added while inactive, given its tracker, then activated and stepped
            // once so that it runs before the event is logged.
            var manager = go.AddComponent<GoogleAnalyticsManager>();
            manager.googleAnalytics = go.AddComponent<GoogleAnalyticsV4>();
            go.SetActive(true);
            TestGame.Step();

            MoonlighterAnalytics.DungeonLoadedLogEvent(2);

            // The tracker's private pendingHits list is read by reflection. Logging floor 2 queued
            // exactly one event hit, with its category, action, label and value taken from the
            // floor.
            var hits = (List<object>)typeof(GoogleAnalyticsV4).GetField("pendingHits", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager.googleAnalytics);
            var hit = Assert.IsType<EventHitBuilder>(Assert.Single(hits));
            Assert.Equal("Dungeon", hit.EventCategory);
            Assert.Equal("DungeonLoaded", hit.EventAction);
            Assert.Equal("Floor 2", hit.EventLabel);
            Assert.Equal(2, hit.EventValue);
        }

        [Fact]
        public void RazerGlitch_LightsTheGlitchAnimationAndStops()
        {
            TestGame.NewWorld();
            var gm = Ui.BareGameManager();
            // The controller's named children all start inactive, so each child that is on was
            // turned on by a call below.
            var razer = Ui.Razer();

            // Starting the glitch turns on Random_Keyboard and stopping it turns it off. The
            // damage flash turns on Hit.
            gm.StartGlitchEffectForRazen(true);
            Assert.True(gm.IsPlayingGlitchEffectForRazen());
            Assert.True(razer.transform.Find("Random_Keyboard").gameObject.activeSelf);

            gm.StopGlitchEffectForRazen();
            Assert.False(gm.IsPlayingGlitchEffectForRazen());
            Assert.False(razer.transform.Find("Random_Keyboard").gameObject.activeSelf);

            gm.SetDamageRedFlashLightsForRazer();
            Assert.True(razer.transform.Find("Hit").gameObject.activeSelf);
        }


        [Fact]
        public void Notebook_DiscoversMarksSeenSavesAndUnlocksTheCollection()
        {
            var gm = TestGame.Boot();
            var slot = NewSlot(gm);
            var notebook = CultureManager.Instance;
            notebook.Init(slot);
            var spear = ItemDatabase.GetItemByName("Training Spear");
            // Every other spear was crafted earlier in this slot.
            slot.achievements.weaponsDiscovered.AddRange(new[] { "Warrior Spear", "Wood's Spear", "Monkey Spear", "Fighter Spear", "Golem Drill Spear", "Venom Sting Spear", "Hell Spear", "Lightning Rod Spear" });
            // Discovered and seen are separate flags: the spear is discovered first and only later
            // marked seen.
            Assert.False(notebook.IsItemDiscovered(spear));

            notebook.DiscoverItem(spear);
            Assert.True(notebook.IsItemDiscovered(spear));
            Assert.False(notebook.IsSeen(spear));
            notebook.MarkAsSeen(spear);
            Assert.True(notebook.IsSeen(spear));
            bool achieved;
            // With every other spear already in weaponsDiscovered, discovering this one sets the
            // all-spears achievement.
            Steamworks.SteamUserStats.GetAchievement("CRAFT_ALL_SPEARS", out achieved);
            Assert.True(achieved);

            // Saved into the slot, and read back as discovered and seen.
            gm.SaveCultureInfo();
            // SaveCultureInfo writes discovered items into slot.itemsDiscovered. A second Init
            // reads them back, and an item never discovered stays undiscovered.
            Assert.Contains(slot.itemsDiscovered, x => x.name == "Training Spear");
            notebook.Init(slot);
            Assert.True(notebook.IsItemDiscovered(spear));
            Assert.True(notebook.IsSeen(spear));
            Assert.False(notebook.IsItemDiscovered(ItemDatabase.GetItemByName("Iron Bar")));
        }

        [Fact]
        public void NewSlot_StartsTheTutorialAndKeepsItsProgress()
        {
            var gm = TestGame.Boot();
            var slot = NewSlot(gm);

            gm.LoadSlot(slot);
            // Up to 600 steps for the town to finish loading, after which the tutorial manager
            // should exist.
            TestGame.StepUntil(() => gm.NotLoadingScene && gm.IsTownSceneLoaded(), 600);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<TutorialManager>());
            // The finished scene is kept in the slot.
            TutorialManager.OnTutorialSceneFinished(0);
            // Finishing scene 0 raises the slot's playedTutorial to 1.
            Assert.Equal(1, slot.playedTutorial);

            // A slot that has played all of it starts none.
            gm = TestGame.Boot();
            // A second boot gives a fresh game in which to load the finished slot.
            var done = NewSlot(gm);
            done.playedTutorial = TutorialManager.SCENE_COUNT;
            gm.LoadSlot(done);
            TestGame.StepUntil(() => gm.NotLoadingScene && gm.IsTownSceneLoaded(), 600);
            Assert.Null(UnityEngine.Object.FindObjectOfType<TutorialManager>());
        }

        [Fact]
        public void Tutorial_APreloadDoneAfterItsSceneEndedNeitherRepeatsNorSkipsAScene()
        {
            var gm = TestGame.Boot();
            NewSlot(gm).dayTime = DayTime.Morning;
            var time = new GameObject("TimeManager").AddComponent<TimeManagerV2>();
            // Scenes 1 to 3 each end when the time of day changes.
            var holder = new GameObject("TutorialPrefabs");
            // The holder stays inactive so that the registered prefabs do not run. Each one is a
            // TutorialScene3 named Scene1 up to Scene(SCENE_COUNT - 1).
            holder.SetActive(false);
            for (int i = 1; i < TutorialManager.SCENE_COUNT; i++)
            {
                Resources.PutPrefabForTest("Tutorial/Scenes/Scene" + i, Child<TutorialScene3>(holder, "Scene" + i).gameObject);
            }
            var tutorial = new GameObject("TutorialManager").AddComponent<TutorialManager>();
            // Starts at scene 1 and waits up to 10 steps for its object to appear.
            tutorial.Start(1);
            TestGame.StepUntil(() => UnityEngine.Object.FindObjectOfType<TutorialScene3>(), 10);

            // Scene 1 ends before its preload of scene 2 is done, so the manager loads scene 2 itself.
            tutorial.PreloadNextScene();
            // The preload request and the day-time swap both happen before any step, so scene 1
            // ends before the preload can finish.
            time.SwapDayTime();
            TestGame.Step(3);
            // Instantiated prefabs get the (Clone) suffix, so the name tells which scene is
            // running.
            Assert.Equal("Scene2(Clone)", UnityEngine.Object.FindObjectOfType<TutorialScene3>().name);

            // The preload that came in late is not kept: scene 3 follows scene 2.
            time.SwapDayTime();
            TestGame.Step(3);
            Assert.Equal("Scene3(Clone)", UnityEngine.Object.FindObjectOfType<TutorialScene3>().name);
        }

        [Fact]
        public void DebugGiveItem_PutsTheStackInTheBag()
        {
            var gm = TestGame.Boot();
            var scene = Ui.Scene(gm);
            var ironBar = ItemDatabase.GetItemByName("Iron Bar");

            // true gives a full stack (maxStack) and false a single item. An unknown name adds
            // nothing.
            HUDDebug.GiveItemToWill("Iron Bar", true);
            HUDDebug.GiveItemToWill("Golem Shard", false);
            HUDDebug.GiveItemToWill("No Such Item", true);

            var bag = scene.Hero.heroMerchantInventory;
            Assert.Equal(ironBar.maxStack, bag.GetBagItemCount(ironBar));
            Assert.Equal(1, bag.GetBagItemCount(ItemDatabase.GetItemByName("Golem Shard")));
            // The two stacks and the roll in both ability slots.
            Assert.Equal(4, bag.GetAllItems().Count);
        }

        [Fact]
        public void Music_FollowsTownDayTimeAndDungeon()
        {
            var gm = TestGame.Boot();
            // The slot starts in the morning; the time manager is inited after one step, once the
            // hero and music exist.
            NewSlot(gm).dayTime = DayTime.Morning;
            TownHero(false);
            var music = Ui.Music();
            var time = new GameObject("TimeManager").AddComponent<TimeManagerV2>();
            TestGame.Step();
            time.Init();

            // Each return to town swaps the time of day, and the town track follows it.
            gm.LoadTownSceneFromDungeon(false);
            TestGame.StepUntil(() => gm.NotLoadingScene && gm.IsTownSceneLoaded(), 600);
            // After one return to town the time is Afternoon, and the test expects the town night
            // playlist playing at full volume with the town playlist at 0.
            Assert.Equal(DayTime.Afternoon, time.CurrrentDayTime);
            Assert.Equal(PlaylistController.PlaylistStates.Playing, music.townNightPlaylistController.PlaylistState);
            Assert.Equal(1f, music.townNightPlaylistController.PlaylistVolume);
            Assert.Equal(0f, music.townPlaylistController.PlaylistVolume);

            gm.LoadTownSceneFromDungeon(false);
            // A second return swaps back to Morning: the town playlist plays at full volume and
            // the night one is stopped.
            TestGame.StepUntil(() => gm.NotLoadingScene && time.CurrrentDayTime == DayTime.Morning, 600);
            Assert.Equal(PlaylistController.PlaylistStates.Playing, music.townPlaylistController.PlaylistState);
            Assert.Equal(1f, music.townPlaylistController.PlaylistVolume);
            Assert.Equal(PlaylistController.PlaylistStates.Stopped, music.townNightPlaylistController.PlaylistState);

            // In the dungeon (started by its welcome scroll) the culture's track fades in.
            music.StartDungeonPlaylist(0, ItemMaster.Culture.Golem);
            // Sixty steps for the golem track to fade up to full volume while the forest track
            // stays at 0.
            TestGame.Step(60);
            Assert.Equal(PlaylistController.PlaylistStates.Playing, music.golemDungeonPlaylistController.PlaylistState);
            Assert.Equal(1f, music.golemDungeonPlaylistController.PlaylistVolume);
            Assert.Equal(0f, music.forestDungeonPlaylistController.PlaylistVolume);
        }

        [Fact]
        public void Music_ForestBossLeavesOnlyItsBossTrackPlaying()
        {
            TestGame.Boot();
            var music = Ui.Music();
            TestGame.Step();
            music.StartDungeonPlaylist(0, ItemMaster.Culture.Forest);
            TestGame.Step(60);

            // The boss room starts the boss music when the boss wakes.
            music.StartBossPlaylist(ItemMaster.Culture.Forest);
            // Collects every controller that is both playing and above zero volume; only the
            // forest boss controller should be in that set.
            var audible = PlaylistController.Instances.FindAll(x => x.PlaylistState == PlaylistController.PlaylistStates.Playing && x.PlaylistVolume > 0f);
            Assert.Equal(new[] { music.forestBossPlaylistController }, audible);
        }

        [Fact]
        public void EndGameCredits_OfferNewGamePlusThenTheSlotIsUpgraded()
        {
            var gm = TestGame.Boot();
            var slot = NewSlot(gm);
            // Six culture bits are set (159 in all). After the New Game+ update the test expects
            // only the value 1 left and the expansion marked completed.
            slot.culturesDefeated = 1 | 2 | 4 | 8 | 16 | 128;
            // A spear in hand.
            slot.willEquippedItems[(int)HeroMerchantInventory.EquipmentSlot.Weapon1] = new ItemSaveInfo(ItemDatabase.GetItemByName("Training Spear"), 1);
            // The credits panel, its pop-up and the music are built before the end-game call,
            // which reaches each of them.
            var music = Ui.Music();
            var credits = Ui.Credits();
            var popUp = Ui.InfoPopUp();
            // Localization for the pop-up text, removed again in finally.
            var source = new LanguageSourceData();
            source.AddLanguage("English", "en");
            source.AddTerm("GUI/NEW_GAME_PLUS_POPUP_INFO").SetTranslation(0, "The merchant rests. A New Game+ waits in the menu.");
            LocalizationManager.AddSource(source);
            try
            {
                // The end cinematic hands over to the credits.
                gm.GoToCreditsEndGame();
                Assert.True(credits.IsActive());
                Assert.Equal(PlaylistController.PlaylistStates.Playing, music.creditsPlaylistController.PlaylistState);

                // Once they have scrolled by, they close and offer New Game+.
                TestGame.StepUntil(() => !credits.IsActive(), 1200);
                // The credits scroll at speed 100000, so they close well within the 1200 steps and
                // leave the info pop-up active.
                Assert.True(InfoPopUp.Active);
                // The pop-up text is broken after each sentence and ends with a line break.
                Assert.Equal("The merchant rests.\nA New Game+ waits in the menu.\n", popUp.textInfo.text);
                // fromEndGame is cleared once the end-game credits close.
                Assert.False(credits.fromEndGame);
            }
            finally
            {
                LocalizationManager.RemoveSource(source);
            }

            // Taken from the slot menu: the slot starts again past the tutorial, keeping whether
            // the expansion was completed.
            StartGamePanel.UpdateSlotToNewGamePlus(slot);
            // playedTutorial 3 starts the slot past the tutorial. The spear is swapped for a
            // Training Sword in Weapon1 and moved into the inventory.
            Assert.Equal(3, slot.playedTutorial);
            Assert.True(slot.wasDlcCompleted);
            Assert.Equal(1, slot.culturesDefeated);
            Assert.Equal("Training Sword", slot.willEquippedItems[(int)HeroMerchantInventory.EquipmentSlot.Weapon1].name);
            Assert.Contains(slot.willInventory, x => x.name == "Training Spear");
        }

        #endregion

        #region Rules

        [Fact]
        public void CheckTable_PairsColourTokensAndReplacesSpriteTokens()
        {
            // Two colour keys where one is a prefix of the other, plus one sprite key. (255, 0, 0,
            // 255) is written as FF0000FF and (0, 0, 255, 128) as 0000FF80, the alpha 128 becoming
            // hex 80.
            var table = ScriptableObject.CreateInstance<RichTextColorTable>();
            table.colorTable = new List<RichTextColorTable.RichTextColorTableEntry>
            {
                new RichTextColorTable.RichTextColorTableEntry { key = "**", color = new Color32(255, 0, 0, 255) },
                new RichTextColorTable.RichTextColorTableEntry { key = "*", color = new Color32(0, 0, 255, 128) }
            };
            table.spriteTable = new List<RichTextColorTable.RichTextSpriteTableEntry>
            {
                new RichTextColorTable.RichTextSpriteTableEntry { key = "[gold]", spriteName = "coin" }
            };

            // Pairs open and close in order; a longer key listed first is consumed before its
            // substring.
            Assert.Equal("<color=#FF0000FF>a</color> <color=#0000FF80>b</color> <color=#0000FF80>c</color>",
                table.CheckTable("**a** *b* *c*"));
            // Sprite tags have no closing tag: every token is replaced.
            Assert.Equal("<sprite=\"coin\" index=0>5 <sprite=\"coin\" index=0>", table.CheckTable("[gold]5 [gold]"));
            // No token, no change.
            Assert.Equal("plain", table.CheckTable("plain"));
            // An unpaired colour token colours the rest of the sentence instead of throwing.
            Assert.Equal("x <color=#0000FF80>y</color>", table.CheckTable("x *y"));
        }

        [Fact]
        public void CsvParser_SkipsCommentsAndRowsThatDoNotFit()
        {
            // Rows parsed from the text are appended to this list; the second parse below reuses
            // it.
            var rows = new List<Quest>();
            // Too few columns, no separator, comment blocks, a trailing line comment, CRLF ends and
            // an unclosed block: skipped or trimmed.
            CSVParser.ParseText("Golem;1;x\nnothing here\r\n/* Forest;2;Vine;1;1;1;;;Hero;OUT\n*/\nTech;0;t;1;1;1;;;Merchant;D // note\r\n/* open", rows, ';');

            // Only the Tech row survives, its description cut to D at the trailing line comment.
            // The other lines fail on column count or a missing separator, or lie inside block
            // comments.
            var quest = Assert.Single(rows);
            Assert.Equal(ItemMaster.Culture.Tech, quest.culture);
            Assert.Equal("D", quest.description);
            // A value that is not a number stops the parse.
            Assert.ThrowsAny<FormatException>(() => CSVParser.ParseText("Tech;one;t;1;1;1;;;Merchant;D", rows, ';'));
        }

        [Fact]
        public void Doberman_StaysAndWalksOnlyOnceAlpineIsDefeated()
        {
            TestGame.NewWorld();
            var gm = Ui.BareGameManager();
            // An empty slot, with no culture defeated yet.
            gm.currentGameSlot = new GameSlot();
            var stray = new GameObject("Doberman", typeof(Animator)).AddComponent<Doberman>();
            TestGame.Step(2);
            // Within two steps the first dog is destroyed. Unity's == null is true for destroyed
            // objects.
            Assert.True(stray == null);

            // Setting the Alpine bit (1 shifted by its enum value) lets the next dog stay; it is
            // expected to start moving within 600 steps.
            gm.currentGameSlot.culturesDefeated |= 1 << (int)ItemMaster.Culture.Alpine;
            var dog = new GameObject("Doberman", typeof(Animator)).AddComponent<Doberman>();
            TestGame.StepUntil(() => dog.GetComponent<Animator>().GetBool("isMoving"), 600);
            Assert.True(dog != null);
        }

        #endregion

        /// <summary>
        /// The scene objects that the tests need, built from the game's own components as the
        /// "Managers" scene would hold them.
        /// </summary>
        private static class Ui
        {
            /// <summary>
            /// Holds what Scene builds so that a test can reach each object by name.
            /// </summary>
            public class Managers
            {
                public GUIManager Gui;
                public HUDManager Hud;
                public PausePanel Pause;
                public ImageConfirmationPanel Confirm;
                public HeroMerchant Hero;
            }

            /// <summary>
            /// GUIManager with its HUD and panels as children, and the hero, after GameManager's
            /// boot; stepped once so every Start (and GUIManager's panel Init) has run.
            /// </summary>
            public static Managers Scene(GameManager gm)
            {
                // A slot is made only if the boot has not already given the game one.
                if (gm.currentGameSlot == null)
                {
                    NewSlot(gm);
                }
                // Panels and buttons need an event system in the scene.
                new GameObject("EventSystem", typeof(EventSystem));
                var m = new Managers();
                // The boot's GUIManager, given the art, HUD and panels that the scene holds under it.
                m.Hud = Hud();
                // The boot's own GUIManager is used; its object is the root under which the panels
                // are wired.
                m.Gui = GUIManager.Instance;
                var root = m.Gui.gameObject;
                m.Pause = Wired<PausePanel>(root, "PausePanel");
                // The pause panel's mask gets a Frame child, and its buttons are added in the
                // order Resume, Options, Menu, Exit.
                Child(m.Pause.rectMask.gameObject, "Frame", typeof(RectTransform));
                foreach (var name in new[] { "Resume", "Options", "Menu", "Exit" })
                {
                    m.Pause.buttons.Add(Child(m.Pause.gameObject, name, typeof(Image), typeof(Button)).GetComponent<Button>());
                }
                m.Pause.gameObject.SetActive(true);
                m.Confirm = Wired<ImageConfirmationPanel>(root, "ImageConfirmationPanel");
                m.Confirm.gameObject.SetActive(true);
                // Init runs on every panel under the GUI root, inactive ones included through the
                // true argument.
                foreach (var panel in root.GetComponentsInChildren<Panel>(true))
                {
                    panel.Init();
                }

                // A prefab register holding the item stack prefab, then the town hero, then one
                // step so that every Start has run.
                new GameObject("PrefabRegister").AddComponent<PrefabRegister>().prefabs.Add(ItemStackPrefab());
                m.Hero = TownHero();
                TestGame.Step();
                return m;
            }

            /// <summary>
            /// The credits panel under the GUIManager, scrolling fast so that a test sees its end.
            /// </summary>
            public static CreditsPanel Credits()
            {
                // The credits panel needs an event system of its own in this scene.
                new GameObject("EventSystem", typeof(EventSystem));
                var credits = Wired<CreditsPanel>(GUIManager.Instance.gameObject, "CreditsPanel");
                credits.gameObject.AddComponent<Canvas>();
                credits.backerNameParent.gameObject.AddComponent<LayoutElement>();
                credits.scroll.content = Child(credits.scroll.gameObject, "Content", typeof(RectTransform)).GetRectTransform();
                credits.backerNamePrefab = Child(credits.gameObject, "BackerName", typeof(Text));
                credits.backerNamePrefab.GetRectTransform().sizeDelta = new Vector2(100, 10);
                // At this speed the credits scroll past within a few steps.
                credits.speed = 100000f;
                credits.gameObject.SetActive(true);
                credits.Init();
                // Registered on the GUIManager so that GoToCreditsEndGame finds this panel.
                GUIManager.Instance.creditsPanel = credits;
                return credits;
            }

            /// <summary>
            /// The info pop-up with a canvas group and a bare font on its text, inited before use.
            /// </summary>
            public static InfoPopUp InfoPopUp()
            {
                var popUp = Wired<InfoPopUp>(GUIManager.Instance.gameObject, "InfoPopUp");
                popUp.gameObject.AddComponent<CanvasGroup>();
                popUp.textInfo.font = new Font();
                popUp.gameObject.SetActive(true);
                popUp.Init();
                return popUp;
            }

            /// <summary>
            /// PlaylistManager with a playlist controller of its own for every area.
            /// </summary>
            public static PlaylistManager Music()
            {
                // With a null parent, Wired builds the PlaylistManager as a root object, which is
                // then activated.
                var music = Wired<PlaylistManager>(null, "PlaylistManager");
                music.gameObject.SetActive(true);
                return music;
            }

            public static GameManager BareGameManager()
            {
                // A GameManager without its boot (the object stays inactive, so Start never runs).
                var go = new GameObject("GameManager");
                go.SetActive(false);
                var gm = go.AddComponent<GameManager>();
                GameManager.Instance = gm;
                return gm;
            }

            public static GUIManager Gui()
            {
                // An event system is made only if none is current. The GUIManager is wired while
                // inactive and then activated.
                if (EventSystem.current == null)
                {
                    new GameObject("EventSystem", typeof(EventSystem));
                }
                var go = new GameObject("GUIManager");
                go.SetActive(false);
                var gui = Wire(go.AddComponent<GUIManager>());
                go.SetActive(true);
                return gui;
            }

            /// <summary>
            /// A tutorial dialog with tail, background and text children, given its colour table
            /// before activation so that its start-up sees it.
            /// </summary>
            public static TutorialDialog Dialog(RichTextColorTable table)
            {
                var go = new GameObject("Dialog", typeof(RectTransform), typeof(CanvasGroup));
                go.SetActive(false);
                Child(go, "Tail", typeof(Image));
                Child(go, "Background", typeof(Image));
                Child(go, "Text", typeof(Text), typeof(CanvasGroup));
                var dialog = go.AddComponent<TutorialDialog>();
                dialog.colorTable = table;
                go.SetActive(true);
                return dialog;
            }

            /// <summary>
            /// A townsperson's speech bubble under the GUI canvas, for Will (a controller of his own).
            /// </summary>
            public static CitizenDialog CitizenDialog()
            {
                // The bubble needs a GUI canvas in the scene, and the hero gets an inactive
                // controller of his own.
                new GameObject("Canvas - GUI", typeof(Canvas));
                var controller = new GameObject("Controller");
                controller.SetActive(false);
                TownHero(false).heroMerchantController = controller.AddComponent<HeroMerchantController>();
                return CitizenDialogBubble(null);
            }

            /// <summary>
            /// A tree item selector with one tab, its nine slots, the two side slots and the slot
            /// arrows, under the event system; its scrollbar sits in a frame of its own.
            /// </summary>
            public static TreeItemSelector TreeSelector()
            {
                // The selector needs an event system to select its slots.
                new GameObject("EventSystem", typeof(EventSystem));
                var selector = Wired<TreeItemSelector>(null, "TreeItemSelector");
                // The tab's art and the slot arrows are created as children the selector uses.
                Child(selector.tabsParent.gameObject, "Tab/Art", typeof(Image));
                Child(selector.gameObject, "Slots/Arrows");
                selector.scrollbar = Child<CustomScrollbar>(selector.gameObject, "ScrollFrame/Scrollbar");
                selector.slots = new List<InventorySlotGUI>();
                // Nine wired slots, then the up and down side slots, before the selector is
                // activated.
                for (int i = 0; i < 9; i++)
                {
                    selector.slots.Add(Wire(Child<InventorySlotGUI>(selector.gameObject, "Slot" + i, typeof(Image))));
                }
                selector.upNonFamilySlot = Wire(Child<InventorySlotGUI>(selector.gameObject, "Up", typeof(Image)));
                selector.downNonFamilySlot = Wire(Child<InventorySlotGUI>(selector.gameObject, "Down", typeof(Image)));
                selector.gameObject.SetActive(true);
                return selector;
            }

            /// <summary>
            /// All eight children start inactive, so a test sees only what the controller turns on.
            /// </summary>
            public static RazerChromaController Razer()
            {
                var go = new GameObject("Razer");
                go.SetActive(false);
                foreach (var name in new[] { "Unknown", "Town", "GolemDungeon", "DesertDungeon", "ForestDungeon", "TechDungeon", "Hit", "Random_Keyboard" })
                {
                    Child(go, name).SetActive(false);
                }
                var razer = go.AddComponent<RazerChromaController>();
                go.SetActive(true);
                return razer;
            }
        }
    }
}
