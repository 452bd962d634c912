/*
 * Gives the trick weapon captured at apply time poison and a moving gas cloud on each main attack,
 * at a health cost. On apply, the weapon gains the VenomEffect combat effect and AttackUsed is
 * subscribed. Each matching attack schedules self-damage 0.12 seconds later, along with a gas area
 * placed ahead of the hero and sent in the facing direction. The gas lasts longer on the final
 * combo hit. DisableEffect cancels the latest pending call, unsubscribes and removes the combat
 * effect.
 */
using DG.Tweening;
using UnityEngine;

namespace Moonlighter.Weapons
{
    public class ParasiteSpearWeaponEffect : TrickWeaponEffect
    {
        [Range(0f, 100f)] public float percentHealthDownToDamage;
        [Range(0f, 1f)] public float poisonDamagePercentOfAttack;
        public float normalComboHitGasTimeLifetime;
        public float finalComboHitGasTimeLifetime;
        public float gasAreaVelocityMovement;

        public GameObject gasAreaAttackPrefab;
        HeroMerchant heroMerchant;
        private TrickWeapon trickWeapon;
        Tween damageCall;
        void Start()
        {
            heroMerchant = HeroMerchant.Instance;
        }

        protected override void ApplyToHeroMerchant(HeroMerchant merchant)
        {
            heroMerchant = merchant;
            this.trickWeapon = heroMerchant.heroMerchantController.currentEquippedWeapon as TrickWeapon;
            EnableEffect();
            Weapon.OnMainAttackUsed += AttackUsed;
            // Removed again in DisableEffect.
            trickWeapon.AddCombatEffectFromEnchantment(PrefabRegister.Instance.GetPrefabByName("VenomEffect").
                GetComponent<MoonlighterEffect>());
            base.ApplyToHeroMerchant(merchant);
        }

        protected override void RemoveFromHeroMerchant()
        {
            DisableEffect();

            base.RemoveFromHeroMerchant();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public void AttackUsed(Weapon weapon)
        {
            if (weapon is TrickWeapon && weapon == trickWeapon)
            {
                // Only the latest call is held, so DisableEffect cancels only that one; the delay
                // follows time scale.
                damageCall = DOVirtual.DelayedCall(0.12f, ApplyPercentualDamageToPlayerAndCreateGas, false);
            }
        }

        public override void Destroy()
        {
            DisableEffect();

            base.Destroy();
        }

        private void ApplyPercentualDamageToPlayerAndCreateGas()
        {
            // Costs ((int)maxHealth) * percent / 100, e.g. max 90 at 10 percent costs 9.
            heroMerchant.DealDamageToPlayer(((int)heroMerchant.heroMerchantStats.currentHealth.maxValue * percentHealthDownToDamage / 100),
    $"Effect", HeroMerchant.DamageType.Self);

            //CreateGasAttack
            bool isMaxComboCounter = HeroMerchant.Instance.heroMerchantController.comboCounter == HeroMerchant.Instance.heroMerchantController.maxComboCounter;

            // Gas spawns 50 units to the side and 5 down for Left or Right, or 55 units up or down
            // for Back or Front, and moves that way; e.g. facing Right from (100, 0) spawns it at
            // (150, -5) moving right. Any other direction spawns no gas, although the self-damage
            // has already been dealt.
            Vector3 posToInstantiate = heroMerchant.transform.position;
            switch (heroMerchant.heroMerchantController.heroDirection)
            {
                case HeroMerchantController.Direction.Left:
                    posToInstantiate += new Vector3(-50f, -5f);
                    InstantiateGasEffect(posToInstantiate, isMaxComboCounter, Vector3.left);
                    break;
                case HeroMerchantController.Direction.Right:
                    posToInstantiate += new Vector3(50f, -5f);
                    InstantiateGasEffect(posToInstantiate, isMaxComboCounter, Vector3.right);
                    break;
                case HeroMerchantController.Direction.Back:
                    posToInstantiate += new Vector3(0f, 55f);
                    InstantiateGasEffect(posToInstantiate, isMaxComboCounter, Vector3.up);
                    break;
                case HeroMerchantController.Direction.Front:
                    posToInstantiate += new Vector3(0f, -55f);
                    InstantiateGasEffect(posToInstantiate, isMaxComboCounter, Vector3.down);
                    break;
            }
        }

        public void InstantiateGasEffect(Vector3 pos, bool isMaxComboCounter, Vector3 directionToGas)
        {
            GameObject gasAttackEffect;
            // The final combo hit uses finalComboHitGasTimeLifetime; every other hit uses
            // normalComboHitGasTimeLifetime.
            float timeLifetime = isMaxComboCounter ? finalComboHitGasTimeLifetime : normalComboHitGasTimeLifetime;

            // We instantiate the gas effect.
            gasAttackEffect = UnityEngine.GameObject.Instantiate(gasAreaAttackPrefab, pos, Quaternion.identity);
            // The prefab must have a TrickGasAreaEffect; it is given the poison fraction, the
            // chosen lifetime, 0.1, the direction and the move speed.
            TrickGasAreaEffect gasAreaEffect = gasAttackEffect.GetComponent<TrickGasAreaEffect>();
            gasAreaEffect.Init(poisonDamagePercentOfAttack, timeLifetime, 0.1f, directionToGas, gasAreaVelocityMovement);
            // Parenting the cloud to this object means it is destroyed along with this effect.
            gasAttackEffect.transform.parent = this.transform;
           
        }

        private void EnableEffect()
        {

        }

        /// <summary>
        /// Shared by removal and Destroy; the combat effect removal dereferences trickWeapon, which
        /// is set on apply.
        /// </summary>
        private void DisableEffect()
        {
            damageCall.Kill();
            Weapon.OnMainAttackUsed -= AttackUsed;

            trickWeapon.RemoveCombatEffectFromEnchantment();
        }
    }
}
