/*
 * Exercises the hero, weapons, enemies, bosses, familiars and amulets by calling the game's own
 * classes and then advancing the game loop with TestGame.Step or StepUntil, each with a frame
 * budget. Most tests begin with Arena.Boot, which boots the GameManager on a new slot and builds a
 * prefab register and HUD; they then add a dungeon floor, the hero and enemies as needed. Order
 * matters: Dungeon runs before Enemy because enemy stats are read against the current floor, and
 * Hero must run before Stats is read. Item, AfterHit, Contact and Amulet build the inputs, and the
 * assertions check health, stats, pools and scene state after each step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Moonlighter.Weapons;
using Xunit;
using static Game.Tests.TestScene;

namespace Game.Tests
{
    /// <summary>
    /// Hero, weapons, enemies, bosses, familiars and amulets, through the game's classes.
    /// </summary>
    public class CombatTests
    {
        #region Builder

        /// <summary>
        /// What the town and dungeon scenes hold for combat, built on the booted GameManager with a
        /// new slot: the scene managers and HUD, a prefab register (item stack, weapon art), the
        /// hero and, on demand, a dungeon floor and enemies.
        /// </summary>
        sealed class Arena
        {
            /// <summary>
            /// The booted GameManager; its currentGameSlot is where tests read counters such as
            /// willDeaths.
            /// </summary>
            public GameManager game;
            /// <summary>
            /// Boot adds weapon art to this register, Amulet adds effect prefabs to it, and the
            /// wanderer nest test looks up its "ItemStack" entry by name.
            /// </summary>
            public PrefabRegister prefabs;
            /// <summary>
            /// Null until Hero() assigns it, so Stats and any read of hero need Hero() to have run
            /// first.
            /// </summary>
            public HeroMerchant hero;
            /// <summary>
            /// Null until Dungeon() assigns it; tests that call a.dungeon.SetDungeonAsNormal again
            /// reuse this same manager.
            /// </summary>
            public DungeonManager dungeon;

            /// <summary>
            /// Dereferences hero each time it is read, so reading it before Hero() throws a
            /// NullReferenceException.
            /// </summary>
            public HeroMerchantStats Stats { get { return hero.heroMerchantStats; } }

            /// <summary>
            /// Boots in a fixed order: game, then slot, then the scene managers whose register the
            /// later steps extend, and the HUD last.
            /// </summary>
            public static Arena Boot()
            {
                var a = new Arena();
                a.game = TestGame.Boot();
                NewSlot(a.game);
                a.prefabs = SceneManagers();
                // Only these three weapons get art in the register, so the weapons a test equips
                // are limited to ones whose art is here.
                foreach (string weapon in new[] { "BareHands", "TrainingSword", "TrainingBigSword" })
                {
                    a.prefabs.prefabs.Add(WeaponArt(weapon));
                }
                Wire(a.prefabs.gameObject.AddComponent<PlaylistManager>());
                // GetComponent returns null when the register object lacks this component, and the
                // assignments below would then throw.
                var indicators = a.prefabs.GetComponent<QuantitytIndicatorManager>();
                // Only the plain damage indicator gets a Text part, passed through Prefab's
                // params; the two sprite indicators get no engine parts.
                indicators.floatingDamageIndicatorPrefab = Prefab<FloatingDamageIndicator>("FloatingDamage", typeof(Text));
                indicators.floatingDamageSriteIndicatorPrefab = Prefab<FloatingDamageSpriteIndicator>("FloatingDamageSprite");
                indicators.floatingDeathSpriteIndicatorPrefab = Prefab<FloatingDamageSpriteIndicator>("FloatingDeathSprite");
                Hud();
                return a;
            }

            /// <summary>
            /// A prefab of the scene: a parked object holding the component (and engine parts).
            /// </summary>
            static GameObject Prefab<T>(string name, params Type[] parts) where T : Component
            {
                // The GameObject constructor adds one component per type in parts, before T is
                // added and wired.
                var go = new GameObject(name, parts);
                Wire(go.AddComponent<T>());
                return go;
            }

            /// <summary>
            /// A weapon's in-game art: its animator and sprite.
            /// </summary>
            public HeroMerchant Hero()
            {
                // Stores the new hero in the field as well as returning it, so Stats and a.hero
                // see the same object.
                return hero = DungeonHero();
            }

            /// <summary>
            /// A dungeon floor of a culture with its current room, and the dungeon scene loaded. (Its
            /// Init, which sends a death to the results panel, is left out: that panel is scene
            /// content.)
            /// </summary>
            public DungeonManager Dungeon(ItemMaster.Culture culture, int level)
            {
                // The dungeon scene is loaded additively and only once per test; a second call
                // finds it loaded and skips both the load and the step.
                if (!SceneManager.GetSceneByName(GameManager.DUNGEON_SCENE).isLoaded)
                {
                    SceneManager.LoadScene(GameManager.DUNGEON_SCENE, LoadSceneMode.Additive);
                    // LoadScene finishes on the next frame, so one step is needed before the scene
                    // counts as loaded.
                    TestGame.Step();
                }
                // Each call makes a fresh DungeonManager rather than reusing the previous one.
                dungeon = new GameObject("DungeonManager").AddComponent<DungeonManager>();
                // Culture and floor are set first; EnemyStats_ScaleByFloorAndDifficulty shows
                // enemy health and strength depend on them.
                dungeon.SetDungeonAsNormal(culture, level);
                dungeon.currentDungeonRoom = Wire(new GameObject("Room").AddComponent<DungeonRoom>());
                // A one-room floor: the room list holds only the current room.
                dungeon.dungeonRooms = new List<DungeonRoom> { dungeon.currentDungeonRoom };
                return dungeon;
            }

            /// <summary>
            /// An enemy as a room spawns it (with the engine parts its prefab holds): its stats read
            /// by name, no health bar.
            /// </summary>
            public Enemy Enemy(string name, Type behaviour = null, params Type[] parts)
            {
                // The name serves twice: as the GameObject name and as the key Init uses to read
                // stats, which is why tests reuse "GolemSoldier" for other behaviours.
                var go = new GameObject(name, parts);
                go.tag = "SoftEnemy";
                new GameObject("Art").AddComponent<SpriteRenderer>().transform.SetParent(go.transform);
                go.AddComponent<Rigidbody2D>();
                // The behaviour type defaults to EnemyBehaviour; a type that does not derive from
                // it fails this cast with an InvalidCastException.
                Wire((EnemyBehaviour)go.AddComponent(behaviour ?? typeof(EnemyBehaviour)));
                var enemy = Wire(go.AddComponent<Enemy>());
                // The health bar is turned off before Init runs.
                enemy.showHealthBar = false;
                enemy.Init(name);
                return enemy;
            }
        }

        #endregion

        #region Jobs

        /// <summary>
        /// Quantity defaults to 1. A name the item database cannot resolve fails this assertion
        /// here instead of causing a null reference later.
        /// </summary>
        static ItemStack Item(string name, int quantity = 1)
        {
            ItemStack stack = ItemStack.Create(ItemDatabase.GetItemByName(name), quantity);
            Assert.NotNull(stack);
            return stack;
        }

        /// <summary>
        /// Steps until the enemy's hit flash, which keeps it from further hits, has ended.
        /// </summary>
        static void AfterHit(Enemy enemy)
        {
            // Waits at most 600 steps for the damaged effect to end.
            TestGame.StepUntil(() => !enemy.enemyBehaviour.IsEnemyPlayingDamagedEffect(), 600);
        }

        /// <summary>
        /// A solid contact with the collider, as the physics engine hands it to the collision
        /// messages.
        /// </summary>
        static Collision2D Contact(Collider2D collider)
        {
            // Only the collider is set; every other field of the contact keeps its default value.
            var contact = new Collision2D();
            // Writes the private m_Collider field by reflection; if no such field exists, GetField
            // returns null and SetValue throws.
            typeof(Collision2D).GetField("m_Collider", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(contact, collider);
            return contact;
        }

        /// <summary>
        /// An amulet the game's item data doesn't list, with its effect in the prefab register.
        /// </summary>
        static ItemStack Amulet<T>(Arena a, Action<T> prefab = null) where T : AmuletMoonlighterEffect
        {
            // The type name is used three times: for the GameObject, for effectName and for the
            // master's amuletEffectName.
            var effect = new GameObject(typeof(T).Name);
            T component = Wire(effect.AddComponent<T>());
            component.effectName = typeof(T).Name;
            // The optional callback tunes the effect before it goes into the register, so the
            // registered prefab carries the tuned values.
            prefab?.Invoke(component);
            a.prefabs.prefabs.Add(effect);
            // The master has an empty StatsModificator, so any stat change comes from the effect
            // and not from the amulet's own stats.
            var master = new AmuletEquipmentMaster { name = typeof(T).Name, amuletEffectName = typeof(T).Name, equipmentSlot = EquipmentItemMaster.EquipmentSlot.Amulet, stats = new StatsModificator() };
            return ItemStack.Create(master, 1);
        }

        [Fact]
        public void Hero_TakesDamage_DiesAndKeepsOnlyHisPockets()
        {
            var a = Arena.Boot();
            a.Dungeon(ItemMaster.Culture.Golem, 0);
            var hero = a.Hero();
            // The HUD's health bar, following the hero as the slot load inits it: a hit on the hero
            // plays his damage flash through it.
            HealthBar(HUDManager.Instance).Init();
            // The health bar is initialised before the hits so the damage flash can play through
            // it.
            var inventory = hero.heroMerchantInventory;
            ItemStack pocket = Item("Golem Shard"), bag = Item("Iron Bar");
            // Slot 0 is a pocket; index pocketSize is the first slot past the pockets, which
            // RemoveAllNotSafeItems empties below.
            inventory.SetItem(pocket, 0);
            inventory.SetItem(bag, Constants.GetInt("pocketSize"));
            bool died = false;
            Action onDie = () => died = true;
            // OnDie is a static event, so the handler is removed in finally to keep it from firing
            // in later tests.
            HeroMerchant.OnDie += onDie;
            try
            {
                hero.DealDamageToPlayer(40f, "GolemSoldier");
                // 100 health minus the 40 hit leaves 60.
                Assert.Equal(60f, (float)a.Stats.currentHealth.Value);
                // One step lets the camera shake tween start before IsTweening is checked.
                TestGame.Step();
                Assert.True(DG.Tweening.DOTween.IsTweening(CameraManager.Instance._camera.transform), "the hit shakes the screen");
                hero.DealDamageToPlayer(40f, "GolemSoldier");
                Assert.Equal(60f, (float)a.Stats.currentHealth.Value); // the invincibility window after a hit
                // The damage flash's end makes the hero tangible again.
                TestGame.StepUntil(() => hero.gameObject.layer == LayerMask.NameToLayer("Default"), 90);

                hero.DealDamageToPlayer(500f, "GolemSoldier");
                // The 500 hit takes the remaining 60 and health stops at 0 instead of going
                // negative.
                Assert.Equal(0f, (float)a.Stats.currentHealth.Value);
                Assert.True(a.Stats.isDead);
                // Ending the death animation is what raises OnDie and counts the death.
                hero.OnWillDeathAnimationEnded();
                Assert.True(died);
                Assert.Equal(1, a.game.currentGameSlot.achievements.willDeaths);
            }
            finally
            {
                HeroMerchant.OnDie -= onDie;
            }

            // The results panel (scene content) then empties what isn't in a pocket and loads the town.
            inventory.RemoveAllNotSafeItems();
            // Slot 0 still holds the very same pocket stack, while the slot past the pockets is
            // emptied.
            Assert.Same(pocket, inventory.slots[0].item);
            Assert.Null(inventory.slots[Constants.GetInt("pocketSize")].item);
            a.game.LoadTownSceneFromDungeon(false);
            // Town loading runs over several frames, so the test waits up to 600 steps for the
            // town to load and loading to end.
            TestGame.StepUntil(() => a.game.IsTownSceneLoaded() && a.game.NotLoadingScene, 600);
            Assert.False(a.game.IsDungeonSceneLoaded());
        }

        [Fact]
        public void Hero_RollsWithTheSlotsRoll_NotAgainBeforeItsCooldown()
        {
            var a = Arena.Boot();
            var hero = a.Hero();
            var controller = hero.heroMerchantController;
            // One step lets the hero and his equipped ability initialise before the ability is
            // read.
            TestGame.Step();
            Ability roll = controller.currentEquipedAbility;
            Assert.True(roll.CanUseAbility());
            // Recorded before the roll so the expected boosted factor can be computed from it.
            float speedFactor = controller.speedFactor;

            controller.UseAbility(); // as the roll button reaches it
            controller.AbilityUseStart(); // the roll animation's event
            Assert.True(hero.IsMerchantRolling());
            Assert.NotNull(MoonlighterEffectRegistry.GetEffect<SpeedEffect>());
            // Expected value is old factor × 1.5 × kBaseSpeed / speed, checked to 3 decimals; with
            // a factor of 1 and speed equal to kBaseSpeed it is 1.5.
            Assert.Equal(speedFactor * 1.5f * Constants.GetFloat("kBaseSpeed") / a.Stats.speed.Value, controller.speedFactor, 3);
            Assert.False(roll.CanUseAbility());

            // The budget counts 60 steps per second of cooldown plus 2, so a 0.5 s cooldown allows
            // 32 steps.
            TestGame.StepUntil(roll.CanUseAbility, (int)(roll.coolDownTime * 60) + 2);
        }

        [Fact]
        public void Hero_WithoutACharacterAnimator_ChangesToDungeonModeAndCanAttack()
        {
            var a = Arena.Boot();
            var hero = a.Hero();
            // With no character animator, ChangeToDungeonMode must still turn attacking back on.
            hero.heroMerchantController.characterAnimator = null;
            hero.heroMerchantController.canAttack = false;

            hero.ChangeToDungeonMode();
            Assert.True(hero.heroMerchantController.canAttack);
        }

        [Fact]
        public void Hero_FacingUp_SeesWhatLiesAboveHim_NotWhatLiesBelow()
        {
            var a = Arena.Boot();
            var controller = a.Hero().heroMerchantController;
            TestGame.Step();
            // Back is the facing that sees upward, as the assertions below show.
            controller.SetDirection(HeroMerchantController.Direction.Back);
            var above = new GameObject("Above");
            // Placed 20 units straight up, it is at 0 degrees from the view vector, well under the
            // 90 degree limit, while the object below is at 180.
            above.transform.position = controller.transform.position + Vector3.up * 20f;
            var below = new GameObject("Below");
            below.transform.position = controller.transform.position - Vector3.up * 20f;

            Assert.True(controller.IsObjectInFieldOfVision(above));
            Assert.False(controller.IsObjectInFieldOfVision(below));
        }

        [Fact]
        public void Pendant_CostsByCultureAndFloor_PaidOnlyWhenAffordable()
        {
            var a = Arena.Boot();
            a.Dungeon(ItemMaster.Culture.Golem, 2);
            var hero = a.Hero();
            // The hero's own floor is set to match the dungeon's floor 2.
            hero.currentDungeonLevel = 2;

            int cost = HeroMerchant.GetPendantCost();
            // Cost is the culture's base price × (1 + increment × 2) for floor 2, truncated by the
            // int cast; a base of 100 and an increment of 0.25 give 150.
            Assert.Equal((int)(Constants.GetIntArray("merchantPendantNeededMoney")[(int)ItemMaster.Culture.Golem] * (1f + Constants.GetFloat("pendantIncrementPerLevel") * 2)), cost);
            // One coin short: the pendant must refuse and leave the gold as it was.
            hero.addGold(cost - 1);
            Assert.False(hero.CanUsePendant);
            hero.UseMerchantPendant();
            Assert.Equal(cost - 1, hero.GetCurrentGold());

            // Gold becomes cost + 10, so paying the cost leaves exactly 10.
            hero.addGold(11);
            Assert.True(hero.CanUsePendant);
            hero.UseMerchantPendant();
            Assert.Equal(10, hero.GetCurrentGold());
            Assert.True(a.game.isGamePaused); // while the pendant's animation takes the hero home
        }

        [Fact]
        public void Weapon_ComboAndChargedAttack_DamageEnemyByItsStats()
        {
            var a = Arena.Boot();
            a.Dungeon(ItemMaster.Culture.Golem, 0);
            var hero = a.Hero();
            ItemStack sword = Item("Training Big Sword");
            float strength = a.Stats.strength.Value;
            hero.heroMerchantInventory.SetEquippedItemByType(sword, HeroMerchantInventory.EquipmentSlot.Weapon1);
            // Equipping the training big sword adds 18 to strength.
            Assert.Equal(strength + 18f, (float)a.Stats.strength.Value);
            // Strength is re-read so the expected damage uses the equipped value.
            strength = a.Stats.strength.Value;

            Enemy enemy = a.Enemy("GolemWarrior");
            float health = enemy.enemyStats.CurrentHealth, defense = enemy.enemyStats.defense;
            // A mid-combo swing, which deals the plain hit damage without the last-hit multiplier.
            hero.heroMerchantController.comboCounter = 1;
            sword.Weapon.SendMainAttackHit(enemy.gameObject);
            // health -= inside the assertion updates the running total that the next hit is
            // measured against.
            Assert.Equal(health -= enemy.CalcHitDamage(strength, defense), enemy.enemyStats.CurrentHealth);

            AfterHit(enemy);
            // At the maximum combo value the hit is scaled by lastComboHitDamageMultiplier.
            hero.heroMerchantController.comboCounter = hero.heroMerchantController.maxComboCounter;
            sword.Weapon.SendMainAttackHit(enemy.gameObject);
            Assert.Equal(health -= enemy.CalcHitDamage(strength * hero.heroMerchantController.lastComboHitDamageMultiplier, defense), enemy.enemyStats.CurrentHealth);

            AfterHit(enemy);
            sword.Weapon.SendSecondaryAttackHit(enemy.gameObject);
            float multiplier = ((WeaponEquipmentMaster)sword.master).secondaryAttackDamageMultiplier;
            // The final hit is measured without updating health, since nothing is compared after
            // it.
            Assert.Equal(health - enemy.CalcHitDamage(strength * multiplier, defense), enemy.enemyStats.CurrentHealth);
        }

        [Fact]
        public void Weapon_HeldAgainstABodyWithItsCollidersOnChildren_HitsAgainEachTick()
        {
            var a = Arena.Boot();
            a.Dungeon(ItemMaster.Culture.Golem, 0);
            var hero = a.Hero();
            ItemStack sword = Item("Training Big Sword");
            hero.heroMerchantInventory.SetEquippedItemByType(sword, HeroMerchantInventory.EquipmentSlot.Weapon1);
            // The hitbox is a separate object that knows its weapon only through SetWeapon.
            var detection = new GameObject("Hitbox").AddComponent<WeaponCollisionDetection>();
            detection.SetWeapon(sword.Weapon);

            // The body's rigidbody is on the enemy; its collider is a damage receiver child.
            Enemy enemy = a.Enemy("GolemWarrior");
            // The collider sits on a child tagged as a damage receiver, and gameObjectToAdvise
            // forwards its hits to the enemy's behaviour.
            var part = Child<EnemyDamageReceiver>(enemy.gameObject, "Body", typeof(BoxCollider2D));
            part.tag = "EnemyDamageReceiver";
            part.gameObjectToAdvise = enemy.enemyBehaviour;
            float health = enemy.enemyStats.CurrentHealth;
            // The contact is handed to the collision message directly, so no physics step is
            // needed for the first hit.
            detection.OnCollisionEnter2D(Contact(part.GetComponent<BoxCollider2D>()));
            float first = enemy.enemyStats.CurrentHealth;
            Assert.True(first < health);

            // No further collision call is made, so health dropping again within 60 steps comes
            // from the hitbox staying in contact.
            TestGame.StepUntil(() => enemy.enemyStats.CurrentHealth < first, 60);
        }

        [Fact]
        public void Tree_HitByAWeapon_StartsNoFlightForABirdWithoutAPath()
        {
            // Only the game is booted, with no arena, because this test needs no slot, hero or
            // dungeon.
            TestGame.Boot();
            var bird = new GameObject("Bird", typeof(Animator));
            var behaviour = bird.AddComponent<BirdBehaviour>();
            behaviour.canMove = true;
            // The bird may move but has an empty path, so there is nowhere for it to fly.
            behaviour.path = new List<Vector2>();
            var controller = bird.AddComponent<BirdController>();
            behaviour.Init(new AnimatorOverrideController(), controller);
            var sword = new GameObject("Sword", typeof(BoxCollider2D));
            // The tag is what marks this collider as a weapon hitting the tree.
            sword.tag = "ShortSword";

            new GameObject("Tree").AddComponent<TreeBehaviour>().OnTriggerEnter2D(sword.GetComponent<BoxCollider2D>());
            Assert.False(controller.isFlying);
        }

        [Fact]
        public void EnemyStats_ScaleByFloorAndDifficulty()
        {
            var a = Arena.Boot();
            a.Dungeon(ItemMaster.Culture.Golem, 0);
            Enemy first = a.Enemy("GolemSoldier");
            // Floor 0 at default difficulty gives the unscaled 80 health and 12 strength.
            Assert.Equal(80f, first.enemyStats.maxHealth);
            Assert.Equal(12f, first.enemyStats.strength);

            a.dungeon.SetDungeonAsNormal(ItemMaster.Culture.Golem, 2);
            OptionsManager.Set("GAME", "Difficulty", 2);
            Enemy third = a.Enemy("GolemSoldier");
            float hard = Constants.GetFloatArray("difficultyMod")[2], leveling = Constants.GetFloat("floorLevelingValue");
            // Health scales linearly with the floor: 80 × (1 + leveling × 2) × hard, so a leveling
            // of 0.1 gives 96 × hard.
            Assert.Equal(80f * (1 + leveling * 2) * hard, third.enemyStats.maxHealth, 3);
            // Strength scales by 2^0.6 − 0.5, about 1.016, in place of the floor number, so floor
            // 2 raises it slightly more than one floor step.
            Assert.Equal(12f * (1 + leveling * (Mathf.Pow(2, 0.6f) - 0.5f)) * hard, third.enemyStats.strength, 3);
            // A newly spawned enemy starts at its scaled maximum health.
            Assert.Equal(third.enemyStats.maxHealth, third.enemyStats.CurrentHealth);
        }

        [Fact]
        public void Enemy_Killed_DropsItsLootAndItsEggOnTheKillThatMeetsTheRequirement()
        {
            var a = Arena.Boot();
            a.Dungeon(ItemMaster.Culture.Golem, 0);
            a.Hero();
            Enemy enemy = a.Enemy("GolemTurret");
            enemy.enemyRoom = a.dungeon.currentDungeonRoom;
            // Probability 1 with equal minimum and maximum makes the drop certain and exactly 2.
            enemy.itemDrops.Add(new ItemDrop { item = "Golem Shard", dropProbability = 1f, minDropRate = 2, maxDropRate = 2 });
            // The kill counter is set to the required number before the kill, which is enough for
            // the egg to drop.
            HeroStatistics.Instance.totalGolemTurretsKilled = Constants.GetInt("familiarRequiredKills");
            enemy.DealDamageToEnemy(1000f);
            Assert.False(enemy.enemyStats.isAlive);

            // A destroyed Unity object compares equal to null, so this waits up to 120 steps for
            // the enemy to be removed.
            TestGame.StepUntil(() => enemy == null, 120);
            var drops = a.dungeon.currentDungeonRoom.GetComponentsInChildren<ItemStack>();
            Assert.Equal(2, Array.FindAll(drops, x => x.master.name == "Golem Shard").Length);
            Assert.Single(drops, x => x.master.name == "EggGolemTurret");
        }

        [Fact]
        public void Wanderer_GoesForTheActiveChest_NotAHiddenFirstOne()
        {
            var a = Arena.Boot();
            a.Dungeon(ItemMaster.Culture.Golem, 0);
            a.Hero();
            DungeonRoom room = a.dungeon.currentDungeonRoom;
            var hidden = Wire(new GameObject("HiddenChest").AddComponent<Chest>());
            // The inactive chest comes first in the list, so choosing the first entry without
            // checking would pick the wrong one.
            hidden.gameObject.SetActive(false);
            var shown = Wire(new GameObject("Chest").AddComponent<Chest>());
            room.roomChests.AddRange(new[] { hidden, shown });
            // Stats of a shipped enemy: the game's data holds none for the wanderer.
            Enemy enemy = a.Enemy("GolemSoldier", typeof(Wanderer), typeof(Animator));
            enemy.enemyRoom = room;
            var wanderer = (Wanderer)enemy.enemyBehaviour;

            wanderer.OnItemDroppedInRoom(room.GetDropList());
            Assert.Same(shown.transform, wanderer.target);
        }

        [Fact]
        public void WandererNest_ClosedEmpty_SummonsTheWandererOnce()
        {
            var a = Arena.Boot();
            a.Dungeon(ItemMaster.Culture.Golem, 0);
            a.Hero();
            // The wanderer prefab, named for a shipped enemy's stats.
            var holder = new GameObject("BundlePrefabs");
            // Children of an inactive object do not run Awake, so the prefab stays dormant until
            // it is instantiated.
            holder.SetActive(false);
            var prefab = Child(holder, "GolemSoldier", typeof(Animator), typeof(Rigidbody2D));
            Child(prefab, "Art").AddComponent<SpriteRenderer>();
            Wire(prefab.AddComponent<Wanderer>());
            Wire(prefab.AddComponent<Enemy>()).showHealthBar = false;
            a.dungeon.wandererPrefab = prefab;
            // The item stack prefab's depth orderers, which the pedestal links for its display.
            var stack = ((GameObject)a.prefabs.prefabs.Find(x => x.name == "ItemStack")).GetComponent<ItemStack>();
            Wire(stack.itemShadow.gameObject.AddComponent<SpriteDepthOrderRender>());
            stack.depthOrderer = Wire(stack.itemArt.AddComponent<SpriteDepthOrderRender>());
            // A chest holding one item, which RemoveItem below takes out so the nest is closed
            // empty.
            Chest chest = ShopTests.NewChest("NestChest", 1);
            var pedestal = Child<WandererNestPedestal>(null, "WandererNestPedestal");
            Wire(Child(pedestal.gameObject, "Art").AddComponent<SpriteDepthOrderRender>());
            pedestal.chest = chest;
            // One step lets the pedestal and chest start before the room unlocks its chests.
            TestGame.Step();
            a.dungeon.currentDungeonRoom.roomChests.Add(chest);
            a.dungeon.currentDungeonRoom.UnLockRoomChests();
            Assert.Equal(1, chest.RemoveItem(chest.ChestContent[0].master));

            // Opening and closing the empty chest summons the wanderer the first time.
            chest.OpenChest();
            chest.CloseChest();
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<Wanderer>());
            a.dungeon.RemoveWandererFromDungeon(); // as the boss room does
            TestGame.Step();
            // After the wanderer is removed, the same open and close must summon no new one.
            chest.OpenChest();
            chest.CloseChest();
            Assert.Null(UnityEngine.Object.FindObjectOfType<Wanderer>());
        }

        [Fact]
        public void WandererObstacle_EnemyDiesBeforeItsLifetime_TheObstacleTakenAgainIsNotHiddenByTheOldFade()
        {
            var a = Arena.Boot();
            a.Dungeon(ItemMaster.Culture.Wanderer, 0);
            a.Hero();
            Enemy enemy = a.Enemy("GolemSoldier");
            enemy.enemyRoom = a.dungeon.currentDungeonRoom;
            // The obstacle as its prefab holds it, pooled as the Wanderer boss pools it.
            var prefab = new GameObject("WandererObstacle", typeof(BoxCollider2D));
            prefab.SetActive(false);
            var template = prefab.AddComponent<WandererObstacle>();
            template.render = Child<SpriteRenderer>(prefab, "Art");
            template.animator = prefab.AddComponent<Animator>();
            // A 1 s lifetime, so 90 steps after the respawn fall past the first life's end but
            // inside the second's.
            template.lifetime = 1f;
            // The pool holds one object, so GetObject must hand back the very same obstacle once
            // it returns.
            a.dungeon.poolManager.CreateOrFillGameObjectPool("Obstacle", prefab, 1, false);
            var obstacle = a.dungeon.poolManager.GetObject("Obstacle").GetComponent<WandererObstacle>();
            obstacle.onShouldBeDestroyed = a.dungeon.poolManager.ReturnObject;
            obstacle.enemyToAdvise = enemy.enemyBehaviour;
            obstacle.Spawn();
            // Waits at most 120 steps for the landing, since the lifetime only counts from then.
            TestGame.StepUntil(() => obstacle.animator.GetBool("spawn"), 120); // landed: its lifetime runs

            enemy.DealDamageToEnemy(1000f);
            // The advised enemy's death sends the obstacle back to the pool before its lifetime
            // ends.
            Assert.False(obstacle.gameObject.activeSelf); // back in the pool
            Assert.Same(obstacle.gameObject, a.dungeon.poolManager.GetObject("Obstacle"));
            // The respawned obstacle advises no enemy, so only its lifetime can end it.
            obstacle.enemyToAdvise = null;
            obstacle.Spawn();
            TestGame.Step(90); // past the first life's lifetime, within the second one's
            Assert.False(obstacle.animator.GetBool("hide"));
        }

        [Fact]
        public void DoubleWeaponSkeleton_DestroyProjectiles_ReturnsAShotInFlightToThePool()
        {
            var a = Arena.Boot();
            a.Dungeon(ItemMaster.Culture.Golem, 0);
            a.Hero();
            Enemy enemy = a.Enemy("GolemSoldier", typeof(DoubleWeaponSkeletonBehaviour), typeof(Animator));
            enemy.enemyRoom = a.dungeon.currentDungeonRoom;
            var skeleton = (DoubleWeaponSkeletonBehaviour)enemy.enemyBehaviour;
            // The pooled shot as its prefab holds it: the projectile on a child.
            PoolManager pool = a.dungeon.poolManager;
            // Shots are pooled under the enemy name, an underscore and the prefab name.
            string poolName = enemy.name + "_" + skeleton.rangeAttackPrefab.name;
            GameObject shot = pool.GetObject(poolName);
            // The projectile and its art are added to the pooled shot, which is then put back so
            // the spawn takes it from the pool.
            Child<DoubleWeaponSkeletonProjectile>(shot, "Projectile", typeof(BoxCollider2D)).projectileArt = Child(shot, "Art");
            pool.ReturnObject(shot);
            // The attack position is stored before the spawn, which fires toward it.
            skeleton.StoreRangeAttackPosition();
            skeleton.SpawnRangeAttack();
            TestGame.Step();
            Assert.True(shot.activeSelf);

            // Destroying the projectiles deactivates the shot in flight and returns it, so the
            // pool hands out the same object again.
            skeleton.DestroyProjectiles();
            Assert.False(shot.activeSelf);
            Assert.Same(shot, pool.GetObject(poolName));
        }

        [Fact]
        public void Boss_Death_ShowsTheChest_WhoseClosingOpensThePortal()
        {
            var a = Arena.Boot();
            a.Dungeon(ItemMaster.Culture.Golem, 2);
            a.Hero();
            // A culture no boss run sets, so the change to Golem below shows the defeat was
            // recorded.
            a.game.bossDefeatedCulture = ItemMaster.Culture.Developer; // none this run
            var roomGo = new GameObject("BossRoom");
            // The room, chest and portal start inactive; the chest must be shown by the boss's
            // death.
            roomGo.SetActive(false);
            var room = Wire(roomGo.AddComponent<DungeonBossRoom>());
            room.roomInfo = new DungeonRoomInfo { culture = ItemMaster.Culture.Golem };
            var key = new GameObject("BossKey");
            key.AddComponent<TrailRenderer>();
            key.AddComponent<SpriteRenderer>();
            room.bossKeyPrefab = key;
            room.bossChest = Wire(new GameObject("BossChest").AddComponent<Chest>());
            room.bossChest.gameObject.SetActive(false);
            var roomPortal = new GameObject("RoomPortal");
            roomPortal.SetActive(false);
            room.portal = roomPortal.AddComponent<EmblemPortal>();
            Enemy boss = a.Enemy("GolemWarrior", typeof(BossBehaviour));
            var spawn = new GameObject("EnemySpawn");
            // The boss sits under EnemySpawn under RoomEnemies, the nesting a room holds its
            // enemies in.
            spawn.transform.SetParent(new GameObject("RoomEnemies").transform);
            boss.transform.SetParent(spawn.transform);
            boss.enemyRoom = room;
            room.Boss = (BossBehaviour)boss.enemyBehaviour;
            a.dungeon.currentDungeonRoom = room;

            // The boss is woken and its start animation ended before the killing hit, as in play.
            room.StartBossAwakeAnimation();
            room.Boss.EndedBossStartAnimation();
            boss.DealDamageToEnemy(10000f);
            Assert.False(boss.enemyStats.isAlive);
            room.Boss.EndedBossDieAnimation(); // the death animation's end
            Assert.Equal(ItemMaster.Culture.Golem, a.game.bossDefeatedCulture);
            Assert.True(room.bossChest.gameObject.activeSelf);
            // The pendant cannot be used after the boss dies.
            Assert.False(a.hero.canUsePendant);

            var emblemPortal = new GameObject("EmblemPortal").AddComponent<EmblemPortal>();
            // The emblem portal is registered with the GameManager so closing the chest can
            // replace it.
            a.game._dungeonPortal = emblemPortal;
            room.OnClosedBossChest();
            // Destroy takes effect at the end of the frame, so one step is needed before the
            // portal compares equal to null.
            TestGame.Step();
            // The emblem's portal gives way to the boss portal, which GameManager spawns from its
            // prefab (art, which this engine doesn't hold).
            Assert.True(emblemPortal == null);
        }

        [Fact]
        public void Boss_BelowItsHealthShare_SpeedsUpItsAnimator()
        {
            var a = Arena.Boot();
            a.Dungeon(ItemMaster.Culture.Golem, 2);
            a.Hero();
            var roomGo = new GameObject("BossRoom");
            roomGo.SetActive(false);
            Enemy boss = a.Enemy("GolemWarrior", typeof(BossBehaviour), typeof(Animator));
            boss.enemyRoom = Wire(roomGo.AddComponent<DungeonBossRoom>());
            ((BossBehaviour)boss.enemyBehaviour).EndedBossStartAnimation();
            Animator animator = boss.GetComponent<Animator>();
            Assert.Equal(1f, animator.speed);

            // A hit leaving a quarter of its health (under the constants' half) speeds the living
            // boss up.
            boss.DealDamageToEnemy(boss.enemyStats.maxHealth * 0.75f);
            Assert.True(boss.enemyStats.isAlive);
            // Health must stay above zero and fall to at most half of the maximum.
            Assert.InRange(boss.enemyStats.CurrentHealth, 1f, boss.enemyStats.maxHealth * 0.5f);
            Assert.True(animator.speed > 1f, "animator speed " + animator.speed);
        }

        [Fact]
        public void Familiar_EggInTheShopChestHatchesAfterItsCycles_UnlocksAndIsEquipped()
        {
            var a = Arena.Boot();
            a.Hero();
            var time = TimeManagerV2.Instance;
            var shop = ShopTests.NewShop();
            ItemStack egg = Item("EggGolemTurret");
            // The egg goes into the first shop chest, from which the yard takes it.
            shop.references.shopChests[0].TryAddItem(egg);

            // The yard waits for the shop, whose level prefab is art this engine doesn't hold. Its
            // slot for the egg, with the slot art asset: the idle clip, the egg and the materials.
            typeof(ShopManager).GetProperty("IsShopInited").SetValue(shop, true);
            var yard = Wire(new GameObject("FamiliarsYard").AddComponent<FamiliarsYard>());
            // One slot, bound to the golem turret, for the egg to hatch in.
            var slot = Wire(Child<FamiliarSlot>(yard.gameObject, "Slot"));
            slot.familiar = FamiliarBase.Familiars.GOLEM_TURRET;
            yard.familiarSlots = new List<FamiliarSlot> { slot };
            var idle = ScriptableObject.CreateInstance<SpriteAnimationData>();
            idle.sprites.Add(Sprite());
            yard.familiarSlotResources = ScriptableObject.CreateInstance<FamiliarSlotResources>();
            yard.familiarSlotResources.familiarMaterial = yard.familiarSlotResources.eggMaterial = new Material(Shader.Find("Sprites/Default"));
            yard.familiarSlotResources.familiars = new List<FamiliarSlotResources.WorldSlotResources>
            {
                new FamiliarSlotResources.WorldSlotResources { familiar = FamiliarBase.Familiars.GOLEM_TURRET, eggSprite = Sprite(), idleSprites = new SpriteAnimationDataWeightedList { sprites = new List<SpriteAnimationData> { idle }, weights = new List<float> { 1f } } }
            };
            // Two steps let the yard take the egg out of the chest and start hatching with the
            // full cycle count.
            TestGame.Step(2);
            Assert.Equal(0, shop.GetItemCount(egg.master));
            Assert.True(FamiliarsManager.IsHatching(FamiliarBase.Familiars.GOLEM_TURRET));
            Assert.Equal(FamiliarsManager.GetTotalHatchingCycles(FamiliarBase.Familiars.GOLEM_TURRET), FamiliarsManager.GetRemainingHatchCycles(FamiliarBase.Familiars.GOLEM_TURRET));
            // Every swap but the last leaves the familiar locked; with 3 cycles, two swaps keep it
            // locked and the third unlocks it.
            for (int cycle = 1; cycle < FamiliarsManager.GetTotalHatchingCycles(FamiliarBase.Familiars.GOLEM_TURRET); cycle++)
            {
                time.SwapDayTime();
                Assert.False(FamiliarsManager.IsUnlocked(FamiliarBase.Familiars.GOLEM_TURRET));
            }
            time.SwapDayTime();
            Assert.True(FamiliarsManager.IsUnlocked(FamiliarBase.Familiars.GOLEM_TURRET));
            Assert.False(FamiliarsManager.IsHatching(FamiliarBase.Familiars.GOLEM_TURRET));
            // The hatched familiar idles in its slot; the egg, hidden, stops wobbling.
            TestGame.Step(400);
            Assert.True(DG.Tweening.DOTween.IsTweening(slot.familiarRenderer));
            Assert.False(DG.Tweening.DOTween.IsTweening(slot.eggSpriteRenderer.transform));

            FamiliarsManager.SetEquippedFamiliar(FamiliarBase.Familiars.GOLEM_TURRET);
            Assert.True(FamiliarsManager.IsEquipped(FamiliarBase.Familiars.GOLEM_TURRET));
            Assert.Equal(FamiliarBase.Familiars.GOLEM_TURRET, FamiliarsManager.GetFamiliarInSaveSlot());
        }

        [Fact]
        public void Familiar_Hit_DamagesEnemyByHeroStrength()
        {
            var a = Arena.Boot();
            a.Dungeon(ItemMaster.Culture.Golem, 0);
            a.Hero();
            var go = new GameObject("GraafGenerator");
            // The familiar is wired and given its movement while inactive, then activated, so its
            // start-up sees them already set.
            go.SetActive(false);
            go.AddComponent<Rigidbody2D>();
            var familiar = Wire(go.AddComponent<GraafGeneratorFamiliar>());
            familiar.familiarMovementTown = Wire(go.AddComponent<FlyingFamiliarMovement>());
            // The same movement serves both town and dungeon.
            familiar.familiarMovementDungeon = familiar.familiarMovementTown;
            familiar.attackModifier = 0.5f;
            go.SetActive(true);

            Enemy enemy = a.Enemy("GolemSoldier");
            float health = enemy.enemyStats.CurrentHealth;
            go.SendMessage("OnTriggerEnter2D", enemy.gameObject.AddComponent<BoxCollider2D>());
            // Damage is strength × attackModifier with no defense taken off; 10 strength gives 5.
            Assert.Equal(health - a.Stats.strength.Value * 0.5f, enemy.enemyStats.CurrentHealth);
        }

        [Fact]
        public void Amulet_EquippedAppliesItsEffect_RemovedUndoesIt()
        {
            var a = Arena.Boot();
            var hero = a.Hero();
            // A body armour is worn so its stats are part of the base the amulet changes.
            hero.heroMerchantInventory.SetEquippedItemByType(Item("Cloth Tunic"), HeroMerchantInventory.EquipmentSlot.Body);
            ItemStack amulet = Amulet<GolemKingAmuletEffect>(a, x => { x.effectHealthToAddPercent = 0.2f; x.effectSpeedToSubstractPercent = 0.5f; });
            float maxHealth = a.Stats.currentHealth.maxValue, speed = a.Stats.speed.Value;

            hero.heroMerchantInventory.SetEquippedItemByType(amulet, HeroMerchantInventory.EquipmentSlot.Amulet1);
            var effect = MoonlighterEffectRegistry.GetEffect<GolemKingAmuletEffect>();
            Assert.NotNull(effect);
            // Health grows by 20 % of kBaseHealth + 20; with kBaseHealth 100 that is 24.
            Assert.Equal(maxHealth + (Constants.GetFloat("kBaseHealth") + 20f) * 0.2f, (float)a.Stats.currentHealth.maxValue, 3);
            // Speed drops by 50 % of kBaseSpeed, not of the current speed.
            Assert.Equal(speed - Constants.GetFloat("kBaseSpeed") * 0.5f, (float)a.Stats.speed.Value, 3);

            hero.heroMerchantInventory.SetEquippedItemByType(null, HeroMerchantInventory.EquipmentSlot.Amulet1);
            Assert.Null(MoonlighterEffectRegistry.GetEffect<GolemKingAmuletEffect>());
            // Taking the amulet off restores both values exactly.
            Assert.Equal(maxHealth, (float)a.Stats.currentHealth.maxValue);
            Assert.Equal(speed, (float)a.Stats.speed.Value);
        }

        [Fact]
        public void HealthBar_StatusIconStaysWhileItsEffectLasts()
        {
            var a = Arena.Boot();
            WillHealthBar bar = HealthBar(HUDManager.Instance);
            // One step so the health bar's Start runs before the hero exists.
            TestGame.Step(); // its Start
            var hero = a.Hero();
            bar.Init();

            // An amulet's effect has no end of its own: its icon goes when the amulet is taken off.
            hero.heroMerchantInventory.SetEquippedItemByType(Amulet<GolemKingAmuletEffect>(a), HeroMerchantInventory.EquipmentSlot.Amulet1);
            TestGame.Step();
            Assert.Equal(1, bar.rectStatusParent.childCount);
            hero.heroMerchantInventory.SetEquippedItemByType(null, HeroMerchantInventory.EquipmentSlot.Amulet1);
            TestGame.Step();
            Assert.Equal(0, bar.rectStatusParent.childCount);

            // A second dose of a unique effect is erased at once; the first one's icon stays.
            var prefab = new GameObject("Poison");
            var poison = Wire(prefab.AddComponent<MoonlighterEffect>());
            poison.unique = MoonlighterEffect.UniqueAction.EraseThis;
            // Two doses of a unique effect with EraseThis: the second is dropped, leaving one
            // icon.
            MoonlighterEffect.Create(poison, hero.gameObject);
            MoonlighterEffect.Create(poison, hero.gameObject);
            TestGame.Step();
            Assert.Equal(1, bar.rectStatusParent.childCount);
        }

        [Fact]
        public void SpeedEmergencyAmulet_EquippedAtFullHealth_AddsSpeedOnlyWhileHealthIsLow()
        {
            var a = Arena.Boot();
            var hero = a.Hero();
            ItemStack amulet = Amulet<SpeedEmergencyAmuletEffect>(a, x => { x.effectSpeedToAddPercent = 0.5f; x.percentHealthDownToApplyEffect = 0.25f; });
            float speed = a.Stats.speed.Value;

            hero.heroMerchantInventory.SetEquippedItemByType(amulet, HeroMerchantInventory.EquipmentSlot.Amulet1);
            // At full health the amulet changes nothing.
            Assert.Equal(speed, (float)a.Stats.speed.Value);
            // 20 health is under the 25 % threshold when the maximum is 100, which turns the bonus
            // on.
            a.Stats.currentHealth.Value = 20f;
            // The bonus is half of kBaseSpeed, checked to 3 decimals.
            Assert.Equal(speed + Constants.GetFloat("kBaseSpeed") * 0.5f, (float)a.Stats.speed.Value, 3);
            a.Stats.currentHealth.Value = a.Stats.currentHealth.maxValue;
            // Returning to full health takes the bonus away again.
            Assert.Equal(speed, (float)a.Stats.speed.Value, 3);
        }

        [Fact]
        public void AmuletModifiers_ChangeDamageDealtAndTaken()
        {
            var a = Arena.Boot();
            a.Dungeon(ItemMaster.Culture.Golem, 0);
            var hero = a.Hero();
            var inventory = hero.heroMerchantInventory;
            ItemStack sword = Item("Training Sword");
            inventory.SetEquippedItemByType(sword, HeroMerchantInventory.EquipmentSlot.Weapon1);
            inventory.SetEquippedItemByType(Amulet<ChargedAttackAmuletEffect>(a), HeroMerchantInventory.EquipmentSlot.Amulet1);

            // Dealt: a fully charged secondary attack makes the next normal hits stronger.
            Enemy enemy = a.Enemy("GolemWarrior");
            float health = enemy.enemyStats.CurrentHealth;
            // A full charge makes the next normal hits deal 20 % more.
            sword.Weapon.SecondaryAttackFullyCharged();
            enemy.DealDamageToEnemy(10f);
            // The 10 hit loses its defense share first, and the remaining damage is then
            // multiplied by 1.2.
            Assert.Equal(health - enemy.CalcHitDamage(10f, enemy.enemyStats.defense) * 1.2f, enemy.enemyStats.CurrentHealth, 3);
            sword.Weapon.SecondaryAttackFinished();
            // Waits for the hit flash to end so the next hit lands.
            AfterHit(enemy);
            health = enemy.enemyStats.CurrentHealth;
            enemy.DealDamageToEnemy(10f);
            Assert.Equal(health - enemy.CalcHitDamage(10f, enemy.enemyStats.defense), enemy.enemyStats.CurrentHealth, 3);

            // Taken: the life-drain amulet adds its share to each hit; the angel amulet adds nothing
            // until its revive.
            inventory.SetEquippedItemByType(Amulet<Moonlighter.DLC.WandererDungeon.LifeDrainAmuletEffect>(a, x => x.increasedDamagePercent = 50f), HeroMerchantInventory.EquipmentSlot.Amulet2);
            hero.DealDamageToPlayer(10f, "GolemSoldier");
            Assert.Equal(85f, (float)a.Stats.currentHealth.Value);
            // The angel amulet replaces the life-drain one in the same slot, so the next 10 hit
            // removes 10 and leaves 75.
            inventory.SetEquippedItemByType(Amulet<AngelAmuletEffect>(a), HeroMerchantInventory.EquipmentSlot.Amulet2);
            TestGame.Step(70); // past the invincibility window after a hit
            hero.DealDamageToPlayer(10f, "GolemSoldier");
            Assert.Equal(75f, (float)a.Stats.currentHealth.Value);
        }

        [Fact]
        public void TrickWeapon_StrengthScalesByFloor()
        {
            var a = Arena.Boot();
            a.Dungeon(ItemMaster.Culture.Wanderer, 0);
            a.Hero();
            var master = new TrickWeaponMaster { name = "Trick Sword", equipmentSlot = EquipmentItemMaster.EquipmentSlot.Weapon, weaponType = WeaponEquipmentMaster.WeaponType.ShortSword, stats = new StatsModificator { strength = 100 } };
            float[] perLevel = Constants.GetFloatArray("trickWeaponsPerLevelStrength");
            // The per-floor table gives 1.2 at floor 2.
            Assert.Equal(1.2f, perLevel[2]);
            foreach (int level in new[] { 0, 2 })
            {
                a.dungeon.SetDungeonAsNormal(ItemMaster.Culture.Wanderer, level);
                // A new stack is made for each floor, after that floor is set.
                ItemStack trick = ItemStack.Create(master, 1);
                Assert.NotNull(trick.TrickWeapon);
                // Floor 0 keeps 100 strength; floor 2 gives 100 × 1.2 = 120.
                Assert.Equal(level == 0 ? 100 : 120, trick.Equipment.GetEquipmentStats().modificator.strength);
            }
        }

        [Fact]
        public void PiercingTrickProjectile_CrossesAnEnemy_ThenCrashesOnAWall()
        {
            var a = Arena.Boot();
            a.Dungeon(ItemMaster.Culture.Wanderer, 0);
            var hero = a.Hero();
            var go = new GameObject("GhostSecondaryProjectile", typeof(Animator), typeof(Rigidbody2D), typeof(BoxCollider2D));
            var projectile = Wire(go.AddComponent<TrickWeaponProjectile>());
            projectile.InitializeProjectile(hero, HeroMerchantController.Direction.Right, false);
            projectile.goTroughEnemies = true;
            // One step lets the projectile start before it is set moving.
            TestGame.Step();
            projectile.StartMove();

            Enemy enemy = a.Enemy("GolemSoldier");
            float health = enemy.enemyStats.CurrentHealth;
            // The trigger damages the enemy, but with goTroughEnemies on the collider stays
            // enabled.
            go.SendMessage("OnTriggerEnter2D", enemy.gameObject.AddComponent<BoxCollider2D>());
            Assert.True(enemy.enemyStats.CurrentHealth < health);
            Assert.True(go.GetComponent<BoxCollider2D>().enabled, "it flies on past the enemy");

            var wall = new GameObject("Wall", typeof(BoxCollider2D));
            // The tag marks the wall as a level boundary, which the projectile crashes on.
            wall.tag = "LevelBoundary";
            projectile.OnCollisionEnter2D(Contact(wall.GetComponent<BoxCollider2D>()));
            Assert.False(go.GetComponent<BoxCollider2D>().enabled);
            // Gone after its crash time, long before its 1.5 s flight would end.
            TestGame.StepUntil(() => go == null, 30);
        }

        #endregion

        #region Rules

        /// <summary>
        /// Damage is hit − round(hit × defense / 100) with ties rounded to even, floored at 0; for
        /// example 25 with 30 defense holds off 7.5, rounded to 8, leaving 17.
        /// </summary>
        [Theory]
        [InlineData(40f, 25f, 30f)]   // a quarter of 40 is held off
        [InlineData(25f, 10f, 23f)]   // 2.5 rounds to the even 2
        [InlineData(25f, 30f, 17f)]   // 7.5 rounds to 8
        [InlineData(10f, 150f, 0f)]   // defense over 100 never heals
        public void HitDamage_DefenseHoldsOffARoundedShare(float hit, float defense, float damage)
        {
            // A new world with no booted game is enough, as the calculation uses only its two
            // arguments.
            TestGame.NewWorld();
            Assert.Equal(damage, new GameObject("Hero").AddComponent<HeroMerchant>().CalcHitDamage(hit, defense));
            // Hero and enemy must give the same result for the same hit and defense.
            Assert.Equal(damage, new GameObject("Enemy").AddComponent<Enemy>().CalcHitDamage(hit, defense));
        }

        [Fact]
        public void HeroDamage_ShieldThenAbsorptionThenHealth()
        {
            var a = Arena.Boot();
            a.Dungeon(ItemMaster.Culture.Golem, 0);
            var hero = a.Hero();
            // One shield point, which absorbs a whole hit regardless of its size.
            a.Stats.shield.maxValue = 1;
            a.Stats.shield.Value = 1;
            hero.SetAbsorption(15f);

            hero.DealDamageToPlayer(20f, "GolemSoldier");
            // The 20 hit is taken entirely by the shield, leaving the absorption at 15 and health
            // at 100.
            Assert.Equal(0f, (float)a.Stats.shield.Value);
            Assert.Equal(15f, (float)a.Stats.absorption.Value);
            Assert.Equal(100f, (float)a.Stats.currentHealth.Value);
            // 70 steps clear the invincibility window before the next hit.
            TestGame.Step(70);

            hero.DealDamageToPlayer(20f, "GolemSoldier");
            Assert.Equal(0f, (float)a.Stats.absorption.Value);
            // The absorption takes 15 of the 20 and health takes the remaining 5.
            Assert.Equal(95f, (float)a.Stats.currentHealth.Value);
            TestGame.Step(70);

            // Self damage skips defense and the invincibility window.
            a.Stats.defense.Value = 50f;
            hero.DealDamageToPlayer(10f, "Trick", HeroMerchant.DamageType.Self);
            hero.DealDamageToPlayer(10f, "Trick", HeroMerchant.DamageType.Self);
            // Two self hits of 10 each take the full 20 even with 50 defense; with defense each
            // would take only 5.
            Assert.Equal(75f, (float)a.Stats.currentHealth.Value);
        }

        [Fact]
        public void HealthBar_ShowsAShieldIconPerShieldPoint_WhenTwoAreLostInARow()
        {
            var a = Arena.Boot();
            a.Dungeon(ItemMaster.Culture.Golem, 0);
            WillHealthBar bar = HealthBar(HUDManager.Instance);
            TestGame.Step(); // its Start
            a.Hero();
            bar.Init();
            a.Stats.shield.maxValue = 3;
            a.Stats.shield.Value = 3;
            a.Stats.shield.Value = 2;
            // A second point is lost while the first lost icon is still playing its break.
            a.Stats.shield.Value = 1; // while the first lost icon still plays its break
            TestGame.Step(120);
            // After 120 steps the icons match the single shield point left.
            Assert.Equal(1, bar.rectShieldsParent.childCount);
        }

        [Fact]
        public void EnemyStatModificator_AddsOnceAndRemovesByKey()
        {
            var a = Arena.Boot();
            Enemy enemy = a.Enemy("GolemSoldier");
            EnemyStats stats = enemy.enemyStats;
            // 40 of 80 is half health.
            stats.CurrentHealth = 40f;
            var boost = new EnemyStatModificator { maxHealth = 80f, strength = 3f };
            Assert.True(stats.AddModificator("boost", boost));
            // A second add under the same key is refused.
            Assert.False(stats.AddModificator("boost", boost));
            Assert.Equal(160f, stats.maxHealth);
            // The maximum doubles from 80 to 160 and health keeps its half share, 40 becoming 80;
            // strength goes from 12 to 15.
            Assert.Equal(80f, stats.CurrentHealth); // the health share is kept
            Assert.Equal(15f, stats.strength);

            Assert.True(stats.RemoveModificator("boost"));
            // Removing twice: only the first removal succeeds.
            Assert.False(stats.RemoveModificator("boost"));
            Assert.Equal(80f, stats.maxHealth);
            Assert.Equal(12f, stats.strength);
            // Health is not scaled back down on removal, so 80 stays and is now full health.
            Assert.Equal(80f, stats.CurrentHealth);
        }

        [Fact]
        public void ChargedAttackAmulet_MultiplierGrowsWithTheHeldCharge()
        {
            var a = Arena.Boot();
            var hero = a.Hero();
            ItemStack sword = Item("Training Sword");
            hero.heroMerchantInventory.SetEquippedItemByType(Amulet<ChargedAttackAmuletEffect>(a), HeroMerchantInventory.EquipmentSlot.Amulet1);
            var effect = MoonlighterEffectRegistry.GetEffect<ChargedAttackAmuletEffect>();

            // Before any charge the amulet adds nothing.
            Assert.Equal(0f, effect.GetPlayerExtraDamageValue(10f, Enemy.EnemyDamageReceivedType.Normal));
            sword.Weapon.SecondaryAttackFullyCharged();
            // Right after the full charge the bonus is 20 % of 10; damage from an effect gets
            // none.
            Assert.Equal(2f, effect.GetPlayerExtraDamageValue(10f, Enemy.EnemyDamageReceivedType.Normal), 3);
            Assert.Equal(0f, effect.GetPlayerExtraDamageValue(10f, Enemy.EnemyDamageReceivedType.Effect));
            TestGame.Step(130);
            // After 130 more steps the bonus has grown to 50 %, and after 60 more it reaches 100
            // %.
            Assert.Equal(5f, effect.GetPlayerExtraDamageValue(10f, Enemy.EnemyDamageReceivedType.Normal), 3);
            TestGame.Step(60);
            Assert.Equal(10f, effect.GetPlayerExtraDamageValue(10f, Enemy.EnemyDamageReceivedType.Normal), 3);
            sword.Weapon.SecondaryAttackFinished();
            // Finishing the secondary attack drops the bonus back to 0.
            Assert.Equal(0f, effect.GetPlayerExtraDamageValue(10f, Enemy.EnemyDamageReceivedType.Normal));
        }

        #endregion
    }
}
