/*
 * Runs a dungeon boss room: it decides whether the room holds a live boss fight or a post-boss
 * room of ordinary enemies, runs the boss wake-up sequence, and on boss death plays a key reward
 * animation, unlocks the chest and opens an exit portal once the chest is closed. IsBossDefeated
 * drives most branches. The main path is EnterRoom, StartBossAwakeAnimation,
 * BossStartAnimationEnded, InternalOnBossDeath, PlayKeyObtainAnimation, StartCameraMoveToChest,
 * then OnClosedBossChest and StartCameraMoveToPortal. Several hand-offs use Invoke with method
 * names as strings, so renaming those methods silently breaks the delayed calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DarkTonic.MasterAudio;
using DG.Tweening;
using EvsaLin;
using EvsaLin.Platforms;
using UnityEngine;

/// <summary>
/// This room is the boss room in the dungeon
/// It cannonly be accesed from the dungeon
/// </summary>
public class DungeonBossRoom : DungeonRoom
{
    [Header("BossRoom")]
    public BossBehaviour Boss;
    public Transform BossHolder;

    public Transform playerBossRoomDestinyPoint;
    public DungeonBossRoomEnterDoor bossRoomEnterDoor;
    public DungeonBossRoomExitDoor southDoor;

    public GameObject enterRoomPrefab;
    public Chest bossChest;
    public GameObject bossKeyPrefab;

    GameObject bossKey;
    public Sprite darkLayer;

    public Transform portalDoor;
    /// <summary>
    /// Looks up the component on first use and caches it. If the component is absent the lookup
    /// repeats on each access and returns null, which is why callers test for null.
    /// </summary>
    public PostBossSpawnEnemyController noBossEnemyController {
        get {
            if (_noBossEnemyController == null ) {
                _noBossEnemyController = GetComponent<PostBossSpawnEnemyController>();
            }
            return _noBossEnemyController;
        }
    }
    public bool IsBossDefeated {
        get {
            if (roomInfo.culture == ItemMaster.Culture.Wanderer) {
                return false;
            }

            // Each culture is one bit of the saved mask, at the culture's enum value. For a
            // culture whose value is 2, Mathf.Pow(2, 2) gives 4, so bit 2 is tested. Wanderer
            // rooms return false before this line.
            bool defeated = (GameManager.Instance.currentGameSlot.culturesDefeated & (int)Mathf.Pow(2, (int)roomInfo.culture)) > 0;
            // Also counts the culture that InternalOnBossDeath wrote to
            // GameManager.bossDefeatedCulture, even when the saved mask lacks that bit.
            defeated = defeated || GameManager.Instance.bossDefeatedCulture == roomInfo.culture;
            return defeated;
        }
    }
    public bool isBossBattle = true;
    PostBossSpawnEnemyController _noBossEnemyController;
    /// <summary>
    /// Set by StartCameraMoveToPortal so the portal camera move runs once per room.
    /// </summary>
    bool isPortalOpened;

    #region CameraMovements
    #region Camera Distances
    /// <summary>
    /// Durations, in seconds, for the camera hand-offs in the FixedInTime region.
    /// </summary>
    float cameraMoveDuration = 1f;
    float cameraFollowPlayerPortalTime = 2.8f;
    float cameraFollowPlayerChestTime = 1.8f;
    #endregion
    #endregion


    //event that is called when the player enters the room from the outside
    public OnPlayerAction OnPlayerEnteredRoom;
    public delegate void OnPlayerAction();

    public OnPlayerAction OnPlayerExitRoom;
    /// <summary>
    /// Set true on first entry to a live boss fight and cleared by the first
    /// HeroMerchant.OnDealedDamage event. InternalOnBossDeath reads it to grant the perfect-boss
    /// achievements.
    /// </summary>
    bool perfectBoss;

    void Awake() {
        // Truncates to whole tiles. A 20-unit-wide floor with a tileSize of 0.5 gives 40 slices.
        gridSlicesX = (int)(roomFloorWidth / Constants.GetFloat("tileSize"));
        gridSlicesY = (int)(roomFloorHeight / Constants.GetFloat("tileSize"));
    }

    public void Start() {
        InitializeRoom();

        // A live boss gets its room link and the rock intro animations. A defeated boss is hidden
        // along with its chest, and the room runs without a boss fight.
        if (!IsBossDefeated) {
            Boss.enemy.enemyRoom = this;

            foreach (GolemKingRockBehaviour rock in rocksToChest) {
                rock.PlayRockAnimationAfterTime(.1f);
            }

            isBossBattle = true;
        }
        else {
            if (chestUpperAreaCollider)
                chestUpperAreaCollider.enabled = false;

            Boss.gameObject.SetActive(false);
            bossChest.gameObject.SetActive(false);
            isBossBattle = false;
        }
    }

    void OnHeroDamaged(float damage, Enemy enemy) {
        // Unsubscribes itself, so only the first event matters and perfectBoss stays false for the
        // rest of the fight.
        HeroMerchant.OnDealedDamage -= OnHeroDamaged;
        perfectBoss = false;
    }

    public override void RoomPlaced(int dungeonLevel, int version) {
        var sb = new System.Text.StringBuilder();
        sb.AppendFormat("DungeonBossRoom.RoomPlaced(dungeonLevel: {0}, version: {1})\n", dungeonLevel, version);
        sb.AppendFormat("  culture: {0}\n", roomInfo.culture);
        if (roomInfo.culture != ItemMaster.Culture.Unknown) {
            sb.AppendFormat("  isBossDefeated: {0}\n", IsBossDefeated);
            // In a room whose boss is already defeated, the post-boss enemies are created now but
            // kept disabled until entry. OpenAllDoors is hooked to the all-enemies-defeated event.
            if (IsBossDefeated && noBossEnemyController != null) {
                noBossEnemyController.InitEnemies();
                OnAllEnemiesDefeated += OpenAllDoors;
                DisableEnemies();
            }
        }
        // Needs both conditions. A room with no enemies but a live boss stays uncleared.
        isRoomCleared = roomEnemies.Count <= 0 && IsBossDefeated;
        sb.AppendFormat("  isRoomCleared: {0}\n", isRoomCleared);
        SetTilesZones();
        Debug.Log(sb);
    }

    [ContextMenu("Start")]
    public override void EnterRoom() {
        var sb = new System.Text.StringBuilder();
        sb.AppendFormat("DungeonBossRoom.EnterRoom()\n");
        // Drops the OpenAllDoors handler RoomPlaced may have added, so after entry that event no
        // longer calls it. Removing a handler that was never added does nothing.
        OnAllEnemiesDefeated -= OpenAllDoors;
        PolyNav2D.current.GenerateMap();
        gameObject.SetActive(true);

        sb.AppendFormat("  hasBeenVisited: {0}\n", hasBeenVisited);
        if (!hasBeenVisited) {
            sb.AppendFormat("  roomInfo.culture: {0}\n", roomInfo.culture);
            if (roomInfo.culture != ItemMaster.Culture.Unknown) {
                sb.AppendFormat("  isBossDefeated: {0}\n", IsBossDefeated);
                // On a first visit with the boss already defeated, the south door closes, chests
                // spawn and enemies appear after enemiesAppearDelay by name-based Invoke. Without
                // the controller the door simply opens.
                if (IsBossDefeated) {
                    if (noBossEnemyController != null && !hasBeenVisited) {
                        GetSouthDoor().CloseDoor();
                        noBossEnemyController.SpawnChests();
                        Invoke("EnableEnemies", enemiesAppearDelay);
                        if (roomEnemies.Count > 0)
                            HeroMerchant.Instance.IsInCombat = true;
                    }
                    else {
                        GetSouthDoor().OpenDoor();
                    }
                }
                else {
                    // Starts the no-damage tracking for the perfect-boss achievement, shows the
                    // alert area (the true argument also finds inactive children) and locks the
                    // player in.
                    perfectBoss = true;
                    HeroMerchant.OnDealedDamage += OnHeroDamaged;
                    GetComponentInChildren<DungeonRoomBossAlertArea>(true).gameObject.SetActive(true);
                    GetSouthDoor().CloseDoor();
                }
            }
            if (!IsBossDefeated)
                DungeonManager.Instance.RemoveWandererFromDungeon();

            if (bossChest) {
                // OnClosedBossChest later opens the escape portal once this chest is closed.
                bossChest.OnChestClosed += OnClosedBossChest;
            }

            EnableRoomDoorsColliders();

            MimimapUpdateOnEnterRoom();
            MoonlighterAnalytics.EnterBossRoomLogEvent();
            // Set last, so this whole first-visit branch runs only once. Later entries take the
            // else branch, which reopens the south door.
            hasBeenVisited = true;
        }
        else {
            DungeonDoor southDoorAux = GetSouthDoor();
            if (southDoorAux) {
                southDoorAux.OpenDoor();
            }
            if (noBossEnemyController != null) {
                noBossEnemyController.CenterSecondChest();
            }
        }

        TriggerOnRoomEnter();

        StartCameraFollowPlayer();
        Debug.Log(sb);
    }

    public override void ExitRoom() {
        CameraManager.Instance.StopFollowingTarget();
        // Restores the regular dungeon music before the base exit logic runs.
        PlaylistManager.Instance.StartDungeonPlaylist(DungeonManager.Instance.level, DungeonManager.Instance.culture);
        base.ExitRoom();
    }

    /// <summary>
    /// Plays the reward cinematic after the boss dies. The key appears at BossHolder, arcs to the
    /// hero over 0.8 s, flies to just above the hero at 2.8 s, and at 7.8 s the HUD, camera and
    /// hero layering are handed back and the camera moves to the chest. Hero input and panel
    /// changes are locked for the whole sequence.
    /// </summary>
    public void PlayKeyObtainAnimation() {
        bossKey = Instantiate(bossKeyPrefab);
        // Trail length 0 hides the trail during the arc. It is set to 1 when the key starts toward
        // the hero.
        bossKey.GetComponentInChildren<TrailRenderer>().time = 0;

        HUDManager.Instance.HideAll();

        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();

        GUIManager.Instance.PreventPanelChange();

        // A dark sprite at twice the screen size in pixels, centered on the hero, dims the scene.
        // It sits at order 0 of the Effects layer, and the hero and key are moved onto that layer
        // above it.
        SpriteRenderer _fade = gameObject.AddChild("Fade", true).AddComponent<SpriteRenderer>();
        _fade.transform.localScale = new Vector3(Screen.width * 2, Screen.height * 2, 0);
        _fade.sprite = darkLayer;
        _fade.color = new Color32(8, 8, 8, 200);
        _fade.transform.position = HeroMerchant.Instance.transform.position;

        foreach (SpriteRenderer sprite in HeroMerchant.Instance.gameObject.GetComponentsInChildren<SpriteRenderer>()) {
            sprite.sortingLayerName = "Effects";
        }
        HeroMerchant.Instance.depthOrderer.forcedOrderValue = 1;
        HeroMerchant.Instance.depthOrderer.forceOrderValue = true;

        foreach (SpriteRenderer spriteKey in bossKey.GetComponentsInChildren<SpriteRenderer>()) {
            spriteKey.sortingLayerName = "Effects";
            spriteKey.sortingOrder = 1;
        }

        _fade.sortingLayerName = "Effects";
        _fade.sortingOrder = 0;

        bossKey.gameObject.SetActive(true);
        bossKey.transform.position = BossHolder.transform.position;

        CameraManager.Instance.SetFollowTarget(bossKey.transform);
        Color32 startColor = new Color32(255, 255, 255, 0);
        // From() makes the key fade in from fully transparent to its current color over 1 s.
        bossKey.GetComponentInChildren<SpriteRenderer>().DOColor(startColor, 1f).From();
        Vector3 destination = HeroMerchant.Instance.transform.position;
        Vector3 averagePos = (destination + bossKey.transform.position) * .5f;

        //Light movement on x
        float moveXDuration = .8f;
        bossKey.transform.DOMoveX(averagePos.x, moveXDuration).SetEase(Ease.Linear);

        //to center, then to peak, then to center, leading to end position
        float timeToCT = moveXDuration * .7f;
        // With moveXDuration 0.8, timeToCT is 0.56 s and clToPTDuration 0.24 s. The small
        // 3.75-unit hop therefore runs from 0.56 s to 0.8 s, split into 0.12 s up and 0.12 s down.
        float clToPTDuration = moveXDuration * .3f;

        // The true argument snaps the position to whole units. SetUpdate(false) keeps these tweens
        // tied to the game time scale.
        bossKey.transform
            .DOMoveY(averagePos.y + 3.75f, clToPTDuration * .5f, true)
            .SetUpdate(false)
            .SetEase(Ease.OutQuad)
            .SetDelay(timeToCT);

        bossKey.transform
            .DOMoveY(averagePos.y, clToPTDuration * .5f, true)
            .SetUpdate(false)
            .SetEase(Ease.InQuad)
            .SetDelay(timeToCT + clToPTDuration * .5f);

        // The big arc starts at once. It rises for 0.28 s to halfway between the midpoint and the
        // key's start height plus 60, then falls for 0.28 s back to the midpoint height.
        bossKey.transform
            .DOMoveY((averagePos.y + bossKey.transform.position.y) * .5f + 60, timeToCT * .5f, true)
            .SetUpdate(false)
            .SetEase(Ease.OutQuad);

        bossKey.transform
            .DOMoveY(averagePos.y, timeToCT * .5f, true)
            .SetUpdate(false)
            .SetEase(Ease.InQuad)
            .SetDelay(timeToCT * .5f);
        MasterAudio.PlaySound("will_found_object");

        // 0.8 + 2 gives 2.8 s before the key heads for the hero.
        float startMoveToward = moveXDuration + 2f;
        bossKey.transform
            .DOMove(destination + Vector3.up * 40f, 1f)
            .SetDelay(startMoveToward)
            .SetEase(Ease.InExpo);

        DOVirtual.DelayedCall(startMoveToward, delegate () {
            ///on pickup key
            bossKey.GetComponentInChildren<TrailRenderer>().time = 1;
            // Vibration uses the same strength on both motors. The OnComplete callback below stops
            // it.
            float vibration = Constants.GetFloat("usePendantVibrationIntensity");
            HeroMerchant.Instance.heroMerchantController.StartVibration(vibration, vibration);
        });

        // The shader is found by name at runtime, and _FlashAmount is raised from 0 to 1 to whiten
        // the key.
        Material flashMaterial = new Material(Shader.Find("Sprites/Diffuse Flash"));
        flashMaterial.SetColor("_Color", new Color(1f, 1f, 1f, 1f));
        flashMaterial.SetFloat("_FlashAmount", 0);
        bossKey.gameObject.GetComponent<SpriteRenderer>().material = flashMaterial;

        DOVirtual.Float(0, 1, 0.5f, delegate (float t) { flashMaterial.SetFloat("_FlashAmount", t); })
            .SetEase(Ease.OutSine)
            .SetDelay(startMoveToward + 4f);

        DOVirtual.Float(1, 0, 0.5f, delegate (float t) { flashMaterial.SetColor("_Color", new Color(1, 1, 1, t)); })
            .SetDelay(startMoveToward + 4f)
            .SetEase(Ease.OutSine)
            .SetDelay(4.5f)
            .OnComplete(
            delegate () {
                // Cleanup of the fade sprite and the key happens only here.
                Destroy(_fade);
                Destroy(bossKey);
                HeroMerchant.Instance.heroMerchantController.StopVibration();
            });

        // The false argument makes the delay respect the time scale. The hero sprites go back to
        // the Default layer and forced depth ordering ends.
        DOVirtual.DelayedCall(startMoveToward + 5f, delegate () {

            HUDManager.Instance.ShowAll();

            StartCameraMoveToChest();

            foreach (SpriteRenderer sprite in HeroMerchant.Instance.gameObject.GetComponentsInChildren<SpriteRenderer>()) {
                sprite.sortingLayerName = "Default";
            }
            HeroMerchant.Instance.depthOrderer.forceOrderValue = false;
        }, false);
    }

    #region BOSS_ANIMATION

    /// <summary>
    /// Does nothing if the boss is already defeated. Hero input, the pendant and panel changes are
    /// locked until BossStartAnimationEnded releases them.
    /// </summary>
    public void StartBossAwakeAnimation() {
        if (!IsBossDefeated) {

            //Pendant desactivado hasta que se termina animacion del boss
            HeroMerchant.Instance.canUsePendant = false;
            StartCameraMoveToBoss();

            GUIManager.Instance.PreventPanelChange();
            HeroMerchant.Instance.IsInCombat = true;
            HeroMerchant.Instance.heroMerchantController.DisableMoveInput();

            HeroMerchant.Instance.heroMerchantController.ForbidMovement();

            // Clears a call still queued by StartBossAwakeAnimationWithDelay so that the wake
            // sequence does not start twice.
            CancelInvoke("StartBossAwakeAnimation");

            Boss.OnBossEndedStartAnimation += BossStartAnimationEnded;
            Boss.OnBossDeath += InternalOnBossDeath;

            Boss.StartWakeAnimation();

            //Enrejas segun boss tecnico
            if (roomInfo.culture == ItemMaster.Culture.Tech) {
                if (lowerBarrier)
                    lowerBarrier.SetTrigger("Activate");
                if (upperBarrier)
                    upperBarrier.SetTrigger("Activate");
            }
        }
    }

    #endregion

    #region BEFORE_BOSS_AWAKE

    public void StartBossPlaylist() {
        // Wanderer dungeons get no boss playlist.
        if (DungeonManager.Instance.culture != ItemMaster.Culture.Wanderer) {
            PlaylistManager.Instance.StartBossPlaylist(DungeonManager.Instance.culture);
        }

    }

    /// <summary>
    /// Called when the boss's intro ends. It restores the pendant, hero and boss movement, and
    /// normal camera control.
    /// </summary>
    public void BossStartAnimationEnded() {
        HeroMerchant.Instance.canUsePendant = true;
        AllowPlayerAndEnemyMovement();
        StartCameraFollowPlayer();
    }

    #endregion

    #region PLAYER_CAMERA_MOVEMENT

    public void AllowPlayerAndEnemyMovement() {

        CameraFollowPlayer();

        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();

        // Makes each familiar choose its next action now that movement resumes.
        HeroMerchant.Instance.familiars.ForEach(x => x.ForceDecide());

        Boss.StartMovingEnemy();

    }

    [ContextMenu("Reset Camera Area")]
    public virtual void CameraFollowPlayer() {
        CameraManager.Instance.SetArea(transform.position + Vector3.up * roomCenterYOffset, size:size);
        CameraManager.Instance.SetFollowTarget(null);
    }

    private void OnValidate() {
        // Reapplies camera framing when inspector values change, but only while this room is the
        // current dungeon room.
        if(DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom == this)
            CameraFollowPlayer();
    }

    public void StartCameraMoveToBoss() {
        var target = Boss.transform;

        CameraManager.Instance.MoveCamera(target);
    }

    public void StartCameraMoveToChest() {

        var target = bossChest.transform;

        CameraManager.Instance.MoveCamera(target);
        // After 1.5 s the camera eases onto the chest, then returns to the player 1.8 s later.
        Invoke("ChestToFollowInFixedTime", 1.5f);

        // Unlocks the chest at the moment the camera heads to it.
        bossChest.isLocked = false;

        if (mainChestParticles) {
            // Detener particulas del cofre
            mainChestParticles.Stop();
        }

        if (secondaryChestParticles) {
            //Esperar que termine el viaje de camara
            DOVirtual.DelayedCall(1.9f, delegate () {
                //Detener particulas del cofre
                secondaryChestParticles.Stop();
            });
        }

        if (mainChestCollider) {
            mainChestCollider.SetActive(false);
        }

    }

    public void StartCameraMoveToPortal() {

        if (!isPortalOpened) {
            isPortalOpened = true;
            var target = portal.transform;

            CameraManager.Instance.MoveCamera(target);
            // Returns control to the player after 3.5 s.
            Invoke("StartCameraFollowPlayer", 3.5f);
        }
    }

    #region FixedInTime

    void ChestToFollowInFixedTime() {
        Vector3 targetPosition;
        // Keeps the camera's own z, so only x and y follow the chest.
        targetPosition = new Vector3(bossChest.transform.position.x, bossChest.transform.position.y,
            CameraManager.Instance.transform.position.z);
        CameraManager.Instance.MoveTo(targetPosition, cameraMoveDuration).SetUpdate(false);
        Invoke("StartCameraFollowPlayer", cameraFollowPlayerChestTime);
    }

    void PortalToFollowInFixedTime() {
        CameraManager.Instance.TeleportCameraToPoint(portalDoor.gameObject);
        Invoke("StartCameraFollowPlayer", cameraFollowPlayerPortalTime);
    }

    public void StartCameraFollowPlayer() {

        // Undoes the panel, input and movement locks set by the boss and key sequences, then
        // reframes the room.
        GUIManager.Instance.AllowPanelChange();
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();

        HeroMerchant.Instance.heroMerchantController.AllowMovement();

        CameraFollowPlayer();

    }



    #endregion

    #endregion


    public void StartBossAwakeAnimationWithDelay() {
        Invoke("StartBossAwakeAnimation", 1f);
    }

    #region ROCKS
    //All the rocks that the boss is associated with are in this array
    //When the boss dies, this script is called from bossBehaviour
    [Header("Golem")]
    public List<GolemKingRockBehaviour> rocksToChest;
    /// <summary>
    /// Disabled once the boss is dead, both at Start and in InternalOnBossDeath.
    /// </summary>
    public Collider2D chestUpperAreaCollider;
    #endregion

    #region BossInternalBehaviour

    #region DesertMethods

    //Boss Room
    [Header("Desert")]
    public ParticleSystem mainChestParticles;
    public ParticleSystem secondaryChestParticles;
    public GameObject mainChestCollider;

    #endregion

    [Header("Tech")]
    public Animator upperBarrier;
    public Animator lowerBarrier;

    /// <summary>
    /// Runs once per boss, because it unsubscribes from OnBossDeath. It shows the chest, starts the
    /// key animation, breaks the Golem rocks, records the culture as defeated, lowers the Tech
    /// barriers and clears leftover enemies and effects.
    /// </summary>
    public virtual void InternalOnBossDeath() {
        //desactivar pendant para evitar bugueo al morir antes de tiempo
        HeroMerchant.Instance.canUsePendant = false;

        if (chestUpperAreaCollider)
            chestUpperAreaCollider.enabled = false;

        //core 
        Boss.OnBossDeath -= InternalOnBossDeath;

        //Cofre y laves aparecen cuando muere el boss, no es necesario que sean un hijo del boss
        bossChest.gameObject.SetActive(true);
        HeroMerchant.Instance.IsInCombat = false;

        //Se hizo una animacion para esto ....
        PlayKeyObtainAnimation();

        //From the List of rocks, play the animations
        foreach (GolemKingRockBehaviour rock in rocksToChest) {
            rock.DestroyRockOnBossDead();
        }

        //Save that the boss is defeated in this category
        GameManager.Instance.bossDefeatedCulture = roomInfo.culture;

        #region TechSpecific

        //Shutter off
        if (roomInfo.culture == ItemMaster.Culture.Tech) {

            if (lowerBarrier)
                lowerBarrier.SetTrigger("Deactivate");
            if (upperBarrier)
                upperBarrier.SetTrigger("Deactivate");
        }

        #endregion
        DestroyMenacingInstances();

        // Only the Golem, Forest, Desert and Tech cultures have a perfect achievement. Other
        // cultures unlock nothing.
        if (perfectBoss) {
            switch (roomInfo.culture) {
                case ItemMaster.Culture.Golem:
                    Platform.Achievements.UnlockAchievement("PERFECT_GOLEM_BOSS");
                    break;
                case ItemMaster.Culture.Forest:
                    Platform.Achievements.UnlockAchievement("PERFECT_FOREST_BOSS");
                    break;
                case ItemMaster.Culture.Desert:
                    Platform.Achievements.UnlockAchievement("PERFECT_DESERT_BOSS");
                    break;
                case ItemMaster.Culture.Tech:
                    Platform.Achievements.UnlockAchievement("PERFECT_TECH_BOSS");
                    break;
            }
        }
    }

    void DestroyMenacingInstances() {
        // Searches the whole scene. It keeps only the boss's own enemy and breakable objects, and
        // removes every area effect.
        Enemy[] menacingEnemies = FindObjectsOfType<Enemy>();
        foreach (Enemy enemy in menacingEnemies) {
            if(enemy != Boss.enemy && !(enemy is BreakableObject))
                Destroy(enemy.gameObject);
        }
        AreaEffect[] effects = FindObjectsOfType<AreaEffect>();
        foreach (AreaEffect effect in effects) {
            Destroy(effect.gameObject);
        }
        HeroMerchant.Instance.DestroyEffects();
    }

    public void OnClosedBossChest() {
        // Unsubscribes first, so that closing the chest again opens no second portal.
        bossChest.OnChestClosed -= OnClosedBossChest;

        // spawn portal to escape the dungeon:
        if (GameManager.Instance._dungeonPortal != null) {
            Destroy(GameManager.Instance._dungeonPortal.gameObject);
        }
        GameManager.Instance._dungeonPortal = null;
        GameManager.Instance.OpenPortalInDungeon(portalDoor.transform.position);

        MasterAudio.PlaySound("dungeon_general_emblem_portal_open");
        StartCameraMoveToPortal();
    }

    private void OnDestroy() {
        // Removes the static event handler so the event does not keep calling into a destroyed
        // room.
        HeroMerchant.OnDealedDamage -= OnHeroDamaged;
    }
    #endregion


}
