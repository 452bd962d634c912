/*
 * Plays the end-of-DLC cinematic as a fixed chain of coroutines started by Play. The chain locks
 * input and the HUD, stages the boss collapsing in the dungeon, loads the town, and builds the
 * dungeon-entrance scene from a GameManager return event. It then runs the scripted step scenes,
 * moves to the shop, and finally restores control and shows the credits. The parts share the
 * _agents dictionary of spawned dummy agents, plus the dynamic fields that record what later parts
 * must undo. PlayScene1Part2 cannot proceed until PrepareScene1Part2 has run and a fade-in has set
 * isScene1Part2Prepared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Moonlighter.DLC.WandererDungeon.Cinematics {
    public class EndDLCCinematic : MonoBehaviour {

        [BoxGroup("scene1Part1References")]
        [SerializeField] private Scene1Part1References scene1Part1References;

        [BoxGroup("scene1Part2References")]
        [SerializeField] private Scene1Part2References scene1Part2References;

        [BoxGroup("scene1Part3References")]
        [SerializeField] private Scene1Part3References scene1Part3References;

        [BoxGroup("scene1Part4References")]
        [SerializeField] private Scene1Part4References scene1Part4References;

        [BoxGroup("scene1Part5References")]
        [SerializeField] private Scene1Part5References scene1Part5References;

        [BoxGroup("scene2Part1References")]
        [SerializeField] private Scene2Part1References scene2Part1References;

        [BoxGroup("common")]
        [SerializeField] private GameObject dummyAgentPrefab;
        
        [BoxGroup("common")]
        [SerializeField] private AgentSystem agentSystem;
        
        /// <summary>
        /// Maps each dummy agent asset to its spawned mind. SpawnAgents fills it for the entrance
        /// and shop scenes, the step coroutines and GiveReturnableTrickWeaponToWill read it by
        /// step.npc, and DestroyAllAgents empties the scene before the shop and at the end.
        /// </summary>
        private Dictionary<DummyAgentScriptable, DummyMind> _agents = new Dictionary<DummyAgentScriptable, DummyMind>();

        [BoxGroup("common")]
        [SerializeField] public SoundsWandererEntrance soundsEntrance; 
        
        #region Dynamic variables

        /// <summary>
        /// Set to true only by the fade-in handler that PrepareScene1Part2 registers;
        /// PlayScene1Part2 polls it every frame and blocks until then.
        /// </summary>
        [BoxGroup("dynamic")]
        [ReadOnly]
        [SerializeField]
        private bool isScene1Part2Prepared;
        
        /// <summary>
        /// Found while preparing the entrance scene and hidden while the portal stands in its
        /// place; EndCinematic shows it again if it was found.
        /// </summary>
        [BoxGroup("dynamic")]
        [ReadOnly]
        [SerializeField]
        private WandererWorldDungeonDoor _wandererWorldDungeonDoor;
        
        /// <summary>
        /// Chosen by CheckIfThereIsFinalTrickWeaponToSpawn and spawned later by
        /// GiveReturnableTrickWeaponToWill; it stays null when no weapon qualified.
        /// </summary>
        [BoxGroup("dynamic")]
        [ReadOnly]
        [SerializeField]
        private ItemMaster _finalTrickWeaponToSpawn;

        /// <summary>
        /// Assigned only when the shop is at level 2, so EndCinematic re-enables its obstacle only
        /// in that case.
        /// </summary>
        [BoxGroup("dynamic")]
        [ReadOnly]
        [SerializeField]
        private GameObject tableObstacleGameObject;

        #endregion

        // -------------------------------------------------------------------
        public void Play() {
            // Unity refuses to start a coroutine on an inactive GameObject, so the object has to
            // be activated first.
            gameObject.SetActive(true);
            StartCoroutine(
                PlayScenesCoroutines()
            );
        }

        // -------------------------------------------------------------------
        private IEnumerator PlayScenesCoroutines() {
            // Each yield waits for the nested part to finish, so the parts run strictly one after
            // another.
            yield return StartCoroutine(StartCinematic());
            yield return StartCoroutine(PlayScene1Part1());
            yield return StartCoroutine(PlayScene1Part2());
            yield return StartCoroutine(PlayScene1Part3());
            yield return StartCoroutine(PlayScene1Part4());
            yield return StartCoroutine(PlayScene1Part5());
            yield return StartCoroutine(PlayScene2Part1());
            yield return StartCoroutine(EndCinematic());
        }

        #region Parts

        // -------------------------------------------------------------------
        private IEnumerator StartCinematic() {
            // Blocks panels, pause, hero movement and the HUD for the whole cinematic;
            // EndCinematic reverses each of these.
            GUIManager.Instance.canOpenPanels = false;
            GUIManager.Instance.canOpenPause = false;
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();
            HeroMerchant.Instance.heroMerchantController.StopMovement();
            HUDManager.cinematicMode = true;
            HUDManager.Instance.HideAll();
            yield return null;
        }

        // -------------------------------------------------------------------
        private IEnumerator EndCinematic() {
            yield return new WaitForSeconds(1f);
            // The FadeOut callback clears the flag and the loop polls it once per frame, so the
            // cleanup below happens while the screen is black.
            bool fading = true;
            GUIManager.Instance.FadeOut(() => {
                fading = false;
            }, 0.5f);
            while (fading) {
                yield return null;   
            }
            CinematicUtils.DestroyAllAgents(_agents);
            GUIManager.Instance.canOpenPanels = true;
            GUIManager.Instance.canOpenPause = true;
            HeroMerchant.Instance.heroMerchantController.AllowMovement();
            // Records the developer culture as the defeated boss culture before control returns.
            GameManager.Instance.bossDefeatedCulture = ItemMaster.Culture.Developer;
            if (_wandererWorldDungeonDoor) {
                _wandererWorldDungeonDoor.gameObject.SetActive(true);
            }
            HeroMerchant.Instance.IsInCombat = false;
            // Lifts the interaction block that PrepareScene1Part2 placed on every ActionTrigger.
            Array.ForEach(FindObjectsOfType<ActionTrigger>(), x => {
                x.UnblockInteraction();
            });
            HUDManager.cinematicMode = false;
            // Undoes the shop-level-2 change from PlayScene2Part1: the table obstacle is turned
            // back on and the nav map rebuilt so paths avoid the table again.
            if (tableObstacleGameObject) {
                var tableObstacle = tableObstacleGameObject.GetComponent<PolyNavObstacle>();
                if (tableObstacle) {
                    tableObstacle.enabled = true;
                    PolyNav2D.current.GenerateMap(true);
                }
            }
            // The credits start under the black screen, and the fade-in afterwards reveals them.
            CreditsPanel.ShowCreditsFromDLC();
            GUIManager.Instance.FadeIn(null, 0.5f, true);
        }
        

        // -------------------------------------------------------------------
        private IEnumerator PlayScene1Part1() {
            var refs = scene1Part1References;
            // Wanderer go down and spawn
            refs.fadeCanvasGroup.alpha = 0;
            refs.fadeCanvasGroup.gameObject.SetActive(true);
            yield return refs.fadeCanvasGroup.DOFade(1, refs.fadeDuration).WaitForCompletion();

            WandererBossPhaseTwoBehaviour phaseTwoBehaviour = FindObjectOfType<WandererBossPhaseTwoBehaviour>();
            phaseTwoBehaviour.transform.position = refs.wandererPosition.transform.position;
                
            HeroMerchantController heroMerchantController = HeroMerchant.Instance.heroMerchantController;
            heroMerchantController.TeleportTo(refs.willPosition.position);
            heroMerchantController.SetDirection(HeroMerchantController.Direction.Back);

            // The delayed call starts the boss animation halfway through the fade back to clear;
            // for example, with fadeDuration 1 it begins 0.5 s into that fade.
            DOVirtual.DelayedCall(refs.fadeDuration * 0.5f, () => {
                var anim = phaseTwoBehaviour.GetComponent<Animator>();
                anim.Play(refs.wandererAnimationName);
            });
            yield return refs.fadeCanvasGroup.DOFade(0, refs.fadeDuration).WaitForCompletion();
            refs.deathBlob.Play();
            refs.deathCorruption.Play();
            // MinMaxCurve is a value type, so the setter must assign the curves back to
            // rateOverTime on every update for the particle systems to see the change.
            ParticleSystem.EmissionModule blobModule = refs.deathBlob.emission;
            ParticleSystem.MinMaxCurve blobCurve = blobModule.rateOverTime;
            ParticleSystem.EmissionModule module = refs.deathCorruption.emission;
            ParticleSystem.MinMaxCurve curve = module.rateOverTime;
            // The tween reads this zeroed constant, so both emission rates ramp from 0 to 500;
            // with InExpo most of the rise comes near the end of
            // dungeonFallApartParticlesDuration.
            curve.constant = 0;
            bool waiting = true;
            DOTween.To(
                () => curve.constant,
                (value) => {
                    curve.constant = value;
                    blobCurve.constant = value;
                    blobModule.rateOverTime = blobCurve;
                    module.rateOverTime = curve;
                    },
                500f,
                refs.dungeonFallApartParticlesDuration
            )
            .SetEase(Ease.InExpo)
            .OnComplete(() => waiting = false);

            // OnComplete clears the flag, which holds the coroutine here until the ramp ends.
            while (waiting) {
                yield return null;
            }
            // The fade panel is tinted green and then faded in over the particles; the fade-out
            // handler below sets it back to black.
            Color fadeColor = Constants.GetColor("greenMoonlighter");
            Image image = refs.fadeCanvasGroup.GetComponentInChildren<Image>();
            image.color = fadeColor;
            yield return refs.fadeCanvasGroup.DOFade(
                1,
                refs.dungeonFallApartFadeDuration
            ).WaitForCompletion();
            
            
            // Start next scene
            GameManager.PrepareCinematicOnReturnFromDungeonEvent += PrepareScene1Part2;
            // PrepareScene1Part2 is subscribed before the load so the return event can reach it;
            // it unsubscribes itself once it sees the Wanderer culture.
            GameManager.Instance.LoadTownSceneFromDungeon(false);
            
            // The handler holds a reference to itself so it can unsubscribe after its first run.
            Action del = null;
            del = () => {
                GameObject cinematicGO = gameObject;
                // MoveGameObjectToScene accepts only root objects, so the cinematic is detached
                // from its parent first.
                cinematicGO.transform.SetParent(null, false);
                cinematicGO.transform.Reset();
                SceneManager.MoveGameObjectToScene(cinematicGO, SceneManager.GetActiveScene());
                
                // Stops and clears the collapse particles and hides the fade panel so none of them
                // carry over into the town.
                refs.deathBlob.Stop();
                refs.deathCorruption.Stop();
                refs.deathBlob.Clear(true);
                refs.deathCorruption.Clear(true);
                refs.fadeCanvasGroup.alpha = 0;
                refs.fadeCanvasGroup.gameObject.SetActive(false);
                image.color = Color.black;
                GUIManager.Instance.OnFadeOut -= del;
            };
            // Part 1 ends here while the load continues; Part 2 then waits on the prepared flag.
            GUIManager.Instance.OnFadeOut += del;
        }

        private IEnumerator PlayScene1Part2() {
            var refs = scene1Part2References;
            // Polls until the town-side preparation and its following fade-in have finished.
            while (!isScene1Part2Prepared) {
                yield return null;
            }

            // When the serialized sound reference is empty, falls back to a child component; if
            // neither exists, the sound is skipped.
            if (soundsEntrance == null)
                soundsEntrance = this.GetComponentInChildren<SoundsWandererEntrance>();

            if (soundsEntrance != null)
                soundsEntrance.PlayWandererEntranceIdle();
            var animator = refs.introWandererDungeonPortal.GetComponent<Animator>();
            animator.Play(refs.portalAnimationName);
            // Will's art is hidden before the portal animation and the step sequence play.
            HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
            yield return new WaitForSeconds(refs.portalAnimationWait);
            yield return StartCoroutine(
                CinematicUtils.DoStepsCoroutine(this, refs, _agents)
            );
        }
        
        private IEnumerator PlayScene1Part3() {
            var refs = scene1Part3References;
            yield return StartCoroutine(
                CinematicUtils.DoStepsCoroutine(this, refs, _agents)
            );
        }
        
        private IEnumerator PlayScene1Part4() {
            var refs = scene1Part4References;
            // Waits beforeAnimationWait, then restarts the portal animation before running this
            // scene's steps.
            yield return new WaitForSeconds(refs.beforeAnimationWait);
            var animator = refs.introWandererDungeonPortal.GetComponent<Animator>();
            animator.Play(refs.portalAnimationName);
            yield return StartCoroutine(
                CinematicUtils.DoStepsCoroutine(this, refs, _agents)
            );
        }
        
        private IEnumerator PlayScene1Part5() {
            var refs = scene1Part5References;
            yield return StartCoroutine(
                CinematicUtils.DoStepsCoroutine(this, refs, _agents)
            );
        }
        
        private IEnumerator PlayScene2Part1() {
            var refs = scene2Part1References;
            // Same callback-and-poll fade as EndCinematic; everything up to FadeIn below switches
            // from the entrance to the shop while the screen is black.
            bool fading = true;
            GUIManager.Instance.FadeOut(() => {
                fading = false;
            }, 0.5f);
            while (fading) {
                yield return null;   
            }
            // The entrance agents are destroyed before the shop agents are spawned into the same
            // dictionary.
            CinematicUtils.DestroyAllAgents(_agents);
            CameraManager.Instance.SetTownArea();
            CameraManager.Instance.StopFollowingTarget();
            HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_town_pavement");
            AmbientSoundManager.StopCurrentAmbient();
            PlaylistManager.Instance.StartShopPlaylist();
            if (soundsEntrance == null)
                soundsEntrance = this.GetComponentInChildren<SoundsWandererEntrance>();

            if (soundsEntrance != null)
                soundsEntrance.StopWandererEntranceIdle();
            ShopManager.Instance.PlacePolynavInShop();
            CameraManager.Instance.TeleportCameraToPoint(ShopManager.Instance.references.storageCameraPoint.gameObject, false);
            HeroMerchant.Instance.ChangeToShopMode();

            // Only at shop level 2 is the visitor table obstacle looked up by name, disabled and
            // the nav map regenerated; EndCinematic restores it.
            if (ShopManager.Instance.shopLevel == 2) {
                tableObstacleGameObject = GameObject.Find("Table_Bound_Visitor");
                if (tableObstacleGameObject) {
                    var tableObstacle = tableObstacleGameObject.GetComponent<PolyNavObstacle>();
                    if (tableObstacle) {
                        tableObstacle.enabled = false;
                        PolyNav2D.current.GenerateMap(true);
                    }
                }
            }
            
            // The cinematic is reparented under the shop bed and reset before the shop agents are
            // spawned.
            transform.SetParent(ShopManager.Instance.bed.transform);
            transform.Reset();
            CinematicUtils.SpawnAgents(dummyAgentPrefab, agentSystem, refs, _agents);
            yield return new WaitForSeconds(0.5f);
            
            ShopManager.Instance.PlayWillBedAnimation();
            
            fading = true;
            // Fades in over 1 s and polls the callback flag, the same way the fade-outs are waited
            // on.
            GUIManager.Instance.FadeIn(() => {
                fading = false;
            }, 1f, true);
            while (fading) {
                yield return null;   
            }
            HeroMerchant.Instance.heroMerchantController.SetDirection(HeroMerchantController.Direction.Left);
            // Waits until the controller reports that Will can move, then locks movement, pause
            // and panels again before the steps run.
            while (!HeroMerchant.Instance.heroMerchantController.canMove) {
                yield return null;
            }
            TutorialUtils.PreventWillMovement();
            GUIManager.Instance.canOpenPause = false;
            GUIManager.Instance.canOpenPanels = false;
            yield return StartCoroutine(
                CinematicUtils.DoStepsCoroutine(this, refs, _agents)
            );
        }

        #endregion

        #region CinematicSteps

        /// <summary>
        /// Builds a list of ten named final weapons. The candidates are those still listed in
        /// finalWeaponsRemaining, followed by those with a shop count of zero, so a weapon that
        /// matches both appears twice in the candidate list. With no candidate the step is marked
        /// to skip. Otherwise one candidate is picked, and every entry with its name is removed
        /// from finalWeaponsRemaining.
        /// </summary>
        public void CheckIfThereIsFinalTrickWeaponToSpawn(CinematicUtils.CinematicStep step) {
            List<ItemMaster> weapons = new List<ItemMaster> {
                    ItemDatabase.GetItemByName("Final Thief Gloves"),
                    ItemDatabase.GetItemByName("Final Ghost Gauntlets"),
                    ItemDatabase.GetItemByName("Final Morning Star Big Sword"),
                    ItemDatabase.GetItemByName("Final Mechanic Big Sword"),
                    ItemDatabase.GetItemByName("Final Bone Sword"),
                    ItemDatabase.GetItemByName("Final Spore Sword"),
                    ItemDatabase.GetItemByName("Final Parasite Spear"),
                    ItemDatabase.GetItemByName("Final Staff Spear"),
                    ItemDatabase.GetItemByName("Final Explosive Bow"),
                    ItemDatabase.GetItemByName("Final Composite Bow")
                };


            WandererDLCSaveInfo dlcSaveInfo = WandererDLCController.Instance.saveInfo;
            var weaponsToSpawn = weapons.FindAll(x => dlcSaveInfo.finalWeaponsRemaining.Contains(x.name));
            weaponsToSpawn.AddRange(weapons.FindAll(x => ShopManager.Instance.GetItemCount(x) == 0));
            if (weaponsToSpawn.Count == 0) {
                step.skip = true;
            } else {
                _finalTrickWeaponToSpawn = weaponsToSpawn.GetRandom();
                dlcSaveInfo.finalWeaponsRemaining.RemoveAll(x => x == _finalTrickWeaponToSpawn.name);
            }
        }

        public void GiveReturnableTrickWeaponToWill(CinematicUtils.CinematicStep step) {
            // Does nothing when no weapon was picked or the picked weapon has an empty name.
            if (_finalTrickWeaponToSpawn != null && !String.IsNullOrEmpty(_finalTrickWeaponToSpawn.name)) {
                var itemStack = ItemStack.Create(_finalTrickWeaponToSpawn, 1);
                // The stack is parented to the object named @WorldCanvas and drawn on the Effects
                // layer so it shows above the scene while it flies.
                itemStack.transform.parent = GameObject.Find("@WorldCanvas").transform;
                itemStack.itemImage.sortingLayerName = "Effects";
                itemStack.pickOnWalk.CanPick = false;
                itemStack.ShowArt();
                // Starts at the step's NPC agent and moves to the hero's position plus 8 on each
                // axis over 2 s after a 1 s delay. It can only be picked up once it arrives, when
                // the sound plays and the layer returns to Default.
                itemStack.transform.position = _agents[step.npc].transform.position;
                itemStack.transform.DOMove(
                    HeroMerchant.Instance.transform.position + Vector3.one * 8,
                    2
                ).SetUpdate(false)
                 .SetDelay(1)
                 .OnComplete(() => {
                    MasterAudio.PlaySound("will_found_object");
                    itemStack.pickOnWalk.CanPick = true;
                    itemStack.itemImage.sortingLayerName = "Default";
                });
            }
        }
        #endregion

        // -------------------------------------------------------------------
        private IEnumerator PrepareScene1Part2(ItemMaster.Culture bossDefeatedCulture) {
            // Other cultures do nothing and leave the handler subscribed, so only a Wanderer
            // return builds this scene.
            if (bossDefeatedCulture == ItemMaster.Culture.Wanderer) {
                GameManager.PrepareCinematicOnReturnFromDungeonEvent -= PrepareScene1Part2;
                var refs = scene1Part2References;
                // Spawns the entrance agents and moves the camera, ambient sound and pathfinding
                // to the dungeon entrances area while Will stays hidden.
                CinematicUtils.SpawnAgents(dummyAgentPrefab, agentSystem, refs, _agents);
                
                CameraManager.Instance.StopFollowingTarget();
                HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
    
                CameraManager.Instance.SetDungeonEntrancesArea();
                CameraManager.Instance.TeleportCameraToPoint(refs.cameraPosition.position, true);
                AmbientSoundManager.PlayDungeonEntranceAmbient(true);
                ShopManager.Instance.PlacePolynavInDungeonEntrance();
                HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_town_pavement");
                
                
                TownCinematics townCinematics = FindObjectOfType<TownCinematics>();
                if (townCinematics) {
                    townCinematics.UpdateDoorsByCultureDefeated();
                }
                
                // Every ActionTrigger is blocked for the cinematic; EndCinematic unblocks them.
                Array.ForEach(FindObjectsOfType<ActionTrigger>(), x => {
                    x.BlockInteraction();
                });
                // When the door exists, the portal takes its position and the door is hidden;
                // EndCinematic shows the door again.
                _wandererWorldDungeonDoor = FindObjectOfType<WandererWorldDungeonDoor>();
                if (_wandererWorldDungeonDoor) {
                    refs.introWandererDungeonPortal.transform.position = _wandererWorldDungeonDoor.transform.position;
                    refs.introWandererDungeonPortal.SetActive(true);
                    _wandererWorldDungeonDoor.gameObject.SetActive(false);
                }

                TimeManagerV2.Instance.ChangeToMorning();
                GUIManager.Instance.DisableCurrentPanel();
                Action del = null;
                // The next fade-in sets the prepared flag and unsubscribes the handler, which
                // releases PlayScene1Part2.
                del = () => {
                    isScene1Part2Prepared = true;
                    GUIManager.Instance.OnFadeIn -= del;
                };
                GUIManager.Instance.OnFadeIn += del;
            }
            yield break;
        }

        /// <summary>
        /// Scene settings filled in the inspector; every class except the first extends
        /// CinematicScene and is passed to the shared step and spawn utilities.
        /// </summary>
        [Serializable]
        public class Scene1Part1References {
            public CanvasGroup fadeCanvasGroup;
            public float fadeDuration;
            public Transform willPosition;
            public Transform wandererPosition;
            public string wandererAnimationName;
            public ParticleSystem deathBlob;
            public ParticleSystem deathCorruption;
            public float dungeonFallApartParticlesDuration;
            public float dungeonFallApartFadeDuration;
        }
        [Serializable]
        public class Scene1Part2References : CinematicUtils.CinematicScene {
            [Title("References")]
            public Transform cameraPosition;
            [Space]
            public GameObject introWandererDungeonPortal;
            public string portalAnimationName;
            public float portalAnimationWait;
        }
        [Serializable]
        public class Scene1Part3References : CinematicUtils.CinematicScene { }
        [Serializable]
        public class Scene1Part4References : CinematicUtils.CinematicScene {
            [Title("References")]
            public GameObject introWandererDungeonPortal;
            public string portalAnimationName;
            public float beforeAnimationWait;
        }
        [Serializable]
        public class Scene1Part5References : CinematicUtils.CinematicScene { }
        [Serializable]
        public class Scene2Part1References : CinematicUtils.CinematicScene { }
        
    }
}
