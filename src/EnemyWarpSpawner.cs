/*
 * Runs one enemy portal in a dungeon room. While the player is in that room and the portal is
 * active, Update spawns a random enemy from the room culture's name list whenever fewer than
 * maxConcurrentEnemies of its spawns are alive and the cooldown has run out. Each spawn counts
 * down currentEnemiesToSpawn and raises onEnemySpawned, and death events prune the live list. When
 * no spawn is possible, the portal disables itself, plays Disappear and stops every particle
 * system in the room.
 */
using System;
using System.Collections.Generic;
using EvsaLin;
using UnityEngine;

public class EnemyWarpSpawner : MonoBehaviour
{
	public List<string> golemSpawnNamesPack;
	public List<string> forestSpawnNamesPack;
	public List<string> desertSpawnNamesPack;
	public List<string> techSpawnNamesPack;
	public List<string> unknownSpawnNamesPack;
    private List<Enemy> spawnPack;

	private List<string> spawnNamesPack;

	/// <summary>
	/// -1 marks the count as unset, so Start copies enemiesToSpawn. Any other negative value never
	/// reaches zero because SpawnEnemy only decrements positive counts, so it spawns without limit.
	/// </summary>
	[HideInInspector]
	public int currentEnemiesToSpawn = -1;

	public int enemiesToSpawn;
	public int maxConcurrentEnemies = 2;
	public float cooldown = 3f;
	public ParticleSystem spawnEffect;
	public float offset;

	public bool isActive = true;

	private List<Enemy> currentEnemies = new List<Enemy>();
	private float _cooldown;
	private bool _flowCompleted = false;

	private DungeonRoom _room;

	[HideInInspector]
	public DungeonRoom room {
		get {
			if (!_room) _room = DungeonManager.Instance.currentDungeonRoom;
			return _room;
		}
		set { _room = value; }
	}

	private Vector3 position;
	private float spawnPush = 100;

	private Animator _animator;
	public Animator animator {
		get {
			if (_animator == null) _animator = GetComponent<Animator>();
			return _animator;
		}
	}

	public Action onEnemySpawned;

	void Start() {
		if (currentEnemiesToSpawn == -1) {
			currentEnemiesToSpawn = enemiesToSpawn;
		}
		_flowCompleted = false;
		UpdateEnemiesPack();
	}

	/// <summary>
	/// A culture outside these five cases leaves spawnNamesPack as it was, which is null until set,
	/// and SpawnEnemy then takes its no-enemies branch.
	/// </summary>
	private void UpdateEnemiesPack() {
		switch (room.roomInfo.culture) {
			case ItemMaster.Culture.Golem:
				spawnNamesPack = golemSpawnNamesPack;
				break;
			case ItemMaster.Culture.Forest:
				spawnNamesPack = forestSpawnNamesPack;
				break;
			case ItemMaster.Culture.Desert:
				spawnNamesPack = desertSpawnNamesPack;
				break;
			case ItemMaster.Culture.Tech:
				spawnNamesPack = techSpawnNamesPack;
				break;
			case ItemMaster.Culture.Unknown:
				spawnNamesPack = unknownSpawnNamesPack;
				break;
		}
	}

	/// <summary>
	/// The cooldown ticks down whenever it is positive, even while the concurrent cap is full. So
	/// when a slot frees after it has run out, the next enemy appears on the very next frame.
	/// </summary>
	void Update() {
		if (isActive && room != null && DungeonManager.Instance.currentDungeonRoom == room) {
			if (currentEnemies.Count < maxConcurrentEnemies && _cooldown <= 0) {
				_cooldown = cooldown;
				SpawnEnemy();
			}
			else if (_cooldown > 0) {
				_cooldown -= Time.deltaTime;
			}
		}
	}

	public void Disable(bool flowCompleted = false) {
		_flowCompleted = flowCompleted;
		if (isActive) {
			isActive = false;
			animator.ResetTrigger("Appear");
			animator.SetTrigger("Disappear");
		}
	}

	public void Enable() {
		gameObject.SetActive(true);
		if (!isActive) {
			animator.ResetTrigger("Disappear");
			animator.SetTrigger("Appear");
		}
	}

	/// <summary>
	/// Sets the cooldown before spawning, so Update waits a full cooldown before the second enemy.
	/// </summary>
	public void ResetSpawn() {
		isActive = true;
		currentEnemiesToSpawn = enemiesToSpawn;
		_cooldown = cooldown;
		SpawnEnemy();
	}

	private void SpawnEnemy() {
		if (spawnNamesPack == null) UpdateEnemiesPack();
		if (currentEnemiesToSpawn != 0 && isActive && spawnNamesPack != null) {
			position = this.transform.position + -this.transform.up * offset;
			string enemyToSpawn = spawnNamesPack.GetRandom<string>();
			DungeonRoomInfo.EnemySpawn enemySpawnInfo = new DungeonRoomInfo.EnemySpawn();
			enemySpawnInfo.enemy = new PrefabSpawnInfo();
			enemySpawnInfo.enemy.name = enemyToSpawn;
			enemySpawnInfo.enemy.quantity = 1;
			int posTileX = 0;
			int posTileY = 0;
			room.TranslatePositionToTile(position - room.transform.position, ref posTileX, ref posTileY);
			Enemy enemy = room.SpawnEnemy(enemySpawnInfo, posTileX + posTileY + (int)Constants.GetFloat("roomTileCountX"));
			enemy.transform.position = position;
			enemy.enemyBehaviour.StartTargetingPlayer();
			currentEnemies.Add(enemy);
			enemy.enemyStats.OnDeath += OnEnemyDeath;

			if (spawnEffect)
				spawnEffect.Play();

			if (currentEnemiesToSpawn > 0) currentEnemiesToSpawn--;
			Debug.Log(this.gameObject.name + " | SpawnEnemy | Enemy SPAWNED | currentEnemiesToSpawn: " + currentEnemiesToSpawn + " - isActive: " + isActive);
			if (onEnemySpawned != null) onEnemySpawned();
		}
		else {
			
			// Reached when the count is used up, the portal is inactive, or no name list exists;
			// each of these shuts the portal down.
			Debug.Log(this.gameObject.name + " | SpawnEnemy | NO enemy spawned");
			OnNoEnemiesToSpawn();
		}
	}

	void OnNoEnemiesToSpawn() {
		Debug.Log(this.gameObject.name + " | OnNoEnemiesToSpawn");
		Disable();
		ParticleSystem[] particles = room.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem particle in particles) {
			particle.Stop();
		}
	}

	/// <summary>
	/// The death event passes no enemy, so every tracked enemy is checked. Iterating a copy lets
	/// dead ones be removed from currentEnemies without breaking the loop.
	/// </summary>
	void OnEnemyDeath() {
		List<Enemy> toClear = new List<Enemy>(currentEnemies);
		foreach (Enemy enemy in toClear) {
			if (!enemy.enemyStats.isAlive) {
				enemy.enemyStats.OnDeath -= OnEnemyDeath;
				currentEnemies.Remove(enemy);
			}
		}
	}
	public void OnAppearAnimationCompleted() {
		ResetSpawn();
	}

	/// <summary>
	/// Without flowCompleted the object stays active, so Enable can bring the portal back with
	/// Appear.
	/// </summary>
	public void OnDisappearAnimationCompleted() {
		Debug.Log(this.gameObject.name + " | OnDisappearAnimationCompleted");
		if (_flowCompleted) {
			gameObject.SetActive(false);
		}
	}

}
