/*
 * Arrow projectile fired by a Bow. SetArrowAttackType must run after userBow is assigned, because
 * it reads the bow's Weapon to attach elemental particles. For secondary shots it also turns every
 * Collider2D into a trigger. DealDamage applies damage once per arrow, guarded by alreadyHit: main
 * shots deal the owner's strength, and secondary shots scale it by the bow's multiplier. Hits on
 * walls, chests, rocks, untagged objects and, for main shots, enemies call DestroyAfterTime. That
 * method disables collision, stops the flight, plays the crash animation and destroys the arrow
 * after a delay.
 */
using DG.Tweening;
using UnityEngine;

public class BowArrow : HeroMerchantProjectile {
    protected WeaponCollisionDetection.WeaponAttackType bowArrowAttackType;
    [HideInInspector]
    public Bow userBow;
    private ElementalEnchantedParticlesHelper _elementalEnchantmentParticles;

    public void SetArrowAttackType(WeaponCollisionDetection.WeaponAttackType newBowArrowAttackType) {
        bowArrowAttackType = newBowArrowAttackType;

        // Secondary shots become triggers, so their hits arrive through OnTriggerEnter2D instead
        // of OnCollisionEnter2D; main shots keep solid colliders.
        if(newBowArrowAttackType == WeaponCollisionDetection.WeaponAttackType.SECONDARYATTACK) {
            Collider2D[] cols = GetComponents<Collider2D>();
            foreach(Collider2D col in cols) {
                col.isTrigger = true;
            }
        }

        Weapon weapon = userBow.GetComponent<Weapon>();
        if (weapon) {
            MoonlighterEffect effect = weapon.CombatEffect;
            if (effect) {
                string effectName = effect.name;

                Transform originTransform = transform;
                if (originTransform) {
                    // The prefab path is built from the combat effect's name: an effect named X
                    // loads WeaponEffects/XArrowParticles, and if no such prefab exists no
                    // particles are attached.
                    string path = "WeaponEffects/" + effectName + "ArrowParticles";
                    GameObject prefab = Resources.Load<GameObject>(path);
                    if (prefab) {
                        // The particles are parented to the arrow and told to follow its transform
                        // every LateUpdate.
                        _elementalEnchantmentParticles = Instantiate(prefab, originTransform).GetComponent<ElementalEnchantedParticlesHelper>();
                        _elementalEnchantmentParticles.Initialize(originTransform);
                    }
                }
            }

        }
    }

    protected override void DealDamage(GameObject other) {
        if (!alreadyHit) {
            if (other.gameObject.CompareTag("SoftEnemy") || other.gameObject.CompareTag("HardEnemy") || other.CompareTag("EnemyDamageReceiver")) {
                alreadyHit = true;
                // Main shots deal the owner's full strength, e.g. strength 20 deals 20.
                if ((int)bowArrowAttackType == (int)WeaponCollisionDetection.WeaponAttackType.MAINATTACK) {
                    other.GetComponent<Enemy>().DealDamageToEnemy((float)(projectileOwner).heroMerchantStats.strength.Value, null, Enemy.EnemyDamageReceivedType.Normal);
                } else {
                    float secondaryAttackMultiplier = userBow.bowMaster.secondaryAttackDamageMultiplier;
                    // While the amulet effect is registered, secondary shots deal plain strength:
                    // strength 20 with a multiplier of 1.5 deals 20 instead of 30.
                    if(MoonlighterEffectRegistry.GetEffect<EnergyFluxAmuletEffect>() != null) {
                        secondaryAttackMultiplier = 1; // cancel the multiplier because the amulet effect is enabled!
                    }
                    other.GetComponent<Enemy>().DealDamageToEnemy((float)(projectileOwner).heroMerchantStats.strength.Value * secondaryAttackMultiplier, null, Enemy.EnemyDamageReceivedType.Normal);
                }
            }
        }
    }

    public override void OnCollisionEnter2D (Collision2D other) {
        // Enemy tags end the flight only for main shots, so a secondary arrow is not stopped by
        // enemies here.
        if (other.gameObject.CompareTag("LevelBoundary") || other.gameObject.CompareTag("Chest") || other.gameObject.CompareTag("Untagged") || other.gameObject.CompareTag("Rock") || ((int)bowArrowAttackType == (int)WeaponCollisionDetection.WeaponAttackType.MAINATTACK && (other.gameObject.CompareTag("SoftEnemy") || other.gameObject.CompareTag("HardEnemy")))) {
            DarkTonic.MasterAudio.MasterAudio.PlaySound("bow_arrow_hits_wall");
            DestroyAfterTime(timeToDestroyAfterCrash);
        }
    }

    public virtual void OnTriggerEnter2D(Collider2D other) {
        // Unlike the collision path, chests and rocks do not end a trigger hit, and no sound is
        // played.
        if (other.gameObject.CompareTag("LevelBoundary") || other.gameObject.CompareTag("Untagged") || ((int)bowArrowAttackType == (int)WeaponCollisionDetection.WeaponAttackType.MAINATTACK && (other.gameObject.CompareTag("SoftEnemy") || other.gameObject.CompareTag("HardEnemy")))) {
            DestroyAfterTime(timeToDestroyAfterCrash);
        }
    }

    public void DestroyAfterTime(float timeToDestroy) {
        // Disabling every BoxCollider2D and the WeaponCollisionDetection first stops further hits
        // while the crash animation plays out for timeToDestroy seconds.
        BoxCollider2D[] cols = gameObject.GetComponents<BoxCollider2D>();
        gameObject.GetComponent<WeaponCollisionDetection>().enabled = false;
        for (int i = 0; i < cols.Length; i++) {
            cols[i].enabled = false;
        }
        projectileAnimator.SetTrigger("ProjectileCrashed");

        // Killing the flight tween and zeroing the velocity freezes the arrow where it struck.
        flyingMove.Kill();
        body.velocity = Vector2.zero;
        Destroy(gameObject, timeToDestroy);
    }
}
