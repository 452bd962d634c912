/*
 * Runs a timed portal attack that drops pooled items, some of them bombs, across the current room
 * and near the hero. Init stores the settings and fills the object pool once. StartAttack picks
 * the bomb slots and the spawn spacing, then lets Update count the attack time down. Update spawns
 * one item each time the countdown passes the next spawn mark, and it calls EndAttack when the
 * time runs out. EndAttack tells the owner that attacks are over and restores the full attack
 * time. CancelAttack ends the attack and also destroys every item spawned since the last
 * StartAttack.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class DimensionalWizardPortalAttackBehaviour : MonoBehaviour
{
    [Header("Item Spawn Item Type - FALLING WAVE")]
    public List<Sprite> bombFallingEndSpritesList;

    [Space]
    [Header("Item Spawn Item Type - BOMBS")]
    public List<Sprite> bombIdleSpritesList;
    public List<Sprite> bombPreIdleSpritesList;
    public List<Sprite> bombPreExplosionSpritesList;
    public List<Sprite> bombExplosionSpritesList;

    [Space]
    public GameObject itemsAttackPrefab;
    public List<SpriteList> dimensionalItemsSprites;

    /// <summary>
    /// Set once by Init. totalItemsFromPortal spawns are spread evenly over portalAttackLifetime
    /// seconds, and the bomb fraction times the item count, truncated, gives the number of bombs.
    /// </summary>
    private int totalItemsFromPortal;
    private float itemsFromPortalLifetime;
    private float portalAttackLifetime;
    private float portalAttackBombsRelationQuantity;
    /// <summary>
    /// Pool key is the prefab name, used both when Init fills the pool and when each item is taken
    /// from it.
    /// </summary>
    private string projectilePooledName
    {
        get
        {            
            return itemsAttackPrefab.name;
        }
    }

    private Rect currentRoomBounds;
    private DimensionalWizardBehaviour enemyOwner;
    private List<DimensionalWizardItemBehaviour> spawnedItemsList;
    private List<int> spawnBombsIndexPosition;


    private bool isInitialized = false;
    private bool portalAttack = false;

    private float currentAttackTime = 0;
    private float timeBetweenSpawnItems = 0;
    private float nextTimeToSpawnItems = 0;
    /// <summary>
    /// Number of random room positions handed out before one spot near the hero; Init overwrites
    /// the default.
    /// </summary>
    private int numberOfObstaclesBeforeOneDirectToWill = 3;
    private float itemFallDuration = 2f;

    private DimensionalWizardPortalAnimationsWrap animationsWrap = null;

    /// <summary>
    /// Counts random room positions since the last spot near the hero. StartAttack does not reset
    /// it, so the pattern carries over from one attack to the next.
    /// </summary>
    private int randomSpawnPointsCount = 0;
    
    public void Init
    (
        DimensionalWizardBehaviour owner,
        int totalItems,
        float itemsLifetime,
        float attackTime,
        float bombsPercentage,
        Rect roomBounds,
        int numberOfObstaclesBeforeOneDirectToWill, 
        float itemFallDuration
    )
    {
        // Later calls are ignored, so the settings are stored and the pool is filled only once per
        // component.
        if (!isInitialized)
        {
            enemyOwner = owner;
            
            totalItemsFromPortal = totalItems;
            itemsFromPortalLifetime = itemsLifetime;
            portalAttackLifetime = attackTime;
            portalAttackBombsRelationQuantity = bombsPercentage;
            currentRoomBounds = roomBounds;
            this.itemFallDuration = itemFallDuration;
            this.numberOfObstaclesBeforeOneDirectToWill = numberOfObstaclesBeforeOneDirectToWill;

            spawnedItemsList = new List<DimensionalWizardItemBehaviour>();
            DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, itemsAttackPrefab, totalItems, false);

            isInitialized = true;
            portalAttack = false;
            animationsWrap = new DimensionalWizardPortalAnimationsWrap();

            ResetAttackTime();
        }
    }

    private void Update()
    {
        if(portalAttack)
        {
            currentAttackTime -= Time.deltaTime;
            if(currentAttackTime <= 0)
            {
                EndAttack();
            }

            // Spawn marks count down from the full lifetime. With 10 s and 10 items the spacing is
            // 1 s, so the first frame moves the mark from 10 to 9 and checks slot 9, then 8, and
            // so on down to 0. At most one item spawns per frame.
            if(currentAttackTime < nextTimeToSpawnItems)
            {
                nextTimeToSpawnItems -= timeBetweenSpawnItems;
                var itemType = spawnBombsIndexPosition.Contains((int)(nextTimeToSpawnItems/ timeBetweenSpawnItems)) ? DimensionalWizardItemBehaviour.DimensionalItemType.Bomb : DimensionalWizardItemBehaviour.DimensionalItemType.General;
                SpawnNewItemFromPortal(itemType);
            }
        }
    }
    public void StartAttack()
    {
        if (isInitialized)
        {
            spawnedItemsList.Clear();
            // Recomputed on every start, so each attack draws a new set of bomb slots.
            CalcultateItemTypesAndTiming();
            portalAttack = true;
        }
        else
        {
            Debug.LogError("Dimensional Wizard - Portal attack is not Initialized");
        }
    }
    public void EndAttack()
    {
        portalAttack = false;

        enemyOwner.EndAttacks();
        ResetAttackTime();
    }
    private void ResetAttackTime()
    {
        currentAttackTime = portalAttackLifetime;
    }

    /// <summary>
    /// Picks which spawn slots become bombs. Example: 10 items at 0.3 gives 3 distinct slots drawn
    /// from 0 to 9.
    /// </summary>
    private void CalcultateItemTypesAndTiming()
    {
        int randomPos;
        // Truncates: 10 items at 0.35 gives 3 bombs.
        int totalBombs = (int)(totalItemsFromPortal * portalAttackBombsRelationQuantity);
        if (spawnBombsIndexPosition == null)
        {
            spawnBombsIndexPosition = new List<int>();
        }
        else
        {
            spawnBombsIndexPosition.Clear();
        }
        
        // Draws repeat until the list holds totalBombs entries.
        while (spawnBombsIndexPosition.Count < totalBombs)
        {
            randomPos =  UnityEngine.Random.Range(0, totalItemsFromPortal);
            spawnBombsIndexPosition.AddUnique(randomPos);
        }

        // Spawn spacing in seconds; Update subtracts it from the spawn mark and divides by it to
        // get the slot index.
        timeBetweenSpawnItems = portalAttackLifetime / totalItemsFromPortal;
        nextTimeToSpawnItems = portalAttackLifetime;
    }

    private void SpawnNewItemFromPortal(DimensionalWizardItemBehaviour.DimensionalItemType type)
    {
        var obj = DungeonManager.Instance.poolManager.GetObject(projectilePooledName, true);
        obj.transform.SetParent(DungeonManager.Instance.currentDungeonRoom.transform);
        // Position, rotation and scale are set on every reuse of a pooled object.
        obj.transform.position = GetNextItemPosition(type);
        obj.transform.rotation = Quaternion.identity;
        obj.transform.localScale = Vector3.one;
        var script = obj.GetComponentInChildren<DimensionalWizardItemBehaviour>();
        script.Init(type, enemyOwner, GetRandomDimensionalItemAnimations());
        // Tracked so CancelAttack can destroy every item from this attack.
        spawnedItemsList.Add(script);
        script.StartItemFall(itemFallDuration);
    }
    private DimensionalWizardPortalAnimationsWrap GetRandomDimensionalItemAnimations()
    {
        // Each item gets a new wrap with one sprite set drawn at random from
        // dimensionalItemsSprites, plus the bomb sprite lists, which all items share.
        animationsWrap = new DimensionalWizardPortalAnimationsWrap();

        animationsWrap.dimensionalItemsSprites = dimensionalItemsSprites.GetRandom().spriteList;
        animationsWrap.bombFallingEndSpritesList = bombFallingEndSpritesList;
        animationsWrap.bombIdleSpritesList = bombIdleSpritesList;
        animationsWrap.bombPreIdleSpritesList = bombPreIdleSpritesList;
        
        animationsWrap.bombPreExplosionSpritesList = bombPreExplosionSpritesList;
        animationsWrap.bombExplosionSpritesList = bombExplosionSpritesList;

        return animationsWrap;
    }
    private Vector3 GetNextItemPosition(DimensionalWizardItemBehaviour.DimensionalItemType type)
    {        
        // With a limit of 3, three calls return room points and raise the count from 0 to 3. The
        // fourth call returns a point within 10 units of the hero on each axis and resets the
        // count.
        if (randomSpawnPointsCount >= numberOfObstaclesBeforeOneDirectToWill)
        {
            randomSpawnPointsCount = 0;
            var pos = HeroMerchant.Instance.transform.position;
            return new Vector3(pos.x + Random.Range(-10f, 10f), HeroMerchant.Instance.transform.position.y + Random.Range(-10, 10.0f));
        }
        else
        {
            randomSpawnPointsCount++;
            // Integer Random.Range excludes its upper bound, so the offsets run from 0 to width
            // minus 1 and height minus 1; z is 0.
            return currentRoomBounds.position + new Vector2(Random.Range(0, (int)currentRoomBounds.width), Random.Range(0, (int)currentRoomBounds.height));
        }

    }

    public void CancelAttack()
    {
        EndAttack();

        // The items are destroyed rather than returned to the pool.
        for(int i = 0; i < spawnedItemsList.Count; i++)
        {
            Destroy(spawnedItemsList[i].gameObject);
        }
        spawnedItemsList.Clear();
    }
}
