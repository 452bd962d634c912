/*
 * Handles the boss head's contacts. Touching a level boundary, enemy boundary or risen obstacle
 * ends the boss's charge and plays the crash effect. Touching a breakable enemy tagged HardEnemy
 * or SoftEnemy deals the boss's strength as damage. Solid collisions and trigger overlaps are both
 * handled, but only the trigger path checks crashEffect for null and triggers the vibration.
 */
using UnityEngine;


public class DesertBossHead : MonoBehaviour {
    public DesertBossBehaviour desertBoss;
    public ParticleSystem crashEffect;
    private int mask = 0;
    void OnCollisionEnter2D(Collision2D coll)
    {
       if ( coll.gameObject.layer == LayerMask.NameToLayer("LevelBoundary")||
                 coll.gameObject.layer == LayerMask.NameToLayer("EnemyBoundary") || coll.gameObject.layer == LayerMask.NameToLayer("RisenObstacle"))
        {
            desertBoss.EndChargeMovement();
            crashEffect.Play();
        }
       else if (coll.collider.CompareTag("HardEnemy") || coll.collider.CompareTag("SoftEnemy"))
       {
           Enemy enemy = coll.collider.GetComponent<Enemy>();
           if (enemy && enemy is BreakableObject)
           {
               enemy.DealDamageToEnemy(desertBoss.enemy.enemyStats.strength);
           }
       }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("LevelBoundary") ||
            collision.gameObject.layer == LayerMask.NameToLayer("EnemyBoundary") || collision.gameObject.layer == LayerMask.NameToLayer("RisenObstacle"))
        {
            desertBoss.EndChargeMovement();
            if (crashEffect)
                crashEffect.Play();
            desertBoss.VibrateOnNajaAttack();
        }
        // This is a separate if, not an else, so an object on a boundary layer that also carries
        // one of these tags gets both effects.
        if (collision.CompareTag("HardEnemy") || collision.CompareTag("SoftEnemy"))
        {
            Enemy enemy = collision.GetComponent<Enemy>();
            if (enemy && enemy is BreakableObject)
            {
                enemy.DealDamageToEnemy(desertBoss.enemy.enemyStats.strength);
            }
        }
    }
}
