/*
 * Exercises the item side of the game end to end: the hero's bag, the bag, hero and chest panels,
 * dropped stacks picked up on walk, curses on bag slots, chest contents and saves, plus levels,
 * potions and equipment modifiers. Most tests start from ShopTests.Town.Load and reach the bag
 * through its Bag property. Panel tests build a panel with BagPanel, add slots through Slot and
 * Gear, call Enable, and then reach the open state through Open. Private statics set by reflection
 * (the tooltip and utility dialogs, the pick event) persist between tests, so the tests that use
 * them set them again. The Rules region checks pure functions with no scene.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Steamworks;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Items, bag, chests, potions and stats, through the game's classes on the town
    /// that ShopTests builds.
    /// </summary>
    public class ItemsTests
    {
        #region Jobs

        /// <summary>
        /// Two adds of 7 jellies give 14 spread over two bag indexes. The test then equips a helmet
        /// and, after flipping the weapon set, a sword, and finally removes part of the jellies.
        /// </summary>
        [Fact]
        public void Bag_StacksEquipsSwapsWeaponSetsAndRemoves()
        {
            var t = ShopTests.Town.Load();
            var bag = t.Bag;
            var jelly = ItemDatabase.GetItemByName("Rich Jelly");
            // The test expects TryAddItem to return true for both adds, including the second,
            // which cannot fit wholly in one stack.
            Assert.True(bag.TryAddItem(ItemStack.Create(jelly, 7)));
            Assert.True(bag.TryAddItem(ItemStack.Create(jelly, 7)));
            Assert.Equal(14, bag.GetBagItemCount(jelly));
            Assert.Equal(2, bag.GetItemIndexes(jelly).Count);

            var helmet = t.Stack("Iron Helmet");
            bag.TryAddItem(helmet);
            // Equip takes a bag index, found here from the helmet's master. The test expects the
            // very same stack object in the head slot, not a copy.
            Assert.True(bag.Equip(bag.GetFirstBagIndexEqualTo(helmet.master)));
            Assert.Same(helmet, bag.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Head));

            var sword = t.Stack("Soldier Sword");
            bag.TryAddItem(sword);
            // With the second weapon set active, equipping the sword puts it in Weapon2 rather
            // than Weapon1.
            bag.ToggleWeaponSet();
            Assert.True(bag.Equip(bag.GetFirstBagIndexEqualTo(sword.master)));
            Assert.Same(sword, bag.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon2));

            // RemoveItem returns how many it took: taking 9 of 14 leaves 5.
            Assert.Equal(9, bag.RemoveItem(jelly, 9));
            Assert.Equal(5, bag.GetBagItemCount(jelly));
        }

        /// <summary>
        /// Five stacks sit at scattered indexes 0, 2, 5, 8 and 12, two of them 7 jellies each. One
        /// press of the sort button packs them from index 0 and merges the jellies into 10 and 4; a
        /// second press gives the other ordering.
        /// </summary>
        [Fact]
        public void Bag_SortButtonMergesStacksAndOrdersByPriceThenCulture()
        {
            var t = ShopTests.Town.Load();
            // The panel's input handling needs the hero with his controller present.
            t.HeroWithController();
            var panel = BagPanel<InventoryPanel>("Bag");
            // The panel is activated before Enable and Open so that its components run.
            panel.gameObject.SetActive(true);
            var items = new Dictionary<int, ItemStack>
            {
                { 0, t.Stack("Rich Jelly", 7) }, { 2, t.Stack("Forest Vine") }, { 5, t.Stack("Desert Glass") },
                { 8, t.Stack("Iron Bar") }, { 12, t.Stack("Rich Jelly", 7) },
            };
            // SetItem puts each stack at the given index, leaving gaps that the sort must close.
            foreach (var pair in items)
            {
                t.Bag.SetItem(pair.Value, pair.Key);
            }
            // Enable must come before Open: Open only steps the game and enters the open state by
            // hand.
            panel.Enable();
            Open(panel);

            Assert.True(panel.OnLeftStickPressed()); // the sort button
            // Bag(t, 6) reads the first six indexes. The empty sixth entry shows that all five
            // stacks were packed to the front.
            Assert.Equal(new[] { "Desert Glass:1", "Forest Vine:1", "Iron Bar:1", "Rich Jelly:10", "Rich Jelly:4", "" }, Bag(t, 6));
            panel.OnLeftStickPressed();
            Assert.Equal(new[] { "Iron Bar:1", "Rich Jelly:10", "Rich Jelly:4", "Forest Vine:1", "Desert Glass:1", "" }, Bag(t, 6));
        }

        /// <summary>
        /// Equips a sword from bag index 0 through the hero panel's right bumper, then moves jelly
        /// from the bag into a chest through the chest panel the same way. Each move is checked
        /// only after 60 steps, once the HUD part of it has run.
        /// </summary>
        [Fact]
        public void Panels_EquipFromTheBagAndMoveIntoAChestRunToTheirEndWithTheHud()
        {
            var t = ShopTests.Town.Load();
            t.HeroWithController();
            var sword = t.Stack("Soldier Sword");
            t.Bag.SetItem(sword, 0);
            // Each gear slot is named after its equipment slot and carries that type, which links
            // the panel slot to the bag's equipment slot.
            var panel = BagPanel<HeroInventoryPanel>("HeroInventory");
            panel.headSlot = Gear(panel, HeroMerchantInventory.EquipmentSlot.Head);
            panel.bodySlot = Gear(panel, HeroMerchantInventory.EquipmentSlot.Body);
            panel.bootsSlot = Gear(panel, HeroMerchantInventory.EquipmentSlot.Boots);
            panel.potionSlot = Gear(panel, HeroMerchantInventory.EquipmentSlot.Potion);
            panel.amulet1Slot = Gear(panel, HeroMerchantInventory.EquipmentSlot.Amulet1);
            panel.amulet2Slot = Gear(panel, HeroMerchantInventory.EquipmentSlot.Amulet2);
            // Both weapon slots go in one list, Weapon1 first and Weapon2 second.
            panel.weaponSlot = new List<EquipmentInventorySlotGUI> { Gear(panel, HeroMerchantInventory.EquipmentSlot.Weapon1), Gear(panel, HeroMerchantInventory.EquipmentSlot.Weapon2) };
            // The scene's one utility prompt shared by the mirror, pendant and emblem slots.
            typeof(UtilityInventorySlot).GetField("_interactiveDialog", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, TestScene.Wired<InteractiveDialog>(panel.gameObject, "UtilityDialog"));
            // One wired slot per utility item, named after it and marked with that item, then run
            // through Slot so that it gets a button and slot data.
            foreach (UtilityItem utility in new[] { UtilityItem.Mirror, UtilityItem.Pendant, UtilityItem.Emblem })
            {
                var slot = TestScene.Wired<UtilityInventorySlot>(panel.gameObject, utility.ToString());
                slot.utility = utility;
                slot.gameObject.AddComponent<SMAnimatorHandler>(); // the mirror's animation events
                panel.utilitySlots.Add(Slot(slot));
            }
            // The panel is activated only once all of its slots are in place.
            panel.gameObject.SetActive(true);

            // No art is supplied: the icon that flies over the HUD is the item's sprite as the
            // items' bundle gives it.
            panel.Enable();
            Open(panel);
            // The test expects the right bumper press to be handled while index 0, the first
            // selected slot, holds the sword.
            Assert.True(panel.OnRightBumperButtonPressed());
            TestGame.Step(60);
            // Set 0 is active and both weapon slots are empty: the panel fills Weapon2 first.
            Assert.Same(sword, t.Bag.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon2));
            Assert.Null(t.Bag.GetItem(0));

            // Closing the hero panel and stepping 30 frames lets it finish before the chest panel
            // opens.
            GUIManager.Instance.DisableCurrentPanel();
            TestGame.Step(30);
            var jelly = t.Stack("Rich Jelly", 7);
            t.Bag.SetItem(jelly, 0);
            // The chest has 28 slots, which is exactly one page of the chest panel.
            var chest = ShopTests.NewChest("Storage", 28);
            var chestPanel = OpenChestPanel(chest);
            // The same bumper now moves the selected bag stack into the chest; after 60 steps the
            // jelly sits at chest index 0 and bag index 0 is empty.
            Assert.True(chestPanel.OnRightBumperButtonPressed());
            TestGame.Step(60);
            Assert.Same(jelly, chest.ChestContent[0]);
            Assert.Null(t.Bag.GetItem(0));
        }

        /// <summary>
        /// A 56-slot chest spans two pages of 28. Index 31 is slot 3 of the second page (31 - 28 =
        /// 3), the same panel slot that shows the jelly at index 3 on the first page.
        /// </summary>
        [Fact]
        public void ChestPanel_ItemTakenFromALaterPage_LeavesTheShownPageAsItIs()
        {
            var t = ShopTests.Town.Load();
            t.HeroWithController();
            var chest = ShopTests.NewChest("Storage", 56);
            var jelly = t.Stack("Rich Jelly", 7);
            var bar = t.Stack("Iron Bar");
            chest.SetItem(jelly, 3);
            chest.SetItem(bar, 31);
            var chestPanel = OpenChestPanel(chest);
            // The panel opens on the first page, so its slot 3 shows the jelly at chest index 3.
            Assert.Same(jelly, chestPanel.chestSlots[3].itemStack);

            // The bar sits at the same place of the second page: taking it leaves the first page
            // showing the jelly.
            Assert.Equal(1, chest.RemoveItem(bar.master));
            Assert.Null(chest.ChestContent[31]);
            Assert.Same(jelly, chestPanel.chestSlots[3].itemStack);
        }

        /// <summary>
        /// An inventory panel's bag side as its prefab holds it, inactive: 20 slots, the first one
        /// selected on opening, and the scene's one use-prompt dialog shared by the slots.
        /// </summary>
        static T BagPanel<T>(string name) where T : InventoryPanel
        {
            // Wired builds the panel under the GUIManager's object. The event system and carousel
            // are created only for side-panel containers, and only when the scene has no carousel
            // yet.
            var panel = TestScene.Wired<T>(GUIManager.Instance.gameObject, name);
            if (panel is SideInventoryPanelContainer && !Object.FindObjectOfType<SidePanelCarousel>())
            {
                // The GUI scene's event system and section carousel (its content and font), the
                // carousel inited as GUIManager's Start does it.
                new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
                var carousel = TestScene.Wired<SidePanelCarousel>(GUIManager.Instance.gameObject, "SidePanelCarousel");
                TestScene.Child(carousel.gameObject, "Content", typeof(RectTransform));
                // The section label gets a bare font so that it can set its text.
                carousel.textSectionName.font = new Font();
                carousel.gameObject.SetActive(true);
                carousel.Init();
            }
            // The selected item's label sits in a box that the panel shows and hides.
            panel.labelSelectedItem = TestScene.Child<UnityEngine.UI.Text>(panel.gameObject, "SelectedItem/Box/Label");
            // The slots list is replaced rather than appended to, so each call gives exactly 20
            // bag slots named Slot0 to Slot19.
            panel.slots = new List<InventorySlotGUI>();
            for (int i = 0; i < 20; i++)
            {
                panel.slots.Add(Slot<BagInventorySlotGUI>(panel, "Slot" + i));
            }
            // The first bag slot is the one selected when the panel opens.
            panel.firstSelectedGameObject = panel.slots[0].gameObject;
            // The tooltip dialog is a private static of InventorySlotGUI, set by reflection. Each
            // call points it at this panel's dialog, replacing any dialog that an earlier panel or
            // test left there.
            typeof(InventorySlotGUI).GetField("_tooltipDialog", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, TestScene.Wired<DialogGUIWithButton>(panel.gameObject, "Dialog"));
            return panel;
        }

        /// <summary>
        /// A slot of the panel, a button with its art.
        /// </summary>
        static T Slot<T>(InventoryPanel panel, string name) where T : InventorySlotGUI
        {
            return Slot(TestScene.Wired<T>(panel.gameObject, name));
        }

        /// <summary>
        /// Gives an already wired slot a Button and fresh slot data, then activates it. The same
        /// slot is returned so that calls can be chained.
        /// </summary>
        static T Slot<T>(T slot) where T : InventorySlotGUI
        {
            slot.gameObject.AddComponent<UnityEngine.UI.Button>();
            slot.data = ScriptableObject.CreateInstance<InventorySlotGUIData>();
            slot.gameObject.SetActive(true);
            return slot;
        }

        /// <summary>
        /// The panel's slot of an equipment slot.
        /// </summary>
        static EquipmentInventorySlotGUI Gear(HeroInventoryPanel panel, HeroMerchantInventory.EquipmentSlot type)
        {
            // The slot is named after its equipment slot type and keeps that type.
            var slot = Slot<EquipmentInventorySlotGUI>(panel, type.ToString());
            slot.type = type;
            return slot;
        }

        /// <summary>
        /// The chest panel with its page of 28 slots, opened on the chest as the GUI opens it.
        /// </summary>
        static ChestInventoryPanel OpenChestPanel(Chest chest)
        {
            // The chest panel starts as a bag panel with its 20 bag slots, then gets 28 chest
            // slots of its own named ChestSlot0 to ChestSlot27.
            var chestPanel = BagPanel<ChestInventoryPanel>("ChestInventory");
            for (int i = 0; i < 28; i++)
            {
                chestPanel.chestSlots.Add(Slot<ChestSlotGUI>(chestPanel, "ChestSlot" + i));
            }
            chestPanel.gameObject.SetActive(true);
            // GoToChestPanel hands the chest to the GUI before the open state is reached, so the
            // open state sees the chest's content.
            GUIManager.Instance.GoToChestPanel(chest);
            Open(chestPanel);
            return chestPanel;
        }

        /// <summary>
        /// A 28-slot dungeon chest as its prefab holds it, with sure fixed drops (name, quantity
        /// pairs), woken on a seeded roll.
        /// </summary>
        static Chest DropChest(int seed, params object[] drops)
        {
            // The object stays inactive while the chest is added and its drops are set, so its
            // wake-up code sees the drops. Seeding the random state just before activation makes
            // the shuffle repeat from run to run.
            var go = new GameObject("DungeonChest");
            go.SetActive(false);
            var chest = TestScene.Wire(go.AddComponent<Chest>());
            chest.fixedDrop = new List<Chest.ChestDrop>();
            // The drops are read in pairs, drops[i] the item name and drops[i + 1] its quantity;
            // min and max are equal, so the quantity is fixed. For ("Desert Glass", 3, "Forest
            // Vine", 5) the loop runs for i = 0 and i = 2.
            for (int i = 0; i < drops.Length; i += 2)
            {
                chest.fixedDrop.Add(new Chest.ChestDrop { itemName = (string)drops[i], minQuantity = (int)drops[i + 1], maxQuantity = (int)drops[i + 1] });
            }
            Random.InitState(seed);
            go.SetActive(true);
            return chest;
        }

        /// <summary>
        /// The panel's open animation reaches its open state (the animator's state behaviour).
        /// </summary>
        static void Open(InventoryPanel panel)
        {
            // Steps 30 frames so that the panel's opening runs, then enters the open state through
            // a state behaviour made by hand with a default state info.
            TestGame.Step(30);
            var open = ScriptableObject.CreateInstance<InventroyPanelOpenState>();
            open.inventoryPanel = panel;
            open.OnStateEnter(panel.animator, default(AnimatorStateInfo), 0);
        }

        /// <summary>
        /// Lists the first count bag indexes as name:quantity, with an empty string for an empty
        /// index. The condition uses Unity's object truth test, so a destroyed stack also reads as
        /// empty.
        /// </summary>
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
        /// With the HUD under the GUI, the hero walks over two dropped stacks of one item;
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
            // The HUD and its health bar exist before the slot loads. The managers and the hero
            // are queued to appear when the town loads.
            var hud = TestScene.Hud();
            TestScene.HealthBar(hud);
            TestScene.WhenTownLoads(TestScene.SceneManagers);
            TestScene.WhenTownLoads(() => TestScene.DungeonHero(false));
            var slot = TestScene.NewSlot(game);
            // Marking every tutorial scene as played keeps the tutorial from starting in this
            // town.
            slot.playedTutorial = TutorialManager.SCENE_COUNT;
            game.LoadSlot(slot);
            // Allows up to 600 steps for loading to end with the town loaded.
            TestGame.StepUntil(() => game.NotLoadingScene && game.IsTownSceneLoaded(), 600);
            var hero = HeroMerchant.Instance;
            var jelly = ItemDatabase.GetItemByName("Rich Jelly");
            // Two stacks dropped at his feet; the second fits wholly on the first in the bag.
            var first = ItemStack.Create(jelly, 4);
            var second = ItemStack.Create(jelly, 3);
            first.Drop(hero.transform.position);
            second.Drop(hero.transform.position);
            // A dropped stack cannot be picked right away; the test waits up to 120 steps until
            // both can.
            TestGame.StepUntil(() => first.pickOnWalk.CanPick && second.pickOnWalk.CanPick, 120);

            // The hero walks over both.
            first.pickOnWalk.gameObject.SendMessage("OnTriggerEnter2D", hero.GetComponent<Collider2D>());
            // Each SendMessage calls the pick's trigger handler directly with the hero's collider,
            // as walking over the stack would.
            second.pickOnWalk.gameObject.SendMessage("OnTriggerEnter2D", hero.GetComponent<Collider2D>());
            // Read right after both picks, before any step, the HUD should hold one flying icon
            // per stack.
            var flying = hud.GetAllItemAnimations();
            Assert.True(flying != null && flying.Count == 2, "the HUD flies both icons to the bag");
            TestGame.Step();

            // 4 + 3 = 7 jellies end up in the bag. The first stack object is still alive, and the
            // second is gone after the step.
            Assert.Equal(7, hero.heroMerchantInventory.GetBagItemCount(jelly));
            Assert.True(first);
            Assert.False(second, "the wholly merged stack is destroyed");
            // The test ends only once the flying icons are done, within 60 steps.
            TestGame.StepUntil(() => hud.GetAllItemAnimations() == null, 60);
        }

        /// <summary>
        /// The bag has room for only part of a dropped stack: walking over it bags what fits and
        /// leaves the rest on the ground, picked once the bag has room again.
        /// </summary>
        [Fact]
        public void PickOnWalk_BagWithRoomForPart_LeavesTheRestToPickLater()
        {
            // OnPickItem is a private static event; setting it to null drops handlers that another
            // test's HUD left on it.
            typeof(PickOnWalk).GetField("OnPickItem", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            var t = ShopTests.Town.Load();
            var hero = t.HeroWithController();
            var jelly = ItemDatabase.GetItemByName("Rich Jelly");
            // A full bag but for two jellies on its first stack.
            t.Bag.SetItem(ItemStack.Create(jelly, jelly.maxStack - 2), 0);
            // With index 0 at maxStack - 2 and this loop filling every other index with a full
            // stack, the bag has room for exactly 2 more jellies.
            for (int i = 1; i < t.Bag.slots.Length; i++)
            {
                t.Bag.SetItem(ItemStack.Create(jelly, jelly.maxStack), i);
            }
            var dropped = ItemStack.Create(jelly, 5);
            dropped.Drop(hero.transform.position);
            TestGame.StepUntil(() => dropped.pickOnWalk.CanPick, 120);

            dropped.pickOnWalk.gameObject.SendMessage("OnTriggerEnter2D", hero.GetComponent<Collider2D>());
            // Of the 5 dropped jellies, 2 fit, so the same stack object stays on the ground with
            // 3.
            Assert.Equal(3, dropped.Quantity);
            Assert.True(dropped.pickOnWalk.CanPick, "the rest stays on the ground to be picked");

            // Removing maxStack jellies frees room for a full stack, so the second walk-over can
            // take the remaining 3.
            t.Bag.RemoveItem(jelly, jelly.maxStack);
            dropped.pickOnWalk.gameObject.SendMessage("OnTriggerEnter2D", hero.GetComponent<Collider2D>());
            TestGame.Step();
            // The bag held maxStack * slots after the first pick (maxStack - 2 + 2 at index 0).
            // The removal brings it to maxStack * (slots - 1), and the 3 picked then are added on
            // top.
            Assert.Equal(jelly.maxStack * (t.Bag.slots.Length - 1) + 3, t.Bag.GetBagItemCount(jelly));
        }

        /// <summary>
        /// A jelly carries an effect whose slot action reaches right and down and blocks the slots
        /// it reaches. Placed at index 4, the last column of the first row, it reaches 9 below it
        /// (4 + 5) but not 5, which would wrap onto the next row.
        /// </summary>
        [Fact]
        public void Curses_MarkNeighbourSlotsWhilePlaced()
        {
            var t = ShopTests.Town.Load();
            var cursed = t.Stack("Rich Jelly");
            var effect = new GameObject("Curse").AddComponent<Effect>();
            var action = effect.gameObject.AddComponent<InventorySlotAction>();
            // Directions are flags, so Right and Bottom are combined into one int mask.
            action.affectedDirections = (int)(InventorySlotAction.Direction.Right | InventorySlotAction.Direction.Bottom);
            action.blockAffectedSlots = true;
            effect.transform.SetParent(cursed.transform);
            cursed.effect = effect;
            effect.Init();
            // The action gets its item here and its slot index only once the stack is in the bag.
            // The marks appear when the effect is turned on and are gone once it is turned off.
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

        /// <summary>
        /// A 4-slot chest takes 8 and then 5 glass, 13 in all, held as 10 and 3, so the second add
        /// spilled over into index 1.
        /// </summary>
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

            // The save lists every slot, empty ones with an empty name, so slot positions are
            // kept. ShopManager counts an item straight from the save, without a chest.
            var save = new ChestSaveInfo(chest);
            Assert.Equal(4, save.items.Count);
            Assert.Equal(new[] { 10, 3 }, new[] { save.items[0].quantity, save.items[1].quantity });
            Assert.Equal(string.Empty, save.items[2].name);
            Assert.Equal(13, ShopManager.GetItemCountFromChestSave(glass, save));

            // Removing 11 of 13 returns 11 and leaves 2.
            Assert.Equal(11, chest.RemoveItem(glass, 11));
            Assert.Equal(2, chest.GetItemCount(glass));
        }

        /// <summary>
        /// A dungeon chest wakes with its fixed drops shuffled through its slots; counting and
        /// removing by item find the stacks where they landed.
        /// </summary>
        [Fact]
        public void Chests_FixedDropsShuffledOnWake_AreCountedAndRemovedWhereTheyLie()
        {
            var t = ShopTests.Town.Load();
            // Seed 1 fixes where the shuffle puts the drops. The checks count and remove by item,
            // so they do not depend on the indexes chosen.
            var chest = DropChest(1, "Desert Glass", 3, "Forest Vine", 5);
            var glass = ItemDatabase.GetItemByName("Desert Glass");
            Assert.Equal(3, chest.GetItemCount(glass));
            Assert.Equal(5, chest.GetItemCount(ItemDatabase.GetItemByName("Forest Vine")));
            Assert.Equal(3, chest.RemoveItem(glass, 3));
            // After all 3 glass are removed, no glass stack is left anywhere in the chest.
            Assert.DoesNotContain(chest.ChestContent, x => x && x.master == glass);
        }

        /// <summary>
        /// A dungeon's saved chest is loaded into a fresh chest that woke with a fixed drop of its
        /// own: the saved stack takes the drop's slot and the drop goes.
        /// </summary>
        [Fact]
        public void Chests_SaveLoadedOverAFixedDrop_ReplacesTheDrop()
        {
            var t = ShopTests.Town.Load();
            // The drop's index is the first non-empty entry. The save holds one entry per slot of
            // capacity, with 2 vine at that index and empty entries elsewhere.
            var chest = DropChest(1, "Desert Glass", 3);
            int slot = chest.ChestContent.FindIndex(x => x);
            var drop = chest.ChestContent[slot];
            var save = new ChestSaveInfo();
            for (int i = 0; i < chest.capacity; i++)
            {
                save.items.Add(i == slot ? new ItemSaveInfo(ItemDatabase.GetItemByName("Forest Vine"), 2) : new ItemSaveInfo());
            }
            // As the dungeon's generator loads a saved room's chest.
            typeof(Chest).GetMethod("LoadFromSave", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(chest, new object[] { save });
            // One step lets the replaced drop read as destroyed, because Unity's Destroy takes
            // effect at the end of the frame.
            TestGame.Step();

            Assert.False(drop, "the replaced drop is destroyed");
            Assert.Equal(0, chest.GetItemCount(ItemDatabase.GetItemByName("Desert Glass")));
            Assert.Equal(2, chest.GetItemCount(ItemDatabase.GetItemByName("Forest Vine")));
        }

        /// <summary>
        /// With the expansion owned, a slot that found one of its weapons and a trick weapon finds
        /// another weapon: the checks over the slot's weapons unlock the trick weapon achievement too.
        /// </summary>
        [Fact]
        public void Notebook_TrickWeaponFoundAfterAnExpansionWeapon_UnlocksItsAchievement()
        {
            // Marks a downloadable content as installed for this test only; the finally block
            // unmarks it so that later tests do not see it.
            SteamApps.MarkDlcInstalledForTest(new AppId_t(7));
            try
            {
                var game = TestGame.Boot();
                var slot = TestScene.NewSlot(game);
                CultureManager.Instance.Init(slot);
                // Two weapons are already recorded as found in this slot before the spear is
                // discovered.
                slot.achievements.weaponsDiscovered.AddRange(new[] { "Ether Saber", "Thief Gloves" });

                CultureManager.Instance.DiscoverItem(ItemDatabase.GetItemByName("Training Spear"));
                bool first, trick;
                // The achievements are read back through the Steamworks user stats to see which
                // ones were set.
                SteamUserStats.GetAchievement("FIRST_ICT_WEAPON", out first);
                SteamUserStats.GetAchievement("STRANGE_WEAPON", out trick);
                Assert.True(first, "the first expansion weapon's achievement");
                Assert.True(trick, "the first trick weapon's achievement");
            }
            finally
            {
                SteamApps.MarkDlcInstalledForTest(new AppId_t(7), false);
            }
        }

        /// <summary>
        /// Plus level 1 scales gold value and weapon strength by the new-game-plus factors from
        /// Constants, cast to int. A plus-level Iron Bar does not stack with a plain one, and an
        /// unknown name gives null.
        /// </summary>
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
            // Merging 6 with 7 under a maximum of 10 fills a to 10 and leaves 3 in b.
            a.MergeWith(b);
            Assert.Equal(new[] { 10, 3 }, new[] { a.Quantity, b.Quantity });
            // CreateFrom(a, 4) moves 4 out of a into a new stack: 10 - 4 = 6.
            var split = ItemStack.CreateFrom(a, 4);
            Assert.Equal(new[] { 6, 4 }, new[] { a.Quantity, split.Quantity });
        }

        /// <summary>
        /// A potion does nothing in town. Once the dungeon scene is loaded it heals by the
        /// HPPotionI constant and uses one of the two.
        /// </summary>
        [Fact]
        public void Potion_HealsOnlyWhenHurtInTheDungeon()
        {
            var t = ShopTests.Town.Load();
            var potion = t.Stack("HP Potion I", 2);
            var stats = t.hero.heroMerchantStats;
            // Health is set 30 below its maximum so that the potion has room to heal.
            stats.currentHealth.Value = stats.currentHealth.maxValue - 30;
            Assert.False(potion.Consumable.SendConsumeEvent(), "not in town");

            // Loading the dungeon scene additively puts the game in the dungeon; one step lets the
            // load happen.
            SceneManager.LoadScene(GameManager.DUNGEON_SCENE, LoadSceneMode.Additive);
            TestGame.Step();
            float health = stats.currentHealth.Value;
            Assert.True(potion.Consumable.SendConsumeEvent());
            // The check allows 3 decimal places, since health is compared as a float.
            Assert.Equal(health + Constants.GetFloat("HPPotionI"), (float)stats.currentHealth.Value, 3);
            Assert.Equal(1, potion.Quantity);
        }

        /// <summary>
        /// A second speed potion, twice as strong, does not add to the first: speed stays at base +
        /// 10. After 90 steps neither effect is left and speed is back at base.
        /// </summary>
        [Fact]
        public void SpeedPotions_ASecondOneExtendsTheFirstAndSpeedComesBackWhenItEnds()
        {
            var t = ShopTests.Town.Load();
            var speed = t.HeroWithController().heroMerchantStats.speed;
            float baseSpeed = speed.Value;
            var first = new GameObject("Speed Potion I").AddComponent<SpeedPotion>();
            first.speedFactor = 10f;
            first.effectTime = 1f;
            var second = new GameObject("Speed Potion II").AddComponent<SpeedPotion>();
            second.speedFactor = 20f;
            second.effectTime = 1f;

            first.Consume();
            second.Consume();
            Assert.Equal(baseSpeed + 10f, (float)speed.Value, 3);
            TestGame.Step(90);
            Assert.Equal(baseSpeed, (float)speed.Value, 3);
        }

        /// <summary>
        /// Same rule as the speed potions, through the strenghtFactor field: strength stays at base
        /// + 10 while both run and returns to base after 90 steps.
        /// </summary>
        [Fact]
        public void StrengthPotions_ASecondOneExtendsTheFirstAndStrengthComesBackWhenItEnds()
        {
            var t = ShopTests.Town.Load();
            var strength = t.HeroWithController().heroMerchantStats.strength;
            float baseStrength = strength.Value;
            var first = new GameObject("Strength Potion I").AddComponent<StrengthPotion>();
            first.strenghtFactor = 10f;
            first.effectTime = 1f;
            var second = new GameObject("Strength Potion II").AddComponent<StrengthPotion>();
            second.strenghtFactor = 20f;
            second.effectTime = 1f;

            first.Consume();
            second.Consume();
            Assert.Equal(baseStrength + 10f, (float)strength.Value, 3);
            TestGame.Step(90);
            Assert.Equal(baseStrength, (float)strength.Value, 3);
        }

        /// <summary>
        /// Applying the same equipment twice changes strength only once (+5). A modifier added
        /// while it is applied raises strength by just its own 2 (+7), and subtracting removes all
        /// 7.
        /// </summary>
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

        /// <summary>
        /// The bag is five columns wide. Index 0 has no left neighbour, index 4 no top-right one
        /// (top row, last column) and index 5 no bottom-left one (first column of row two). Index 7
        /// can reach up to index 2.
        /// </summary>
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

        /// <summary>
        /// Offsets are listed clockwise from Top. A row is 5 indexes, so Top is -5, BottomRight is
        /// 5 + 1 = 6 and TopLeft is -5 - 1 = -6.
        /// </summary>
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

        /// <summary>
        /// The stat spans 0 to 100: 150 clamps to 100, -5 to 0, and 30 stays, each set reporting
        /// the stored value. Lowering maxValue to 20 pulls the value down to 20 without a report,
        /// and with variableStat false a further set is ignored.
        /// </summary>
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
