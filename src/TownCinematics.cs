/*
 * Runs the town's scripted sequences: the scene after a dungeon boss is beaten, the shop upgrade,
 * a new staff character's arrival and the end-game cinematic. Each sequence first locks the hero's
 * controller and the GUI. It then chains screen fades, DOTween delayed calls and agent-move
 * callbacks, and control comes back only in the last callback. Beaten bosses are stored as a
 * bitmask in the save slot: a culture's bit is 2 raised to its enum value, and bit 1 is the
 * post-tutorial step. That mask picks the portal animations and decides when the final dungeon
 * door opens. The worker agent, the chosen waypoint list and its walk index are fields shared by
 * the sequences that use them.
 */
using DG.Tweening;
using DarkTonic.MasterAudio;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class TownCinematics : MonoBehaviour
{
    /// <summary>
    /// Raised by OnWorkerReturned at the end of the shop upgrade. It is null-checked first, so
    /// having no subscribers is fine.
    /// </summary>
    public static Action OnShopUpgraded;

    /// <summary>
    /// Citizen hidden while the cinematic clone acts and shown again by UnlockBossEndAnimation.
    /// Start overwrites it with the generated citizen whose animator controller matches the
    /// clone's; if none matches, the Inspector value stays.
    /// </summary>
    public GameObject worldGranpaZenon;
    public ActionTrigger townboardTrigger;

    [Header("Unlock boss")]
    public VisitorAnimations unlockBossZenonAnimations;
    /// <summary>
    /// Triggers blocked for the boss sequence through SetSignsInteractable; null or destroyed
    /// entries are skipped.
    /// </summary>
    public ActionTrigger[] signsToDeactivate;
    public WorldDungeonDoor lastLevelDungeonDoor;
    /// <summary>
    /// The clone starts here, walks to unlockBossGranpaEnd to talk, then walks back here and is
    /// hidden.
    /// </summary>
    public Transform unlockBossGranpaBegin;
    public Transform unlockBossGranpaEnd;
    /// <summary>
    /// Spot the hero walks to, facing the clone, while it talks.
    /// </summary>
    public Transform willSpot;
    public DummyMind unlockBossZenonMind;
    public ParticleSystem newDungeonParticles;
    /// <summary>
    /// In the shown code both offsets are used only to draw the editor gizmo line next to the final
    /// door.
    /// </summary>
    public Vector2 willOffsetDoor;
    public Vector2 willOffsetDoor2;

    [Header("shopUpgrade")]
    public Transform ShopAnimationOuterPoint;
    /// <summary>
    /// The camera moves here at the start of the shop upgrade; the craft and shiny particles are
    /// also placed here.
    /// </summary>
    public Transform ShopAnimationShopCameraPoint;
    public Transform ShopAnimationShopPoint;
    public ParticleSystem shopCraftParticles;
    public ParticleSystem shopShinyParticles;
    /// <summary>
    /// Worker agent used by the boss, shop and staff sequences. It is active only while a sequence
    /// shows it; Start initialises it once and then disables it again.
    /// </summary>
    public DummyMind workerMind;
    public ActionTrigger workerTrigger;
    /// <summary>
    /// Its isActive flag is set true when the hero reaches it and false again in OnWorkerInteract.
    /// </summary>
    public WorkerCinematicActionable worker;

    /// <summary>
    /// World-space waypoints drawn as gizmo lines. PlayUnlockCharacterAnimation chooses one of the
    /// staff lists.
    /// </summary>
    public List<Vector2> updgradeShopPath;
    /// <summary>
    /// Data serialized under the listed name still loads into this field, and likewise for the
    /// attributes below.
    /// </summary>
    [FormerlySerializedAs("updgradeBlacksmithPath")]
    public List<Vector2> upgradeBlacksmithPath;
    [FormerlySerializedAs("updgradeWitchPath")]
    public List<Vector2> upgradeWitchPath;
    [FormerlySerializedAs("updgradeHawkerPath")]
    public List<Vector2> upgradeHawkerPath;
    [FormerlySerializedAs("updgradeBankerPath")]
    public List<Vector2> upgradeBankerPath;
    [FormerlySerializedAs("updgradeRivalPath")]
    public List<Vector2> upgradeRivalPath;
    /// <summary>
    /// Waypoints of the staff sequence now running. Element 0 is where the worker appears, and the
    /// return walk replays the list backwards, so it needs at least one point.
    /// </summary>
    List<Vector2> upgradePath;
    public AgentSystem agentSystem;

    /// <summary>
    /// Assigned in UnlockBossEndDialog and read by UnlockBossEndAnimation. That method is reached
    /// only from UnlockBossEndDialog's callbacks, so the field is always set before it is read.
    /// </summary>
    HeroMerchantController controller;
    /// <summary>
    /// Set by PrepareEndGameAnimation; PlayEndGameAnimation relies on that call having happened
    /// first.
    /// </summary>
    private EndGameCinematic cinematic;
    /// <summary>
    /// Target of the staff sequence's camera move, and the anchor 75 units below the build
    /// particles.
    /// </summary>
    Transform unlock;
    /// <summary>
    /// Index of the next waypoint. It rises from 1 to Count on the way in and falls from Count - 1
    /// to -1 on the way back.
    /// </summary>
    int currentWorkerPath;
    bool unlockWithPathFinding = true;

    /// <summary>
    /// Editor-only drawing. Each list is drawn as segments between neighbouring points, so a list
    /// with 0 or 1 points draws nothing.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.DrawLine(lastLevelDungeonDoor.transform.position + (Vector3)willOffsetDoor, lastLevelDungeonDoor.transform.position + (Vector3)willOffsetDoor2);
        for (int i = 0; i < updgradeShopPath.Count - 1; i++)
        {
            Gizmos.DrawLine(updgradeShopPath[i], updgradeShopPath[i + 1]);
        }
        for (int i = 0; i < upgradeBlacksmithPath.Count - 1; i++)
        {
            Gizmos.DrawLine(upgradeBlacksmithPath[i], upgradeBlacksmithPath[i + 1]);
        }
        for (int i = 0; i < upgradeWitchPath.Count - 1; i++)
        {
            Gizmos.DrawLine(upgradeWitchPath[i], upgradeWitchPath[i + 1]);
        }
        for (int i = 0; i < upgradeHawkerPath.Count - 1; i++)
        {
            Gizmos.DrawLine(upgradeHawkerPath[i], upgradeHawkerPath[i + 1]);
        }
        for (int i = 0; i < upgradeBankerPath.Count - 1; i++)
        {
            Gizmos.DrawLine(upgradeBankerPath[i], upgradeBankerPath[i + 1]);
        }
        for (int i = 0; i < upgradeRivalPath.Count - 1; i++)
        {
            Gizmos.DrawLine(upgradeRivalPath[i], upgradeRivalPath[i + 1]);
        }
    }

    private void Start()
    {
        // The object is switched on just long enough to initialise its agent and set its speed,
        // and is inactive again until a sequence shows it.
        workerMind.gameObject.SetActive(true);
        var newAgent = workerMind.GetComponent<Agent>() as DummyAgent;
        newAgent.Init(agentSystem, null, null);
        (newAgent.Body() as DummyBody).speed = 45f;
        workerMind.gameObject.SetActive(false);

        Animator anim = unlockBossZenonMind.GetComponent<Animator>();
        // Looks through every animator under the citizen generator. If several match, the last one
        // found wins.
        Animator[] citizenAnimator = FindObjectOfType<CitizenGenerator>().GetComponentsInChildren<Animator>();
        for (int i = 0; i < citizenAnimator.Length; i++)
        {
            Animator a = citizenAnimator[i];
            if (a.runtimeAnimatorController == anim.runtimeAnimatorController)
            {
                worldGranpaZenon = a.gameObject;
            }
        }
    }

    /// <summary>
    /// Plays the portal triggers for each beaten culture, opens the final door once the mask holds
    /// the whole set, then refreshes every dungeon door.
    /// </summary>
    public void UpdateLastDungeonDoorAnimation()
    {
        GameSlot gameSlot = GameManager.Instance.currentGameSlot;
        var postTutorialBit = 1;
        var culturesDefeated = gameSlot.culturesDefeated;
        // Bit for a culture is 2^(enum value). For example, if Golem had value 1, its bit would be
        // 2 and the test below would be culturesDefeated & 2.
        var golem = (int)Mathf.Pow(2, (int)ItemMaster.Culture.Golem);
        var forest = (int)Mathf.Pow(2, (int)ItemMaster.Culture.Forest);
        var desert = (int)Mathf.Pow(2, (int)ItemMaster.Culture.Desert);
        var tech = (int)Mathf.Pow(2, (int)ItemMaster.Culture.Tech);
        if ((culturesDefeated & golem) > 0)
        {
            lastLevelDungeonDoor.portalAnimator.SetTrigger("GolemBossDefeated");
        }
        if ((culturesDefeated & forest) > 0)
        {
            lastLevelDungeonDoor.portalAnimator.SetTrigger("ForestBossDefeated");
        }
        if ((culturesDefeated & desert) > 0)
        {
            lastLevelDungeonDoor.portalAnimator.SetTrigger("DesertBossDefeated");
        }
        if ((culturesDefeated & tech) > 0)
        {
            lastLevelDungeonDoor.portalAnimator.SetTrigger("TechBossDefeated");
        }
        culturesDefeated = gameSlot.culturesDefeated;
        // The full set is bit 1 plus the four culture bits. The comparison is exact, so any other
        // bit in the mask keeps the door shut.
        float expectedCulturesAmount = postTutorialBit + golem + desert + forest + tech;
        if (culturesDefeated == expectedCulturesAmount)
        {
            lastLevelDungeonDoor.OpennedPortal();
            lastLevelDungeonDoor.GetComponent<ActionTrigger>().enabled = true;
            lastLevelDungeonDoor.GetComponent<BoxCollider2D>().enabled = true;
        }
        /* Check wich side should be opened */
        UpdateDoorsByCultureDefeated();
    }

    /// <summary>
    /// Each WorldDungeonDoor in the scene updates itself from the save slot's mask.
    /// </summary>
    public void UpdateDoorsByCultureDefeated()
    {
        WorldDungeonDoor[] doors = FindObjectsOfType<WorldDungeonDoor>();
        foreach (var dungeonDoor in doors)
        {
            dungeonDoor.UpdateByCulturesDefeated();
        }
    }

    /// <summary>
    /// Entry point of the boss sequence. A culture value of 0 (the post-tutorial step) plays in the
    /// village. Any other value first walks the hero up to the final door at the dungeon entrance
    /// and then moves on to the village.
    /// </summary>
    public void PlayBossDoorUnlockAnimation(bool isWillDead = false)
    {
        GUIManager.Instance.canOpenPause = false;
        GUIManager.Instance.PreventPanelChange();
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();

        // The last argument of DelayedCall is DOTween's ignoreTimeScale, so this and the later
        // delays run even while time is scaled.
        if ((int)GameManager.Instance.bossDefeatedCulture == 0)
        {
            DOVirtual.DelayedCall(0.8f, () =>
            {
                TravelToVillageZone travelToVillage = FindObjectOfType<TravelToVillageZone>();
                // Only when isWillDead is set and a travel zone exists does the screen fade and
                // the hero move to the village. TeleportGranpaToSpot then waits for the next
                // fade-in; otherwise it runs straight away.
                if (isWillDead && travelToVillage != null)
                {
                    GUIManager.Instance.canOpenPanels = false;
                    GUIManager.Instance.canOpenPause = false;
                    GUIManager.Instance.FadeOut(() =>
                    {
                        travelToVillage.GoToVillage(true);
                        GUIManager.Instance.OnFadeIn += TeleportGranpaToSpot;
                    }, 0.5f);
                }
                else
                {
                    TeleportGranpaToSpot();
                }
            }, true);
        }
        else
        {
            TravelToDungeonZone travelToDungeon = FindObjectOfType<TravelToDungeonZone>();
            if (travelToDungeon != null)
            {
                // Puts the hero at the dungeon entrance 600 units below the door and walks them to
                // 100 below over 1.5 s. After 3 s the door animation takes over.
                CameraManager.Instance.SetDungeonEntrancesArea();
                GUIManager.Instance.canOpenPanels = false;
                GUIManager.Instance.canOpenPause = false;
                HeroMerchant.Instance.heroMerchantController.EnableHeroMerchantArt(true);
                HeroMerchant.Instance.heroMerchantStats.RecoverAllHealth();
                HeroMerchant.Instance.ChangeToDungeonMode();
                //Compensate position added when travelstodungeon
                HeroMerchant.Instance.heroMerchantController.TeleportTo(lastLevelDungeonDoor.transform.position + new Vector3(0, -600, 0));
                HeroMerchant.Instance.heroMerchantController.SetDirection(HeroMerchantController.Direction.Back);
                HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint(lastLevelDungeonDoor.transform.position + new Vector3(0, -100), 1.5f);
                DOVirtual.DelayedCall(0.1f, () =>
                {
                    CameraManager.Instance.SetFollowTarget(lastLevelDungeonDoor.transform);
                }, true);
                DOVirtual.DelayedCall(3f, () =>
                {
                    ContinueUnlockAnimationInDungeonEntrance();
                }, true);
            }
        }
    }

    /// <summary>
    /// Second part of the dungeon-entrance branch. It plays the portal animation for the pending
    /// culture, waits, then fades to the village, where TeleportGranpaToSpot carries on.
    /// </summary>
    private void ContinueUnlockAnimationInDungeonEntrance()
    {
        var postTutorialBit = 1;
        var golem = (int)Mathf.Pow(2, (int)ItemMaster.Culture.Golem);
        var forest = (int)Mathf.Pow(2, (int)ItemMaster.Culture.Forest);
        var desert = (int)Mathf.Pow(2, (int)ItemMaster.Culture.Desert);
        var tech = (int)Mathf.Pow(2, (int)ItemMaster.Culture.Tech);
        HeroMerchantController controller = HeroMerchant.Instance.heroMerchantController;
        controller.SetDirection(HeroMerchantController.Direction.Back);
        controller.ForbidMovement();
        controller.DisableMoveInput();
        PlayLastDungeonDoorUnlockAnimation();
        var delta = 6f;
        // Waits 15 s instead of 6 when the saved mask already equals the full set, leaving time
        // for the door-opening animation.
        if (GameManager.Instance.currentGameSlot.culturesDefeated == postTutorialBit + golem + desert + forest + tech)
        {
            delta = 15f;
        }
        DOVirtual.DelayedCall(delta, () =>
        {
            TravelToVillageZone travelToVillage = FindObjectOfType<TravelToVillageZone>();
            if (travelToVillage != null)
            {
                GUIManager.Instance.canOpenPanels = false;
                GUIManager.Instance.canOpenPause = false;
                // Subscribed before the fade starts, so the teleport runs on the fade-in that
                // follows GoToVillage.
                GUIManager.Instance.OnFadeIn += TeleportGranpaToSpot;
                GUIManager.Instance.FadeOut(() =>
                {
                    travelToVillage.GoToVillage(true);
                    controller.EnableHeroMerchantArt(true);
                }, 0.5f);
            }
        }, true);
    }

    /// <summary>
    /// Village half of the boss sequence: it hides the citizen copy, locks the hero and signs, and
    /// walks the clone in to deliver the dialog for the beaten culture. It unsubscribes itself
    /// first, so one subscription triggers it only once.
    /// </summary>
    private void TeleportGranpaToSpot()
    {
        GUIManager.Instance.OnFadeIn -= TeleportGranpaToSpot;
        worldGranpaZenon.SetActive(false);
        HeroMerchantController controller = HeroMerchant.Instance.heroMerchantController;
        controller.ForbidMovement();
        controller.DisableMoveInput();
        controller.ForbidAttack();
        GUIManager.Instance.PreventPanelChange();
        SetSignsInteractable(false);

        //Clone zenon start spot
        unlockBossZenonAnimations.transform.position = unlockBossGranpaBegin.position;
        unlockBossZenonAnimations.gameObject.SetActive(true);

        // Each run initialises the clone's agent again and sets its walking speed before any
        // movement command.
        var newAgent = unlockBossZenonMind.GetComponent<Agent>() as DummyAgent;
        newAgent.Init(agentSystem, null, null);
        unlockBossZenonMind.Init(newAgent);
        (newAgent.Body() as DummyBody).speed = 50f;

        DOVirtual.DelayedCall(0.1f, () =>
        {
            string[] zenonDialogs = new string[]
            {
            "ZENON_TALK_POSTTUT",
            "ZENON_TALK_GOLEM",
            "ZENON_TALK_FOREST",
            "ZENON_TALK_DESERT",
            "ZENON_TALK_TECH"
            };
            // The culture's enum value indexes zenonDialogs, so value 0 picks the post-tutorial
            // line.
            int currentDialog = (int)GameManager.Instance.bossDefeatedCulture;

            controller.MoveAutomaticallyToPoint(willSpot.position, 2, true);
            Vector2 dir = willSpot.position - HeroMerchant.Instance.transform.position;
            // Faces Front when the spot lies mostly vertical from the hero, otherwise Left. For
            // example, dir (10, -40) gives Front.
            if (Mathf.Abs(dir.y) > Mathf.Abs(dir.x))
            {
                controller.SetDirection(HeroMerchantController.Direction.Front);
            }
            else
            {
                controller.SetDirection(HeroMerchantController.Direction.Left);
            }
            TutorialUtils.SetAgentLookAtDirection(Vector3.right, unlockBossZenonMind);
            TutorialUtils.MoveAgentToNoPathfinding(unlockBossGranpaEnd.position, unlockBossZenonMind, () =>
            {
                controller.SetDirection(HeroMerchantController.Direction.Left);
                string cameoDialogId = "CITIZENS/" + zenonDialogs[currentDialog];
                string dialogText = EvsaLin.Languages.I2.Localization.Get(cameoDialogId);
                // Fallback chain: if the base key gives no text, the key is tried with a
                // blacksmith suffix, then a witch suffix, then a "_RETAIL" suffix. Each suffix
                // ends in YES or NO from a save flag, for example
                // "CITIZENS/ZENON_TALK_GOLEM_BLACKYES". A later try runs only if the earlier ones
                // all gave empty text.
                if (string.IsNullOrEmpty(dialogText))
                {
                    string newKey = cameoDialogId + "_BLACK" + (GameManager.Instance.currentGameSlot.townboardSaveInfo.blacksmithUnlocked ? "YES" : "NO");
                    dialogText = EvsaLin.Languages.I2.Localization.Get(newKey);
                    Debug.Log("No key found. Trying with " + newKey);
                }
                if (string.IsNullOrEmpty(dialogText))
                {
                    string newKey = cameoDialogId + "_WITCH" + (GameManager.Instance.currentGameSlot.townboardSaveInfo.witchUnlocked ? "YES" : "NO");
                    dialogText = EvsaLin.Languages.I2.Localization.Get(newKey);
                    Debug.Log("No key found. Trying with " + newKey);
                }
                if (string.IsNullOrEmpty(dialogText))
                {
                    string newKey = cameoDialogId + "_RETAIL" + (GameManager.Instance.currentGameSlot.townboardSaveInfo.rivalUnlocked ? "YES" : "NO");
                    dialogText = EvsaLin.Languages.I2.Localization.Get(newKey);
                    Debug.Log("No key found. Trying with " + newKey);
                }
                // UnlockBossEndDialog runs when the conversation ends.
                TutorialUtils.StartConversation(dialogText, unlockBossZenonMind, UnlockBossEndDialog);
            });
        }, true);
    }

    /// <summary>
    /// Walks the clone back to its start. Then, depending on the culture and demo mode, it plays
    /// the new-door cinematic, ends the run, plays the town-board camera pan, or just finishes.
    /// </summary>
    private void UnlockBossEndDialog()
    {
        unlockBossZenonMind.Owner.SendAgentMessage(new HideTextDialogMessage());
        unlockBossZenonAnimations.LookTo(unlockBossZenonMind.transform.position + Vector3.right * -3f, false);
        controller = HeroMerchant.Instance.heroMerchantController;
        // The clone is snapped to the exact start point on arrival.
        TutorialUtils.MoveAgentToNoPathfinding(unlockBossGranpaBegin.position, unlockBossZenonMind, () =>
        {
            unlockBossZenonMind.transform.position = unlockBossGranpaBegin.position;

            var noCinematicsAfterRunonFirstCulture = Constants.GetBool("demoModeEnabled");
            // A new dungeon door is only revealed for cultures after the post-tutorial step and
            // below Tech, and never while the demo-mode constant is on.
            if (!noCinematicsAfterRunonFirstCulture && (int)GameManager.Instance.bossDefeatedCulture != 0 && (int)GameManager.Instance.bossDefeatedCulture < (int)ItemMaster.Culture.Tech)
            {
                Vector2 doorPosition = Vector2.zero;
                WorldDungeonDoor[] doors = FindObjectsOfType<WorldDungeonDoor>();
                for (int i = 0; i < doors.Length; i++)
                {
                    // The next door is the one whose dungeonType equals the beaten culture plus
                    // one. If none matches, doorPosition stays at the origin.
                    if ((int)doors[i].dungeonType == (int)GameManager.Instance.bossDefeatedCulture + 1)
                    {
                        doorPosition = doors[i].transform.position;
                    }
                }

                GUIManager.Instance.FadeOut(delegate
                {
                    CameraManager.Instance.SetDungeonEntrancesArea();
                    CameraManager.Instance.StopFollowingTarget();
                    CameraManager.Instance.TeleportCameraToPoint(doorPosition, false);
                    workerMind.gameObject.SetActive(true);
                    // The worker appears 80 units below the door and walks to 30 below it while
                    // the screen fades in.
                    workerMind.transform.position = doorPosition - Vector2.up * 80f;
                    GUIManager.Instance.FadeIn(delegate
                    {
                        TutorialUtils.MoveAgentToNoPathfinding(doorPosition - Vector2.up * 30f, workerMind, () =>
                        {
                            TutorialUtils.SetAgentLookAtDirection(Vector3.up, workerMind);
                            newDungeonParticles.transform.position = doorPosition;
                            newDungeonParticles.Play();
                            PlayBuildSound();
                            // Refreshes the doors while the particles cover the change.
                            UpdateDoorsByCultureDefeated();
                            DOVirtual.DelayedCall(0.5f, () =>
                            {
                                StopBuildSound();
                                DOVirtual.DelayedCall(1.5f, () =>
                                {
                                    GUIManager.Instance.FadeOut(() =>
                                    {
                                        unlockBossZenonAnimations.gameObject.SetActive(false);
                                        workerMind.gameObject.SetActive(false);
                                        CameraManager.Instance.SetTownArea();
                                        CameraManager.Instance.SetFollowTarget(HeroMerchant.Instance.transform);
                                        CameraManager.Instance.TeleportCameraToPoint(HeroMerchant.Instance.transform.position, true);
                                        GUIManager.Instance.FadeIn(() =>
                                        {
                                            UnlockBossEndAnimation();
                                        }, 0.5f, true);
                                    }, 0.5f);
                                }, true);
                            }, true);
                        });
                    }, 0.5f, true);
                }, 0.5f);
            }
            else if (noCinematicsAfterRunonFirstCulture)
            {
                UnlockBossEndAnimation();
                GameManager.Instance.ReturnToMainMenu();
            }
            else if ((int)GameManager.Instance.bossDefeatedCulture != 0)
            {
                UnlockBossEndAnimation();
            }
            else
            {
                // Post-tutorial case: the camera pans to the town board over 2 s and waits 2 s
                // before giving control back.
                CameraManager.Instance.StopFollowingTarget();
                unlockBossZenonAnimations.gameObject.SetActive(false);
                CameraManager.Instance.MoveTo(FindObjectOfType<TownBoardInteractive>().transform.position, 2f, false, false, true).OnComplete(() =>
                {
                    TownBoardInteractive townboard = FindObjectOfType<TownBoardInteractive>();
                    if (townboard)
                    {
                        townboard.RefreshHasToSeeSomething();
                    }
                    DOVirtual.DelayedCall(2f, () =>
                    {
                        CameraManager.Instance.SetFollowTarget(null);
                        UnlockBossEndAnimation();
                    }, true);
                });
            }
        }
        );
    }

    /// <summary>
    /// Shared ending of every boss path: gives control back and records the culture's bit in the
    /// save slot.
    /// </summary>
    private void UnlockBossEndAnimation()
    {
        worldGranpaZenon.SetActive(true);
        UpdateDoorsByCultureDefeated();
        unlockBossZenonAnimations.gameObject.SetActive(false);
        controller.AllowMovement();
        controller.EnableMoveInput();
        controller.AllowAttack();
        SetSignsInteractable(true);
        GUIManager.Instance.AllowPanelChange();
        GUIManager.Instance.canOpenPause = true;
        TownBoardInteractive townboard = FindObjectOfType<TownBoardInteractive>();
        if (townboard)
        {
            townboard.RefreshHasToSeeSomething();
        }
        // Value 0 and Developer are skipped, so the post-tutorial step adds no bit here.
        if ((int)GameManager.Instance.bossDefeatedCulture != 0 && GameManager.Instance.bossDefeatedCulture != ItemMaster.Culture.Developer)
        {
            var defeatedCulture = GameManager.Instance.bossDefeatedCulture;
            GameSlot gameSlot = GameManager.Instance.currentGameSlot;
            gameSlot.culturesDefeated |= (int)Mathf.Pow(2, (int)defeatedCulture);
        }
        // Developer is left as the pending culture, so nothing is added if this runs again.
        GameManager.Instance.bossDefeatedCulture = ItemMaster.Culture.Developer;
    }

    /// <summary>
    /// Starts the unlock animation of the pending culture on the final door's portal. It opens the
    /// door 2 s later if that culture completes the set.
    /// </summary>
    public void PlayLastDungeonDoorUnlockAnimation()
    {
        var defeated = GameManager.Instance.bossDefeatedCulture;
        var gameSlot = GameManager.Instance.currentGameSlot;
        if ((int)defeated != 0)
        {
            var postTutorialBit = 1;
            var golem = (int)Mathf.Pow(2, (int)ItemMaster.Culture.Golem);
            var forest = (int)Mathf.Pow(2, (int)ItemMaster.Culture.Forest);
            var desert = (int)Mathf.Pow(2, (int)ItemMaster.Culture.Desert);
            var tech = (int)Mathf.Pow(2, (int)ItemMaster.Culture.Tech);
            switch (defeated)
            {
                case ItemMaster.Culture.Golem:
                    lastLevelDungeonDoor.portalAnimator.SetFloat("GolemUnlockAnimation", 1);
                    break;
                case ItemMaster.Culture.Forest:
                    lastLevelDungeonDoor.portalAnimator.SetFloat("ForestUnlockAnimation", 1);
                    break;
                case ItemMaster.Culture.Desert:
                    lastLevelDungeonDoor.portalAnimator.SetFloat("DesertUnlockAnimation", 1);
                    break;
                case ItemMaster.Culture.Tech:
                    lastLevelDungeonDoor.portalAnimator.SetFloat("TechUnlockAnimation", 1);
                    break;
            }
            // The save has not recorded the pending culture yet; UnlockBossEndAnimation adds it
            // later. The bit is therefore OR-ed in here to test whether this defeat completes the
            // set.
            int result = gameSlot.culturesDefeated | (int)Mathf.Pow(2, (int)defeated);
            if (result == postTutorialBit + golem + desert + forest + tech)
            {
                DOVirtual.DelayedCall(2f, () =>
                {
                    lastLevelDungeonDoor.OpenPortal();
                    lastLevelDungeonDoor.GetComponent<ActionTrigger>().enabled = true;
                    lastLevelDungeonDoor.GetComponent<BoxCollider2D>().enabled = true;
                }, true);
            }
        }
    }

    [ContextMenu("Play tha thing!!!")]
    public void FakeEndGame()
    {
        // The end cinematic is prepared in the first FadeBoth callback and played in the second.
        GUIManager.Instance.FadeBoth(() =>
        {
            PrepareEndGameAnimation();
        }, () =>
        {
            PlayEndGameAnimation(ItemMaster.Culture.Unknown);
        }, 3, true);
    }

    /// <summary>
    /// Creates the end-game prefab from Resources, passes it the agent system and final door,
    /// prepares it, and moves it into the town scene.
    /// </summary>
    public void PrepareEndGameAnimation()
    {
        GameObject go = (GameObject.Instantiate(Resources.Load("Cinematics/EndGameAnimation")) as GameObject);
        cinematic = go.GetComponent<EndGameCinematic>();
        cinematic.agentSystem = agentSystem;
        cinematic.lastLevelDungeonDoor = lastLevelDungeonDoor;
        cinematic.PrepareEndGameAnimation();
        GameManager.Instance.MoveGameObjectToTown(go);
    }

    public void PlayEndGameAnimation(ItemMaster.Culture culture)
    {
        // Only Culture.Unknown plays the cinematic; other values do nothing.
        if (culture == ItemMaster.Culture.Unknown)
        {
            cinematic.PlayEndGameAnimation(culture);
        }
    }

    [ContextMenu("ShopAnimation")]
    public void PlayShopUpgradeAnimation()
    {
        HUDManager.Instance.HideAll();
        foreach (var trigger in FindObjectsOfType<ActionTrigger>())
        {
            trigger.BlockInteraction();
        }
        townboardTrigger.DeactivateWithCollider();
        GUIManager.Instance.DisableCurrentPanel();
        {
            HeroMerchantController controller = HeroMerchant.Instance.heroMerchantController;
            controller.ForbidMovement();
            controller.DisableMoveInput();
            GUIManager.Instance.PreventPanelChange();
            ShopManager.Instance.villageEntranceDoor.DeactivateWithCollider();
            CameraManager.Instance.MoveCamera(ShopAnimationShopCameraPoint, OnCameraArrivedToShop);
        }
    }

    void OnCameraArrivedToShop()
    {
        int shopLevel = GameManager.Instance.currentGameSlot.townboardSaveInfo.GetShopLevel();
        // Below shop level 5 the worker walks in from the outer point. From level 5 up, workerMind
        // takes the place of the DLC worker found in the scene, which is destroyed 0.5 s later.
        if (shopLevel < 5)
        {
            workerMind.transform.position = ShopAnimationOuterPoint.position;
            workerMind.gameObject.SetActive(true);
            DOVirtual.DelayedCall(0.5f, () =>
            {
                TutorialUtils.MoveAgentToNoPathfinding(ShopAnimationShopPoint.position, workerMind, OnWorkerArrivedShop);
            }, true);
        }
        else
        {
            Moonlighter.DLC.WandererDungeon.Town.Worker dlcWorker = FindObjectOfType<Moonlighter.DLC.WandererDungeon.Town.Worker>();
            DummyMind workerMindDLC = dlcWorker.GetComponent<DummyMind>();
            workerMind.transform.position = workerMindDLC.transform.position;
            workerMind.gameObject.SetActive(true);
            DOVirtual.DelayedCall(0.5f, () =>
            {
                GameObject.Destroy(workerMindDLC.gameObject);
                TutorialUtils.MoveAgentToNoPathfinding(ShopAnimationShopPoint.position, workerMind, OnDLCWorkerArrivedShop);
            }, true);
        }
    }

    /// <summary>
    /// Build step of the regular upgrade: 3 s of build sound behind a faded screen, then the shiny
    /// particles. After the fade-in the hero is teleported to the outer point and walks to the
    /// worker.
    /// </summary>
    void OnWorkerArrivedShop()
    {
        shopCraftParticles.transform.position = ShopAnimationShopCameraPoint.position;
        shopShinyParticles.transform.position = ShopAnimationShopCameraPoint.position;
        GUIManager.Instance.FadeOut(() =>
        {
            PlayBuildSound();
            DOVirtual.DelayedCall(3f, () =>
            {
                workerMind.gameObject.SetActive(true);
                TutorialUtils.SetAgentLookAtDirection(Vector3.down, workerMind);
                shopShinyParticles.Play();
                StopBuildSound();
                GUIManager.Instance.FadeIn(() =>
                {
                    shopShinyParticles.Stop();
                    HeroMerchant.Instance.heroMerchantController.TeleportTo(ShopAnimationOuterPoint.position);
                    HeroMerchant.Instance.heroMerchantController.SetDirection(HeroMerchantController.Direction.Back);
                    // SetSpeedBased makes 65 a speed rather than a duration. The hero stops 30
                    // units below the worker, and arrival starts the worker dialog.
                    HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint((Vector2)worker.transform.position - new Vector2(0, 30), 65f, true).SetSpeedBased().OnComplete(() =>
                    {
                        worker.isActive = true;
                        OnWorkerInteract();
                    });
                    // Camera target is the midpoint of the outer and shop points, (a + b) * 0.5,
                    // reached 1.5 s after the fade-in.
                    Vector2 pointSum = ShopAnimationOuterPoint.position + ShopAnimationShopPoint.position;

                    DOVirtual.DelayedCall(1.5f, () =>
                    {
                        CameraManager.Instance.MoveCamera(pointSum * 0.5f, () =>
                        {
                        CameraManager.Instance.SetTownArea();
                        CameraManager.Instance.SetFollowTarget(null);
                        townboardTrigger.ActivateWithCollider();
                        }, false);
                    }, true);
                }, 0.5f, false);
            }, true);
        }, 0.5f);
    }

    /// <summary>
    /// Same build step for level 5 and above, except that the hero is not teleported and the camera
    /// midpoint uses the hero's current position.
    /// </summary>
    void OnDLCWorkerArrivedShop()
    {
        shopCraftParticles.transform.position = ShopAnimationShopCameraPoint.position;
        shopShinyParticles.transform.position = ShopAnimationShopCameraPoint.position;
        GUIManager.Instance.FadeOut(() =>
        {
            PlayBuildSound();
            DOVirtual.DelayedCall(3f, () =>
            {
                workerMind.gameObject.SetActive(true);
                TutorialUtils.SetAgentLookAtDirection(Vector3.down, workerMind);
                shopShinyParticles.Play();
                StopBuildSound();
                GUIManager.Instance.FadeIn(() =>
                {
                    shopShinyParticles.Stop();
                    HeroMerchant.Instance.heroMerchantController.SetDirection(HeroMerchantController.Direction.Right);
                    HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint((Vector2)worker.transform.position - new Vector2(0, 30), 65f, true).SetSpeedBased().OnComplete(() =>
                    {
                        HeroMerchant.Instance.heroMerchantController.SetDirection(HeroMerchantController.Direction.Back);
                        worker.isActive = true;
                        OnWorkerInteract();
                    });
                    // Read once at fade-in, before the hero's walk moves them.
                    Vector2 pointSum = ((Vector2)HeroMerchant.Instance.transform.position + (Vector2)ShopAnimationShopPoint.position);

                    DOVirtual.DelayedCall(1.5f, () =>
                    {
                        CameraManager.Instance.MoveCamera(pointSum * 0.5f, () =>                    
                        {
                            CameraManager.Instance.SetTownArea();
                            CameraManager.Instance.SetFollowTarget(null);
                            townboardTrigger.ActivateWithCollider();
                        }, false);
                    }, true);
                }, 0.5f, false);
            }, true);
        }, 0.5f);
    }

    void ReturnFromShopUpgrade()
    {
        HeroMerchantController controller = HeroMerchant.Instance.heroMerchantController;
        controller.AllowMovement();
        controller.EnableMoveInput();
        townboardTrigger.ActivateWithCollider();
        GUIManager.Instance.AllowPanelChange();
        CameraManager.Instance.SetTownArea();
        CameraManager.Instance.SetFollowTarget(null);
        ShopManager.Instance.villageEntranceDoor.DeactivateWithCollider();
        workerTrigger.ActivateWithCollider();
    }

    /// <summary>
    /// Worker dialog after an upgrade. The key depends on the shop level: for example, level 2
    /// reads "GUI/SHOP_EVOLUTION_WOKER_VERSION_3", and level 5 or more uses the DLC key. An empty
    /// text skips the dialog.
    /// </summary>
    public void OnWorkerInteract()
    {
        worker.isActive = false;
        HeroMerchantController controller = HeroMerchant.Instance.heroMerchantController;
        controller.ForbidMovement();
        controller.DisableMoveInput();
        GUIManager.Instance.PreventPanelChange();
        int shopLevel = GameManager.Instance.currentGameSlot.townboardSaveInfo.GetShopLevel();
        string dialogText = shopLevel >= 5 ? EvsaLin.Languages.I2.Localization.Get("WANDERER_DLC/HANDYMAN_NEW_SHOP_FINISHED") : EvsaLin.Languages.I2.Localization.Get("GUI/SHOP_EVOLUTION_WOKER_VERSION_" + (shopLevel + 1));
        if(string.IsNullOrEmpty(dialogText))
        {
            OnWorkerFinishedDialog();
        }
        else
        {
            workerTrigger.DeactivateWithCollider();
            TutorialUtils.StartConversation(dialogText, workerMind, OnWorkerFinishedDialog);
            ShopManager.Instance.villageEntranceDoor.DeactivateWithCollider();
        }
    }

    /// <summary>
    /// Sends the worker toward the outer point and continues after a fixed 2 s, without waiting for
    /// the walk to finish.
    /// </summary>
    public void OnWorkerFinishedDialog()
    {
        workerMind.Owner.SendAgentMessage(new HideTextDialogMessage());
        TutorialUtils.MoveAgentToNoPathfinding(ShopAnimationOuterPoint.position, workerMind, null);
        DOVirtual.DelayedCall(2, () =>
        {
            OnWorkerReturned();
        }, true);
    }

    /// <summary>
    /// End of the shop upgrade: re-enables the triggers, the shop entrance and panels, resets town
    /// music, hides the worker after 0.5 s, and shows the shop-door tutorial.
    /// </summary>
    public void OnWorkerReturned()
    {
        workerTrigger.ActivateWithCollider();
        GUIManager.Instance.AllowPanelChange();
        ShopManager.Instance.villageEntranceDoor.ActivateWithCollider();
        FadeAllTownMusic();
        DOVirtual.DelayedCall(0.5f, () =>
        {
            worker.gameObject.SetActive(false);
        }, true);
        FindObjectOfType<ShopEntranceDoor>().OpenDoorFromOutsideAndShowTutorial();
        if (OnShopUpgraded != null)
        {
            OnShopUpgraded();
        }
        foreach (var trigger in FindObjectsOfType<ActionTrigger>())
        {
            trigger.UnblockInteraction();
        }
    }

    void FadeAllTownMusic()
    {
        PlaylistManager.Instance.TownResetVolumes();
    }

    /// <summary>
    /// Entry point of the staff sequence. It stores the target object and the waypoint list for the
    /// staff type, locks the hero and citizens, and moves the camera to the target.
    /// </summary>
    public void PlayUnlockCharacterAnimation(GameObject upgradeObject, bool _unlockWithPathFinding = true, TownBoardStaffPanel.TownBoardStaffEntry.Type type = TownBoardStaffPanel.TownBoardStaffEntry.Type.Blacksmith)
    {
        townboardTrigger.DeactivateWithCollider();
        foreach (var cit in FindObjectsOfType<Citizen>())
        {
            cit.ActionTrigger.BlockInteraction();
        }
        unlockWithPathFinding = _unlockWithPathFinding;
        unlock = upgradeObject.transform;
        GUIManager.Instance.DisableCurrentPanel();
        {
            HeroMerchantController controller = HeroMerchant.Instance.heroMerchantController;
            controller.ForbidMovement();
            controller.DisableMoveInput();
            GUIManager.Instance.PreventPanelChange();
            switch (type)
            {
                case TownBoardStaffPanel.TownBoardStaffEntry.Type.Blacksmith:
                    upgradePath = upgradeBlacksmithPath;
                    break;
                case TownBoardStaffPanel.TownBoardStaffEntry.Type.Witch:
                    upgradePath = upgradeWitchPath;
                    break;
                case TownBoardStaffPanel.TownBoardStaffEntry.Type.Rival:
                    upgradePath = upgradeRivalPath;
                    break;
                case TownBoardStaffPanel.TownBoardStaffEntry.Type.Banker:
                    upgradePath = upgradeBankerPath;
                    break;
                case TownBoardStaffPanel.TownBoardStaffEntry.Type.Hawker:
                    upgradePath = upgradeHawkerPath;
                    break;
            }
            ShopManager.Instance.villageEntranceDoor.DeactivateWithCollider();
            CameraManager.Instance.MoveCamera(unlock, OnCameraArrivedToUnlock);
        }
    }

    /// <summary>
    /// Places the worker on waypoint 0 and, after 0.5 s, starts the walk at waypoint 1.
    /// </summary>
    void OnCameraArrivedToUnlock()
    {
        workerMind.gameObject.SetActive(true);
        workerMind.transform.position = upgradePath[0];
        currentWorkerPath = 1;
        DOVirtual.DelayedCall(0.5f, () =>
        {
            MoveWorkerToNextSpot();
        }, true);
    }

    /// <summary>
    /// Walks one waypoint per call, with the move callback calling this again. For example, with 3
    /// points the worker visits 1 and 2, and then index 3 reaches Count and ends the walk.
    /// </summary>
    void MoveWorkerToNextSpot()
    {
        if (currentWorkerPath >= upgradePath.Count)
        {
            OnWorkerArrivedUnlock();
        }
        else if (currentWorkerPath < upgradePath.Count)
        {
            TutorialUtils.MoveAgentToNoPathfinding(upgradePath[currentWorkerPath++], workerMind, MoveWorkerToNextSpot);
        }
    }

    /// <summary>
    /// Build step of the staff sequence. The characters are refreshed while the screen is faded
    /// out, and the walk back starts 2 s after the fade-in.
    /// </summary>
    void OnWorkerArrivedUnlock()
    {
        shopCraftParticles.transform.position = unlock.position + Vector3.up * 75;
        shopShinyParticles.transform.position = unlock.position + Vector3.up * 75;
        GUIManager.Instance.FadeOut(() =>
        {
            PlayBuildSound();
            DOVirtual.DelayedCall(3f, () =>
            {
                VillageManager.Instance.UpdateCharacters();
                workerMind.gameObject.SetActive(true);
                TutorialUtils.SetAgentLookAtDirection(Vector3.down, workerMind);
                shopShinyParticles.Play();
                StopBuildSound();
                GUIManager.Instance.FadeIn(() =>
                {
                    DOVirtual.DelayedCall(2f, () =>
                    {
                        shopShinyParticles.Stop();
                        worker.isActive = true;
                        // Starts the return at the last waypoint, where the worker already stands.
                        currentWorkerPath = upgradePath.Count - 1;
                        MoveWorkerToLastSpot();
                    }, true);
                }, 0.5f, true);
            }, true);
        }, 0.5f);
    }

    /// <summary>
    /// Mirror of MoveWorkerToNextSpot. With 3 points it visits 2, 1 and 0, and index -1 ends the
    /// walk.
    /// </summary>
    void MoveWorkerToLastSpot()
    {
        if (currentWorkerPath < 0)
        {
            OnWorkerReturnedUnlock();
        }
        else
        {
            TutorialUtils.MoveAgentToNoPathfinding(upgradePath[currentWorkerPath--], workerMind, MoveWorkerToLastSpot);
        }
    }

    void PlayBuildSound()
    {
        // Plays the "town_building" sound group; StopBuildSound fades it out over 0.1 s.
        MasterAudio.PlaySound("town_building", 1f, null, 0f, null, false, false);
    }

    void StopBuildSound()
    {
        MasterAudio.FadeOutAllOfSound("town_building", 0.1f);
    }

    /// <summary>
    /// End of the staff sequence: hides the worker, restores the hero, panels, camera and shop
    /// entrance, and unblocks the citizens locked by PlayUnlockCharacterAnimation.
    /// </summary>
    public void OnWorkerReturnedUnlock()
    {
        worker.gameObject.SetActive(false);
        HeroMerchantController controller = HeroMerchant.Instance.heroMerchantController;
        controller.AllowMovement();
        controller.EnableMoveInput();
        GUIManager.Instance.AllowPanelChange();
        ShopManager.Instance.villageEntranceDoor.ActivateWithCollider();
        CameraManager.Instance.SetTownArea();
        CameraManager.Instance.SetFollowTarget(null);
        townboardTrigger.ActivateWithCollider();
        foreach (var cit in FindObjectsOfType<Citizen>())
        {
            cit.ActionTrigger.UnblockInteraction();
        }
    }

    /// <summary>
    /// Blocks each non-null sign when interactable is false and unblocks it when true.
    /// </summary>
    void SetSignsInteractable(bool interactable)
    {
        for (int i = 0; i < signsToDeactivate.Length; i++)
        {
            if (signsToDeactivate[i])
            {
                signsToDeactivate[i].SetBlocked(!interactable);
            }
        }
    }
}
