using System;
using System.Collections.Generic;
using System.IO;
using EvsaLin.SaveData;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The save classes a slot is made of, written to a file and read back, and the town
    /// board's unlock and upgrade rules.
    /// </summary>
    public class SaveDataTests
    {
        private static ItemSaveInfo Item(string name, int quantity, int plusLevel = 0, int price = 0)
        {
            var info = new ItemSaveInfo(new ItemMaster() { name = name, plusLevel = plusLevel }, quantity);
            info.sellingPrize = price;
            return info;
        }

        private static ChestSaveInfo ChestOf(params ItemSaveInfo[] items)
        {
            var chest = new ChestSaveInfo();
            chest.items.AddRange(items);
            return chest;
        }

        [Fact]
        public void SaveSlot_ChestsShowcasesBankerTownboardAndDungeonFloor_SurviveFileRoundTrip()
        {
            string dir = TestGame.NewWorld();
            var slot = new GameSlot() { gameType = GameSlot.GameType.Normal, seed = 1234, timeLastSave = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc) };
            slot.shopSaveInfo.shopChests.Add(ChestOf(Item("Vine", 5), new ItemSaveInfo(), Item("Broken Sword", 1, 2)));
            slot.shopSaveInfo.bedChest = ChestOf(Item("Teeth Stone", 3));
            slot.shopSaveInfo.shopShowcases.Add(Item("Golem Core", 1, 0, 450));
            slot.shopSaveInfo.shopShowcases.Add(new ItemSaveInfo());
            slot.shopSaveInfo.shopDecorativeItems.Add(null);
            slot.shopSaveInfo.shopDecorativeItems.Add("MerchantTablePot");
            slot.bankerSaveInfo.dayAccepted = 12;
            slot.bankerSaveInfo.moneyInvested = 5000;
            slot.townboardSaveInfo.UnlockBlacksmith();
            slot.townboardSaveInfo.blacksmithUnlocked = true;
            slot.townboardSaveInfo.UnlockRival();
            slot.townboardSaveInfo.UpgradeShop(2);
            slot.townboardSaveInfo.UnlockBed(1);
            slot.townboardSaveInfo.MarkShopUnlockAsSeen(2);

            var floor = new DungeonSaveInfo() { culture = ItemMaster.Culture.Forest, floor = 2, portalRoomIndex = 1, portalPosition = new Vector3(12.5f, -3f, 0f), bossContiguousRoomIndex = 0, wavesRoomFloor = 1 };
            var entry = new DungeonSaveInfo.RoomSaveInfo() { roomInfoName = "ForestRoom_07", culture = ItemMaster.Culture.Forest, x = 0, y = 1, visited = true, lastLevelDoorIndex = 1 };
            entry.connections.Add(1);
            entry.chests.Add(new DungeonSaveInfo.RoomSaveInfo.RoomChestSaveInfo() { type = Chest.chestType.GOLD, tile = 37, chestSave = ChestOf(Item("Vine", 2)) });
            var secret = new DungeonSaveInfo.RoomSaveInfo() { roomInfoName = "ForestRoom_12", culture = ItemMaster.Culture.Forest, x = 1, y = 1, isSecret = true, nextLevelDoorIndex = 3 };
            secret.connections.Add(0);
            secret.chests.Add(new DungeonSaveInfo.RoomSaveInfo.RoomChestSaveInfo() { type = Chest.chestType.WOOD, tile = 5, isMimic = true });
            floor.rooms.Add(entry);
            floor.rooms.Add(secret);
            slot.emblemDungeon = floor;

            var save = new GameSaveData(3);
            save.gameSlots[1] = slot;
            string path = Path.Combine(dir, "gamesave.json");
            FsJSONManager.SerializeToFile(path, save);

            var loaded = new GameSaveData();
            FsJSONManager.DeserializeFromFile(path, ref loaded, true);

            Assert.Equal(3, loaded.gameSlots.Length);
            Assert.Null(loaded.gameSlots[0]);
            Assert.Null(loaded.gameSlots[2]);
            GameSlot back = loaded.gameSlots[1];
            Assert.True(back.IsValid);
            Assert.Equal(slot.timeLastSave, back.timeLastSave);

            List<ItemSaveInfo> chestItems = back.shopSaveInfo.shopChests[0].items;
            Assert.Equal(new[] { "Vine", string.Empty, "Broken Sword" }, chestItems.ConvertAll(x => x.name));
            Assert.Equal(5, chestItems[0].quantity);
            Assert.Equal(2, chestItems[2].plusLevel);
            Assert.Equal("Teeth Stone", back.shopSaveInfo.bedChest.items[0].name);
            Assert.Equal(450, back.shopSaveInfo.shopShowcases[0].sellingPrize);
            Assert.Equal(string.Empty, back.shopSaveInfo.shopShowcases[1].name);
            Assert.Equal(new[] { null, "MerchantTablePot" }, back.shopSaveInfo.shopDecorativeItems);
            Assert.Equal(5000, back.bankerSaveInfo.moneyInvested);
            Assert.Equal(12, back.bankerSaveInfo.dayAccepted);

            TownboardSaveInfo board = back.townboardSaveInfo;
            Assert.True(board.blacksmithUnlocked && board.HasRivalUnlockToSee() && !board.HasBlacksmithUnlockToSee());
            Assert.Equal(2, board.GetShopLevel());
            Assert.Equal(2, board.GetShopSeen());
            Assert.True(board.IsBedAvailable(0));

            DungeonSaveInfo dungeon = back.emblemDungeon;
            Assert.Equal(ItemMaster.Culture.Forest, dungeon.culture);
            Assert.Equal(2, dungeon.floor);
            Assert.Equal(new Vector3(12.5f, -3f, 0f), dungeon.portalPosition);
            Assert.Equal(new[] { 1 }, dungeon.rooms[0].connections);
            Assert.Equal(new[] { 0 }, dungeon.rooms[1].connections);
            Assert.Equal(Chest.chestType.GOLD, dungeon.rooms[0].chests[0].type);
            Assert.Equal("Vine", dungeon.rooms[0].chests[0].chestSave.items[0].name);
            Assert.True(dungeon.rooms[1].isSecret && dungeon.rooms[1].chests[0].isMimic);
            Assert.Equal(3, dungeon.rooms[1].nextLevelDoorIndex);

            // Every other field too: the slot read back writes the same JSON as the one saved.
            Assert.Equal(TestGame.Json(slot), TestGame.Json(back));
        }

        /// <summary>
        /// A piece of furniture on the town board: its bought level, what is on sale and what was seen.
        /// </summary>
        public sealed class Furniture
        {
            public Action<TownboardSaveInfo, int> Upgrade;
            public Action<TownboardSaveInfo, int> Unlock;
            public Action<TownboardSaveInfo, int> MarkSeen;
            public Func<TownboardSaveInfo, int> Level;
            public Func<TownboardSaveInfo, int> Seen;
            public Func<TownboardSaveInfo, int, bool> Available;
        }

        public static TheoryData<string> FurnitureNames = new TheoryData<string>() { "Shop", "Bed", "BedChest", "CashMachine", "SalesBox" };

        private static Furniture Get(string name)
        {
            switch (name)
            {
                case "Shop": return new Furniture() { Upgrade = (t, l) => t.UpgradeShop(l), Unlock = (t, l) => t.UnlockShop(l), MarkSeen = (t, l) => t.MarkShopUnlockAsSeen(l), Level = t => t.GetShopLevel(), Seen = t => t.GetShopSeen(), Available = (t, e) => t.IsShopAvailable(e) };
                case "Bed": return new Furniture() { Upgrade = (t, l) => t.UpgradeBed(l), Unlock = (t, l) => t.UnlockBed(l), MarkSeen = (t, l) => t.MarkBedUnlockAsSeen(l), Level = t => t.GetBedLevel(), Seen = t => t.GetBedSeen(), Available = (t, e) => t.IsBedAvailable(e) };
                case "BedChest": return new Furniture() { Upgrade = (t, l) => t.UpgradeBedChest(l), Unlock = (t, l) => t.UnlockBedChest(l), MarkSeen = (t, l) => t.MarkBedChestUnlockAsSeen(l), Level = t => t.GetBedChestLevel(), Seen = t => t.GetBedChestSeen(), Available = (t, e) => t.IsBedChestAvailable(e) };
                case "CashMachine": return new Furniture() { Upgrade = (t, l) => t.UpgradeCashMachine(l), Unlock = (t, l) => t.UnlockCashMachine(l), MarkSeen = (t, l) => t.MarkCashMachineUnlockAsSeen(l), Level = t => t.GetCashMachineLevel(), Seen = t => t.GetCashMachineSeen(), Available = (t, e) => t.IsCashMachineAvailable(e) };
                default: return new Furniture() { Upgrade = (t, l) => t.UpgradeSalesBox(l), Unlock = (t, l) => t.UnlockSalesBox(l), MarkSeen = (t, l) => t.MarkSalesBoxUnlockAsSeen(l), Level = t => t.GetSalesBoxLevel(), Seen = t => t.GetSalesBoxSeen(), Available = (t, e) => t.IsSalesBoxAvailable(e) };
            }
        }

        [Theory]
        [MemberData(nameof(FurnitureNames))]
        public void Townboard_Furniture_UnlockPutsEntriesOnSale_UpgradeBuysThem_SeenOnlyGrows(string name)
        {
            Furniture f = Get(name);
            var info = new TownboardSaveInfo();
            Assert.Equal(0, f.Level(info));
            Assert.False(f.Available(info, 0));

            // Unlocking level 2 puts board entries 0 and 1 on sale and buys nothing; a lower unlock
            // takes nothing back.
            f.Unlock(info, 2);
            f.Unlock(info, 1);
            Assert.True(f.Available(info, 1));
            Assert.False(f.Available(info, 2));
            Assert.Equal(0, f.Level(info));

            // The board's "new" sign: entry i is new while it is on sale and i is the first not seen.
            f.MarkSeen(info, 1);
            f.MarkSeen(info, 0);
            Assert.Equal(1, f.Seen(info));

            // Buying level 3 sets the level and keeps it on sale.
            f.Upgrade(info, 3);
            Assert.Equal(3, f.Level(info));
            Assert.True(f.Available(info, 2));
            Assert.False(f.Available(info, 3));
        }

        [Fact]
        public void Townboard_Staff_OfferedByUnlock_ToSeeUntilBought()
        {
            var info = new TownboardSaveInfo();
            Assert.False(info.HasBlacksmithUnlockToSee() || info.HasWitchUnlockToSee() || info.HasRivalUnlockToSee() || info.HasHawkerUnlockToSee() || info.HasBankerUnlockToSee());

            info.UnlockBlacksmith();
            info.UnlockWitch();
            info.UnlockRival();
            info.UnlockHawker();
            info.UnlockBanker();
            Assert.True(info.HasBlacksmithUnlockToSee() && info.HasWitchUnlockToSee() && info.HasRivalUnlockToSee() && info.HasHawkerUnlockToSee() && info.HasBankerUnlockToSee());
            Assert.False(info.IsRivalUnlocked() || info.IsHawkerUnlocked() || info.IsBankerUnlocked());

            // Bought from the board: in the village, no longer an offer to see.
            info.blacksmithUnlocked = info.rivalUnlocked = info.hawkerUnlocked = info.bankerUnlocked = true;
            Assert.False(info.HasBlacksmithUnlockToSee() || info.HasRivalUnlockToSee() || info.HasHawkerUnlockToSee() || info.HasBankerUnlockToSee());
            Assert.True(info.HasWitchUnlockToSee());
            Assert.True(info.IsRivalUnlocked() && info.IsHawkerUnlocked() && info.IsBankerUnlocked());
        }
    }
}
