/*
 * Runs the scripted ending. PrepareEndGameAnimation stages the actors, the camera and an ordered
 * list of lines, and PlayEndGameAnimation locks the player and grants achievements. After an
 * 8.5-second camera pan, Update advances the dialog one line per Action1 press. Each localized
 * entry can split into several lines, so lineToDialog records which entry each line came from, and
 * OnWillInteract uses it to detect when the script crosses a threshold entry. At each crossing a
 * staging method takes over with allowDialog false and resumes through ContinueDialog when its
 * delay or callback completes. After the last line FinishDialogScene sends the player to the
 * village and the credits, then destroys this object.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using EvsaLin;
using EvsaLin.Platforms;
using EvsaLin.Languages.I2;
using UnityEngine;
using DarkTonic.MasterAudio;

/// <summary>
/// Drives the whole ending from tween delays and agent callbacks rather than a coroutine, so the
/// flow is a chain of methods that each hand control to the next.
/// </summary>
public class EndGameCinematic : MonoBehaviour {
    /// <summary>
    /// Parallel to whoDialogs and lineToDialog: entry k of each describes the same on-screen line
    /// k, built in PrepareEndGameAnimation.
    /// </summary>
    private List<string> dialogs;
    /// <summary>
    /// Speaker code per line, used as an index into characterConversations, so every value must be
    /// a valid index of that array.
    /// </summary>
    private List<int> whoDialogs;
    /// <summary>
    /// Maps an on-screen line index to the inputDialogs index it was split from; the threshold
    /// checks compare these source indices, not line indices.
    /// </summary>
    private Dictionary<int, int> lineToDialog;
    /// <summary>
    /// Created lazily by EndGameDispersePeople; it being non-null is what stops that beat from
    /// running twice.
    /// </summary>
    private EndSceneVillagerAnimation peopleOutSceneAnimation;
    public delegate void OnEndGameCinematicEndedDelegate();
    /// <summary>
    /// Static, so subscribers persist across instances and must unsubscribe themselves.
    /// </summary>
    public static event OnEndGameCinematicEndedDelegate OnEndGameCinematicEnded;

    [Header("Actors")]
    public List<VisitorAnimations> endGameVisitors;
    public List<VisitorAnimations> childs;
    public VisitorAnimations zenonAnimations;
    public DummyMind ultraCopMind;
    public DummyMind granpaMind;

    [Header("Positions")]
    public Transform cameraInitialPos;
    public Transform willWalkToSpot;
    public Transform ultraCopMoveTowards;
    public Transform willCopSpot;
    public Transform granpaCopSpot;
    public Transform willEndSpot;
    public Transform granpaEndSpot;

    [Header("Animations")]
    public EndSceneVillagerAnimation initialVillagersAnimation;
    public EndSceneVillagerAnimation disperseCopsAnimation;
    public EndSceneVillagerAnimation copsDispersingPeopleAnimation;

    [Header("Holders")]
    public GameObject endGamePeople;
    public GameObject endGameCops;    
    public GameObject Cops1;
    public GameObject Cops2;

    [HideInInspector]
    public WorldDungeonDoor lastLevelDungeonDoor;

    [HideInInspector]
    public AgentSystem agentSystem;

    /// <summary>
    /// Bubble owners selected by the speaker codes in inputWhoDialogs.
    /// </summary>
    public I2Conversation[] characterConversations;

    /// <summary>
    /// Localization keys in speaking order; thresholds below refer to positions in this array.
    /// </summary>
    private string[] inputDialogs = new string[] {
        "GAME_ENDING/END_GAME_GRANDPA_1",
        "GAME_ENDING/END_GAME_COP_1",
        "GAME_ENDING/END_GAME_GRANDPA_2",
        "GAME_ENDING/END_GAME_COP_2",
        "GAME_ENDING/END_GAME_GRANDPA_3",
        "GAME_ENDING/END_GAME_COP_3",
        "GAME_ENDING/END_GAME_GRANDPA_4",
        "GAME_ENDING/END_GAME_COP_4",
        "GAME_ENDING/END_GAME_COP_5",
        "GAME_ENDING/END_GAME_COP_6",
        "GAME_ENDING/END_GAME_GRANDPA_5",
        "GAME_ENDING/END_GAME_COP_7",
        "GAME_ENDING/END_GAME_COP_8",
        "GAME_ENDING/END_GAME_COP_9",
        "GAME_ENDING/END_GAME_SUBORDINATE_COP_1",
        "GAME_ENDING/END_GAME_COP_10",
        "GAME_ENDING/END_GAME_COP_11",
        "GAME_ENDING/END_GAME_SUBORDINATE_COP_2",
        "GAME_ENDING/END_GAME_COP_12",
        "GAME_ENDING/END_GAME_COP_13",
        "GAME_ENDING/END_GAME_COP_14",
        "GAME_ENDING/END_GAME_COP_15",
        "GAME_ENDING/END_GAME_COP_16",
        "GAME_ENDING/END_GAME_COP_17",
        "GAME_ENDING/END_GAME_GRANDPA_6",
    };

    /// <summary>
    /// Must stay the same length as inputDialogs, since entry i is read for every line split from
    /// inputDialogs[i].
    /// </summary>
    private int[] inputWhoDialogs = new int[] { // WHO ITEM: 0 HERO, 1 GRANDPA, 2 COP
        1,
        0,
        1,
        0,
        1,
        0,
        1,
        0,
        0,
        0,
        1,
        0,
        0,
        0,
        2,
        0,
        0,
        2,
        0,
        0,
        0,
        0,
        0,
        0,
        1,
    };

    /// <summary>
    /// Each threshold is an inputDialogs position: its beat fires once the last line of that entry
    /// has been shown and the next line belongs to a later entry.
    /// </summary>
    private int surprisedCitizensWhenFinishedDialog = 5;
    private int spawnWillWhenFinishedDialog = 8;
    private int getUpWillWhenFinishedDialog = 10;
    private int captaiOrderToDisperseWhenFinishedDialog = 12;
    private int captainContinuesAfterOrderWhenFinishedDialog = 15;
    private int dispersePeopleWhenFinishedDialog = 17;
    private int disperseCopsWhenFinishedDialog = 23;

    private string peopleDialog = "GAME_ENDING/END_GAME_PEOPLE_1";
    /// <summary>
    /// The bubble that showed the latest line; null before the first line and after
    /// FinishDialogScene, which stops Update from reacting.
    /// </summary>
    private I2Conversation currentConversation;
    /// <summary>
    /// Index of the next line to show; -1 until PlayEndGameAnimation sets it to 0.
    /// </summary>
    private int currentConversationIndex = -1;
    /// <summary>
    /// Input gate: false while a staging beat plays, true again once ContinueDialog shows a line.
    /// </summary>
    private bool allowDialog = false;
    private HeroMerchantController controller;

    /// <summary>
    /// Must run before PlayEndGameAnimation, because it builds the line lists and caches
    /// controller, which that method uses.
    /// </summary>
    public void PrepareEndGameAnimation() {

        // Disables the door's trigger and collider so the player cannot re-enter the dungeon
        // during the scene.
        var lastDoorTriggerZone = lastLevelDungeonDoor.GetComponent<ActionTrigger>();
        lastDoorTriggerZone.enabled = false;
        lastLevelDungeonDoor.GetComponent<BoxCollider2D>().enabled = false;

        // The villager animations need the agent system before their Init can set up each
        // villager's agent.
        initialVillagersAnimation.agentSystem = agentSystem;
        disperseCopsAnimation.agentSystem = agentSystem;

        controller = HeroMerchant.Instance.heroMerchantController;
        controller.HideHeroMerchantArmor();
        CameraManager.Instance.TimeManagerV2_OnDayTimeChange(DayTime.Morning);

        // Cop and grandpa need their agents initialized before TutorialUtils can steer or turn
        // them.
        var copAgent = ultraCopMind.GetComponent<Agent>() as DummyAgent;
        copAgent.Init(agentSystem);
        ultraCopMind.Init(copAgent);

        var grandpaAgent = granpaMind.GetComponent<Agent>() as DummyAgent;
        grandpaAgent.Init(agentSystem);
        granpaMind.Init(grandpaAgent);

        // Rebuilt from scratch on each call, so preparing twice does not duplicate lines.
        lineToDialog = new Dictionary<int, int>();
        dialogs = new List<string>();
        whoDialogs = new List<int>();

        // Splits each localized entry on the "(n)" marker into separate lines, each inheriting the
        // entry's speaker. Example: a text "A(n)B" at entry 3 adds two lines, both mapped to 3.
        for (int i = 0; i < inputDialogs.Length; i++) {
            string currentDialogID = inputDialogs[i];
            string currentDialogText = Localization.Get(currentDialogID);
            string[] splittedDialog = currentDialogText.Split(new string[] { "(n)" }, StringSplitOptions.None);
            for (int j = 0; j < splittedDialog.Length; j++) {
                lineToDialog[dialogs.Count] = i;
                dialogs.Add(splittedDialog[j]);
                whoDialogs.Add(inputWhoDialogs[i]);
            }
        }

        CameraManager.Instance.SetDungeonEntrancesArea();
        CameraManager.Instance.TeleportCameraToPoint(cameraInitialPos.position);
        CameraManager.Instance.SetDungeonEntrancesArea();
        // The same duration drives the camera pan and the delay before the first line, so the
        // first bubble appears as the pan ends.
        float cameraMovementDuration = 8.5f;
        DOVirtual.DelayedCall(0.5f, delegate {
            TutorialUtils.SetAgentLookAtDirection(Vector3.left, ultraCopMind);
            zenonAnimations.LookTo(zenonAnimations.transform.position + Vector3.right);
        });
        // ContinueDialog reads currentConversationIndex, so PlayEndGameAnimation must have set it
        // to 0 before this fires.
        DOVirtual.DelayedCall(cameraMovementDuration, ContinueDialog);
        // The pan targets a point 30 units below the walk spot, and the visitors below look at the
        // same offset point.
        CameraManager.Instance.MoveTo(willWalkToSpot.position + Vector3.down * 30, cameraMovementDuration, true);
        foreach (var visitor in endGameVisitors) {
            if (visitor) {
                visitor.LookTo(willWalkToSpot.position - Vector3.up * 30, true);
            } else {
                Debug.LogError("Wrong");
            }
        }

        PlaylistManager.Instance.StopAllMusic(false);
        AmbientSoundManager.PlayDungeonEntranceAmbient(true);

        initialVillagersAnimation.Init();
        initialVillagersAnimation.Play();
    }

    /// <summary>
    /// Only Culture.Unknown triggers the ending; any other culture leaves the scene untouched.
    /// </summary>
    public void PlayEndGameAnimation(ItemMaster.Culture culture) {
        if (culture == ItemMaster.Culture.Unknown) {
            HUDManager.Instance.HideAll();
            currentConversationIndex = 0;
            lastLevelDungeonDoor.isCinematic = true;
            controller.DisableMoveInput();
            controller.ForbidMovement();
            controller.DisableHeroMerchantArt();
            BlockFamiliarInteraction();

            GUIManager.Instance.PreventPanelChange();

            // New Game Plus earns a different completion achievement than a normal run.
            if (GameManager.Instance.currentGameSlot.gameType == GameSlot.GameType.NewGamePlus)
                EvsaLin.Platforms.Platform.Achievements.UnlockAchievement("FINISH_GAME_PLUS");
            else
                EvsaLin.Platforms.Platform.Achievements.UnlockAchievement("FINISH_GAME");

            // Play time is compared with 10*60*60 = 36000 in the slot's own units; the deaths
            // achievement needs 40 or fewer deaths.
            if (GameManager.Instance.currentGameSlot.achievements.totalPlayTime <= 10 * 60 * 60)
                EvsaLin.Platforms.Platform.Achievements.UnlockAchievement("BEAT_GAME_UNDER_TIME");
            if (GameManager.Instance.currentGameSlot.achievements.willDeaths <= 40)
                EvsaLin.Platforms.Platform.Achievements.UnlockAchievement("COMPLETE_GAME_UNDER_DEATHS");
        }
    }

    /// <summary>
    /// Called from Update on Action1. The first press may only finish the typing; it advances only
    /// when CompleteTextAnimation returns false. At that point currentConversationIndex already
    /// points one past the shown line, so index-1 is the line on screen.
    /// </summary>
    private void OnWillInteract() {

        if (!currentConversation.CompleteTextAnimation()) {
            HUDManager.Instance.HideAll();
            MasterAudio.PlaySound("gui_press_button");

            // When the next line belongs to another speaker, closes the previous speaker's bubble
            // so two bubbles are not left open.
            if (currentConversationIndex < dialogs.Count && whoDialogs[currentConversationIndex] != whoDialogs[currentConversationIndex-1]) {
                characterConversations[whoDialogs[currentConversationIndex-1]].HideDialog(false);
            }

            // Past the last line: end the scene instead of showing more.
            if (currentConversationIndex >= dialogs.Count) {
                FinishDialogScene();
                return;
            } else if(currentConversationIndex >= dialogs.Count - 1) {
                // The final line is next: the grandpa walks first, and his arrival callback shows
                // that line.
                GranpaMoveAfterLeaving();
                return;
            }
            else if (lineToDialog[currentConversationIndex] > surprisedCitizensWhenFinishedDialog && lineToDialog[currentConversationIndex - 1] <= surprisedCitizensWhenFinishedDialog) {
                SurprisedCitizens();
                return;
            } else if (lineToDialog[currentConversationIndex] > spawnWillWhenFinishedDialog && lineToDialog[currentConversationIndex - 1] <= spawnWillWhenFinishedDialog) {
                EndGameSpawnWill();
                return;
            } else if (lineToDialog[currentConversationIndex] > getUpWillWhenFinishedDialog && lineToDialog[currentConversationIndex - 1] <= getUpWillWhenFinishedDialog) {
                EndGameWillGetUp();
                return;
            } else if (lineToDialog[currentConversationIndex] > captaiOrderToDisperseWhenFinishedDialog && lineToDialog[currentConversationIndex - 1] <= captaiOrderToDisperseWhenFinishedDialog) {
                EndGameCaptaiOrderToDisperse();
                return;
            } else if (lineToDialog[currentConversationIndex] > captainContinuesAfterOrderWhenFinishedDialog && lineToDialog[currentConversationIndex - 1] <= captainContinuesAfterOrderWhenFinishedDialog) {
                EndGameCaptainContinuesAfterOrder();
                return;
            } else if (lineToDialog[currentConversationIndex] > dispersePeopleWhenFinishedDialog && lineToDialog[currentConversationIndex - 1] <= dispersePeopleWhenFinishedDialog) {
                EndGameDispersePeople();
                return;
            } else if (lineToDialog[currentConversationIndex] > disperseCopsWhenFinishedDialog && lineToDialog[currentConversationIndex - 1] <= disperseCopsWhenFinishedDialog) {
                EndGameDisperseCops();
                return;
            }
            else if (currentConversation != characterConversations[whoDialogs[currentConversationIndex]]) {
                // No beat this time: the bubble is hidden only if the next line uses a different
                // conversation.
                currentConversation.HideDialog(false);
            }

            // Shows the next line immediately; reached only when no beat took over.
            ContinueDialog();
        }
    }

    /// <summary>
    /// Shared resume point for every beat; re-opens input and shows line currentConversationIndex
    /// in its speaker's bubble.
    /// </summary>
    private void ContinueDialog() {
        allowDialog = true;
        currentConversation = characterConversations[whoDialogs[currentConversationIndex]];
        // Post-increment leaves the index pointing at the following line, which OnWillInteract
        // relies on.
        string text = dialogs[currentConversationIndex++];
        // If the bubble refuses the line, the index is rolled back so the next press retries the
        // same line.
        if (!currentConversation.SpawnOneShotDialog(text)) {
            currentConversationIndex--;
        }
        currentConversation.ChangeFlippedHorizontallyState(true);
    }

    private void SurprisedCitizens() {
        allowDialog = false;
        currentConversation.HideDialog(false);

        float citizensSurprisedDuration = 2f;

        // Each visitor independently gets a warning bubble with probability 0.4, so usually only
        // some react.
        foreach (var animation in endGameVisitors) {
            if (UnityEngine.Random.Range(0.0f, 1.0f) < 0.4f) {
                animation.PlayBubbleAnimation(BubbleAnimation.Warning, ItemPriceInfo.Popularity.None);
                DOVirtual.DelayedCall(citizensSurprisedDuration, delegate {
                    animation.PlayBubbleAnimation(BubbleAnimation.Disable, ItemPriceInfo.Popularity.None);
                });
            }
        }

        // Matches the bubble duration, so the dialog resumes as the last bubble closes.
        DOVirtual.DelayedCall(citizensSurprisedDuration, ContinueDialog);
    }

    /// <summary>
    /// Unlike the other beats, this one resumes through a door event rather than a timer.
    /// </summary>
    private void EndGameSpawnWill() {
        currentConversation.HideDialog(false);
        allowDialog = false;
        lastLevelDungeonDoor.PlaySpitAnimation();
        // OnWillSpawned unsubscribes itself, so the handler runs for this spit only.
        lastLevelDungeonDoor.OnWillHitTheFloorOnSpit += OnWillSpawned;
        zenonAnimations.LookTo(zenonAnimations.transform.position + Vector3.up);
        TutorialUtils.SetAgentLookAtDirection(Vector3.up, ultraCopMind);
        // The children react 1.2 s in, each with a 0.6 s warning bubble.
        DOVirtual.DelayedCall(1.2f, delegate {
            foreach (var childAnimation in childs) {
                childAnimation.LookTo(childAnimation.transform.position + Vector3.up * 10);
                childAnimation.PlayBubbleAnimation(BubbleAnimation.Warning, ItemPriceInfo.Popularity.None);

                DOVirtual.DelayedCall(0.6f, delegate {
                    childAnimation.PlayBubbleAnimation(BubbleAnimation.Disable, ItemPriceInfo.Popularity.None);
                });
            }
        });
        // Short 0.8 s pan to the door so the spit is on screen.
        CameraManager.Instance.MoveTo(lastLevelDungeonDoor.transform.position, 0.8f, false);
    }

    /// <summary>
    /// Movement, input and the familiar are locked again here, so the spawned hero cannot walk off
    /// before his scripted walk.
    /// </summary>
    private void OnWillSpawned(ItemMaster.Culture culture) {
        lastLevelDungeonDoor.OnWillHitTheFloorOnSpit -= OnWillSpawned;
        CameraManager.Instance.MoveTo(willWalkToSpot.position, 0.8f, false);
        controller.ForbidMovement();
        controller.DisableMoveInput();
        BlockFamiliarInteraction();
        ContinueDialog();
    }

    /// <summary>
    /// The hero walks to the meeting spot while the cop dispersal animation starts; the dialog
    /// resumes when the walk time has passed.
    /// </summary>
    private void EndGameWillGetUp() {

        allowDialog = false;
        currentConversation.HideDialog(false);

        foreach (var childAnimation in childs) {
            childAnimation.LookTo(childAnimation.transform.position + Vector3.down);
        }

        float willWalkDuration = 4.5f;

        controller.EnableHeroMerchantArt(true);
        controller.SetDirection(HeroMerchantController.Direction.Front);
        // The dialog delay below uses the same 4.5 s as this walk, so the next line appears as the
        // hero arrives.
        controller.MoveAutomaticallyToPoint(willWalkToSpot.position, willWalkDuration);
        disperseCopsAnimation.Init();
        disperseCopsAnimation.Play();
        BlockFamiliarInteraction();

        DOVirtual.DelayedCall(willWalkDuration, delegate {
            zenonAnimations.LookTo(willWalkToSpot.position);
            ContinueDialog();
        });
    }



    private void EndGameCaptaiOrderToDisperse() {
        allowDialog = false;
        currentConversation.HideDialog(false);

        // The cop's agent is initialized again before the move.
        var copAgent = ultraCopMind.GetComponent<Agent>() as DummyAgent;
        copAgent.Init(agentSystem);

        DOVirtual.DelayedCall(0.5f, delegate {
            // The move skips pathfinding and goes straight to ultraCopMoveTowards;
            // OnCopArrivesToSpot resumes the dialog.
            TutorialUtils.MoveAgentToNoPathfinding(ultraCopMoveTowards.position, ultraCopMind, OnCopArrivesToSpot);
        });
    }

    /// <summary>
    /// Waits 0.5 s after arrival, turns the cop to face down, then shows the next line.
    /// </summary>
    private void OnCopArrivesToSpot() {
        DOVirtual.DelayedCall(0.5f, delegate {
            TutorialUtils.SetAgentLookAtDirection(Vector3.down, ultraCopMind);
            ContinueDialog();
        });
    }

    /// <summary>
    /// Only turns the cop and pauses 2 s before the next line.
    /// </summary>
    private void EndGameCaptainContinuesAfterOrder() {
        allowDialog = false;
        currentConversation.HideDialog(false);

        TutorialUtils.SetAgentLookAtDirection(Vector3.up, ultraCopMind);


        DOVirtual.DelayedCall(2f, ContinueDialog);

    }

    /// <summary>
    /// The runtime crowd-exit animation is built from the visitors in endGameVisitors; it runs only
    /// while peopleOutSceneAnimation is still null.
    /// </summary>
    private void EndGameDispersePeople() {
        if (peopleOutSceneAnimation == null) {
            // The helper object is parented to this cinematic, so it is destroyed along with it.
            var animGO = new GameObject();
            peopleOutSceneAnimation = animGO.AddComponent<EndSceneVillagerAnimation>();
            animGO.transform.SetParent(transform);
            copsDispersingPeopleAnimation.agentSystem = agentSystem;
            copsDispersingPeopleAnimation.Init();
            copsDispersingPeopleAnimation.Play();
            peopleOutSceneAnimation.agentSystem = agentSystem;
            peopleOutSceneAnimation.animations = new List<EndSceneVillagerAnimation.VillagerAnimation>();
            foreach (var visitor in endGameVisitors) {
                if (visitor) {
                    var visitorMind = visitor.GetComponent<DummyMind>();
                    if (visitorMind != null) {
                        peopleOutSceneAnimation.animations.Add(new EndSceneVillagerAnimation.VillagerAnimation());
                        // Random start delays of 0 to 14.5 s stagger the exit so the crowd does
                        // not leave in step.
                        peopleOutSceneAnimation.animations[peopleOutSceneAnimation.animations.Count - 1].delay = UnityEngine.Random.Range(0f, 14.5f);
                        peopleOutSceneAnimation.animations[peopleOutSceneAnimation.animations.Count - 1].villager = visitorMind;
                        // Two waypoints: a spot 100 units below the walk spot, jittered within a
                        // radius of 40, then a point 1000 units below to take the villager off
                        // screen.
                        peopleOutSceneAnimation.animations[peopleOutSceneAnimation.animations.Count - 1].path = new List<Vector3> { willWalkToSpot.position - Vector3.up * 100 + (Vector3)UnityEngine.Random.insideUnitCircle * 40, willWalkToSpot.position - Vector3.up * 1000 };
                    }
                }
            }
            // Init sets up each villager's agent and must precede Play.
            peopleOutSceneAnimation.Init();
            peopleOutSceneAnimation.Play();

            // After 3.1 s the scene is re-staged under a fade while the crowd is still leaving;
            // endGamePeople is then hidden.
            DOVirtual.DelayedCall(3.1f, delegate {
                allowDialog = false;
                currentConversation.HideDialog(false);
                // The first callback swaps the cop groups and places hero and grandpa facing each
                // other; ContinueDialog is passed as the second callback.
                GUIManager.Instance.FadeBoth(delegate { 
                    Cops1.SetActive(false);
                    Cops2.SetActive(true);
                    controller.TeleportTo(willCopSpot.position);
                    zenonAnimations.transform.position = granpaCopSpot.position;

                    controller.SetDirection(HeroMerchantController.Direction.Right);
                    TutorialUtils.SetAgentLookAtDirection(Vector3.right, zenonAnimations.GetComponent<DummyMind>());

                    endGamePeople.SetActive(false);
               
                    TutorialUtils.SetAgentLookAtDirection(Vector3.left, ultraCopMind);
                }, ContinueDialog ,4, false);
            });
        }
    }

    private void EndGameDisperseCops() {
        allowDialog = false;
        currentConversation.HideDialog(false);
        // The cop walks off 100 units down and 50 units left, with no arrival callback.
        TutorialUtils.MoveAgentToNoPathfinding(ultraCopMind.transform.position - Vector3.up * 100 - Vector3.right * 50, ultraCopMind, null);

        // Under the fade the cops vanish and hero and grandpa move to their end spots, with the
        // camera centred on the midpoint between them.
        GUIManager.Instance.FadeBoth(delegate {
            endGameCops.SetActive(false);
            controller.TeleportTo(willEndSpot.position);
            controller.SetDirection(HeroMerchantController.Direction.Left);
            zenonAnimations.transform.position = granpaEndSpot.position;
            zenonAnimations.LookTo(willEndSpot.position);
            CameraManager.Instance.MoveTo((willEndSpot.position +  granpaEndSpot.position)*0.5f ,0.1f, false);
        }, ContinueDialog, 4, false);
    }

    private void GranpaMoveAfterLeaving() {
        allowDialog = false;
        currentConversation.HideDialog(false);
        // Arrival shows the final line; the next press then reaches FinishDialogScene.
        TutorialUtils.MoveAgentToNoPathfinding(granpaEndSpot.position + Vector3.down * 30, granpaMind, delegate { ContinueDialog(); });
    }

    /// <summary>
    /// Ends the dialog and chains timed exits: the grandpa leaves, and after 1 s the hero walks
    /// down for 2.5 s. One second later the handover to the village starts.
    /// </summary>
    private void FinishDialogScene() {
        allowDialog = false;
        currentConversation.HideDialog(false);
        // Clearing this stops Update from calling OnWillInteract again.
        currentConversation = null;
        TutorialUtils.MoveAgentToNoPathfinding(granpaMind.transform.position + Vector3.down * 150, granpaMind, null);
        controller.SetDirection(HeroMerchantController.Direction.Front);
        DOVirtual.DelayedCall(1.0f, delegate {
            controller.MoveAutomaticallyToPoint(controller.transform.position + Vector3.down * 100, 2.5f, true, false);
            DOVirtual.DelayedCall(1.0f, delegate {
                TravelToVillageZone travelZone = FindObjectOfType<TravelToVillageZone>();
                // The event, the village travel, the credits and the destruction of this object
                // all happen only if a TravelToVillageZone exists.
                if (travelZone) {
                    GUIManager.Instance.canOpenPanels = false;
                    GUIManager.Instance.canOpenPause = false;

                    // Raised before the fade so listeners act while the scene is still visible.
                    if (OnEndGameCinematicEnded != null)
                        OnEndGameCinematicEnded();

                    GUIManager.Instance.FadeOut(delegate {
                        FindObjectOfType<TownCinematics>().UpdateLastDungeonDoorAnimation();
                        lastLevelDungeonDoor.ClosePortal();
                        HeroMerchant.Instance.heroMerchantController.EnableAttackInput();
                        HeroMerchant.Instance.heroMerchantController.StopMovement();
                        // Kills any tween still moving the hero, such as the automatic walk,
                        // before the village travel.
                        HeroMerchant.Instance.heroMerchantController.transform.DOKill();
                        UnblockFamiliarInteraction();
                        travelZone.GoToVillage(false);
                        DOVirtual.DelayedCall(0.1f, delegate {
                            GameManager.Instance.GoToCreditsEndGame();
                        });
                        // Runs inside the fade callback after the credits call is scheduled;
                        // DOVirtual's tween is not tied to this object.
                        Destroy(this.gameObject);
                    }, 0.5f);
                }
                // Recorded even when no travel zone was found.
                GameManager.Instance.bossDefeatedCulture = ItemMaster.Culture.Developer;
                // Sets the Developer bit in the defeated-cultures mask: for an enum value n, 2^n
                // is ORed in, leaving other bits intact.
                GameManager.Instance.currentGameSlot.culturesDefeated |= (int)Mathf.Pow(2, (int)ItemMaster.Culture.Developer); // Add developer flag
            });
        });
    }

    /// <summary>
    /// Polls input only while a line is showing, a bubble exists and the dialog has started.
    /// </summary>
    private void Update() {
        if (allowDialog && currentConversation != null) {
            if (currentConversationIndex != -1) {
                if (GUIManager.Instance.input.Action1.WasPressed) {
                    OnWillInteract();
                }
            }
        }
    }

    private void UnblockFamiliarInteraction()
    {
        if (FamiliarsManager.GetFamiliarOfType(FamiliarBase.Familiars.WOOD_MIMIC) != null)
        {
                ((WoodMimicFamiliar)FamiliarsManager.GetFamiliarOfType(FamiliarBase.Familiars.WOOD_MIMIC)).SetChestBlocked(false);
        }
    }

    /// <summary>
    /// Blocks the wood mimic familiar's chest during the scene; UnblockFamiliarInteraction reverses
    /// it at the end.
    /// </summary>
    private void BlockFamiliarInteraction()
    {
        if (FamiliarsManager.GetFamiliarOfType(FamiliarBase.Familiars.WOOD_MIMIC) != null)
        {
            ((WoodMimicFamiliar)FamiliarsManager.GetFamiliarOfType(FamiliarBase.Familiars.WOOD_MIMIC)).SetChestBlocked(true);
        }
    }
}
