/*
 * Moves a leaf projectile fired by a BladeTreeSproutFamiliar: it heads for a target enemy, or in a
 * random direction, and bounces off level and obstacle boundaries until it crashes. StartMove
 * begins a chain of DOTween moves. Each move box-casts to the next wall, and on completing it
 * calls Bounce, which reflects off that wall and starts the next move. Update also probes forward,
 * left and right with short rays and steers the Rigidbody2D velocity off any wall found. Touching
 * an enemy reports the hit to the owner and ends the flight. StopProjectile plays the crash and
 * schedules DestroyNow.
 */
using System;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class BladeTreeSproutFamiliarProjectile : MonoBehaviour
{
    /// <summary>
    /// Length of the forward, left and right rays that Update casts each frame to find nearby
    /// walls.
    /// </summary>
    public float colliderDistace = 0f;
    [HideInInspector]
    public Vector2 projectileDirection;
    [HideInInspector]
    public GameObject projectileOwner;
    public GameObject projectileArt = null;
    private Animator projectileAnimator;
    private bool isMoving;
    private int currentNumberOfCollisions;
    private Rigidbody2D body;
    private LayerMask mask;
    private RaycastHit2D hit;

    public float checkAngle = 45f;
    public float timeToDestroyAfterCrash = 0.3f;
    /// <summary>
    /// Copied into speed on every StartMove, because StopProjectile sets speed to 0.
    /// </summary>
    private float initialSpeed = 400f;
    private float speed = 400f;
    /// <summary>
    /// Bounce and Update both count wall contacts in currentNumberOfCollisions, and the leaf
    /// crashes on the contact after this many.
    /// </summary>
    private int maxNumberOfCollisions = 5;
    
    /// <summary>
    /// These side probe directions are only assigned in Update, after it has reflected off a wall.
    /// </summary>
    private Vector2 projectileRightDirection;
    private Vector2 projectileLeftDirection;
    

    void Start()
    {
        projectileAnimator = GetComponent<Animator>();
        if(body == null) body = gameObject.GetComponent<Rigidbody2D>();
    }

    /// <summary>
    /// The target may be null. Any earlier tween is killed inside MoveTowards before the new one
    /// starts.
    /// </summary>
    public void StartMove(Enemy target)
    {
        // A solid collider here lets OnCollisionEnter2D fire; StopProjectile turns it back into a
        // trigger.
        gameObject.GetComponent<CircleCollider2D>().isTrigger = false;
        speed = initialSpeed;
        // Only these three layers count as walls for the casts; enemies are found through the
        // collision callbacks instead.
        mask = 1 << LayerMask.NameToLayer("LevelBoundary") | 1 << LayerMask.NameToLayer("RisenObstacle") |
               1 << LayerMask.NameToLayer("EnemyBoundary");
        projectileDirection = target != null ? ((Vector2)(target.transform.position - transform.position)).normalized : 
            (Vector2)UnityEngine.Random.insideUnitSphere.normalized;
        // Chains the bounces: each finished move calls Bounce, which starts the next move with its
        // own OnComplete(Bounce).
        MoveTowards(projectileDirection).OnComplete(Bounce);
        currentNumberOfCollisions = 0;
        isMoving = true;
    }

    /// <summary>
    /// Relies on hit still holding the wall that the last MoveTowards cast found, so that its
    /// normal is the surface to reflect from.
    /// </summary>
    private void Bounce()
    {
        currentNumberOfCollisions++;
        // With a maximum of 5, bounces 1 through 5 keep flying and the 6th stops the projectile.
        if (currentNumberOfCollisions <= maxNumberOfCollisions)
        {
            projectileDirection =
                Vector3.Reflect(projectileDirection, hit.normal).normalized * speed;
            MoveTowards(projectileDirection).OnComplete(Bounce);
        }
        else
        {
            StopProjectile();
        }
    }
    
    /// <summary>
    /// Casts a 16-unit box up to 1000 units along the direction and tweens to just short of the
    /// first wall it hits. If nothing is hit, it stops the projectile and returns null.
    /// </summary>
    private Tweener MoveTowards(Vector2 _direction)
    {
        projectileDirection = _direction;
        float scale = 16;
        hit = Physics2D.BoxCast(transform.position, Vector2.one * scale, 0, projectileDirection, 1000, mask);
        // Kills any running tween on the transform so two moves never drive the position at once.
        transform.DOKill();
        if (hit.collider != null)
        {
            Vector2 endPoint = hit.point - (Vector2) transform.position;
            // Pulls the end point back by scale. For example, a wall 100 units away gives a move
            // of 84 units, keeping the box clear of the wall.
            endPoint = (endPoint.magnitude - scale) * endPoint.normalized + (Vector2) transform.position;
            // The duration uses the full distance to the hit point. For example, 100 units at
            // speed 400 takes 0.25 seconds, with a linear ease.
            return transform.DOMove(endPoint, Vector2.Distance(transform.position, hit.point) / speed)
                .SetEase(Ease.Linear).SetUpdate(false);
        }
        
        StopProjectile();
        return null;
    }

    public void Update()
    {
        // The forward probe takes priority. If it finds nothing, the left probe is tried first and
        // then the right, and whichever one is used also replaces the direction before reflecting.
        if (isMoving)
        {
            var forwardhit = Physics2D.Raycast(transform.position, projectileDirection, colliderDistace, mask);
            var rightHit = Physics2D.Raycast(transform.position, projectileRightDirection, colliderDistace, mask);
            var leftHit = Physics2D.Raycast(transform.position, projectileLeftDirection, colliderDistace, mask);
            if (forwardhit.collider == null && leftHit.collider != null)
            {
                forwardhit = leftHit;
                projectileDirection = projectileLeftDirection;
            }
            if (forwardhit.collider == null && rightHit.collider != null)
            {
                forwardhit = rightHit;
                projectileDirection = projectileRightDirection;
            }

            if (forwardhit.collider != null)
            {
                currentNumberOfCollisions++;
                // Past the maximum, the crash steps run and isMoving becomes false, so the
                // reflection block below is skipped.
                if (currentNumberOfCollisions > maxNumberOfCollisions)
                {
                    projectileAnimator.SetTrigger("Crash");
                    PlayLeafBreakSound();
                    StopLeafMoveSound();
                    gameObject.GetComponent<CircleCollider2D>().isTrigger = true;
                    Invoke(nameof(DestroyNow), timeToDestroyAfterCrash);
                    StopProjectile();
                    isMoving = false;
                    body.velocity = Vector2.zero;
                }
                if (isMoving)
                {
                    // Reflects off the found wall's normal and scales to speed, then rebuilds the
                    // side probes at plus and minus checkAngle around the new heading.
                    projectileDirection =
                        Vector3.Reflect(projectileDirection, forwardhit.normal).normalized * speed;
                    projectileRightDirection = ((Vector3)projectileDirection).RotateVector(checkAngle, false);
                    projectileLeftDirection = ((Vector3)projectileDirection).RotateVector(-checkAngle, false);
                    body.velocity = projectileDirection;
                }
            }
        }
    }
    
    

    /// <summary>
    /// Accepts either an object that carries Enemy itself, or one with an EnemyDamageReceiver,
    /// which is resolved through gameObjectToAdvise.enemy.
    /// </summary>
    private void OnCollisionOrTigger(GameObject otherGameObject)
    {
        Enemy enemy = otherGameObject.GetComponent<Enemy>();
        if (!enemy) // if enemy is not the object with enemy script
        {
            EnemyDamageReceiver enemyDamageReceiver = otherGameObject.GetComponent<EnemyDamageReceiver>();
            if (enemyDamageReceiver)
            {
                enemy = otherGameObject.GetComponent<EnemyDamageReceiver>().gameObjectToAdvise.enemy;
            }
        }
        if (enemy && isMoving)
        {
            // Requires projectileOwner to carry a BladeTreeSproutFamiliar.
            projectileOwner.GetComponent<BladeTreeSproutFamiliar>().OnLeafHitEnemy(enemy);
            // Setting the count to the maximum makes Bounce's increment exceed it, so an enemy hit
            // always ends in StopProjectile.
            currentNumberOfCollisions = maxNumberOfCollisions;
            Bounce();
        }
    }
    
    /// Unity 在触发碰撞时会调用此方法，第一个参数 collision 用来储存发生碰撞的游戏物体的相关数据
    public void OnTriggerEnter2D(Collider2D collision)
    {
        OnCollisionOrTigger(collision.gameObject);
    }

    /// Unity 在碰撞触发时会调用此方法，第一个参数 other 用来储存发生碰撞的游戏物体的相关数据
    public void OnCollisionEnter2D(Collision2D other)
    {
        OnCollisionOrTigger(other.gameObject);
    }

    /// <summary>
    /// May run more than once per leaf, from MoveTowards, Bounce or outside callers. Zeroing speed
    /// makes any later tween duration divide by zero until StartMove restores it.
    /// </summary>
    public void StopProjectile()
    {
        projectileAnimator.SetTrigger("Crash");
        PlayLeafBreakSound();
        StopLeafMoveSound();
        transform.DOKill();
        gameObject.GetComponent<CircleCollider2D>().isTrigger = true;
        // Cancelling first means repeated stops leave only one pending DestroyNow, timed from the
        // latest stop.
        CancelInvoke(nameof(DestroyNow));
        Invoke(nameof(DestroyNow), timeToDestroyAfterCrash);
        isMoving = false;
        body.velocity = Vector2.zero;
        isMoving = false;
        speed = 0;
    }
    
    /// <summary>
    /// When onShouldBeDestroyed is set, the object is handed to it and is not destroyed here;
    /// otherwise Unity destroys it.
    /// </summary>
    public void DestroyNow()
    {
        if (onShouldBeDestroyed != null)
        {
            onShouldBeDestroyed(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    public System.Action<GameObject> onShouldBeDestroyed;
    
    public void PlayLeafMoveSound()
    {
    }

    public void StopLeafMoveSound()
    {
        MasterAudio.StopAllOfSound("forest_dungeon_bladetreesprout_leaf");
    }

    public void PlayLeafBreakSound()
    {
    }
    
}
