/*
 * Drives an enemy that revives dead enemies in its room and otherwise keeps away from the player.
 * Each ChooseAndApplyAction scans the room's dead list. If one lies within rechargeDistance and
 * the cooldown has run out, TryResurrect enters the attacking state and fires the "Attack"
 * trigger. ShootProjectile then damages the player if they are in line, draws the arc, revives the
 * chosen enemy and returns to Idle. Outside attacks, MoveEnemy paces its decisions with the
 * patrollLapse timer: it approaches dead enemies, flees a near player or wanders to random room
 * points.
 */
using UnityEngine;
using System.Collections.Generic;

public class RechargerBehaviour : EnemyBehaviour
{
    [Header("Recharger")]
    public float rechargeDistance = 120;
    float minimumDistanceToPlayer = 150;
    private float currentMinimumDistanceToPlayer;
    private float patrollLapse = -1;
    public ElectricArcMesh lightningAttack;
    private Rect dungeonRoomFloor;

    private float cooldown;
    private float currentCooldown;

    LayerMask proyectileMask;

    DungeonRoomInfo.EnemySpawn resurrectEnemy;
    private List<DungeonRoomInfo.EnemySpawn> deadEnemies;

    bool runningFromPlayer;

    public override void Init()
    {
        // The arc is moved up to its grandparent, so it no longer hangs directly under its
        // original parent. That is why OnDeath destroys it explicitly.
        lightningAttack.transform.SetParent(lightningAttack.transform.parent.parent);
        base.Init();
        // The projectile raycast only sees the Default layer. Damage also needs the first collider
        // hit there to be tagged Player.
        proyectileMask = 1 << LayerMask.NameToLayer("Default");

        // Set after base.Init so this value replaces anything assigned there.
        attackPushBackwardsForce = 50;
    }

    void Start()
    {
        // Gives MoveEnemy a non-null list to count until ChooseAndApplyAction swaps in the room's
        // own list.
        deadEnemies = new List<DungeonRoomInfo.EnemySpawn>();
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        HeroStatistics.Instance.RegisterRechargersDeath();
        Destroy(lightningAttack.gameObject);
    }

    public override void ChooseAndApplyAction()
    {
        if (canMove)
        {
            //Rechazar Accion Si Estoy Atacando al Jugador
            if (enemyState != EnemyState.Attacking)
            {
                //Obtener Lista de Enemigos Muertos y calcular Distancia
                deadEnemies = enemy.enemyRoom.deadEnemies;
                // The first in-range corpse that TryResurrect accepts ends the call. While the
                // cooldown runs, every corpse is refused and the loop falls through.
                foreach (DungeonRoomInfo.EnemySpawn deadEnemy in deadEnemies)
                {
                    Vector3 deadEnemyPosition = enemy.enemyRoom.TranslateTileToPosition(deadEnemy.index) + (Vector2)enemy.enemyRoom.transform.position;
                    if (Vector3.Distance(deadEnemyPosition, transform.position) < rechargeDistance)
                    {
                        resurrectEnemy = deadEnemy;
                        bool resurrectBehaviour = TryResurrect();
                        if (resurrectBehaviour)
                            return;
                    }
                }

                //Cooldown
                if (currentCooldown > 0)
                    currentCooldown = currentCooldown - Time.deltaTime;
            }
            MoveEnemy();
        }
    }
    public override void MoveEnemy()
    {
        // A default Rect has zero width, which marks the room bounds as not yet fetched, so they
        // are read once and cached.
        if(dungeonRoomFloor.width==0)
            dungeonRoomFloor = enemy.enemyRoom.GetRoomBounds();
        if (enemyState == EnemyState.Attacking)
        {

            //Contador patrullaje
            if (patrollLapse > 0)
                patrollLapse = patrollLapse - Time.deltaTime;
            else
                patrollLapse = Random.Range(1, 4);
            return;
        }

        //Contador patrullaje
        if (patrollLapse > 0)
        {
            patrollLapse = patrollLapse - Time.deltaTime;
        }
        else
        { 
            //Go To Dead Target
            if (deadEnemies.Count > 0 && currentCooldown<=0)
            {
                // The offset is 70–100% of rechargeDistance from the first dead enemy; at 120 it
                // lands 84 to 120 units away.
                Vector2 deadEnemyPosition = (Vector3)enemy.enemyRoom.TranslateTileToPosition(deadEnemies[0].index) + enemy.enemyRoom.transform.position + GetRandomCirclePoint(rechargeDistance);
                if (CheckIfDestinationPointIsReachable(deadEnemyPosition))
                {
                    enemy.navAgent.SetDestination(deadEnemyPosition);
                }
                else
                {
                    // The integer Random.Range(0, 1) yields 0, so another point is tried on the
                    // next call.
                    patrollLapse = Random.Range(0, 1);
                }
            }
            else
            {              
                currentMinimumDistanceToPlayer = minimumDistanceToPlayer;
                Vector2 heroMerchantDirection = transform.position - heroMerchantTransform.position;
                // This gives how far short of 150 units the player is. At 100 units away it is 50,
                // so the enemy flees 50 units; at 200 it is −50, so it wanders instead.
                currentMinimumDistanceToPlayer = currentMinimumDistanceToPlayer - heroMerchantDirection.magnitude;
                heroMerchantDirection.Normalize();

                //Run from Player to keep distance
                if (currentMinimumDistanceToPlayer > 0)
                {
                    Vector2 runTargetPosition = (Vector2)transform.position + heroMerchantDirection * Mathf.Max(currentMinimumDistanceToPlayer, 50f);
                    // Clamping to the room floor keeps the flee target inside the room before the
                    // reachability test.
                    Vector2 runTargetPositionRestricted = new Vector2(
                        Mathf.Clamp(runTargetPosition.x, dungeonRoomFloor.xMin, dungeonRoomFloor.xMax),
                        Mathf.Clamp(runTargetPosition.y, dungeonRoomFloor.yMin, dungeonRoomFloor.yMax));
                    if (CheckIfDestinationPointIsReachable(runTargetPositionRestricted))
                    {
                        enemy.navAgent.SetDestination(runTargetPositionRestricted);
                    }
                    else
                    {
                        patrollLapse = Random.Range(0, 1);
                    }
                    runningFromPlayer = true;
                }
                else
                {
                    if (runningFromPlayer)
                    {                        
                        patrollLapse = 0;
                    }
                    // Wandering waits 2 to 5 seconds between picks.
                    patrollLapse = Random.Range(2, 6);
                    ChooseNewDestination();
                    runningFromPlayer = false;
                }
            }
        }
    }
    Vector3 GetRandomCirclePoint(float radius)
    {
        
        Vector3 point = Vector3.zero;
        float angle = Random.Range(0, 360);
        // The direction comes from Cos and Sin of a random integer from 0 to 359. The length lies
        // between 70% and 100% of radius.
        point = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * Random.Range(radius * 0.7f, radius);

        return point;
    }
    void ChooseNewDestination()
    {
        // Integer offsets within the room size are added to the rect's minimum corner. If the
        // point is invalid, the agent keeps its current destination.
        Vector2 pointInDungeonRoom = new Vector2(Random.Range(0, (int)dungeonRoomFloor.width), Random.Range(0, (int)dungeonRoomFloor.height)) + dungeonRoomFloor.position;
        if (CheckIfDestinationPointIsReachable(pointInDungeonRoom))
        {
            enemy.navAgent.SetDestination(pointInDungeonRoom);
        }
    }
    bool CheckIfDestinationPointIsReachable(Vector3 point)
    {
        return PolyNav2D.current.PointIsValid(point);
    }
    bool TryResurrect()
    {
        if (currentCooldown <= 0)
        {
            SetAttackState();
            enemyAnimator.SetTrigger("Attack");
            patrollLapse = 0;
            // Restarting the cooldown makes later corpses wait until ChooseAndApplyAction has
            // counted it back down to zero.
            currentCooldown = cooldown;
            return true;
        }
        return false;
    }
    public override void AttackPlayer()
    {
        enemyState = EnemyState.Attacking;
        enemyAnimator.SetTrigger("Shoot");
    }
    public void SetAttackState()
    {
        enemyState = EnemyState.Attacking;
    }
    public void QuitAttackState()
    {
        enemyState = EnemyState.Idle;
    }
    /// <summary>
    /// Relies on resurrectEnemy having been picked in ChooseAndApplyAction, and clears it once the
    /// revival is done.
    /// </summary>
    public void ShootProjectile()
    {       
        //Calcular y Aplicar daño del ataque de area
        Vector2 resurrectEnemyPosition = enemy.enemyRoom.TranslateTileToPosition(resurrectEnemy.index) + (Vector2)enemy.enemyRoom.transform.position;
        Vector2 targetDir = resurrectEnemyPosition - GetProyectileSpawnPosition();
        RaycastHit2D hit;
        hit = Physics2D.Raycast(GetProyectileSpawnPosition(), targetDir, rechargeDistance, proyectileMask);
        if (hit.collider != null && hit.collider.CompareTag("Player"))
        {
            AttackHit(hit.collider.gameObject);
        }
        ArcAttack(resurrectEnemyPosition);
        enemy.enemyRoom.ResurrectEnemy(resurrectEnemy);
        resurrectEnemy = null;
        QuitAttackState();
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultEnemyVibrationIntensity"), Constants.GetFloat("defaultEnemyVibrationDuration"));
        DoScreenShakeFromEnemyAnimation();
    }
    void ArcAttack(Vector2 position)
    {
        lightningAttack.Begin.position = GetProyectileSpawnPosition();
        lightningAttack.End.position = position;
        lightningAttack.isEnabled = true;
        Invoke("EndArcAttack", 0.3f);
    }
    void EndArcAttack()
    {
        // Also drops any other queued EndArcAttack, so a second pending call cannot fire later.
        CancelInvoke("EndArcAttack");
        lightningAttack.isEnabled = false;
    }
    public override void AttackHit(GameObject other)
    {
        if (other.CompareTag("Player"))
        {
            if (enemy.enemyStats.isAlive)
            {
                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength,enemy.name, HeroMerchant.DamageType.Normal, enemy);
            }           
        }
    }
    public void PlayShootSound()
    {
    }
    public void StopShootSound()
    {
    }
    public override void PlayDeathSound()
    {
    }
}
