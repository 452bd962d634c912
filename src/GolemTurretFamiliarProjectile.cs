/*
 * Moves a pooled projectile in a straight line with a DOTween tween and sends enemy hits to its
 * owning GolemTurretFamiliar. The owner sets projectileDirection, projectileOwner and
 * onShouldBeDestroyed before calling StartMove. The BoxCollider2D's isTrigger flag acts as the
 * crash state: it is false in flight so solid collisions register, and true after a crash so later
 * contacts are ignored. DestroyNow kills the tween and either hands the object to
 * onShouldBeDestroyed or destroys it.
 */
using System;
using UnityEngine;

using DG.Tweening;

public class GolemTurretFamiliarProjectile : MonoBehaviour
{
    public GameObject projectileArt;
    private Animator projectileAnimator;
    private Tweener flyingMove;
    
    [HideInInspector]
    public GameObject projectileOwner;
    [HideInInspector]
    public HeroMerchantController.Direction projectileDirection;
    
    public Action<GameObject> onShouldBeDestroyed;
    
    /// <summary>
    /// Seconds between a crash and removal, which leaves time for the Crash animation to play.
    /// </summary>
    public float timeToDestroyAfterCrash = 0.3f;
    
    private void Start()
    {
        projectileAnimator = GetComponent<Animator>();
    }
    
    /// <summary>
    /// Tweens 500 units horizontally or 550 units vertically over 3 seconds with linear easing,
    /// using scaled time. For example, a Right shot from x = 10 ends at x = 510, about 167 units
    /// per second. The art is rotated to face the direction of travel.
    /// </summary>
    public Tweener StartMove()
    {
        // A pooled instance can come back with isTrigger still true from an earlier crash, so it
        // is cleared here.
        gameObject.GetComponent<BoxCollider2D>().isTrigger = false;

        // The rotation is reset first because Rotate adds to whatever rotation the pooled art kept
        // from its last use.
        projectileArt.transform.rotation = Quaternion.identity;
        switch (projectileDirection)
        {
            case HeroMerchantController.Direction.Right:
                flyingMove = transform.DOMoveX(transform.position.x+500, 3).SetUpdate(false);
                projectileArt.transform.Rotate(Vector3.forward * 90f);
                break;
            case HeroMerchantController.Direction.Left:
                flyingMove = transform.DOMoveX(transform.position.x - 500, 3).SetUpdate(false);
                projectileArt.transform.Rotate(Vector3.forward * -90f);
                break;
            case HeroMerchantController.Direction.Front:
                flyingMove = transform.DOMoveY(transform.position.y - 550, 3).SetUpdate(false);
                projectileArt.transform.Rotate(Vector3.forward * 0f);
                break;
            case HeroMerchantController.Direction.Back:
                flyingMove = transform.DOMoveY(transform.position.y + 550, 3).SetUpdate(false);
                projectileArt.transform.Rotate(Vector3.forward * 180f);
                break;
            default:
                // With an unknown direction the projectile tweens to its own position, so it stays
                // put and is removed after 3 seconds.
                flyingMove = transform.DOMove(transform.position, 3).SetUpdate(false);
                break;
        }

        
        flyingMove.SetEase(Ease.Linear);
        // When nothing was hit, the end of the flight removes the projectile.
        flyingMove.OnComplete(DestroyNow);

        return flyingMove;
    }
    
      /// <summary>
      /// Handles enemy trigger colliders during flight. Once crashed, the projectile ignores them.
      /// A trigger hit does not stop the flight.
      /// </summary>
      public void OnTriggerEnter2D(Collider2D other)
    {
        if (gameObject.GetComponent<BoxCollider2D>().isTrigger)
        {
            return;
        }
        if (other.gameObject.GetComponent<Enemy>() != null || other.gameObject.GetComponent<EnemyDamageReceiver>() != null)
        {
            CheckEnemyHit(other.gameObject);
        }
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        // A solid hit on a boundary, a rock or an enemy deals any damage, plays Crash, freezes the
        // tween and schedules removal.
        if (other.gameObject.CompareTag("LevelBoundary") || 
            other.gameObject.CompareTag("Rock") || 
            other.gameObject.GetComponent<Enemy>() != null || 
            other.gameObject.GetComponent<EnemyDamageReceiver>() != null)
        {
            CheckEnemyHit(other.gameObject);
            projectileAnimator.SetTrigger("Crash");
            flyingMove.Pause();
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
            Invoke("DestroyNow", timeToDestroyAfterCrash);
        }
    }
    
    /// <summary>
    /// Resolves the Enemy the same way the turret's raycast does, including through a damage
    /// receiver. It only reports a hit if an owner is set.
    /// </summary>
    private void CheckEnemyHit(GameObject other)
    {
        Enemy enemyComponent = other.gameObject.GetComponent<Enemy>();
        
        if (!enemyComponent)
        {
            EnemyDamageReceiver enemyDamageReceiver = other.gameObject.GetComponent<EnemyDamageReceiver>();
            if(enemyDamageReceiver)
            {
                enemyComponent = other.gameObject.GetComponent<EnemyDamageReceiver>().gameObjectToAdvise.enemy;
            }
        }

        if (projectileOwner && enemyComponent != null)
        {
            projectileOwner.GetComponent<GolemTurretFamiliar>().OnProjectileHitEnemy(enemyComponent);
        }
    }
    
    public void DestroyNow()
    {
        // Kill(false) stops the tween without running its OnComplete, so DestroyNow is not entered
        // a second time from the tween.
        flyingMove.Kill(false);
        if (onShouldBeDestroyed != null) {
            onShouldBeDestroyed(this.gameObject);
        } else {
            Destroy(this.gameObject);
        }
    }
}
