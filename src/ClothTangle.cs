/*
 * Drives an enemy that sways while chasing the player and, when close, fires four diagonal
 * projectiles taken from a pool. Init fills a pool of eight projectiles under a name built from
 * the enemy and prefab names. ShootProjectile takes one out, aims it and hands it the pool's
 * ReturnObject, so the projectile returns itself when its flight ends or shortly after it crashes.
 * The projectile moves by a linear tween and reports hits back to its owner's AttackHit.
 * SpawnProyectile ends by scheduling ResetAttack, which puts the enemy back to Idle so
 * ChooseAndApplyAction can attack again.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using Random = UnityEngine.Random;
using DG.Tweening;



public class ClothTangleBehaviour : EnemyBehaviour
{
    [Header("Cloth Tangle")]
    public GameObject projectilePrefab;

    /// <summary>
    /// Pool key: an enemy named "Tangle" with prefab "Ball" gives "Tangle_Ball"; pool creation and
    /// ShootProjectile both go through this property, so they agree on the name.
    /// </summary>
    private string projectilePooledName { get { return this.enemy.name + "_" + this.projectilePrefab.name; } }

    private float swayTime = 0.0f;

    /// <summary>
    /// The sign is randomized in Init, and LateUpdate copies the value into amplitudeX or
    /// amplitudeY every frame.
    /// </summary>
    private float originalAmplitudeX = 50f,
                  originalAmplitudeY = 50f;

    private float amplitudeX = 50f;
    private float amplitudeY = 50f;
    private float omegaX = 2f;
    private float omegaY = 2f;

    private float shootDistanceToPlayer = 50;

    /// <summary>
    /// Empty override, so this hook plays no death sound for this enemy.
    /// </summary>
    public override void PlayDeathSound()
    {

    }

    public override void Init()
    {
        base.Init();

        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(this.projectilePooledName, this.projectilePrefab, 8);

        // Random.Range(-1, 2) on ints returns -1, 0 or 1, so each axis keeps a positive amplitude
        // two times in three and is flipped one time in three.
        originalAmplitudeX *= ((UnityEngine.Random.Range(-1, 2) >= 0) ? 1 : -1);
        originalAmplitudeY *= ((UnityEngine.Random.Range(-1, 2) >= 0) ? 1 : -1);
    }

    public override void ChooseAndApplyAction()
    {
        base.ChooseAndApplyAction();

        if (this.targetPlayer)
        {
            // Shooting needs the player within 50 units and no attack already running; ResetAttack
            // is what ends the Attacking state.
            if (((Vector2)(this.heroMerchantTransform.position - this.transform.position)).magnitude < this.shootDistanceToPlayer && this.enemyState != EnemyState.Attacking)
            {
                this.AttackPlayer();
            }
        }
    }

    public override void EnemyRoom_OnRoomEnter()
    {
        this.enemyState = EnemyState.Idle;
        base.EnemyRoom_OnRoomEnter();
    }

    public void LateUpdate()
    {
        if (this.targetPlayer)
        {
            Vector2 difference = (Vector2)(this.heroMerchantTransform.position - this.transform.position);
            // The sway runs across the line to the player: when the player is mostly to the side,
            // the enemy wobbles vertically, otherwise horizontally.
            if (Mathf.Abs(difference.x) > Mathf.Abs(difference.y))
            {
                this.amplitudeY = this.originalAmplitudeY;
                this.amplitudeX = 0;
            }
            else
            {
                this.amplitudeY = 0;
                this.amplitudeX = this.originalAmplitudeX;
            }


            swayTime += Time.deltaTime;

            // With omega 2 the push repeats every π seconds; an amplitude of 50 gives +50 at
            // swayTime 0 and about -50 near 1.57 seconds.
            float forceToApplyX = this.amplitudeX * Mathf.Cos(this.omegaX * swayTime);
            float forceToApplyY = this.amplitudeY * Mathf.Cos(this.omegaY * swayTime);
            
            LayerMask layerMask = 1 << LayerMask.NameToLayer("LevelBoundary") | 1 << LayerMask.NameToLayer("EnemyBoundary") | 1 << LayerMask.NameToLayer("RisenObstacle");
            // Casts a 24-unit ray in the push direction against the boundary and obstacle layers;
            // if it hits anything, no push is added that frame.
            var hit = Physics2D.Raycast(transform.position, new Vector2(forceToApplyX, forceToApplyY), 24f, layerMask);

            if (hit.collider == null)
            {
                // The push is added to the current velocity each frame instead of replacing it.
                this.enemy.navAgent.velocity += new Vector2(forceToApplyX, forceToApplyY);
            }
        }
    }

    public void SpawnProyectile()
    {
        // The directions are (1,1), (-1,1), (-1,-1) and (1,-1); StartMove normalizes them.
        this.ShootProjectile(Vector2.one, Vector3.one);
        this.ShootProjectile(new Vector2(-1, 1), new Vector3(-1, 1, 1));
        this.ShootProjectile(-Vector2.one, new Vector3(-1, -1, 1));
        this.ShootProjectile(new Vector2(1, -1), new Vector3(1, -1, 1));
        // The enemy stays Attacking for two seconds after the volley before ResetAttack allows
        // another one.
        Invoke("ResetAttack", 2f);
    }

    private void ResetAttack()
    {
        CancelInvoke("ResetAttack");
        enemyState = EnemyState.Idle;
    }

    private void ShootProjectile(Vector2 direction, Vector3 scale)
    {
        var go = DungeonManager.Instance.poolManager.GetObject(this.projectilePooledName);
        // Parented to the room, so the projectile moves independently of the enemy.
        go.transform.SetParent(this.enemy.enemyRoom.transform);

        go.transform.position = GetProyectileSpawnPosition();
        go.transform.rotation = Quaternion.identity;

        var projectile = go.GetComponent<ClothTangleFireballProyectile>();

        // Handing over the pool's ReturnObject makes DestroyNow return the object to the pool
        // instead of destroying it.
        projectile.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
        projectile.projectileDirection = direction;
        projectile.projectileOwner = this.gameObject;

        go.transform.localScale = scale;
        // This assignment replaces the scale set just above, so the projectile ends up with the
        // enemy's own localScale; the direction alone sets where it flies.
        go.transform.localScale = transform.localScale;

        projectile.StartMove();

    }

    protected override void OnDeath()
    {
        HeroStatistics.Instance.RegisterClothTanglesDeath();
        base.OnDeath();
    }

}


public class ClothTangleFireballProyectile : MonoBehaviour
{

    [HideInInspector]
    public Vector2 projectileDirection;
    [HideInInspector]
    public GameObject projectileOwner;

    public GameObject projectileArt;
    Animator projectileAnimator;
    Tweener flyingMove;

    /// <summary>
    /// When this is null, DestroyNow destroys the object instead.
    /// </summary>
    public Action<GameObject> onShouldBeDestroyed;

    public float timeToDestroyAfterCrash = 0.3f;


    private void Start()
    {
        projectileAnimator = GetComponent<Animator>();
    }

    public Tweener StartMove()
    {

        // A solid collider is needed for OnCollisionEnter2D; the crash turns it back into a
        // trigger.
        this.gameObject.GetComponent<BoxCollider2D>().isTrigger = false;

        // Flies 500 units along the normalized direction in 3 seconds with linear easing, then
        // DestroyNow runs.
        flyingMove = transform.DOMove(this.transform.position + (Vector3)projectileDirection.normalized * 500f, 3f).SetUpdate(false);


        projectileArt.transform.eulerAngles = new Vector3(0, 0, Angle(Vector2.right, projectileDirection));

        flyingMove.SetEase(Ease.Linear);
        flyingMove.OnComplete(this.DestroyNow);
        

        return flyingMove;
    }

    /// <summary>
    /// Returns the counter-clockwise angle from me to other in the range 0 to 360: Vector2.Angle is
    /// unsigned, and the sign of the cross product's z tells the side. With me = (1,0), other (1,1)
    /// gives z = -1 and 45, and other (1,-1) gives z = 1 and 360 - 45 = 315.
    /// </summary>
    public static float Angle(Vector2 me, Vector2 other)
    {
        float angle = Vector2.Angle(other, me);

        if (Vector3.Cross(other, me).z > 0)
        {
            angle = 360 - angle;
        }
        return angle;
    }

    public void OnCollisionEnter2D(Collision2D other)
    {

        if (other.gameObject.CompareTag("LevelBoundary") || other.gameObject.CompareTag("Rock") || other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("Shield"))
        {
            // The hit is only reported while the owner still exists.
            if (this.projectileOwner)
                this.projectileOwner.GetComponent<ClothTangleBehaviour>().AttackHit(other.gameObject);


            this.projectileAnimator.SetTrigger("Crash");
            flyingMove.Pause();
            // A trigger collider no longer raises collision events, so a crash is handled once;
            // the object stays for timeToDestroyAfterCrash seconds before DestroyNow.
            this.gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
        
            this.Invoke("DestroyNow", this.timeToDestroyAfterCrash);
        }
    }


    public void DestroyNow()
    {
        // Killing the tween keeps its OnComplete from calling DestroyNow a second time.
        flyingMove.Kill();

        if(this.onShouldBeDestroyed != null)
        {
            this.onShouldBeDestroyed(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }



    
}
