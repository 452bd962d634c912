/*
 * A hero projectile that damages the first enemy or enemy damage receiver it touches, then stops
 * its flight tween, plays the crash animation and is destroyed after timeToDestroyAfterCrash.
 * Hitting a chest, level boundary or rock crashes it the same way without dealing damage. The
 * inherited alreadyHit flag makes both handlers here act on only one contact.
 */
using DG.Tweening;
using UnityEngine;

namespace Moonlighter.DLC.WandererDungeon
{
    public class HeroRingAmuletEffect_Projectile : HeroMerchantProjectile
    {
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!alreadyHit)
            {
                if (other.gameObject.CompareTag("SoftEnemy") || other.gameObject.CompareTag("HardEnemy") || other.CompareTag("EnemyDamageReceiver"))
                {
                    alreadyHit = true;
                    DealDamage(other.gameObject);
                    projectileAnimator.SetTrigger("Crash");
                    flyingMove.Kill();
                    // Destruction is delayed so the crash animation can play; the flying tween is
                    // killed so it stops moving meanwhile.
                    Destroy(gameObject, timeToDestroyAfterCrash);
                }
            }
        }

        public override void OnCollisionEnter2D(Collision2D other)
        {
            if (!alreadyHit)
            {
                // Obstacle collisions only crash the projectile; other solid contacts are ignored.
                if (other.gameObject.CompareTag("Chest") || other.gameObject.CompareTag("LevelBoundary") || other.gameObject.CompareTag("Rock"))
                {
                    alreadyHit = true;
                    projectileAnimator.SetTrigger("Crash");
                    flyingMove.Kill();
                    Destroy(gameObject, timeToDestroyAfterCrash);
                }
            }
        }

        protected override void DealDamage(GameObject other)
        {

            // Damage equals the owner's current strength in full; tagged enemies take it through
            // Enemy and separate receivers through EnemyDamageReceiver.
            if (other.gameObject.CompareTag("SoftEnemy") || other.gameObject.CompareTag("HardEnemy"))
            {
                other.GetComponent<Enemy>().DealDamageToEnemy((float)projectileOwner.heroMerchantStats.strength.Value, null, Enemy.EnemyDamageReceivedType.Normal);
            }
            else if (other.CompareTag("EnemyDamageReceiver"))
            {
                other.GetComponent<EnemyDamageReceiver>().DealDamageToEnemy((float)projectileOwner.heroMerchantStats.strength.Value, Enemy.EnemyDamageReceivedType.Normal);
            }
        }
    }
}
