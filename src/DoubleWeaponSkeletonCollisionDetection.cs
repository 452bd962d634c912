/*
 * Forwards every trigger and collision contact to the DoubleWeaponSkeletonProjectile on
 * gameObjectToAdvise. When dealDamageToBreakables is set, trigger contacts with enemy-tagged
 * breakable objects also take damage equal to that object's enemy strength. Nothing happens while
 * gameObjectToAdvise is unset.
 */
using UnityEngine;

public class DoubleWeaponSkeletonCollisionDetection : MonoBehaviour
{
    public bool dealDamageToBreakables;
    public GameObject gameObjectToAdvise;

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (gameObjectToAdvise)
        {
            gameObjectToAdvise.GetComponent<DoubleWeaponSkeletonProjectile>().AttackHit(other.gameObject);

            if (dealDamageToBreakables)
            {
                if (other.CompareTag("HardEnemy") || other.CompareTag("SoftEnemy"))
                {
                    Enemy enemy = other.GetComponent<Enemy>();
                    // Only components that are BreakableObject are damaged; other enemies get only
                    // the AttackHit notice above.
                    if (enemy && enemy is BreakableObject)
                        enemy.DealDamageToEnemy(gameObjectToAdvise.GetComponent<EnemyBehaviour>().enemy.enemyStats.strength);
                }
            }

        }
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (gameObjectToAdvise)
        {
            gameObjectToAdvise.GetComponent<DoubleWeaponSkeletonProjectile>().AttackHit(collision.gameObject);
        }
    }
}
