/*
 * A hero projectile that crashes on solid contact and damages enemies it passes through as a
 * trigger. Both the collision and trigger paths use the inherited alreadyHit gate, so only the
 * first contact is handled unless goTroughEnemies is set. In that case enemies are handled and the
 * projectile keeps flying. A crash plays effects, then ProjectileCollided or DestroyAfterTime
 * fires the crash animation, stops the movement tween, disables colliders and destroys the object
 * after timeToDestroyAfterCrash. Damage is strength scaled by damageModifier as a percentage.
 */
using UnityEngine;
using System;
using DG.Tweening;
using Sirenix.OdinInspector;
using DarkTonic.MasterAudio;

public class TrickWeaponProjectile : HeroMerchantProjectile
{

    #region Vars
    public ParticleSystem crashParticles;
    public bool goTroughEnemies;

    [HideInInspector]
    public float damageModifier = 30;

    private ParticleSystem _crashParticleSystem;
    /// <summary>
    /// Created once under the projectile's parent, not under the projectile, so it is not destroyed
    /// with it. Later hits only move it.
    /// </summary>
    private ParticleSystem crashParticleSystem
    {
        get
        {
            if (_crashParticleSystem == null)
            {
                GameObject crashParticleSystemObject = GameObject.Instantiate(crashParticles.gameObject, transform.parent);
                _crashParticleSystem = crashParticleSystemObject.GetComponent<ParticleSystem>();
            }
            return _crashParticleSystem;
        }
    }
    #endregion

    #region Colision Detection

    public override void OnCollisionEnter2D(Collision2D other)
    {
		// Familiars are ignored completely and do not consume alreadyHit.
		if (other.gameObject.tag == "Familiar")
        {
            return;
        }
        // alreadyHit limits solid collisions to one unless passing through enemies; later contacts
        // during the crash delay are ignored.
        if (alreadyHit == false || goTroughEnemies)
        {
            alreadyHit = true;
            // Listed tags get hit effects. Enemies pass through when goTroughEnemies is set;
            // everything else crashes without effects.
            if (other.gameObject.CompareTag("LevelBoundary") ||
                other.gameObject.CompareTag("Chest") ||
                other.gameObject.CompareTag("Untagged") ||
                other.gameObject.CompareTag("Rock") ||
                other.gameObject.CompareTag("SoftEnemy") || other.gameObject.CompareTag("HardEnemy"))
            {
                Hit(other.gameObject);

                if (goTroughEnemies)
                {
                    if (other.gameObject.CompareTag("SoftEnemy") || other.gameObject.CompareTag("HardEnemy"))
                    {
                        return;
                    }
                }

                projectileAnimator.SetTrigger(ProjectileCrash);
                DestroyAfterTime(timeToDestroyAfterCrash);

            }
            else
            {
                projectileAnimator.SetTrigger(ProjectileCrash);
                DestroyAfterTime(timeToDestroyAfterCrash);
            }
        }

    }
    public void Hit(GameObject other)
    {
        MasterAudio.PlaySound("bow_arrow_hits_wall");
        if (crashParticles)
        {
            crashParticleSystem.transform.position = transform.position;
        }

        CameraManager.Instance.Rumble(Constants.GetFloat("enemyDefaultWeakAttackScreenShakeDuration"), Constants.GetFloat("enemyDefaultWeakAttackScreenShakeValue"), UnityEngine.Random.insideUnitSphere.normalized, vibrato: 5);

        HeroMerchant.Instance.heroMerchantController.VibrateForTime(
            Constants.GetFloat("defaultEnemyWeakVibrationIntensity"),
            Constants.GetFloat("defaultEnemyWeakVibrationDuration")
        );

        ProjectileCollided(other);
    }

    /// <summary>
    /// The trigger path is the damage path: enemies take damage and crash unless goTroughEnemies is
    /// set. Boundaries and untagged objects get effects, and any other tag crashes silently.
    /// </summary>
    public void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.tag == "Familiar")
        {
            return;
        }
        if (alreadyHit == false || goTroughEnemies)
        {
            alreadyHit = true;
            if (other.gameObject.CompareTag("SoftEnemy") || other.gameObject.CompareTag("HardEnemy"))
            {
                MasterAudio.PlaySound("bow_arrow_hits_enemy");
                DealDamage(other.gameObject);
                if (!goTroughEnemies)
                {

                    projectileAnimator.SetTrigger(ProjectileCrash);
                    DestroyAfterTime(timeToDestroyAfterCrash);
                }
            }
            else if (other.gameObject.CompareTag("LevelBoundary") || other.gameObject.CompareTag("Untagged") || other.gameObject.CompareTag("SoftEnemy") || other.gameObject.CompareTag("HardEnemy"))
            {
                MasterAudio.PlaySound("bow_arrow_hits_enemy");
                if (crashParticles)
                {
                    crashParticleSystem.transform.position = transform.position;
                }

                // The shake direction is doubled here, where Hit uses a unit direction.
                CameraManager.Instance.Rumble(Constants.GetFloat("enemyDefaultWeakAttackScreenShakeDuration"), Constants.GetFloat("enemyDefaultWeakAttackScreenShakeValue"), UnityEngine.Random.insideUnitSphere.normalized * 2, vibrato: 5);

                HeroMerchant.Instance.heroMerchantController.VibrateForTime(
                    Constants.GetFloat("defaultEnemyWeakVibrationIntensity"),
                    Constants.GetFloat("defaultEnemyWeakVibrationDuration")
                );

                ProjectileCollided(other.gameObject);
            }
            else
            {
                projectileAnimator.SetTrigger(ProjectileCrash);
                DestroyAfterTime(timeToDestroyAfterCrash);
            }
        }
    }

    /// <summary>
    /// Virtual so subclasses can change crash handling. Pass-through enemies return before the
    /// tween is paused.
    /// </summary>
    public virtual void ProjectileCollided(GameObject other)
    {
        if (other.gameObject.CompareTag("SoftEnemy") || other.gameObject.CompareTag("HardEnemy"))
        {
            if (goTroughEnemies)
            {
                return;
            }
        }
        projectileAnimator.SetTrigger(ProjectileCrash);

        flyingMove.Pause();
        DestroyAfterTime(timeToDestroyAfterCrash);
    }

    public void DestroyAfterTime(float timeToDestroy)
    {
        // Colliders are disabled first so no further contacts arrive during the destroy delay. The
        // tween is killed and the velocity zeroed, so the projectile stops where it hit.
        foreach (BoxCollider2D c in this.gameObject.GetComponents<BoxCollider2D>())
        {
            c.enabled = false;
        }
        projectileAnimator.SetTrigger(ProjectileCrash);
        flyingMove.Kill();
        body.velocity = Vector2.zero;
        GameObject.Destroy(this.gameObject, timeToDestroy);
    }

    protected override void DealDamage(GameObject other)
    {
        // Also accepts EnemyDamageReceiver objects, which receive the damage directly as the Trick
        // type.
        if (other.gameObject.CompareTag("SoftEnemy") ||
            other.gameObject.CompareTag("HardEnemy") ||
            other.CompareTag("EnemyDamageReceiver"))
        {

            Debug.Log("Trick projectile hit enemy: " + other.ToString() + " with main attack: " + (projectileOwner.heroMerchantStats.strength.Value * (damageModifier / 100f)) + " a " + damageModifier + "%");
            if (other.CompareTag("EnemyDamageReceiver"))
            {
                other.GetComponent<EnemyDamageReceiver>().DealDamageToEnemy((projectileOwner.heroMerchantStats.strength.Value * (damageModifier / 100f)), Enemy.EnemyDamageReceivedType.Trick);
            }
            else
            {
                other.GetComponent<Enemy>().DealDamageToEnemy((projectileOwner.heroMerchantStats.strength.Value * (damageModifier / 100f)), damageReceiver: null, enemyDamageReceivedType: Enemy.EnemyDamageReceivedType.Trick);
            }
        }
    }
    #endregion

    #region Animator
    /// <summary>
    /// Hashed once and shared by every crash trigger.
    /// </summary>
    private static readonly int ProjectileCrash = Animator.StringToHash("Crash");
    #endregion
}
