using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Moonlighter.DungeonGeneration;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TestScene;

namespace Game.Tests
{
    /// <summary>
    /// Dungeon floors: the layout miners, the room database, the floor plan, and the
    /// floor jobs built the way the generator prefab and the room prefab would hold them.
    /// </summary>
    public class DungeonTests
    {
        // ---------- rules: the miners ----------

        /// <summary>
        /// The global generator's layout: five common miners grow a cave from an entrance room whose
        /// door side is blocked. Every room is reachable, links are both ways between neighbours,
        /// nothing is dug through the blocked side and pathFromInit leads from the entrance.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CommonMiners_DigAConnectedCaveAroundTheBlockedEntrance(bool namespacedPath)
        {
            TestGame.NewWorld();
            Random.InitState(7);
            var cave = new CaveGenerator();
            cave.Init();
            for (int i = 0; i < 5; i++)
            {
                cave.CreateMiner(new CommonRoomMiner());
            }
            var init = new SingleCaveRoom();
            init.units[0].blockedSouth = true;
            if (namespacedPath)
            {
                init.pathFromInit = new List<Vector2> { init.position };
            }
            cave.AddRoom(init);

            for (int i = 0; i < 200 && cave.rooms.Count < 20 && cave.areMinersAlive; i++)
            {
                cave.IterateMinners();
            }

            Assert.True(cave.rooms.Count >= 20);
            Assert.True(cave.miners.Count <= CommonRoomMiner.maxCommonMiners);
            Assert.Null(init.units[0].connectedSouth);
            Assert.False(cave.usedRoomUnits.TryGetValue(Vector2.down, out var below) && below.connectedNorth == init);
            Assert.Equal(cave.rooms.Count, Reachable(init).Count);
            foreach (var room in cave.rooms)
            {
                AssertLinksBothWays(cave, room);
                var path = room.pathFromInit;
                if (room == init)
                {
                    continue;
                }
                Assert.Equal(Vector2.zero, path[0]);
                for (int i = 1; i < path.Count; i++)
                {
                    Assert.Equal(1f, Vector2.Distance(path[i - 1], path[i]));
                }
                if (namespacedPath)
                {
                    Assert.Equal(room.position, path[path.Count - 1]);
                }
                else
                {
                    Assert.Equal(1f, Vector2.Distance(room.position, path[path.Count - 1]));
                }
            }
        }

        /// <summary>
        /// A fixed-steps miner digs one corridor of its steps and dies, so the namespaced loop
        /// "while miners are alive" ends; walled in, it dies at once without digging.
        /// </summary>
        [Fact]
        public void FixedStepsMiner_DigsItsStepsThenDies()
        {
            TestGame.NewWorld();
            var cave = new CaveGenerator();
            cave.Init();
            cave.AddRoom(new SingleCaveRoom());
            var miner = new FixedStepsMiner();
            miner.Init(4);
            cave.CreateMiner(miner);

            for (int i = 0; i < 50 && cave.areMinersAlive; i++)
            {
                cave.IterateMinners();
            }

            Assert.True(miner.isDead);
            Assert.False(cave.areMinersAlive);
            Assert.Equal(5, cave.rooms.Count);
            Assert.Equal(5, Reachable(cave.rooms[0]).Count);

            var walled = new CaveGenerator();
            walled.Init();
            foreach (var cell in new[] { Vector2.zero, Vector2.up, Vector2.down, Vector2.left, Vector2.right })
            {
                walled.AddRoom(new SingleCaveRoom { position = cell });
            }
            var stuck = new FixedStepsMiner();
            stuck.Init(3);
            walled.CreateMiner(stuck);
            walled.IterateMinners();
            Assert.True(stuck.isDead);
            Assert.Equal(5, walled.rooms.Count);
        }

        /// <summary>
        /// The last floor's boss room: the boss miner climbs from a miner's cell until the six-cell
        /// room fits above it, linked down to the room under its entrance cell.
        /// </summary>
        [Fact]
        public void BossRoomMiner_PlacesTheBossRoomAboveALinkedRoom()
        {
            TestGame.NewWorld();
            Random.InitState(3);
            var cave = new CaveGenerator();
            cave.Init();
            for (int i = 0; i < 5; i++)
            {
                cave.CreateMiner(new CommonRoomMiner());
            }
            var init = new SingleCaveRoom();
            cave.AddRoom(init);
            for (int i = 0; i < 100 && cave.rooms.Count < 15; i++)
            {
                cave.IterateMinners();
            }
            cave.KillAllMiners();

            cave.CreateMiner(new BossRoomMiner());
            for (int i = 0; i < 100 && cave.areMinersAlive; i++)
            {
                cave.IterateMinners();
            }

            var boss = cave.rooms.Find(x => x is BossCaveRoom);
            Assert.NotNull(boss);
            var entrance = boss.units.Find(x => x.localPos == Vector2.zero);
            var below = cave.usedRoomUnits[boss.position + Vector2.down];
            Assert.Same(below.room, entrance.connectedSouth);
            Assert.Same(boss, below.connectedNorth);
            foreach (var unit in boss.units)
            {
                Assert.False(cave.usedRoomUnits.ContainsKey(boss.position + unit.localPos));
            }
            Assert.Equal(boss.position + Vector2.down, boss.pathFromInit[boss.pathFromInit.Count - 1]);
            Assert.Contains(boss, Reachable(init));
        }

        // ---------- rules: the room database and the floor plan ----------

        /// <summary>
        /// The generator's room lists: common rooms without timed or chest rooms, by culture and
        /// floor (slot level + 1), the timed and chest rooms apart, corrupted rooms from the other
        /// cultures, and nothing (an empty list) for a culture with no rooms.
        /// </summary>
        [Fact]
        public void RoomDatabase_FiltersRoomsByCultureFloorAndKind()
        {
            TestGame.NewWorld();
            var database = ScriptableObject.CreateInstance<DungeonRoomDatabase>();
            database.ReadFromString(Resources.Load<TextAsset>("rooms").text);
            var golem = ItemMaster.Culture.Golem;

            var common0 = Names(database.GetRoomsByCulture(golem, 0));
            Assert.Contains("GOLEM_ROOM_01", common0);
            Assert.DoesNotContain("GOLEM_ROOM_05", common0);
            Assert.Contains("GOLEM_ROOM_05", Names(database.GetRoomsByCulture(golem, 1)));
            Assert.DoesNotContain(common0, x => x.StartsWith("GOLEM_CHEST") || x.StartsWith("GOLEM_TIMED") || x.StartsWith("GOLEM_MINIBOSS") || x.StartsWith("FOREST"));
            Assert.All(database.GetTimedChestRoomsByCulture(golem, 0), x => Assert.True(x.isTimedRoom));
            var chestRooms = database.GetChestRoomsByCulture(golem, 2);
            Assert.Subset(new HashSet<string>(Names(chestRooms)), new HashSet<string> { "GOLEM_CHEST_01", "GOLEM_CHEST_02", "GOLEM_CHEST_03" });
            Assert.All(chestRooms, x => Assert.Contains(x.obstaclesSpawnPacks[0].spawns, y => y.tile == DungeonRoomInfo.DungeonTile.Chest));
            var corrupted = database.GetCorruptedRooms(golem);
            Assert.NotEmpty(corrupted);
            Assert.All(corrupted, x => Assert.InRange(x.culture, ItemMaster.Culture.Forest, ItemMaster.Culture.Tech));
            Assert.Empty(database.GetRoomsByCulture(ItemMaster.Culture.Wanderer, 0));
            Assert.Null(database.GetRoomsByCultureAndLevel(golem, 3));
        }

        /// <summary>
        /// LoadFromJSON re-reads both shipped files: the special room infos the generator places,
        /// the culture's special room, the miniboss names, and the by-name lookup of a saved floor.
        /// </summary>
        [Fact]
        public void RoomDatabase_LoadFromJSON_GivesSpecialRoomsAndLookups()
        {
            TestGame.NewWorld();
            var database = ScriptableObject.CreateInstance<DungeonRoomDatabase>();
            database.LoadFromJSON();

            Assert.Equal(new[] { "INITIAL", "ONSEN", "CRAZY_PETE", "WAVES", "DUNGEON_TO_HOME", "WANDERER_NEST", "ABANDONED_ITEMS" },
                Names(new List<DungeonRoomInfo> { database.initRoomInfo, database.healingRoomInfo, database.campRoomInfo, database.waveRoomInfo,
                    database.sendToHomeRoomInfo, database.wandererNestRoomInfo, database.abandonedItemsRoomInfo }));
            Assert.Equal("SPECIAL_GOLEM", database.GetSpecialDungeonRoom(ItemMaster.Culture.Golem).name);
            Assert.Null(database.GetSpecialDungeonRoom(ItemMaster.Culture.Tech));
            Assert.Equal("GOLEM_MINIBOSS", database.database.GolemMinibossRoomName);
            Assert.NotNull(database.database.rooms.Find(x => x.name == database.database.CorruptedGolemMinibossRoomName));

            Assert.Equal("GOLEM_TIMED_01", database.GetRoomByName(ItemMaster.Culture.Golem, "GOLEM_TIMED_01").name);
            Assert.Null(database.GetRoomByName(ItemMaster.Culture.Forest, "GOLEM_ROOM_01"));
            database.initRoomInfo.culture = ItemMaster.Culture.Golem;
            Assert.Same(database.initRoomInfo, database.GetRoomByName(ItemMaster.Culture.Golem, "INITIAL"));

            var before = database.GetRoomsByCulture(ItemMaster.Culture.Golem, 0)[0];
            before.weight = 0.001f;
            database.LoadFromJSON();
            Assert.Equal(1f, database.GetRoomByName(ItemMaster.Culture.Golem, before.name).weight);
        }

        /// <summary>
        /// The run's floor plan: two different secret-room kinds on two different floors (0..2),
        /// the other two kinds on no floor, and the corrupted room on one of the three floors.
        /// </summary>
        [Fact]
        public void FloorPlan_RollsTwoSecretRoomsOnTwoFloors()
        {
            TestGame.NewWorld();
            for (int seed = 0; seed < 40; seed++)
            {
                Random.InitState(seed);
                var plan = new DungeonGenerator.FloorGenerationSaveInfo();
                plan.ResetValues();
                var floors = new[] { plan.dungeonToHomeFloor, plan.wavesRoomFloor, plan.abandonedItemsFloor, plan.wandererNestRoomFloor };
                var placed = System.Array.FindAll(floors, x => x != -1);
                Assert.Equal(2, placed.Length);
                Assert.NotEqual(placed[0], placed[1]);
                Assert.All(placed, x => Assert.InRange(x, 0, 2));
                Assert.InRange(plan.corruptedRoomFloor, 0, 2);
            }
        }

        /// <summary>
        /// The expansion generator's plan of a floor set for a miniboss in a dungeon with no
        /// wanderer shopper room: the miniboss room ends the cave, and no next-level room is made.
        /// </summary>
        [Fact]
        public void FloorPlan_MinibossFloorWithoutShopperGetsTheMinibossRoom()
        {
            TestGame.NewWorld();
            Random.InitState(5);
            var data = ScriptableObject.CreateInstance<DungeonGenerationData>();
            data.floors = new List<DungeonGenerationFloorData> { ScriptableObject.CreateInstance<DungeonGenerationFloorData>() };
            data.hasMinibossRoom = true;
            data.minibossFloorStep = 1;
            data.ResetFloorStats();
            var generator = new GameObject("Generator").AddComponent<Moonlighter.DungeonGeneration.DungeonGenerator>();
            var registry = new DungeonRoomRegistry();
            registry.Init();
            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            generator.GetType().GetField("roomRegistry", flags).SetValue(generator, registry);

            var cave = generator.GetType().GetMethod("GenerateCave", flags).Invoke(generator, new object[] { 1, 10, 5, 0f, 5, 200, 100 });
            generator.GetType().GetMethod("PostProcessCave", flags).Invoke(generator, new object[] { data, 0, cave });

            Assert.NotNull(registry.GetFirstRoomMarkedAs("MINIBOSS"));
            Assert.Null(registry.GetFirstRoomMarkedAs("NEXT_LEVEL"));
        }


        // ---------- jobs: floors ----------

        /// <summary>
        /// A base-game floor: connected rooms, the entrance room with its level door on the south,
        /// an exit room holding the next-level door, the onsen and the secret rooms of the floors
        /// rolled in the run's plan.
        /// </summary>
        [Fact]
        public void GenerateFloor_BuildsConnectedRoomsWithEntranceExitAndSpecialRooms()
        {
            using (var log = new LogCapture())
            {
                TestGame.Boot();
                Floor.Start(ItemMaster.Culture.Golem, 0);
                var manager = Floor.WaitUntilBuilt();

                Assert.True(manager.dungeonRooms.Count >= Constants.GetInt("roomsInFloor1"), log.Text);
                Assert.True(manager.initialDungeonRoom.isInit);
                Assert.Equal(1, manager.initialDungeonRoom.specialRoomIndex);
                var exit = manager.dungeonRooms.Find(x => x.isEnd);
                Assert.IsType<NextLevelDoor>(exit.GetSpecialDoor());
                Assert.NotNull(manager.healingDungeonRoom);
                var main = manager.dungeonRooms.FindAll(x => !x.isSecret);
                Assert.Equal(main.Count, Floor.Reachable(manager.initialDungeonRoom).Count);
                var plan = DungeonGenerator.floorGenerationSaveInfo;
                int secretsPlanned = new[] { plan.dungeonToHomeFloor, plan.wavesRoomFloor, plan.abandonedItemsFloor, plan.wandererNestRoomFloor }
                    .Count(x => x == 0);
                Assert.Equal(secretsPlanned, manager.dungeonRooms.Count(x => x.isSecret));
                Assert.Equal(plan.wavesRoomFloor == 0, manager.dungeonRooms.Exists(x => x.isSecret && x.roomInfo.name == "WAVES"));
                Assert.False(log.HasException, log.Text);
            }
        }

        /// <summary>
        /// The shipped rooms build the first and second floor of each base-game culture on any of
        /// ten seeds: every cell finds a room of its doors that no neighbour holds, and the exit
        /// room is the culture's miniboss room named in the rooms file (corrupted on the second).
        /// </summary>
        [Fact]
        public void GenerateFloor_BuildsEveryCultureOnTenSeeds()
        {
            using (var log = new LogCapture())
            {
                TestGame.Boot();
                foreach (var culture in new[] { ItemMaster.Culture.Golem, ItemMaster.Culture.Forest, ItemMaster.Culture.Desert, ItemMaster.Culture.Tech })
                {
                    for (int level = 0; level < 2; level++)
                    {
                        for (int seed = 0; seed < 10; seed++)
                        {
                            Random.InitState(seed);
                            Floor.Start(culture, level);
                            var manager = Floor.WaitUntilBuilt();

                            Assert.True(manager.dungeonRooms.Count >= Constants.GetInt("roomsInFloor1"), culture + " " + seed);
                            Assert.Equal(culture.ToString().ToUpperInvariant() + "_MINIBOSS" + (level == 1 ? "_CORRUPTED" : ""), manager.dungeonRooms.Single(x => x.isEnd).roomInfo.name);
                        }
                    }
                }
                Assert.False(log.HasException, log.Text);
            }
        }

        /// <summary>
        /// Runs started one after another in the same session: each rolls its own plan, again two
        /// secret-room kinds on floors and none kept from the run before.
        /// </summary>
        [Fact]
        public void NewRun_RollsAFreshFloorPlan()
        {
            using (var log = new LogCapture())
            {
                TestGame.Boot();
                for (int seed = 0; seed < 4; seed++)
                {
                    Random.InitState(seed);
                    Floor.Start(ItemMaster.Culture.Golem, 0);
                    Floor.WaitUntilBuilt();
                    var plan = DungeonGenerator.floorGenerationSaveInfo;
                    Assert.Equal(2, new[] { plan.dungeonToHomeFloor, plan.wavesRoomFloor, plan.abandonedItemsFloor, plan.wandererNestRoomFloor }.Count(x => x != -1));
                }
                Assert.False(log.HasException, log.Text);
            }
        }

        /// <summary>
        /// Going down: the second floor keeps the run's plan and opens on the side opposite the
        /// first floor's next-level door, with the last-level door there.
        /// </summary>
        [Fact]
        public void GoDownAFloor_EntranceFacesThePreviousExit()
        {
            using (var log = new LogCapture())
            {
                TestGame.Boot();
                Floor.Start(ItemMaster.Culture.Golem, 0);
                Floor.WaitUntilBuilt();
                var plan = DungeonGenerator.floorGenerationSaveInfo;
                int exitSide = plan.lastDoorDirectionIndex;
                int waves = plan.wavesRoomFloor;

                Floor.Start(ItemMaster.Culture.Golem, 1);
                var manager = Floor.WaitUntilBuilt();

                Assert.Equal(1, manager.level);
                Assert.Same(plan, DungeonGenerator.floorGenerationSaveInfo);
                Assert.Equal(waves, plan.wavesRoomFloor);
                Assert.Equal(exitSide ^ 1, manager.initialDungeonRoom.specialRoomIndex);
                Assert.False(manager.initialDungeonRoom.roomDoors[exitSide ^ 1]);
                Assert.NotNull(manager.initialDungeonRoom.GetComponentInChildren<DungeonLastLevelDoor>(true));
                Assert.False(log.HasException, log.Text);
            }
        }

        /// <summary>
        /// Leaving through the emblem portal: the floor's DungeonSaveInfo holds every room by name
        /// and cell with its links, the entrance and exit doors and the run's plan, survives the
        /// save's JSON, and names rooms the database finds again for the rebuild.
        /// </summary>
        [Fact]
        public void EmblemPortal_SavesTheFloorToResumeIt()
        {
            using (var log = new LogCapture())
            {
                TestGame.Boot();
                Floor.Start(ItemMaster.Culture.Golem, 0);
                var manager = Floor.WaitUntilBuilt();
                manager.currentDungeonRoom = manager.healingDungeonRoom;

                var saved = JsonUtility.FromJson<DungeonSaveInfo>(JsonUtility.ToJson(new DungeonSaveInfo(manager)));

                Assert.Equal(ItemMaster.Culture.Golem, saved.culture);
                Assert.Equal(manager.dungeonRooms.Count, saved.rooms.Count);
                Assert.Equal(manager.dungeonRooms.IndexOf(manager.healingDungeonRoom), saved.portalRoomIndex);
                Assert.Equal(DungeonGenerator.floorGenerationSaveInfo.wavesRoomFloor, saved.wavesRoomFloor);
                var entrance = saved.rooms[manager.dungeonRooms.IndexOf(manager.initialDungeonRoom)];
                Assert.Equal(1, entrance.lastLevelDoorIndex);
                Assert.Equal(DungeonGenerator.floorGenerationSaveInfo.lastDoorDirectionIndex, saved.rooms.Single(x => x.nextLevelDoorIndex != -1).nextLevelDoorIndex);
                Assert.Equal(manager.dungeonRooms.Count(x => x.isSecret), saved.rooms.Count(x => x.isSecret));
                foreach (var room in saved.rooms)
                {
                    Assert.NotNull(DungeonGenerator.roomDatabase.GetRoomByName(room.culture, room.roomInfoName));
                    foreach (int other in room.connections)
                    {
                        var next = saved.rooms[other];
                        Assert.Equal(1, System.Math.Abs(next.x - room.x) + System.Math.Abs(next.y - room.y));
                        Assert.Contains(saved.rooms.IndexOf(room), next.connections);
                    }
                }
                Assert.False(log.HasException, log.Text);
            }
        }

        // ---------- jobs: in the floor ----------

        /// <summary>
        /// Moving through rooms: entering a dead-end room that holds enemies closes its doors and
        /// puts the hero in combat; the doors stay shut and the room uncleared until the last
        /// enemy dies, then the doors open, and the room left behind is switched off.
        /// </summary>
        [Fact]
        public void MoveThroughRooms_DoorsStayShutUntilTheEnemiesAreDead()
        {
            TestGame.NewWorld();
            using (var log = new LogCapture())
            {
                var manager = Scene.Floor();
                var room = manager.dungeonRooms.Find(x => !x.isSecret && !x.isInit && x.isDeadEnd && x.roomEnemies.Count > 0);
                Assert.NotNull(room);
                var door = manager.dungeonRooms.SelectMany(x => x.roomDoors).First(x => x && x.destinationRoom == room);
                var from = door.doorRoom;
                manager.currentDungeonRoom = from;
                from.gameObject.SetActive(true);
                Assert.False(room.isRoomCleared);

                manager.ChangeRoomTo(room, door);
                TestGame.Step(60);

                var exits = room.roomDoors.FindAll(x => x && x.destinationRoom);
                Assert.Same(room, manager.currentDungeonRoom);
                Assert.True(room.gameObject.activeSelf);
                Assert.False(from.gameObject.activeSelf);
                Assert.True(HeroMerchant.Instance.IsInCombat);
                Assert.All(room.roomEnemies, x => Assert.True(x.gameObject.activeSelf));
                Assert.All(exits, x => Assert.False(x.isOpened));

                var enemies = room.roomEnemies.ToList();
                foreach (var enemy in enemies.Skip(1))
                {
                    enemy.enemyStats.CurrentHealth = 0;
                }
                Assert.All(exits, x => Assert.False(x.isOpened));
                enemies[0].enemyStats.CurrentHealth = 0;

                Assert.Empty(room.roomEnemies);
                Assert.True(room.isRoomCleared);
                Assert.False(HeroMerchant.Instance.IsInCombat);
                Assert.All(exits, x => Assert.True(x.isOpened));
                Assert.False(log.HasException, log.Text);
            }
        }

        /// <summary>
        /// Leaving the boss room by its exit door: the room below becomes current and is entered
        /// once.
        /// </summary>
        [Fact]
        public void BossRoomExitDoor_EntersTheRoomBelowOnce()
        {
            TestGame.NewWorld();
            using (var log = new LogCapture())
            {
                var manager = Scene.Floor();
                var below = manager.dungeonRooms.Find(x => x.isEnd);
                var bossRoom = new GameObject("BossRoom");
                bossRoom.SetActive(false);
                manager.bossRoom = bossRoom.AddComponent<DungeonBossRoom>();
                var door = Child(bossRoom, "SouthDoor").AddComponent<DungeonBossRoomExitDoor>();
                door.destinationRoom = below;
                door.playerEnterDestinyRoomPoint = Child(door.gameObject, "EnterPoint").transform;
                int entered = 0;
                below.OnRoomEnter += () => entered++;

                door.OnPlayerEnter(HeroMerchant.Instance.gameObject);

                Assert.Same(below, manager.currentDungeonRoom);
                Assert.Equal(1, entered);
                Assert.False(log.HasException, log.Text);
            }
        }

        /// <summary>
        /// A door of a room the hero is not in does nothing: the hero stays where he is, free to
        /// move.
        /// </summary>
        [Fact]
        public void Door_OfAnotherRoom_LeavesTheHeroFreeToMove()
        {
            TestGame.NewWorld();
            using (var log = new LogCapture())
            {
                var manager = Scene.Floor();
                var current = manager.currentDungeonRoom;
                var door = manager.dungeonRooms.Where(x => x != current).SelectMany(x => x.roomDoors).First(x => x && x.destinationRoom);
                var controller = HeroMerchant.Instance.heroMerchantController;
                controller.EnableMoveInput();
                controller.AllowMovement();

                door.OnPlayerEnter(HeroMerchant.Instance.gameObject);

                Assert.Same(current, manager.currentDungeonRoom);
                Assert.True(controller.IsMoveInputEnabled());
                Assert.True(controller.canMove);
                Assert.False(log.HasException, log.Text);
            }
        }

        /// <summary>
        /// The waves shrine: a long press opens portals at three doors that send the wave's
        /// enemies; the wave's chest (the first wave's is wooden) stays locked until they are all
        /// dead and the shrine has closed; the next wave relocks it and earns the iron one.
        /// </summary>
        [Fact]
        public void WavesShrine_GivesTheWaveChestAfterItsEnemies()
        {
            TestGame.NewWorld();
            using (var log = new LogCapture())
            {
                var manager = Scene.Floor();
                var room = manager.initialDungeonRoom;
                manager.currentDungeonRoom = room;
                room.EnterRoom();
                var shrine = Scene.WavesShrine(room);
                TestGame.Step();

                shrine.OnButtonLongPressed();
                shrine.SendMessage("ChestSpawn");
                var chest = room.GetComponentsInChildren<Chest>().Single();
                Assert.Equal("WoodChest(Clone)", chest.name);
                Assert.True(chest.isLocked);
                shrine.SendMessage("OnOpennedPortals");
                var warps = room.GetComponentsInChildren<EnemyWarpSpawner>();
                Assert.Equal(3, warps.Length);
                foreach (var warp in warps)
                {
                    warp.OnAppearAnimationCompleted();
                }

                int killed = 0;
                for (int i = 1; i < 3000 && (warps.Any(x => x.isActive) || room.roomEnemies.Count > 0); i++)
                {
                    TestGame.Step();
                    Assert.True(room.roomEnemies.Count <= warps.Length);
                    if (i % 30 == 0)
                    {
                        foreach (var enemy in room.roomEnemies.ToList())
                        {
                            enemy.enemyStats.CurrentHealth = 0;
                            killed++;
                        }
                    }
                }
                Assert.False(HeroMerchant.Instance.IsInCombat);
                Assert.Equal(3 * 2, killed);
                Assert.True(chest.isLocked);

                shrine.SendMessage("OnShrineClosed");
                Assert.False(chest.isLocked);
                TestGame.Step(90);
                Assert.False(shrine.IsLongPressedActionBlocked());

                shrine.OnButtonLongPressed();
                Assert.True(chest.isLocked);
                shrine.SendMessage("ChestSpawn");
                TestGame.Step();
                Assert.Equal("IronChest(Clone)", room.GetComponentsInChildren<Chest>().Single().name);
                Assert.False(log.HasException, log.Text);
            }
        }

        /// <summary>
        /// Dungeon chest loot from the shipped items: only items of the chest's culture that may
        /// appear in chests, of the tiers its type rolls (wood: 1-2, gold: 1-3, magic: 2-4), each
        /// item once, within the chest's capacity.
        /// </summary>
        [Fact]
        public void ChestLoot_FollowsCultureAndChestType()
        {
            TestGame.Boot();
            Scene.Hero();
            new GameObject("Dungeon").AddComponent<DungeonManager>().SetDungeonAsNormal(ItemMaster.Culture.Golem, 0);
            ChestGeneration.RefreshWeightLists();
            var seen = new Dictionary<Chest.chestType, HashSet<ItemMaster.Tier>>();
            var tiers = new Dictionary<Chest.chestType, ItemMaster.Tier[]>
            {
                [Chest.chestType.WOOD] = new[] { ItemMaster.Tier.Tier1, ItemMaster.Tier.Tier2 },
                [Chest.chestType.GOLD] = new[] { ItemMaster.Tier.Tier1, ItemMaster.Tier.Tier2, ItemMaster.Tier.Tier3 },
                [Chest.chestType.BLUE] = new[] { ItemMaster.Tier.Tier2, ItemMaster.Tier.Tier3, ItemMaster.Tier.Tier4 },
            };

            for (int seed = 0; seed < 30; seed++)
            {
                Random.InitState(seed);
                foreach (var culture in new[] { ItemMaster.Culture.Golem, ItemMaster.Culture.Forest })
                {
                    foreach (var type in tiers.Keys)
                    {
                        var chest = new GameObject("Chest").AddComponent<Chest>();
                        chest.type = type;
                        chest.GenerateChestContent(culture);

                        var items = chest.ChestContent.Where(x => x).Select(x => x.master).ToList();
                        Assert.Equal(chest.capacity, chest.ChestContent.Count);
                        Assert.Equal(items.Count, items.Distinct().Count());
                        Assert.All(items, x => Assert.True(x.culture == culture && x.canAppearInChest && tiers[type].Contains(x.tier), x.name));
                        if (culture == ItemMaster.Culture.Golem)
                        {
                            (seen.TryGetValue(type, out var s) ? s : seen[type] = new HashSet<ItemMaster.Tier>()).UnionWith(items.Select(x => x.tier));
                        }
                        Object.Destroy(chest.gameObject);
                    }
                }
            }
            Assert.Contains(ItemMaster.Tier.Tier3, seen[Chest.chestType.GOLD]);
            Assert.DoesNotContain(ItemMaster.Tier.Tier1, seen[Chest.chestType.BLUE]);
        }

        /// <summary>
        /// The results panel's lost and kept items. Its EndResult is private UI code behind the
        /// panel's animations, so this drives the HeroMerchantInventory rule it calls: after a
        /// death only the pocket slots (and a slot made safe in the run) keep their items; the
        /// safe slots then go back to the pockets. A return by pendant or emblem (hero alive)
        /// calls no removal, so the bag is kept.
        /// </summary>
        [Fact]
        public void ResultsPanel_DeathKeepsOnlyThePockets()
        {
            TestGame.Boot();
            var hero = Scene.Hero();
            var bag = hero.heroMerchantInventory;
            int pocket = Constants.GetInt("pocketSize");
            var jelly = ItemDatabase.GetItemByName("Rich Jelly");
            foreach (int slot in new[] { 0, pocket - 1, pocket, pocket + 1, bag.slots.Length - 1 })
            {
                bag.SetItem(ItemStack.Create(jelly, 2), slot);
            }
            bag.SecureSlot(pocket + 1);

            Assert.Equal(new[] { pocket, bag.slots.Length - 1 }, Enumerable.Range(0, bag.slots.Length).Where(i => bag.slots[i].item && !bag.slots[i].isSafe));
            bag.RemoveAllNotSafeItems();
            bag.SetDefaultSafeCondition();

            Assert.Equal(new[] { 0, pocket - 1, pocket + 1 }, Enumerable.Range(0, bag.slots.Length).Where(i => bag.slots[i].item));
            Assert.False(bag.slots[pocket + 1].isSafe);
            Assert.True(bag.slots[pocket - 1].isSafe);
        }

        /// <summary>
        /// The room editor: the database search lists the text assets of that name and choosing one
        /// lists its rooms; edits (a door removed, enemies painted twice on a tile) are saved as
        /// JSON, one enemy per tile and the old level flags folded into floor ranges, back into
        /// that database's file, and read back as a room database.
        /// </summary>
        [Fact]
        public void RoomEditor_LoadsEditsAndSavesTheDatabase()
        {
            var editor = NewRoomEditor();
            var references = editor.databaseReferences;
            editor.DatabaseInit();
            // A copy of the rooms database among the resources, the test's own to save into.
            string file = Path.Combine(Application.dataPath, "Resources", "EditorTestRooms.json");
            File.WriteAllText(file, Resources.Load<TextAsset>("rooms").text);
            references.inputDatabaseName.onEndEdit.Invoke("editortest");
            Assert.Equal(new[] { "NONE(1)", "Resources/EditorTestRooms.json" }, references.dropdownSearchResults.options.Select(x => x.text));
            references.dropdownSearchResults.value = 1;
            Assert.Equal(Names(Loaded().rooms), Enumerable.Range(0, references.parentRooms.childCount).Select(i => references.parentRooms.GetChild(i).name).ToList());
            editor.OnToggleNorthChanged(false);
            var spawns = ((List<DungeonRoomInfo>)typeof(DungeonRoomEditorGUI).GetField("edittingRooms", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(editor))[0].enemiesSpawnPacks[0].spawns;
            spawns.Clear();
            foreach (int tile in new[] { 40, 40, 41, 40 })
            {
                spawns.Add(new DungeonRoomInfo.EnemySpawn { index = tile, enemy = new PrefabSpawnInfo { name = "BabySlime", quantity = 1 } });
            }
            editor.SaveDatabase();

            var saved = ScriptableObject.CreateInstance<DungeonRoomDatabase>();
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), saved);
            File.Delete(file);
            var original = Loaded();
            Assert.Equal(Names(original.rooms), Names(saved.rooms));
            Assert.DoesNotContain(DungeonRoomInfo.Doors.North, saved.rooms[0].availableDoors);
            Assert.Contains(DungeonRoomInfo.Doors.North, saved.rooms[1].availableDoors);
            Assert.All(saved.rooms, x => Assert.False(x.isOnLevel1 || x.isOnLevel2 || x.isOnLevel3));
            Assert.Equal(new[] { 40, 41 }, saved.rooms[0].enemiesSpawnPacks[0].spawns.Select(x => x.index).OrderBy(x => x));
        }

        static DungeonRoomDatabase Loaded()
        {
            var database = ScriptableObject.CreateInstance<DungeonRoomDatabase>();
            JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("rooms").text, database);
            return database;
        }

        /// <summary>
        /// The room editor saves a database loaded by its typed name, the search results left on
        /// their NONE entry, back into that database's file among the resources.
        /// </summary>
        [Fact]
        public void RoomEditor_SavesADatabaseLoadedByItsTypedNameIntoItsFile()
        {
            var typed = new DungeonRoomInfo { name = "TYPED", culture = ItemMaster.Culture.Golem, floors = new Vector2Int(1, 3) };
            typed.availableDoors = new List<DungeonRoomInfo.Doors> { DungeonRoomInfo.Doors.North, DungeonRoomInfo.Doors.South };
            var editor = RoomEditorWith(typed, "EditorTestTyped");
            string file = Path.Combine(Application.dataPath, "Resources", "EditorTestTyped.json");
            try
            {
                editor.OnToggleNorthChanged(false);
                editor.SaveDatabase();

                var saved = ScriptableObject.CreateInstance<DungeonRoomDatabase>();
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), saved);
                Assert.Equal(new[] { DungeonRoomInfo.Doors.South }, Assert.Single(saved.rooms).availableDoors);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The room editor, a drag across its grid on a loaded room that has no obstacle pack: the
        /// selected obstacle is placed on the tile under the mouse, as a click places it.
        /// </summary>
        [Fact]
        public void RoomEditor_DragOnARoomWithoutObstaclePack_PlacesTheObstacle()
        {
            var bare = new DungeonRoomInfo { name = "BARE", culture = ItemMaster.Culture.Golem, floors = new Vector2Int(1, 3) };
            bare.obstaclesSpawnPacks.Clear();
            var editor = RoomEditorWith(bare, "EditorTestBare");
            var room = EditedRoom(editor);
            // The mouse stays at the screen origin, the middle of a grid centred there: column 10, row 5.
            editor.roomReferences.parentTiles.sizeDelta = new Vector2(280, 154);
            var rocks = new GameObject("Rocks").AddComponent<RoomEditorObstacleButton>();
            rocks.tile = DungeonRoomInfo.DungeonTile.Rocks;
            editor.OnObstacleSelected(rocks);

            editor.OnDragInsideTileView();

            var spawn = Assert.Single(Assert.Single(room.obstaclesSpawnPacks).spawns);
            Assert.Equal((110, DungeonRoomInfo.DungeonTile.Rocks), (spawn.index, spawn.tile));
        }

        /// <summary>
        /// The room editor folds the old level flags of a loaded room into its floors: a room of
        /// no floor, (0, 0), with only the level 2 flag is a room of floor 2 alone.
        /// </summary>
        [Fact]
        public void RoomEditor_FoldsALegacyLevelFlagIntoThatFloorAlone()
        {
            var legacy = new DungeonRoomInfo { name = "LEGACY", culture = ItemMaster.Culture.Golem, floors = Vector2Int.zero };
            legacy.isOnLevel1 = legacy.isOnLevel3 = false;
            var editor = RoomEditorWith(legacy, "EditorTestLegacy");

            Assert.Equal(new Vector2Int(2, 2), EditedRoom(editor).floors);
            Assert.Equal(("2", "2"), (editor.roomInfoReferences.inputMinFloor.text, editor.roomInfoReferences.inputMaxFloor.text));
        }

        /// <summary>
        /// The room editor draws the breakables of a Wanderer room from the Wanderer breakables,
        /// so one dragged in the room keeps its name.
        /// </summary>
        [Fact]
        public void RoomEditor_DraggedWandererBreakable_KeepsItsName()
        {
            var nest = new DungeonRoomInfo { name = "NEST", culture = ItemMaster.Culture.Wanderer, floors = new Vector2Int(1, 3) };
            nest.prefabSpawnPacks.Add(new DungeonRoomInfo.PrefabSpawn { prefab = new PrefabSpawnInfo { name = "WandererPot", quantity = 1 } });
            var editor = RoomEditorWith(nest, "EditorTestNest", x => x.wandererBreakables.Add(new GameObject("WandererPot")));
            var image = editor.roomReferences.parentRoom.GetComponentInChildren<EventTrigger>();
            var drag = new PointerEventData(new GameObject("EventSystem").AddComponent<EventSystem>()) { selectedObject = image.gameObject };

            image.OnBeginDrag(drag);
            image.OnEndDrag(drag);

            Assert.Equal("WandererPot", Assert.Single(EditedRoom(editor).prefabSpawnPacks).prefab.name);
        }

        /// <summary>
        /// A started room editor (its lists set up by setUp) with a one-room database, written
        /// among the resources, its name typed (which lists it under the NONE entry) and loaded as
        /// the Load button does. The file is deleted once it is read.
        /// </summary>
        static DungeonRoomEditorGUI RoomEditorWith(DungeonRoomInfo room, string file, System.Action<DungeonRoomEditorGUI> setUp = null)
        {
            var editor = NewRoomEditor();
            var references = editor.databaseReferences;
            TestGame.Step();
            setUp?.Invoke(editor);
            var database = ScriptableObject.CreateInstance<DungeonRoomDatabase>();
            database.rooms = new List<DungeonRoomInfo> { room };
            string path = Path.Combine(Application.dataPath, "Resources", file + ".json");
            File.WriteAllText(path, JsonUtility.ToJson(database));
            references.inputDatabaseName.text = file;
            references.inputDatabaseName.onEndEdit.Invoke(file);
            editor.LoadDatabase();
            File.Delete(path);
            return editor;
        }

        /// <summary>
        /// A fresh world with a room editor whose rooms list sits in a scroll view, not yet started.
        /// </summary>
        static DungeonRoomEditorGUI NewRoomEditor()
        {
            TestGame.NewWorld();
            var editor = Wire(new GameObject("RoomEditor").AddComponent<DungeonRoomEditorGUI>());
            var rooms = editor.databaseReferences.parentRooms;
            new GameObject("Scroll").AddComponent<ScrollRect>().transform.SetParent(rooms.parent);
            rooms.SetParent(rooms.parent.Find("Scroll"));
            return editor;
        }

        static DungeonRoomInfo EditedRoom(DungeonRoomEditorGUI editor)
        {
            return (DungeonRoomInfo)typeof(DungeonRoomEditorGUI).GetField("edittingRoom", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(editor);
        }

        /// <summary>
        /// Resuming from the emblem portal: the saved floor, rebuilt by the generator the prefab
        /// holds, has the same rooms on the same cells with the same links, the hero's room
        /// current, the entrance and exit doors and the run's plan, and no enemy left in the
        /// room the hero reappears in.
        /// </summary>
        [Fact]
        public void EmblemPortal_ResumesTheSameFloor()
        {
            TestGame.NewWorld();
            using (var log = new LogCapture())
            {
                var manager = Scene.Floor();
                var portalRoom = manager.dungeonRooms.Find(x => !x.isInit && !x.isSecret && x.roomEnemies.Count > 0);
                manager.currentDungeonRoom = portalRoom;
                string json = JsonUtility.ToJson(new DungeonSaveInfo(manager));
                var rooms = manager.dungeonRooms.ConvertAll(x => (x.roomInfo.name, x.x, x.y, x.isSecret, Links(x)));
                int waves = DungeonGenerator.floorGenerationSaveInfo.wavesRoomFloor;
                Object.Destroy(manager.gameObject);
                TestGame.Step();

                var generator = Floor.Generator(ItemMaster.Culture.Golem, 0);
                typeof(DungeonGenerator).GetMethod("Init", BindingFlags.Instance | BindingFlags.NonPublic, new[] { typeof(DungeonSaveInfo) })
                    .Invoke(generator, new object[] { JsonUtility.FromJson<DungeonSaveInfo>(json) });
                for (int i = 0; i < 2000 && !(DungeonManager.Instance && DungeonManager.Instance != manager && !generator.IsGeneratingDungeon); i++)
                {
                    TestGame.Step();
                }
                Assert.False(generator.IsGeneratingDungeon, LogCapture.Exceptions);

                var resumed = DungeonManager.Instance;
                Assert.Equal(rooms, resumed.dungeonRooms.ConvertAll(x => (x.roomInfo.name, x.x, x.y, x.isSecret, Links(x))));
                Assert.Equal(manager.dungeonRooms.IndexOf(portalRoom), resumed.dungeonRooms.IndexOf(resumed.currentDungeonRoom));
                Assert.Empty(resumed.currentDungeonRoom.roomEnemies);
                Assert.True(resumed.initialDungeonRoom.isInit);
                Assert.NotNull(resumed.initialDungeonRoom.GetComponentInChildren<DungeonLastLevelDoor>(true));
                Assert.IsType<NextLevelDoor>(resumed.dungeonRooms.Single(x => x.isEnd).GetSpecialDoor());
                Assert.Equal(waves, DungeonGenerator.floorGenerationSaveInfo.wavesRoomFloor);
                Assert.False(log.HasException, log.Text);
            }
        }

        static string Links(DungeonRoom room)
        {
            return string.Join(",", room.roomDoors.Select(x => x && x.destinationRoom ? x.destinationRoom.x + ":" + x.destinationRoom.y : "-"));
        }

        // ---------- helpers ----------

        /// <summary>
        /// What the generator prefab of a culture and level, the room prefab of the room database
        /// and the dungeon scene would hold, built as GameObjects with the game's own components.
        /// The prefabs sit under an inactive holder, as assets do, and are copied by Instantiate.
        /// </summary>
        internal static class Floor
        {
            public static DungeonGenerator Start(ItemMaster.Culture culture, int level)
            {
                var generator = Generator(culture, level);
                generator.Init();
                generator.GenerateDungeonEditor();
                return generator;
            }

            /// <summary>
            /// The culture's generator prefab copied into the dungeon scene, not started.
            /// </summary>
            public static DungeonGenerator Generator(ItemMaster.Culture culture, int level)
            {
                if (!UnityEngine.SceneManagement.SceneManager.GetSceneByName("Dungeon").isLoaded)
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene("Dungeon", UnityEngine.SceneManagement.LoadSceneMode.Additive);
                    TestGame.Step();
                }
                var prefabs = new GameObject("Prefabs");
                prefabs.SetActive(false);
                var database = ScriptableObject.CreateInstance<DungeonRoomDatabase>();
                database.dungeonRoomPrefab = Room(prefabs);
                database.LoadFromJSON();
                DungeonGenerator.roomDatabase = database;

                if (!Object.FindObjectOfType<PrefabRegister>())
                {
                    var scene = new GameObject("SceneManagers");
                    scene.AddComponent<PrefabRegister>();
                    scene.AddComponent<TimeManagerV2>();
                    new GameObject("HUD").AddComponent<HUDManager>().wandererFeedback = new GameObject("WandererFeedback").AddComponent<WandererFeedback>();
                }
                if (!Object.FindObjectOfType<PolyNav2D>())
                {
                    var nav = new GameObject("PolyNav");
                    nav.AddComponent<BoxCollider2D>();
                    nav.AddComponent<PolyNav2D>();
                }

                var generator = new GameObject("GolemDungeonGenerator-" + level).AddComponent<DungeonGenerator>();
                generator.culture = culture;
                generator.level = level;
                generator.firstLevelDoor = LevelDoor(prefabs);
                generator.lastLevelDoor = LevelDoor(prefabs);
                generator.nextLevelDoor = Door<NextLevelDoor>(prefabs, "NextLevelDoor").gameObject;
                generator.nextLevelDoor.GetComponent<NextLevelDoor>().doorAnimator = generator.nextLevelDoor.GetComponent<Animator>();
                generator.ropePrefab = Child(prefabs, "Rope");
                generator.ropePrefab.AddComponent<DungeonRoomSecretRope>().ropeTransform = Child(generator.ropePrefab, "RopeArt").transform;
                generator.secretRoomAdvisorPrefab = Child(prefabs, "Advisor");
                generator.secretRoomAdvisorPrefab.AddComponent<DungeonRoomSecretAdvisor>().particles = generator.secretRoomAdvisorPrefab.AddComponent<ParticleSystem>();
                generator.corruptedEffect = Child(prefabs, "Corrupted").AddComponent<ParticleSystem>();
                generator.doorAnimator = new RuntimeAnimatorController();
                for (int i = 0; i < 10; i++)
                {
                    generator.corruptedDoorAnimators.Add(new RuntimeAnimatorController());
                }
                var register = generator.gameObject.AddComponent<DungeonPrefabRegister>();
                for (int i = 1; i <= 4; i++)
                {
                    register.corruptedDoors.Add(Child(prefabs, "CorruptedDoor" + i));
                }
                return generator;
            }

            public static DungeonManager WaitUntilBuilt()
            {
                for (int i = 0; i < 2000 && Object.FindObjectOfType<DungeonGenerator>(); i++)
                {
                    TestGame.Step();
                }
                Assert.True(DungeonManager.Instance && !Object.FindObjectOfType<DungeonGenerator>(), "the floor was not built\n" + LogCapture.Exceptions);
                return DungeonManager.Instance;
            }

            static GameObject Room(GameObject parent)
            {
                var room = Child(parent, "DungeonRoom").AddComponent<DungeonRoom>();
                var doors = Child(room.gameObject, "Doors");
                var background = Child(room.gameObject, "Background");
                Child(background, "Floor");
                Child(background, "Wall");
                room.cameraObjective = Child(room.gameObject, "CameraObjective").transform;
                foreach (var side in new[] { "North", "South", "West", "East" })
                {
                    var door = Door<DungeonDoor>(doors, side + "Door");
                    door.doorRoom = room;
                    room.roomDoors.Add(door);
                    room.roomDoorsBoundaries.Add(Child(room.gameObject, side + "Boundary"));
                }
                return room.gameObject;
            }

            static T Door<T>(GameObject parent, string name) where T : DungeonDoor
            {
                var door = Child(parent, name);
                door.AddComponent<BoxCollider2D>();
                door.AddComponent<Animator>();
                var result = door.AddComponent<T>();
                result.playerEnterDestinyRoomPoint = Child(door, "EnterPoint").transform;
                return result;
            }

            static GameObject LevelDoor(GameObject parent)
            {
                var door = Child(parent, "LevelDoor");
                door.AddComponent<DungeonLastLevelDoor>().doorAnimator = door.AddComponent<Animator>();
                return door;
            }

            public static HashSet<DungeonRoom> Reachable(DungeonRoom start)
            {
                var seen = new HashSet<DungeonRoom> { start };
                var open = new Queue<DungeonRoom>(seen);
                while (open.Count > 0)
                {
                    foreach (var door in open.Dequeue().roomDoors)
                    {
                        if (door && door.destinationRoom && seen.Add(door.destinationRoom))
                        {
                            open.Enqueue(door.destinationRoom);
                        }
                    }
                }
                return seen;
            }
        }

        /// <summary>
        /// What the dungeon scene, the hero prefab and the bundles' enemy, chest and shrine prefabs
        /// hold, built as GameObjects with the game's own components (art left blank).
        /// </summary>
        internal static class Scene
        {
            static readonly string[] Enemies = { "BabySlime", "GolemSoldier", "GolemTurret", "GolemWarrior", "GolemWarriorCorrupted", "ForestSlime", "BladeTreeSprout" };

            /// <summary>
            /// A booted game with a slot, a built Golem floor whose rooms spawned their enemies
            /// from the prefab register, and the hero, camera, music and minimap of the scene.
            /// </summary>
            public static DungeonManager Floor()
            {
                NewSlot(TestGame.Boot());
                Random.InitState(11);
                DungeonTests.Floor.Start(ItemMaster.Culture.Golem, 0);
                Prefabs();
                var scene = PrefabRegister.Instance.gameObject;
                Wire(scene.AddComponent<CameraManager>());
                Wire(scene.AddComponent<PlaylistManager>());
                var minimap = new GameObject("Minimap");
                Child(minimap, "Content");
                var panel = HUDManager.Instance.minimap = Wire(minimap.AddComponent<MinimapPanel>());
                panel.roomWidth = panel.roomHeight = 32;
                panel.corruptedRoomEffect.AddComponent<ParticleSystem>();
                Hero();
                return DungeonTests.Floor.WaitUntilBuilt();
            }

            /// <summary>
            /// The prefab register's item stack, chests and enemies (an enemy prefab: its stats
            /// read by name when spawned, no health bar art).
            /// </summary>
            public static void Prefabs()
            {
                if (!Object.FindObjectOfType<PrefabRegister>())
                {
                    new GameObject("SceneManagers").AddComponent<PrefabRegister>();
                }
                var holder = new GameObject("BundlePrefabs");
                holder.SetActive(false);
                var prefabs = PrefabRegister.Instance.prefabs;

                prefabs.Add(ItemStackPrefab());

                foreach (string name in Constants.GetStringArray("ChestsIDs"))
                {
                    var chest = Child(holder, name);
                    chest.AddComponent<Animator>();
                    var trigger = Child(chest, "Trigger");
                    trigger.AddComponent<BoxCollider2D>();
                    Wire(trigger.AddComponent<ActionTrigger>());
                    Wire(Child(chest, "Art").AddComponent<SpriteDepthOrderRender>());
                    Wire(chest.AddComponent<Chest>()).type = (Chest.chestType)System.Array.IndexOf(Constants.GetStringArray("ChestsIDs"), name);
                    prefabs.Add(chest);
                }

                foreach (string name in Enemies)
                {
                    var enemy = Child(holder, name);
                    enemy.tag = "SoftEnemy";
                    Child(enemy, "Art").AddComponent<SpriteRenderer>();
                    enemy.AddComponent<Rigidbody2D>();
                    Wire(enemy.AddComponent<EnemyBehaviour>());
                    Wire(enemy.AddComponent<Enemy>()).showHealthBar = false;
                    prefabs.Add(enemy);
                }
            }

            /// <summary>
            /// The waves shrine as its prefab holds it, placed in the room: animator, action
            /// trigger, portal prefab sending baby slimes, the three portal effects, the chest
            /// animation holder and the outline.
            /// </summary>
            public static EnemyWavesShrine WavesShrine(DungeonRoom room)
            {
                var holder = new GameObject("ShrinePrefabs");
                holder.SetActive(false);
                var warp = Child(holder, "EnemyWarpSpawner");
                warp.AddComponent<Animator>();
                var spawner = Wire(warp.AddComponent<EnemyWarpSpawner>());
                spawner.golemSpawnNamesPack = new List<string> { "BabySlime" };
                spawner.cooldown = 0.2f;
                spawner.maxConcurrentEnemies = 1;

                var go = Child(room.gameObject, "EnemyWavesShrine");
                go.AddComponent<Animator>();
                var trigger = Child(go, "Trigger");
                trigger.AddComponent<BoxCollider2D>();
                Wire(trigger.AddComponent<ActionTrigger>());
                var shrine = go.AddComponent<EnemyWavesShrine>();
                shrine.warpPrefab = warp;
                shrine.effects = Enumerable.Range(0, 3).Select(i => Child(go, "Effect" + i).AddComponent<ParticleSystem>()).ToList();
                shrine.chestAnimationParent = Child(go, "ChestAnimation");
                Wire(shrine.chestAnimationParent.AddComponent<SpriteDepthOrderRender>());
                shrine.shrineBaseOutline = Child(go, "Outline").AddComponent<SpriteRenderer>();
                return shrine;
            }

            /// <summary>
            /// The hero as its prefab holds it, then HeroMerchant.Init as the slot load does it.
            /// </summary>
            public static HeroMerchant Hero()
            {
                if (!Object.FindObjectOfType<PrefabRegister>())
                {
                    Prefabs();
                }
                if (GameManager.Instance.currentGameSlot == null)
                {
                    NewSlot(GameManager.Instance);
                }
                GUIManager.Instance.HUDSPanel = Wire(HUDManager.Instance ? HUDManager.Instance : new GameObject("HUD").AddComponent<HUDManager>());
                GUIManager.Instance.HUDSPanel.goldHUDText.text = GUIManager.Instance.HUDSPanel.slimeCoinsHUDText.text = "0";
                if (!Object.FindObjectOfType<TimeManagerV2>())
                {
                    Wire(new GameObject("Time").AddComponent<TimeManagerV2>());
                }
                return DungeonHero();
            }
        }

        /// <summary>
        /// The engine's log (the console) while a test runs, to show why a floor went wrong.
        /// </summary>
        sealed class LogCapture : System.IDisposable
        {
            readonly System.IO.TextWriter previous = System.Console.Out;
            readonly System.IO.StringWriter writer = new System.IO.StringWriter();

            static LogCapture current;

            public static string Exceptions
            {
                get { return current == null ? "" : string.Join("\n", current.Text.Split("Exception: ").Skip(1).Select(x => string.Join("\n", x.Split("\n").Take(6)))); }
            }

            public LogCapture()
            {
                current = this;
                System.Console.SetOut(writer);
            }

            public string Text
            {
                get { return writer.ToString(); }
            }

            /// <summary>
            /// An exception logged from the dungeon's code (the scene managers built bare may log
            /// their own).
            /// </summary>
            public bool HasException
            {
                get { return Text.Split("Exception: ").Skip(1).Any(x => x.Split("\n").Take(4).Any(y => y.Contains(" Dungeon"))); }
            }

            public void Dispose()
            {
                current = null;
                System.Console.SetOut(previous);
            }
        }

        static List<string> Names(List<DungeonRoomInfo> rooms)
        {
            return rooms.ConvertAll(x => x.name);
        }

        static HashSet<CaveRoom> Reachable(CaveRoom start)
        {
            var seen = new HashSet<CaveRoom> { start };
            var open = new Queue<CaveRoom>(seen);
            while (open.Count > 0)
            {
                foreach (var unit in open.Dequeue().units)
                {
                    foreach (var next in new[] { unit.connectedNorth, unit.connectedSouth, unit.connectedEast, unit.connectedWest })
                    {
                        if (next != null && seen.Add(next))
                        {
                            open.Enqueue(next);
                        }
                    }
                }
            }
            return seen;
        }

        static void AssertLinksBothWays(CaveGenerator cave, CaveRoom room)
        {
            foreach (var unit in room.units)
            {
                var cell = room.position + unit.localPos;
                var links = new[] { (unit.connectedNorth, Vector2.up), (unit.connectedSouth, Vector2.down), (unit.connectedEast, Vector2.right), (unit.connectedWest, Vector2.left) };
                foreach (var (other, side) in links)
                {
                    if (other == null)
                    {
                        continue;
                    }
                    var neighbour = cave.usedRoomUnits[cell + side];
                    Assert.Same(other, neighbour.room);
                    var back = side == Vector2.up ? neighbour.connectedSouth : side == Vector2.down ? neighbour.connectedNorth : side == Vector2.right ? neighbour.connectedWest : neighbour.connectedEast;
                    Assert.Same(room, back);
                }
            }
        }
    }
}
