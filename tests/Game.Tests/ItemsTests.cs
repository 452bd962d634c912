using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Items, bag, chests, potions and stats (issue 9), through the game's classes on the town
    /// that ShopTests builds.
    /// </summary>
    public class ItemsTests
    {
        #region Jobs

        [Fact]
        public void Bag_StacksEquipsSwapsWeaponSetsAndRemoves()
        {
            var t = ShopTests.Town.Load();
            var bag = t.Bag;
            var jelly = ItemDatabase.GetItemByName("Rich Jelly");
            Assert.True(bag.TryAddItem(ItemStack.Create(jelly, 7)));
            Assert.True(bag.TryAddItem(ItemStack.Create(jelly, 7)));
            Assert.Equal(14, bag.GetBagItemCount(jelly));
            Assert.Equal(2, bag.GetItemIndexes(jelly).Count);

            var helmet = t.Stack("Iron Helmet");
            bag.TryAddItem(helmet);
            Assert.True(bag.Equip(bag.GetFirstBagIndexEqualTo(helmet.master)));
            Assert.Same(helmet, bag.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Head));

            var sword = t.Stack("Soldier Sword");
            bag.TryAddItem(sword);
            bag.ToggleWeaponSet();
            Assert.True(bag.Equip(bag.GetFirstBagIndexEqualTo(sword.master)));
            Assert.Same(sword, bag.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon2));

            Assert.Equal(9, bag.RemoveItem(jelly, 9));
            Assert.Equal(5, bag.GetBagItemCount(jelly));
        }

        [Fact]
        public void Bag_SortButtonMergesStacksAndOrdersByPriceThenCulture()
        {
            var t = ShopTests.Town.Load();
            t.HeroWithController();
            var panel = TestScene.Wired<InventoryPanel>(GUIManager.Instance.gameObject, "Bag");
            panel.slots = new List<InventorySlotGUI>();
            var slotArt = ScriptableObject.CreateInstance<InventorySlotGUIData>();
            for (int i = 0; i < 20; i++)
            {
                var slot = TestScene.Wired<BagInventorySlotGUI>(panel.gameObject, "Slot" + i);
                slot.data = slotArt;
                slot.gameObject.SetActive(true);
                panel.slots.Add(slot);
            }
            panel.firstSelectedGameObject = panel.slots[0].gameObject;
            // The scene's one use-prompt dialog shared by the slots.
            typeof(InventorySlotGUI).GetField("_tooltipDialog", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, TestScene.Wired<DialogGUIWithButton>(panel.gameObject, "Dialog"));
            panel.gameObject.SetActive(true);
            var items = new Dictionary<int, ItemStack>
            {
                { 0, t.Stack("Rich Jelly", 7) }, { 2, t.Stack("Forest Vine") }, { 5, t.Stack("Desert Glass") },
                { 8, t.Stack("Iron Bar") }, { 12, t.Stack("Rich Jelly", 7) },
            };
            foreach (var pair in items)
            {
                t.Bag.SetItem(pair.Value, pair.Key);
            }
            panel.Enable();
            TestGame.Step(30);
            // The open animation reaches its open state (the animator's state behaviour).
            var open = ScriptableObject.CreateInstance<InventroyPanelOpenState>();
            open.inventoryPanel = panel;
            open.OnStateEnter(panel.animator, default(AnimatorStateInfo), 0);

            Assert.True(panel.OnLeftStickPressed()); // the sort button
            Assert.Equal(new[] { "Desert Glass:1", "Forest Vine:1", "Iron Bar:1", "Rich Jelly:10", "Rich Jelly:4", "" }, Bag(t, 6));
            panel.OnLeftStickPressed();
            Assert.Equal(new[] { "Iron Bar:1", "Rich Jelly:10", "Rich Jelly:4", "Forest Vine:1", "Desert Glass:1", "" }, Bag(t, 6));
        }

        static string[] Bag(ShopTests.Town t, int count)
        {
            var names = new string[count];
            for (int i = 0; i < count; i++)
            {
                var stack = t.Bag.GetItem(i);
                names[i] = stack ? stack.master.name + ":" + stack.Quantity : "";
            }
            return names;
        }

        /// <summary>
        /// Issue 24: with the HUD under the GUI, the hero walks over two dropped stacks of one item;
        /// the HUD flies each icon to the bag, and the second stack, wholly merged, is destroyed.
        /// </summary>
        [Fact]
        public void PickOnWalk_WithTheHud_BagsBothItemsAndFliesTheirIcons()
        {
            // A loaded slot with the HUD under the GUI, and the town's managers and Will (the shop is
            // not shipped, so his walk to it once the town is up finds none).
            var game = TestGame.Boot();
            // The pick's event is static: a HUD loaded in an earlier test's world is still on it,
            // which a fresh run never has.
            typeof(PickOnWalk).GetField("OnPickItem", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            var hud = TestScene.Hud();
            hud.willHealthBar = TestScene.Wired<WillHealthBar>(hud.gameObject, "WillHealthBar");
            hud.willHealthBar.gameObject.SetActive(true);
            TestScene.WhenTownLoads(TestScene.SceneManagers);
            TestScene.WhenTownLoads(() => TestScene.DungeonHero(false));
            var slot = TestScene.NewSlot(game);
            slot.playedTutorial = TutorialManager.SCENE_COUNT;
            game.LoadSlot(slot);
            TestGame.StepUntil(() => game.NotLoadingScene && game.IsTownSceneLoaded(), 600);
            var hero = HeroMerchant.Instance;
            var jelly = ItemDatabase.GetItemByName("Rich Jelly");
            // Two stacks dropped at his feet; the second fits wholly on the first in the bag.
            var first = ItemStack.Create(jelly, 4);
            var second = ItemStack.Create(jelly, 3);
            first.Drop(hero.transform.position);
            second.Drop(hero.transform.position);
            TestGame.StepUntil(() => first.pickOnWalk.CanPick && second.pickOnWalk.CanPick, 120);

            // The hero walks over both.
            first.pickOnWalk.gameObject.SendMessage("OnTriggerEnter2D", hero.GetComponent<Collider2D>());
            second.pickOnWalk.gameObject.SendMessage("OnTriggerEnter2D", hero.GetComponent<Collider2D>());
            var flying = hud.GetAllItemAnimations();
            Assert.True(flying != null && flying.Count == 2, "the HUD flies both icons to the bag");
            TestGame.Step();

            Assert.Equal(7, hero.heroMerchantInventory.GetBagItemCount(jelly));
            Assert.True(first);
            Assert.False(second, "the wholly merged stack is destroyed");
            TestGame.StepUntil(() => hud.GetAllItemAnimations() == null, 60);
        }

        [Fact]
        public void Curses_MarkNeighbourSlotsWhilePlaced()
        {
            var t = ShopTests.Town.Load();
            var cursed = t.Stack("Rich Jelly");
            var effect = new GameObject("Curse").AddComponent<Effect>();
            var action = effect.gameObject.AddComponent<InventorySlotAction>();
            action.affectedDirections = (int)(InventorySlotAction.Direction.Right | InventorySlotAction.Direction.Bottom);
            action.blockAffectedSlots = true;
            effect.transform.SetParent(cursed.transform);
            cursed.effect = effect;
            effect.Init();
            action.SetItem(cursed);

            t.Bag.SetItem(cursed, 4);
            action.SetSlotIndex(4);
            effect.SetActive(true);
            Assert.True(t.Bag.slots[9].isAffected);
            Assert.True(t.Bag.IsSlotBlocked(9));
            Assert.False(t.Bag.slots[5].isAffected, "slot 4 is the row's last column");
            Assert.False(t.Bag.CanPlaceItemAt(t.Stack("Rich Jelly"), 4, true), "a cursed stack only stacks with an equal curse");

            effect.SetActive(false);
            Assert.False(t.Bag.slots[9].isAffected);
            Assert.False(t.Bag.IsSlotBlocked(9));
        }

        [Fact]
        public void Chests_StoreAndSaveTheirContentBySlot()
        {
            var t = ShopTests.Town.Load();
            var chest = ShopTests.NewChest("Storage", 4);
            var glass = ItemDatabase.GetItemByName("Desert Glass");
            Assert.True(chest.TryAddItem(ItemStack.Create(glass, 8)));
            Assert.True(chest.TryAddItem(ItemStack.Create(glass, 5)));
            Assert.Equal(13, chest.GetItemCount(glass));
            Assert.Equal(3, chest.ChestContent[1].Quantity);

            var save = new ChestSaveInfo(chest);
            Assert.Equal(4, save.items.Count);
            Assert.Equal(new[] { 10, 3 }, new[] { save.items[0].quantity, save.items[1].quantity });
            Assert.Equal(string.Empty, save.items[2].name);
            Assert.Equal(13, ShopManager.GetItemCountFromChestSave(glass, save));

            Assert.Equal(11, chest.RemoveItem(glass, 11));
            Assert.Equal(2, chest.GetItemCount(glass));
        }

        [Fact]
        public void ItemCatalogue_PlusLevelsScaleValueAndStacksMergeUpToTheirMax()
        {
            var t = ShopTests.Town.Load();
            var sword = ItemDatabase.GetItemByName("Soldier Sword");
            var sword1 = ItemDatabase.GetItemByName("Soldier Sword", 1);
            Assert.Equal(1, sword1.plusLevel);
            Assert.Equal((int)(sword.goldValue * Constants.GetFloat("ngpItemsValueFactor")), sword1.goldValue);
            Assert.Equal((int)(((EquipmentItemMaster)sword).stats.strength * Constants.GetFloat("ngpWeaponsStrengthFactor")), ((EquipmentItemMaster)sword1).stats.strength);
            Assert.Null(ItemDatabase.GetItemByName("No Such Item"));

            var a = t.Stack("Iron Bar", 6);
            var b = t.Stack("Iron Bar", 7);
            Assert.True(a.CanStackWith(b));
            Assert.False(a.CanStackWith(ItemStack.Create(ItemDatabase.GetItemByName("Iron Bar", 1))));
            a.MergeWith(b);
            Assert.Equal(new[] { 10, 3 }, new[] { a.Quantity, b.Quantity });
            var split = ItemStack.CreateFrom(a, 4);
            Assert.Equal(new[] { 6, 4 }, new[] { a.Quantity, split.Quantity });
        }

        [Fact]
        public void Potion_HealsOnlyWhenHurtInTheDungeon()
        {
            var t = ShopTests.Town.Load();
            var potion = t.Stack("HP Potion I", 2);
            var stats = t.hero.heroMerchantStats;
            stats.currentHealth.Value = stats.currentHealth.maxValue - 30;
            Assert.False(potion.Consumable.SendConsumeEvent(), "not in town");

            SceneManager.LoadScene(GameManager.DUNGEON_SCENE, LoadSceneMode.Additive);
            TestGame.Step();
            float health = stats.currentHealth.Value;
            Assert.True(potion.Consumable.SendConsumeEvent());
            Assert.Equal(health + Constants.GetFloat("HPPotionI"), (float)stats.currentHealth.Value, 3);
            Assert.Equal(1, potion.Quantity);
        }

        [Fact]
        public void Stats_EquipmentModifiersApplyOnlyTheirDifferenceAndComeOff()
        {
            var t = ShopTests.Town.Load();
            var stats = t.hero.heroMerchantStats;
            float strength = stats.strength.Value;
            var equipment = new GameObject("Gear").AddComponent<EquipmentStats>();
            equipment.AddModificator(new StatsModificator { strength = 5, health = 10 });
            equipment.AddToHeroMerchant(stats);
            equipment.AddToHeroMerchant(stats);
            Assert.Equal(strength + 5, (float)stats.strength.Value);

            equipment.AddModificator(new StatsModificator { strength = 2 });
            Assert.Equal(strength + 7, (float)stats.strength.Value);
            equipment.SubtractToHeroMerchant(stats);
            Assert.Equal(strength, (float)stats.strength.Value);
        }

        #endregion

        #region Rules

        [Theory]
        [InlineData(0, InventorySlotAction.Direction.Left, false)]
        [InlineData(0, InventorySlotAction.Direction.Right, true)]
        [InlineData(4, InventorySlotAction.Direction.TopRight, false)]
        [InlineData(5, InventorySlotAction.Direction.BottomLeft, false)]
        [InlineData(7, InventorySlotAction.Direction.Top, true)]
        public void CurseDirections_DoNotWrapAroundBagRows(int index, InventorySlotAction.Direction direction, bool affects)
        {
            Assert.Equal(affects, InventorySlotAction.CanAffectSlotFrom(index, direction));
        }

        [Fact]
        public void CurseDirections_OffsetsFollowTheFiveColumnBag()
        {
            Assert.Equal(new[] { -5, -4, 1, 6, 5, 4, -1, -6 }, new[]
            {
                InventorySlotAction.GetIndexByDirection(InventorySlotAction.Direction.Top),
                InventorySlotAction.GetIndexByDirection(InventorySlotAction.Direction.TopRight),
                InventorySlotAction.GetIndexByDirection(InventorySlotAction.Direction.Right),
                InventorySlotAction.GetIndexByDirection(InventorySlotAction.Direction.BottomRight),
                InventorySlotAction.GetIndexByDirection(InventorySlotAction.Direction.Bottom),
                InventorySlotAction.GetIndexByDirection(InventorySlotAction.Direction.BottomLeft),
                InventorySlotAction.GetIndexByDirection(InventorySlotAction.Direction.Left),
                InventorySlotAction.GetIndexByDirection(InventorySlotAction.Direction.TopLeft),
            });
        }

        [Fact]
        public void Stat_ClampsToItsRangeAndReportsTheStoredValue()
        {
            var stat = new Stat(100, 0, 50);
            var reported = new List<float>();
            stat.OnStateUpdated += reported.Add;
            stat.Value = 150;
            stat.Value = -5;
            stat.Value = 30;
            stat.maxValue = 20;
            Assert.Equal(new List<float> { 100, 0, 30 }, reported);
            Assert.Equal(20f, (float)stat.Value);
            stat.variableStat = false;
            stat.Value = 10;
            Assert.Equal(20f, (float)stat.Value);
        }

        #endregion
    }
}
