/*
 * Drives the boss room after the fight. It picks a weighted random enemy set and spawns its
 * enemies at marker positions, spawns up to three timed reward chests or restores saved ones, and
 * opens a town portal once the spawned enemies are all defeated. It works through the
 * DungeonBossRoom on the same GameObject, using its spawning and tile translation methods and
 * adding chests to its chest list. InitEnemies must run for the portal to open; the two chest
 * methods do not depend on it, and both end by aligning the second chest.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using Sirenix.OdinInspector;
using System;

public class PostBossSpawnEnemyController : MonoBehaviour
{
	public DungeonBossRoom bossRoom
	{
		get
		{
			// Cached on first use; Unity's null check also refetches the component if the cached
			// one was destroyed.
			if (_bossRoom == null)
			{
				_bossRoom = GetComponent<DungeonBossRoom>();
			}
			return _bossRoom;
		}
	}
	private DungeonBossRoom _bossRoom;

	[Header("Enemy sets")]
	public List<EligibleEnemySet> enemiesSetsList;
	private WeightedList<EligibleEnemySet> _enemiesSets;
	private WeightedList<EligibleEnemySet> enemiesSets
	{
		get
		{
		 // Built once from enemiesSetsList using each set's weight, so changes to the list after
		 // first access are not seen.
		 if (_enemiesSets == null)
			{ 
            _enemiesSets = new WeightedList<EligibleEnemySet>();
                foreach (EligibleEnemySet enemySet in enemiesSetsList)
                {
                    _enemiesSets.AddItem(enemySet, enemySet.weight);
                }
			}
			return _enemiesSets;
		}
	}
	private EligibleEnemySet _selectedEnemySet;

	[Header("Chests")]
	public List<Transform> chestsPositions;

	private void OpenPortalToTown()
	{
		//Clear old portal if exists already
		if (GameManager.Instance._dungeonPortal)
		{
			// Removes any earlier portal before the new one is opened.
			Destroy(GameManager.Instance._dungeonPortal.gameObject);
		}
		GameManager.Instance._dungeonPortal = null;

		//Create town portal
		GameManager.Instance.OpenPortalInDungeon(bossRoom.portalDoor.transform.position + new Vector3(0, Constants.GetFloat("tileSize") * 2, 0));
	}

	public void InitEnemies()
	{
		ChooseEnemySet();
		List<Enemy> enemies = SpawnEnemies();
		// With no spawned enemies nothing subscribes, so this class never opens the portal for
		// that room.
		if (enemies.Count > 0)
		{
			bossRoom.OnAllEnemiesDefeated += OnRoomCleared;
		}
	}
	
	private void ChooseEnemySet()
	{
		_selectedEnemySet = enemiesSets.GetRandom();
	}
	
	private List<Enemy> SpawnEnemies()
	{
		// Each pair holds an enemy name and the Transform marking where that enemy goes.
		List<CustomTuple<string, Transform>> spawnedEnemiesNameAndPosition = _selectedEnemySet.GetEnemiesNameAndPosition();
		List<Enemy> spawnedEnemies = new List<Enemy>();

		foreach (CustomTuple<string, Transform> enemyNameAndPosition in spawnedEnemiesNameAndPosition)
		{
			string enemyName = enemyNameAndPosition.First;

			DungeonRoomInfo.EnemySpawn spawn = new DungeonRoomInfo.EnemySpawn();
			spawn.enemy = new PrefabSpawnInfo();
			spawn.enemy.name = enemyName;
			spawn.enemy.quantity = 1;

			// Spawns one enemy from a spawn entry built here with quantity 1; a null result is
			// skipped.
			Enemy enemy = bossRoom.SpawnEnemy(spawn, 0, false);

			if (enemy)
			{
				// Copies the marker's local position onto the parent of the enemy's behaviour
				// object, then zeroes the enemy's own local offset.
				enemy.enemyBehaviour.transform.parent.localPosition = enemyNameAndPosition.Second.localPosition;
				enemy.transform.localPosition = Vector3.zero;
				spawnedEnemies.Add(enemy);
			}
		}

		return spawnedEnemies;
	}
	
	public void SpawnSavedChests(List<DungeonSaveInfo.RoomSaveInfo.RoomChestSaveInfo> savedChestsInfo)
	{
		// A null list skips the loop, but the second chest is still aligned afterwards.
		for (int i = 0; savedChestsInfo != null && i < savedChestsInfo.Count; i++)
		{
			DungeonSaveInfo.RoomSaveInfo.RoomChestSaveInfo savedChestInfo = savedChestsInfo[i];

			string prefabName = string.Empty;
			prefabName = Chest.GetPrefabName(savedChestInfo.type);

			// Types without a prefab name are skipped, yet the index still advances, so saved
			// chest i always goes to chestsPositions[i].
			if (!string.IsNullOrEmpty(prefabName))
			{
				GameObject openedChest = bossRoom.SpawnChest(savedChestInfo.tile, prefabName);

				Chest comp = openedChest.GetComponent<Chest>();

				bossRoom.roomChests.Add(comp);

				// Restored chests are unlocked, unlike freshly spawned ones.
				comp.isLocked = false;

				comp.type = savedChestInfo.type;

				ChestSaveInfo chestSaveInfo = savedChestInfo.chestSave;
				comp.LoadFromSave(chestSaveInfo);

				openedChest.transform.position = chestsPositions[i].position;
			}
		}

		CenterSecondChest();
	}

	public void SpawnChests()
	{
		// Time limits run in reverse of the constant names: slot 0 uses Chest3's time, slot 1 uses
		// Chest2's and slot 2 uses Chest1's.
		List<float> chestsTimeLimits = new List<float> { Constants.GetFloat("BossRoomChest3Time"), Constants.GetFloat("BossRoomChest2Time"), Constants.GetFloat("BossRoomChest1Time")};

		// At most three chests are spawned, and fewer when there are fewer positions.
		for (int i = 0; i < Math.Min(3, chestsPositions.Count); i++)
		{
			// The chest is spawned on the tile under its marker, then snapped to the marker's
			// exact position.
			int tileOfChest = bossRoom.TranslatePositionToTile(chestsPositions[i].position);
			Chest chest = SpawnChest(i, tileOfChest, chestsTimeLimits[i]);
			chest.transform.position = chestsPositions[i].position;
		}

		CenterSecondChest();
	}

	/// <summary>
	/// The slot index doubles as the floor that picks the chest type table. The chest starts
	/// locked, with its interaction blocked and freshly generated content. A TimedChestSlime is
	/// then created beside it under the same parent and given the time limit and the chest. Returns
	/// null when the spawned object has no Chest.
	/// </summary>
	private Chest SpawnChest(int floor, int tileForChest, float duration)
	{

		string[] chestIDList = Constants.GetStringArray("ChestsIDs");
		string chestPrefabName = GetChestNameByFloor(floor);

		GameObject chestGameObject = bossRoom.SpawnChest(tileForChest, chestPrefabName);
		Chest chest = chestGameObject.GetComponent<Chest>();

		if (chest)
		{
			chest.isLocked = true; // To be capable of unlock it
			chest.trigger.SetBlocked(true);
			chest.PlayUnlockChestSound();
			chest.Empty();
			chest.dropIncrement = Constants.GetFloat("BossRoomChestDropIncrement");
			chest.GenerateChestContent(DungeonManager.Instance.culture);
			bossRoom.roomChests.Add(chest);

			GameObject lockedChest = PrefabRegister.Instance.GetPrefabByName("TimedChestSlime");

			if (lockedChest)
			{
				GameObject newLockedChest = Instantiate(lockedChest, chest.transform.parent);
				if (newLockedChest)
				{
					TimedChestSlime comp = newLockedChest.GetComponent<TimedChestSlime>();
					if (comp)
					{
						comp.fixedTime = duration;
						comp.chest = chest;
					}
				}
			}
		}

		return chest;
	}

	private string GetChestNameByFloor(int dungeonLevel)
	{
		// Only Morning counts as day; every other time of day uses the night tables.
		bool isDayTime = TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning;

		float[] probabilities = (isDayTime) ? Constants.GetFloatArray("firstFloorChestProbabilities") : Constants.GetFloatArray("firstFloorChestProbabilitiesAtNight");
		// Slot 0, and any value other than 1 or 2, keeps the first-floor table.
		switch (dungeonLevel)
		{
			case 1:
				probabilities = (isDayTime) ? Constants.GetFloatArray("secondFloorChestProbabilities"): Constants.GetFloatArray("secondFloorChestProbabilitiesAtNight");
				break;
			case 2:
				probabilities = (isDayTime) ? Constants.GetFloatArray("thirdFloorChestProbabilities") : Constants.GetFloatArray("thirdFloorChestProbabilitiesAtNight");
				break;
		}
	

		// Roulette pick: subtract each probability until the roll reaches zero or below. For
		// example, with table [0.5, 0.3, 0.2] and roll 0.7, the roll drops to 0.2 and then to -0.1
		// at index 1, so ChestsIDs[1] is returned.
		float randProb = UnityEngine.Random.Range(0f, 1f);
		int i = 0;

		for (i = 0; i < probabilities.Length; i++)
		{
			randProb -= probabilities[i];
			if (randProb <= 0)
			{
				break;
			}
		}

		// The probability tables and ChestsIDs are read in parallel, entry for entry.
		string[] chestIDList = Constants.GetStringArray("ChestsIDs");
		return chestIDList[i];
	}

	#region Display Helpers

	/// <summary>
	/// Moves the chest at index 1 of the boss room's list to the second marker's x, keeping its own
	/// y and z.
	/// </summary>
	public void CenterSecondChest()
	{
		if (bossRoom.roomChests.Count > 1)
			bossRoom.roomChests[1].transform.position = new Vector3(chestsPositions[1].position.x, bossRoom.roomChests[1].transform.position.y, bossRoom.roomChests[1].transform.position.z);
	}


	#endregion

	private void OnRoomCleared()
	{
		// Unsubscribes first, so this subscription opens the portal only once.
		bossRoom.OnAllEnemiesDefeated -= OnRoomCleared;
		OpenPortalToTown();
	}
}
