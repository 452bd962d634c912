/*
 * Controls a familiar that fights enemies near Will and collects dropped items into its own chest.
 * Behaviour runs as a state machine: Decide, Attack, FollowWill and GoForItem are each passed to
 * SetState, and each one rechecks the Should* predicates every tick before acting. When an attack,
 * jump or pick animation starts, the state is set to null, and public callbacks such as
 * OnAttackFinished, OnJumpFinished and OnPickItemAnimationFinished set the next state. TARGET_KEY
 * holds the current enemy or item target across ticks. The chest is loaded from the current game
 * slot in Init and written back on both save events and on despawn.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class WoodMimicFamiliar : FamiliarBase
{
    [Header("(Specific) Chest")]
    public Chest chest;
    /// <summary>
    /// Interaction trigger for opening the chest. It is blocked every frame while Will is in combat
    /// and reactivated when the town loads.
    /// </summary>
    public ActionTrigger chestActionTrigger;

    [Header("(More) Distance variables")]
    public float stoppingDistance_pickItem;
    [Header("(Specific) Movement variables")]
    public float followEnemySpeed = 40;
    public float goForItemSpeed = 40;
    /// <summary>
    /// Within this distance of a grounded item, GoForItem triggers the pick animation.
    /// OnPickItemAnimation sweeps the same radius.
    /// </summary>
    public float pickItemDistance = 10;
    /// <summary>
    /// Radius swept for pickable stacks by OnJumpLanded, so it can differ from the radius used for
    /// a normal pick.
    /// </summary>
    public float pickItemDistanceOnJump = 18;
    /// <summary>
    /// Used two ways: an enemy is valid only within this distance of Will, and a fresh random
    /// target is only chosen while the mimic itself is this close to Will.
    /// </summary>
    public float distanceToWillForAttack = 200;
    /// <summary>
    /// Largest distance that still allows a jump. It is compared edge-to-item for reachability and
    /// mimic-to-edge for starting the jump.
    /// </summary>
    public float jumpMaxDistance = 150;


    protected override void Start()
    {
        base.Start();
        // Both save events write the chest into the slot they pass. Town load re-enables chest
        // interaction and destroys run-limited items. OnDestroy removes the same four handlers, so
        // the GameManager singleton stops calling a destroyed familiar.
        GameManager.Instance.OnSaveToDungeon += GameManager_OnSave;
        GameManager.Instance.OnSaveFromDungeon += GameManager_OnSave;
        GameManager.Instance.OnTownLoaded += ActiveActionTrigger;
        GameManager.Instance.OnTownLoaded += DestroyDestroyableItems;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameManager.Instance.OnSaveToDungeon -= GameManager_OnSave;
        GameManager.Instance.OnSaveFromDungeon -= GameManager_OnSave;
        GameManager.Instance.OnTownLoaded -= ActiveActionTrigger;
        GameManager.Instance.OnTownLoaded -= DestroyDestroyableItems;
    }

    protected override void Update()
    {
        base.Update();
        // Polled every frame so the chest lock tracks Will's combat flag without needing an event.
        RefreshChestAvailability();
    }

    public override void Init()
    {
        // Chest contents are restored before base.Init runs, and the chest is unlocked so it can
        // be opened.
        chest.SetChestFromSave(GameManager.Instance.currentGameSlot.mimicFamiliarChest);
        chest.isLocked = false;
        base.Init();
    }

    public override bool TeleportInFrontOfWill(bool showPreTeleportParticles=true, bool showPostTeleportParticles=true)
    {
        // Killing tweens on the transform first stops an in-flight DOJump from moving the mimic
        // after the teleport has placed it.
        transform.DOKill();
        return base.TeleportInFrontOfWill(showPreTeleportParticles, showPostTeleportParticles);
    }

    protected override void OnRoomEnter(float delta)
    {
        DeleteAllData();
        base.OnRoomEnter(delta);
    }

    
    /* State machine functions */ 

    protected override void Decide(float delta)
    {
        // Priority order: attacking beats collecting items, which beats following Will. Decide
        // always hands over on its first tick.
        if(ShouldAttack())
        {
            SetState(Attack);
        }
        else if(ShouldGoForItem())
        {
            SetState(GoForItem);
        }
        else
        {
            SetState(FollowWill);
        }
    }

    protected override void Attack(float delta)
    {
        // Every state first checks whether another state now applies and, if so, hands over
        // without acting this tick.
        if(ShouldGoForItem())
        {
            SetState(GoForItem);
            return;
        }
        else if(ShouldFollowWill())
        {
            SetState(FollowWill);
            return;
        }
        else if(ShouldDecide())
        {
            SetState(Decide);
            return;
        }

        Enemy targettedEnemy = GetTargetedEnemy();
        // With no stored target, a random enemy in the mimic's tile zone and near Will is picked
        // and stored, so later ticks reuse it.
        if(targettedEnemy == null)
        {
            targettedEnemy = GetRandomValidEnemy();
            SetData(TARGET_KEY, targettedEnemy);
        }

        // Attack colliders are aimed at the target every tick, including while walking, so they
        // already face it when the hit frame fires.
        RefreshAttackCollidersPos(targettedEnemy.GetEnemyDamageablePosition());
        if(!IsInMeleeRange(targettedEnemy))
        {
            SetStoppingDistance(stoppingDistance_attack);
            MoveTo(targettedEnemy.GetEnemyDamageablePosition());
            SetDirection(FamiliarMovement.GetMovementDirection());
            animator.SetBool("Walk", FamiliarMovement.IsMoving());
        }
        else if(!IsCooldown())
        {
            if(targettedEnemy != null)
            {
                SetDirection(targettedEnemy.GetEnemyDamageablePosition() - transform.position);
            }
            FamiliarMovement.StopMoving();
            animator.SetBool("Walk", false);
            animator.SetTrigger("Attack");
            // The cooldown starts as the attack animation is triggered. SetState(null) pauses the
            // state machine until OnAttackFinished chooses the next state.
            SetData(ATTACK_COOLDOWN_KEY, attackCooldown);
            SetState(null);
        }
        else
        {
            // In range but still cooling down: the mimic stands still and keeps facing the enemy.
            FamiliarMovement.StopMoving();
            if(targettedEnemy != null)
            {
                SetDirection(targettedEnemy.GetEnemyDamageablePosition() - transform.position);
            }
            animator.SetBool("Walk", false);
        }
    }

    protected override void FollowWill(float delta)
    {
        if(ShouldAttack())
        {
            SetState(Attack);
            return;
        }
        else if(ShouldGoForItem())
        {
            SetState(GoForItem);
            return;
        }
        else if(ShouldDecide())
        {
            SetState(Decide);
            return;
        }

        // If Will's position can't be reached, the mimic teleports in front of Will when that spot
        // is walkable. Otherwise it stops and waits.
        bool can_reach_destination = CheckIfWillDestinationIsReachable();
        if(!can_reach_destination)
        {
            if(CheckIfWillPositionIsWalkable())
            {
                FamiliarMovement.StopMoving();
                TeleportInFrontOfWill(true, true);
                return;
            }
            else
            {
                FamiliarMovement.StopMoving();
            }
        }
        else
        {
            SetStoppingDistance(stoppingDistance_followWill);
            SetMaxSpeed(followWillSpeed);
            MoveFollowWill();
        }
        // Facing and the walk flag are refreshed from the movement component on every branch that
        // didn't teleport.
        SetDirection(FamiliarMovement.GetMovementDirection());
        animator.SetBool("Walk", FamiliarMovement.IsMoving());
    }

    protected override bool ShouldAttack()
    {
        // Attacking needs no cooldown plus one of two cases: a living stored target in the mimic's
        // zone, or the mimic being near Will with a valid enemy available. Because && binds
        // tighter than ||, the first case doesn't require the mimic to be near Will.
        return !IsCooldown() && (ExistsEnemyTargetAndIsAlive() && IsReachableEnemy(GetTargetedEnemy()) || (IsMimicCloseToWill() && GetRandomValidEnemy() != null));
    }

    protected override bool ShouldFollowWill()
    {
        // Following Will is the fallback whenever neither collecting nor attacking applies.
        return !ShouldGoForItem() && !ShouldAttack();
    }

    protected override bool ShouldDecide()
    {
        // The base decision check is vetoed while there are items to collect.
        return base.ShouldDecide() && !ShouldGoForItem();
    }

    /*
        We must call this function from the attack animation on hit frame
    */
    public void OnEnemyHit()
    {
        Debug.Log("OnEnemyHit");
        // Every enemy inside the attack colliders at the hit frame takes damage, not only the
        // stored target.
        List<Enemy> enemies_area = GetEnemiesInAttackRange();
        for(int i = 0; i < enemies_area.Count; i++)
        {
            DealDamageToEnemy(enemies_area[i]);
        }
    }

    /* 
        We must call this function from the attack animation on end; to allow it to change animation
    */
    public void OnAttackFinished()
    {
        Debug.Log("OnAttackFinished");
        SetData(ATTACK_COOLDOWN_KEY, attackCooldown);
        Enemy targettedEnemy = GetTargetedEnemy();
        // When the mimic has strayed beyond distanceToWillForAttack, clearing the target makes
        // both ShouldAttack cases fail. The mimic then goes for items or returns to Will.
        if(!IsMimicCloseToWill())
        {
            DeleteData(TARGET_KEY);
        }

        if(ShouldAttack())
        {
            SetState(Attack);
        }
        else if(ShouldGoForItem())
        {
            SetState(GoForItem);
        }
        else if(ShouldFollowWill())
        {
            SetState(FollowWill);
        }
        else
        {
            SetState(Decide);
        }
    }

    public void OnJumpLanded()
    {
        // Every pickable stack within the wider jump radius around the mimic's current position is
        // collected.
        List<ItemStack> nearby_stacks = GetNearItems(pickItemDistanceOnJump);
        for(int i = 0; i < nearby_stacks.Count; i++)
        {
            if(nearby_stacks[i].pickOnWalk.CanPick)
            {
                PickItemStack(nearby_stacks[i]);
            }
        }
    }

    public void OnJumpFinished()
    {
        // After a jump, the mimic is placed back in front of Will instead of walking from where it
        // landed. The state machine, paused when the jump began, restarts at Decide.
        TeleportInFrontOfWill();
        SetState(Decide);
    }

    /*
        We must call this function from the pick item animation on pick frame
    */
    public void OnPickItemAnimation()
    {
        List<ItemStack> nearby_stacks = GetNearItems(pickItemDistance);
        for(int i = 0; i < nearby_stacks.Count; i++)
        {
            if(nearby_stacks[i].pickOnWalk.CanPick)
            {
                PickItemStack(nearby_stacks[i]);
            }
        }
    }

    /* 
        We must call this function from the pick item animation on end; to allow it to change animation
    */
    public void OnPickItemAnimationFinished()
    {
        // Restarts the state machine, which GoForItem left null when it triggered the pick
        // animation.
        SetState(Decide);
    }

    /*  Colliders Helper */
    public List<ItemStack> GetNearItems(float radius)
    {
        // NameToLayer returns a layer index. Shifting 1 by it builds the bitmask OverlapCircleAll
        // expects, so only Item-layer colliders are found.
        LayerMask layer = 1 << LayerMask.NameToLayer("Item");
        Collider2D[] array_itemColliders = Physics2D.OverlapCircleAll(position2D, radius, layer);
        List<Collider2D> item_colliders = new List<Collider2D>(array_itemColliders);
        
        List<ItemStack> itemsPickedUp = new List<ItemStack>();
        for(int i = 0; i < item_colliders.Count; i++)
        {
            // Colliders without an ItemStack are skipped. Despite the list's name, nothing is
            // picked here; the caller decides.
            ItemStack item = item_colliders[i].gameObject.GetComponent<ItemStack>();
            if(item != null)
            {
                itemsPickedUp.Add(item);
            }
        }
        return itemsPickedUp;
    }
    public List<ItemStack> GetItemsInfront(float squareSize)
    {
        // The box is centred 12 units ahead along the facing read back from the animator. Only
        // stacks that can be picked right now are kept.
        Vector2 vectorDir = GetCurrentDirectionToVector();
        LayerMask layer = LayerMask.NameToLayer("Item");
        Collider2D[] array_itemColliders = Physics2D.OverlapBoxAll(position2D + vectorDir*12.0f, new Vector2(squareSize, squareSize), 0, -layer);
        List<Collider2D> item_colliders = new List<Collider2D>(array_itemColliders);
        
        List<ItemStack> itemsPickedUp = new List<ItemStack>();
        for(int i = 0; i < item_colliders.Count; i++)
        {
            ItemStack item = item_colliders[i].gameObject.GetComponent<ItemStack>();
            if(item != null && item.pickOnWalk.CanPick)
            {
                itemsPickedUp.Add(item);
            }
        }
        return itemsPickedUp;
    }

    public bool IsFallingItemReachable(ItemStack item)
    {
        // Distance is measured from the nearest edge point of the mimic's own tile zone rather
        // than from the mimic, since GoForItem walks to that edge before jumping.
        return Vector2.Distance(GetCloserEdgePointForMyZone(item.transform.position), item.transform.position) <= jumpMaxDistance;
    }

    /* Behaviour functions */
    private List<ItemStack> GetAllPickableItemStacks()
    {
        return GetItemsStacksInRoom(item => 
        {
            // A stack qualifies if it can be picked, the chest has room for it, and it is either
            // falling within jump reach or lying in the mimic's own valid tile zone.
            return item != null && item.pickOnWalk.CanPick && (CanGetItem(item)) && ((item.IsFalling && IsFallingItemReachable(item)) 
            || (IsSameTileZoneThanMineAndValid(item.transform.position)));
        });
    }

    private ItemStack SelectItemToPick()
    {
        // Falling stacks take priority and the nearest wins. For example, falling stacks 30 and 80
        // units away yield the one at 30. With none falling, any pickable stack is chosen at
        // random.
        List<ItemStack> fallingItems = GetAllPickableItemStacks().FindAll(item => item.IsFalling);
        if(fallingItems.Count > 0)
        {
            fallingItems.Sort((ItemStack a, ItemStack b) => {return Vector2.Distance(a.transform.position, transform.position).CompareTo(Vector2.Distance(b.transform.position, transform.position)); });
            return fallingItems[0];
        }
        return GetAllPickableItemStacks().GetRandom();
    }

    private void PickItemStack(ItemStack itemStack)
    {
        if(itemStack == null || !itemStack.pickOnWalk.CanPick)
        {
            return;
        }

        // Special case: slime items -> consume them
        if(itemStack.master.name == "Slime Drop")
        {
            // Slime drops never enter the chest. The stack is removed from the room's drop list
            // and consumed in place.
            CurrentDungeonRoom.RemoveDropItem(itemStack);
            itemStack.GetComponent<SlimeDrop>().Consume();
            return;
        }

        // Generic case: put item in the chest, destroying it when fully dispatched
        if(chest.TryAddItem(itemStack))
        {
            if(itemStack.Quantity <= 0)
            {
                CurrentDungeonRoom.RemoveDropItem(itemStack);
                Destroy(itemStack.gameObject);
            }
            else
            {
                itemStack.StopFallDamageEffect();
                itemStack.DisableCollision();
            }
        }
    }

    private ItemStack GetPreferredItem()
    {
        // The stored target is reused while it is still pickable. Otherwise a new stack is
        // selected and stored, so the mimic keeps one goal across ticks instead of reselecting
        // every frame.
        ItemStack item = GetData(TARGET_KEY, default(ItemStack));
        if(item == null || !item.pickOnWalk.CanPick)
        {
            item = SelectItemToPick();
            SetData(TARGET_KEY, item);

        }
        return item;
    }

    private Enemy GetRandomValidEnemy()
    {
        return GetRandomEnemyInRoom(enemy => 
        {
            // Valid enemies must share the mimic's tile zone and stand within
            // distanceToWillForAttack of Will.
            return IsReachableEnemy(enemy) && IsEnemyNearWill(enemy);
        });
    }

    private bool IsReachableEnemy(Enemy enemy)
    {
        if(enemy == null)
        {
            return false;
        }
        Vector3 enemyDamageablePos = enemy.GetEnemyDamageablePosition();
        // Reachability is decided by zone identity only: both positions are mapped to tiles, and
        // their zones must match. Distance plays no part.
        int enemyTile = CurrentDungeonRoom.TranslatePositionToTile(enemyDamageablePos);
        int myTile = CurrentDungeonRoom.TranslatePositionToTile(transform.position);
        return CurrentDungeonRoom.GetTileZone(enemyTile) == CurrentDungeonRoom.GetTileZone(myTile);
    }

    private bool IsEnemyNearWill(Enemy enemy)
    {
        if(enemy == null)
        {
            return false;
        }
        Vector3 enemyDamageablePos = enemy.GetEnemyDamageablePosition();
        // Both positions are reduced to 2D for the distance, so z is ignored.
        float distance = Vector2.Distance(enemyDamageablePos, HeroMerchant.Instance.transform.position);
        return distance <= distanceToWillForAttack;
    }

    private bool IsMimicCloseToWill()
    {
        return Vector2.Distance(transform.position, HeroMerchant.Instance.transform.position) <= distanceToWillForAttack;
    }

    private bool CanGetItem(ItemStack item)
    {
        return chest.CanPlaceItemSomewhere(item);
    }

    /* Direction and move */
    private void RefreshAttackCollidersPos(Vector2 targetPos)
    {
        // Rotate our collider towards the enemy damageable position
        Vector2 dir = (targetPos - (Vector2)transform.position).normalized;
        // Rotates the pivot so its local down axis points at the target. For a target directly to
        // the right, SignedAngle(right, down) is -90, which negates to a rotation of 90 degrees.
        collidersPivot.rotation = Quaternion.Euler(0, 0, -1.0f * Vector2.SignedAngle(dir, Vector2.down));
    }

    private void SetDirection(Vector2 dir)
    {
        // Near-zero vectors, such as those from a stopped mover, are ignored so the last facing is
        // kept.
        if(dir.magnitude < 0.01f)
        {
            return;
        }
        int directionToFace = 0;
        // The dominant axis picks the facing: 0 up, 1 right, 2 down, 3 left. For example, (3, -5)
        // has the larger y, which is negative, so it gives 2 (down).
        if(Mathf.Abs(dir.x) > Mathf.Abs(dir.y))
        {
            directionToFace = dir.x > 0 ? 1 : 3;
        }
        else
        {
            directionToFace = dir.y > 0 ? 0 : 2;
        }
        animator.SetInteger("Direction", directionToFace);
        // DirectionBlend maps 0..3 onto 0..1. For example, left (3) gives 1 and down (2) gives
        // about 0.67.
        animator.SetFloat("DirectionBlend", directionToFace / 3f);
    }

    private Vector2 GetCurrentDirectionToVector()
    {
        // Inverse of the mapping in SetDirection. Any unknown value falls back to down.
        int current_dir = animator.GetInteger("Direction");
        switch(current_dir)
        {
            case 0:
                return Vector2.up;
            case 1:
                return Vector2.right;
            case 2:
                return Vector2.down;
            case 3:
                return Vector2.left;
            default:
                return Vector2.down;
        }
    }

    private void RefreshChestAvailability()
    {
        bool is_in_combat = HeroMerchant.Instance.IsInCombat;
        SetChestBlocked(is_in_combat);

    }

    public void SetChestBlocked(bool isBlocked)
    {
        if(isBlocked)
        {
            chestActionTrigger.BlockInteraction();
        }
        else
        {
            chestActionTrigger.UnblockInteraction();
        }
    }

    private void GameManager_OnSave(GameSlot obj)
    {
        // Snapshot of the chest, written into whichever slot the save event passes.
        obj.mimicFamiliarChest = new ChestSaveInfo(chest);
    }

    private void GoForItem(float delta)
    {
        if(ShouldAttack())
        {
            SetState(Attack);
            return;
        }
        else if(ShouldFollowWill())
        {
            SetState(FollowWill);
            return;
        }
        else if(ShouldDecide())
        {
            SetState(Decide);
            return;
        }

        ItemStack preferred_item = GetPreferredItem();
        // For a falling item, the mimic walks to the nearest edge point of its own zone and jumps
        // once its distance to that edge is within jumpMaxDistance. With 150, an edge 120 away
        // jumps now, while one 200 away means walking first.
        if(preferred_item.IsFalling)
        {
            Vector2 closer_edge = GetCloserEdgePointForMyZone(preferred_item.transform.position);
            float dist_to_edge = Vector2.Distance(closer_edge, transform.position);
            if(dist_to_edge <= jumpMaxDistance)
            {
                DeleteData(TARGET_KEY);
                SetState(null);
                FamiliarMovement.StopMoving();
                // DOJump tweens the transform onto the item's position with jump power 24, one
                // jump, over 0.5 seconds. The target is cleared and the state machine paused;
                // OnJumpLanded and OnJumpFinished take over from here.
                transform.DOJump(preferred_item.transform.position, 24.0f, 1, 0.5f);
                // Animation direction
                SetDirection(preferred_item.transform.position - transform.position);
                animator.SetBool("Walk", false);
                animator.SetTrigger("Jump");
            }
            else
            {
                SetStoppingDistance(stoppingDistance_pickItem);
                SetMaxSpeed(goForItemSpeed);
                MoveTo(closer_edge);
                SetDirection(FamiliarMovement.GetMovementDirection());
                animator.SetBool("Walk", FamiliarMovement.IsMoving());
            }
        }
        else
        {
            float distance_item = Vector2.Distance(transform.position, preferred_item.transform.position);
            // Beyond pickItemDistance, the mimic walks toward the item. Otherwise it stops, clears
            // the target, pauses the state machine and triggers the pick animation, whose callback
            // does the actual pickup.
            if(distance_item > pickItemDistance)
            {
                SetStoppingDistance(stoppingDistance_pickItem);
                SetMaxSpeed(goForItemSpeed);
                MoveTo(preferred_item.transform.position);
                SetDirection(FamiliarMovement.GetMovementDirection());
                animator.SetBool("Walk", FamiliarMovement.IsMoving());
            }
            else
            {
                DeleteData(TARGET_KEY);
                SetState(null);
                FamiliarMovement.StopMoving();
                animator.SetBool("Walk", false);
                animator.SetTrigger("PickItem");
            }
        }
    }

    protected bool ShouldGoForItem()
    {
        List<ItemStack> pickableItemStacks = GetAllPickableItemStacks();
        // Items are collected only when the room has no enemies left and at least one stack
        // qualifies.
        return GetRoomEnemies().Count == 0 && pickableItemStacks.Count > 0;
    }

    public override void DespawnNow(bool showTeleportParticles)
    {
        // Writes into the same slot field that Init reads, so the chest survives despawning.
        GameManager.Instance.currentGameSlot.mimicFamiliarChest = new ChestSaveInfo(chest);
        base.DespawnNow(showTeleportParticles);
    }

    private void ActiveActionTrigger()
    {
        chestActionTrigger.ActivateWithCollider();
    }

    private void DestroyDestroyableItems()
    {
        // When the town loads, chest items whose master is flagged isDestroyedOnRunEnded have
        // their objects destroyed after a one-second delay.
        foreach(ItemStack item in chest.GetAllItems())
        {
            if(item != null && item.master.isDestroyedOnRunEnded)
            {
                Destroy(item.gameObject, 1.0f);
            }
        }
    }
}
