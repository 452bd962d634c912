/*
 * Runs a hopping enemy that jumps around its room and fires spread shots at the hero. Each update,
 * unless it is mid-jump or attacking, it measures distance and line of sight to the hero. It then
 * starts an attack, jumps toward the hero or jumps at random, and a jump moves it to the flying
 * layer until the tween ends. Attacking sets an animator bool, the attack animation calls
 * ShootProjectile to fire pooled projectiles, and QuitAttackState returns the bush to Idle so
 * decisions resume.
 */
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class SporeBushBehaviour : EnemyBehaviour
{
    [Header("Spore Bush")]
    public GameObject projectilePrefab;
    public HeroMerchantController.Direction enemyDirection;
    public ParticleSystem spores;
    public GameObject Trail;

    public float distanceToGoAttack;
    public float distanceToAttack;

    /// <summary>
    /// Set when a jump starts and cleared by OnJumpFinished; it blocks new decisions in between.
    /// </summary>
    private bool isJumping;

    [Header("Attack")]
    public float apertureRadius;
    private Vector2 shootDirection;

    /// <summary>
    /// Room bounds, fetched by GetRandomJump whenever their height is zero and used to clamp
    /// landing spots.
    /// </summary>
    private Rect bounds;
    private LayerMask checkMask;

    [Header("Jump")]
    public float jumpRadius = 80f;

    private string projectilePooledName
    {
        // Pool key shared by every enemy with the same name and projectile prefab.
        get { return enemy.name + "_" + projectilePrefab.name; }
    }
    public override void Init()
    {
        base.Init();

        // Pre-fills that pool with 15 projectiles for ShootProjectile to draw from.
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, projectilePrefab, 15, false);
        attackPushBackwardsForce = 50f;

        enemyState = EnemyState.PursuingPlayer;
        // Line-of-sight mask covering Default, both obstacle layers and the enemy boundary, so
        // anything on those layers between bush and hero blocks the check.
        checkMask = 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("RisenObstacle") | 1 << LayerMask.NameToLayer("SunkenObstacle") | 1 << LayerMask.NameToLayer("EnemyBoundary");
    }

    public void OnEnable()
    {
        // Restores the ground layer and clears isJumping, so a re-enabled bush starts grounded and
        // pursuing.
        OnJumpFinished();
        enemyState = EnemyState.PursuingPlayer;
    }
    #region Actions
    public override void ChooseAndApplyAction()
    {
        if (!isJumping && enemyState != EnemyState.Attacking)
        {
            LookToPosition();


            var distToPlayer = Vector3.Distance(transform.position, heroMerchantTransform.position);
            // The first collider on the mask toward the hero decides line of sight; it counts only
            // when tagged Player or ActionArea.
            var hit = Physics2D.Raycast(transform.position, (HeroMerchant.Instance.transform.position - transform.position), 1000.0f, checkMask);
            bool isPlayerInLine = false;
            if (hit.collider)
            {
                isPlayerInLine = hit.collider.CompareTag("Player") || hit.collider.CompareTag("ActionArea");
            }

            // Inside distanceToAttack with line of sight, the bush attacks. Otherwise, inside
            // distanceToGoAttack it jumps toward the hero, and beyond that it jumps at random.
            // Spores stop before either jump.
            if (distToPlayer < distanceToGoAttack)
            {
                if (distToPlayer < distanceToAttack && isPlayerInLine != false)
                {
                    AttackPlayer();
                }
                else
                {
                    spores.Stop();
                    PursueRandomJump();
                }
            }
            else
            {
                spores.Stop();
                RandomJump();
            }
        }
    }

    public override void AttackPlayer()
    {
        PlayAttackSound();
        // Attacking holds until QuitAttackState sets Idle, and ChooseAndApplyAction takes no
        // action until then; resetting Jump drops any pending jump trigger.
        enemyState = EnemyState.Attacking;
        enemyAnimator.ResetTrigger("Jump");
        enemyAnimator.SetFloat("AttackCycleOffset", 0);
        enemyAnimator.SetBool("IsAttacking", true);
    }

    private void SpawnTrail()
    {
        GameObject pTrail = Instantiate(Trail, transform.position, Quaternion.identity);
        Animator pAnimator = pTrail.GetComponent<Animator>();

        // The trail copies the four direction bools that LookToJump set on the bush's animator.
        pAnimator.SetBool("DirectionRight", enemyAnimator.GetBool("DirectionRight"));
        pAnimator.SetBool("DirectionLeft", enemyAnimator.GetBool("DirectionLeft"));
        pAnimator.SetBool("DirectionUp", enemyAnimator.GetBool("DirectionUp"));
        pAnimator.SetBool("DirectionDown", enemyAnimator.GetBool("DirectionDown"));
    }

    private void PursueRandomJump()
    {
        isJumping = true;

        // Default is Unity's layer 0, so this is 1 * -2 = -2, a mask with every bit set except bit
        // 0; the landing check therefore tests every layer except Default.
        LayerMask lMask = (1 << LayerMask.NameToLayer("Default")) * (-2);

        Vector3 jumpDirection = GetRandomJump(jumpRadius / 4);
        RaycastHit2D movementRayHit;
        // A random offset of a quarter radius is added to half a radius toward the hero; with
        // jumpRadius 80, 20 units of noise ride on a 40-unit step toward the hero.
        jumpDirection = jumpDirection + (this.heroMerchantTransform.position - transform.position).normalized * jumpRadius / 2; 
        Vector3 nextPosition = transform.position + jumpDirection; 
        nextPosition = new Vector3(Mathf.Clamp(nextPosition.x, bounds.x, bounds.x + bounds.width), Mathf.Clamp(nextPosition.y, bounds.y, bounds.y + bounds.height));
        // Rerolls until the landing spot has no collider on those layers; retries drop the pull
        // toward the hero, and the bush stays put this turn if no free spot is found.
        int attempts = 0;
        while ((movementRayHit = Physics2D.Raycast(nextPosition, Vector3.right, 0.1f, lMask)).collider != null)
		{
            if (++attempts > 30) { isJumping = false; return; }
			jumpDirection = GetRandomJump(jumpRadius / 4);
            nextPosition = transform.position + jumpDirection;
            nextPosition = new Vector3(Mathf.Clamp(nextPosition.x, bounds.x, bounds.x + bounds.width), Mathf.Clamp(nextPosition.y, bounds.y, bounds.y + bounds.height));
		}

        JumpTo(nextPosition);
    }

    private void RandomJump()
    {
        isJumping = true;

        LayerMask lMask = (1 << LayerMask.NameToLayer("Default")) * (-2);

        // A full-radius random offset with no pull toward the hero, rerolled until the clamped
        // spot has no collider on the mask.
        Vector3 jumpDirection = GetRandomJump(jumpRadius);
        Vector3 nextPosition = transform.position + jumpDirection;
        nextPosition = new Vector3(Mathf.Clamp(nextPosition.x, bounds.x, bounds.x + bounds.width), Mathf.Clamp(nextPosition.y, bounds.y, bounds.y + bounds.height));
        RaycastHit2D movementRayHit;
		while ((movementRayHit = Physics2D.Raycast(nextPosition, Vector3.right, 0.1f, lMask)).collider != null)
		{
			jumpDirection = GetRandomJump(jumpRadius);
            nextPosition = transform.position + jumpDirection;
            nextPosition = new Vector3(Mathf.Clamp(nextPosition.x, bounds.x, bounds.x + bounds.width), Mathf.Clamp(nextPosition.y, bounds.y, bounds.y + bounds.height));
		}
        JumpTo(nextPosition);
    }

    private Vector3 GetRandomJump(float radius)
    {
        // Zero height means the bounds have not been fetched yet, so the room is asked and the
        // result kept.
        if(bounds.height == 0)
        {
            bounds = enemy.enemyRoom.GetRoomBounds();
        }
        

        Vector3 direction = Vector3.zero;
        // The integer overload returns 0 to 359, and that number goes straight into Cos and Sin,
        // so the offset always has length radius.
        float randAngle = Random.Range(0, 360);
        direction = new Vector3(Mathf.Cos(randAngle), Mathf.Sin(randAngle), 0) * radius;
        return direction;
    }

    private void JumpTo(Vector3 jumpPosition)
    {
        // Flying layer for the duration of the jump; OnJumpFinished switches it back to
        // GroundEnemy.
        gameObject.layer = LayerMask.NameToLayer("FlyingEnemy");
        LookToJump(jumpPosition - transform.position);
        SpawnTrail();

        enemyAnimator.SetTrigger("Jump");
        // The duration is a hundredth of the distance, so an 80-unit jump takes 0.8 seconds, eased
        // out and snapped to whole units.
        var Move = transform.DOMove(jumpPosition, (jumpPosition - transform.position).magnitude * 0.01f, true).SetUpdate(false);
        Move.SetEase(Ease.OutCubic);
        Move.OnComplete(OnJumpFinished);
    }

    private void LookToJump(Vector3 position)
    {
        // middleAxisIsY is true when |x| exceeds |y|, which picks Right or Left by the sign of x.
        // Otherwise the sign of y picks Back (DirectionUp) or Front (DirectionDown), so (3, -5)
        // gives Front. Equal magnitudes go vertical, and a zero component counts as positive
        // because Mathf.Sign(0) is 1.
        bool middleAxisIsY = Mathf.Abs(position.x) > Mathf.Abs(position.y);

        float axisRayDirSign = Mathf.Sign((!middleAxisIsY ? position.y : position.x));

        if (middleAxisIsY)
        {
            if (axisRayDirSign > 0f)
            {
                enemyDirection = HeroMerchantController.Direction.Right;
                enemyAnimator.SetBool("DirectionRight", true);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", false);
            }
            else
            {
                enemyDirection = HeroMerchantController.Direction.Left;
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", true);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", false);
            }
        }
        else
        {
            if (axisRayDirSign > 0f)
            {
                enemyDirection = HeroMerchantController.Direction.Back;
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", true);
                enemyAnimator.SetBool("DirectionDown", false);
            }
            else
            {
                enemyDirection = HeroMerchantController.Direction.Front;
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", true);
            }
        }
    }

    private void OnJumpFinished()
    {
        gameObject.layer = LayerMask.NameToLayer("GroundEnemy");
        isJumping = false;
    }

    public override void AttackHit(GameObject other)
    {
        // Damage applies only while the bush is alive, so a projectile that lands after its death
        // does no damage.
        if (other.CompareTag("Player"))
        {
            if (enemy.enemyStats.isAlive)
                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);

            Vector2 direction = Vector2.zero;
            switch (enemyDirection)
            {
                case HeroMerchantController.Direction.Back:
                    direction = new Vector2(0, 1) * attackPushBackwardsForce;
                    break;
                case HeroMerchantController.Direction.Front:
                    direction = new Vector2(0, -1) * attackPushBackwardsForce;
                    break;
                case HeroMerchantController.Direction.Left:
                    direction = new Vector2(-1, 0) * attackPushBackwardsForce;
                    break;
                case HeroMerchantController.Direction.Right:
                    direction = new Vector2(1, 0) * attackPushBackwardsForce;
                    break;
            }
        }
    }
    #endregion

    //Called from Enemy Aim state local machine
    #region State Machine Calls

    private float attackThreshold = 5.0f;
    /// <summary>
    /// True when the point is within 5 units of the hero on either axis, for example x 100 against
    /// a hero at x 103.
    /// </summary>
    public bool AreTurretCordsAlineatedToTarget(float xCord, float yCord)
    {
        if (Mathf.Abs(xCord - heroMerchantTransform.position.x) < attackThreshold ||
            Mathf.Abs(yCord - heroMerchantTransform.position.y) < attackThreshold)
        {
            return true;
        }
        return false;
    }

    public void SetAttackState()
    {
        enemyAnimator.ResetTrigger("Shoot");
        // Unlike QuitAttackState, this leaves enemyState unchanged; it only clears Shoot and
        // starts the spore particles.
        spores.Play();
    }

    public void QuitAttackState()
    {
        enemyState = EnemyState.Idle;
        spores.Stop();
        // Clearing IsAttacking together with the Idle state lets the next update choose a new
        // action.
        enemyAnimator.SetBool("IsAttacking", false);
    }
    #endregion

    // Called from Events
    #region Animation Calls
    public void ShootProjectile()
    {
        // Shots fire only while Attacking; an animation event that arrives after QuitAttackState
        // does nothing.
        if (enemyState == EnemyState.Attacking)
        {
            // Faces the hero first, so the direction bools and enemyDirection match the shot.
            LookToJump(heroMerchantTransform.position - transform.position);
            shootDirection = (heroMerchantTransform.position - transform.position);


            GameObject pProjectile = DungeonManager.Instance.poolManager.GetObject(projectilePooledName,true);
            pProjectile.transform.SetParent(enemy.enemyRoom.transform);
            pProjectile.transform.position = GetProyectileSpawnPosition();
            pProjectile.transform.rotation = Quaternion.identity;
            pProjectile.transform.localScale = transform.localScale;


            SporeBushProjectile projectileScript = pProjectile.GetComponent<SporeBushProjectile>();
            // Passing the pool's return method means DestroyNow hands the projectile back instead
            // of destroying it.
            projectileScript.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
            projectileScript.projectileDirection = AlterDirection(shootDirection, apertureRadius);
            projectileScript.projectileOwner = this.gameObject;
            
            projectileScript.StartMove(); //Call should be made once GameObject is pulled.
        }
    }

    private Vector2 AlterDirection(Vector2 direction, float apertureRadius)
    {
        // The offset Random.Range(0, aperture) - aperture/2 spans plus or minus half the aperture
        // in degrees. With aperture 30 and the hero straight below (Angle 270), shots leave
        // between 255 and 285 degrees.
        float shotAngle = (0.0174532925f * (Random.Range(0, apertureRadius) - apertureRadius/2f)) + (0.0174532925f * Angle(Vector2.right, direction)); // converting to radian.
        return new Vector2(Mathf.Cos(shotAngle), Mathf.Sin(shotAngle));
    }

    public static float Angle(Vector2 me, Vector2 other)
    {
        // Counterclockwise angle from me to other in [0, 360): Vector2.Angle is unsigned and a
        // positive cross product flips it, so right to (0, -1) gives 270.
        float angle = Vector2.Angle(other, me);
        if (Vector3.Cross(other, me).z > 0)
            angle = 360f - angle;
        return angle;
    }

    float AngleBetweenVector2(Vector2 vec1, Vector2 vec2)
    {
        Vector2 diference = vec2 - vec1;
        // Signed angle from +x to vec2 - vec1, negative when vec2 lies below vec1.
        float sign = (vec2.y < vec1.y) ? -1.0f : 1.0f;
        return Vector2.Angle(Vector2.right, diference) * sign;
    }

    public void PlayAttackSound()
    {
        MasterAudio.PlaySound("forest_dungeon_elaterium_attack");
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        HeroStatistics.Instance.RegisterSporeBushDeath();
    }
    #endregion
}
