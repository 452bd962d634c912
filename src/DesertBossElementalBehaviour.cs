/*
 * Controls a short-lived elemental spawned by the desert boss. It leaps to a spot near the player,
 * chases, dashes when close, and bursts into five fire projectiles after 15 seconds unless it dies
 * first. Init starts the jump and schedules Inmolate, and EnableMovemment later turns on chasing.
 * StartChargeAttack only flags the charge and fires the Attack trigger; MakeChargeAttack performs
 * the dash as a tween clamped to the boss room, and EndCharge re-allows charging after a random
 * delay. Every exit goes through Die, which notifies the parent and either hands the object to
 * onShouldBeDestroyed or destroys it.
 */
using System;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class DesertBossElementalBehaviour : EnemyBehaviour
{

    [Header("Desert Boss Elemental")]
    public HeroMerchantController.Direction enemyDirection;
    public GameObject desertBossElementalProjectile;
    /// <summary>
    /// Stays true from the start of a charge until EnableCharge runs, which blocks a new charge
    /// from starting.
    /// </summary>
    private bool isCharging = false;
    private Vector3 chargePosition;
    private DesertBossBehaviour parent;
    /// <summary>
    /// Computed lazily; a height of 0 means the room bounds have not been read yet.
    /// </summary>
    private Rect bounds;
    private Rigidbody2D body;
    private Collider2D enemyCollider;
    /// <summary>
    /// When set, Die passes the object to this callback instead of destroying it.
    /// </summary>
    public Action<GameObject> onShouldBeDestroyed;
    private float chargeDistance = 200f;

    public void SetParent(DesertBossBehaviour _parent)
    {
        parent = _parent;
        // Also reparents the transform, and Inmolate later hangs its projectiles on this same
        // parent.
        transform.parent = _parent.transform;
    }

    public override void Init()
    {
        // The body and collider are cached before base.Init runs.
        body = GetComponent<Rigidbody2D>();
        enemyCollider = gameObject.GetComponent<Collider2D>();
        base.Init();
        isCharging = false;
        canMove = false;
        // Picks a landing point up to 200 units from the player; the cast to Vector2 drops the
        // sphere's z offset.
        var pos = (Vector2)(heroMerchantTransform.position + Random.insideUnitSphere * 200f);
        MakeJump(pos, 50f, 1.5f, OnWakeUpFinished, Ease.Linear);
        // Inmolate fires after 15 s unless Die cancels it first.
        Invoke("Inmolate",15);
    }

    void OnWakeUpFinished()
    {
        enemyAnimator.SetTrigger("Born");
    } 

    public void EnableMovemment()
    {
        // Movement starts after a random delay of 0 to 1.5 s.
        Invoke("InternalEnablemovemment",Random.Range(0,1.5f));
    }

    private void InternalEnablemovemment()
    {
        canMove = true;
        isCharging = false;
        StartTargetingPlayer();
        enemyCollider.enabled = true;
    }
    /// <summary>
    /// Position from the previous immobile tick; Vector3.zero means nothing has been recorded.
    /// </summary>
    private Vector3 lastPos = Vector3.zero;
    public override void ChooseAndApplyAction()
    {
        if (canMove)
        {
            // When movement resumes, lastPos is cleared and the rotation tweens back upright over
            // 0.2 s.
            if (lastPos != Vector3.zero)
            {
                lastPos = Vector3.zero;
                transform.DORotate(Vector3.zero, 0.2f);
            }

            // Within 150 units and not already charging, a charge begins; otherwise the elemental
            // steers toward the player.
            if (!isCharging && Vector2.Distance(transform.position, heroMerchantTransform.position) < 150f)
            {
                StartChargeAttack();
            }
            else
            {
                MoveEnemy();                
            }
        }
        else
        {
            if (lastPos != Vector3.zero)
            {
                // While it cannot move, as during the spawn jump, the sprite is turned toward its
                // direction of travel since the last tick, minus 90 degrees.
                transform.eulerAngles = Vector3.forward * (Vector2.right.GetAngleFromVector(transform.position - lastPos) - 90);
            }

            lastPos = transform.position;
        }

    }

    public override void MoveEnemy()
    {
        // Adds a pull toward the player of speed*2*0.5, which is just speed, to half the current
        // velocity. With speed 40, the player straight to the right and a velocity of (0,20), the
        // result is (40,0)+(0,10) = (40,10). With no other forces, repeated ticks approach twice
        // the speed toward the player.
        body.velocity = ((heroMerchantTransform.position - transform.position).normalized * enemy.enemyStats.speed*2 *0.5f + (Vector3)(0.5f*body.velocity));
    }

    private void Inmolate()
    {
        var facingVector = Vector2.right;
        float currentAngle = 0;
        float offset = 72;
        // Fires five projectiles 72 degrees apart, at 0, 72, 144, 216 and 288 degrees, each
        // spawned 8 units out from the centre.
        for (int i = 0; i < 5; i++)
        {
            var fireProyecitle = Instantiate(desertBossElementalProjectile, transform.position+(Vector3)(facingVector.normalized * 8), Quaternion.identity);
            DesertBossElementalFireProyectile dbfp = fireProyecitle.GetComponent<DesertBossElementalFireProyectile>();
            dbfp.projectileDirection = facingVector;
            dbfp.projectileOwner = gameObject;
            // Hanging them on the elemental's parent keeps them alive when the elemental itself is
            // destroyed.
            dbfp.transform.parent = transform.parent;
            dbfp.StartMove();
            currentAngle += offset;
            facingVector = currentAngle.GetVectorFromAngle();
        }
        if (parent.GetComponent<DesertBossBehaviour>())
        {
            parent.GetComponent<DesertBossBehaviour>().VibrateOnNajaAttack();
        }
        parent.OnSpawnedElementalDeath(this);
        enemyAnimator.SetTrigger("Crash");
        canMove = false;
        body.velocity = Vector2.zero;
        // Leaves 0.5 s for the Crash animation before Die.
        Invoke("Die",0.5f);
    }

    public void BornAnimation()
    {
        // The collider stays off until InternalEnablemovemment turns it back on.
        enemyCollider.enabled = false;
    }

    public override void AttackHit(GameObject other)
    {
        base.AttackHit(other);
        // Any contact with the player ends the elemental; boundaries, shields and rocks end it
        // only while it is charging. Damage uses the parent boss's strength and applies only if
        // the player is not shield-protected and this elemental is alive. Pushback applies
        // whenever the player is unprotected.
        if ((isCharging && (other.CompareTag("LevelBoundary")|| other.CompareTag("Shield") ||other.CompareTag("Rock")))|| other.CompareTag("Player"))
        {
            if (other.CompareTag("Player") && !HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(gameObject))
            {
                if (enemy.enemyStats.isAlive)
                {
                    HeroMerchant.Instance.DealDamageToPlayer(parent.enemy.enemyStats.strength, "DesertBoss", HeroMerchant.DamageType.Normal,enemy);
                }
                PushPlayerBackwards(attackPushBackwardsForce);
            }

            enemyAnimator.SetTrigger("Crash");
            canMove = false;
            body.velocity = Vector2.zero;
            // CancelInvoke drops every pending Die, such as the one from Inmolate or OnDeath, so
            // Die runs once, 1 s from now.
            CancelInvoke("Die");
            Invoke("Die", 1f);
        }
    }

    
    public void Die()
    {
        // Cancelling Inmolate means a dying elemental never also bursts into projectiles.
        CancelInvoke("Die");
        CancelInvoke("Inmolate");
        if (parent)
        {
            parent.OnSpawnedElementalDeath(this);
        }

        if (enemy != null)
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
    }

    private void StartChargeAttack()
    {
        isCharging = true;
        // The room rect comes from its centre and size: a centre of (0,0) and a size of (400,300)
        // give Rect(-200,-150,400,300).
        if (bounds.height == 0)
        {
            Vector3 pos = DungeonManager.Instance.bossRoom.transform.position;
            bounds = new Rect(pos.x - DungeonManager.Instance.bossRoom.size.x/2,
                pos.y - DungeonManager.Instance.bossRoom.size.y/2, DungeonManager.Instance.bossRoom.size.x,  DungeonManager.Instance.bossRoom.size.y);
        }
        enemyAnimator.SetTrigger("Attack");
    }

    public void MakeChargeAttack ()
    {
        // The collider stays off during the dash and comes back in EndCharge.
        enemyCollider.enabled = false;
        body.velocity = Vector3.zero;
        int maxDeviationDegrees = 20;
        chargePosition = transform.position;
        Vector3 chargeDirection = (heroMerchantTransform.position - transform.position).normalized;
        // Random integer degrees from -20 to 20; the +1 is there because the integer Range
        // excludes its maximum.
        float deviation = Random.Range(-maxDeviationDegrees, maxDeviationDegrees + 1) * Mathf.Deg2Rad;
        // The original x is saved because the y line of the 2D rotation needs it after x has been
        // overwritten.
        float chargeDirectionX = chargeDirection.x;
        chargeDirection.x = chargeDirectionX * Mathf.Cos(deviation) - chargeDirection.y * Mathf.Sin(deviation);
        chargeDirection.y = chargeDirectionX * Mathf.Sin(deviation) + chargeDirection.y * Mathf.Cos(deviation);
        // Aims 200 units along the deviated direction, then clamps the point into the room so the
        // dash stays inside.
        chargePosition += chargeDirection * chargeDistance;
        chargePosition = new Vector3(Mathf.Clamp(chargePosition.x, bounds.x, bounds.x + bounds.width),
            Mathf.Clamp(chargePosition.y, bounds.y, bounds.y + bounds.height));
        transform.eulerAngles =  ((int)Vector2.right.GetAngleFromVector(chargePosition - transform.position)) * Vector3.forward;
        // The duration is 0.005 s per unit, so an unclamped 200-unit dash takes 1 s; the third
        // argument snaps positions to whole units.
        transform.DOMove(chargePosition, (chargePosition - transform.position).magnitude*0.005f, true).
            OnComplete(()=>transform.eulerAngles = Vector3.zero).SetUpdate(false).SetEase(Ease.InOutQuad).OnComplete(EndCharge);
        MasterAudio.PlaySound("desert_dungeon_magician_puppet_move");
    }

    private void EndCharge()
    {
        transform.eulerAngles = Vector3.zero;
        enemyCollider.enabled = true;
        // A new charge is allowed only after a random 1 to 5 s.
        Invoke("EnableCharge",Random.Range(1f,5f));
        enemyAnimator.SetTrigger("EndAttack");
    }

    private void EnableCharge()
    {
        isCharging = false;
    }

    protected override void OnDeath()
    {
        // Over 0.6 s the sprite and each additional renderer fade to grey while _FlashAmount rises
        // to 1. Die is scheduled at 0.48 s, before these tweens end.
        float seconds = 0.6f;
        if (gameObject)
        {
            gameObject.layer = LayerMask.NameToLayer("TransparentFX");
            enemy.enemySprite.material.DOColor(new Color(0.6f, 0.6f, 0.6f, 1), seconds);
            DOTween.To(() => enemy.enemySprite.material.GetFloat("_FlashAmount"),
                (value) => { enemy.enemySprite.material.SetFloat("_FlashAmount", value); }, 1f,
                seconds);
            foreach (var renderer in aditionalMeshRenderer)
            {
                renderer.material.DOColor(new Color(0.6f, 0.6f, 0.6f, 1), seconds);
                DOTween.To(() => renderer.material.GetFloat("_FlashAmount"),
                    (value) => { renderer.material.SetFloat("_FlashAmount", value); }, 1f,
                    seconds);
            }
            foreach (var renderer in aditionalSpriteRenderer)
            {
                renderer.material.DOColor(new Color(0.6f, 0.6f, 0.6f, 1), seconds);
                DOTween.To(() => renderer.material.GetFloat("_FlashAmount"),
                    (value) => { renderer.material.SetFloat("_FlashAmount", value); }, 1f,
                    seconds);
            }
            Invoke("Die",seconds*0.8f);
            if (enemyAnimator)
            {
                enemyAnimator.speed = 0;
                enemyAnimator.enabled = false;
            }

            // Knocks the corpse away from the player with an impulse of deadForce.
            enemy.GetComponent<Rigidbody2D>().AddForce((transform.position - heroMerchantTransform.position).normalized * deadForce , ForceMode2D.Impulse);
            enabled = false;
        }
    }
}
