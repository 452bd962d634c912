/*
 * Drives an enemy that alternates between teleporting to a random spot in its room and firing one
 * pooled projectile at the hero. Each step sets an animator trigger, and that animation's events
 * call back into Teleport, Fire, EndTeleport and EndFiring. Each End method clears its busy flag
 * and flips teleportLastMovemment, so the next ChooseAndApplyAction picks the other action.
 */
using UnityEngine;

public class FirePuppetBehaviour : EnemyBehaviour {
    [Header("Fire Puppet")]
    public GameObject proyectilePrefab;
    
    private bool isTeleporting;
    private bool isFiring;
    private bool teleportLastMovemment;
    private Rect bounds;
    
    /// <summary>
    /// Built per enemy, so Init creating the pool and Fire drawing from it must produce the same
    /// string; it is rebuilt on every read.
    /// </summary>
    private string projectilePooledName => enemy.name + "_" + proyectilePrefab.name;
    
    public override void Init() {
        base.Init();
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, proyectilePrefab);
        
        isTeleporting = false;
        isFiring = false;
    }

    public override void EnemyRoom_OnRoomEnter() {
        base.EnemyRoom_OnRoomEnter();

        isTeleporting = false;
        isFiring = false;
    }
    
    public override void ChooseAndApplyAction() {
        // While either animation is still running this does nothing, so a new action waits for
        // EndTeleport or EndFiring.
        if (isTeleporting || isFiring) {
            return;
        }
        
        // The flag starts false, so the first action is always a teleport.
        if (teleportLastMovemment) {
            StartFiring();
        } else {
            StartTeleport();
        }
    }
    
    private void StartTeleport() {
        isTeleporting = true;
        enemyAnimator.SetTrigger("Teleport");
    }

    public void Teleport() {
        //INVOKED BY ANIMATION
        if (bounds.height == 0) {
            bounds = enemy.enemyRoom.GetRoomBounds();
        }
        
        // Random.Range with ints excludes the maximum, so a 100 by 60 room gives offsets 0 to 99
        // and 0 to 59 from the bounds' corner.
        transform.position = bounds.position + new Vector2(Random.Range(0, (int) bounds.width), Random.Range(0, (int) bounds.height));
    }
    
    public void EndTeleport() {
        //INVOKED BY ANIMATION
        isTeleporting = false;
        teleportLastMovemment = !teleportLastMovemment;
    }
    
    private void StartFiring() {
        isFiring = true;
        enemyAnimator.SetTrigger("Fire");
    }
    
    private void Fire() {
        //INVOKED BY ANIMATION
        GameObject proyectile = DungeonManager.Instance.poolManager.GetObject(projectilePooledName);
        proyectile.transform.SetParent(enemy.enemyRoom.transform);
        proyectile.transform.position = GetProyectileSpawnPosition();
        proyectile.transform.rotation = Quaternion.identity;
        FirePuppetProyectile script = proyectile.GetComponent<FirePuppetProyectile>();
        script.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject; //LLAMA ESTO PARA DESTRUIR
        // The direction is taken once, at the moment of the animation event, and the projectile
        // does not re-aim afterwards.
        script.projectileDirection = (heroMerchantTransform.position - transform.position).normalized;
        script.projectileOwner = gameObject;
        script.StartMove();
    }

    public void EndFiring() {
        //INVOKED BY ANIMATION
        isFiring = false;
        teleportLastMovemment = !teleportLastMovemment;
    }

    public override void AttackHit(GameObject other) {
        if (other.CompareTag("Player")) {
            // The hit deals no damage if this enemy died while its projectile was still in flight.
            if (enemy.enemyStats.isAlive) {
                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
            }
        }
    }

    protected override void OnDeath()
    {
        HeroStatistics.Instance.RegisterFirePuppetDeath();
        base.OnDeath();
    }
}
