/*
 * Drives one segment of the desert boss body, which either trails a leader by pathfinding or, once
 * released, bounces freely at a fixed speed. Initialize enables movement, subscribes to the
 * piece's health and death events and starts following. ChooseAndApplyAction then runs each tick
 * and picks the follow or bounce branch from isFollowingParent. StartRandomBounce swaps in a
 * frictionless, fully bouncy material with zero drag and kicks the body diagonally;
 * EndRandomBounce restores the saved drag and goes back to following. Health changes and death are
 * reported to the owning boss.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Serializable, so a group of water beams can be stored and edited as one entry.
/// </summary>
[Serializable]
public class BeamSet
{
    public List<DynamicWaterBeam> beams;
}

/// <summary>
/// Plain serializable data: an angle, a position and a list of direction values, with no behaviour
/// of its own.
/// </summary>
[Serializable]
public class DesertBossRefPoint
{
    public float angle;
    public Vector3 position;
    public List<float> availableDirections;
}

public class DesertBossBodyPiece : EnemyBehaviour
{
    private PhysicsMaterial2D bounceMaterial;
    public DesertBossBehaviour.DesertBossAttacks attack;
    public DesertBossBehaviour boss;
    public DesertBossBodyPiece target;
    public Transform targetTransform;
    public ParticleSystem embers;
    public ParticleSystem bounce;
    public Rigidbody2D body;
    public Transform engage;
    public Transform _target;
    public float speed;
    public bool isActive;
    public float velocityPercent = 0.9f;
    public Transform TrailParticles;
    public int engageDistance = 70;
    private bool isFollowingParent;
    private float colliderSize;
    private float checkAngle = 30f;
    private Vector2 projectileDirection = Vector2.zero;
    private SpriteRenderer _renderer;
    private CircleCollider2D _collider;
    private SpriteDepthOrderRender _dephOrder;
    private int currentNumberOfCollisions;
    private bool canDamagePlayer;
    private float colliderDistace = 50;
    private LayerMask mask;
    private RaycastHit2D hit;
    private Vector3 lastVelocity = Vector3.zero;
    /// <summary>
    /// The four diagonals a bounce can start along. Only their direction matters, because the next
    /// ChooseAndApplyAction rescales the velocity to chargeSpeed.
    /// </summary>
    private List<Vector2> posibleStartDirections = new List<Vector2>
    {
        Vector2.one,
        -Vector2.one,
        new Vector2(-1, 1),
        new Vector2(1, -1)
    };
    private float linearDrag;
    private PlaySoundResult idleSoundResult;
    private float chargeSpeed;
    private float acceleration;
    void Start ()
    {
        // Start must run before StartRandomBounce, which assigns this material.
        bounceMaterial = new PhysicsMaterial2D("Bounce");
        bounceMaterial.bounciness = 1;
        bounceMaterial.friction = 0;
        // ORs one bit per layer index into a single mask; for example, a layer numbered 9
        // contributes 1 << 9 = 512.
        mask = 1 << (LayerMask.NameToLayer("LevelBoundary")) | 1 << (LayerMask.NameToLayer("SunkenObstacle"))
               | 1 << (LayerMask.NameToLayer("RisenObstacle")) | 1 << (LayerMask.NameToLayer("FlyingEnemy")) | 1<< (LayerMask.NameToLayer("EnemyBoundary"));
        _collider = GetComponent<CircleCollider2D>();
        _renderer = transform.GetComponentInChildren<SpriteRenderer>();
        _dephOrder = transform.GetComponentInChildren<SpriteDepthOrderRender>();
        colliderSize = _collider.radius;
    }
    public void Initialize()
    {
        canMove = true;
        isFollowingParent = true;
        StartTargetingPlayer();
        enemy.enemyStats.OnDeath += OnDeath;
        enemy.enemyStats.OnHealthChanged += OnHealthChanged;
    }

    public override bool CanGetConfused()
    {
        return false;
    }

    public override void OnAppliedConfusedEffect()
    {
    }

    public override void OnCancelConfusedEffect()
    {
    }

    void OnHealthChanged(float currentHealth)
    {
        // Passes this piece along with the new health so the boss knows which segment changed.
        boss.OnPieceValueChanged(-1, currentHealth, this);
    }
    public override void ChooseAndApplyAction()
    {
        if (isActive && canMove)
        {
            if (isFollowingParent)
            {
                FollowParent();
            }
            else
            {
                // Keeps the current heading but forces the speed to chargeSpeed every tick, so
                // bounces never gain or lose energy. If the body has stopped, the last nonzero
                // velocity is reused: with chargeSpeed 5 and a stored (3,4), the result is
                // (0.6,0.8)*5 = (3,4). While chargeSpeed is still 0, because StartChargeAttack has
                // not run, the piece stays still.
                body.velocity = body.velocity.normalized*chargeSpeed;
                if (body.velocity.magnitude > 0)
                {
                    lastVelocity = body.velocity;
                }
                else
                {
                    body.velocity = lastVelocity.normalized * chargeSpeed;
                }
            }
        }
        else
        {
            // An inactive or frozen piece zeroes its physics velocity and halts its nav agent
            // every tick.
            body.velocity = Vector2.zero;
            enemy.navAgent.Stop();
        }
    }

    public void StopMovemment()
    {
        enemy.navAgent.Stop();
        // With canMove false, every later tick takes the stop branch in ChooseAndApplyAction.
        canMove = false;
    }
    
    void FollowParent()
    {
        // Physics velocity is cleared so the nav agent is the only thing moving the piece.
        body.velocity = Vector2.zero;
        // Prefers the leader piece's engage point and falls back to targetTransform when there is
        // no leader or the piece is within 0.5 units of it. If neither target is farther than 0.5
        // units, _target keeps its previous value.
        if(target != null && Vector3.Distance(transform.position, target.engage.position) > 0.5f)
        {
            _target = target.engage;
        }
        else if (Vector3.Distance(transform.position, targetTransform.position) > 0.5f)
        {
            _target = targetTransform;
        }

        // Speed scales with distance: at 40 units the factor is 1, at 20 units it is 0.5, and from
        // 68 units on it is capped at 1.7.
        enemy.navAgent.maxSpeed = enemy.enemyStats.speed * Mathf.Min(1.7f, Vector2.Distance(transform.position, _target.position) / 40);
        enemy.navAgent.SetDestination(_target.position);
        
        Vector3 dirVect = new Vector3(transform.position.x - _target.position.x, transform.position.y - _target.position.y);
        // Puts engage engageDistance units on the side away from the target, and a piece following
        // this one steers to that point. With engageDistance 70 and the target 100 units to the
        // right, engage sits at local (-70,0).
        engage.localPosition = dirVect.normalized * engageDistance;
    }

    public void StartRandomBounce()
    {
        // Stops any idle sound still playing, so repeated calls do not leave an earlier one
        // running.
        if (idleSoundResult != null)
            idleSoundResult.ActingVariation.Stop();
        idleSoundResult = MasterAudio.PlaySound3DFollowTransform("desert_dungeon_boss_pieces_idle", transform);
        enemy.navAgent.Stop();
        isFollowingParent = false;
        enemyState = EnemyState.Attacking;
        GetComponent<Collider2D>().sharedMaterial = bounceMaterial;
        canDamagePlayer = true;
        // Saves the drag so EndRandomBounce can restore it; zero drag keeps the speed constant
        // between wall hits.
        linearDrag = body.drag;
        body.drag = 0;
        lastVelocity = posibleStartDirections.GetRandom();
        body.AddForce(lastVelocity);
        boss.VibrateOnNajaAttack();
        var particles = TrailParticles.GetComponentsInChildren<ParticleSystem>();
        foreach (var particleSystem in particles)
        {
            particleSystem.Play();
        }
    }

    public void EndRandomBounce()
    {
        // Expects StartRandomBounce to have run first, because idleSoundResult and linearDrag are
        // set there.
        transform.DOKill();
        body.velocity = Vector2.zero;
        body.drag = linearDrag;
        GetComponent<Collider2D>().sharedMaterial = null;
        enemyState = EnemyState.Idle;
        canDamagePlayer = false;
        // The next tick sends the piece back into FollowParent.
        isFollowingParent = true;
        idleSoundResult.ActingVariation.Stop();
        var particles = TrailParticles.GetComponentsInChildren<ParticleSystem>();
        foreach (var particleSystem in particles)
        {
            particleSystem.Stop();
        }
    }

    private void OnDestroy()
    {
        if (idleSoundResult != null)
            idleSoundResult.ActingVariation.Stop();
        enemy.enemyStats.OnHealthChanged -= OnHealthChanged;
    }

    public void SetFlyingLayer()
    {
        // SetFlyingLayer and SetGroundLayer each switch both the sorting layer and the physics
        // layer, and toggle the forced depth order.
        _dephOrder.forceOrderValue = true;
        _renderer.sortingLayerName = "UpperDefault";
        gameObject.layer = LayerMask.NameToLayer("FlyingEnemy");
    }
    public void SetGroundLayer()
    {
        _dephOrder.forceOrderValue = false;
        _renderer.sortingLayerName = "Default";
        gameObject.layer = LayerMask.NameToLayer("GroundEnemy");
    }

    public override void HealthDecreasedWhenHit(float newValue)
    {
        base.HealthDecreasedWhenHit(newValue);
        // At zero or less health, the piece stops acting and the boss is told it is destroyed.
        if (newValue <= 0)
        {
            isActive = false;
            boss.OnPieceDestroyed(this);
        }
    }
    public void StartChargeAttack()
    {
        // Caches the base speed, which the bounce branch also uses, and quadruples the nav speed
        // cap: a speed of 30 gives 120. EndChargeAttack restores the cap to the cached value.
        chargeSpeed = enemy.enemyStats.speed;
        enemy.navAgent.maxSpeed = chargeSpeed * 4;
    }
    public void EndChargeAttack()
    {
        enemy.navAgent.maxSpeed = chargeSpeed;
    }

    public void StartEmberEffect()
    {
        embers.Play();
    }

    public void NajaAttackVibration()
    {
        boss.VibrateOnNajaAttack();
    }
}
