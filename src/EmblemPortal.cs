/*
 * Drives a portal that absorbs the hero to leave town or a dungeon, and that brings the hero out
 * when a scene is entered through it. Start blocks the trigger. On a town arrival other than from
 * the main menu, or when spawnWill is set, it also holds panel changes and waits for the season
 * manager. ShowHeroMerchant later releases those panel changes. Entering runs in this order:
 * AbsorbPlayerAndTeleportPlayerToDungeon walks the hero to the absorb point, the walk tween's
 * completion calls PlayAbsorbAnimation, and LoadDungeon either loads the dungeon scene or shows
 * results. OnDoorOpened unblocks interaction, and OnClosedPortal destroys the object.
 */
using System;
using System.Collections;
using DarkTonic.MasterAudio;
using EvsaLin;
using EvsaLin.Languages.I2;
using EvsaLin.Platforms;
using DG.Tweening;
using Sirenix.OdinInspector;
using SeasonalBehaviours;
using UnityEngine;
using UnityEngine.UI;

public class EmblemPortal : MonoBehaviour, IActionable
{
	public IEnumerator Start()
	{
		this.animationHandler = base.GetComponent<SMAnimatorHandler>();
		// Stays blocked until OnDoorOpened clears it.
		this.trigger.SetBlocked(true);
		this.Init();
		// Captured before any wait. The camera check further down queries the scene again after
		// the wait.
		bool isTownSceneLoaded = GameManager.Instance.IsTownSceneLoaded();
		if ((isTownSceneLoaded && !GameManager.Instance.isTownLoadedFromMainmenu) || this.spawnWill)
		{
			GUIManager.Instance.PreventPanelChange();
			// Polls once per frame. The AllowPanelChange in ShowHeroMerchant's delayed call undoes
			// the PreventPanelChange above.
			while (!SeasonManager.Instance.Finished)
			{
				yield return null;
			}
		}
		if (isTownSceneLoaded)
		{
			this.OnTownLoadedFadeOut();
		}
		if (!GameManager.Instance.isTownLoadedFromMainmenu && GameManager.Instance.IsTownSceneLoaded())
		{
			CameraManager.Instance.TeleportCameraToPoint(Vector3.zero, true);
		}
		// Only a spawnWill portal inside a dungeon room subscribes, so leaving that room destroys
		// it.
		if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom && this.spawnWill)
		{
			DungeonManager.Instance.currentDungeonRoom.OnRoomExit += this.OnRoomExit;
		}
		yield break;
	}

	private void OnDestroy()
	{
		// Removes the handler from whichever room is current. Removing a handler that was never
		// added has no effect.
		if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom)
		{
			DungeonManager.Instance.currentDungeonRoom.OnRoomExit -= this.OnRoomExit;
		}
	}

	private void OnRoomExit()
	{
		// Detaches first so the room's event holds no handler for a destroyed object.
		DungeonManager.Instance.currentDungeonRoom.OnRoomExit -= this.OnRoomExit;
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public void Init()
	{
		this.trigger.ActivateWithCollider();
		this.isPortalOpen = false;
	}

	public void ShowHeroMerchant()
	{
		// Does nothing when the town came from the main menu, unless spawnWill is set.
		if (!GameManager.Instance.isTownLoadedFromMainmenu || this.spawnWill)
		{
			HeroMerchant.Instance.heroMerchantController.EnableHeroMerchantArt(true);
			HeroMerchant.Instance.heroMerchantController.AllowMovement();
			HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
			HeroMerchant.Instance.heroMerchantController.currentEquipedAbility.MakeAbilityAvailable();
			if (GameManager.Instance.IsTownSceneLoaded())
			{
				ShopManager.GiveWillBedBenefits(GameManager.Instance.currentGameSlot.townboardSaveInfo.GetBedLevel());
			}
			if (GameManager.Instance.IsTownSceneLoaded() || this.spawnWill)
			{
				// The hero appears 24 units below the portal, facing front.
				HeroMerchant.Instance.heroMerchantController.TeleportTo(base.transform.position - Vector3.up * 24f);
				HeroMerchant.Instance.heroMerchantController.SetDirection(HeroMerchantController.Direction.Front);
				// Outside town, meaning a spawnWill portal in a dungeon, the portal shuts behind
				// the hero at once.
				if (!GameManager.Instance.IsTownSceneLoaded())
				{
					this.trigger.DeactivateWithCollider();
					this.ClosePortal();
				}
				// After 0.1 s, ignoring time scale, the delayed call does four things. The hero
				// uses the equipped ability, panel changes are allowed again, and spawnWill is
				// cleared so later calls depend on the town check. The boss unlock animation also
				// plays unless bossDefeatedCulture is Developer.
				DOVirtual.DelayedCall(0.1f, delegate()
				{
					HeroMerchant.Instance.heroMerchantController.UseAbility();
					GUIManager.Instance.AllowPanelChange();
					this.spawnWill = false;
					if (GameManager.Instance.bossDefeatedCulture != ItemMaster.Culture.Developer)
					{
						GameManager.Instance.PlayUnlockBossAnimationAfterEmblem(false);
					}
				}, true);
			}
		}
	}

	public void OnDoorOpened()
	{
		this.trigger.SetBlocked(false);
		this.isDoorOpenedAnimationFinished = true;
	}

	private void OnTownLoadedFadeOut()
	{
		// In town the hero stays frozen and hidden until ShowHeroMerchant. The portal closes
		// unless the scene came through a portal or an emblem dungeon is saved.
		if (!GameManager.Instance.IsDungeonSceneLoaded())
		{
			HeroMerchant.Instance.heroMerchantController.ForbidMovement();
			HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
			if (!GameManager.Instance.isSceneLoadedFromEmblemPortal && GameManager.Instance.currentGameSlot.emblemDungeon == null)
			{
				this.ClosePortal();
			}
		}
		else if (GameManager.Instance.isSceneLoadedFromEmblemPortal)
		{
			this.trigger.UnblockInteraction();
		}
	}

	public void AbsorbPlayerAndTeleportPlayerToDungeon()
	{
		// Pauses the game for 3.5 s and locks panels and pause. It deactivates the trigger so it
		// cannot fire twice. The absorb animation starts only when the 0.5 s walk to
		// pointToAbsorbPlayer completes.
		if (this.isPortalActive)
		{
			GameManager.Instance.PauseGame(3.5f);
			GlobalAudioManager.Instance.masterMixer.FindSnapshot("Mixer_Normal").TransitionTo(0.2f);
			GUIManager.Instance.canOpenPanels = false;
			GUIManager.Instance.canOpenPause = false;
			HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
			HeroMerchant.Instance.heroMerchantController.ForbidMovement();
			HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint(new Vector2(this.pointToAbsorbPlayer.position.x, this.pointToAbsorbPlayer.position.y), 0.5f, true, true).OnComplete(new TweenCallback(this.PlayAbsorbAnimation));
			CameraManager.Instance.StopFollowingTarget();
			this.trigger.DeactivateWithCollider();
		}
	}

	private void ApplyPauseSnapshot()
	{
		GlobalAudioManager.Instance.masterMixer.FindSnapshot("Mixer_Pause").TransitionTo(0.2f);
		GlobalAudioManager.UpdateVolume(0.2f, 0f, true);
	}

	public void LoadDungeon()
	{
		if (this.isPortalActive)
		{
			GUIManager.Instance.canOpenPanels = true;
			// hasToRemoveDungeon defaults to true and is checked before the scene, so a portal
			// left at the default always goes to results.
			if (this.hasToRemoveDungeon)
			{
				// Panel changes are opened just long enough to switch panels, then held again.
				GUIManager.Instance.AllowPanelChange();
				GUIManager.Instance.GoToResultsPanel(false, false);
				GUIManager.Instance.PreventPanelChange();
			}
			else if (GameManager.Instance.IsTownSceneLoaded())
			{
				HeroMerchant.Instance.LoadDungeonSceneFromEmblemPortal();
				HeroMerchant.Instance.ChangeToDungeonMode();
				if (HeroMerchant.Instance.familiars != null)
				{
					foreach (FamiliarBase familiarBase in HeroMerchant.Instance.familiars)
					{
						familiarBase.OnChangeToTownArea();
					}
				}
			}
			else
			{
				// Example: in the boss room of a Normal dungeon during a boss battle, with a
				// culture other than Wanderer, endsRun is true. Results then get false and nothing
				// is saved.
				bool endsRun = DungeonManager.Instance.currentDungeonRoom == DungeonManager.Instance.bossRoom && DungeonManager.Instance.currentDungeonRoom is DungeonBossRoom && ((DungeonBossRoom)DungeonManager.Instance.currentDungeonRoom).isBossBattle;
				endsRun &= (DungeonManager.Instance.culture != ItemMaster.Culture.Wanderer);
				endsRun &= (DungeonManager.Instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Normal);
				GUIManager.Instance.AllowPanelChange();
				GUIManager.Instance.GoToResultsPanel(!endsRun, false);
				GUIManager.Instance.PreventPanelChange();
				if (!endsRun)
				{
					Debug.Log("EmblemPortal - Saving dungeon");
					// The saved dungeon also stops the town fade-out from closing the portal on
					// the next town load.
					GameManager.Instance.currentGameSlot.emblemDungeon = new DungeonSaveInfo(DungeonManager.Instance);
				}
			}
		}
	}

	public void PlayAbsorbAnimation()
	{
		if (this.isPortalActive)
		{
			MasterAudio.PlaySound("dungeon_entrance_slime_door_absorb", 1f, null, 0f, null, false, false);
			// Also sets canUsePendant and hides the hero's armor.
			this.portalAnimator.SetTrigger("AbsorbPlayer");
			HeroMerchant.Instance.heroMerchantController.OnExitGrass();
            HeroMerchant.Instance.canUsePendant = true;
			HeroMerchant.Instance.heroMerchantController.HideHeroMerchantArmor();
		}
	}

	public void DisableHeroMerchantArtFromPortalAnimation()
	{
		if (this.isPortalActive)
		{
			HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
		}
	}

	public void EnableHeroMerchantArtFromPortalAnimation()
	{
		HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
	}

	public void FinishedPlayingAbsorbAnimation()
	{
		this.warpParticleSystem.Stop();
	}

	public void OpenPortal()
	{
		this.portalAnimator.SetTrigger("OpenPortal");
	}

	public void ClosePortal()
	{
		this.portalAnimator.SetTrigger("ClosePortal");
	}

	public void UpdatePortalState()
	{
		this.portalAnimator.SetBool("isPortalOpen", this.isPortalOpen);
	}

	public void OnClosedPortal()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public bool IsInstantActionBlocked()
	{
		// The teleport action needs an active portal, a finished door animation and no open
		// inventory. The long-press action is always blocked and has empty text.
		return !this.isPortalActive || !this.isDoorOpenedAnimationFinished || GUIManager.Instance.currentInventory != null;
	}

	public string GetInstantActionText()
	{
		return Localization.Get("GUI/ACTION_TRIGGER_TELEPORT");
	}

	public bool IsLongPressedActionBlocked()
	{
		return true;
	}

	public string GetLongPressedActionText()
	{
		return string.Empty;
	}

	public ItemMaster.Culture dungeonType;

	/// <summary>
	/// Init sets this to false, and UpdatePortalState copies it to the animator's isPortalOpen
	/// bool.
	/// </summary>
	public bool isPortalOpen;

	public Animator portalAnimator;

	public Transform pointToAbsorbPlayer;

	/// <summary>
	/// AbsorbPlayerAndTeleportPlayerToDungeon, LoadDungeon, PlayAbsorbAnimation and
	/// DisableHeroMerchantArtFromPortalAnimation do nothing while this is false.
	/// </summary>
	public bool isPortalActive = true;

	public bool hasToRemoveDungeon = true;

	/// <summary>
	/// Marks a portal that lets the hero out inside a dungeon. The delayed call in ShowHeroMerchant
	/// clears it.
	/// </summary>
	public bool spawnWill;

	public ParticleSystem warpParticleSystem;

	public ActionTrigger trigger;

	private SMAnimatorHandler animationHandler;

	/// <summary>
	/// Set by OnDoorOpened and not reset anywhere in this class.
	/// </summary>
	private bool isDoorOpenedAnimationFinished;
}
