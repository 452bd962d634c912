/*
 * Drives a flying enemy that either chases the hero or goes after items dropped in its room. After
 * StartTargetingPlayerAfterTime subscribes to the room's drop list, each change sets targetItem
 * from that list; MoveEnemy flies straight at the target while it is active and otherwise chases
 * the hero. Touching the target raises the PickItem trigger, and
 * PickItemCollisionedAndRemoveItFromRoom hides and stores the item. While anything is stored,
 * MoveEnemy wanders toward a new random point every 0.5 to 1 s. Death unsubscribes and drops every
 * stored item.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using System.Collections.Generic;
using System;

public class FlyingRepairGolemBehaviour : EnemyBehaviour
{
    [Header("Flying Repair Golem")]
    private ItemStack targetItem;

    public SpriteRenderer itemSprite;

    private List<ItemStack> stolenItems;
    private Vector2 myPos;
    private Vector3 moveDirection;
    private List<ItemStack> itemsDroppedInRoom;
    private Rigidbody2D body;

    /// <summary>
    /// Starts below zero so the first wandering call picks a point at once.
    /// </summary>
    private float patrolLapse = -1;
    private float movemmentForce = 100f;
    private float velocityPercent = 0.95f;

    private bool wasHit;

    public override void Init()
    {
        base.Init();
        stolenItems = new List<ItemStack>();
        body = GetComponent<Rigidbody2D>();
    }

    void Start()
    {
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        // A new delegate over the same method and instance compares equal, so this removes the
        // handler added in StartTargetingPlayerAfterTime.
        enemy.enemyRoom.OnDropListChanged -= new Action<List<ItemStack>>(OnItemDroppedInRoom);
        DropAllStolenItems();
        HeroStatistics.Instance.RegisterFlyingRepairGolemDeath();
    }

    public override void StartTargetingPlayerAfterTime(float time)
    {
        base.StartTargetingPlayerAfterTime(time);
        enemy.enemyRoom.OnDropListChanged += new Action<List<ItemStack>>(OnItemDroppedInRoom);


    }

    public override void CancelPlayerTargetingAfterTime()
    {
        base.CancelPlayerTargetingAfterTime();
        enemy.enemyRoom.OnDropListChanged -= new Action<List<ItemStack>>(OnItemDroppedInRoom);
    }

    public override void ChooseAndApplyAction()
    {
        if (canMove)
            MoveEnemy();
    }

    public override void MoveEnemy()
    {
    	// Any carried item switches from chasing to wandering; stolenItems is only emptied by
    	// DropAllStolenItems.
    	if(stolenItems.Count == 0)
    	{
	        if (targetItem != null && targetItem.isActiveAndEnabled)
	        {
	            ChaseItem();
	        }
	        else
	        if (canMove)
	        {
	            ChasePlayer();
	        }
    	}
    	else
    	{
            MoveRandomly();
    		if(patrolLapse > 0)
    		{
    			patrolLapse -= Time.deltaTime;
    		}
    		else
    		{
    			patrolLapse = UnityEngine.Random.Range(0.5f,1f);
    			ChooseRandomPoint();
    		}
    	}

    }

    public override void EnemyWasHit(float newHealthValue)
    {
        wasHit = true;
        base.EnemyWasHit(newHealthValue);
    }

    void MoveRandomly()
    {
        float wv = 0.85f;
        // Turns the current heading 15% toward moveDirection while keeping the speed constant.
        // Example: moving right with the target straight up gives (0.85, 0.15), about 10 degrees
        // of turn per call; from rest, the zero normalized velocity leaves just the target
        // heading.
        this.body.velocity = (this.body.velocity.normalized * wv + (1f - wv) * (Vector2)moveDirection.normalized).normalized * enemy.enemyStats.speed; ;
    }

    void ChooseRandomPoint()
    {
    	enemyState = EnemyState.RunningAway;
    	int tries = 0;
    	Vector2 randomDirection =  UnityEngine.Random.insideUnitCircle;
        // The int overload of Random.Range returns 40 to 89, and insideUnitCircle has length at
        // most 1, so candidates lie under 90 units away in x and y.
        Vector3 randomDestiny =  transform.position + new Vector3(randomDirection.x,randomDirection.y,transform.position.z) * UnityEngine.Random.Range(40,90);
	    // Up to six retries against the navigation map; if none is valid, the last candidate is
	    // used anyway.
	    while(!CheckIfDestinationPointIsReachable(randomDestiny) && tries < 6)
	    {
	    	tries++;
		    randomDirection =  UnityEngine.Random.insideUnitCircle;
	        randomDestiny = transform.position + new Vector3(randomDirection.x,randomDirection.y,transform.position.z) * UnityEngine.Random.Range(40,90);
    	}
    	
    	moveDirection = randomDestiny - transform.position;
    }
    
    bool CheckIfDestinationPointIsReachable(Vector3 point)
    {
    	return PolyNav2D.current.PointIsValid(point);
    }
    
    void ChasePlayer()
    {
        // HealthDecreasedWhenHit zeroes the velocity; at rest with wasHit set, the body is pointed
        // straight away from the hero. The blend below then recoils and turns back about 3 degrees
        // per call, since only 0.05 of each step points at the hero.
        if (wasHit)
        {
            var v = this.body.velocity;
            if (v.magnitude == 0)
            {
                var kek = UnityEngine.Random.insideUnitCircle;
                this.body.velocity = (Vector2)(-(heroMerchantTransform.position - transform.position));
                wasHit = false;
            }
        }
        
        enemyState = EnemyState.PursuingPlayer;
        myPos = new Vector2(transform.position.x, transform.position.y);
        moveDirection = heroMerchantTransform.position - transform.position;

        this.body.velocity = (this.body.velocity.normalized * velocityPercent + (1f - velocityPercent) * (Vector2)moveDirection.normalized).normalized * (enemy.enemyStats.speed * 1.6f);

    }

    void ChaseItem() {
        Vector2 pickPos = (Vector2)targetItem.transform.position;
        myPos = new Vector2(transform.position.x, transform.position.y);
        moveDirection = (Vector3)(pickPos - myPos);
        // Translate moves the transform directly at speed per second, independent of the body
        // velocity.
        transform.Translate(moveDirection.normalized * enemy.enemyStats.speed * Time.deltaTime);
    }

    //Chama quando o enemyRoom dispara a lista de itens que dropou
    public void OnItemDroppedInRoom(List<ItemStack> objectsInRoom)
    {
        if (enemy.enemyStats.isAlive)
        {
            targetItem = objectsInRoom.GetRandom();
            itemsDroppedInRoom = objectsInRoom;
        }
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("LevelBoundary"))
        {
            body.velocity = Vector2.zero;

            if (collision.contacts.Length > 0)
            {
                // moveDirection becomes the contact normal turned 90 degrees, so wandering slides
                // along the boundary; a normal of (1, 0) gives (0, 1).
                moveDirection.x = -collision.contacts[0].normal.y;
                moveDirection.y = collision.contacts[0].normal.x;
            }
        }
    }

    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Item") && targetItem != null)
        {
            if (targetItem.gameObject == collision.gameObject)
            {
                enemyAnimator.SetTrigger("PickItem");
            }
        }
    }

    /// <summary>
    /// Troca o sprite do enemyRender para o item pego e muda o status de active do GO do item.
    /// Adiciona o item a lista de itens roubados
    /// </summary>
    public void PickItemCollisionedAndRemoveItFromRoom()
    {
    	if (targetItem != null && targetItem.gameObject != null)
        {
            stolenItems.Add(targetItem);
            itemSprite.sprite = targetItem.itemImage.sprite;
            // The item is hidden and parented to the golem, so it travels with it until
            // DropAllStolenItems reactivates it.
            targetItem.gameObject.SetActive(false);
            targetItem.transform.parent = transform;

            ItemStack toRemove = targetItem;
            targetItem = null;
            enemy.enemyRoom.RemoveDropItem(toRemove);
        }
    }

    public void LateUpdate()
    {
    }

    public override void HealthDecreasedWhenHit(float newValue)
    {
        base.HealthDecreasedWhenHit(newValue);
        this.body.velocity = Vector3.zero;
    }

    public void DropAllStolenItems()
    {
        if (stolenItems.Count > 0)
        {
            foreach (var stolenItem in stolenItems)
            {
                if (stolenItem != null)
                {
                    stolenItem.gameObject.SetActive(true);
                    if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom)
                    {
                        // Each item is dropped from the golem's position, parented to the current
                        // dungeon room when one exists.
                        stolenItem.Drop((Vector2)transform.position, 30f, DungeonManager.Instance.currentDungeonRoom.transform);
                    }
                    else
                        stolenItem.Drop((Vector2)transform.position, 30f, null);
                }
            }

            stolenItems.Clear();
        }

        itemSprite.sprite = null;
    }

    public List<ItemStack> GetStolenItems()
    {
        return stolenItems;
    }
}
