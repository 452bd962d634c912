/*
 * Plays a scripted intro cinematic as a chain of coroutines. Play activates the object, and
 * StartScene then runs each scene part in order, waiting for one to finish before starting the
 * next. ReturnToGame restores the state the intro changed, raises OnDLCIntroEnded and destroys
 * this object. Most later parts are arrays of CinematicStep run by DoStepsCoroutine, which sends
 * each step to Will, the camera or a spawned dummy NPC. Spawned NPCs are kept in _agents, keyed by
 * their DummyAgentScriptable, and are rebuilt between scenes. Bubble pop-ups are reused through
 * popUpPool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using Moonlighter.DLC.WandererDungeon.Town;
using SeasonalBehaviours;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace Moonlighter.DLC.WandererDungeon.Cinematics
{
	public class DLCIntroManager : MonoBehaviour
	{
		/// <summary>
		/// Raised at the end of ReturnToGame, just before this GameObject destroys itself.
		/// </summary>
		public event OnDLCIntroEndedDelegate OnDLCIntroEnded;

		/// <summary>
		/// Must be assigned before Play, because StartScene1Part1 invokes it with no null check.
		/// </summary>
		public SpawnDLCItemsDelegate         spawnDLCItems;


		[BoxGroup("scene1Part1References")]
		[SerializeField]
		private Scene1Part1References scene1Part1References;

		[BoxGroup("scene1Part2References")]
		[SerializeField]
		private Scene1Part2References scene1Part2References;

		[BoxGroup("scene1Part3References")]
		[SerializeField]
		private Scene1Part3References scene1Part3References;

		[BoxGroup("scene1Part4References")]
		[SerializeField]
		private Scene1Part4References scene1Part4References;

		[BoxGroup("scene2Part1References")]
		[SerializeField]
		private Scene2Part1References scene2Part1References;

		[BoxGroup("scene3Part1References")]
		[SerializeField]
		private Scene3Part1References scene3Part1References;

		[BoxGroup("scene3Part2References")]
		[SerializeField]
		private Scene3Part2References scene3Part2References;

		[BoxGroup("scene3Part3References")]
		[SerializeField]
		private Scene3Part3References scene3Part3References;

		[BoxGroup("scene3Part4References")]
		[SerializeField]
		private Scene3Part4References scene3Part4References;

		[BoxGroup("scene3Part5References")]
		[SerializeField]
		private Scene3Part5References scene3Part5References;

		[BoxGroup("scene3Part6References")]
		[SerializeField]
		private Scene3Part6References scene3Part6References;

		[BoxGroup("scene3Part7References")]
		[SerializeField]
		private Scene3Part7References scene3Part7References;

		[BoxGroup("scene3Part8References")]
		[SerializeField]
		private Scene3Part8References scene3Part8References;

		[BoxGroup("scene3Part9References")]
		[SerializeField]
		private Scene3Part9References scene3Part9References;

		[BoxGroup("scene3Part10References")]
		[SerializeField]
		private Scene3Part10References scene3Part10References;

		[BoxGroup("common")]
		[SerializeField]
		private PlaylistController playlistController;

		[BoxGroup("common")]
		[SerializeField]
		private GameObject popUpPrefab;

		[BoxGroup("common")]
		[SerializeField]
		private Vector3 popUpOffset = new Vector3(14f, 30f);

		[BoxGroup("common")]
		[SerializeField]
		private GameObject dummyAgentPrefab;

		[BoxGroup("common")]
		[SerializeField]
		private AgentSystem agentSystem;

		[BoxGroup("common")]
		[SerializeField]
		private DummyAgentScriptable willAgent;

		[BoxGroup("common")]
		[SerializeField]
		private DummyAgentScriptable cameraAgent;

		/// <summary>
		/// Lists filled at runtime and shown read-only in the inspector.
		/// </summary>
		[BoxGroup("dynamic")]
		[ReadOnly]
		[SerializeField]
		private List<GameObject> agentsSpawned;
		/// <summary>
		/// Inactive pop-ups waiting to be reused. GetPopUp takes from index 0 and ReturnPopUp
		/// deactivates a pop-up and appends it. ReturnToGame destroys whatever is in the list at
		/// that moment.
		/// </summary>
		[BoxGroup("dynamic")]
		[ReadOnly]
		[SerializeField]
		private List<GameObject> popUpPool;

		[BoxGroup("test")]
		[ReadOnly]
		[SerializeField]
		private List<GameObject> testAgents;

		[BoxGroup("test")]
		[ReadOnly]
		[SerializeField]
		private bool             isTesting;

		/// <summary>
		/// Set only in StartScene1Part4, and only when the shop is at level 2. ReturnToGame
		/// re-enables its obstacle if it was found.
		/// </summary>
		[BoxGroup("test")]
		[ReadOnly]
		[SerializeField]
		private GameObject       tableObstacleGameObject;


		/// <summary>
		/// One dummy NPC per scriptable, since SpawnAgents skips keys that already exist. A step
		/// with destroyAgent removes its entry, and DestroyAllAgents empties the map.
		/// </summary>
		private Dictionary<DummyAgentScriptable, DummyMind> _agents          = new Dictionary<DummyAgentScriptable, DummyMind>();
		private Dictionary<Agent, int>                      _agentsWithLiveDialogs = new Dictionary<Agent, int>();

		/// <summary>
		/// Holds the movement coroutine of the Will step that is running, so StopMovingWill can
		/// cancel it. It is cleared after each target is reached. Being static, it is shared by
		/// every instance of this class.
		/// </summary>
		private static Coroutine _moveWillCoroutine;
		/// <summary>
		/// The door's portal distance, saved in StartScene1Part3 before it is set to infinity and
		/// written back in ReturnToGame.
		/// </summary>
		private        float     _prevDistanceToOpen;

		/// <summary>
		/// Fallback speed, used wherever a step's movementSpeed is within 0.01 of zero.
		/// </summary>
		private const float speed = 50f;
		/// <summary>
		/// Radius within which the PositionChecker treats Will as having reached a path point.
		/// </summary>
		private const float arriveCheckRadius = 0.1f;

		/// <summary>
		/// The object is activated first, because Unity cannot start coroutines on an inactive
		/// GameObject.
		/// </summary>
		public void Play()
		{
			gameObject.SetActive(true);
			StartCoroutine(StartScene());
		}


		/// <summary>
		/// Each yield on StartCoroutine waits until that part ends, so parts never overlap.
		/// StartScene2Part1 returns right after setting up its steps, which lets StartScene3Part1
		/// start at once and wait on the same town event.
		/// </summary>
		private IEnumerator StartScene()
		{

			yield return StartCoroutine(StartScene1Part1());
			yield return StartCoroutine(StartScene1Part2());
			yield return StartCoroutine(StartScene1Part3());
			yield return StartCoroutine(StartScene1Part4());

			yield return StartCoroutine(StartScene2Part1());

			yield return StartCoroutine(StartScene3Part1());
			yield return StartCoroutine(StartScene3Part2());
			yield return StartCoroutine(StartScene3Part3());
			yield return StartCoroutine(StartScene3Part4());
			yield return StartCoroutine(StartScene3Part5());
			yield return StartCoroutine(StartScene3Part6());
			yield return StartCoroutine(StartScene3Part7());
			yield return StartCoroutine(StartScene3Part8());
			yield return StartCoroutine(StartScene3Part9());
			yield return StartCoroutine(StartScene3Part10());

			yield return StartCoroutine(ReturnToGame());
		}

		private IEnumerator StartScene1Part1()
		{
			var refs = scene1Part1References;

			// Cinematic mode stays on for the whole intro; nothing shown here clears it.
			HUDManager.cinematicMode = true;
			spawnDLCItems();

			yield return null;

			PlaylistManager.Instance.PauseAllPlaylists();
			// The volume is set to zero instantly before the playlist starts, so the intro music
			// then fades in from silence over one second.
			playlistController.FadeToVolume(0f, 0f);
			playlistController.StartPlaylist("DLCIntroPlaylist");
			playlistController.FadeToVolume(1f, 1f);

			refs.canvasGroup.alpha = 0f;

			var fadeTime = refs.fadeTime;
			var showTime = refs.showTime;

			// Two tweens run on the same group. The first fades in over fadeTime. The second is
			// delayed by fadeTime + showTime and fades out over half of fadeTime. With fadeTime 2
			// and showTime 3, the text is fully visible from 2 s to 5 s and gone at 6 s.
			refs.canvasGroup.DOFade(1f, fadeTime);

			var t = refs.canvasGroup.DOFade(0f, fadeTime * 0.5f)
			             .SetDelay(fadeTime + showTime)
			             .OnStart(delegate
			                      {
				                      // The sound is scheduled from the moment the fade-out
				                      // starts, soundDelay seconds later. It runs as its own
				                      // coroutine, so it can play after this part has already
				                      // ended.
				                      StartCoroutine(WaitAndCall(refs.soundDelay, delegate { MasterAudio.PlaySound(refs.soundName); }));
			                      });

			// Waiting on the fade-out tween alone covers the whole sequence, because that tween is
			// delayed past the fade-in.
			yield return t.WaitForCompletion();
		}

		/// <summary>
		/// Runs on this component, so the callback is lost if the object is destroyed or disabled
		/// before the wait ends.
		/// </summary>
		private IEnumerator WaitAndCall(float wait, Action callback)
		{
			yield return new WaitForSeconds(wait);
			callback?.Invoke();
		}

		private IEnumerator StartScene1Part2()
		{
			var refs = scene1Part2References;

			HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();

			MoveCameraToBed();

			TimeManagerV2.Instance.ChangeToAfternoon();

			var animator = refs.sleepingWillAnimator;
			if (animator)
			{
				// The sleeping Will sprite is placed at the bed's position plus a configured
				// offset.
				animator.transform.position = FindObjectOfType<Bed>().transform.position + refs.offsetFromBedToWillSleeping;
				animator.gameObject.SetActive(true);
				animator.Play("Sleep");
			}

			var fading = true;
			// FadeIn reports completion only through its callback, so a local flag is polled once
			// per frame until it flips.
			GUIManager.Instance.FadeIn(delegate { fading = false; }, 0.5f, true);
			while (fading) yield return null;

			playlistController.FadeToVolume(0f, 0.1f);

			// The total time for this part is willSleepBeforeEarthquakeTime + earthQuake.time +
			// willSleepAfterEarthquakeTime. The rumble runs on its own, and earthQuake.time is the
			// time allowed for it to play.
			yield return new WaitForSeconds(refs.willSleepBeforeEarthquakeTime);

			CameraManager.Instance.StopFollowingTarget();
			animator.Play("Disturbed");
			PlayEarthQuake(refs.earthQuake);

			yield return new WaitForSeconds(refs.earthQuake.time);

			yield return new WaitForSeconds(refs.willSleepAfterEarthquakeTime);

		}

		private IEnumerator StartScene1Part3()
		{
			var refs = scene1Part3References;

			var fading = true;
			// The screen is faded out before checking the loading state, so the loading panel or
			// the camera jump happens behind the fade.
			GUIManager.Instance.FadeOut(delegate { fading = false; }, 0.5f);
			while (fading) yield return null;

			// Spawning and seasonal setup may still be running. In that case the loading panel is
			// shown and both conditions are polled every frame until both are true.
			if (!DLCSpawner.IsEverythingSpawned() || !SeasonManager.Instance.Finished)
			{
				GUIManager.Instance.GoToDungeonLoadingPanel();
				while (!DLCSpawner.IsEverythingSpawned() || !SeasonManager.Instance.Finished) yield return null;
				GUIManager.Instance.DisableCurrentPanel();

				fading = true;
				// This branch starts no fade itself. The flag clears only when GUIManager raises
				// OnFadeIn, and the handler then removes itself so it fires at most once.
				Action del = null;
				del = delegate
				      {
					      fading = false;
					      GUIManager.Instance.OnFadeIn -= del;
				      };
				GUIManager.Instance.OnFadeIn += del;
			}
			else
			{
				fading = true;
				GUIManager.Instance.FadeIn(delegate { fading = false; }, 0.5f, true);
			}

			// Every ActionTrigger is blocked for the rest of the intro. ReturnToGame unblocks
			// them.
			Array.ForEach(FindObjectsOfType<ActionTrigger>(), trigger => { trigger.BlockInteraction(); });

			var wandererWorldDungeonDoor = FindObjectOfType<WandererWorldDungeonDoor>();
			// The door's component is disabled and its distance is set to infinity, so no finite
			// distance can open the portal during the cinematic. The earlier distance is kept in
			// _prevDistanceToOpen.
			wandererWorldDungeonDoor.enabled = false;
			wandererWorldDungeonDoor.GetComponent<Animator>().Play("Crack");
			_prevDistanceToOpen = wandererWorldDungeonDoor.distanceToOpenPortal;
			wandererWorldDungeonDoor.distanceToOpenPortal = float.PositiveInfinity;

			// The camera jumps while the screen is still dark, and only then does the part wait
			// for the fade-in.
			MoveCameraToDungeonEntrances(wandererWorldDungeonDoor.transform.position);

			while (fading) yield return null;

			// Hides the sleeping Will used in part 2, which is no longer on screen.
			scene1Part2References.sleepingWillAnimator.gameObject.SetActive(false);

			yield return new WaitForSeconds(refs.beforeEarthQuake);
			// The quakes play back to back, and each waits its own time before the next starts. An
			// empty array goes straight to the afterEarthQuake wait.
			for (var i = 0; i < refs.earthQuakes.Length; i++)
			{
				PlayEarthQuake(refs.earthQuakes[i]);
				yield return new WaitForSeconds(refs.earthQuakes[i].time);
			}

			yield return new WaitForSeconds(refs.afterEarthQuake);

			fading = true;
			GUIManager.Instance.FadeOut(delegate { fading = false; }, 0.5f);
			while (fading) yield return null;
		}

		private IEnumerator StartScene1Part4()
		{
			var refs = scene1Part4References;

			TimeManagerV2.Instance.ChangeToMorning();

			MoveCameraToBed();

			HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();

			ShopManager.Instance.PlayWillBedAnimation();

			// At shop level 2, the table's navigation obstacle is turned off and the map is
			// regenerated, so pathfinding no longer sees it until ReturnToGame turns it back on.
			if (ShopManager.Instance.shopLevel == 2)
			{
				tableObstacleGameObject = GameObject.Find("Table_Bound_Visitor");
				if (tableObstacleGameObject)
				{
					var polyNavObstacle = tableObstacleGameObject.GetComponent<PolyNavObstacle>();
					if (polyNavObstacle)
					{
						polyNavObstacle.enabled = false;
						PolyNav2D.current.GenerateMap(true);
					}
				}
			}

			var waiting = true;
			// The wake listener is added before the fade starts, so the end of the animation
			// cannot be missed. The loop continues only when both the fade and the animation have
			// finished.
			ShopManager.OnWillWakeAnimationEndedDelegate del = delegate { waiting = false; };
			ShopManager.OnWillWakeAnimationEnded             += del;

			var fading = true;

			GUIManager.Instance.FadeIn(delegate { fading = false; }, 0.5f, true);
			while (fading || waiting) yield return null;

			ShopManager.OnWillWakeAnimationEnded -= del;
			
			MasterAudio.PlaySound(refs.tocTocSound);
			StartCoroutine(WaitAndCall(refs.tocToc2Delay, delegate { MasterAudio.PlaySound(refs.tocToc2Sound); }));


			// Panels, pause and player control of Will stay locked until ReturnToGame.
			GUIManager.Instance.canOpenPanels = false;
			GUIManager.Instance.canOpenPause  = false;
			TutorialUtils.PreventWillMovement();

			var heroMerchantPosition = HeroMerchant.Instance.transform.position;
			var popUp                = GetPopUp();
			// The warning bubble appears above Will at popUpOffset and is returned to the pool
			// after exclamationWaitTime.
			popUp.transform.position = heroMerchantPosition + popUpOffset;
			popUp.gameObject.SetActive(true);
			popUp.Play("Warning");

			yield return new WaitForSeconds(refs.exclamationWaitTime);

			ReturnPopUp(popUp);

			var shopReferences = ShopManager.Instance.references;
			// Will walks to the shop exit at the default speed. The do-while waits at least one
			// frame, then checks the distance every frame until it is within distanceToFadeOut.
			var moveWill       = StartCoroutine(MoveWillWithPathfinding(shopReferences.shopExit.position, speed));

			var distance = 0f;
			do
			{
				yield return null;
				distance = Vector2.Distance(shopReferences.shopExit.position, HeroMerchant.Instance.transform.position);
			} while (distance > refs.distanceToFadeOut);

			fading = true;
			GUIManager.Instance.FadeOut(delegate { fading = false; }, 0.5f);
			while (fading) yield return null;

			// The walk is stopped only after the fade-out ends, so Will keeps moving while the
			// screen darkens.
			StopCoroutine(moveWill);
			HeroMerchant.Instance.heroMerchantController.StopMoveAutomatically();

			yield return new WaitForSeconds(1f);

			// Leaves the shop for the village one second after the screen goes black.
			shopReferences.shopEntranceDoor.GoToVillage();
		}

		private IEnumerator StartScene2Part1()
		{
			var refs = scene2Part1References;

			// Removes every town Citizen so that only the intro's dummy NPCs are left.
			Array.ForEach(FindObjectsOfType<Citizen>(), citizen => { Destroy(citizen.gameObject); });

			DestroyAllAgents();
			SpawnAgents(refs.spawns);

			CameraManager.Instance.TeleportCameraToPoint(VillageManager.Instance.willShopOutdoorEntrancePoint.transform.position, true);

			// One frame is waited, then the part holds until Will can move again before taking
			// control away.
			yield return null;

			while (!HeroMerchant.Instance.heroMerchantController.canMove) yield return null;

			GUIManager.Instance.canOpenPanels = false;
			GUIManager.Instance.canOpenPause  = false;
			TutorialUtils.PreventWillMovement();

			// The steps are not awaited, so this part returns at once. When
			// OnGoToDungeonsEntrances fires, the handler stops the steps and any Will movement
			// still running, then removes itself.
			var steps = StartCoroutine(DoStepsCoroutine(refs.steps));

			Action del = null;
			del = delegate
			      {
				      StopCoroutine(steps);
				      StopMovingWill();
				      TownManager.Instance.OnGoToDungeonsEntrances -= del;
			      };
			TownManager.Instance.OnGoToDungeonsEntrances += del;
		}

		private IEnumerator StartScene3Part1()
		{
			var refs = scene3Part1References;

			// This waits for the same town event that ends the part 2 steps, then replaces the
			// NPCs with this scene's set.
			var waiting = true;

			Action del = null;
			del = delegate
			      {
				      waiting                                      = false;
				      TownManager.Instance.OnGoToDungeonsEntrances -= del;
			      };
			TownManager.Instance.OnGoToDungeonsEntrances += del;
			while (waiting) yield return null;

			DestroyAllAgents();
			SpawnAgents(refs.spawns);

			while (!HeroMerchant.Instance.heroMerchantController.canMove) yield return null;


			GUIManager.Instance.canOpenPanels = false;
			GUIManager.Instance.canOpenPause  = false;
			TutorialUtils.PreventWillMovement();

			yield return StartCoroutine(DoStepsCoroutine(refs.steps));
		}

		private IEnumerator StartScene3Part2()
		{
			var refs = scene3Part2References;
			// This part only runs its step array and keeps whatever agents earlier parts left in
			// _agents.
			yield return StartCoroutine(DoStepsCoroutine(refs.steps));
		}

		private IEnumerator StartScene3Part3()
		{
			var refs = scene3Part3References;
			yield return StartCoroutine(DoStepsCoroutine(refs.steps));
		}

		private IEnumerator StartScene3Part4()
		{
			var refs = scene3Part4References;
			yield return StartCoroutine(DoStepsCoroutine(refs.steps));
		}

		private IEnumerator StartScene3Part5()
		{
			var refs = scene3Part5References;
			yield return StartCoroutine(DoStepsCoroutine(refs.steps));
		}

		private IEnumerator StartScene3Part6()
		{
			var refs = scene3Part6References;
			yield return StartCoroutine(DoStepsCoroutine(refs.steps));
		}

		private IEnumerator StartScene3Part7()
		{
			var refs = scene3Part7References;
			yield return StartCoroutine(DoStepsCoroutine(refs.steps));
		}

		private IEnumerator StartScene3Part8()
		{
			var refs = scene3Part8References;

			// Like parts 2 and 3 of this scene, all current NPCs are replaced by this scene's
			// spawns before the steps run.
			DestroyAllAgents();
			SpawnAgents(refs.spawns);

			yield return StartCoroutine(DoStepsCoroutine(refs.steps));
		}

		private IEnumerator StartScene3Part9()
		{
			var refs = scene3Part9References;
			yield return StartCoroutine(DoStepsCoroutine(refs.steps));
		}

		private IEnumerator StartScene3Part10()
		{
			var refs = scene3Part10References;
			yield return StartCoroutine(DoStepsCoroutine(refs.steps));
		}

		private IEnumerator ReturnToGame()
		{
			// Waits one frame before the state is restored.
			yield return null;

			DestroyAllAgents();

			var wandererWorldDungeonDoor = FindObjectOfType<WandererWorldDungeonDoor>();
			// Restores the door's saved portal distance and re-enables the door, leaving the
			// portal open and openable by distance.
			wandererWorldDungeonDoor.distanceToOpenPortal = _prevDistanceToOpen;
			wandererWorldDungeonDoor.enabled              = true;
			wandererWorldDungeonDoor.isPortalOpen         = true;
			wandererWorldDungeonDoor.openByDistance       = true;

			CameraManager.Instance.SetDungeonEntrancesArea();
			// This is the same null-target call the camera steps make when cameraFollowWill is
			// set.
			CameraManager.Instance.SetFollowTarget(null);
			HUDManager.Instance.ShowAll(true);

			GUIManager.Instance.canOpenPanels = true;
			GUIManager.Instance.canOpenPause  = true;

			TutorialUtils.AllowWillMovement();

			Array.ForEach(FindObjectsOfType<ActionTrigger>(), trigger => { trigger.UnblockInteraction(); });

			// Only pop-ups that are in the pool at this moment are destroyed.
			popUpPool.ForEach(Destroy);
			popUpPool.Clear();

			// This stays null unless StartScene1Part4 ran at shop level 2. In that case Unity's
			// null check skips the restore.
			if (tableObstacleGameObject)
			{
				var polyNavObstacle = tableObstacleGameObject.GetComponent<PolyNavObstacle>();
				if (polyNavObstacle)
					polyNavObstacle.enabled = true;
			}

			// Listeners run while this object still exists. The destroy happens right after.
			OnDLCIntroEnded?.Invoke();

			Destroy(gameObject);
		}

		private void DestroyAllAgents()
		{
			// Destroys each spawned NPC's GameObject and empties the map, so the next SpawnAgents
			// creates new ones.
			_agents.ForEach((scriptable, mind) => { Destroy(mind.gameObject); });
			_agents.Clear();
		}
		
		private void SpawnAgents(DummyAgentSpawn[] spawns)
		{
			for (var i = 0; i < spawns.Length; i++)
			{
				var spawn = spawns[i];
				// Entries with no NPC, entries for Will or the camera (which are handled
				// elsewhere), and entries already spawned are skipped. With two spawns for the
				// same scriptable, the first one wins.
				if (spawn.npc && spawn.npc       != willAgent
				              && spawn.npc       != cameraAgent
				              && !_agents.ContainsKey(spawn.npc))
				{
					// The agent is created as a child of the spawn transform, so it appears at
					// that point. Its facing is then forced if faceDirection is non-zero.
					var mind = CreateNewAgent(spawn.npc, spawn.transform).Mind() as DummyMind;
					_agents[spawn.npc] = mind;
					ForceAgentFaceDirection(mind, spawn.faceDirection);
				}
			}
		}
		
		private void StopMovingWill()
		{
			// Cancels the running Will walk, if there is one, and then tells the controller to
			// stop its automatic move.
			if (_moveWillCoroutine != null) StopCoroutine(_moveWillCoroutine);
			HeroMerchant.Instance.heroMerchantController.StopMoveAutomatically();
		}


		/// <summary>
		/// One action in a scene. npc chooses the actor: willAgent walks through targets,
		/// cameraAgent follows Will or pans to targets[0], and a spawned NPC either speaks its
		/// terms or walks its targets. With join set, the next step starts in the same frame
		/// instead of waiting. A movementSpeed near zero means the default speed. A zero facing
		/// vector means the facing is not forced.
		/// </summary>
		[Serializable]
		public struct CinematicStep
		{
			public DummyAgentScriptable npc;

			[FoldoutGroup("common")]
			public float initialDelay;
			[FoldoutGroup("common")]
			public bool join;
			[FoldoutGroup("common")]
			public bool destroyAgent;
			[FoldoutGroup("common")]
			public Transform[] targets;

			[FoldoutGroup("conversation")]
			public I2Term[] terms;
			[FoldoutGroup("conversation")]
			public bool flipX;
			[FoldoutGroup("conversation")]
			public bool flipY;
			[FoldoutGroup("conversation")]
			[Tooltip("Dialog Time to Live (in seconds)")]
			public float dialogTtl;

			[FoldoutGroup("bubble")]
			public string bubbleAnimation;
			[FoldoutGroup("bubble")]
			public float bubbleWaitTime;

			[FoldoutGroup("camera")]
			public bool cameraFollowWill;

			[FoldoutGroup("movement")]
			public float movementSpeed;
			[FoldoutGroup("movement")]
			public Vector2 faceDirection;
			[FoldoutGroup("movement")]
			public Vector2 willFaceDirection;
		}
		
		/// <summary>
		/// Places one dummy NPC at a transform with an optional starting facing; a zero vector
		/// leaves the facing as it is.
		/// </summary>
		[Serializable]
		public struct DummyAgentSpawn
		{
			public DummyAgentScriptable npc;
			public Transform            transform;
			public Vector2              faceDirection;
		}
		
		/// <summary>
		/// Runs the steps in array order. A step that is not joined blocks until its coroutine
		/// ends, because Unity waits when a Coroutine is yielded.
		/// </summary>
		private IEnumerator DoStepsCoroutine(CinematicStep[] steps)
		{
			for (var i = 0; i < steps.Length; i++)
			{
				var step      = steps[i];
				var coroutine = StartCoroutine(DoStepCoroutine(step, _agents));

				if (!step.join) yield return coroutine;

				// Requires step.npc to be a spawned agent, since the indexer throws otherwise. The
				// DialogEndedChecker is removed and a DOTween delayed call sends the hide message
				// instead. Passing false for ignoreTimeScale makes the delay follow the time
				// scale. For a joined step, the timer starts as soon as the step begins rather
				// than when it ends.
				if (step.dialogTtl > 0f)
				{
					var agent = _agents[step.npc];
					Destroy(agent.Dialog.GetComponent<DialogEndedChecker>());
					DOVirtual.DelayedCall(step.dialogTtl, () => { agent.Owner.SendAgentMessage(new HideTextDialogMessage()); }, false);
				} 
			}
		}

		private IEnumerator DoStepCoroutine(CinematicStep step, Dictionary<DummyAgentScriptable, DummyMind> agents)
		{
			// Checks run in order: Will, then camera, then spawned NPC. A step whose npc matches
			// none of them only applies Will's facing and its bubble.
			var isNPC    = agents.TryGetValue(step.npc, out var agent);
			var isWill   = step.npc == willAgent;
			var isCamera = step.npc == cameraAgent;

			if (step.initialDelay > 0f) yield return new WaitForSeconds(step.initialDelay);

			if (isWill)
			{
				for (var j = 0; j < step.targets.Length; j++)
				{
					// Walks Will through each target in order, one pathfinding walk per target,
					// and waits for each walk to finish before the next.
					_moveWillCoroutine = StartCoroutine(MoveWillWithPathfinding(step.targets[j].position, Math.Abs(step.movementSpeed) < 0.01f ? speed : step.movementSpeed));
					yield return _moveWillCoroutine;
					_moveWillCoroutine = null;
				}
			}
			else if (isCamera)
			{
				// cameraFollowWill takes priority over targets. Otherwise the camera pans to the
				// first target only.
				if (step.cameraFollowWill)
				{
					CameraManager.Instance.SetFollowTarget(null);
				}
				else if (step.targets.Length > 0)
				{
					CameraManager.Instance.StopFollowingTarget();
					
					var target = step.targets[0].position;
					// The pan lasts distance divided by speed, including any z difference. For 200
					// units at the default speed of 50, it takes 4 seconds. This step does not
					// wait for the pan to finish.
					var dif    = target - CameraManager.Instance._camera.transform.position;
					
					CameraManager.Instance.MoveTo(target, dif.magnitude / (Math.Abs(step.movementSpeed) < 0.01f ? speed : step.movementSpeed), false, false, true);
				}
			}
			else if (isNPC)
			{
				// If there are terms, the step is a conversation only, and targets, destroyAgent
				// and faceDirection-only facing are ignored.
				if (step.terms.Length > 0)
				{
					yield return StartCoroutine(StartConversation(step.terms, agent, step.flipX, step.flipY, step.dialogTtl == 0f, step.faceDirection, step.willFaceDirection));
				}
				else
				{
					for (var j = 0; j < step.targets.Length; j++)
					{
						// Facing overrides are released before each walk so the walk animation can
						// turn the NPC.
						agent.GetComponent<VisitorAnimations>().StopOverridingFacing(0f);
						var waiting               = true;
						agent.Owner.Body().Speed = Math.Abs(step.movementSpeed) < 0.01f ? speed : step.movementSpeed;
						TutorialUtils.MoveAgentTo(step.targets[j].position, agent, delegate { waiting = false; });
						while (waiting) yield return null;
					}

					// The NPC is destroyed and removed from the map when the walk ends. Otherwise
					// it is turned to faceDirection.
					if (step.destroyAgent)
					{
						Destroy(agent.gameObject);
						agents.Remove(step.npc);
					}
					else
					{
						ForceAgentFaceDirection(step.npc, step.faceDirection);
					}
				}
			}

			// Will's facing is applied after every kind of step, unless the vector is zero.
			ForceWillFaceDirection(step.willFaceDirection);
			
			if (!string.IsNullOrEmpty(step.bubbleAnimation))
			{
				Transform bubbleReferenceTransform = null;
				// The lookup is repeated because destroyAgent may have removed the NPC. In that
				// case, and for the camera, no bubble is shown.
				if (agents.TryGetValue(step.npc, out agent))
				{
					bubbleReferenceTransform = agent.transform;
				}
				else if (isWill)
				{
					bubbleReferenceTransform = HeroMerchant.Instance.transform;
				}

				if (bubbleReferenceTransform)
				{
					var popUp = GetPopUp();
					popUp.transform.position = bubbleReferenceTransform.position + popUpOffset;
					popUp.gameObject.SetActive(true);
					
					popUp.Play(step.bubbleAnimation);
					yield return new WaitForSeconds(step.bubbleWaitTime);

					// The bubble is held for bubbleWaitTime seconds and then returned to the pool,
					// so the step lasts that long.
					ReturnPopUp(popUp);
				}
			}
		}

		/// <summary>
		/// A zero-length vector means "keep the current facing", so nothing is done.
		/// </summary>
		private void ForceAgentFaceDirection(DummyAgentScriptable npc, Vector2 faceDirection)
		{
			if (Math.Abs(faceDirection.magnitude) < 0.01f) return;
			_agents.TryGetValue(npc, out var agent);
			ForceAgentFaceDirection(agent, faceDirection);
		}
		
		private void ForceWillFaceDirection(Vector2 faceDirection)
		{
			if (Math.Abs(faceDirection.magnitude) < 0.01f) return;
			HeroMerchant.Instance.heroMerchantController.UpdateDirection(faceDirection.x, faceDirection.y);
		}

		/// <summary>
		/// Picks the dominant axis of the vector. It is horizontal when |x| equals the larger
		/// component within 0.01, so ties go horizontal. Otherwise it is vertical. The sign then
		/// gives the side. For (0.3, -0.8), 0.8 - 0.3 = 0.5, so the axis is vertical, y is
		/// negative, and the NPC faces down.
		/// </summary>
		private void ForceAgentFaceDirection(DummyMind agent, Vector2 faceDirection)
		{
			var fd = faceDirection.NormalizeOneDimensional();
			var va = agent.GetComponent<VisitorAnimations>();
			if (Math.Abs(Mathf.Max(Math.Abs(fd.x), Math.Abs(fd.y)) - Math.Abs(fd.x)) < 0.01f)
			{
				if (Mathf.Sign(fd.x) > 0f)
				{
					va.OverrideFacingRight();
				}
				else
				{
					va.OverrideFacingLeft();
				}
			}
			else
			{
				if (Mathf.Sign(fd.y) > 0f)
				{
					va.OverrideFacingUp();
				}
				else
				{
					va.OverrideFacingDown();
				}
			}
		}
		
		/// <summary>
		/// Wraps one localization term key.
		/// </summary>
		[Serializable]
		public struct I2Term
		{
			public string term;
		}

		private IEnumerator StartConversation(I2Term[] i2Terms,
		                                      DummyMind agent,
		                                      bool flipX = false,
		                                      bool flipY = false,
		                                      bool hideDialog = true,
		                                      Vector2 faceDirection = default,
		                                      Vector2 willFaceDirection = default)
		{
			// With no facing given, the NPC faces along the vector from itself to Will, and Will
			// faces the reverse, so the two face each other.
			var dir = Math.Abs(faceDirection.magnitude) < 0.01f
				          ? (Vector2)(HeroMerchant.Instance.transform.position - agent.transform.position)
				          : faceDirection;
			
			var willDir = Math.Abs(willFaceDirection.magnitude) < 0.01f
				              ? -dir
				              : willFaceDirection;
			
			ForceAgentFaceDirection(agent, dir);
			HeroMerchant.Instance.heroMerchantController.UpdateDirection(willDir.x, willDir.y);
			
			agent.Dialog.IsFlippedHorizontal = flipX;
			agent.Dialog.IsFlippedVertical   = flipY;
			for (var i = 0; i < i2Terms.Length; i++)
			{
				// Each term is localized and split on the "(n)" marker into separate dialog lines,
				// with empty pieces dropped. "A(n)(n)B" shows "A" and then "B". Each line waits
				// for its completion callback.
				var translation = EvsaLin.Languages.I2.Localization.Get(i2Terms[i].term);
				var terms = translation.Split(new[] { "(n)" },
				                              StringSplitOptions.RemoveEmptyEntries);

				for (var j = 0; j < terms.Length; j++)
				{
					var waiting = true;
					TutorialUtils.StartConversation(terms[j],
					                                agent,
					                                delegate { waiting = false; });

					while (waiting) yield return null;
				}

				// The dialog is hidden after each term only when hideDialog is true. A half-second
				// pause follows every term in both cases.
				if (hideDialog)
					agent.Owner.SendAgentMessage(new HideTextDialogMessage());

				yield return new WaitForSeconds(0.5f);
			}
		}

		/// <summary>
		/// Instantiates the dummy prefab under parent, swaps in the given animator controller, and
		/// initialises the agent with agentSystem. The prefab must carry Agent and Animator
		/// components.
		/// </summary>
		private Agent CreateNewAgent(RuntimeAnimatorController refsCopAnimator, Transform parent)
		{
			var agentGameObject = Instantiate(dummyAgentPrefab, parent);
			agentGameObject.transform.Reset();
			var agent = agentGameObject.GetComponent<Agent>();

			var animator = agentGameObject.GetComponent<Animator>();
			animator.runtimeAnimatorController = refsCopAnimator;

			agent.Init(agentSystem);
			return agent;
		}

		
		private Agent CreateNewAgent(DummyAgentScriptable agentInfo, Transform parent)
		{
			var agent = CreateNewAgent(agentInfo.animator, parent);

			// The mind is cast with as, so it is null when the prefab's mind is not a DummyMind.
			var mind = agent.Mind() as DummyMind;
			mind.citizenName = agentInfo.name;
			mind.portrait    = agentInfo.portrait;

			return agent;
		}

		private IEnumerator MoveWillWithPathfinding(Vector3 position, float overrideSpeed, Action endCallback = null, Action<Vector2> pathInnerPointReached = null)
		{
			// A target outside the nav mesh is moved to the closest edge point before the path is
			// requested.
			if (!PolyNav2D.current.PointIsValid(position))
				position = PolyNav2D.current.GetCloserEdgePoint(position);

			var waiting = true;

			Vector2[] path = null;
			var       heroMerchantPosition = HeroMerchant.Instance.transform.position;
			// FindPath returns its result through the callback, so the coroutine polls the flag
			// until the path arrives.
			PolyNav2D.current.FindPath(heroMerchantPosition, position, delegate(Vector2[] _path)
			                                                           {
				                                                           path    = _path;
				                                                           waiting = false;
			                                                           });
			while (waiting) yield return null;
			// Each path point is reached with a timed move, lasting the distance from the previous
			// point divided by the speed. Two points 100 apart at speed 50 take 2 seconds. Arrival
			// is confirmed by a PositionChecker within 0.1 units.
			for (var i = 0; i < path.Length; i++)
			{
				var target   = path[i];
				var distance = Vector2.Distance(target, heroMerchantPosition);
				HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint(target, distance / overrideSpeed, true, false);
				waiting = true;

				var checker = TutorialChecker.Create<PositionChecker>(HeroMerchant.Instance.gameObject, delegate { waiting = false; });
				checker.Init(target, arriveCheckRadius);

				while (waiting) yield return null;
				
				pathInnerPointReached?.Invoke(target);
				
				// The next leg is measured from the planned point, not from Will's actual
				// position.
				heroMerchantPosition = target;
				yield return null;
			}
			endCallback?.Invoke();
		}

		[Serializable]
		public struct DummyAgentMovements
		{
			public Transform agentHolder;
			public float     initialDelay;
			public Transform[] destinations;
		}

		/// <summary>
		/// A movement of -1 walks through every destination in order, and a value of 0 or more
		/// walks only that index. The initial delay applies only for -1 or 0, so a later single
		/// move such as index 2 starts at once.
		/// </summary>
		private IEnumerator MoveAgent(DummyAgentMovements agentMovements, int movement = -1, Action callback = null)
		{
			if (movement == -1 || movement == 0)
			{
				if (agentMovements.initialDelay > 0f) yield return new WaitForSeconds(agentMovements.initialDelay);
			}

			var agent   = agentMovements.agentHolder.GetComponentInChildren<DummyMind>();
			var waiting = true;

			if (movement >= 0)
			{
				TutorialUtils.MoveAgentTo(agentMovements.destinations[movement].position, agent, delegate { waiting = false; });
				while (waiting) yield return null;
			}
			else
			{
				for (var i = 0; i < agentMovements.destinations.Length; i++)
				{
					waiting = true;
					TutorialUtils.MoveAgentTo(agentMovements.destinations[i].position, agent, delegate { waiting = false; });
					while (waiting) yield return null;
				}
			}

			callback?.Invoke();
		}

		/// <summary>
		/// time is how long scene coroutines wait after starting a quake. The rumble fields go to
		/// CameraManager.Rumble, so the wait and the shake length are set separately.
		/// </summary>
		[Serializable]
		public struct EarthQuakeParams
		{
			public float   time;
			public float   rumbleDuration;
			public float   rumbleStrength;
			public Vector3 rumbleDirection;
			public int     rumbleVibration;
		}

		private void PlayEarthQuake(EarthQuakeParams earthQuakeParams)
		{
			var rumbleDuration  = earthQuakeParams.rumbleDuration;
			var rumbleStrength  = earthQuakeParams.rumbleStrength;
			var rumbleDirection = earthQuakeParams.rumbleDirection;
			var rumbleVibration = earthQuakeParams.rumbleVibration;
			CameraManager.Instance.Rumble(rumbleDuration, rumbleStrength, rumbleDirection, rumbleVibration);
		}

		private void MoveCameraToBed()
		{
			CameraManager.Instance.StopFollowingTarget();
			// Camera following is stopped first, then the camera jumps to the shop's storage
			// camera point.
			CameraManager.Instance.TeleportCameraToPoint(ShopManager.Instance.references.storageCameraPoint.gameObject, false);
		}

		private void MoveCameraToDungeonEntrances(Vector3 position)
		{
			CameraManager.Instance.SetDungeonEntrancesArea();
			CameraManager.Instance.TeleportCameraToPoint(position, false);
		}

		private Animator GetPopUp()
		{
			// A new pop-up is created only when the pool is empty, so the pool grows to the
			// highest number of bubbles shown at once. The caller positions and activates the
			// pop-up.
			if (popUpPool.Count == 0)
				popUpPool.Add(Instantiate(popUpPrefab));
			var animator = popUpPool[0].GetComponent<Animator>();
			popUpPool.RemoveAt(0);
			return animator;
		}

		private void ReturnPopUp(Animator popUp)
		{
			// The pop-up is deactivated before it goes back into the pool, so pooled entries stay
			// hidden until GetPopUp's caller shows them again.
			popUp.gameObject.SetActive(false);
			popUpPool.Add(popUp.gameObject);
		}
		
		public delegate void OnDLCIntroEndedDelegate();

		public delegate void SpawnDLCItemsDelegate();

		/// <summary>
		/// fadeTime and showTime drive the two canvas-group tweens. soundDelay counts from the
		/// start of the fade-out.
		/// </summary>
		[Serializable]
		public struct Scene1Part1References
		{
			public Canvas      canvas;
			public CanvasGroup canvasGroup;
			[Space]
			public Text        text;
			[Space]
			public float       fadeTime;
			public float       showTime;
			[Space]
			public float    soundDelay;
			public string   soundName;
		}

		[Serializable]
		public struct Scene1Part2References
		{
			public Animator                         sleepingWillAnimator;
			public float                            willSleepBeforeEarthquakeTime;
			public float                            willSleepAfterEarthquakeTime;
			public Vector3                          offsetFromBedToWillSleeping;
			public EarthQuakeParams                 earthQuake;
		}

		[Serializable]
		public struct Scene1Part3References
		{
			[Space]
			public float beforeEarthQuake;
			public float afterEarthQuake;
			public EarthQuakeParams[] earthQuakes;
		}

		/// <summary>
		/// distanceToFadeOut is compared with the world-space distance between Will and the shop
		/// exit. exclamationWaitTime is how long the warning bubble stays up.
		/// </summary>
		[Serializable]
		public struct Scene1Part4References
		{
			public float exclamationWaitTime;
			public  float distanceToFadeOut;
			[Space]
			public string   tocTocSound;
			[Space]
			public string   tocToc2Sound;
			public float    tocToc2Delay;
		}

		[Serializable]
		public struct Scene2Part1References
		{
			public DummyAgentSpawn[]     spawns;
			public CinematicStep[]       steps;
		}

		[Serializable]
		public struct Scene3Part1References
		{
			public DummyAgentSpawn[]     spawns;
			public CinematicStep[]       steps;
		}
		
		[Serializable]
		public struct Scene3Part2References
		{
			public CinematicStep[]       steps;
		}

		[Serializable]
		public struct Scene3Part3References
		{
			public CinematicStep[]       steps;
		}

		[Serializable]
		public struct Scene3Part4References
		{
			public CinematicStep[]       steps;
		}

		[Serializable]
		public struct Scene3Part5References
		{
			public CinematicStep[]       steps;
		}
		
		[Serializable]
		public struct Scene3Part6References
		{
			public CinematicStep[]       steps;
		}

		[Serializable]
		public struct Scene3Part7References
		{
			public CinematicStep[]       steps;
		}

		[Serializable]
		public struct Scene3Part8References
		{
			public DummyAgentSpawn[]     spawns;
			public CinematicStep[]       steps;
		}

		[Serializable]
		public struct Scene3Part9References
		{
			public CinematicStep[]       steps;
		}

		[Serializable]
		public struct Scene3Part10References
		{
			public CinematicStep[]       steps;
		}
	}
}
