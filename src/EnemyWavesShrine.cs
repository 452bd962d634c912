/*
 * Drives a wave-challenge shrine. On Start it places up to three hidden portals at room doors and
 * anchors the chest spot near the room's middle tile. A long press starts a wave: it raises the
 * chest tier, switches off the room's other action triggers and opens the shrine, and
 * OnOpennedPortals then arms each portal with the wave's enemy count. Spawns count down
 * _remainingWaveEnemies, and the room's all-defeated event ends the wave only once that has hit
 * zero; the portals then close, the room unlocks and the chest moves to its unlock phase. Opening
 * the chest, or starting a fourth wave, ends the run by exploding the shrine.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvsaLin;
using EvsaLin.Platforms;
using DarkTonic.MasterAudio;
using System.Linq;
using DG.Tweening;
using EvsaLin.Languages.I2;

public class EnemyWavesShrine : MonoBehaviour, IActionable
{
	private enum WaveStatus
	{
		Init, Battle, Chest
	}

	public GameObject warpPrefab;

	DungeonRoom myRoom;
	Animator animator;

	private WaveStatus currentStatus;

	public bool used = false;

	/// <summary>
	/// Starts at 0 and rises by one per wave, so it is 1 during the first wave. It selects both the
	/// portal enemy counts and the chest ID.
	/// </summary>
	private int _nextChestTierToSpawn;
	private bool _isChestUsed;
	public List<ParticleSystem> effects;
	private Chest _chest;
	private List<EnemyWarpSpawner> warps;
	private ActionTrigger _actionTrigger;
	private PlaySoundResult openedSound;

	public GameObject chestAnimationParent;
	public SpriteRenderer shrineBaseOutline;
	private Tween _shrineBaseOutlineTween;

	private bool _appearChestAnimationFinished = true;

	private int _remainingWaveEnemies;

    List<Collider2D> triggerColliders;

	/// <summary>
	/// Indexed by _nextChestTierToSpawn after StartWave has raised it, so the first wave reads 2
	/// per portal. With three portals the waves total 6 and then 9 enemies.
	/// </summary>
	private List<int> enemiesPerWave = new List<int>()
	{
		{1},
		{2},
		{3},
		{3},
		{3}
	};

	/// <summary>
	/// Row roomTilesY / 2 times the row width, plus half a row, minus 2, using integer division.
	/// For a 16 by 10 tile room that is 16 * 5 + 8 - 2 = 86.
	/// </summary>
	private int tileForChest {
		get {
			int roomTilesX = (int)Constants.GetFloat("roomTileCountX");
			int roomTilesY = (int)Constants.GetFloat("roomTileCountY");
			return roomTilesX * (roomTilesY / 2) + roomTilesX / 2 - 2;
		}
	}

	/// <summary>
	/// True once the fourth wave has begun or the chest has been opened; it blocks any further
	/// wave.
	/// </summary>
	private bool shouldExplodeShrine {
		get {
			return _nextChestTierToSpawn > 3 || _isChestUsed;
		}
	}

	void Start() {
		_chest = null;
		warps = new List<EnemyWarpSpawner>();
		myRoom = DungeonManager.Instance.currentDungeonRoom;
		animator = GetComponent<Animator>();
		_actionTrigger = GetComponentInChildren<ActionTrigger>();

		// Door boundary 1 gets no portal, and AddWarp skips a null door, which leaves fewer
		// portals.
		AddWarp(myRoom.roomDoorsBoundaries[0], "EnemyWarpSpawner 0");
		AddWarp(myRoom.roomDoorsBoundaries[2], "EnemyWarpSpawner 1");
		AddWarp(myRoom.roomDoorsBoundaries[3], "EnemyWarpSpawner 2");

		shrineBaseOutline.color = new Color(1, 1, 1, 0);

		var tilePosition = myRoom.transform.TransformPoint(myRoom.TranslateTileToPosition(tileForChest));
		chestAnimationParent.transform.position = new Vector3(tilePosition.x, tilePosition.y, chestAnimationParent.transform.position.z);
	}

	/// <summary>
	/// Re-enabling a spent shrine jumps straight to its exploded state. animator is null until
	/// Start, so the first enable does nothing here.
	/// </summary>
	private void OnEnable() {
		if (animator != null && shouldExplodeShrine) {
			animator.SetTrigger("ForceExploded");
			_actionTrigger.SetBlocked(true);
		}
	}

	private void OnDestroy() {
		if (openedSound != null) {
			openedSound.ActingVariation.Stop(false, false);
		}
	}

	/// <summary>
	/// Portals start inactive and hidden, so they do nothing until OnOpennedPortals enables them.
	/// Each is given this room directly rather than relying on its fallback lookup.
	/// </summary>
	private void AddWarp(GameObject door, string gameObjectName = "") {
		if (door != null) {
			GameObject item = Instantiate(warpPrefab, myRoom.transform);
			item.transform.position = door.transform.position;
			item.transform.eulerAngles = door.transform.eulerAngles;
			item.SetActive(false);
            if (!string.IsNullOrEmpty(gameObjectName)) {
                item.name = gameObjectName;
            }

            var script = item.GetComponent<EnemyWarpSpawner>();
            script.room = myRoom;
            script.isActive = false;
            warps.Add(script);
			script.onEnemySpawned += OnEnemySpawned;
		}
	}

	/// <summary>
	/// Remembers exactly which colliders it switched off, so EnableRoomActionTriggers restores only
	/// those and skips any destroyed meanwhile.
	/// </summary>
	void DisableRoomActionTriggers()
	{
		triggerColliders = new List<Collider2D>();

		ActionTrigger[] triggers = myRoom.GetComponentsInChildren<ActionTrigger>();
		foreach (ActionTrigger trigger in triggers)
		{
			Collider2D collider = trigger.GetComponent<Collider2D>();
			if (collider)
			{
				collider.enabled = false;
				triggerColliders.Add(collider);
			}
		}
	}

	public void EnableRoomActionTriggers()
	{
		foreach (Collider2D collider in triggerColliders)
		{
			if (collider)
			{
				collider.enabled = true;
			}
		}

		triggerColliders = null;
	}

	public void OnButtonLongPressed() {
		if (currentStatus != WaveStatus.Battle) {
			StartWave();
		}
	}

	/// <summary>
	/// An existing chest is relocked for the fight. The tier rises here, so a later ChestSpawn
	/// picks the next chest ID.
	/// </summary>
	void StartWave() {
		Debug.Log("EnemyWavesShrine | StartWave");
		currentStatus = WaveStatus.Battle;
		StopShrineBaseAnimation();

		DisableRoomActionTriggers();
		used = true;
		HeroMerchant.Instance.IsInCombat = true;
		HeroMerchant.Instance.ExitInCombat += delegate () {
			Debug.Log("EnemyWaveShrine.StartWave - Exited Combat");
		};

		animator.ResetTrigger("Close");
		animator.SetTrigger("Open");
		// The idle loop replaces any still playing, so openedSound holds at most one.
		DOVirtual.DelayedCall(0.9f, delegate () {
			MasterAudio.PlaySound("dungeon_secret_room_bubble_shot");
			if (openedSound != null) {
				openedSound.ActingVariation.Stop(false, false);
			}
			openedSound = MasterAudio.PlaySound3DAtTransform("dungeon_secret_room_bubble_shot_idle", transform);
		}, true).SetUpdate(false);

		if (_chest != null) {
			_chest.isLocked = true;
		}

		_nextChestTierToSpawn++;
		animator.SetTrigger("SpawnChest");
		HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("actionVibrationIntesity"), Constants.GetFloat("actionVibrationDuration"));
	}

	/// <summary>
	/// Guarded by the Battle status, and the handler is unsubscribed, so the wave cannot close
	/// twice.
	/// </summary>
	void CombatPhaseFinished() {
		Debug.Log("EnemyWavesShrine | CombatPhaseFinished - currentStatus: " + currentStatus);
		if (currentStatus == WaveStatus.Battle) {
			myRoom.OnAllEnemiesDefeated -= OnAllEnemiesDefeated;
			if (openedSound != null) {
				openedSound.ActingVariation.Stop(false, false);
			}
			animator.ResetTrigger("Open");
			DOVirtual.DelayedCall(0.5f, delegate () {
				animator.SetTrigger("Close");
			}, true);
			DOVirtual.DelayedCall(0.4f, delegate () {
				MasterAudio.PlaySound("dungeon_secret_room_bubble_shot_close");
			}, true);

			currentStatus = WaveStatus.Chest;
			HeroMerchant.Instance.IsInCombat = false;
			_actionTrigger.SetBlocked(true);
			// effects is read with the portal index, so it needs at least as many entries as
			// warps. On the final wave the portals also deactivate after disappearing.
			for (int i = 0; i < warps.Count; i++) {
				warps[i].Disable(_nextChestTierToSpawn > 3);
				effects[i].Stop();
			}
			myRoom.isLocked = false;

			if (_nextChestTierToSpawn > 3) {
				ExplodeShrine();
				Platform.Achievements.UnlockAchievement("3_WAVES_SECRET_ROOM");
			}
		}
	}

	public void ExplodeShrine() {
		animator.SetTrigger("Explode");
		_actionTrigger.SetBlocked(true);
	}

	private void ChestSpawn() {
		DestroyChests();
		var chestIDs = Constants.GetStringArray("ChestsIDs_WavesRoom");
		// Tier minus one, clamped to the last ID. With three IDs, tier 2 takes index 1 and tier 4
		// takes index 2.
		string chestID = chestIDs[Math.Min(_nextChestTierToSpawn - 1, chestIDs.Length - 1)];
		GameObject chest = myRoom.SpawnChest(tileForChest, chestID);
		Chest chestScript = chest.GetComponent<Chest>();
		// The new chest stays locked and untouchable until UnlockChestPhase, and the animation
		// parent is drawn over it.
		if (chestScript) {
			_chest = chestScript;
			chestScript.isLocked = true;
			chestScript.trigger.SetBlocked(true);
			chestScript.PlayUnlockChestSound();
			chestScript.OnChestOpen += OnChestOpen;
			chestScript.OnChestClosed += OnChestClosed;
			SpriteDepthOrderRender depthOrderer = chestAnimationParent.GetComponent<SpriteDepthOrderRender>();
			depthOrderer.SetOver(chestScript.depthOrderer);
		}
	}

	/// <summary>
	/// The chest trigger stays blocked for one more second. After that, the shrine is offered again
	/// for another wave unless it should explode.
	/// </summary>
	private void UnlockChestPhase() {
		SetChestLocked(false);
		_chest.trigger.SetBlocked(true);
		DOVirtual.DelayedCall(1, delegate () {
			_chest.trigger.SetBlocked(false);
			if (!shouldExplodeShrine) {
				_actionTrigger.SetBlocked(false);
				PlayShrineBaseAnimation();
			}
		}, true);
	}

	private void SetChestLocked(bool locked) {
		_chest.isLocked = locked;
	}

	public void DestroyChests() {
		chestAnimationParent.GetComponent<SpriteDepthOrderRender>().SetOver(null);

		if (_chest != null) {
			_chest.OnChestOpen -= OnChestOpen;
			_chest.OnChestClosed -= OnChestClosed;
			Destroy(_chest.gameObject);
		}

		_chest = null;
	}

	private void OnAllEnemiesDefeated() {
		Debug.Log("EnemyWavesShrine | OnAllEnemiesDefeated! Remaining enemies to spawn: " + _remainingWaveEnemies);
		// The room can be cleared between spawns, so the wave only ends once every planned enemy
		// has appeared.
		if (_remainingWaveEnemies <= 0) {
			CombatPhaseFinished();
		}
	}

	private void OnEnemySpawned() {
		_remainingWaveEnemies--;
		Debug.Log("EnemyWavesShrine | Enemy spawned! Remaining enemies to spawn: " + _remainingWaveEnemies);
	}

	/// <summary>
	/// Resets the total before adding each portal's share, so counts from an earlier wave do not
	/// carry over.
	/// </summary>
	public void OnOpennedPortals() {
		_remainingWaveEnemies = 0;
		for (int i = 0; i < warps.Count; i++) {
			_remainingWaveEnemies += enemiesPerWave[_nextChestTierToSpawn];
			warps[i].enemiesToSpawn = enemiesPerWave[_nextChestTierToSpawn];
			warps[i].Enable();
		}
		Debug.Log("EnemyWavesShrine | OnOpennedPortals | Enemies to spawn: " + _remainingWaveEnemies);
		myRoom.OnAllEnemiesDefeated += OnAllEnemiesDefeated;
	}

	/// <summary>
	/// Opening the chest makes shouldExplodeShrine true, so no further wave can start; closing the
	/// chest then explodes the shrine.
	/// </summary>
	private void OnChestOpen() {
		_isChestUsed = true;
		animator.ResetTrigger("Open");
		animator.SetTrigger("Close");
		StopShrineBaseAnimation();
	}

	private void OnChestClosed() {
		ExplodeShrine();
	}

	private void OnShrineClosed() {
		UnlockChestPhase();
	}

	private void OnAppearChestAnimationFinished() {
	}

	public void ParticleStart() {
		for (int i = 0; i < warps.Count; i++) {
			effects[i].Play();
		}
	}

	#region IActionable implementation
	public bool IsInstantActionBlocked() { return false; }
	public string GetInstantActionText() { return Localization.Get("GUI/ACTION_TRIGGER_USE"); }
	public string GetLongPressedActionText() { return Localization.Get("GUI/ACTION_TRIGGER_HOLD_TO_USE"); }
	/// <summary>
	/// Blocked for good once the shrine should explode, and during a battle while any active portal
	/// still has enemies to spawn.
	/// </summary>
	public bool IsLongPressedActionBlocked() { 
		bool blocked = false;
		if (shouldExplodeShrine) blocked = true;
		if (currentStatus == WaveStatus.Battle) {
			foreach(EnemyWarpSpawner warp in warps) {
				if (warp.isActive && warp.currentEnemiesToSpawn > 0) {
					blocked = true;
					break;
				}
			}
		}
		return blocked;			
	}
	#endregion

	#region Shrine animation
	private void PlayShrineBaseAnimation() {
		if (_shrineBaseOutlineTween != null) {
			_shrineBaseOutlineTween.Kill();
		}
		PlayShrineToFullAlphaAnimation();
	}

	/// <summary>
	/// The two fades call each other on completion, forming a loop: up to full alpha in 1 second,
	/// then after 1.25 seconds down to 0.3 over 1.35 seconds. Only the Kill calls end it.
	/// </summary>
	private void PlayShrineToFullAlphaAnimation() {
		_shrineBaseOutlineTween = shrineBaseOutline.DOFade(1, 1).SetEase(Ease.InQuad)
			.OnComplete(() => {
				PlayShrineToHalfAlphaAnimation();
			});
	}

	private void PlayShrineToHalfAlphaAnimation() {
		_shrineBaseOutlineTween = shrineBaseOutline.DOFade(0.3f, 1.35f)
			.SetEase(Ease.InQuad).SetDelay(1.25f)
			.OnComplete(() => {
				PlayShrineToFullAlphaAnimation();
			});
	}

	private void StopShrineBaseAnimation() {
		if (_shrineBaseOutlineTween != null) {
			_shrineBaseOutlineTween.Kill();
		}
		shrineBaseOutline.color = new Color(1, 1, 1, 0);
	}
	#endregion
	
}
