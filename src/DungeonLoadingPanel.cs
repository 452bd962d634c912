/*
 * Runs the loading screen for moves into and out of a dungeon. Each Enable overload silences
 * ambient sound and music, freezes the hero, shows the animated loading text and stores the
 * destination, culture and floor in fields. When the target is a dungeon,
 * WaitUntilGenerationCanStart first removes any previous DungeonManager and waits for the dungeon
 * scene, then starts generation. Generation finishing, or a timed call, asks GUIManager to disable
 * the current panel. Disable runs a GUI fade that places camera and hero in the first callback and
 * restores movement, abilities and menus in the second. DummyEnable shows the same screen without
 * generation, and Disable takes a short path for it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using DG.Tweening;
using EvsaLin.Languages.I2;
using UnityEngine.Assertions;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

public class DungeonLoadingPanel : Panel
{
    public Animator animator;
    public GameObject animationHolder;
    public Text text;

    /// <summary>
    /// Dungeon floor; 0 is the first floor, which resets run statistics on Enable and fully heals
    /// the hero in Disable.
    /// </summary>
    private int _level;

    /// <summary>
    /// Passed as the last argument of both FadeBoth calls in Disable.
    /// </summary>
    public bool showHUDSOnDisable = true;

    /// <summary>
    /// Set true by every Enable variant and by DummyEnable, and false by Disable.
    /// </summary>
    private bool _enabled;
    /// <summary>
    /// Chooses between the dungeon arrival branch and the leaving branch inside Disable's fade
    /// callbacks.
    /// </summary>
    private bool _toDungeon;
    /// <summary>
    /// Cleared by every Enable; only the prefab overload sets it back to true, 3 seconds later.
    /// </summary>
    private bool _finished;

    private ItemMaster.Culture _culture;

    /// <summary>
    /// Set by DummyEnable; makes Disable skip all hero, camera and dungeon work, and is cleared
    /// there.
    /// </summary>
    public bool _dummy;

    /// <summary>
    /// Editor Reset callback: takes the first child as the animation holder, so the panel needs at
    /// least one child.
    /// </summary>
    private void Reset()
    {
        animationHolder = transform.GetChild(0).gameObject;
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Shows the loading screen with no generation, no timed close and a fixed Golem culture on
    /// floor 0; closing is left to whoever calls Disable.
    /// </summary>
    public void DummyEnable()
    {
        _dummy = true;

        AmbientSoundManager.StopCurrentAmbient();
        MasterAudio.FadeAllPlaylistsToVolume(0, 1);

        if (HeroMerchant.Instance)
        {
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        }

        animationHolder.SetActive(true);

        StartTextAnimation();

        if (animator != null)
        {
            animator.SetTrigger("Load");
        }

        _toDungeon = false;
        _enabled = true;
        _culture = ItemMaster.Culture.Golem;
        _level = 0;
        _finished = false;
    }

    /// <summary>
    /// Prefab overload: HeroMerchant.Instance must exist here, because it is dereferenced without a
    /// check.
    /// </summary>
    public void Enable(bool toDungeon, GameObject prefab)
    {
        AmbientSoundManager.StopCurrentAmbient();
        MasterAudio.FadeAllPlaylistsToVolume(0, 1);
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        
        animationHolder.SetActive(true);

        StartTextAnimation();

        if (animator != null)
        {
            animator.SetTrigger("Load");
        }

        _toDungeon = toDungeon;
        _enabled = true;
        _culture = ItemMaster.Culture.Golem;
        _level = 0;
        _finished = false;

        // Raises _finished after 3 seconds; the false argument keeps the delay in scaled time.
        DOVirtual.DelayedCall(3, () =>
        {
            _finished = true;
        }, false);

        if (toDungeon)
        {
            // This path always resets the run statistics, whatever floor the prefab represents.
            HeroStatistics.Instance.ResetDungeonThisRunStatistics();

            StartCoroutine(WaitUntilGenerationCanStart(() =>
            {
                DungeonGenerator.GenerateDungeonPrefab(prefab);
            }));
        }
    }
    
    /// <summary>
    /// Generates a dungeon procedurally for the given culture and floor; isTest is passed through
    /// to DungeonGenerator.GenerateDungeon.
    /// </summary>
    public void Enable(bool toDungeon, ItemMaster.Culture culture, int level = 0, bool isTest = false)
    {
        AmbientSoundManager.StopCurrentAmbient();
        MasterAudio.FadeAllPlaylistsToVolume(0, 1);
        
        if (HeroMerchant.Instance)
        {
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        }
        
        animationHolder.SetActive(true);

        StartTextAnimation();

        _level = level;

        if (animator != null)
        {
            animator.SetTrigger("Load");
        }

        _toDungeon = toDungeon;
        _enabled = true;
        _finished = false;
        _culture = culture;
        
        // Hides the pendant shortcut advice; Disable's second fade callback shows it again after a
        // dungeon arrival.
        HUDManager.Instance.pendantShortcutHUD.DeactiveAdvice();

        if (toDungeon)
        {
            // Only the first floor resets run statistics, so later floors of the same run keep
            // adding to them.
            if (_level == 0)
            {
                HeroStatistics.Instance.ResetDungeonThisRunStatistics();
            }

            // Generation starts inside the callback, after the old manager is gone and the scene
            // is loaded. The handler is then attached, and Disable removes one subscription, so
            // Enable and Disable are expected to pair one to one.
            StartCoroutine(WaitUntilGenerationCanStart(() =>
            {
                Debug.Log(("DungeonLoadingPanel - Enable - GenerateDungeon without save info"));
                StartCoroutine(DungeonGenerator.GenerateDungeon(_culture, _level, isTest));
                DungeonGenerator.OnGeneratedDungeon += Generator_OnGeneratedDungeon;
            }));
        }
    }

    /// <summary>
    /// Coroutine that makes generation wait. If a DungeonManager still exists, it destroys its
    /// GameObject, waits a second, unloads unused assets, forces a garbage collection and waits
    /// another second. It then polls once per frame until GameManager reports the dungeon scene as
    /// loaded, and only then invokes the callback. A null callback is allowed.
    /// </summary>
    private IEnumerator WaitUntilGenerationCanStart(Action callback)
    {
        Debug.LogFormat("DungeonLoadingPanel - WaitUntilGenerationCanStart");
        Debug.LogFormat("  Instance {0}", DungeonManager.Instance == null ? "is NULL" : "Exists");

        if (DungeonManager.Instance)
        {
            // The same WaitForSeconds object serves both one-second pauses; it counts scaled time.
            WaitForSeconds wait = new WaitForSeconds(1);
            Destroy(DungeonManager.Instance.gameObject);
            
            Debug.LogFormat("  Wait");
            yield return wait;
            
            Debug.LogFormat("  Unload resources");
            yield return Resources.UnloadUnusedAssets();
            GC.Collect();
            
            Debug.LogFormat("  Wait");
            yield return wait;
        }
        
        Debug.LogFormat("  Wait until dungeon scene is loaded");
        // Yielding null rechecks once per frame; if the scene never loads, the callback never
        // runs.
        while (!GameManager.Instance.IsDungeonSceneLoaded())
        {
            yield return null;
        }
        
        Debug.LogFormat("  callback");
        callback?.Invoke();
    }

    /// <summary>
    /// Rebuilds a saved dungeon; info must be non-null, because its floor and culture are read
    /// right away.
    /// </summary>
    public void Enable(bool toDungeon, DungeonSaveInfo info, bool isTest)
    {
        AmbientSoundManager.StopCurrentAmbient();
        MasterAudio.FadeAllPlaylistsToVolume(0, 1);
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        
        animationHolder.SetActive(true);

        StartTextAnimation();

        _level = info.floor;

        if (animator != null)
        {
            animator.SetTrigger("Load");
        }

        // When leaving for town there is no generation event, so the panel closes itself after 5
        // seconds. SetUpdate(true) makes the delay ignore timeScale, and the id lets Disable
        // cancel the call if the panel closes first.
        if (!toDungeon)
        {
            DOVirtual.DelayedCall(5, GUIManager.Instance.DisableCurrentPanel).SetUpdate(true).id = "DungeonLoadingPanel-CheckDisable";
        }

        _toDungeon = toDungeon;
        _enabled = true;
        _finished = false;
        _culture = info.culture;

        HUDManager.Instance.pendantShortcutHUD.DeactiveAdvice();

        if (toDungeon)
        {
            if (_level == 0)
            {
                HeroStatistics.Instance.ResetDungeonThisRunStatistics();
            }

            StartCoroutine(WaitUntilGenerationCanStart(() =>
            {
                Debug.Log(("DungeonLoadingPanel - Enable - GenerateDungeon with save info"));
                StartCoroutine(DungeonGenerator.GenerateSavedDungeon(info));
                DungeonGenerator.OnGeneratedDungeon += Generator_OnGeneratedDungeon;
            }));
        }
    }

    /// <summary>
    /// Generation-complete handler: it only asks GUIManager to close the current panel.
    /// </summary>
    void Generator_OnGeneratedDungeon()
    {
        GUIManager.Instance.DisableCurrentPanel();
    }

    /// <summary>
    /// Unpauses the game, removes the generation handler, cancels the 5-second fallback, stops the
    /// loading text and fades out. The dummy path only hides the screen; the normal path moves the
    /// hero into place and then restores control.
    /// </summary>
    public override void Disable()
    {
        Debug.Log("DungeonLoadingOanel - Disable");

        if (GameManager.Instance.isGamePaused)
        {
            GameManager.Instance.UnpauseGame();
        }

        DungeonGenerator.OnGeneratedDungeon -= Generator_OnGeneratedDungeon;

        DOTween.Kill("DungeonLoadingPanel-CheckDisable");

        if (animator != null)
        {
            animator.SetTrigger("Disappear");
        }

        _enabled = false;

        EndTextAnimation();
        
        HeroMerchant heroMerchant = HeroMerchant.Instance;
        GameManager gameManager = GameManager.Instance;

        // Hero, manager and the emblem flag are captured now for use in the fade callbacks that
        // run later.
        bool isFromEmblem = gameManager.isSceneLoadedFromEmblemPortal;
        
        // Dummy close: a 0.3 second fade that hides the holder and calls base.Disable without
        // moving the hero or camera.
        if (_dummy)
        {
            GUIManager.Instance.FadeBoth(() =>
            {
                base.Disable();
                animationHolder.SetActive(false);
            }, null, 0.3f, showHUDSOnDisable);

            _dummy = false;
            
            return;
        }

        // The equipped ability stays unavailable during the transition; the second callback makes
        // it available again.
        HeroMerchant.Instance.heroMerchantController.currentEquipedAbility.MakeAbilityUnavailable();

        GUIManager.Instance.FadeBoth(() =>
        {
            Debug.Log($"Disable DungeonLoadingPanel - FadeBoth - inCallback: {Time.realtimeSinceStartup}");
            
            if (_toDungeon)
            {
                CameraManager.Instance.StopFollowingTarget();
                
                // A normal entry starts in the initial room; an arrival through the emblem portal
                // resumes in the current room.
                DungeonRoom room = !isFromEmblem ? DungeonManager.Instance.initialDungeonRoom : DungeonManager.Instance.currentDungeonRoom;

                if (!isFromEmblem)
                {
                    CameraManager.Instance.TeleportCameraToPoint(room.cameraObjective.gameObject);
                    room.EnterRoom();
                    
                    DungeonLastLevelDoor door = room.GetComponentInChildren<DungeonLastLevelDoor>();

                    if (_level == 0)
                    {
                        heroMerchant.heroMerchantStats.RecoverAllHealth();
                    }

                    // Distance in world units between the hero and the door the hero is placed
                    // beside.
                    float offsetFar = 64f;

                    if (heroMerchant.heroMerchantController.currentEquipedAbility != null && door != null)
                    {
                        // Places the hero 64 units from the door, on the side chosen by
                        // specialRoomIndex, and sets the matching facing. For example, a door at
                        // (0,0) with index 0 puts the hero at (0,-64) facing Front. Any index
                        // outside 0 to 3 skips the teleport, but UseAbility still runs.
                        switch (room.specialRoomIndex)
                        {
                            case 0:
                                heroMerchant.heroMerchantController.TeleportTo(door.transform.position + Vector3.down * offsetFar);
                                heroMerchant.heroMerchantController.inputDirection = HeroMerchantController.Direction.Front;
                                break;
                            case 1:
                                heroMerchant.heroMerchantController.TeleportTo(door.transform.position + Vector3.up * offsetFar);
                                heroMerchant.heroMerchantController.inputDirection = HeroMerchantController.Direction.Back;
                                break;
                            case 2:
                                heroMerchant.heroMerchantController.TeleportTo(door.transform.position + Vector3.right * offsetFar);
                                heroMerchant.heroMerchantController.inputDirection = HeroMerchantController.Direction.Right;
                                break;
                            case 3:
                                heroMerchant.heroMerchantController.TeleportTo(door.transform.position + Vector3.left * offsetFar);
                                heroMerchant.heroMerchantController.inputDirection = HeroMerchantController.Direction.Left;
                                break;
                        }
                        
                        Debug.Log($"Disable DungeonLoadingPanel - FadeBoth - inCallback - Will teleported to room door position (ok)");
                        heroMerchant.heroMerchantController.UseAbility();
                    }
                    else
                    {
                        // With no equipped ability, or no DungeonLastLevelDoor in the room, the
                        // hero goes to the room's center instead.
                        Debug.Log($"Disable DungeonLoadingPanel - FadeBoth - inCallback - Will teleported to room center position (not ok)");
                        heroMerchant.heroMerchantController.TeleportTo(room.transform.position);
                    }
                }
                else
                {
                    // Emblem arrival. isFromEmblem is true in this branch, so position below is
                    // always the saved portal position of the emblem dungeon.
                    CameraManager.Instance.TeleportCameraToPoint(room.cameraObjective.gameObject);

                    Vector3 position = !isFromEmblem ? DungeonManager.Instance.currentDungeonRoom.transform.position : GameManager.Instance.currentGameSlot.emblemDungeon.portalPosition;
                    
                    // The hero is hidden and input is off. The hero is teleported to the room
                    // center before EnterRoom, then moved to the portal position after it.
                    heroMerchant.heroMerchantController.DisableMoveInput();
                    heroMerchant.heroMerchantController.DisableHeroMerchantArt();
                    
                    heroMerchant.heroMerchantController.TeleportTo(DungeonManager.Instance.currentDungeonRoom.transform.position);

                    room.EnterRoom();
                    
                    heroMerchant.heroMerchantController.TeleportTo(position);
                    
                    // The saved emblem dungeon is cleared once used, and a portal is opened at its
                    // position.
                    GameManager.Instance.currentGameSlot.emblemDungeon = null;
                    GameManager.Instance.OpenPortalInDungeon(position);

                    if (room is DungeonBossRoom)
                    {
                        (room as DungeonBossRoom).CameraFollowPlayer();
                    }
                    
                    // An EmblemPortal must exist in the scene, because the result is used without
                    // a null check.
                    EmblemPortal emblemPortal = FindObjectOfType<EmblemPortal>();
                    emblemPortal.spawnWill = true;
                }

                if (heroMerchant.familiars != null)
                {
                    foreach (var familiar in heroMerchant.familiars)
                    {
                        familiar.OnChangeToDungeonArea();
                    }
                }

                GUIManager.Instance.canOpenPause = true;

                // Pause is always re-allowed here, but other panels only when no
                // UnlockUtilityCampGenerator is in the scene.
                if (!FindObjectOfType<UnlockUtilityCampGenerator>())
                {
                    GUIManager.Instance.canOpenPanels = true;
                }
            }

            // Runs for both directions, after any placement, so the holder hides and the base
            // close happens while the fade covers the screen.
            animationHolder.SetActive(false);
            base.Disable();
        }, () =>
        {
            Debug.Log($"Disable DungeonLoadingPanel - FadeBoth - outCallback: {Time.realtimeSinceStartup}");

            if (_toDungeon)
            {
                heroMerchant.canUsePendant = true;

                GUIManager.Instance.ShowDungeonWelcomeScroll(_culture, _level);
                
                Debug.Log($"Disable DungeonLoadingPanel - FadeBoth - outCallback - ShowDungeonWelcomeScroll");

                // Movement, input and the ability come back only when GameManager holds no dungeon
                // portal; otherwise the hero stays locked here.
                if (GameManager.Instance._dungeonPortal == null)
                {
                    HeroMerchant.Instance.heroMerchantController.AllowMovement();
                    HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
                    HeroMerchant.Instance.heroMerchantController.currentEquipedAbility.MakeAbilityAvailable();
                }

                // The camera leads the player forward only when the DungeonManager culture is
                // Unknown and its level is 0.
                bool followPlayerForward = DungeonManager.Instance.culture == ItemMaster.Culture.Unknown && DungeonManager.Instance.level == 0;
                CameraManager.Instance.followForwardPlayer = followPlayerForward;

                DungeonManager.Instance.OnGeneratedDungeon();
                
                MoonlighterAnalytics.GoToDungeonLogEvent();
                
                HUDManager.Instance.pendantShortcutHUD.ActiveAdvice();
            }
            else
            {
                // Back in town with a saved emblem dungeon of known culture, a town portal opens
                // at the "EmblemPortalPosition" object and its trigger is unblocked. That object
                // must exist.
                if (gameManager.currentGameSlot.emblemDungeon != null && gameManager.currentGameSlot.emblemDungeon.culture != ItemMaster.Culture.Unknown)
                {
                    Vector3 emblemPosition = GameObject.Find("EmblemPortalPosition").transform.position;
                    GameManager.Instance.OpenPortalInTown(emblemPosition);
                
                    EmblemPortal emblemPortal = FindObjectOfType<EmblemPortal>();
                    emblemPortal.GetComponentInChildren<ActionTrigger>().UnblockInteraction();
                }
                HeroMerchant.Instance.heroMerchantController.currentEquipedAbility.MakeAbilityAvailable();
            }

            // Menu permissions return unless the town was loaded from the main menu.
            if (!GameManager.Instance.isTownLoadedFromMainmenu)
            {
                GUIManager.Instance.canOpenPause = true;
                GUIManager.Instance.canOpenPanels = true;
            }

            GameManager.Instance.NotLoadingScene = true;
        }, 0.8f, showHUDSOnDisable);
    }

    /// <summary>
    /// Current loading-text tween; it is replaced on every restart and set to null by
    /// EndTextAnimation.
    /// </summary>
    private Tweener textAnim;

    /// <summary>
    /// Tweens a string from empty to "..." over 2 seconds and writes the localized loading label
    /// plus the dots on each update. OnComplete calls this method again, so the dots loop until
    /// EndTextAnimation.
    /// </summary>
    private void StartTextAnimation()
    {
        // The earlier tween is paused rather than killed, so its OnComplete cannot start a second
        // loop.
        if (textAnim != null)
        {
            textAnim.Pause();
        }

        // Captured by the closure, so each cycle starts from an empty string.
        string dots = string.Empty;

        textAnim = DOTween.To(() => dots, value =>
        {
            dots = value;
            text.text = Localization.Get("GUI/LOADING_PANEL") + dots;
        }, "...", 2).OnComplete(StartTextAnimation);
    }

    /// <summary>
    /// Pausing stops the loop, because a paused tween never completes and never calls
    /// StartTextAnimation again.
    /// </summary>
    private void EndTextAnimation()
    {
        if (textAnim != null)
        {
            textAnim.Pause();
        }

        textAnim = null;
    }
}
