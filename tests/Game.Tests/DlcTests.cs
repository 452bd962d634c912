using System;
using System.Reflection;
using EvsaLin.Platforms;
using Moonlighter.DLC.Shop;
using Moonlighter.DLC.WandererDungeon;
using Moonlighter.Shop;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TestScene;

namespace Game.Tests
{
    /// <summary>
    /// The downloadable expansion. Every test but the unowned one runs behind the
    /// ownership check: the test's own call marks the DLC installed in the Steamworks stand-in
    /// and unmarks it at the end. The bundle is the test data folder dlc/wanderer_dlc.
    /// </summary>
    public class DlcTests
    {
        const string WandererId = "WANDERER_DLC";
        static readonly AppId_t WandererAppId = new AppId_t(7);

        #region Builder

        /// <summary>
        /// A booted game with a slot loaded into the town (its shop and Will), the expansion owned
        /// (marked installed by this test) or not. Disposing unmarks the DLC and puts the bed's
        /// static action back.
        /// </summary>
        sealed class Expansion : IDisposable
        {
            public GameManager game;
            public GameSlot slot;
            public WandererDLCController controller;

            public WandererDLCSaveInfo Save { get { return controller.saveInfo; } }

            public static Expansion Load(bool owned, Action<GameSlot> prepare = null)
            {
                var e = new Expansion();
                if (owned)
                {
                    SteamApps.MarkDlcInstalledForTest(WandererAppId);
                }
                try
                {
                    e.game = TestGame.Boot();
                    e.controller = e.game.GetComponentInChildren<WandererDLCController>(true);
                    Assert.True(e.controller != null, "the start's managers hold no WandererDLCController");
                    e.game.ResetSlot(0);
                    e.slot = e.game.gameSaveData.gameSlots[0];
                    e.slot.playedTutorial = TutorialManager.SCENE_COUNT;
                    if (prepare != null)
                    {
                        prepare(e.slot);
                    }
                    // What the load reads beyond the town: the HUD with Will's health bar, the
                    // loading panel it closes, the music.
                    HudAndLoadingPanel();
                    Wire(new GameObject("PlaylistManager").AddComponent<PlaylistManager>());
                    // The town comes with its managers (the time keeper, which the expansion
                    // follows for its mornings), its shop and Will: a morning's load has the
                    // haggler draw his offers from the shop's chests and Will's bag.
                    WhenTownLoads(() =>
                    {
                        // Will's bare hands' art (the items' art is not shipped): its animator
                        // and sprite.
                        var prefabs = SceneManagers();
                        prefabs.prefabs.Add(WeaponArt("BareHands"));
                        return prefabs;
                    });
                    WhenTownLoads(TownShop);
                    WhenTownLoads(() => DungeonHero(false));
                    e.game.LoadSlot(e.slot);
                    TestGame.StepUntil(() => e.game.NotLoadingScene, 600);
                }
                catch
                {
                    e.Dispose();
                    throw;
                }
                return e;
            }

            public void Dispose()
            {
                // The expansion's hooks are static events: undo them before the world goes.
                if (controller != null && WandererDLCController.Instance == controller)
                {
                    controller.Disable();
                }
                SteamApps.MarkDlcInstalledForTest(WandererAppId, false);
                Bed.ReturnToGameAction = Bed.ReturnToGame;
            }
        }

        #endregion

        #region Jobs

        [Fact]
        public void Enable_ForSlot_ReadsAndWritesBackItsSave()
        {
            using (var e = Expansion.Load(true, slot =>
            {
                var saved = new WandererDLCSaveInfo { unlockedLiftToFloors = 2, maxLevelReachedInWandererDungeon = 3 };
                slot.dlc.Add(new DLCSaveInfo { id = WandererId, data = JsonUtility.ToJson(saved) });
            }))
            {
                Assert.True(e.game.NotLoadingScene && e.game.IsTownSceneLoaded());
                Assert.Same(e.controller, WandererDLCController.Instance);
                Assert.Equal(2, e.Save.unlockedLiftToFloors);
                Assert.Equal(3, e.Save.maxLevelReachedInWandererDungeon);

                e.Save.unlockedLiftToFloors = 10;
                e.game.SaveSlotOnGoToDungeon();
                var entry = e.slot.dlc.Find(x => x.id == WandererId);
                Assert.Equal(10, JsonUtility.FromJson<WandererDLCSaveInfo>(entry.data).unlockedLiftToFloors);
            }
        }

        /// <summary>
        /// A slot saved in the morning, the shop and Will in town: the load's morning has
        /// the haggler draw the day's offers from Will's bag and the shop's chest (no equipment
        /// asked), kept until the restock day and written to the slot's expansion save.
        /// </summary>
        [Fact]
        public void MorningLoad_HagglerAsksForWillsAndTheShopsItems_IntoTheSlotsSave()
        {
            Func<string, int, ItemSaveInfo> saved = (name, quantity) => new ItemSaveInfo { name = name, prefabName = ItemSaveInfo.ITEM_STACK_PREFAB, quantity = quantity };
            using (var e = Expansion.Load(true, slot =>
            {
                slot.daysPassed = 4;
                slot.willInventory.Add(saved("Forest Vine", 5));
                slot.shopSaveInfo.shopChests.Add(new ChestSaveInfo { items = { saved("Iron Bar", 10), saved("Training Sword", 1) } });
                // The draw is random: an offer may as well ask any item of the catalogue, and
                // never one of the last four asked (HaggleManager's memory, static over all draws).
                // A set seed and a blank memory: a draw where both offers take the player's items.
                UnityEngine.Random.InitState(1);
                typeof(HaggleManager).GetField("tempBuffer", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new ItemMaster[4]);
            }))
            {
                var offers = e.Save.hagglerInfo.alreadyHaggledItems;
                Assert.Equal(new[] { "Ancient Cog", "Ancient Lens" }, offers.ConvertAll(x => x.itemForWill));
                // One asks the bag's vines, the other the chest's bars (not its sword).
                var asked = offers.ConvertAll(x => x.itemForVisitor);
                asked.Sort(StringComparer.Ordinal);
                Assert.Equal(new[] { "Forest Vine", "Iron Bar" }, asked);
                Assert.Equal(4 + Constants.GetInt("NPCHaggleDaysToRestock"), e.Save.hagglerInfo.expireDay);

                var entry = e.slot.dlc.Find(x => x.id == WandererId);
                var inSave = JsonUtility.FromJson<WandererDLCSaveInfo>(entry.data).hagglerInfo;
                Assert.Equal(JsonUtility.ToJson(e.Save.hagglerInfo), JsonUtility.ToJson(inSave));
            }
        }

        [Fact]
        public void UnownedExpansion_StaysDisabled()
        {
            using (var e = Expansion.Load(false))
            {
                var handle = Platform.DLC.GetByName(WandererId);
                Assert.NotNull(handle);
                Assert.False(handle.IsValid);
                Assert.Empty(Platform.DLC.GetLoadedDLCs());
                Assert.True(WandererDLCController.Instance == null);
                Assert.DoesNotContain(e.slot.dlc, x => x.id == WandererId);
                Assert.Null(e.controller.GetOverridenRoomInfo(ItemMaster.Culture.Wanderer, "WANDERER_ROOM", 0));
                Assert.Null(e.controller.LoadFromBundle<TextAsset>("items"));
                Assert.Equal(nameof(Bed.ReturnToGame), Bed.ReturnToGameAction.Method.Name);
            }
        }

        [Theory]
        [InlineData(true, "Bed_OnReturnToGame")]
        [InlineData(false, nameof(Bed.ReturnToGame))]
        public void Intro_WaitsForTheBaseGameEnding(bool baseGameFinished, string bedAction)
        {
            using (var e = Expansion.Load(true, slot =>
            {
                if (baseGameFinished)
                {
                    slot.culturesDefeated |= 1 << (int)ItemMaster.Culture.Developer;
                }
            }))
            {
                Assert.False(e.Save.hasPlayedDLCIntro);
                Assert.Equal(bedAction, Bed.ReturnToGameAction.Method.Name);
            }
        }

        [Fact]
        public void WandererFloor_NextFloorIsTracked()
        {
            using (var e = Expansion.Load(true))
            {
                var hero = HeroMerchant.Instance;
                hero.currentDungeonLevel = 2;
                hero.LoadNextLevelDungeonScene(ItemMaster.Culture.Wanderer);

                Assert.Equal(3, e.Save.maxLevelReachedInWandererDungeon);
                Assert.Equal(3, e.slot.maxDungeonLevelVisited[(int)ItemMaster.Culture.Wanderer]);

                // Entering again at a lower floor (the lift) keeps the deepest floor.
                WandererWorldDungeonDoor.OnDungeonPortalActivate(ItemMaster.Culture.Wanderer, 1);
                Assert.Equal(3, e.slot.maxDungeonLevelVisited[(int)ItemMaster.Culture.Wanderer]);
            }
        }

        [Fact]
        public void Lift_PayingUnlocksTheFloor_TownLiftOffersIt()
        {
            using (var e = Expansion.Load(true))
            {
                var dungeon = new GameObject("DungeonManager").AddComponent<DungeonManager>();
                dungeon.SetDungeonAsNormal(ItemMaster.Culture.Wanderer, 3);
                var unlock = new GameObject("LiftUnlock").AddComponent<WandererDungeonLiftUnlock>();
                unlock.unlockAnimator = unlock.gameObject.AddComponent<Animator>();
                e.Save.unlockedLiftToFloors = 1 << 1;

                unlock.PaymentSucceed();
                unlock.PaymentSucceed();
                Assert.Equal((1 << 1) | (1 << 3), e.Save.unlockedLiftToFloors);
                UnityEngine.Object.DestroyImmediate(unlock.gameObject);
                UnityEngine.Object.DestroyImmediate(dungeon.gameObject);

                var access = TownLift();
                TestGame.Step();
                Assert.Equal(new[] { 0, 1, 3 }, access.unlockedFloors);
                Assert.True(access.floor_3.activeSelf);
                Assert.False(access.floor_5.activeSelf);
                // The unlocked lift takes Will's first interaction.
                Assert.False(access.IsInstantActionBlocked());
            }
        }

        static WandererDungeonLiftAccess TownLift()
        {
            var door = new GameObject("WandererDoor");
            door.AddComponent<Animator>();
            door.AddComponent<BoxCollider2D>();
            door.AddComponent<ActionTrigger>();
            var access = new GameObject("LiftAccess").AddComponent<WandererDungeonLiftAccess>();
            access.wandererWorldDoor = Wire(door.AddComponent<WandererWorldDungeonDoor>());
            access.trigger = access.gameObject.AddComponent<ActionTrigger>();
            access.floor_1 = new GameObject("Floor1");
            access.floor_3 = new GameObject("Floor3");
            access.floor_5 = new GameObject("Floor5");
            access.floor_7 = new GameObject("Floor7");
            return access;
        }

        [Fact]
        public void RatHaggler_DailyOffers_KeptUntilTheRestockDay()
        {
            using (var e = Expansion.Load(true))
            {
                var p = new HaggleManager.HaggleParams { hasToClampItemForVisitorQuantity = true, initialClamp = 20, minRandomClamp = 5, maxRandomClamp = 15 };
                int restock = Constants.GetInt("NPCHaggleDaysToRestock");

                e.slot.daysPassed = 10;
                var offers = HaggleManager.GetHagglerOffers(p, 1, 3);
                Assert.Equal(2, offers.Length);
                Assert.Equal(10 + restock, e.Save.hagglerInfo.expireDay);
                foreach (var offer in offers)
                {
                    Assert.Equal(ItemMaster.Culture.ICT, offer.ItemForWill.culture);
                    Assert.NotNull(offer.ItemForVisitor);
                    Assert.Equal(offer.ItemForVisitorQuantity / offer.ItemForWillQuantity, offer.ItemRatio);
                }

                // The same offers, with the tries left, until the restock day.
                e.slot.daysPassed = 10 + restock - 1;
                var kept = HaggleManager.GetHagglerOffers(p, 1, 3);
                for (int i = 0; i < offers.Length; i++)
                {
                    Assert.Same(offers[i].ItemForVisitor, kept[i].ItemForVisitor);
                    Assert.Equal(offers[i].ItemForVisitorQuantity, kept[i].ItemForVisitorQuantity);
                    Assert.Equal(offers[i].ItemForWillQuantity, kept[i].ItemForWillQuantity);
                    Assert.Equal(offers[i].Tries, kept[i].Tries);
                }

                e.slot.daysPassed = 10 + restock;
                HaggleManager.GetHagglerOffers(p, 1, 3);
                Assert.Equal(10 + 2 * restock, e.Save.hagglerInfo.expireDay);
            }
        }

        [Fact]
        public void Haggle_ReactionByOfferedValue()
        {
            using (var e = Expansion.Load(true))
            {
                var ict = ItemDatabase.GetDLCItems(WandererId).Find(x => x.culture == ItemMaster.Culture.ICT);
                var bar = ItemDatabase.GetItemByName("Iron Bar", 0);
                var offer = new HaggleOffer(ict, 1, bar, 40, 40);

                // 40 bars of 25 gold: the minimum is 800, an insult 500 or less.
                offer.CalculateOffer(0.8f, 0.5f);
                Assert.Equal(800, offer.MinimumOffer);
                Assert.Equal(500, offer.InsultOffer);
                Assert.Equal(HaggleOffer.HaggleReaction.Accept, offer.GetReaction(33));
                Assert.Equal(HaggleOffer.HaggleReaction.RejectMinimum, offer.GetReaction(32));
                Assert.Equal(HaggleOffer.HaggleReaction.RejectInsult, offer.GetReaction(20));

                offer.InitTries();
                Assert.InRange(offer.Tries, 2, 3);
            }
        }

        [Fact]
        public void HaggleVisitors_ComeFromShopLevelFive_OnTheirSchedule()
        {
            using (var e = Expansion.Load(true))
            {
                var shop = new GameObject("Shop");
                var spawner = shop.AddComponent<HaggleVisitorSpawner>();
                spawner.SetVisitorGenerator(shop.AddComponent<VisitorGenerator>());

                spawner.CalculateSpawns(4);
                Assert.False(spawner.TrySpawn(1e6f));

                // Level 5 is past the table: its last entry (minutes) spreads three visitors.
                spawner.CalculateSpawns(5);
                float[] minutes = Constants.GetFloatArray("timePerShopLvl");
                Assert.False(spawner.TrySpawn(-1f));
                Assert.True(spawner.TrySpawn(minutes[minutes.Length - 1] * 60f));
            }
        }

        [Theory]
        [InlineData(35f, 5f)]
        [InlineData(36f, 0f)]
        public void EmergencyAmulet_AddsDamageAtLowHealth(float health, float extra)
        {
            using (var e = Expansion.Load(true))
            {
                var hero = HeroMerchant.Instance;
                hero.heroMerchantStats.currentHealth = new Stat(100f, 0f, health);
                var amulet = new GameObject("Amulet").AddComponent<EmergencyDamageAmuletEffect>();

                Assert.Equal(extra, amulet.GetPlayerExtraDamageValue(50f, default(Enemy.EnemyDamageReceivedType)), 3);
            }
        }

        [Fact]
        public void WandererShopper_BlueprintCraftCostRisesEveryTwoFloors()
        {
            using (var e = Expansion.Load(true))
            {
                var hero = Scene(1000, 100);
                var blueprint = ItemDatabase.GetItemByName("Wanderer Sword Blueprint") as WandererBlueprintItemMaster;
                Assert.True(hero.heroMerchantInventory.TryAddItem(ItemStack.Create(blueprint, 1)));
                new GameObject("DungeonManager").AddComponent<DungeonManager>().SetDungeonAsNormal(ItemMaster.Culture.Wanderer, 5);
                var panel = ShopperPanel();

                GUIManager.Instance.GoToWandererShopperPanel();
                TestGame.StepUntil(() => panel.receiveInput, 120);
                // Floor 5: two steps of the factor over the blueprint's 100 gold and 50 slime.
                float factor = 1 + Constants.GetFloat("wandererWeaponsCostIncrementalFactorEachTwoFloors") * 2;
                Assert.Equal(((int)(100 * factor)).ToString(), panel.goldCost.text);
                Assert.Equal(((int)(50 * factor)).ToString(), panel.slimeCost.text);

                Assert.True(panel.OnAButtonPressed());
                TestGame.Step(10);
                panel.GetComponentInChildren<ShoperConfirmationPanel>().OnAccept();

                Assert.Equal(1000 - (int)(100 * factor), hero.GetCurrentGold());
                Assert.Equal(100 - (int)(50 * factor), hero.GetCurrentSlimeCoins());
                Assert.Contains(blueprint.unlockedWeaponName, e.Save.unlockedWeapons);
                Assert.Equal(0, hero.heroMerchantInventory.GetBagItemCount(blueprint));
            }
        }

        [Fact]
        public void RestRoomWitch_StockDropsByTheQuantityBought_RefillsOnTheNextFloor()
        {
            using (var e = Expansion.Load(true))
            {
                var hero = Scene(1000, 100);
                new GameObject("DungeonManager").AddComponent<DungeonManager>().SetDungeonAsNormal(ItemMaster.Culture.Wanderer, 3);
                var panel = WitchPanel();
                Assert.Equal(5, panel.maxQuantityToSell);

                OrderTwoPotions(panel);

                Assert.Equal(3, panel.maxQuantityToSell);
                Assert.Equal(1000 - 2 * 100, hero.GetCurrentGold());
                Assert.Equal(100 - 2 * 3, hero.GetCurrentSlimeCoins());
                Assert.Equal(2, hero.heroMerchantInventory.GetBagItemCount(ItemDatabase.GetItemByName("HP Potion II")));

                // The next floor (the hero going down) refills it.
                hero.currentDungeonLevel = 3;
                hero.LoadNextLevelDungeonScene(ItemMaster.Culture.Wanderer);
                Assert.Equal(5, panel.maxQuantityToSell);
                // Closing drops its hold on the quantity picker's static event.
                panel.Disable();
            }
        }

        [Fact]
        public void RestRoomWitch_TwoPotionsWithGoldForOne_SellsNothing()
        {
            using (var e = Expansion.Load(true))
            {
                var hero = Scene(150, 100);
                new GameObject("DungeonManager").AddComponent<DungeonManager>().SetDungeonAsNormal(ItemMaster.Culture.Wanderer, 3);
                var panel = WitchPanel();

                // Two potions at 100 gold each: the witch turns the order down.
                OrderTwoPotions(panel);

                Assert.Equal(5, panel.maxQuantityToSell);
                Assert.Equal(150, hero.GetCurrentGold());
                Assert.Equal(100, hero.GetCurrentSlimeCoins());
                Assert.Equal(0, hero.heroMerchantInventory.GetBagItemCount(ItemDatabase.GetItemByName("HP Potion II")));
                // Closing drops its hold on the quantity picker's static event.
                panel.Disable();
            }
        }

        [Fact]
        public void Haggle_MinimumRejectionUsesOneTry_InsultUsesTwo()
        {
            using (var e = Expansion.Load(true))
            {
                var hero = Scene(0, 0);
                // The shop counts the player's items: its (empty) chests and the bag's 30 bars.
                var bar = ItemDatabase.GetItemByName("Iron Bar", 0);
                for (int i = 0; i < 3; i++)
                {
                    Assert.True(hero.heroMerchantInventory.TryAddItem(ItemStack.Create(bar, 10)));
                }
                var ict = ItemDatabase.GetDLCItems(WandererId).Find(x => x.culture == ItemMaster.Culture.ICT);
                // 40 bars of 25 gold asked: 30 is below the minimum (800), 20 an insult (500).
                var offer = new HaggleOffer(ict, 1, bar, 40, 40);
                offer.CalculateOffer(0.8f, 0.5f);
                offer.SetTries(3);
                var panel = HagglePanel();
                var tries = panel.infoRefsThreePatience.tryRefs;
                bool? ended = null;
                panel.OnHaggleEnded += x => ended = x;

                GUIManager.Instance.GoToHagglePanel(offer, null);
                TestGame.StepUntil(() => panel.receiveInput, 120);

                // 30 bars: a minimum rejection takes the first try only.
                Offer(panel);
                Assert.Null(ended);
                Assert.Equal(panel.infoRefsThreePatience.colorTryBad, tries[0].imageTry.color);
                Assert.Equal(panel.infoRefsThreePatience.colorTryNeutral, tries[1].imageTry.color);

                // 20 bars: the insult takes the second and third tries; the haggle ends, failed.
                Offer(panel);
                Assert.Equal(panel.infoRefsThreePatience.colorTryBad, tries[1].imageTry.color);
                Assert.Equal(panel.infoRefsThreePatience.colorTryBad, tries[2].imageTry.color);
                Assert.False(ended);
            }
        }

        /// <summary>
        /// The wanderer floor's generation as the town's door starts it: the slot is saved on going
        /// in from the surface only, the deepest floor is kept, and the scene swap begins (panels
        /// locked). The rooms themselves are not built here: the expansion's generator
        /// (Moonlighter.DungeonGeneration.DungeonGenerator) takes its room, door and effect prefabs
        /// from the asset bundles by name only, and the engine stand-in loads no prefabs (art) from
        /// a bundle.
        /// </summary>
        [Theory]
        [InlineData(0, true)]
        [InlineData(2, false)]
        public void WandererFloorGeneration_SavesOnlyOnGoingInFromTown(int floor, bool saved)
        {
            using (var e = Expansion.Load(true))
            {
                Scene(0, 0);
                e.slot.maxDungeonLevelVisited[(int)ItemMaster.Culture.Wanderer] = 1;
                e.Save.unlockedLiftToFloors = 1 << 3;

                WandererWorldDungeonDoor.OnDungeonPortalActivate(ItemMaster.Culture.Wanderer, floor);

                var entry = e.slot.dlc.Find(x => x.id == WandererId);
                Assert.Equal(saved, JsonUtility.FromJson<WandererDLCSaveInfo>(entry.data).unlockedLiftToFloors == 1 << 3);
                Assert.Equal(System.Math.Max(1, floor), e.slot.maxDungeonLevelVisited[(int)ItemMaster.Culture.Wanderer]);
                Assert.False(GUIManager.Instance.canOpenPanels);
                Assert.False(e.game.NotLoadingScene);
            }
        }

        /// <summary>
        /// Lowers the offered quantity by ten (the tens digit), then offers it and says yes.
        /// </summary>
        static void Offer(HagglePanel panel)
        {
            panel.haggleRefs.buttonsQuantity[1].OnMove(new AxisEventData(EventSystem.current) { moveVector = Vector2.down });
            Assert.True(panel.OnAButtonPressed());
            TestGame.Step(10);
            panel.GetComponentInChildren<ShoperConfirmationPanel>().OnAccept();
        }

        #endregion

        #region Scene

        /// <summary>
        /// The event system, and the town's Will with his gold and slime coins.
        /// </summary>
        static HeroMerchant Scene(int gold, int slime)
        {
            new GameObject("EventSystem", typeof(EventSystem));
            // In the dungeon, where these panels open, no panel is up and panels may open.
            GUIManager.Instance.currentInventory = null;
            GUIManager.Instance.canOpenPanels = true;
            var hero = HeroMerchant.Instance;
            hero.heroMerchantStats.gold.Value = gold;
            hero.heroMerchantStats.slimeCoins.Value = slime;
            return hero;
        }

        static WandererShopperPanel ShopperPanel()
        {
            var panel = Wire(Child<WandererShopperPanel>(GUIManager.Instance.gameObject, "WandererShopperPanel", typeof(CanvasGroup)));
            panel.shoperConfirmationPanelPrefab = ConfirmationPrefab();
            panel.statsPanel = Wired<BlueprintStatsPanel>(panel.gameObject, "Stats");
            panel.craftAnimationController = Wire(Child<WandererBlueprintSlotCraftAnimationController>(panel.gameObject, "CraftAnimation", typeof(Image), typeof(Animator)));
            Child<CustomScrollbar>(panel.gameObject, "Content/Selector&Details/EquipmentSelector/Slots/Scrollbar");
            var selector = Wired<ItemSelector>(panel.gameObject, "Selector");
            for (int i = 0; i < 4; i++)
            {
                var slot = Wire(Child<InventorySlotGUI>(selector.gameObject, "Slot" + i, typeof(Image)));
                slot.data = ScriptableObject.CreateInstance<InventorySlotGUIData>();
                selector.slots.Add(slot);
            }
            selector.gameObject.SetActive(true);
            panel.itemSelector = selector;
            panel.Init();
            return panel;
        }

        static WandererWitchPanel WitchPanel()
        {
            var panel = Wired<WandererWitchPanel>(GUIManager.Instance.gameObject, "WandererWitchPanel");
            panel.gameObject.AddComponent<CanvasGroup>();
            // The crafting image sits in a frame of its own, which the panel shows and hides.
            panel.CraftingImage = Child<Image>(panel.gameObject, "CraftingFrame/CraftingImage");
            panel.shoperConfirmationPanelPrefab = ConfirmationPrefab();
            var quantity = Wired<ShoperQuantityPanel>(panel.gameObject, "Quantity");
            Localized(quantity.confirmationTiteText);
            quantity.SetPanelBlack(Child(panel.gameObject, "Black", typeof(RectTransform)));
            quantity.gameObject.SetActive(true);
            panel.potionQuantityPanel = quantity;
            panel.craftAnimationController = Wire(Child<WandererPotionSlotCraftAnimationController>(panel.gameObject, "CraftAnimation", typeof(Image), typeof(Animator)));
            panel.gameObject.SetActive(true);
            panel.Init();
            return panel;
        }

        /// <summary>
        /// Opens the witch and orders two potions: up once on the quantity picker, then A and the
        /// confirmation's yes.
        /// </summary>
        static void OrderTwoPotions(WandererWitchPanel panel)
        {
            GUIManager.Instance.GoToWandererWitchPanel();
            TestGame.StepUntil(() => panel.receiveInput, 120);
            panel.potionQuantityPanel.itemToCraftImage.GetComponent<SelectableEvents>().OnMove(new AxisEventData(EventSystem.current) { moveVector = Vector2.up });
            Assert.True(panel.OnAButtonPressed());
            TestGame.Step(10);
            panel.GetComponentInChildren<ShoperConfirmationPanel>().OnAccept();
        }

        static HagglePanel HagglePanel()
        {
            var panel = Wired<HagglePanel>(GUIManager.Instance.gameObject, "HagglePanel");
            panel.gameObject.AddComponent<Canvas>();
            panel.gameObject.AddComponent<CanvasGroup>();
            panel.shoperConfirmationPanelPrefab = ConfirmationPrefab();
            foreach (var refs in new[] { panel.infoRefsThreePatience, panel.infoRefsTwoPatience })
            {
                refs.tryRefs = new HagglePanel.InfoReferences.TryReferences[3];
                for (int i = 0; i < 3; i++)
                {
                    refs.tryRefs[i] = Wire(new HagglePanel.InfoReferences.TryReferences(), Child(panel.gameObject, "Try" + i, typeof(RectTransform)));
                }
                refs.colorTryNeutral = Color.white;
                refs.colorTryGood = Color.green;
                refs.colorTryBad = Color.red;
            }
            panel.haggleRefs.buttonsQuantity = new ButtonPrizeHandler[2];
            for (int i = 0; i < 2; i++)
            {
                panel.haggleRefs.buttonsQuantity[i] = Child<ButtonPrizeHandler>(panel.gameObject, "Digit" + i, typeof(Image), typeof(Button));
                panel.haggleRefs.buttonsQuantity[i].amount = i == 0 ? 1 : 10;
            }
            panel.forNPCTintScript = Child<HagglerTintAplhaAccessor>(panel.gameObject, "NPCTint");
            panel.forWillTintScript = Child<HagglerTintAplhaAccessor>(panel.gameObject, "WillTint");
            panel.gameObject.SetActive(true);
            panel.Init();
            return panel;
        }

        /// <summary>
        /// The yes/no confirmation prefab the shop panels copy: a loose asset, under an inactive
        /// holder.
        /// </summary>
        static GameObject ConfirmationPrefab()
        {
            var holder = new GameObject("Prefabs");
            holder.SetActive(false);
            var confirm = Wire(Child<ShoperConfirmationPanel>(holder, "ShoperConfirmationPanel", typeof(RectTransform)));
            Localized(confirm.text);
            foreach (var button in new[] { confirm.buttonAccept, confirm.buttonCancel })
            {
                button.gameObject.AddComponent<Image>();
                button.targetGraphic = button.GetComponent<Image>();
            }
            return confirm.gameObject;
        }

        static void Localized(Text text)
        {
            text.gameObject.AddComponent<I2.Loc.Localize>();
            text.gameObject.AddComponent<I2.Loc.LocalizationParamsManager>();
        }

        #endregion
    }
}
