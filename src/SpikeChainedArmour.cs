/*
 * Drives an enemy that either moves toward the hero or, once close and off cooldown, launches its
 * ball. Each frame ChooseAndApplyAction counts its timers down and calls MakeMove. MakeMove either
 * triggers the Launch animation and locks movement or sets a route through SetPlayerDestination.
 * ThrowBall, HideBall, ThrowBallComplete and BallPickedUp toggle the ball and the movement lock,
 * with BallPickedUp ending the attack and starting its cooldown. Separately, each drawing of the
 * chain's Bezier curve rebuilds a polygon collider around it, and OnDeath removes that
 * subscription.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DarkTonic.MasterAudio;

public class SpikeChainedArmour : EnemyBehaviour
{
    [Header("Spike chained armour")]
    public float baseTimeBetweenMoves;
    public float baseTimeBetweenAttacks;
    public float maxThrowBallDistance;
    public SpriteRenderer spikeChainedArmourSpriteRenderer;

    [Header("Ball object")]
    public SpikeChainedBall ball;
    public Transform ballStart;
    public LayerMask mask;

    public float baseTimeBetweenRouteUpdates = 0.5f;
    
    /// <summary>
    /// If the hero is closer than this, in world units, MakeMove attacks instead of pathing.
    /// </summary>
    public int distanceToAttack = 20;
    /// <summary>
    /// Bounds of the random wait before the next MakeMove.
    /// </summary>
    public float minTimeBetweenMovements;
    public float maxTimeBetweenMovements;

    private float timeUntilNextMove;
    private float timeUntilNextRouteUpdate;
    private float timeUntilNextAttack;

    /// <summary>
    /// isAttacking blocks new attacks until BallPickedUp.
    /// </summary>
    private bool isAttacking;
    /// <summary>
    /// _internalCanMove is this class's own movement lock, separate from the base canMove.
    /// </summary>
    private bool _internalCanMove;
    private bool moving;
    private bool facingSide;
    private bool facingUp;
    private PolygonCollider2D _chainCollider;

    private const string MOVING_BOOL_KEY = "Moving";
    private const string FACING_UP_BOOL_KEY = "FacingUp";
    private const string FACING_SIDE_BOOL_KEY = "FacingSide";
    
    private const string LAUNCH_TRIGG_KEY = "Launch";
    private const string RECOVER_TRIGG_KEY = "Recover";

    /// <summary>
    /// Each curve point is offset this far to both sides to form the chain collider.
    /// </summary>
    [SerializeField] private float chainRadious = 10f;
    

    private PlaySoundResult rollSound;
    public override void Init()
    {
        // Expects a BallChainContainer/Chain child that has a PolygonCollider2D and a Bezier; the
        // ball starts hidden.
        base.Init();

        isAttacking = false;
        _internalCanMove = true;
        timeUntilNextMove = 0f;
        timeUntilNextRouteUpdate = 0f;

        SetVencible();
        ball.gameObject.SetActive(false);
        
        Transform _chainContainer = transform.Find("BallChainContainer").Find("Chain");
        _chainCollider = _chainContainer.GetComponent<PolygonCollider2D>();
        Bezier chain = _chainContainer.GetComponent<Bezier>();
        chain.OnCurveDrawed += UpdateChainCollider;
    }

    /// <summary>
    /// Turns the drawn polyline into a closed outline for the chain collider. It needs at least two
    /// positions, because directions[0] is always read.
    /// </summary>
    private void UpdateChainCollider(List<Vector2> positions){
        List<Vector2> directions = new List<Vector2>();
        // directions[i] runs from point i to point i+1, so there is one fewer direction than
        // positions.
        for(int i = 0; i < positions.Count -1; i++){
            directions.Add(positions[i + 1] - positions[i]);
        }
        
        List<Vector2> top = new List<Vector2>();
        List<Vector2> bot = new List<Vector2>();

        for(int i = 0; i < positions.Count; i ++){
            // Point 0 uses its outgoing segment and every later point its incoming one; for 3
            // points the indexes are 0, 0, 1.
            int index = i;
            if(i != 0){
                index --;
            }
            Vector2 segmentDirection = directions[index];
            Vector2 normal = Extensions.Normal(segmentDirection);
            Vector2 normalNormalised = normal.normalized;
            Vector2 inverseNormalNormalised = new Vector2(- normalNormalised.x, - normalNormalised.y);
            //Draw Upside
            top.Add(positions[i] + normalNormalised * chainRadious);
            //Draw Downside
            bot.Add(positions[i] + inverseNormalNormalised * chainRadious);
        }
        //Start below the last point
        bot.Reverse();
        // Top side forward, then bottom side reversed, closes the loop: for (0,0),(10,0) the order
        // is top0, top1, bot1, bot0, each chainRadious off the line.
        List<Vector2> totalPoints = top.ToList();
        totalPoints.AddRange(bot);
        Vector2 worldPosition = new Vector2(transform.position.x, transform.position.y);
        // Points are made relative to the armour's world position before being assigned.
        totalPoints = totalPoints.Select(x => x - worldPosition).ToList();
        _chainCollider.points = totalPoints.ToArray();
    }

    public override void EnemyRoom_OnRoomEnter(){
        // On room entry an attack is allowed at once, and the first move waits a random interval.
        timeUntilNextAttack = 0f;
        timeUntilNextMove = Random.Range(minTimeBetweenMovements, maxTimeBetweenMovements);
        _internalCanMove = true;
        isAttacking = false;
        enemyAnimator.SetBool(MOVING_BOOL_KEY, true);
    }

    public override void OnPlayerLeaveRoom()
    {
        // Ends the ball's attack before the base handles the player leaving.
        ball.EndAttack();
        base.OnPlayerLeaveRoom();
    }

    public override void ChooseAndApplyAction()
    {

        // While the base canMove is off no timer runs, so the attack cooldown pauses too.
        if (!canMove)
        {
            return;
        }
        
        timeUntilNextMove -= Time.deltaTime;
        timeUntilNextRouteUpdate -= Time.deltaTime;
        timeUntilNextAttack -= Time.deltaTime;

        //Te sigue
        if (_internalCanMove && timeUntilNextMove <= 0 && timeUntilNextRouteUpdate <= 0)
        {
            MakeMove();
            timeUntilNextMove = Random.Range(minTimeBetweenMovements, maxTimeBetweenMovements);
        }
    }

    protected override void OnDeath()
    {
        HeroStatistics.Instance.RegisterSpikeChainDeath();
        Bezier chain = GetComponentInChildren<Bezier>();
        // Any exception here is swallowed, including a null chain, so the base death logic still
        // runs.
        try
        {
            chain.OnCurveDrawed -= UpdateChainCollider;
        }
        catch (System.Exception)
        {
        }
        base.OnDeath();
    }

    public override void HealthDecreasedWhenHit(float newValue)
    {
        base.HealthDecreasedWhenHit(newValue);
    }

    public void MakeMove(){
        // With distanceToAttack 20, a hero 15 units away attacks when no attack is running and the
        // cooldown is at or below 0; otherwise the armour paths to the player. Either way it turns
        // toward the hero.
        if(((heroMerchantTransform.position - transform.position).magnitude < distanceToAttack) && !isAttacking && timeUntilNextAttack <= 0f){
            isAttacking = true;
            
            StartAttack();

            moving = false;
        }
        else
        {
            SetPlayerDestination();
            moving = true;
        }
        LookToDirection(heroMerchantTransform.position);
    }

    private void StartAttack()
    {
        // Movement stays locked until ThrowBallComplete or BallPickedUp reopens it.
        _internalCanMove = false;
        enemyAnimator.SetTrigger(LAUNCH_TRIGG_KEY);
    }

    private void ThrowBall()
    {
        ball.gameObject.SetActive(true);

        // The ball is activated before its ThrowBall gets the hero as target.
        ball.ThrowBall(heroMerchantTransform);
        enemyAnimator.SetBool(MOVING_BOOL_KEY, false);
    }

    private void HideBall()
    {
        ball.gameObject.SetActive(false);

        // Hiding the ball also locks movement and stops the nav agent.
        _internalCanMove = false;
        enemy.navAgent.Stop();
    }

    public void ThrowBallComplete()
    {
        _internalCanMove = true;
    }

    public void BallPickedUp()
    {
        // Starts the attack cooldown, frees movement and restarts the walk animation.
        timeUntilNextAttack = baseTimeBetweenAttacks;
        isAttacking = false;
        _internalCanMove = true;

        enemyAnimator.SetBool(MOVING_BOOL_KEY, true);

        print("Ball picked up");
    }

    public void FinishMove()
    {
        timeUntilNextMove = Random.Range(minTimeBetweenMovements, maxTimeBetweenMovements);
    }

    private void LookToDirection(Vector2 newPosition)
    {
        // The dominant axis decides the facing. An offset of (-5,2) faces sideways, flipping the
        // sprite and mirroring ballStart on x, while (1,-4) faces down. A tie counts as vertical,
        // and a sideways pick keeps the previous facingUp.
        if (Mathf.Abs(newPosition.x - transform.position.x) > Mathf.Abs(newPosition.y - transform.position.y))
        {
            if (newPosition.x < transform.position.x)
            {

                spikeChainedArmourSpriteRenderer.flipX = true;
                ballStart.localScale = new Vector3(-1, 1, 1);
            }
            else
            {
                spikeChainedArmourSpriteRenderer.flipX = false;
                ballStart.localScale = new Vector3(1, 1, 1);
            }
            facingSide = true;
        }
        else
        {
            spikeChainedArmourSpriteRenderer.flipX = false;
            ballStart.localScale = new Vector3(1, 1, 1);
            if (newPosition.y < transform.position.y)
            {
                facingUp = false;
            }
            else
            {
                facingUp = true;
            }
            facingSide = false;
        }

        enemyAnimator.SetBool(FACING_UP_BOOL_KEY, facingUp);
        enemyAnimator.SetBool(FACING_SIDE_BOOL_KEY, facingSide);
    }

    public virtual void OnTriggerEnter2D(Collider2D other){
        // Deals this enemy's strength as normal damage on each Player-tagged trigger contact.
        if (other.CompareTag("Player")){
            HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
        }
    }

}
