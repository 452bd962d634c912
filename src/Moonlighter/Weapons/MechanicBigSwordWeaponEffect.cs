/*
 * Turns the main attack of the trick weapon into a chaining electric strike that costs health.
 * Start creates two lightning beam objects and sets the chain range to two tiles. On apply, the
 * weapon gains the ElectrifiedEffect combat effect and two static events are subscribed.
 * AttackUsed charges health and boosts animator speed until a timed reset. OnMainAttackHitEvent
 * electrifies the struck object and the nearest other room enemy within range, and draws a beam
 * between them. On the final combo hit, the chain extends one more enemy. DisableEffect cancels
 * the reset, restores speeds and destroys both beams.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Moonlighter.Weapons
{
    public class MechanicBigSwordWeaponEffect : TrickWeaponEffect
    {
        [Range(0f, 100f)] public float percentHealthDownToDamage;
        [Range(0f, 100f)] public float percentSpeedToAdd;
        [Range(0f, 1f)] public float electricDamagePercentOfAttack;

        public GameObject lightningEffectPrefab;
        /// <summary>
        /// Two separate beams let the final combo hit show both chain links at once; each is shown
        /// for 0.3 seconds per use.
        /// </summary>
        private LightningBeamMesh lightningEffect;
        private GameObject lightningEffectGO;

        private LightningBeamMesh secondLightningEffect;
        private GameObject secondLightningEffectGO;
        HeroMerchant heroMerchant;
        private TrickWeapon trickWeapon;
        Tween damageCall;
        private float electricRadius = 40f;
        /// <summary>
        /// Maximum length of one chain link, set in Start to twice the tileSize constant, e.g.
        /// tileSize 16 gives 32.
        /// </summary>
        private float distanceToFindEnemiesInRoom;
        void Start()
        {
            heroMerchant = HeroMerchant.Instance;
            // Both beams are parented to this object's parent, not to this object.
            lightningEffectGO = UnityEngine.Object.Instantiate(lightningEffectPrefab, this.transform.parent);
            lightningEffect = lightningEffectGO.GetComponent<LightningBeamMesh>();

            secondLightningEffectGO = UnityEngine.Object.Instantiate(lightningEffectPrefab, this.transform.parent);
            secondLightningEffect = secondLightningEffectGO.GetComponent<LightningBeamMesh>();
            distanceToFindEnemiesInRoom = Constants.GetFloat("tileSize") * 2;
        }

        protected override void ApplyToHeroMerchant(HeroMerchant merchant)
        {
            heroMerchant = merchant;
            // Must be set before the calls below, which dereference it; the cast gives null when
            // the equipped weapon is not a TrickWeapon.
            this.trickWeapon = heroMerchant.heroMerchantController.currentEquippedWeapon as TrickWeapon;
            

            //We suscribe to the attack event
            //We suscribe to the attack event
            //We suscribe to the attack event
            Weapon.OnMainAttackUsed += AttackUsed;
            Weapon.OnMainAttackHitEvent += OnMainAttackHitEvent;

            //We add electrified originally.
            trickWeapon.AddCombatEffectFromEnchantment(PrefabRegister.Instance.GetPrefabByName("ElectrifiedEffect").
                GetComponent<MoonlighterEffect>());

            // Runs after the weapon has gained the electrified combat effect.
            EnableEffect();

            base.ApplyToHeroMerchant(merchant);
        }

        protected override void RemoveFromHeroMerchant()
        {
            DisableEffect();

            // Takes back the combat effect added on apply.
            trickWeapon.RemoveCombatEffectFromEnchantment();

            Weapon.OnMainAttackUsed -= AttackUsed;
            Weapon.OnMainAttackHitEvent -= OnMainAttackHitEvent;

            base.RemoveFromHeroMerchant();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override void Destroy()
        {
            DisableEffect();

            base.Destroy();
        }

        /// <summary>
        /// Health is charged only for the trick weapon's main attack.
        /// </summary>
        public void AttackUsed(Weapon weapon)
        {
            // For example, max health 120 at 5 percent costs 6, and percentSpeedToAdd 25 sets the
            // character, armor and weapon animators to 1.25.
            if (weapon is TrickWeapon && weapon == trickWeapon)
            {
                //Damage player
                heroMerchant.DealDamageToPlayer(((int)heroMerchant.heroMerchantStats.currentHealth.maxValue * percentHealthDownToDamage / 100)
                    , $"Effect", HeroMerchant.DamageType.Self);

                //Increase animation speeds
                heroMerchant.heroMerchantController.characterAnimator.speed =
                    1f + percentSpeedToAdd / 100f;

                //Increase equipment animation speeds
                heroMerchant.heroMerchantController.SetArmorAnimatorSpeed(1f + percentSpeedToAdd / 100f);
                heroMerchant.heroMerchantController.SetWeaponAnimatorSpeed(1f + percentSpeedToAdd / 100f);

                // Rescheduling on each attack keeps the boost until one clip length after the
                // latest attack; the length is of the clip playing on layer 0 at this moment.
                damageCall.Kill();
                damageCall = DOVirtual.DelayedCall(
                    heroMerchant.heroMerchantController.characterAnimator.GetCurrentAnimatorClipInfo(0)[0].clip.length,
                    AttackEnded, false);
            }
        }

        private void AttackEnded()
        {
            // Speeds go back to this constant rather than to a saved value.
            float animatorDefaultSpeed = Constants.GetFloat("enemyAnimatorDefaultSpeed");
            heroMerchant.heroMerchantController.characterAnimator.speed = animatorDefaultSpeed;
            heroMerchant.heroMerchantController.characterAnimator.speed = animatorDefaultSpeed;
            heroMerchant.heroMerchantController.SetArmorAnimatorSpeed(animatorDefaultSpeed);
            heroMerchant.heroMerchantController.SetWeaponAnimatorSpeed(animatorDefaultSpeed);
        }

        private void EnableEffect()
        {
        }

        /// <summary>
        /// We use to find the enemy who the effect has hit.
        /// </summary>
        /// <param name="weapon"></param>
        /// <param name="hitGameobject"></param>
        public void OnMainAttackHitEvent(Weapon weapon, GameObject hitGameobject)
        {
            // Hits made by any other weapon are ignored.
            if (weapon != trickWeapon)
            {
                return;
            }
            MoonlighterEffect effectInstantiated;
            DamageOverTimeEffect damageOverTime;

            // The struck object is electrified whatever its tag, before the chain checks below.
            effectInstantiated = MoonlighterEffect.Create(PrefabRegister.Instance.GetPrefabByName("ElectrifiedEffect").
                GetComponent<MoonlighterEffect>(), hitGameobject, heroMerchant.heroMerchantStats);

            damageOverTime = effectInstantiated as DamageOverTimeEffect;
            // damagePerTick takes the 0 to 1 fraction as set, and only when the created effect is
            // a DamageOverTimeEffect.
            if (damageOverTime != null)
            {
                //Provisional system to add damageValue
                //Depending of the enchantment, we change the damagePerTick 
                damageOverTime.damagePerTick = electricDamagePercentOfAttack;
            }

            // Enemy bodies tagged HardEnemy or SoftEnemy are used directly, while an
            // EnemyDamageReceiver is resolved to its enemy through gameObjectToAdvise. The chain
            // runs only when both the struck enemy and a neighbor within range are found.
            if (hitGameobject.gameObject.CompareTag("HardEnemy") || hitGameobject.gameObject.CompareTag("SoftEnemy"))
            {
                Enemy enemyToTrick = hitGameobject.GetComponent<Enemy>();
                Enemy closestEnemyToTrickedEnemy = FindClosestEnemyToEnemy(hitGameobject);

                if (enemyToTrick && closestEnemyToTrickedEnemy)
                {
                    //First effect: We set electrified to the enemy hitted by Mechanic Big Sword
                    effectInstantiated = MoonlighterEffect.Create(PrefabRegister.Instance.GetPrefabByName("ElectrifiedEffect").
                        GetComponent<MoonlighterEffect>(), closestEnemyToTrickedEnemy.gameObject, heroMerchant.heroMerchantStats);

                    damageOverTime = effectInstantiated as DamageOverTimeEffect;
                    if (damageOverTime != null)
                    {
                        //Provisional system to add damageValue
                        //Depending of the enchantment, we change the damagePerTick 
                        damageOverTime.damagePerTick = electricDamagePercentOfAttack;
                    }

                    CreateTrickEffect(enemyToTrick, closestEnemyToTrickedEnemy);
                }
            }
            else if (hitGameobject.CompareTag("EnemyDamageReceiver"))
            {
                EnemyDamageReceiver enemyDamageRe = hitGameobject.GetComponent<EnemyDamageReceiver>();
                // The neighbor search runs only when the receiver component exists, so a missing
                // component skips the chain.
                Enemy closestEnemyToTrickedEnemy = enemyDamageRe ? FindClosestEnemyToEnemy(enemyDamageRe.gameObjectToAdvise.enemy.gameObject) : null;
                if (enemyDamageRe && closestEnemyToTrickedEnemy)
                {
                    //First effect: We set electrified to the enemy hitted by Mechanic Big Sword
                    effectInstantiated = MoonlighterEffect.Create(PrefabRegister.Instance.GetPrefabByName("ElectrifiedEffect").
                        GetComponent<MoonlighterEffect>(), closestEnemyToTrickedEnemy.gameObject, heroMerchant.heroMerchantStats);

                    damageOverTime = effectInstantiated as DamageOverTimeEffect;
                    if (damageOverTime != null)
                    {
                        //Provisional system to add damageValue
                        //Depending of the enchantment, we change the damagePerTick 
                        damageOverTime.damagePerTick = electricDamagePercentOfAttack;
                    }

                    CreateTrickEffect(enemyDamageRe.gameObjectToAdvise.enemy, closestEnemyToTrickedEnemy);
                }
            }

            
           
        }

        /// <summary>
        /// Both enemies must be non-null, as the callers check. The first beam is drawn from the
        /// struck enemy to its neighbor and hidden after 0.3 seconds of unscaled time.
        /// </summary>
        private void CreateTrickEffect(Enemy hittedEnemy, Enemy closestEnemyToHitted)
        {
            //Second effect: We look for the closer enemy to the hitted one, and we apply the Venom effect instantiating the projectile.

            lightningEffect.isEnabled = true;
            lightningEffect.Begin.transform.position = hittedEnemy.transform.position ;
            lightningEffect.End.transform.position = closestEnemyToHitted.transform.position ;

            DOVirtual.DelayedCall(.3f, () =>
            {
                lightningEffect.isEnabled = false;
            }, true);

            // On the final combo hit the chain goes one link further from the neighbor. The search
            // excludes only its own argument, so this link can lead back to the enemy struck
            // first.
            if (HeroMerchant.Instance.heroMerchantController.comboCounter == HeroMerchant.Instance.heroMerchantController.maxComboCounter)
            {
                Enemy lastclosestEnemyToTrickedEnemy = FindClosestEnemyToEnemy(closestEnemyToHitted.gameObject);
                if(lastclosestEnemyToTrickedEnemy != null)
                {
                    secondLightningEffect.isEnabled = true;
                    secondLightningEffect.Begin.transform.position = closestEnemyToHitted.transform.position;
                    secondLightningEffect.End.transform.position = lastclosestEnemyToTrickedEnemy.transform.position;

                    DOVirtual.DelayedCall(.3f, () =>
                    {
                        secondLightningEffect.isEnabled = false;
                    }, true);

                    MoonlighterEffect effectInstantiated;
                    DamageOverTimeEffect damageOverTime;

                    // The third enemy gets the same electrified effect and tick fraction as the
                    // first two.
                    effectInstantiated = MoonlighterEffect.Create(PrefabRegister.Instance.GetPrefabByName("ElectrifiedEffect").
                        GetComponent<MoonlighterEffect>(), lastclosestEnemyToTrickedEnemy.gameObject, heroMerchant.heroMerchantStats);

                    damageOverTime = effectInstantiated as DamageOverTimeEffect;
                    if (damageOverTime != null)
                    {
                        //Provisional system to add damageValue
                        //Depending of the enchantment, we change the damagePerTick 
                        damageOverTime.damagePerTick = electricDamagePercentOfAttack;
                    }
                }
            }
          
        }

        /// <summary>
        /// When run as a coroutine, turns the ray on one frame after starting.
        /// </summary>
        private IEnumerator CO_EnableRay(LightningBeamMesh ray)
        {
            yield return null;
            ray.isEnabled = true;
        }

        /// <summary>
        /// Scans the current room's enemies for the nearest one within distanceToFindEnemiesInRoom,
        /// skipping the Enemy on the given object. It returns null when the list is null or nothing
        /// qualifies. The comparison is strict, so ties keep the first one found. E.g. with a
        /// 32-unit range and neighbors at 20 and 40 units, the one at 20 is returned.
        /// </summary>
        public Enemy FindClosestEnemyToEnemy(GameObject enemy)
        {
            Enemy enemyReference = enemy.GetComponent<Enemy>();

            List<Enemy> enemies = DungeonManager.Instance.currentDungeonRoom.roomEnemies;
            Enemy closestEnemy = null;
            float distance = Mathf.Infinity;
            if (enemies != null)
            {
                foreach (var enemyFound in enemies)
                {
                    float newDistance = Vector2.Distance(enemy.transform.position, enemyFound.transform.position);
                    if (newDistance < distance && enemyFound != enemyReference && newDistance <= distanceToFindEnemiesInRoom)
                    {
                        distance = newDistance;
                        closestEnemy = enemyFound;
                    }
                }
            }
            return closestEnemy;
        }

        /// <summary>
        /// Besides cancelling the reset and restoring speeds, this destroys the beam objects
        /// created in Start.
        /// </summary>
        private void DisableEffect()
        {
            damageCall.Kill();
            AttackEnded();

            //We destroy the avisual
            GameObject.Destroy(lightningEffectGO);
            GameObject.Destroy(secondLightningEffectGO);
        }
    }
}
