/*
 * Drives a mini-boss that moves between timed attacks. Unless stunned, ChooseAndApplyAction counts
 * unscaled time and, once a random cooldown passes, starts a smash or, within melee range,
 * possibly a sword dash through animator triggers; the effects themselves sit in separate public
 * methods such as PushPlayerBack, WaveAttack and SwordAttack. Init and StartTargetingPlayer hook
 * hero events and the boss health bar. OnDeath unhooks the damage handler, unlocks an achievement
 * if perfectMiniBoss is still set, and destroys the detached wave object. DoWave tweens a ring
 * collider, a line and the particle radius outward.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using EvsaLin.Platforms;

public class GolemWarriorBehaviour : EnemyBehaviour
{
    public float rangeToMeleeAttack;
    public float cooldownAttackMin;
    public float cooldownAttackMax;
    
    [Header("Golem Warrior - Sword Attack")]
    public float dashAttackForce;

    [Header("Golem Warrior - Wave Attack")]
    public GameObject waveAttack;
    public GameObject waveAttackHelper;
    public Transform waveAttackPlaceholder;
    public float backPushForce;
    public float waveTime;
    public float torusSize;
    public float finalLenght;
    public int definition;
    public Ease waveAnimationEase;
    public PolygonCollider2D waveCircle;
    public List<ParticleSystem> waveEffects;

    private Rigidbody2D enemyRigidbody;

    private float cooldownTime;
    private float nextAttackTime;
    private float distanceToHero;
    private Vector2 directionToHero;
    private float tileSize;
    public LineRenderer waveLine;
    private bool perfectMiniBoss;

    [Header("Golem Warrior")]
    [Range(0f, 1f)]
    public float ratioFirstSecondAttack = 0.5f;

    private void OnHeroDamaged(float damage, Enemy enemy)
    {
        HeroMerchant.OnDealedDamage -= OnHeroDamaged;
        perfectMiniBoss = false;
    }

    void OnHeroDie()
    {
        HeroMerchant.OnDie -= OnHeroDie;
        HUDManager.Instance.DisableBossHealthBar();
    }

    void OnDestroy()
    {
        GUIManager.Instance.HideDungeonWelcomeScrollOnBossDeath(0);
        HUDManager.Instance.DisableBossHealthBarAndName();
    }

    public override void Init()
    {
        base.Init();
        // The first attack comes after 2 s of unscaled time.
        nextAttackTime = 2f;
        canMove = true;
        enemyRigidbody = GetComponent<Rigidbody2D>();
        tileSize = Constants.GetFloat("tileSize");
        enemy.IsMiniBoss = true;

        perfectMiniBoss = true;
        // perfectMiniBoss stays true only until the first HeroMerchant.OnDealedDamage event, whose
        // handler also unsubscribes itself.
        HeroMerchant.OnDealedDamage += OnHeroDamaged;
        HeroMerchant.OnDie += OnHeroDie;
    }

    public override void StartTargetingPlayer()
    {
        base.StartTargetingPlayer();
        enemy.enemyStats.OnHealthChanged += UpdateBossHealthBar;
        HUDManager.Instance.SetMaxBossHealth(enemy.enemyStats.maxHealth);
        HUDManager.Instance.EnableBossHealthBar();
        HUDManager.Instance.SetBossHealth(enemy.enemyStats.CurrentHealth);
        GUIManager.Instance.ShowDungeonWelcomeScroll(DungeonManager.Instance.culture, 2);
    }

    //Atualiza a vida do boss na barra de UI
    public void UpdateBossHealthBar(float currentHealth)
    {
        HUDManager.Instance.SetBossHealth(currentHealth);
    }

    public override void ChooseAndApplyAction()
    {
        // Unscaled time keeps the attack clock running at the same rate whatever the time scale.
        cooldownTime += Time.unscaledDeltaTime;
        if (enemy.enemyBehaviour.enemyState != EnemyState.Stunned)
        {
            if (cooldownTime > nextAttackTime)
            {
                distanceToHero = Vector2.Distance(transform.position, heroMerchantTransform.position);
                // Within melee range, the smash is chosen when Random.value ≤
                // ratioFirstSecondAttack, e.g. half the time at 0.5; out of range, it is always
                // the smash.
                if (distanceToHero <= rangeToMeleeAttack)
                {
                    cooldownTime = 0;
                    nextAttackTime = Random.Range(cooldownAttackMin, cooldownAttackMax);
                    if (Random.value <= ratioFirstSecondAttack)
                        DoFirstAttack();
                    else
                        DoSecondAttack();
                }
                else
                {
                    cooldownTime = 0;
                    nextAttackTime = Random.Range(cooldownAttackMin, cooldownAttackMax);
                    DoFirstAttack();
                }
            }
            else
            {
                LookToPosition();

                // distanceToHero is only refreshed when an attack fires, so this uses the distance
                // from the last attack; it starts at 0, so before the first attack the golem moves
                // only if stoppingDistance is below zero.
                if (canMove == true && distanceToHero > enemy.navAgent.stoppingDistance)
                {
                    MoveEnemy();
                }
                else
                {
                    if (enemy && enemy.navAgent)
                        enemy.navAgent.Stop();
                }

            }
        }
    }

    public override void MoveEnemy()
    {
        base.MoveEnemy();
    }

    public void EndAttack()
    {
        // Resetting both triggers keeps one that was set but not consumed from starting another
        // attack later.
        enemyAnimator.ResetTrigger("SmashAttack");
        enemyAnimator.ResetTrigger("SwordAttack");
    }

    public void EndSwordAttack()
    {
        enemyAnimator.SetTrigger("FinishSwordAttack");
        EndAttack();
    }

    private void DoFirstAttack()
    {
        enemyAnimator.SetTrigger("SmashAttack");
        AttackPlayer();
    }

    public void PushPlayerBack()
    {
        //empurrando para trás
        if (Vector3.Distance(transform.position, heroMerchantTransform.position) <= tileSize * 2.5f)
        {
            HeroMerchant.Instance.heroMerchantController.AddForce((Vector2)((heroMerchantTransform.position - transform.position).normalized * backPushForce));
        }
    }

    public void WaveAttack()
    {
        // Detaching leaves the wave where it was placed while the golem moves, which is why
        // OnDeath destroys it separately.
        waveAttack.transform.SetParent(null);
        waveAttack.transform.position = waveAttackPlaceholder.position;
        DoWave();
    }

    private void DoSecondAttack()
    {
        enemyAnimator.SetTrigger("SwordAttack");
        AttackPlayer();
        // The direction is stored here, so the later SwordAttack impulse goes toward where the
        // hero was when the attack began.
        directionToHero = heroMerchantTransform.position - transform.position;
    }

    public void SwordAttack()
    {
        enemyRigidbody.AddForce(directionToHero.normalized * dashAttackForce, ForceMode2D.Impulse);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, tileSize * 2.5f);
    }

    protected override void OnDeath()
    {
        HeroMerchant.OnDealedDamage -= OnHeroDamaged;
        if (perfectMiniBoss)
        {
            Platform.Achievements.UnlockAchievement("GOLEM_WARRIOR_PERFECT");
        }
        HeroStatistics.Instance.RegisterGolemWarriorDeath();

        if(waveAttack != null)
        {
            Destroy(waveAttack);
        }

        HUDManager.Instance.DisableBossHealthBar();

        base.OnDeath();
    }


  
    public void DoWave()
    {
        if (enemy.enemyStats.isAlive)
        {
            foreach(var ps in waveEffects)
            {
                // ShapeModule is a struct that writes through to its particle system, so setting
                // radius on these copies resizes the live emitters; each effect restarts from
                // radius 1.
                var vfxShape = ps.shape;
                ps.Stop();
                vfxShape.radius = 1;
                ps.Stop();
                ps.Play();
            }
            float currentRadius = 1;

            var shape = waveAttack.GetComponent<ParticleSystem>().shape;
            var shape2 = waveAttackHelper.GetComponent<ParticleSystem>().shape;

            // The radius tweens from 1 to finalLenght − torusSize / 2 on scaled time, so the
            // band's outer edge ends exactly at finalLenght; e.g. finalLenght 50 and torusSize 4
            // end with a band from 46 to 50.
            DOTween.To(() => currentRadius, (value) => currentRadius = value, finalLenght - torusSize * 0.5f, waveTime).SetEase(waveAnimationEase).SetUpdate(false).OnUpdate(() =>
                {
                    var points = new List<Vector2>();
                    var innerPoints = new List<Vector2>();
                    var angle = 0f;
                    var dif = 360 / definition;

                    shape.radius = currentRadius;
                    shape2.radius = currentRadius;

                    for (var i = 0; i < definition; i++)
                    {
                        innerPoints.Add((Vector2)(Extensions.GetVectorFromAngle(angle) * (currentRadius - torusSize * 0.5f)));
                        // Outer points are inserted at the front, so they run in reverse. After
                        // each ring is closed and the outer one is appended, the single outline
                        // goes around the inner edge one way and back around the outer edge the
                        // other, so waveCircle covers only the band.
                        points.Insert(0, (Vector2)(Extensions.GetVectorFromAngle(angle) * (currentRadius + torusSize * 0.5f)));
                        angle += dif;
                    }

                    innerPoints.Add(innerPoints[0]);
                    points.Add(points[0]);

                    innerPoints.AddRange(points);

                    waveCircle.points = innerPoints.ToArray();
                    waveLine.positionCount = points.Count;
                    waveLine.SetPositions(ToVector3Array(points));
                    foreach (var ps in waveEffects)
                    {
                        var vfxShape = ps.shape;
                        vfxShape.radius = currentRadius;
                    }

                }).OnComplete(() =>
                {
                    // Clearing the points removes the collider shape once the wave finishes, and
                    // the effects stop and return to radius 1.
                    waveCircle.points = null;
                    foreach (var ps in waveEffects)
                    {
                        var vfxShape = ps.shape;
                        ps.Stop();
                        vfxShape.radius = 1;
                    }
                });
        }
    }

    Vector3[] ToVector3Array(List<Vector2> input)
    {
        var toReturn = new List<Vector3>();
        foreach(var vector in input)
        {
            toReturn.Add((Vector3)vector);
        }

        return toReturn.ToArray();
    }

    public void DoAttackVibrationFromAnimation()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("golemWarriorAttacksVibrationIntensity"), Constants.GetFloat("golemWarriorAttacksVibrationDuration"));
    }
}
