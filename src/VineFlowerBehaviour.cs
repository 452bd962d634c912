/*
 * Runs an enemy flower that appears at a random unobstructed spot in its room and, on a timer,
 * sends out pooled vine tangles as its children. Vines report back through AttackHit, StealItem
 * and VineHidden, and the flower keeps at most one stolen item as a child. The stolen item is
 * dropped when the flower dies or is disabled, and it is destroyed when the player leaves the
 * room. Confusion pauses the attack timer and is passed on to every child vine.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using DarkTonic.MasterAudio;

public class VineFlowerBehaviour : EnemyBehaviour
{
    [Header("Vine")]
    public GameObject vinePrefab;

	public float itemDamagePeriod = 1.0f;
	
    public float objectOffset;

    private string vinePooledName {
        // Flowers with the same enemy name share one pool of this prefab.
        get { return enemy.name + "_" + vinePrefab.name; }
    }
	
    public float baseTimeBetweenAttacks;
    public float randomAttackTimeOffset;
    public float firstAttackWaitTime;

    private const string ATTACK_KEY = "Attack";
    private const string FINISH_ATTACK_KEY = "FinishAttack";

    private Rect bounds;
    private float timeUntilNextAttack;
    private ItemStack stolenItem;
    private Animator animator;
    private bool confused;

    public override void Init()
    {
        base.Init();
        AppearInRandomPosition();
        // Pre-fills the vine pool with three objects.
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(vinePooledName, vinePrefab, 3);
        animator = GetComponent<Animator>();
    }

    public override void StartTargetingPlayer()
    {
        base.StartTargetingPlayer();
        timeUntilNextAttack = firstAttackWaitTime;
        // The first wait is base plus Random.value (0 to 1) times the offset; for example, 3 + 0.5
        // × 2 = 4 s.
        timeUntilNextAttack = baseTimeBetweenAttacks + Random.value * randomAttackTimeOffset;
    }

    public void OnDisable()
    {
        print("VINE FLOWER ON DISABLE");
        Vector2 pos = transform.position;
        DungeonRoom room = GetComponentInParent<DungeonRoom>();
        // Drops the item at the flower's position under its room, or under no parent if there is
        // none, then clears the reference so a second call does nothing.
        if (stolenItem != null)
        {
            print(stolenItem.master.name);
            stolenItem.Drop(pos, 30, room ? room.transform : null);
            stolenItem = null;
        }
    }

    public override void EnemyRoom_OnRoomEnter()
    {
        AppearInRandomPosition();
        base.EnemyRoom_OnRoomEnter();
    }

    public override void OnPlayerLeaveRoom()
    {
        base.OnPlayerLeaveRoom();
        if (stolenItem)
        {
            Destroy(stolenItem.gameObject);
        }

        var vineTangles = GetComponentsInChildren<VineTangleBehaviour>();
        foreach (var vine in vineTangles)
        {
            vine.Disable();
        }
    }

    public override void ChooseAndApplyAction()
    {
        // While confused the countdown freezes rather than resets, so attacks resume where the
        // timer stopped.
        if (!confused)
        {
            timeUntilNextAttack -= Time.deltaTime;
            if (timeUntilNextAttack <= 0)
            {
                Attack();
                timeUntilNextAttack = baseTimeBetweenAttacks + Random.value * randomAttackTimeOffset;
            }
        }
    }
	
    public void AttackHit(GameObject other, bool venomous)
    {
        if (other.CompareTag("Player"))
        {
            // Damage needs a living flower, while the venom effect needs only a living player and
            // an assigned effect.
            if (enemy.enemyStats.isAlive)
            {
                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
            }

            if (venomous && !HeroMerchant.Instance.heroMerchantStats.isDead)
            {
                if (effectOnAttack)
                {
                    MoonlighterEffect.Create(effectOnAttack, HeroMerchant.Instance.gameObject, enemy.enemyStats);
                }
            }
        }
    }

    private void Attack()
    {
        if (enemy.enemyStats.isAlive)
        {
            GameObject vine = DungeonManager.Instance.poolManager.GetObject(vinePooledName, true);
            // Parenting to the flower lets the GetComponentsInChildren loops reach active vines on
            // leave, death and confusion.
            vine.transform.SetParent(transform);
            vine.transform.position = transform.position;

            vine.GetComponent<VineTangleBehaviour>().parentVine = this;

            animator.SetTrigger(ATTACK_KEY);
        }
    }
    private void AppearInRandomPosition()
    {
        bounds = enemy.enemyRoom.GetRoomBounds();
        Vector2 pos;
        pos = new Vector2();
        LayerMask mask = (1 << LayerMask.NameToLayer("RisenObstacle") | 1 << LayerMask.NameToLayer("SunkenObstacle") | 1 << LayerMask.NameToLayer("LevelBoundary"));

        bool validLocation = false;
        // Keeps sampling points in the room bounds until a 9 × 9 box at that point touches nothing
        // on the obstacle or boundary layers.
        while (!validLocation)
        {
            pos.x = Random.Range(bounds.xMin, bounds.xMax);
            pos.y = Random.Range(bounds.yMin, bounds.yMax);
			if(Physics2D.BoxCast(pos, Vector2.one*9f, 0f, Vector2.zero, 0f, mask).collider==null)
				validLocation = true;
        }

        if (bounds.height == 0)
        {
            bounds = enemy.enemyRoom.GetRoomBounds();
        }
        // Keeps an objectOffset margin from the room edges; for example, bounds 0 to 100 with
        // offset 10 limit x to the range 10 to 90.
        pos.x = Mathf.Clamp(pos.x, bounds.xMin + objectOffset, bounds.xMax - objectOffset);
        pos.y = Mathf.Clamp(pos.y, bounds.yMin + objectOffset, bounds.yMax - objectOffset);
        this.transform.position = pos;
    }

    public void StealItem(ItemStack item)
    {
        MasterAudio.PlaySound("gui_selector_pick");
        // Holding a new item destroys any item already held, so at most one is kept.
        if (stolenItem)
        {
            Destroy(stolenItem.gameObject);
        }
        stolenItem = item;
        // The item keeps its world position but now moves with the flower.
        item.transform.SetParent(transform, true);
    }

    public void VineHidden()
    {
        animator.SetTrigger(FINISH_ATTACK_KEY);
    }

    protected override void OnDeath()
    {
        // Vines are switched off before the base death handling runs.
        var vineTangles = GetComponentsInChildren<VineTangleBehaviour>();
        foreach (var vine in vineTangles)
        {
            vine.Disable();
        }
        base.OnDeath();
        HeroStatistics.Instance.RegisterVineFlowerDeath();

        // Called directly so a dying flower drops its stolen item at once; the reference is then
        // cleared, so a later disable does not drop it again.
        OnDisable();
    }

    public override bool CanGetConfused()
    {
        return true;
    }

    public override void OnAppliedConfusedEffect()
    {
        print("CONFUSSION");
        base.OnAppliedConfusedEffect();
        // This flag stops the attack countdown in ChooseAndApplyAction until the confusion is
        // cancelled.
        confused = true;
        var vineTangles = GetComponentsInChildren<VineTangleBehaviour>();
        foreach (var v in vineTangles)
        {
            v.Confussion();
        }
    }

    public override void OnCancelConfusedEffect()
    {
        print("STOP CONFUSSION");
        base.OnCancelConfusedEffect();
        confused = false;
        var vineTangles = GetComponentsInChildren<VineTangleBehaviour>();
        foreach (var v in vineTangles)
        {
            v.EndConfussion();
        }
    }
}
