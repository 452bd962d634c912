/*
 * Damages enemies that the hero's collider overlaps while an ability is in use. The ability start
 * and end events toggle _isActive and clear the hit list. While active, Update queries overlaps
 * every frame and damages each collider's Enemy at most once per ability use.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

namespace Moonlighter.DLC.WandererDungeon
{
    public class SpikedRollAmuletEffect : AmuletMoonlighterEffect
    {
        private bool _isActive = false;
        [PropertyTooltip("Damage multiplier")]
        public float damage = 10f;

        /// <summary>
        /// Colliders already handled during the current ability use; cleared at its start and end
        /// so the next use can hit them again.
        /// </summary>
        private List<Collider2D> _alreadyCollided = new List<Collider2D>();
        private Collider2D _heroCollider;
        ContactFilter2D _contactFilter = new ContactFilter2D();

        void Awake()
        {
            // Without this, the overlap query would skip trigger colliders.
            _contactFilter.useTriggers = true;
        }

        // Update is called once per frame
        void Update()
        {
            if (_isActive)
            {
                _heroCollider = HeroMerchant.Instance.heroMerchantController.characterCollider;

                // Only the first 10 overlaps per frame are returned; further ones are picked up on
                // later frames if they still overlap.
                Collider2D[] hits = new Collider2D[10];
                int hitsn = _heroCollider.OverlapCollider(_contactFilter, hits);

                for (int i = 0; i < hitsn; i++)
                {
                    if (_alreadyCollided.Contains(hits[i]))
                        continue;

                    // Colliders are recorded even when they have no Enemy, so they are not checked
                    // again during this use.
                    _alreadyCollided.Add(hits[i]);

                    GameObject other = hits[i].gameObject;
                    Enemy enemy = other.GetComponent<Enemy>();
                    if (enemy)
                    {
                        // damage is a percentage of strength: strength 50 with the default 10
                        // gives 5.
                        float dmg = ((float)HeroMerchant.Instance.heroMerchantStats.strength.Value) * damage * (1f / 100f);
                        enemy.DealDamageToEnemy(dmg);
                    }
                }
            }
        }

        protected override void ApplyToHeroMerchant(HeroMerchant merchant)
        {
            base.ApplyToHeroMerchant(merchant);
            Ability.OnAbilityUsedStarted += Ability_OnAbilityUseStart;
            Ability.OnAbilityUsedEnded += Ability_OnAbilityUseEnd;

            OnEffectEnabled();
            // _isActive starts off, so nothing is hit until the next ability start event.
            _isActive = false;
        }

        protected override void RemoveFromHeroMerchant()
        {
            base.RemoveFromHeroMerchant();
            Ability.OnAbilityUsedStarted -= Ability_OnAbilityUseStart;
            Ability.OnAbilityUsedEnded -= Ability_OnAbilityUseEnd;

            OnEffectDisabled();
        }

        private void Ability_OnAbilityUseStart(Ability ability)
        {
            _alreadyCollided.Clear();
            _isActive = true;
        }

        private void Ability_OnAbilityUseEnd(Ability ability)
        {
            _alreadyCollided.Clear();
            _isActive = false;
        }
    }
}
