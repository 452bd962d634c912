/*
 * Base for slimes that split into smaller slimes on death instead of dying at once. Init
 * pre-spawns the children hidden and outside the room's enemy list, and fills an object pool with
 * puddles. The first OnDeath re-adds the children to the room and starts SplitAnimation, which
 * pulses the scale and then calls Split. Split spawns puddles, fans the children out and sets
 * _enemiesSpawned; a later OnDeath then runs the base death. The isSplitting flag is shared with
 * subclasses so they can ignore input mid-split.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public abstract class SlimeBossBehaviour : EnemyBehaviour
{
	[Header("Split Behaviour")]
	public GameObject enemyToSpawnWhenDie;
	public int numberOfEnemiesToSpawn;
	public float pushSpeed;
	public float pushDistance;
	public float splitScale;
	/// <summary>
	/// Filled once in SpawnAndHideSplitSlimes; its count drives the loop in Split.
	/// </summary>
	public List<Enemy> spawnedSlimes;

	public SlimeType slimeType;

	/// <summary>
	/// Fractions of half the room size kept free from the walls when a split child is pushed; the
	/// up and down offsets shrink the vertical range further.
	/// </summary>
	[Range(0.0f, 1.0f)]
	public float yBoundOffset;
	[Range(0.0f, 1.0f)]
	public float xBoundOffset;
	public float yBoundUpOffset;
	public float yBoundDownOffset;
	protected Rect bounds;

	[Header("Slime Pools")]
	public SlimePool slimePool;
	public int numberOfPools;
	public float distanceToSpawnPools;
	/// <summary>
	/// Set by SplitAnimation and never cleared here, so this object dies only once.
	/// </summary>
	protected bool isSplitting;
	/// <summary>
	/// Distinguishes a second OnDeath that arrives before Split finished, which is ignored, from
	/// one after it.
	/// </summary>
	private bool _enemiesSpawned;
	private LayerMask _mask;
	private RaycastHit2D _hit;
	private float _tileSize;

	public enum SlimeType
	{
		Giant,
		Big,
		Normal
	}

	public SoundsGiantSlime soundsGiantSlime;

	/// <summary>
	/// Margin kept between a puddle's target and the room bounds.
	/// </summary>
	public float puddleOffset = 40;

	/// <summary>
	/// Pool key shared by Init, which fills it with 3 puddles, and SpawnSlimePools, which draws
	/// from it.
	/// </summary>
	private string SpawnedPooledName
	{
		get
		{
			return enemy.name + "_" + slimePool.name;
		}
	}

	public override void Init()
	{
		// Set before base.Init so the base setup already sees it.
		fallInHoles = false;
		base.Init();
		if (soundsGiantSlime == null)
		{
			soundsGiantSlime = GetComponent<SoundsGiantSlime>();
		}
		SpawnAndHideSplitSlimes();
		DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(SpawnedPooledName, slimePool.gameObject, 3, false);
	}

	/// <summary>
	/// Creates the children now at this slime's position, then deactivates them and takes them out
	/// of roomEnemies so they neither act nor count until the split.
	/// </summary>
	private void SpawnAndHideSplitSlimes()
	{
		spawnedSlimes = new List<Enemy>();
		for (int i = 0; i < numberOfEnemiesToSpawn; ++i)
		{
			DungeonRoom spawnRoom = enemy.enemyRoom;
			Vector3 spawnWorldPosition = transform.position;
			DungeonRoomInfo.EnemySpawn spawn = new DungeonRoomInfo.EnemySpawn()
			{
				enemy = new PrefabSpawnInfo()
				{
					name = enemyToSpawnWhenDie.name,
					quantity = 1
				}
			};
			int xTile = 0, yTile = 0;
			spawnRoom.TranslatePositionToTile(spawnWorldPosition - spawnRoom.transform.position, ref xTile, ref yTile);
			Enemy spawnedEnemy = spawnRoom.SpawnEnemy(spawn, xTile + ((int)Constants.GetFloat("roomTileCountX")) + yTile, false);
			spawnedEnemy.transform.position = spawnWorldPosition;
			spawnedEnemy.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
			spawnRoom.roomEnemies.Remove(spawnedEnemy);
			spawnedSlimes.Add(spawnedEnemy);
			spawnedEnemy.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Starts the split. DOKill stops running transform tweens, so the pulse does not stack with
	/// other scale tweens.
	/// </summary>
	public virtual void SplitAnimation()
	{
		soundsGiantSlime.PlaySlimePreSplit();
		isSplitting = true;
		GetComponent<Animator>().SetTrigger("split");
		transform.DOKill(false);
		enemyState = EnemyState.Stunned;
		// Four yoyo loops end back at the start scale. For example, scale 1 and splitScale 1.2
		// give 1→1.2→1→1.2→1, then a 0.3 s grow to 1.2, then Split.
		transform.DOScale(transform.localScale.x * splitScale, 0.5f).SetLoops(4, LoopType.Yoyo).OnComplete(() =>
		{
			transform.DOScale(transform.localScale.x * splitScale, 0.3f).OnComplete(Split);
		});
	}

	/// <summary>
	/// The children are fanned out at equal angles, starting from the direction pointing away from
	/// the hero.
	/// </summary>
	public virtual void Split()
	{
		GetComponent<Animator>().SetTrigger("die");
		SpawnSlimePools();
		transform.localScale = new Vector3(splitScale, splitScale, splitScale);

		int startAngle = (int)Extensions.GetAngleFromVector(transform.right, transform.position - heroMerchantTransform.position);
		// Integer division: 3 children give 120° steps, and 7 give 51°.
		int angleBetweenEnemies = 360 / numberOfEnemiesToSpawn;
		for (int i = 0; i < spawnedSlimes.Count; ++i)
		{
			int angle = startAngle + i * angleBetweenEnemies;
			Vector2 direction = Extensions.GetVectorFromAngle(angle);
			GiantSlimeBehaviour giantSlimeBehaviour = spawnedSlimes[i].GetComponent<GiantSlimeBehaviour>();
			if (giantSlimeBehaviour != null)
				giantSlimeBehaviour.EnableMovement();
			ShowAndPushSplitSlimes(spawnedSlimes[i], direction);
		}
		_enemiesSpawned = true;
	}

	public virtual void ShowAndPushSplitSlimes(Enemy slime, Vector2 direction)
	{
		slime.gameObject.SetActive(true);
		slime.transform.position = transform.position;
		EnemyBehaviour slimeBehaviour = slime.GetComponent<EnemyBehaviour>();
		// Gives each child a 1 s delay before chasing, while the push tween runs.
		slimeBehaviour.StartTargetingPlayerAfterTime(1.0f);
		PushSpawnedSlime(slime, direction);
	}

	/// <summary>
	/// Sends puddles outward: the first toward the hero, each next rotated by 360/numberOfPools (4
	/// pools are 90° apart). Puddles return themselves to the pool through onShouldBeDestroyed.
	/// </summary>
	void SpawnSlimePools()
	{
		_tileSize = Constants.GetFloat("tileSize");
		Vector3 randDir;
		Vector3 player = heroMerchantTransform.position - transform.position;
		randDir = player.normalized;
		float angleBetweenTiles = ((float)360 / ((float)numberOfPools));
		// Refreshes the bounds, which PushSpawnedSlime also uses, since Split calls this before
		// pushing.
		bounds = GetCurrentRoomBounds();
		for (int i = 0; i < numberOfPools; ++i)
		{
			GameObject goSlimePool = DungeonManager.Instance.poolManager.GetObject(SpawnedPooledName, true);
			goSlimePool.transform.position = GetProyectileSpawnPosition();
			goSlimePool.transform.rotation = Quaternion.identity;
			goSlimePool.transform.parent = DungeonManager.Instance.currentDungeonRoom.transform;
			SlimePool slimePool = goSlimePool.GetComponent<SlimePool>();
			slimePool.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
			// Target is distanceToSpawnPools tiles from the slime, clamped inside the room bounds
			// inset by puddleOffset.
			slimePool.target = transform.position + distanceToSpawnPools * _tileSize * randDir;
			slimePool.target = new Vector3(
				Mathf.Clamp(slimePool.target.x, puddleOffset + bounds.position.x, (bounds.width + bounds.position.x) - puddleOffset),
				Mathf.Clamp(slimePool.target.y, puddleOffset + bounds.position.y, (bounds.height + bounds.position.y) - puddleOffset));
			slimePool.enemyToAdvise = this;
			// Overrides the parent set above; the puddle ends up under this enemy's room.
			slimePool.transform.parent = enemy.enemyRoom.transform;
			slimePool.Spawn();
			float angle = Extensions.GetAngleFromVector(transform.right, randDir);
			angle += angleBetweenTiles;
			randDir = Extensions.GetVectorFromAngle(angle, false);
		}
	}

	/// <summary>
	/// Tweens a child outward by pushDistance tiles, stopping 10 units short of the first obstacle
	/// found by a 10×10 box cast. With no hit, the child stays at the split position.
	/// </summary>
	private void PushSpawnedSlime(Enemy slime, Vector2 direction)
	{
		_tileSize = Constants.GetFloat("tileSize");
		Vector2 startPosition = slime.transform.position;
		Vector2 endPosition = startPosition + pushDistance * _tileSize * direction.normalized;
		_mask = (1 << LayerMask.NameToLayer("LevelBoundary")) | (1 << LayerMask.NameToLayer("RisenObstacle")) | (1 << LayerMask.NameToLayer("EnemyBoundary"));
		_hit = Physics2D.BoxCast(startPosition, Vector2.one * 10, 0, direction.normalized, 1000, _mask);
		transform.DOKill(false);
		if (_hit.collider != null)
		{
			Vector2 stopPoint = _hit.point - (Vector2)slime.transform.position;
			stopPoint = (stopPoint.magnitude - 10) * stopPoint.normalized + startPosition;
			// Example: pushDistance 3 at tile size 16 gives 48 units. A wall hit 30 units away
			// stops the child at 20, and that nearer point wins.
			Vector2 finalPoint = Vector2.Distance(startPosition, stopPoint) < Vector2.Distance(startPosition, endPosition) ? stopPoint : endPosition;
			float xBoundDiv2 = bounds.width / 2.0f;
			float yBoundDiv2 = bounds.height / 2.0f;
			// To push the enemy in and avoid being near to the wall.
			finalPoint = new Vector3(Mathf.Clamp(finalPoint.x,
				bounds.position.x + xBoundDiv2 * xBoundOffset,
				bounds.position.x + bounds.width - xBoundOffset * xBoundDiv2),
				Mathf.Clamp(finalPoint.y,
					yBoundDownOffset + bounds.position.y + yBoundOffset * yBoundDiv2,
					bounds.position.y + bounds.height - yBoundOffset * yBoundDiv2 - yBoundUpOffset));
			// Duration is distance over pushSpeed, so at 100 units/s a 20-unit push takes 0.2 s.
			slime.transform.DOMove(finalPoint, Vector2.Distance(startPosition, finalPoint) / pushSpeed).SetEase(Ease.Linear).SetUpdate(false);
		}
	}

	/// <summary>
	/// First call: count the kill by type, remove effects, put the children back in the room and
	/// start the split. Later calls reach base.OnDeath only after Split ran.
	/// </summary>
	protected override void OnDeath()
	{
		if (!isSplitting)
		switch (slimeType)
		{
		case SlimeType.Giant:
			HeroStatistics.Instance.RegisterGiantSlimeDeath();
			break;
		case SlimeType.Big:
			HeroStatistics.Instance.RegisterBigSlimeDeath();
			break;
		case SlimeType.Normal:
			HeroStatistics.Instance.RegisterGolemSlimeDeath();
			break;
		default:
			break;
		}
		if (!isSplitting)
		{
			foreach (MoonlighterEffect effect in GetComponentsInChildren<MoonlighterEffect>())
			{
				effect.Destroy();
			}
			foreach (Enemy spawnedSlime in spawnedSlimes)
			{
				enemy.enemyRoom.roomEnemies.Add(spawnedSlime);
			}
			SplitAnimation();
		} else if (_enemiesSpawned)
		{
			base.OnDeath();
		}
	}

	/// <summary>
	/// Reads the bounds of the room the dungeon currently shows, not necessarily enemy.enemyRoom.
	/// </summary>
	protected static Rect GetCurrentRoomBounds()
	{
		DungeonRoom dungeonRoom = DungeonManager.Instance.currentDungeonRoom;
		return dungeonRoom.GetRoomBounds();
	}
}
