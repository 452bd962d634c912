/*
 * Holds one set of enemy stat values, used both as base stats and as additive deltas, along with a
 * count of how many times it has been added.
 */
using UnityEngine;

[System.Serializable]
public class EnemyStatModificator
{
	/// <summary>
	/// Times the modificator has been added.
	/// </summary>
	private int _timesAdded;

	public float size;
	public Color tint;
	public float maxHealth;
	public float speed;
	public float strength;
	public float defense;
	public float weight;
	public float shieldPushForce;
	public ItemMaster.Culture culture;

	public bool isModifiedByFloor = true;
	
	public EnemyStatModificator()
	{
		size = 0f;
		tint = Color.white;
		maxHealth = 0f;
		speed = 0f;
		strength = 0f;
		defense = 0f;
		weight = 0f;
	}

	/// <summary>
	/// Copies every value except the counter. A null source leaves all fields at their defaults, so
	/// tint is not white in that case.
	/// </summary>
	public EnemyStatModificator(EnemyStatModificator other)
	{
		if (other != null)
		{
			size = other.size;
			tint = other.tint;
			isModifiedByFloor = other.isModifiedByFloor;
			maxHealth = other.maxHealth;
			speed = other.speed;
			strength = other.strength;
			defense = other.defense;
			weight = other.weight;
			shieldPushForce = other.shieldPushForce;
			culture = other.culture;
		}
	}

	/// <summary>
	/// Both return the count after the change.
	/// </summary>
	public int Increment()
	{
		return ++_timesAdded;
	}

	public int Decrement()
	{
		return --_timesAdded;
	}
}
