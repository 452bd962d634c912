/*
 * Runs a ranged gas-suit familiar that follows the hero. When an enemy is in sight and the attack
 * is off cooldown, it walks into range and fires a gas cloud in one of four cardinal directions.
 * Attack picks the direction, stores it under SHOOT_DIRECTION_KEY and triggers the animation. The
 * animation then calls ShootProjectile to spawn the cloud, OnProjectileHitEnemy to deal damage,
 * and OnFinishedShooting to choose the next state. ShootProjectile draws from the pool that
 * OnChangeToDungeonArea fills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GasSuitFamiliar : FamiliarBase {
    [Header("(Specific) Projectile")]
    public GameObject projectilePrefab;

    public float spawnOffset = 2;
    protected const string SHOOT_DIRECTION_KEY = "shootDirection";

    /// <summary>
    /// The pool key is built from the prefab name, so familiars that use the same prefab share one
    /// pool.
    /// </summary>
    private string projectilePooledName {
        get {
            return "GasSuitFamiliar_" + projectilePrefab.name;
        }
    }

    protected override void Update() {
        base.Update();
    }

    public override void OnChangeToDungeonArea() {
        base.OnChangeToDungeonArea();
        // Creates or tops up a pool of 10 projectiles for the new area.
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, projectilePrefab, 10, false);
    }

    protected override void Decide(float delta) {
        if (ShouldAttack()) {
            SetState(Attack);
            return;
        }

        SetState(FollowWill);
    }

    protected override void FollowWill(float delta) {
        if (ShouldAttack()) {
            SetState(Attack);
            return;
        }

        // When the hero's destination cannot be reached, the familiar teleports in front of the
        // hero if the hero's position is walkable. Otherwise it just stops.
        if (!CheckIfWillDestinationIsReachable()) {
            if (CheckIfWillPositionIsWalkable()) {
                FamiliarMovement.StopMoving();
                TeleportInFrontOfWill();
                return;
            }
            FamiliarMovement.StopMoving();
        } else {
            SetStoppingDistance(stoppingDistance_followWill);
            SetMaxSpeed(followWillSpeed);

            MoveFollowWill();
        }

        // Facing and the Walk flag are refreshed every frame from the movement component.
        SetWalkingDirection();

        bool isMoving = FamiliarMovement.IsMoving();
        animator.SetBool("Walk", isMoving);
    }

    protected override void Attack(float delta) {
        if (ShouldFollowWill()) {
            SetState(FollowWill);
            return;
        }

        Enemy prefferedEnemy = GetPreferredEnemy();
        if (prefferedEnemy != null) {

            // The range check uses the enemy's transform, but the familiar moves toward the
            // enemy's damageable position, and the two can differ.
            if (Vector3.Distance(prefferedEnemy.transform.position, transform.position) > stoppingDistance_attack) {
                MoveTo(prefferedEnemy.GetEnemyDamageablePosition());
                SetWalkingDirection();

                animator.SetBool("Walk", FamiliarMovement.IsMoving());
            } else {
                FamiliarMovement.StopMoving();

                // The cooldown starts when the shot is fired, which makes ShouldFollowWill true
                // until it expires.
                SetData(ATTACK_COOLDOWN_KEY, attackCooldown);

                ShootToEnemy(prefferedEnemy);
                // No state runs while the attack animation plays; OnFinishedShooting sets one
                // again.
                SetState(null);
            }
        }
    }

    /// <summary>
    /// For a given enemy and cooldown, ShouldAttack and ShouldFollowWill are exact negations of
    /// each other, so exactly one of them holds.
    /// </summary>
    protected override bool ShouldAttack() => GetPreferredEnemy() != null && !IsCooldown();

    protected override bool ShouldFollowWill() => GetPreferredEnemy() == null || IsCooldown();

    protected override Enemy GetPreferredEnemy() {
        List<Enemy> enemiesOnSight = GetEnemiesOnSight();
        Enemy enemy = GetTargetedEnemy();
        // The current target is kept only while it is in sight and is not a boss. Otherwise a
        // random non-boss in sight is chosen, falling back to any enemy in sight, or null when
        // none is visible.
        if (!enemiesOnSight.Contains(enemy) || (enemy != null && enemy.IsBoss())) {
            if (enemiesOnSight.Count > 0) {
                enemy = enemiesOnSight.GetRandom(candidate => candidate != null && !candidate.IsBoss());
                if (enemy == null) {
                    enemy = enemiesOnSight.GetRandom();
                }
            } else {
                enemy = null;
            }
        }

        // The result is stored on every call, including null, so a boss or lost target is
        // re-rolled each time this runs.
        SetData(TARGET_KEY, enemy);
        return enemy;
    }

    private void SetWalkingDirection() {
        bool isMoving = FamiliarMovement.IsMoving();
        if (isMoving) {
            Vector2 direction = FamiliarMovement.GetMovementDirection();
            // Maps the direction to an animator index: 0 up, 1 right, 2 down, 3 left. When x and y
            // have equal size, the vertical pair wins.
            if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y)) {
                if (direction.x > 0) {
                    animator.SetInteger("Direction", 1);
                } else {
                    animator.SetInteger("Direction", 3);
                }
            } else {
                if (direction.y > 0) {
                    animator.SetInteger("Direction", 0);
                } else {
                    animator.SetInteger("Direction", 2);
                }
            }

            // Spreads the index over 0..1 as 0, 0.33, 0.67 and 1.
            animator.SetFloat("DirectionBlend", animator.GetInteger("Direction") / 3f);
        }
    }

    private void ShootToEnemy(Enemy enemy) {
        Debug.Log($"ShootToEnemy - enemy.name: {enemy.name} - enemy.gameObject.name: {enemy.gameObject.name} - (id: {enemy.gameObject.GetInstanceID()})");
        HeroMerchantController.Direction shootDirection;
        int shootingDirection = 0;

        float desiredX = enemy.GetEnemyDamageablePosition().x;
        float desiredY = enemy.GetEnemyDamageablePosition().y;

        float familiarX = transform.position.x;
        float familiarY = transform.position.y;

        // Uses the same dominant-axis rule as SetWalkingDirection, with Back for up and Front for
        // down. For example, an enemy at offset (10, -3) gives Right and index 1.
        if (Mathf.Abs(desiredX - familiarX) > Mathf.Abs(desiredY - familiarY)) {
            if (desiredX > familiarX) {
                shootDirection = HeroMerchantController.Direction.Right;
                shootingDirection = 1;
            } else {
                shootDirection = HeroMerchantController.Direction.Left;
                shootingDirection = 3;
            }
        } else {
            if (desiredY > familiarY) {
                shootDirection = HeroMerchantController.Direction.Back;
                shootingDirection = 0;
            } else {
                shootDirection = HeroMerchantController.Direction.Front;
                shootingDirection = 2;
            }
        }

        SetData(SHOOT_DIRECTION_KEY, shootDirection);
        Debug.Log($"ShootToEnemy - shootingDirection: {shootingDirection}");
        Debug.Log($"ShootToEnemy - shootDirection: {shootDirection}");

        animator.SetBool("Walk", false);

        animator.SetInteger("Direction", shootingDirection);
        animator.SetTrigger("Attack");
    }

    public void ShootProjectile() {
        Enemy enemy = GetTargetedEnemy();

        // Falls back to Front if no direction was stored.
        HeroMerchantController.Direction shootDirection = GetData(SHOOT_DIRECTION_KEY, HeroMerchantController.Direction.Front);

        GameObject projectileGO = DungeonManager.Instance.poolManager.GetObject(projectilePooledName, true);
        projectileGO.transform.SetParent(CurrentDungeonRoom.transform);
        // The cloud spawns spawnOffset units from the familiar along the vector for the stored
        // direction.
        projectileGO.transform.position = transform.position + (Vector3)TranslateDirectionEnumToVector(shootDirection) * spawnOffset;
        projectileGO.transform.rotation = Quaternion.identity;
        projectileGO.transform.localScale = transform.localScale;

        GasAreaFamiliarEffect gasArea = projectileGO.GetComponent<GasAreaFamiliarEffect>();
        gasArea.movementDirection = TranslateDirectionEnumToVector(shootDirection);
        gasArea.projectileOwner = this.gameObject;
    }

    public void OnProjectileHitEnemy(Enemy enemy) {
        DealDamageToEnemy(enemy);
    }

    public void OnFinishedShooting() {
        // Re-checks the state right after the shot. The fresh cooldown makes ShouldFollowWill
        // true, so this normally returns to FollowWill.
        if (ShouldFollowWill()) {
            SetState(FollowWill);
            return;
        }

        if (ShouldAttack()) {
            SetState(Attack);
            return;
        }

        SetState(Decide);
    }
}
