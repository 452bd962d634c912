/*
 * Extends the base weapon with a toggleable trick mode and bow projectile launching. Init must run
 * first: it loads the trick effect and arrow prefab, adjusts strength by dungeon type and level,
 * and hooks the enchantment and exit-to-menu callbacks. Each secondary attack flips trick mode,
 * creates or destroys an effect on the hero, raises a static event and swaps animator clips
 * between the enabled and disabled sets. Projectile methods spawn arrows from the hero position
 * and direction last stored by StoreCurrentHeroDirectionAndPositionToShoot, and secondary hits
 * deal strength-scaled damage. Unequipping or leaving to the main menu tears down any active trick
 * effect.
 */
using System;
using System.Linq;
using EvsaLin;
using EvsaLin.Languages.I2;
using Moonlighter;
using Moonlighter.DungeonGeneration;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Moonlighter.Weapons
{
    public class TrickWeapon : Weapon
    {
        /// <summary>
        /// Static, so subscribers hear activations from every trick weapon instance.
        /// </summary>
        public static event Action OnTrickEffectActivated;
        public static event Action OnTrickEffectDeactivated;

        private bool _isMainAttackActive = false;
        
        //--------- TRICK STUFF
        [HideInInspector]
        public bool _isTrickEffectActive = false;
        /// <summary>
        /// Component resolved from a prefab in Init; it stays null when the master names no effect,
        /// and then secondary attacks leave trick mode unchanged.
        /// </summary>
        private MoonlighterEffect _trickEffect;
        //--------- TRICK STUFF END

        public TrickWeaponMaster trickWeaponMaster;
        
        private float currentSecondaryAttackCollidedTime;
        private EnchantedParticlesHelper _enchantedParticlesHelper;

        public TrickAnimationCollection trickAnimationCollection;

        public string nameSufix;

        /// <summary>
        /// Live instance created on the hero while trick mode is on and null otherwise; every
        /// teardown path checks it before destroying.
        /// </summary>
        private MoonlighterEffect appliedTrickEffect;

        public MoonlighterEffect TrickEffect
        {
            get
            {
                return _trickEffect;
            }
        }

        public void Init(TrickWeaponMaster master)
        {
            base.Init(master);
            trickWeaponMaster = master;

            if (!string.IsNullOrEmpty(master.trickEffect))
            {
                _trickEffect = PrefabRegister.Instance.GetPrefabByName(master.trickEffect)
                    .GetComponent<MoonlighterEffect>();
            }

            currentSecondaryAttackCollidedTime = Constants.GetFloat("attackTickTime");

            // Removing the handler before adding it keeps a repeated Init from registering
            // OnEnchanted twice.
            equipment.onEquipmentEnchanted -= OnEnchanted;
            equipment.onEquipmentEnchanted += OnEnchanted;
            if (master.weaponType == WeaponEquipmentMaster.WeaponType.Bow)
            {
                if (!string.IsNullOrEmpty(trickWeaponMaster.arrowPrefabName))
                {
                    // Looks in the item database first and falls back to the prefab register only
                    // when that lookup yields null.
                    _attackArrowPrefab = ItemDatabase.GetPrefab(trickWeaponMaster.arrowPrefabName);
                    if (_attackArrowPrefab == null)
                    {
                        _attackArrowPrefab = PrefabRegister.Instance.GetPrefabByName(trickWeaponMaster.arrowPrefabName);
                    }
                }
            }

            if (equipment.InGameArt)
            {
                trickAnimationCollection = equipment.InGameArt.GetComponent<TrickAnimationCollection>();
            }
            
            DungeonManager instance = DungeonManager.Instance;
            if(instance)
            {
                if (instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate)
                {
                    var dungeonLevel = instance.intermediateInfo.dungeonLevel;
                    var indexCulture = (int) instance.intermediateInfo.intermediateCulture;

                    // The table is indexed by dungeon level, then culture, and the modifier
                    // subtracts the share above the table value. For example, strength 100 with
                    // 0.8 gives -(int)(100 × 0.2) = -20.
                    var variationStrength = Constants.GetFloat2DArray("trickWeaponsAutoScaleStrength");

                    EquipmentStats stats = equipment.GetEquipmentStats();
                    var strength = trickWeaponMaster.stats.strength;
                    
                    stats.AddModificator(new StatsModificator
                    {
                        strength = -(int) (strength * (1f - variationStrength[dungeonLevel][indexCulture]))
                    });
                }
                else
                {
                    float[] trickWeaponsPerLevelStrength = Constants.GetFloatArray("trickWeaponsPerLevelStrength");
                    var dungeonLevelForWanderer = instance.level;
                    EquipmentStats stats = equipment.GetEquipmentStats();
                    var strength = trickWeaponMaster.stats.strength;
                    // Adds the part of the per-level factor above 1. For example, strength 100
                    // with factor 1.5 gives +50, while a factor below 1 lowers strength.
                    stats.AddModificator(new StatsModificator
                    {
                        strength = (int) (strength * (trickWeaponsPerLevelStrength[dungeonLevelForWanderer] - 1f))
                    });
                    
                    // The level is zero-based here, so level 0 reads the WEAPON_LEVEL_1 key.
                    nameSufix = Localization.Get($"WANDERER_DLC/WEAPON_LEVEL_{instance.level + 1}");
                }
            }

            // Paired with the unsubscription at the end of Unload.
            GameManager.Instance.OnExitToMainMenu += Unload;
            // Applies the clip set that matches the current trick state, which is the disabled set
            // right after Init.
            RefreshOverrideAnimations();
        }

        public override void UseMainAttack()
        {
            base.UseMainAttack();
        }

        public override void UseSecondaryAttack()
        {
            base.UseSecondaryAttack();

            Debug.Log("Using secondary attack from Trick Weapon. Effect active: " + _isTrickEffectActive);
            if (_trickEffect != null)
            {
                // Each call flips the mode, so consecutive secondary attacks alternate between
                // creating and destroying the hero effect.
                _isTrickEffectActive = !_isTrickEffectActive;
 
                if (_isTrickEffectActive)
                {
                    appliedTrickEffect = MoonlighterEffect.Create(_trickEffect, HeroMerchant.Instance.gameObject);
                    OnTrickEffectActivated?.Invoke();
                }
                else
                {
                    appliedTrickEffect.Destroy();
                    appliedTrickEffect = null;
                    OnTrickEffectDeactivated?.Invoke();
                }
                
                // Runs after the flip so the animator receives the set for the new state.
                RefreshOverrideAnimations();
            }
        }

        /// <summary>
        /// Swaps animator override clips to match the trick state. It does nothing when the
        /// equipment art has no TrickAnimationCollection.
        /// </summary>
        private void RefreshOverrideAnimations()
        {
            if (trickAnimationCollection)
            {
                AnimationCollectionData data = _isTrickEffectActive ? trickAnimationCollection.enabledAnimations : trickAnimationCollection.disableddAnimations;
                var overrider = equipment.Animator.runtimeAnimatorController as AnimatorOverrideController;
                // The animator is disabled and the sprites are cleared while clips are replaced,
                // then the animator is re-enabled so playback resumes on the new clips.
                equipment.Animator.enabled = false;
            
                foreach (var spriteRenderers in equipment.InGameArt.GetComponentsInChildren<SpriteRenderer>())
                {
                    spriteRenderers.sprite = null;
                }
            
                for (int i = 0; i < data.animations.Length; i++)
                {
                    // Override keys are the clip names with "Trick" removed; for example, a clip
                    // named TrickAttack fills the Attack slot.
                    overrider[data.animations[i].name.Replace("Trick", string.Empty)] = data.animations[i];
                }
            
                equipment.Animator.enabled = true;
            }
        }

        public override void OnUnequipped()
        {
            base.OnUnequipped();

            // Only a live effect triggers cleanup. Cleanup also resets the flag, raises the
            // deactivation event and tells the hero controller to disable trick visuals.
            if (appliedTrickEffect != null)
            {
                appliedTrickEffect.Destroy();
                appliedTrickEffect = null;
                _isTrickEffectActive = false;
                OnTrickEffectDeactivated?.Invoke();

                HeroMerchant.Instance.heroMerchantController.DisableTrickWeaponEffect();
            }
        }
        
        
        public void OnEnchanted()
        {
            _isEnchanted = true;
        }
        
        /// <summary>
        /// Stores the aim first because CreateAndLaunchProjectile reads the stored direction and
        /// position.
        /// </summary>
        public void ShootMainAttackArrow()
        {
            StoreCurrentHeroDirectionAndPositionToShoot();
            GameObject instantiatedProjectile = CreateAndLaunchMainAttackProjectile();
            instantiatedProjectile.GetComponent<WeaponCollisionDetection>().SetWeapon(GetComponent<Weapon>());
        }
        public void StoreCurrentHeroDirectionAndPositionToShoot()
        {
            originalHeroDirection = HeroMerchant.Instance.heroMerchantController.heroDirection;
            originalHeroPosition = HeroMerchant.Instance.transform.position;
        }
        /// <summary>
        /// Spawns the arrow at an offset that depends on the stored direction. It initialises the
        /// arrow as a secondary shot when isMainAttack is false, then starts its move over
        /// timeToReachDestiny.
        /// </summary>
        public GameObject CreateAndLaunchProjectile(GameObject arrowAttackPrefab, float timeToReachDestiny = 1f,
            bool isMainAttack = true)
        {
            GameObject instantiatedProjectile;

            // Integer Random.Range excludes its max, so the jitter runs from -6 to 5 units across
            // the firing direction.
            var weaponOffset = Random.Range(-6, 6);
            switch (originalHeroDirection)
            {
                case HeroMerchantController.Direction.Right:
                    instantiatedProjectile = Instantiate(arrowAttackPrefab,
                        originalHeroPosition + new Vector3(10, weaponOffset),
                        Quaternion.identity);
                    break;
                case HeroMerchantController.Direction.Left:
                    instantiatedProjectile = Instantiate(arrowAttackPrefab,
                        originalHeroPosition + new Vector3(-10, weaponOffset),
                        Quaternion.identity);
                    break;
                case HeroMerchantController.Direction.Front:
                    instantiatedProjectile = Instantiate(arrowAttackPrefab,
                        originalHeroPosition + new Vector3(weaponOffset, -10),
                        Quaternion.identity);
                    break;
                // Back shots spawn 25 units up, while the other directions use 10 units.
                case HeroMerchantController.Direction.Back:
                    instantiatedProjectile = Instantiate(arrowAttackPrefab,
                        originalHeroPosition + new Vector3(weaponOffset, 25),
                        Quaternion.identity);
                    break;
                default:
                    // Any other direction spawns at the stored hero position with no jitter.
                    instantiatedProjectile = Instantiate(arrowAttackPrefab, originalHeroPosition,
                        Quaternion.identity);
                    break;
            }

            BowArrow bowArrow = instantiatedProjectile.GetComponent<BowArrow>();
            bowArrow.InitializeProjectile(HeroMerchant.Instance, originalHeroDirection, !isMainAttack);

            if (isMainAttack)
            {
                var particleSystem = bowArrow.GetComponentInChildren<ParticleSystem>();
                if(particleSystem)
                {
                    var em = particleSystem.emission;
                    var minMaxCurve = em.rateOverDistance;
                    // Main-attack trails emit at a tenth of the prefab's rate over distance; for
                    // example, 20 becomes 2.
                    minMaxCurve.constant = minMaxCurve.constant * 0.1f;
                    em.rateOverDistance = minMaxCurve;
                }
            }
            
            var bowArrowTransform = bowArrow.transform;
            var bowArrowParticleSystem = bowArrow.GetComponent<ParticleSystem>();

            // Adds enchanted particles once, as a child of the arrow. This happens only when the
            // weapon was enchanted and the arrow root has its own particle system.
            if (_isEnchanted && bowArrowParticleSystem && bowArrowTransform &&
                bowArrowTransform.GetComponentInChildren<EnchantedParticlesHelper>() == null)
            {
                var enchantedParticles = Instantiate(
                    Resources.Load<GameObject>("WeaponEffects/EnchantedWeaponParticles"), bowArrowTransform);

                enchantedParticles.GetComponent<EnchantedParticlesHelper>()
                    .Initialize(bowArrowParticleSystem, equipment.enchantmentLevel);
            }

            // Copies the weapon's local scale onto the arrow before it starts moving.
            instantiatedProjectile.transform.localScale = transform.localScale;
            instantiatedProjectile.GetComponent<HeroMerchantProjectile>().StartMove(timeToReachDestiny);

            return instantiatedProjectile;
        }

        public GameObject CreateAndLaunchMainAttackProjectile()
        {
            return CreateAndLaunchProjectile(_attackArrowPrefab, 1f);
        }
        public GameObject CreateAndLaunchSecondaryAttackProjectile()
        {
            // Uses the same arrow prefab as the main attack; only the secondary initialisation and
            // attack type differ. It reads the last stored aim without storing a new one.
            GameObject instantiatedProjectile = CreateAndLaunchProjectile(_attackArrowPrefab, 1f, false);
            instantiatedProjectile.GetComponent<BowArrow>()
                .SetArrowAttackType(WeaponCollisionDetection.WeaponAttackType.SECONDARYATTACK);

            return instantiatedProjectile;
        }
        
        /// <summary>
        /// Tagged enemies take damage directly, and damage receivers forward the hit to their
        /// gameObjectToAdvise. Objects with other tags are ignored.
        /// </summary>
        public override void OnSecondaryAttackHit(GameObject other)
        {
            if (other.CompareTag("HardEnemy") || other.CompareTag("SoftEnemy"))
            {
                DealSecondaryAttackDamage(other);
            }
            else if (other.CompareTag("EnemyDamageReceiver"))
            {
                EnemyDamageReceiver edr = other.GetComponent<EnemyDamageReceiver>();
                if (edr)
                {
                    DealSecondaryAttackDamage(edr.gameObjectToAdvise.gameObject);
                }
            }
        }
        
        protected void DealSecondaryAttackDamage(GameObject other)
        {
            // An active EnergyFluxAmuletEffect forces the multiplier to 1. Damage is hero strength
            // times the multiplier; for example, 40 × 1.5 = 60.
            var damageMultiplier = bowMaster.secondaryAttackDamageMultiplier;

            if (MoonlighterEffectRegistry.GetEffect<EnergyFluxAmuletEffect>() != null)
            {
                damageMultiplier = 1f;
            }

            other.GetComponent<Enemy>().DealDamageToEnemy(HeroMerchant.Instance.heroMerchantStats.strength.Value * damageMultiplier, null, Enemy.EnemyDamageReceivedType.Normal);
        }
        
        /// <summary>
        /// Runs on exit to the main menu. It repeats the OnUnequipped cleanup, then unsubscribes
        /// itself.
        /// </summary>
        void Unload()
        {
            if (appliedTrickEffect != null)
            {
                appliedTrickEffect.Destroy();
                appliedTrickEffect = null;
                _isTrickEffectActive = false;
                OnTrickEffectDeactivated?.Invoke();

                HeroMerchant.Instance.heroMerchantController.DisableTrickWeaponEffect();
            }
            GameManager.Instance.OnExitToMainMenu -= Unload;
        }
        
        public BowWeaponMaster bowMaster;
        [HideInInspector] public GameObject _attackArrowPrefab;
        private HeroMerchantController.Direction originalHeroDirection;
        private Vector3 originalHeroPosition;
        /// <summary>
        /// Set by OnEnchanted; it gates adding enchanted particles to spawned arrows.
        /// </summary>
        private bool _isEnchanted = false;

    }
}
