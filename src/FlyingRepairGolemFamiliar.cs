/*
 * Drives a flying repair golem familiar through per-frame state methods passed to SetState:
 * Decide, Attack, FollowWill, GoForItem and BringItemToWill. With enemies in the room it closes in
 * and charges them. With none, it picks a random pickable item stack far from the hero, carries it
 * by copying its own position onto the item each frame, and drops it near the hero. The carried
 * stack is kept in the data store under ITEM_PICKED_KEY and the item being chased under
 * TARGET_KEY. Each state checks the Should* predicates in a fixed priority order, then sets
 * stopping distance, max speed and acceleration before moving.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlyingRepairGolemFamiliar : FamiliarBase {
	private const string ITEM_PICKED_KEY = "picked_item";

    [Header("(Specific) Movement variables")]
    public float followEnemySpeed = 40.0f;
	public float goForItemSpeed = 40;
	public float bringItemToWillSpeed = 40;

	[Header("(More) Distance variables")]
	public float targetItemsDistance = 150.0f;
	public float pickItemDistance = 15.0f;
	public float dropItemDistance = 15.0f;

	[Header("(More) Attack variables")]
	public float chargeAcceleration = 200;
	public float chargeMaxSpeed = 1000;
    public float stoppingDistance_chargeAttack = 1;

	/// <summary>
	/// Half the pick distance, so the familiar stops well inside the range that GoForItem tests.
	/// With 15 it halts within 7.5 units, and the 15-unit pick check then passes.
	/// </summary>
	private float stoppingDistance_pickItem => pickItemDistance * 0.5f;
	private float stoppingDistance_dropItem => dropItemDistance * 0.5f;

	#region LifeCycle

	protected override void Start() {
		FamiliarMovement.SetAcceleration(regularAcceleration);
	}

	protected override void Decide(float delta) {
		// Stops and releases any carried stack before choosing a new state.
		FamiliarMovement.StopMoving();

		DropItemStack();

		if (ShouldAttack()) {
			SetState(Attack);
			return;
		}

		if (ShouldGoForItem()) {
			SetState(GoForItem);
			return;
		}

		if (ShouldBringItemToWill()) {
			SetState(BringItemToWill);
			return;
		}

        SetState(FollowWill);
    }

    protected override void Attack(float delta) {
        DropItemStack();

		if (ShouldGoForItem()) {
			SetState(GoForItem);
			return;
		}

		if (ShouldBringItemToWill()) {
			SetState(BringItemToWill);
			return;
		}

        if (ShouldFollowWill()) {
			SetState(FollowWill);
            return;
		}

        if (ShouldDecide()) {
            SetState(Decide);
            return;
        }

        // Closes in on the preferred enemy until it is in melee range, then stops and starts a
        // charge once the cooldown has run out.
        Enemy targetedEnemy = GetPreferredEnemy();
        if (!IsInMeleeRange(targetedEnemy)) {
			SetStoppingDistance(stoppingDistance_attack);
            SetMaxSpeed(followEnemySpeed);
            SetAcceleration(regularAcceleration);
            MoveTo(targetedEnemy.GetEnemyDamageablePosition());
        } else {
            FamiliarMovement.StopMoving();
            if (!IsCooldown()) {
                StartAttack();
            }
        }
    }

    protected override void FollowWill(float delta) {
        if (ShouldAttack()) {
            SetState(Attack);
            return;
        }

		if (ShouldGoForItem()) {
			SetState(GoForItem);
			return;
		}

		if (ShouldBringItemToWill()) {
			SetState(BringItemToWill);
			return;
		}

		if (ShouldDecide()) {
			SetState(Decide);
			return;
		}

        // Clears per-state data such as the item target but keeps the attack cooldown running.
        DeleteAllDataExcept(ATTACK_COOLDOWN_KEY);

		SetStoppingDistance(stoppingDistance_followWill);
		SetMaxSpeed(followWillSpeed);
		SetAcceleration(regularAcceleration);

		MoveFollowWill();
	}

	protected override bool ShouldFollowWill() {
		// Following the hero is chosen only when there is nothing to fight, fetch or deliver.
		return GetRoomEnemies().Count == 0
			&& GetAllItemStacksToPick().Count == 0
			&& !ExistsPickedItem();
	}

	protected override bool ShouldDecide() {
		// Narrows the base rule so that an item task in progress does not send the familiar back
		// to Decide.
		return base.ShouldDecide()
			&& !ShouldBringItemToWill()
			&& !ShouldGoForItem();
	}

	#endregion

    #region Teleport

    public override bool TeleportInFrontOfWill(bool showPreTeleportParticles = true, bool showPostTeleportParticles = true) {
		bool teleported = base.TeleportInFrontOfWill(showPreTeleportParticles, showPostTeleportParticles);

		// A carried stack is moved to the familiar's new position and placed under the current
		// room's transform.
		ItemStack itemPicked = GetData<ItemStack>(ITEM_PICKED_KEY);
		if (itemPicked != null) {
			itemPicked.transform.position = transform.position;
			itemPicked.transform.SetParent(CurrentDungeonRoom.transform);
		}

		return teleported;
    }
    #endregion

	#region Utils
	/// <summary>
	/// Requires both that the key holds an ItemStack and that the stored reference is not null.
	/// </summary>
	private bool ExistsPickedItem() => ExistsData(ITEM_PICKED_KEY, typeof(ItemStack)) && GetData<ItemStack>(ITEM_PICKED_KEY) != null;
	#endregion

	#region Attack

	private void StartAttack() {
        animator.SetTrigger("Attack");

        SetData(ATTACK_COOLDOWN_KEY, attackCooldown);

        Vector2 myPos = position2D;
        Vector2 enemyPos = GetTargetedEnemy().GetEnemyDamageablePosition();

        Vector2 dir = enemyPos - myPos;
        dir.Normalize();

        // The charge point lies 48 units from the familiar along the direction to the enemy, not
        // at the enemy itself. For example, an enemy straight to the right sends the familiar to
        // myPos + (48, 0).
        const float chargeDistance = 48;
        Vector2 attackDestination = dir * chargeDistance;

		// High speed and acceleration with a stopping distance of 1 give a fast dash toward that
		// point.
		SetStoppingDistance(stoppingDistance_chargeAttack);
		SetMaxSpeed(chargeMaxSpeed);
		SetAcceleration(chargeAcceleration);
		MoveTo(attackDestination + myPos);

        // No state is set here. Movement carries on toward the charge point while the attack
        // animation plays.
        SetState(null);
    }

    private void EndAttack() {
        SetState(Decide);
    }

    // Methods that are being executed from animator state callbacks
    public void OnEnemyHit() {
        List<Enemy> enemiesInRange = GetEnemiesInAttackRange();
        foreach (var enemy in enemiesInRange) {
            DealDamageToEnemy(enemy);
        }

        // The cooldown is restarted at the hit as well as at the start of the charge, so it counts
        // from the moment damage is dealt.
        SetData(ATTACK_COOLDOWN_KEY, attackCooldown);
	}

	#endregion

	#region Item interaction
	private List<ItemStack> GetAllItemStacksToPick() {
		// Stacks within targetItemsDistance of the hero are ignored. Only pickable stacks farther
		// away than that, 150 units by default, are fetched.
		return GetItemsStacksInRoom(itemStack => Vector2.Distance(itemStack.transform.position, HeroMerchant.Instance.transform.position) > targetItemsDistance && itemStack.pickOnWalk.CanPick);
	}

	private ItemStack GetRandomItemStackToPick() {
		return GetAllItemStacksToPick().GetRandom();
	}

	private void PickItemStack(ItemStack itemStack) {
		SetData(ITEM_PICKED_KEY, itemStack);
		itemStack.StopFallDamageEffect();
		itemStack.DisableCollision();
		// The stack is taken out of the room's drop list while carried, and DropItemStack adds it
		// back.
		CurrentDungeonRoom.RemoveDropItem(itemStack);
		itemStack.transform.position = transform.position;
	}

	private void DropItemStack() {
		ItemStack pickedItem = GetData<ItemStack>(ITEM_PICKED_KEY);
		// Uses Unity's object truthiness, so a destroyed stack counts as absent.
		if (pickedItem) {
			DeleteData(ITEM_PICKED_KEY);
			CurrentDungeonRoom.AddDropItems(new List<ItemStack>() { pickedItem });
			pickedItem.EnableCollision();
			Debug.Log($"DropItemStack | item: {pickedItem.master.name} at {pickedItem.transform.position} ({CurrentDungeonRoom.name})");
		}
	}
	#endregion

	#region State Machine
	public void OnItemPicked() {
		SetState(BringItemToWill);
	}

	private ItemStack GetPreferredItem() {
		// The chosen stack is cached under TARGET_KEY, so later frames pursue the same random item
		// instead of rolling a new one.
		ItemStack preferredItem = GetData<ItemStack>(TARGET_KEY, null);
		if(preferredItem == null) {
			preferredItem = GetRandomItemStackToPick();
			SetData(TARGET_KEY, preferredItem);
		}

		return preferredItem;
	}
	private void GoForItem(float delta) {
		DropItemStack();

		if (ShouldAttack()) {
			SetState(Attack);
			return;
		}

		if (ShouldBringItemToWill()) {
			SetState(BringItemToWill);
			return;
		}

		if (ShouldFollowWill()) {
			SetState(FollowWill);
			return;
		}

		if (ShouldDecide()) {
			SetState(Decide);
			return;
		}

		var itemStack = GetPreferredItem();
		if (Vector2.Distance(transform.position, itemStack.transform.position) <= pickItemDistance) {
			// The target is cleared before picking so that the next fetch rolls a fresh item.
			DeleteData(TARGET_KEY);
			PickItemStack(itemStack);

			animator.SetTrigger("PickItem");
			// No state runs during the pick animation; OnItemPicked switches to BringItemToWill.
			SetState(null);
            Debug.Log($"Pick item!");
        } else {
			SetStoppingDistance(stoppingDistance_pickItem);
			SetMaxSpeed(goForItemSpeed);
			SetAcceleration(regularAcceleration);
			MoveTo(itemStack.transform.position);
		}
	}

	private void BringItemToWill(float delta) {
		if (ShouldAttack()) {
			SetState(Attack);
			return;
		}

		if (ShouldGoForItem()) {
			SetState(GoForItem);
			return;
		}

		if (ShouldFollowWill()) {
			SetState(FollowWill);
			return;
		}

		if (ShouldDecide()) {
			SetState(Decide);
			return;
		}

		// Within dropItemDistance of the hero, the item is released and control returns to Decide.
		if (Vector2.Distance(transform.position, HeroMerchant.Instance.transform.position) <= dropItemDistance) {
			DropItemStack();
			SetState(Decide);
		} else {
			ItemStack itemStack = GetData<ItemStack>(ITEM_PICKED_KEY);
			// The carried stack is not parented to the familiar, so it is dragged along by copying
			// the familiar's position every frame.
			itemStack.transform.position = transform.position;

			SetStoppingDistance(stoppingDistance_dropItem);
			SetMaxSpeed(bringItemToWillSpeed);
			SetAcceleration(regularAcceleration);

			MoveFollowWill();
		}
	}

	protected bool ShouldGoForItem() => GetRoomEnemies().Count == 0 && GetAllItemStacksToPick().Count > 0 && !ExistsPickedItem();

	/// <summary>
	/// Delivery needs a held item and a room with no enemies. When enemies are present, Attack
	/// takes priority.
	/// </summary>
	protected bool ShouldBringItemToWill() => GetRoomEnemies().Count == 0 && ExistsPickedItem();
	#endregion
}
