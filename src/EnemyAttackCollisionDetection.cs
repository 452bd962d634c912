/*
 * Relays an enemy attack hitbox's trigger and collision contacts to the owning object. It calls
 * AttackHit on that object's EnemyBehaviour, or, when the owner's name contains "SlimeTrap", on
 * its paired slime. Only trigger contacts can also damage breakable objects.
 */
using UnityEngine;

public class EnemyAttackCollisionDetection : MonoBehaviour {

	public bool dealDamageToBreakables;
	public GameObject gameObjectToAdvise;

	public void OnTriggerEnter2D(Collider2D other)
	{
		if (this.gameObjectToAdvise)
		{
			if (!this.gameObjectToAdvise.name.Contains("SlimeTrap"))
				this.gameObjectToAdvise.GetComponent<EnemyBehaviour>().AttackHit(other.gameObject);
			else
				this.gameObjectToAdvise.GetComponent<SlimeTrapScissorsBehaviour>().pairedSlimeTrapSlime.AttackHit(other.gameObject);

			if (dealDamageToBreakables) {

				// Only objects tagged as enemies are checked, and only those that are
				// BreakableObject take damage, equal to the owner's strength.
				if (other.CompareTag("HardEnemy") || other.CompareTag("SoftEnemy")) {

					Enemy enemy = other.GetComponent<Enemy>();

					if (enemy && enemy is BreakableObject) {
						enemy.DealDamageToEnemy(gameObjectToAdvise.GetComponent<EnemyBehaviour>().enemy.enemyStats.strength);
					}
				}
			}

		}
	}

    /// <summary>
    /// Same forwarding as the trigger path, but it never damages breakables.
    /// </summary>
    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (this.gameObjectToAdvise)
        {
            if (!this.gameObjectToAdvise.name.Contains("SlimeTrap"))
                this.gameObjectToAdvise.GetComponent<EnemyBehaviour>().AttackHit(collision.gameObject);
            else
                this.gameObjectToAdvise.GetComponent<SlimeTrapScissorsBehaviour>().pairedSlimeTrapSlime.AttackHit(collision.gameObject);
        }
    }
}
