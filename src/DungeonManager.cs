/*
 * Runs one generated dungeon level as a scene-wide singleton. It holds the room list, tracks the
 * hero's room, and moves the camera target and the PolyNav2D navigation area whenever a door or a
 * scripted teleport changes rooms. Door changes arrive through DungeonDoor.OnLeavingRoomWithDoor
 * while the component is enabled, and listeners hear about them through OnHeroChangingRoom. After
 * generation, OnGeneratedDungeon schedules the wanderer with name-based Invoke timers, and
 * SpawnWanderer keeps rescheduling until the hero stands in an ordinary room. ActivateGuide builds
 * a room-to-door map from the exit outward, which a particle effect follows to point at each
 * room's exit door.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine.Serialization;


public class DungeonManager : MonoBehaviour
{
    #region STATIC PARAMETERS
    
    /// <summary>
    /// Set in Awake and returned by Instance; a DungeonManager that wakes later overwrites it.
    /// </summary>
    private static DungeonManager _instance;
    #endregion
    
    public GameObject wandererPrefab;

    /// <summary>
    /// Every room of the level; GetItemCountInDungeon sums over it and IsThereWayToEnd searches it
    /// for the room flagged isInit.
    /// </summary>
    public List<DungeonRoom> dungeonRooms;

    /// <summary>
    /// Start waits until initialDungeonRoom is assigned; a wanderer spawned while the hero is in a
    /// boss room is placed at this room's position.
    /// </summary>
    [Title("Generation parameters", "No need to change")]
    public DungeonRoom initialDungeonRoom;
    /// <summary>
    /// The room the hero is in; ChangeRoomTo and SpecialChangeRoomTo replace it before the camera
    /// moves.
    /// </summary>
    public DungeonRoom currentDungeonRoom;
    /// <summary>
    /// Entering or leaving this room starts or stops the onsen playlist, and SpawnWanderer
    /// reschedules instead of spawning while the hero is here.
    /// </summary>
    public DungeonRoom healingDungeonRoom;
    [ReadOnly]
    public int totalDungeonRooms;
    [ReadOnly]
    public int chestCount;
    [ReadOnly]
    public int visitedDungeonRooms;

    [Title("EVENT ACTIONS")]
    // This method is called when hero is changing from room to room
    public static event Action<DungeonRoom, DungeonRoom> OnHeroChangingRoom;
    
    /// <summary>
    /// Raised only through TriggerOnEnterRoom; the room change methods here do not raise it.
    /// </summary>
    public static event Action<DungeonRoom> OnEnterRoom;
    /// <summary>
    /// Raised only through TriggerOnExitRoom.
    /// </summary>
    public static event Action<DungeonRoom> OnExitRoom;

    [Title("NAVIGATION PARAMETERS")]
    // used for create NavMesh2d polygon navigation
    public PolyNav2D polyNavInstance;
    
    [Title("BOSS PARAMETERS")]
    public DungeonBossRoom bossRoom;
    /// <summary>
    /// Door the hero last walked through, null until the first door change; it decides where a
    /// wanderer appears and where TeleportHeroToLastDoorUsed places the hero.
    /// </summary>
    DungeonDoor lastDoorUsed;

    public DungeonBossRoomEnterDoor dungeonBoosEnterDoor;
    
    [Title("ROOM GENERATOR PARAMETERS")]
    public DungeonRoomGenerator roomGenerator;

    [Title("ROOMS DECORATION")]
    public List<BreakableObjectBehaviour.BreakableObjectSkin> skeletonBreakableSkins;
    
    [ReadOnly]
    public int sleketonsDeployed;

    [Title("WANDERER PARAMETERS")] 
    Wanderer wanderer;
    /// <summary>
    /// Set to true once a wanderer spawns; while it is true, the healing room no longer switches
    /// playlists.
    /// </summary>
    [HideInInspector]
    public bool isWandererActive;
    
    /// <summary>
    /// Gate for both timed spawn paths; it is cleared when a wanderer is created or removed, so no
    /// pending timer can spawn a second one.
    /// </summary>
    public bool loadWanderer;

    [Title("GUIDANCE PARAMETERS")] 
    public GameObject guidancePrefab;
    Transform _guidanceEffect;
    ParticleSystem _guidanceEffectParticles;
    /// <summary>
    /// Maps each room reached from the exit to its door that leads one step back toward the exit;
    /// filled by ActivateGuide.
    /// </summary>
    Dictionary<DungeonRoom, DungeonDoor> guide;
    bool isGuideActive;

    [Title("DUNGEON OBJECT POOLS")]
    public PoolManager poolManager;

    [Title("In-dungeon parameters")]
    public GameObject backgroundEffect;

    public enum DungeonType { Normal, Intermediate };

    /// <summary>
    /// Value type: the SetDungeonAs methods write its fields in place through the field, and the
    /// culture and level properties read dungeonCulture and dungeonLevel from it.
    /// </summary>
    [Serializable]
    public struct IntermediateDungeonInfo
    {
        public DungeonType dungeonType;
        public ItemMaster.Culture dungeonCulture;
        public ItemMaster.Culture intermediateCulture;
        public int dungeonLevel;
        public int intermediateLevel;
    }
    [Title("Prefab build parameters")]
    [FormerlySerializedAs("culture")]
    public ItemMaster.Culture prefabCulture;

    [Title("Intermediate dungeon parameters")] 
    public IntermediateDungeonInfo intermediateInfo;

    [Title("Breakable Objects Drops")]
    public List<String> breakableObjectNames = new List<string>();
    public List<float> breakableObjectProbs = new List<float>();
    private WeightedList<string> _breakableObjectProbs = new WeightedList<string>();
    /// <summary>
    /// Empty until SetSkeletonBreakableProbs is called.
    /// </summary>
    private WeightedList<string> _skeletonBreakableObjectProbs = new WeightedList<string>();
    
    private void Awake()
    {
        // Loaded from a Resources asset, so whatever roomGenerator held before Awake is replaced.
        roomGenerator = Resources.Load<DungeonRoomGenerator>("DungeonRoomGenerator");
        _instance = this;
        
        _breakableObjectProbs.SetItems(breakableObjectNames, breakableObjectProbs);
        
        // A PoolManager is added at runtime when none is assigned, so poolManager is set after
        // Awake.
        if (poolManager == null)
        {
            poolManager = gameObject.AddComponent<PoolManager>();
        }
    }

    /// <summary>
    /// Runs as a coroutine so it can wait frame by frame until generation assigns
    /// initialDungeonRoom, then places the camera and the hero.
    /// </summary>
    private IEnumerator Start()
    {
        while (!initialDungeonRoom)
        {
            yield return null;
        }
        
        if (!currentDungeonRoom)
        {
            if (initialDungeonRoom)
            {
                currentDungeonRoom = initialDungeonRoom;
            }
            else
            {
                currentDungeonRoom = dungeonRooms.GetRandom();
            }
        }
        initialDungeonRoom.OnMustPlayMusic = null;
        
        if (CameraManager.Instance)
        {
            CameraManager.Instance.MoveCamera(
                currentDungeonRoom.transform, () => { }, false);
            
            PolyNav2D.current.enabled = true;
        }

        if (HeroMerchant.Instance)
        {
            HeroMerchant.Instance.ChangeToDungeonModeWithReposition();
        }

        // Unless the scene came from an emblem portal, the current room is forced back to the
        // first room, even if it was set earlier.
        if (!GameManager.Instance.isSceneLoadedFromEmblemPortal)
        {
            currentDungeonRoom = initialDungeonRoom;
        }

        // The guidance effect is created once and parented to this manager. With no prefab it
        // stays null, and PlayGuideAnimation then does nothing.
        GameObject guidanceEffectGO = !guidancePrefab ? null : Instantiate(guidancePrefab);
        if (guidanceEffectGO)
        {
            _guidanceEffect = guidanceEffectGO.transform;
            _guidanceEffect.transform.parent = transform;
            _guidanceEffectParticles = _guidanceEffect.GetComponent<ParticleSystem>();
        }
    }

    private void OnDestroy()
    {
        // Pairs with the subscription in Init. Each Init call adds the handler again, so calling
        // Init twice would run HeroMerchant_OnDie twice per death.
        HeroMerchant.OnDie -= HeroMerchant_OnDie;
        
        DungeonRoom.FreeDetails();
        if (backgroundEffect)
        {
            Destroy(backgroundEffect);
            backgroundEffect = null;
        }
    }

    public void Init()
    {
        HeroMerchant.OnDie += HeroMerchant_OnDie;
    }
    
    public void SetBreakableProbs(ICollection<string> names, ICollection<float> probs)
    {
        _breakableObjectProbs.SetItems(names, probs);
    }

    public void SetSkeletonBreakableProbs(ICollection<string> names, ICollection<float> probs)
    {
        _skeletonBreakableObjectProbs.SetItems(names, probs);
    }

    /// <summary>
    /// In a Wanderer-culture dungeon that is not intermediate, the drop is the item named at index
    /// level / 2 of the breakableWandererEachTwoFloors array, so levels 0 and 1 use entry 0 and
    /// levels 2 and 3 use entry 1. Otherwise it is a weighted pick from the skeleton table or the
    /// normal table.
    /// </summary>
    public string GetRandomBreakableDrop(bool isSkeleton)
    {
        if (culture == ItemMaster.Culture.Wanderer && intermediateInfo.dungeonType != DungeonType.Intermediate)
        {
            return ItemDatabase.GetItems(
                master => (master.name == Constants.GetStringArray("breakableWandererEachTwoFloors")[level / 2])
                ).FirstOrDefault().name;
        }
        return isSkeleton ? _skeletonBreakableObjectProbs.GetRandom() : _breakableObjectProbs.GetRandom();
    }
    
    /// <summary>
    /// Without an active AngelAmulet effect, death ends the run on the results panel; panel changes
    /// are allowed only for the switch and are prevented again right after it.
    /// </summary>
    private void HeroMerchant_OnDie()
    {
        if (MoonlighterEffectRegistry.GetEffect<AngelAmuletEffect>() == null)
        {
            GUIManager.Instance.AllowPanelChange();
            GUIManager.Instance.DisableCurrentPanel();
            GUIManager.Instance.GoToResultsPanel(false, true);
            GUIManager.Instance.PreventPanelChange();
        }
    }

    public static DungeonManager Instance => _instance;

    /// <summary>
    /// Door transitions reach ChangeRoomTo only while this component is enabled; OnDisable removes
    /// the subscription and cancels the pending wanderer timers.
    /// </summary>
    public void OnEnable()
    {
        DungeonDoor.OnLeavingRoomWithDoor += ChangeRoomTo;
    }

    public void OnDisable()
    {
        DungeonDoor.OnLeavingRoomWithDoor -= ChangeRoomTo;
        // CancelInvoke and Invoke find methods by name, so renaming SpawnWanderer,
        // SpawnWandererFeedback, MoveWandererToCurrentRoom or ForceSpawnWanderer breaks these
        // timers without any error.
        CancelInvoke("SpawnWanderer");
        HideWandererFeedback();
        CancelInvoke("MoveWandererToCurrentRoom");
    }

    /// <summary>
    /// Door transition: exits the old room, aims the camera and the navigation area at the new
    /// room, enters it, raises OnHeroChangingRoom, and gives control back to the hero when the
    /// camera move ends.
    /// </summary>
    public void ChangeRoomTo(DungeonRoom to, DungeonDoor door)
    {
        // Glitches Logitech
        if (to.roomInfo.culture != culture) GameManager.Instance.StartGlitchEffectForLogitech();
        else if (GameManager.Instance.IsPlayingGlitchEffectForLogitech()) GameManager.Instance.StopGlitchEffectForLogitech();

        // Glitches Razen
        if (to.roomInfo.culture != culture) GameManager.Instance.StartGlitchEffectForRazen(false);
        else if (GameManager.Instance.IsPlayingGlitchEffectForRazen()) GameManager.Instance.StopGlitchEffectForRazen();
        
        // Builds a trace of the transition that is written out with Debug.Log.
        StringBuilder dbsb = new StringBuilder();
        dbsb.AppendFormat("DungeonManager.ChangeRoomTo(to: {0}, door: {1})\n", to.roomInfo.name, door.name);
        var from = currentDungeonRoom;
        dbsb.AppendFormat("  from: {0}\n", from.roomInfo.name);
        lastDoorUsed = door;
        if (to != null)
        {
            to.DisableRoomDoorsColliders();
        }
        // When a door leads back into the same room, ExitRoom is skipped but EnterRoom below still
        // runs.
        if (from != to)
        {
            from.ExitRoom();
        }
        currentDungeonRoom = to;

        CameraManager.Instance.followTarget = to.cameraObjective.gameObject;
        if (polyNavInstance == null)
        {
            polyNavInstance = FindObjectOfType<PolyNav2D>();
        }
        // The navigation area is centered on the room's camera objective, and boss rooms shift it
        // up by roomCenterYOffset. Its collider is resized to the floor size so pathfinding covers
        // only this room.
        polyNavInstance.transform.position = to.cameraObjective.gameObject.transform.position +
                                             (!(to is DungeonBossRoom) ? Vector3.zero : Vector3.up * to.roomCenterYOffset);
        polyNavInstance.GetComponent<BoxCollider2D>().size = new Vector2(to.roomFloorWidth, to.roomFloorHeight);
        to.EnterRoom();
        
        OnHeroChangingRoom?.Invoke(from, to);

        // Movement and input return only in the camera-move callback, so the hero cannot walk
        // during the pan.
        CameraManager.Instance.MoveCamera(to.transform, () => {

            dbsb = new StringBuilder();
            dbsb.AppendFormat("DungeonManager.ChangeRoomTo(to: {0}, door: {1}) : CameraManager.Instance.MoveCamera callback \n", to.roomInfo.name, door.name);
            
            HeroMerchant.Instance.heroMerchantController.AllowMovement();
            HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
            
            if (to is DungeonBossRoom)
            {
                (to as DungeonBossRoom).CameraFollowPlayer();
            }
            
            if (isGuideActive)
            {
                PlayGuideAnimation();
            }
            
            Debug.Log(dbsb);
            
        }, false);

        // Onsen music is left unchanged while a wanderer is active.
        if (to == healingDungeonRoom && !isWandererActive)
            PlaylistManager.Instance.StartOnsenPlaylist(level, culture);
        
        if (from == healingDungeonRoom && !isWandererActive)
            PlaylistManager.Instance.StopOnsenPlaylist(level, culture);
        
        Debug.Log(dbsb);
    }

    /// <summary>
    /// Transition without a door. Input, panels and pause are locked and the old room is exited at
    /// once. The new room is entered inside the fade-out callback while the screen is covered, and
    /// the FadeIn callback then restores wanderer feedback, input and panels.
    /// </summary>
    public void SpecialChangeRoomTo(DungeonRoom to, bool teleportToLastDoor = false)
    {
        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        GUIManager.Instance.canOpenPanels = false;
        GUIManager.Instance.canOpenPause = false;
        var from = currentDungeonRoom;
        
        from.ExitRoom();
        currentDungeonRoom = to;

        if (polyNavInstance == null)
        {
            polyNavInstance = FindObjectOfType<PolyNav2D>();
        }

        GUIManager.Instance.fade.DOKill();
        float duration = 1.5f;
        CameraManager.Instance.PlayPixelatedEffect(duration);
        // The wanderer HUD status is captured before the fade and restored once FadeIn ends.
        var wandererStatus = HUDManager.Instance.wandererFeedback.status;
        GUIManager.Instance.FadeOut(() =>
        {
            CameraManager.Instance.RewindPixelatedEffect(duration);
            polyNavInstance.transform.position = to.cameraObjective.gameObject.transform.position +
                                                 (!(to is DungeonBossRoom)
                                                     ? Vector3.zero
                                                     : Vector3.up * to.roomCenterYOffset);
            polyNavInstance.GetComponent<BoxCollider2D>().size = new Vector2(to.roomFloorWidth, to.roomFloorHeight);
            to.EnterRoom();
            
            OnHeroChangingRoom?.Invoke(from, to);

            // Secret rooms leave the hero frozen at this point; the FadeIn callback still restores
            // movement for any room other than FakeDungeonRoomThatLoadNextLevelDungeon.
            if (!to.isSecret)
            {
                HeroMerchant.Instance.heroMerchantController.AllowMovement();
                HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
            }

            if (teleportToLastDoor)
            {
                TeleportHeroToLastDoorUsed();
            }
            
            GUIManager.Instance.FadeIn(() => {
                HUDManager.Instance.wandererFeedback.RestoreStatus(wandererStatus);
                
                if (!(to is FakeDungeonRoomThatLoadNextLevelDungeon))
                {
                    HeroMerchant.Instance.heroMerchantController.AllowMovement();
                    HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
                }
                
                if(!to.isSecret && isGuideActive)
                {
                    PlayGuideAnimation();
                }

                GUIManager.Instance.canOpenPanels = true;
                GUIManager.Instance.canOpenPause = true;
                
            }, duration, true);
            
        }, duration);

        // This runs immediately, not after the fade. An existing wanderer is moved about 1000
        // units in a random direction from the new room and is told the player left its room.
        if (wanderer != null)
        {
            Vector3 posOffset = UnityEngine.Random.onUnitSphere * 1000;
            posOffset.z = wanderer.transform.position.z;
            wanderer.transform.position = currentDungeonRoom.transform.position + posOffset;
            wanderer.OnPlayerLeaveRoom();
        }
    }

    /// <summary>
    /// Uses the entry point of lastDoorUsed when it is set; Unity's Object-to-bool comparison also
    /// treats a destroyed door as unset. Otherwise it picks a random used door of the current room
    /// and places the hero one tileSize from that door toward the room center.
    /// </summary>
    public void TeleportHeroToLastDoorUsed()
    {
        DungeonDoor randomEnterDoor = currentDungeonRoom.GetUsedDoors().GetRandom();
        Vector3 teleportPosition = lastDoorUsed == false
            ? randomEnterDoor.transform.position + (currentDungeonRoom.transform.position - randomEnterDoor.transform.position).normalized * Constants.GetFloat("tileSize")
            : lastDoorUsed.playerEnterDestinyRoomPoint.position;
        HeroMerchant.Instance.heroMerchantController.TeleportTo(teleportPosition);
    }
    
    [Title("WANDERER PARAMETERS")]
    
    public void OnGeneratedDungeon()
    {
        // Scheduling needs more than 50 gold. Example: wandererTimeToAppear 60, pendant cost 1000,
        // gold 400; 400 is not above 500, so the time is 120 seconds, or 360 in demo mode.
        if (loadWanderer && HeroMerchant.Instance.heroMerchantStats.gold.Value > 50)
        {
            float time = Constants.GetFloat("wandererTimeToAppear") * (HeroMerchant.Instance.heroMerchantStats.gold.Value > (HeroMerchant.GetPendantCost() * 0.5f)? 1 : 2);
            if (Constants.GetBool("demoModeEnabled"))
            {
                time *= 3;
            }

            Invoke("SpawnWanderer", time);
            // The HUD warning is scheduled wandererFeedbackTimeToAppear seconds before the spawn.
            Invoke("SpawnWandererFeedback", time - Constants.GetFloat("wandererFeedbackTimeToAppear"));
        }
    }

    /// <summary>
    /// Also clears loadWanderer, so a pending SpawnWanderer timer finds nothing to do.
    /// </summary>
    public void RemoveWandererFromDungeon()
    {
        if (wanderer != null)
        {
            Destroy(wanderer.gameObject);
            wanderer = null;
        }
        loadWanderer = false;
    }

    public void SpawnWandererFeedback()
    {
        // culturesDefeated is a bit mask with one bit per culture value; a culture whose value is
        // 3 tests mask 2^3 = 8, and a set bit blocks the warning.
        bool cultureAlreadyDefeated = (GameManager.Instance.currentGameSlot.culturesDefeated &
                                       (int) Mathf.Pow(2, (int) culture)) > 0;
        if (wandererPrefab != null && wanderer == null && !cultureAlreadyDefeated && loadWanderer)
        {
            // No warning after the boss room has been visited, and none for the Unknown culture.
            if (bossRoom == null || !bossRoom.hasBeenVisited)
            {
                if (culture != ItemMaster.Culture.Unknown)
                {
                    HUDManager.Instance.wandererFeedback.PlaySeekAnimation();
                }
            }
        }
    }
    
    public void HideWandererFeedback()
    {
        CancelInvoke("SpawnWandererFeedback");
        HUDManager.Instance.wandererFeedback.PlayHideAnimation(false);
    }
    
    /// <summary>
    /// Runs the same checks as SpawnWandererFeedback. In the first, healing or end room the spawn
    /// is rescheduled 20 seconds later, again and again, until an ordinary room is current.
    /// </summary>
    public void SpawnWanderer()
    {
        CancelInvoke("SpawnWanderer");
        
        bool cultureAlreadyDefeated = (GameManager.Instance.currentGameSlot.culturesDefeated &
            (int) Mathf.Pow(2, (int) culture)) > 0;

        if (wandererPrefab != null && wanderer == null && !cultureAlreadyDefeated && loadWanderer)
        {
            if (bossRoom == null || !bossRoom.hasBeenVisited)
            {
                if (culture != ItemMaster.Culture.Unknown)
                {
                    HUDManager.Instance.wandererFeedback.PlayAngryAnimation();
                
                    if (currentDungeonRoom.isInit || currentDungeonRoom == healingDungeonRoom || currentDungeonRoom.isEnd)
                    {
                        // Cancel this spawn and try again at some point
                        Invoke("SpawnWanderer", 20f);
                    }
                    else
                    {
                        // Cleared before instantiation so that later timers cannot create a second
                        // wanderer.
                        loadWanderer = false;
                        GameObject enemyGo = Instantiate(wandererPrefab, currentDungeonRoom.transform);
                        Enemy enemy = enemyGo.GetComponent<Enemy>();
                        if (enemy)
                        {
                            enemy.Init(wandererPrefab.name);
                            enemy.enemyBehaviour.EnemyRoom_OnRoomEnter();
                            enemy.transform.parent = currentDungeonRoom.transform;
                            // Spawn point: the first room's position in a boss room, otherwise the
                            // entry point of the last door used, otherwise the room center.
                            enemy.transform.position = currentDungeonRoom is DungeonBossRoom
                                ? initialDungeonRoom.transform.position
                                : lastDoorUsed != null
                                    ? lastDoorUsed.playerEnterDestinyRoomPoint.transform.position
                                    : currentDungeonRoom.transform.position;
                            wanderer = enemy.enemyBehaviour as Wanderer;
                            // In a secret room, a boss room or a room holding CrazyPeteNotes, the
                            // wanderer is told the player left its room right after spawning.
                            if (currentDungeonRoom.isSecret)
                            {
                                wanderer.OnPlayerLeaveRoom();
                            }
                            wanderer.StartTargetingPlayer();
                            isWandererActive = true;
                            
                            var notes = currentDungeonRoom.GetComponentInChildren<CrazyPeteNotes>();
                            if (currentDungeonRoom is DungeonBossRoom || notes != null)
                            {
                                enemy.enemyBehaviour.OnPlayerLeaveRoom();
                            }

                            PlaylistManager.Instance.StartWandererPlaylist(level, culture);
                            MoonlighterAnalytics.WandererLogEvent();
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Context-menu spawn that skips the culture, defeat, boss-visit and room-type checks but does
    /// nothing while a wanderer exists; it parents the enemy to enemy.enemyRoom.
    /// </summary>
    [ContextMenu("ForceSpawnWanderer")]
    public void ForceSpawnWanderer()
    {
        CancelInvoke("ForceSpawnWanderer");
        if (wanderer == null)
        {
            loadWanderer = false;
            GameObject enemyGo = Instantiate(wandererPrefab, currentDungeonRoom.transform);
            Enemy enemy = enemyGo.GetComponent<Enemy>();
            if (enemy)
            {
                HUDManager.Instance.wandererFeedback.PlayAngryAnimation();
                enemy.Init(wandererPrefab.name);
                enemy.enemyBehaviour.EnemyRoom_OnRoomEnter();
                enemy.transform.parent = enemy.enemyRoom.transform;
                enemy.transform.position = currentDungeonRoom is DungeonBossRoom
                    ? initialDungeonRoom.transform.position
                    : lastDoorUsed != null
                        ? lastDoorUsed.playerEnterDestinyRoomPoint.transform.position
                        : currentDungeonRoom.transform.position;
                wanderer = enemy.enemyBehaviour as Wanderer;
                wanderer.StartTargetingPlayer();
                isWandererActive = true;

                if (currentDungeonRoom is DungeonBossRoom)
                {
                    enemy.enemyBehaviour.OnPlayerLeaveRoom();
                }
                
                PlaylistManager.Instance.StartWandererPlaylist(level, culture);
                MoonlighterAnalytics.WandererLogEvent();
            }
        }
    }

    /// <summary>
    /// The search starts at the boss room, or at the next-level door's room when there is no boss
    /// room, and succeeds on reaching the first room flagged isInit.
    /// </summary>
    public bool IsThereWayToEnd()
    {
        NextLevelDoor nextLevelDoor = GetComponentInChildren<NextLevelDoor>(true);
        DungeonRoom target = bossRoom != null ? bossRoom : nextLevelDoor != null ? nextLevelDoor.doorRoom : null;
        DungeonRoom start = dungeonRooms.FirstOrDefault(x => x.isInit);
        return IsThereWayToEndRecursive(target, new List<DungeonRoom>(), start);
    }

    /// <summary>
    /// Depth-first walk over the north, south, east and west neighbours. visitedRooms is shared by
    /// the whole search, so each room is expanded at most once, and rooms whose roomDoors is null
    /// are never entered.
    /// </summary>
    private bool IsThereWayToEndRecursive(DungeonRoom currentRoom, List<DungeonRoom> visitedRooms,
        DungeonRoom targetRoom)
    {
        if (currentRoom == targetRoom)
        {
            return true;
        }

        DungeonRoom neighbourRoom = null;
        Func<DungeonRoom, bool> isInnerTreeTargetRoom = room =>
        {
            if (room != null && !visitedRooms.Contains(room) && room.roomDoors != null)
            {
                visitedRooms.Add(room);
                return IsThereWayToEndRecursive(room, visitedRooms, targetRoom);
            }

            return false;
        };

        neighbourRoom = currentRoom.GetNorthRoom();
        if (isInnerTreeTargetRoom(neighbourRoom)) return true;

        neighbourRoom = currentRoom.GetSouthRoom();
        if (isInnerTreeTargetRoom(neighbourRoom)) return true;

        neighbourRoom = currentRoom.GetEastRoom();
        if (isInnerTreeTargetRoom(neighbourRoom)) return true;

        neighbourRoom = currentRoom.GetWestRoom();
        if (isInnerTreeTargetRoom(neighbourRoom)) return true;

        return false;
    }

    /// <summary>
    /// Spreads out from the exit room. Each newly found neighbour is recorded with its own door
    /// whose destination is the room it was reached from, so repeatedly following guide[room] leads
    /// to the exit. The frontier is taken in random order, so the route need not be the shortest.
    /// </summary>
    public void ActivateGuide()
    {
        guide = new Dictionary<DungeonRoom, DungeonDoor>();
        NextLevelDoor nextLevelDoor = GetComponentInChildren<NextLevelDoor>(true);
        DungeonRoom currentRoom = bossRoom != null ? bossRoom : nextLevelDoor != null ? nextLevelDoor.doorRoom : null;
        if (currentRoom)
        {
            // The exit room maps to the next-level door, which is null when no NextLevelDoor child
            // exists.
            guide[currentRoom] = nextLevelDoor;
            DungeonRoom nextRoom = null;
            List<DungeonRoom> visitedRooms = new List<DungeonRoom>();
            visitedRooms.Add(currentRoom);
            
            while (visitedRooms.Count > 0)
            {
                currentRoom = visitedRooms.GetRandom();
                
                nextRoom = currentRoom.GetNorthRoom();
                if (nextRoom && !guide.ContainsKey(nextRoom) && nextRoom.roomDoors != null)
                {
                    // Find returns null when no door of the neighbour points back, which leaves a
                    // null entry for that room.
                    guide[nextRoom] = nextRoom.roomDoors.Find(x => x != null && x.destinationRoom == currentRoom);
                    visitedRooms.Add(nextRoom);
                }

                nextRoom = currentRoom.GetEastRoom();
                if (nextRoom && !guide.ContainsKey(nextRoom) && nextRoom.roomDoors != null)
                {
                    guide[nextRoom] = nextRoom.roomDoors.Find(x => x != null && x.destinationRoom == currentRoom);
                    visitedRooms.Add(nextRoom);
                }

                nextRoom = currentRoom.GetWestRoom();
                if (nextRoom && !guide.ContainsKey(nextRoom) && nextRoom.roomDoors != null)
                {
                    guide[nextRoom] = nextRoom.roomDoors.Find(x => x != null && x.destinationRoom == currentRoom);
                    visitedRooms.Add(nextRoom);
                }

                nextRoom = currentRoom.GetSouthRoom();
                if (nextRoom && !guide.ContainsKey(nextRoom) && nextRoom.roomDoors != null)
                {
                    guide[nextRoom] = nextRoom.roomDoors.Find(x => x != null && x.destinationRoom == currentRoom);
                    visitedRooms.Add(nextRoom);
                }

                // The loop ends once every reached room has been expanded and removed from the
                // frontier.
                visitedRooms.Remove(currentRoom);
            }

            isGuideActive = true;
            PlayGuideAnimation();
        }
    }

    private void PlayGuideAnimation()
    {
        // Skipped in the boss room, in secret rooms, and in rooms the guide never reached.
        if (_guidanceEffect && currentDungeonRoom && currentDungeonRoom != bossRoom && !currentDungeonRoom.isSecret && guide.ContainsKey(currentDungeonRoom))
        {
            if (_guidanceEffectParticles)
            {
                _guidanceEffectParticles.Stop();
            }
            _guidanceEffect.position = HeroMerchant.Instance.transform.position;
            if(_guidanceEffectParticles)
            {
                _guidanceEffectParticles.Play();
            }

            // The effect travels from the hero to the guide door. X and Y tween separately over
            // one second; Y uses OutBack when the hero is offset more vertically than horizontally
            // from the room center and InBack otherwise, which bends the path.
            Vector3 d = HeroMerchant.Instance.transform.position - currentDungeonRoom.transform.position;
            bool directionToUse = Mathf.Abs(d.x) < Mathf.Abs(d.y);
            Vector3 dest = guide[currentDungeonRoom].transform.position;
            _guidanceEffect.DOMoveX(dest.x, 1f);
            _guidanceEffect.DOMoveY(dest.y, 1f).SetEase(directionToUse ? Ease.OutBack : Ease.InBack);
        }
    }

    public void TriggerOnEnterRoom(DungeonRoom room)
    {
        OnEnterRoom?.Invoke(room);
    }

    public void TriggerOnExitRoom(DungeonRoom room)
    {
        OnExitRoom?.Invoke(room);
    }
    
    public bool HasLastDoorUsed()
    {
        return lastDoorUsed != null;
    }
    
    /// <summary>
    /// Sets the door used for spawn and teleport positions without changing rooms.
    /// </summary>
    public void ChangeLastDoorUsed(DungeonDoor _lastDoorUsed)
    {
        lastDoorUsed = _lastDoorUsed;
    }

    [Title("GLOBAL EFFECTS")]
    public void ApplyConfusionEffectToAllEnemiesInCurrentRoom()
    {
        // Does nothing when there is no current room.
        if (currentDungeonRoom != null)
        {
            currentDungeonRoom.ApplyConfusionEffectToAllEnemies(2.333f);
        }
    }

    /// <summary>
    /// Sums the count of the given item over every room.
    /// </summary>
    public int GetItemCountInDungeon(ItemMaster item)
    {
        // Returns 0 when dungeonRooms is empty.
        var itemCount = 0;
        foreach (var room in dungeonRooms)
        {
            itemCount += room.GetItemCountInRoom(item);
        }
        return itemCount;
    }
    
    public void SetDungeonAsIntermediate(ItemMaster.Culture dungeonCulture, int dungeonLevel, ItemMaster.Culture intermediateCulture, int intermediateLevel)
    {
        intermediateInfo.dungeonType = DungeonType.Intermediate;
        intermediateInfo.dungeonCulture = dungeonCulture;
        intermediateInfo.dungeonLevel = dungeonLevel;
        intermediateInfo.intermediateCulture = intermediateCulture;
        intermediateInfo.intermediateLevel = intermediateLevel;
    }
    /// <summary>
    /// Leaves intermediateCulture and intermediateLevel at their previous values.
    /// </summary>
    public void SetDungeonAsNormal(ItemMaster.Culture dungeonCulture, int dungeonLevel)
    {
        intermediateInfo.dungeonType = DungeonType.Normal;
        intermediateInfo.dungeonCulture = dungeonCulture;
        intermediateInfo.dungeonLevel = dungeonLevel;
    }

    /// <summary>
    /// Both read from intermediateInfo, so they reflect the last SetDungeonAs call or the inspector
    /// values.
    /// </summary>
    public ItemMaster.Culture culture
    {
        get => intermediateInfo.dungeonCulture;
    }
    public int level
    {
        get => intermediateInfo.dungeonLevel;
    }
}
