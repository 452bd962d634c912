/*
 * Collider for a thrown hand that passes its contacts to the enemy that owns it. While applyDamage
 * is on, trigger and collision hits go to the owner's EnemyBehaviour.AttackHit, or to the paired
 * slime when the owner's name contains SlimeTrap. Triggers can also damage breakable enemies.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class TechSoldierHand : EnemyDamageReceiver
{
	public bool receiveDamage = true;

	public bool applyDamage = true;

	public bool dealDamageToBreakables;

	public GameObject goToAdvise;

	public BoxCollider2D enemyCollider;

	public BoxCollider2D myCollider;

	private void Update()
	{
	}

	public void OnTriggerEnter2D(Collider2D other)
	{
		if ((bool)goToAdvise && applyDamage)
		{
			if (!goToAdvise.name.Contains("SlimeTrap"))
			{
				goToAdvise.GetComponent<EnemyBehaviour>().AttackHit(other.gameObject);
			}
			else
			{
				goToAdvise.GetComponent<SlimeTrapScissorsBehaviour>().pairedSlimeTrapSlime.AttackHit(other.gameObject);
			}
			// Only trigger contacts, not collisions, damage breakable enemies, using the owner's
			// strength.
			if (dealDamageToBreakables && (other.CompareTag("HardEnemy") || other.CompareTag("SoftEnemy")) && (bool)other.GetComponent<Enemy>() && other.GetComponent<Enemy>() is BreakableObject)
			{
				other.GetComponent<Enemy>().DealDamageToEnemy(goToAdvise.GetComponent<EnemyBehaviour>().enemy.enemyStats.strength);
			}
		}
	}

	public void OnCollisionEnter2D(Collision2D collision)
	{
		if ((bool)goToAdvise && applyDamage)
		{
			if (!goToAdvise.name.Contains("SlimeTrap"))
			{
				goToAdvise.GetComponent<EnemyBehaviour>().AttackHit(collision.gameObject);
			}
			else
			{
				goToAdvise.GetComponent<SlimeTrapScissorsBehaviour>().pairedSlimeTrapSlime.AttackHit(collision.gameObject);
			}
		}
	}

	public void DealDamageToEnemy(float damage)
	{
		// Invincibility is lifted just for this hit and then restored to its earlier value.
		var wasInvencible = gameObjectToAdvise.enemy.enemyStats.Invencible;
		gameObjectToAdvise.enemy.enemyStats.Invencible = false;
		gameObjectToAdvise.enemy.DealDamageToEnemy(damage, this);
		gameObjectToAdvise.enemy.enemyStats.Invencible = wasInvencible;
	}
}
