/*
 * Subscribes to its room's all-enemies-defeated event, then zeroes its own health once.
 */
using System;
using UnityEngine;

public class InvulnerableEnemy : Enemy
{
	private void Start()
	{
		this.enemyRoom.OnAllEnemiesDefeated += new Action(this.Die);
	}

	private void Die()
	{
		this.enemyRoom.OnAllEnemiesDefeated -= new Action(this.Die);
		this.enemyStats.CurrentHealth = 0f;
	}
}
