/*
 * Turns a spawner placed inside a dungeon room into a single enemy and, once the room is cleared,
 * a reward of one or two chests. Awake picks the enemy name, by culture in intermediate dungeons
 * or at random from a per-floor table elsewhere, and CreateEnemy spawns it on the spawner's tile
 * and hooks the room-cleared and hero-damage events. The damage flag gathered in between decides
 * in SpawnChests which chests appear, and taking the item from one chest despawns the others.
 * Static fields carry the names already used across spawner instances and floors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Moonlighter.DLC.WandererDungeon;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Moonlighter.DungeonGeneration
{
    public class EnemyRandomSpawnerController : MonoBehaviour
    {
        /// <summary>
        /// Pairs a spawned chest with the stack placed in it, so taking that stack can be detected
        /// later.
        /// </summary>
        [Serializable]
        public class ChestSpawn
        {
            public Chest chest;
            public ItemStack stack;
        }

        public GameObject chestPrefab;

        /// <summary>
        /// Static, so names already spawned persist across spawners and floors; Awake and
        /// CreateEnemy clear it when the floor level does not rise.
        /// </summary>
        private static readonly List<string> SpawnsUsedInTheRun = new List<string>();
        private static int _lastFloorVisited = 0;
        /// <summary>
        /// Keyed by floor level; only levels 1, 3, 5 and 7 have entries, so a non-intermediate
        /// spawner on any other level throws at the lookup in Awake.
        /// </summary>
        private static readonly Dictionary<int, List<string>> SpawnPossibilities = new Dictionary<int, List<string>>
        {
            { 1, new List<string> { "GiantSlime", "DoubleWeaponSkeleton" } },
            { 3, new List<string> { "GiantSlime", "DoubleWeaponSkeleton", "DimensionalWizard" } },
            { 5, new List<string> { "CorruptDimensionalPolice", "DimensionalWizard" } },
            { 7, new List<string> { "EvilWill", "CorruptDimensionalPolice" } },
        };

        private readonly List<ChestSpawn> _chestSpawns = new List<ChestSpawn>();
        /// <summary>
        /// Set by any OnDealedDamage event after the enemy spawns and reset on each room entry; it
        /// decides which reward chests appear.
        /// </summary>
        private bool _hasReceivedDamage;
        private Enemy _enemy;
        private DungeonRoom _room;

        /// <summary>
        /// Spawners not under a DungeonRoom stop here and never spawn anything.
        /// </summary>
        private void Awake()
        {
            _room = GetComponentInParent<DungeonRoom>();
            if (!_room)
            {
                return;
            }

            int level = DungeonManager.Instance.level;
            // A level not above the last one seen is treated as a fresh start, so the used-name
            // list resets. Example: floors 1 then 3 keep the list; going back to 1 clears it.
            if (_lastFloorVisited >= level)
            {
                SpawnsUsedInTheRun.Clear();
            }
            _lastFloorVisited = level;

            string enemyName;
            // Intermediate dungeons map culture straight to one enemy; any culture outside the
            // four listed throws.
            if (DungeonManager.Instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate)
            {
                switch (DungeonManager.Instance.intermediateInfo.intermediateCulture)
                {
                    case ItemMaster.Culture.Golem:
                        enemyName = "GiantSlime";
                        break;
                    case ItemMaster.Culture.Forest:
                        enemyName = "DoubleWeaponSkeleton";
                        break;
                    case ItemMaster.Culture.Desert:
                        enemyName = "DimensionalWizard";
                        break;
                    case ItemMaster.Culture.Tech:
                        enemyName = "CorruptDimensionalPolice";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                var spawnPossibilities = SpawnPossibilities[level];
                // Excludes names already spawned, so the same table enemy is not picked again
                // while the list holds it.
                var nonUsedSpawns = spawnPossibilities.Where(x => !SpawnsUsedInTheRun.Contains(x));
                enemyName = nonUsedSpawns.GetRandom();
            }
            // Clears the damage flag whenever any room is entered, so only damage dealt after
            // entering counts.
            DungeonManager.OnEnterRoom += (DungeonRoom room) => _hasReceivedDamage = false;
            CreateEnemy(enemyName);
        }

        private void CreateEnemy(string enemyPrefabName)
        {
            var level = DungeonManager.Instance.level;
            if(level < _lastFloorVisited)
            {
                SpawnsUsedInTheRun.Clear();
            }
            // Recorded here so later spawners on the same floor sequence skip this enemy.
            SpawnsUsedInTheRun.Add(enemyPrefabName);

            if (string.IsNullOrEmpty(enemyPrefabName))
            {
                return;
            }

            var position = transform.position;
            int x = 0;
            int y = 0;
            _room.TranslatePositionToTile(position, ref x, ref y);
            Debug.LogFormat("  tile: pos ({0}, {1}), tile ({2}, {3}), {4}", position.x, position.y, x, y, x + y * Constants.GetInt("roomTileCountX"));
            var enemySpawn = new DungeonRoomInfo.EnemySpawn() { enemy = new PrefabSpawnInfo() { name = enemyPrefabName, quantity = 1, }, };
            // The tile index is row-major: with a roomTileCountX of 10, tile (3, 2) becomes 3 + 2
            // * 10 = 23.
            _enemy = _room.SpawnEnemy(enemySpawn, x + y * Constants.GetInt("roomTileCountX"));
            // The spawn uses a tile, then the enemy is moved to the spawner's exact world
            // position.
            _enemy.transform.position = position;

            _hasReceivedDamage = false;

            _room.OnAllEnemiesDefeated += DungeonRoom_OnAllEnemiesDefeated;
            HeroMerchant.OnDealedDamage += HeroMerchant_OnDealedDamage;

            _room.DisableEnemies();

            _lastFloorVisited = level;
        }

        private void HeroMerchant_OnDealedDamage(float arg1, Enemy arg2)
        {
            Debug.Log("WILL HAS TAKEN DAMAGE!!!");
            _hasReceivedDamage = true;
        }

        private void DungeonRoom_OnAllEnemiesDefeated()
        {
            SpawnChests(_hasReceivedDamage);
        }

        /// <summary>
        /// Removes the room and damage handlers; the room check covers spawners that never found
        /// one.
        /// </summary>
        private void OnDestroy()
        {
            if (_room)
            {
                _room.OnAllEnemiesDefeated -= DungeonRoom_OnAllEnemiesDefeated;
            }
            HeroMerchant.OnDealedDamage -= HeroMerchant_OnDealedDamage;
        }

        /// <summary>
        /// Intermediate dungeons give only a weapon chest. Elsewhere an undamaged clear gives both
        /// chests, and a damaged clear gives exactly one, weapon or amulet on a coin flip. With
        /// both, they sit 25 units left and right of the room's position; a single chest sits on
        /// it.
        /// </summary>
        private void SpawnChests(bool hasReceivedDamage)
        {
            var dungeonLevel = GameManager.Instance.GetCurrentGamePlusLevel();
            var isIntermediateDungeon = DungeonManager.Instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate;
            var spawnWeaponChest = isIntermediateDungeon || !hasReceivedDamage || Random.value > 0.5;
            var spawnAmuletChest = !isIntermediateDungeon && (!hasReceivedDamage || !spawnWeaponChest);

            var position = (Vector2) _room.transform.position;
            var weaponChestPosition = new Vector2(spawnAmuletChest ? -25 : 0, 0) + position;
            var amuletChestPosition = new Vector2(spawnWeaponChest ? 25 : 0, 0) + position;
            if (spawnWeaponChest)
            {
                const string WANDERER_DLC = "WANDERER_DLC";
                // Candidates are Wanderer DLC trick weapons flagged as destroyed when the run
                // ends, queried for the current game-plus level.
                var itemMasters = ItemDatabase
                    .GetDLCItems(WANDERER_DLC, x => x is TrickWeaponMaster && x.isDestroyedOnRunEnded, dungeonLevel)
                    .ConvertAll(x => x as TrickWeaponMaster);
                Debug.Log($"Available weapons: {itemMasters.Count}");
                Debug.Log($"Available weapons after removing unavailable: {itemMasters.Count}");
                // When no weapon is chosen, no weapon chest is created at all.
                ItemMaster selected = itemMasters.GetRandom();
                if(selected != null)
                {
                    var saveInfo = WandererDLCController.Instance.saveInfo;
                    // Outside intermediate dungeons a weapon missing from the save's unlocked list
                    // is swapped for the blueprint that unlocks it; if no blueprint matches, the
                    // chest spawns empty but still animates.
                    if (!isIntermediateDungeon && (saveInfo.unlockedWeapons == null || !saveInfo.unlockedWeapons.Exists(x => x == selected.name)))
                    {
                        selected = ItemDatabase.GetDLCItems(WANDERER_DLC, x => x is WandererBlueprintItemMaster, dungeonLevel)
                            .Find(x => (x as WandererBlueprintItemMaster).unlockedWeaponName == selected.name);
                    }
                
                    var weaponChest = _room.SpawnChest(_room.TranslatePositionToTile(weaponChestPosition), chestPrefab)
                        .GetComponent<Chest>();
                    Debug.Log($"Spawning this weapon in chest: " + (selected != null ? selected.name : "NULL"));
                    if (selected != null)
                    {
                        var stack = ItemStack.Create(selected);
                        weaponChest.TryAddItem(stack);
                        _chestSpawns.Add(new ChestSpawn() {chest = weaponChest, stack = stack});
                    }
                    
                    weaponChest.PlayChestSpawnAnimation();
                }
                else
                {
                    Debug.Log("No available weapon to spawn");
                }
            }

            if (spawnAmuletChest)
            {
                var amuletChest = _room.SpawnChest(_room.TranslatePositionToTile(amuletChestPosition), chestPrefab)
                    .GetComponent<Chest>();
                // The amulet chest exists even when no amulet is found, but only plays its spawn
                // animation when one is added.
                var amulet = AmuletUtility.Instance.GetAmuletToGenerate(amuletChest.type, ItemMaster.Culture.Wanderer);
                if (amulet != null)
                {
                    var stack = ItemStack.Create(amulet);
                    amuletChest.TryAddItem(stack);
                    _chestSpawns.Add(new ChestSpawn() {chest = amuletChest, stack = stack});
                    amuletChest.PlayChestSpawnAnimation();
                }
            }

            // Starts watching inventory additions so the first reward taken can remove the rest.
            HeroMerchantInventory.OnItemAddedToInventory += HeroMerchantInventory_OnItemAddedToInventory;
        }

        private void HeroMerchantInventory_OnItemAddedToInventory(ItemStack arg1, int arg2)
        {
            // A pick is detected as a tracked chest whose content no longer holds its stack; other
            // additions leave every stack in place, so the handler stays subscribed.
            var chestSpawn = _chestSpawns.Find(x => !x.chest.ChestContent.Contains(x.stack));
            if (chestSpawn != null)
            {
                HeroMerchantInventory.OnItemAddedToInventory -= HeroMerchantInventory_OnItemAddedToInventory;
                const float DELAY = 0.01f; 
                // Closes the current GUI panel through a DOTween delayed call of 0.01 seconds
                // instead of at once.
                DOVirtual.DelayedCall(DELAY, () => GUIManager.Instance.DisableCurrentPanel());
                // Every other chest is locked, its trigger blocked so it cannot be opened during
                // the despawn animation, and destroyed when that animation ends.
                var chestSpawnsToRemove = _chestSpawns.FindAll(x => x != chestSpawn);
                chestSpawnsToRemove.ForEach(x =>
                {
                    x.chest.isLocked = true;
                    x.chest.trigger.SetBlocked(true);
                    x.chest.PlayChestDeSpawnAnimation(() =>
                    {
                        Destroy(x.chest.gameObject);
                    });
                });
                // Clearing the list ends tracking, so later inventory events cannot match an old
                // chest.
                _chestSpawns.Clear();
            }
        }
    }
}
