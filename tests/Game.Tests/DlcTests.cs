using System;
using EvsaLin.Platforms;
using Moonlighter.DLC.Shop;
using Moonlighter.DLC.WandererDungeon;
using Moonlighter.Shop;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The downloadable expansion (issue 13). Every test but the unowned one runs behind the
    /// ownership check: the test's own call marks the DLC installed in the Steamworks stand-in
    /// and unmarks it at the end. The bundle is the test data folder dlc/wanderer_dlc.
    /// </summary>
    public class DlcTests
    {
        const string WandererId = "WANDERER_DLC";
        static readonly AppId_t WandererAppId = new AppId_t(7);

        #region Builder

        /// <summary>
        /// A booted game with a slot loaded, the expansion owned (marked installed by this test)
        /// or not. Disposing unmarks the DLC and puts the bed's static action back.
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
                    if (prepare != null)
                    {
                        prepare(e.slot);
                    }
                    // The town's time keeper, which the expansion follows for its mornings.
                    new GameObject("TimeManager").AddComponent<TimeManagerV2>();
                    // The slot's load enables the owned expansion at its start, before the town.
                    e.game.LoadSlot(e.slot);
                    TestGame.Step(5);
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
                Assert.Same(e.controller, WandererDLCController.Instance);
                Assert.Equal(2, e.Save.unlockedLiftToFloors);
                Assert.Equal(3, e.Save.maxLevelReachedInWandererDungeon);

                e.Save.unlockedLiftToFloors = 10;
                e.game.SaveSlotOnGoToDungeon();
                var entry = e.slot.dlc.Find(x => x.id == WandererId);
                Assert.Equal(10, JsonUtility.FromJson<WandererDLCSaveInfo>(entry.data).unlockedLiftToFloors);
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
                var hero = new GameObject("HeroMerchant").AddComponent<HeroMerchant>();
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
            }
        }

        static WandererDungeonLiftAccess TownLift()
        {
            var door = new GameObject("WandererDoor");
            door.AddComponent<Animator>();
            door.AddComponent<BoxCollider2D>();
            door.AddComponent<ActionTrigger>();
            var access = new GameObject("LiftAccess").AddComponent<WandererDungeonLiftAccess>();
            access.wandererWorldDoor = door.AddComponent<WandererWorldDungeonDoor>();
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
                new GameObject("RescuedItems");
                new GameObject("Shop").AddComponent<ShopManager>();
                var hero = new GameObject("HeroMerchant").AddComponent<HeroMerchant>();
                hero.heroMerchantInventory = hero.gameObject.AddComponent<HeroMerchantInventory>();
                hero.heroMerchantInventory.slots = new InventorySlot[0];
                hero.heroMerchantInventory.equippedItems = new System.Collections.Generic.List<ItemStack>(new ItemStack[(int)HeroMerchantInventory.EquipmentSlot.Count]);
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
                spawner.haggleVisitorGeneration = new AnimatorVisitorGenerationParams[0];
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
                var go = new GameObject("HeroMerchant");
                var hero = go.AddComponent<HeroMerchant>();
                hero.heroMerchantStats = go.AddComponent<HeroMerchantStats>();
                hero.heroMerchantStats.currentHealth = new Stat(100f, 0f, health);
                var amulet = new GameObject("Amulet").AddComponent<EmergencyDamageAmuletEffect>();

                Assert.Equal(extra, amulet.GetPlayerExtraDamageValue(50f, default(Enemy.EnemyDamageReceivedType)), 3);
            }
        }

        #endregion
    }
}
