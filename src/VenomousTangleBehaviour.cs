/*
 * Enemy that wanders in short random hops and whips the hero when the hero is within attackRadius.
 * An attack opens a hit window (_canHit) and closes the attack gate (_canAttack) for a random 2.5
 * to 3 s cooldown held in a DOTween delayed call. The animation event OnAttackEndedAnimationEvent
 * closes the window, so AttackHit only passes hits through during the swing. Otherwise MoveEnemy
 * picks a random reachable destination once per second.
 */
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class VenomousTangleBehaviour : EnemyBehaviour
{
    [Header("Venomous Tangle")]
    public Effect venomousEffect;
    public Renderer enemyRenderer;
    public Renderer tentacleRenderer;
    public float attackRadius = 60;
    bool _canHit;
    bool _canAttack = true;
    Tween _attackCooldownTween;

    /// <summary>
    /// Seconds until the next random destination. Starting at -1 makes the first MoveEnemy call
    /// pick one at once.
    /// </summary>
    float patrolLapse = -1;
    Vector3 destinyPosition;


    public override void PlayDeathSound()
    {
    }

    void TentacleOver()
    {
        tentacleRenderer.sortingLayerName = "UpperDefault";
        tentacleRenderer.sortingOrder = 0;
    }

    void TentacleUnder()
    {
        tentacleRenderer.sortingLayerName = enemyRenderer.sortingLayerName;
        // Same layer as the body, one order lower, so the tentacle is drawn behind it.
        tentacleRenderer.sortingOrder = enemyRenderer.sortingOrder - 1;
    }

    public override void Init()
    {
        base.Init();
    }

    public override void ChooseAndApplyAction()
    {
        if (Vector2.Distance(transform.position, heroMerchantTransform.position) <= attackRadius && _canAttack)
        {
            LookToPosition();
            StopEnemy();
            AttackPlayer();

            _canHit = true;
            _canAttack = false;

            // Any earlier cooldown is killed first so that it cannot re-enable attacking early.
            if (_attackCooldownTween != null)      
               _attackCooldownTween.Kill();

            // The final true makes the delayed call ignore Time.timeScale, so the cooldown runs in
            // real time.
            _attackCooldownTween = DOVirtual.DelayedCall(Random.Range(2.5f, 3f), () => { _canAttack = true; }, true);
        }
        else if (canMove)
        {
            MoveEnemy();
            LookToDestination();
        }
    }

    public override void AttackHit(GameObject other)
    {
        if (_canHit)
            base.AttackHit(other);
    }

    private void OnAttackEndedAnimationEvent()
    {
        _canHit = false;
    }

    public override void MoveEnemy()
    {
        if (!canMove)      
            return;

        if (patrolLapse > 0)
            patrolLapse -= Time.deltaTime;
        else
        {
            // With int arguments Random.Range excludes the maximum, so the lapse is always 1
            // second.
            patrolLapse = Random.Range(1, 2);
            MoveRandomly();
        }
    }

    void LookToDestination()
    {
        float xDistance = HeroMerchant.Instance.heroMerchantController.transform.position.x - transform.position.x;
        float yDistance = HeroMerchant.Instance.heroMerchantController.transform.position.y - transform.position.y;

        // Only the dominant axis is sent to the animator, and ties go to x. For example, a hero
        // offset of (30, -50) sets DistanceY to -50 and DistanceX to 0.
        if (Mathf.Abs(xDistance) >= Mathf.Abs(yDistance))
        {
            enemyAnimator.SetFloat("DistanceX", xDistance);
            enemyAnimator.SetFloat("DistanceY", 0f);
        }
        else
        {
            enemyAnimator.SetFloat("DistanceY", yDistance);
            enemyAnimator.SetFloat("DistanceX", 0f);
        }
    }

    void MoveRandomly()
    {
        int counter = 0;
        Vector3 randomVector = Random.insideUnitCircle;
        // The offset is a point in the unit circle scaled by a whole number from 40 to 89.
        Vector3 destination = transform.position + new Vector3(randomVector.x, randomVector.y, transform.position.z) * Random.Range(40, 90);

        // At most 6 retries. If every candidate is invalid, the last one is still sent to the nav
        // agent.
        while (!CheckIfDestinationPointIsReachable(destination) && counter < 6)
        {
            counter++;
            randomVector = Random.insideUnitCircle;
            destination = transform.position + new Vector3(randomVector.x, randomVector.y, transform.position.z) * Random.Range(40, 90);
        }

        enemy.navAgent.SetDestination(destination);
    }

    bool CheckIfDestinationPointIsReachable(Vector3 point)
    {
        return PolyNav2D.current.PointIsValid(point);       
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        HeroStatistics.Instance.RegisterVenomousTangleDeath();
    }

    public void PlayWhipAttackSound()
    {
        MasterAudio.PlaySound("forest_dungeon_venomoustangle_whip");
    }
}
