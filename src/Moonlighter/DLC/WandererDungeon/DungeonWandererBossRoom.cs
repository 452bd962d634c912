/*
 * Runs a two-phase boss room. On entry it teleports the hero to the room centre, hooks the hero's
 * death event, hides the HUD and detaches the camera. When the first boss dies,
 * InternalOnBossDeath starts a fade-to-white coroutine that moves the hero to a start point, swaps
 * Boss to bossPhase2 and replays the awake animation. When the second boss dies it records the
 * defeated culture, then either plays the end cinematic after 1 second or loads the town after 3.
 * The old boss's events are unsubscribed before Boss is reassigned, so the old boss's callbacks
 * stop reaching this room.
 */
using System.Collections;
using DG.Tweening;
using Moonlighter.DLC.WandererDungeon.Cinematics;
using UnityEngine;

namespace Moonlighter.DLC.WandererDungeon
{
	public class DungeonWandererBossRoom : DungeonBossRoom
	{

		#region Inspector Variables [ Exposed ]
		
		[Header("DungeonFinalBossRoom")]
		
		private BossBehaviour bossPhase1;
		public GameObject artPhaseOne;
		
		
		
		public GameObject artPhaseTwo;
		
		
		
		public BossBehaviour bossPhase2;
		
		
		
		private Vector2 bossInitialPosition;

		public float fadeInDuration = 0.6f;
		public float fadeOutDuration = 1f;
		
		[Header("Boss Transition")] 
		public SpriteRenderer fadeEffect = null;
		
		public AnimationCurve fadeInCurve = null;
		
		public AnimationCurve fadeOutCurve = null;
		
		public Transform willInitialPosition;
		
		public GameObject endGameCinematicPrefab;
		private EndDLCCinematic _endGameCinematic;
		
		#endregion
		private void Awake()
		{
			// The casts truncate the division, so a partial tile is dropped: for example, a floor
			// 500 wide with a tile size of 16 gives 31 slices, not 31.25.
			gridSlicesX = (int)(roomFloorWidth / 
			                    Constants.GetFloat("tileSize")); 
			gridSlicesY = (int)(roomFloorHeight / 
			                    Constants.GetFloat("tileSize"));
			
			if (endGameCinematicPrefab)
			{
				// The cinematic is created once per room and parented without keeping its world
				// position, so it sits in the room's local space.
				_endGameCinematic = Instantiate(endGameCinematicPrefab).GetComponent<EndDLCCinematic>();
				_endGameCinematic.transform.SetParent(transform, false);
				_endGameCinematic.transform.Reset();
			}
		}

		public override void EnterRoom()
		{
			CameraManager.Instance.followForwardPlayer = false;
			
			HeroMerchant.Instance.heroMerchantController.TeleportTo(transform.position);
			// Removing the handler before adding it means that entering the room again leaves
			// exactly one subscription on the static event.
			HeroMerchant.OnDie -= OnWillDeath;
			HeroMerchant.OnDie += OnWillDeath;

			// This is read before base.EnterRoom runs, so it reflects the state on arrival rather
			// than any change the base call makes.
			bool previouslyVisited = hasBeenVisited;

			base.EnterRoom();
			
			HUDManager.Instance.HideAll();
			CameraManager.Instance.StopFollowingTarget();
			CameraManager.Instance.SetFollowTarget(null);
			
			bossPhase1 = Boss;
			
			if (previouslyVisited)
			{
				// Passing true also finds the alert area while it is inactive, so it can be
				// switched back on during a revisit.
				GetComponentInChildren<DungeonRoomBossAlertArea>(true).gameObject.SetActive(true);
			}
		}

		public override void CameraFollowPlayer()
		{
			// Set the camera focus to the whole room if we enter it
			CameraManager.Instance.SetArea(cameraObjective.position + (Vector3.up * roomCenterYOffset), size, true);
			// Move the camera to the corresponding position
			CameraManager.Instance.SetFollowTarget(cameraObjective);
		}
		
		public void ReplaceBoss()
		{
			CameraManager.Instance.followForwardPlayer = false;
			
			Boss.OnBossEndedStartAnimation -= BossStartAnimationEnded;
			Boss.OnBossDeath -= InternalOnBossDeath;
			
			Boss = bossPhase2;
			
			Boss.gameObject.SetActive(true);

			StartBossAwakeAnimation();
		}

		private IEnumerator ReplaceBossCoroutine()
		{
			HUDManager.Instance.HideAll();
			// The screen fades to white, and the wait lasts 0.1 seconds longer than the fade (0.7
			// s with the defaults). The hero is therefore only moved once the screen is fully
			// covered.
			fadeEffect.DOColor(Color.white, fadeInDuration).SetEase(fadeInCurve);
			
			yield return new WaitForSeconds(fadeInDuration + .1f);

			HeroMerchant.Instance.transform.position = willInitialPosition.position;
			
			HeroMerchant.Instance.heroMerchantController.StopMovement();
			HeroMerchant.Instance.familiars.ForEach(x =>
			{
				x.ForceStatic();
			});
			
			GUIManager.Instance.canOpenPanels = false;
			GUIManager.Instance.canOpenPause = false;
			CameraManager.Instance.followForwardPlayer = false;
			
			Boss.OnBossEndedStartAnimation -= BossStartAnimationEnded;
			Boss.OnBossDeath -= InternalOnBossDeath;
			
			Boss = bossPhase2;
			
			Boss.gameObject.SetActive(true);

			
			// The white screen is held while the second boss is activated. With the defaults, the
			// whole transition takes 0.7 + 1.2 + 1 = 2.9 seconds before the awake animation
			// starts.
			yield return new WaitForSeconds(1.2f);
			
			fadeEffect.DOColor(Color.clear, fadeOutDuration).SetEase(fadeOutCurve);
			
			yield return new WaitForSeconds(fadeOutDuration);
			
			StartBossAwakeAnimation();

		}
		
		public override void InternalOnBossDeath()
		{
			// The phase is picked by which boss is current. Any boss other than bossPhase2 counts
			// as the first phase and leads to the transition.
			if (Boss != bossPhase2)
			{
				StartCoroutine("ReplaceBossCoroutine");
			}
			else
			{
				GameManager.Instance.bossDefeatedCulture = ItemMaster.Culture.Wanderer;
				if (_endGameCinematic)
				{
					DOVirtual.DelayedCall(1f, StartDLCEndCinematic);
				}
				else
				{
					DOVirtual.DelayedCall(3, () => GameManager.Instance.LoadTownSceneFromDungeon());
				}
			}
		}

		private void StartDLCEndCinematic()
		{
			_endGameCinematic.Play();
		}
		
		public void BossStartAnimationEnded()
		{
			AllowPlayerAndEnemyMovement();
			StartCameraFollowPlayer();
		}

        private void OnWillDeath()
        {
            // The handler unsubscribes itself, so one death triggers the results flow only once
            // per room entry.
            HeroMerchant.OnDie -= OnWillDeath;
            CameraManager.Instance.followForwardPlayer = false;
            CameraManager.Instance.RewindPixelatedEffect(0.5f);
            HUDManager.Instance.DisableBossHealthBarAndName();
		    GUIManager.Instance.GoToResultsPanel(false);
        }

        private void OnDestroy()
        {
            // OnDie is static, so without this the event would keep calling into a destroyed room.
            HeroMerchant.OnDie -= OnWillDeath;
            CameraManager.Instance.followForwardPlayer = false;
        } 
        
        /// <summary>
        /// Empty on purpose, so the base class's reset of the combat state does nothing in this
        /// room.
        /// </summary>
        protected override void ResetHeroMerchantIsInCombat() { }
	}
}
