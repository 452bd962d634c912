/*
 * Passes contacts of a feet collider to the enemy named in gameObjectToAdvise: triggers go to its
 * AttackHit and, when enabled, damage breakable enemies; collisions go to
 * DoubleWeaponSkeletonBehaviour.DoFeetDamage.
 */
using UnityEngine;

public class DoubleWeaponFeetCollisionDetection : MonoBehaviour
{
    public bool dealDamageToBreakables;
    public GameObject gameObjectToAdvise;

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (gameObjectToAdvise)
        {
            gameObjectToAdvise.GetComponent<EnemyBehaviour>().AttackHit(other.gameObject);
            if (dealDamageToBreakables)
            {
                if (other.CompareTag("HardEnemy")|| other.CompareTag("SoftEnemy"))
                {
                    Enemy enemy = other.GetComponent<Enemy>();
                    if (enemy && enemy is BreakableObject)
                    {
                        // Breakables take the advised enemy's strength as Normal damage, with no
                        // source object.
                        enemy.DealDamageToEnemy(gameObjectToAdvise.GetComponent<EnemyBehaviour>().enemy.enemyStats.strength, null, 
                            Enemy.EnemyDamageReceivedType.Normal);
                    }
                }
            }
        }
    }
    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (gameObjectToAdvise)
        {
            gameObjectToAdvise.GetComponent<DoubleWeaponSkeletonBehaviour>().DoFeetDamage(collision.gameObject);
        }
    }
}
