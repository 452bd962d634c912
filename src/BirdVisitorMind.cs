/*
 * Drives a bird that wanders the shop. On Awake it starts at the shop exit, blocks the cash and
 * quest triggers, stops visitor spawning and tells every non-Thief agent that it has entered. It
 * then hops between random interest points, chaining DOTween moves with random pauses. Each
 * FixedUpdate it shows or hides a catch hint based on the hero's distance, and sends close or far
 * messages to agents as they cross visitorJumpRadius. Touching it while an equipped ability is in
 * use starts a fight. Both that path and a shop close end in ExitShop, which frees the visitors,
 * unblocks the triggers and flies the bird to the door before destroying it.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Moonlighter.DLC.Shop;
using Moonlighter.DLC.Shop.Agents;
using EvsaLin.Utils;

public class BirdVisitorMind : MonoBehaviour
{
    #region Inspector

    [SerializeField] private float moveSpeed = 100f;
    [SerializeField] private float minWait = 1f;
    [SerializeField] private float maxWait = 3f;
    [SerializeField] private Ease ease = Ease.InOutQuad;
    [SerializeField] private float visitorJumpRadius = 50f;

    #endregion

    #region Private

    /// <summary>
    /// Static, so it is shared by every instance, and each Awake overwrites it with the shop's
    /// current interest points.
    /// </summary>
    static List<TargetPoint> _interestingPoints;
    /// <summary>
    /// Maps each agent to whether it was last told the bird is close, so a crossing of
    /// visitorJumpRadius sends exactly one message rather than one per frame.
    /// </summary>
    Dictionary<Agent, bool> _advisingAgents = new Dictionary<Agent, bool>();
    Animator _animator;
    ParticleSystem _caughtParticles;
    public GameObject caughtParticles;
    public SpriteRenderer birdArt;
    /// <summary>
    /// Set by StartFight and ExitShop. It ends the wander loop and ignores further trigger
    /// contacts.
    /// </summary>
    bool _caught;
    Tween _currentMovement;
    /// <summary>
    /// Becomes true when FixedUpdate sees the shop closed or when the exit flight completes. The
    /// door condition and FixedUpdate both read it.
    /// </summary>
    bool _leaving;
    /// <summary>
    /// Once set by a fight, it keeps the catch hint hidden for the rest of this bird's life.
    /// </summary>
    bool _wasCaught;

    #endregion

    private void Awake()
    {
        _wasCaught = false;

        _animator = GetComponent<Animator>();

        // The bird appears at the exit point, and EnteredShop then sends it to its first interest
        // point from there.
        transform.position = ShopManager.Instance.references.shopExit.position;

		// Create particle
		var particlesGO = Instantiate(caughtParticles, transform);
		particlesGO.transform.Reset();
		_caughtParticles = particlesGO.GetComponent<ParticleSystem>();

        // Init points
        _interestingPoints = ShopManager.Instance.references.interestPoints.ToList();

        EnteredShop();

        // Both subscriptions are removed again in ExitShop and Unload, so neither handler outlives
        // the destroyed object.
        ShopManager.OnShopClose += ExitShop;
		GameManager.Instance.OnExitToMainMenu += Unload;
	}

    void EnteredShop()
    {
        // Force the door open until the visitor leaves
        var door = ShopManager.Instance.references.shopEntranceDoor.GetComponent<ShopEntranceDoor>();

        // The door stays open for as long as _leaving is false.
        door.OpenDoorUntilCondition(() => _leaving, 1f);

        ShopManager.Instance.references.shopCash.GetComponent<ActionTrigger>().BlockInteraction();
        ShopManager.Instance.references.shopQuest.GetComponent<ActionTrigger>().BlockInteraction();

        var agentSys = FindObjectOfType<AgentSystem>();

        // Snapshot of the agents present at entry, all starting as far. Agents that appear later
        // are neither frozen nor told about proximity.
        _advisingAgents = agentSys.Agents().ToDictionary(x => x, x => false);

        // Spawning is switched back on only in StartFight's delayed callback.
        ShopManager.Instance.visitorGenerator.DisableSpawn();
        FreezeVisitors();

        SetNextPoint();
    }

    private void FixedUpdate()
    {
        if (_leaving)
            return;

        // Setting _leaving first keeps later FixedUpdates from calling ExitShop again.
        if (ShopManager.Instance.IsShopClosed)
        {
            _leaving = true;
            ExitShop();
            return;
        }

        // Show/Hide "Caught" HUD
        if (Vector2.Distance(HeroMerchant.Instance.transform.position, transform.position) <= CaughtHUDDistanceToShow &&
            !_wasCaught)
            ShowCaughtHUD();
        else CaughtHUD.SetActive(false);

        // Iterates a copy because the callback writes back into _advisingAgents, which would break
        // enumeration of the live dictionary. For example, with radius 50, an agent at distance 40
        // flagged false gets BirdCloseMessage and is flagged true; at 60 it gets BirdFarMessage
        // and is flagged false.
        _advisingAgents.ToDictionary(x => x.Key, x => x.Value).ForEach((key, value) =>
        {
            if (key != null)
            {
                float distance = Vector2.Distance(transform.position, key.transform.position);

                if (distance < visitorJumpRadius)
                {
                    if (!value)
                    {
                        key.SendAgentMessage(new BirdCloseMessage() { position = transform.position });
                        _advisingAgents[key] = true;
                    }
                }
                else
                {
                    if (value)
                    {
                        key.SendAgentMessage(new BirdFarMessage() { position = transform.position });
                        _advisingAgents[key] = false;
                    }
                }
            }
        });
    }

    #region Movement

    void FreezeVisitors()
    {
        _advisingAgents.ForEach((agent, v) =>
        {
            // Thief agents get no enter or exit messages, but FixedUpdate still sends them close
            // and far messages.
            if (!(agent is Thief))
            {
                // The message carries lambdas, so the agent reads the bird's live position and
                // closeness instead of a value fixed at entry.
                agent.SendAgentMessage(new BirdEnteredShopMessage()
                {
                    GetBirdPosition = () => transform.position,
                    GetBirdClose = () => Vector2.Distance(transform.position, agent.transform.position) < visitorJumpRadius
                });
            }
        });
    }

    void FreeVisitors()
    {
        _advisingAgents.ForEach((agent, v) =>
        {
            if (!(agent is Thief))
            {
                agent.SendAgentMessage(new BirdExitedShopMessage());
            }
        });
    }

    void MoveToTargetPoint(TargetPoint point)
    {
        // The delayed call below is never killed, so this guard is what actually stops the wander
        // loop after a catch or an exit.
        if (_caught)
            return;

        MoveTo(point.transform.position, () =>
        {
            // Waits a random float in [minWait, maxWait] and then picks a new point other than the
            // one just reached.
            DOVirtual.DelayedCall(
                Random.Range(minWait, maxWait),
                () => SetNextPoint(point)
            );
        });
    }

    void MoveTo(Vector3 target, System.Action onComplete = null)
    {
        float distance = Vector2.Distance(transform.position, target);
        // For example, 300 units at moveSpeed 100 gives 3 s, and the scheduled animation changes
        // then fire at 0.3 s, 0.6 s and 2.7 s.
        float duration = distance / moveSpeed;

        // A target to the right (negative x difference) leaves the art unflipped, and any other
        // target flips it.
        if ((transform.position - target).x < 0)
            birdArt.flipX = false;
        else birdArt.flipX = true;

        StartFly();
        DOVirtual.DelayedCall(duration * 0.1f, () => FlySlowly());
        DOVirtual.DelayedCall(duration * 0.2f, () => Fly());
        DOVirtual.DelayedCall(duration * 0.9f, () => Land());

        // Stored so StartFight and ExitShop can kill it. SetUpdate(false) makes it follow scaled
        // time.
        _currentMovement = transform.DOMove(target, duration)
            .SetUpdate(false)
            .SetEase(ease)
            .OnComplete(() =>
            {
                Idle();
                onComplete?.Invoke();
            });
    }

    void SetNextPoint(TargetPoint lastVisitedPoint = null)
    {
        // A null argument on the first call leaves every point eligible.
        var possiblePoints = _interestingPoints.Where(x => x != lastVisitedPoint);
        var newPoint = possiblePoints.GetRandom(null);

        MoveToTargetPoint(newPoint);
    }

    #region Animation

    void StartFly()
    {
        ChangeAnimation(5);
    }

    void FlySlowly()
    {
        ChangeAnimation(6);
    }

    void Fly()
    {
        ChangeAnimation(7);
    }

    void Land()
    {
        ChangeAnimation(8);
    }

    void Idle()
    {
        // The integer Range excludes its upper bound, so this picks 0, 1 or 2.
        ChangeAnimation(Random.Range(0, 3));
    }

    void ChangeAnimation(int i)
    {
        // The integer is set before the trigger so the transition fired by "change" sees the new
        // state.
        _animator.SetInteger("state", i);
        _animator.SetTrigger("change");
    }

    public virtual void OnAnimationEnded()
    {
    }

    #endregion

    #endregion

    #region Fight

    void StartFight()
    {
        // Stopping the tween leaves the bird where it was touched, and the hero is then teleported
        // onto that spot.
        if (_currentMovement != null)
            _currentMovement.Kill();

        _currentMovement = null;

        _caught = true;

        _caughtParticles.Play();
        _wasCaught = true;
        CaughtHUD.SetActive(false);

        var merchantController = HeroMerchant.Instance.heroMerchantController;
        merchantController.ForbidMovement();
        merchantController.StopMovement();
        merchantController.TeleportTo(transform.position);

        GUIManager.Instance.PreventPanelChange();

        // After 2 s, control is restored, spawning resumes at the save slot's shop level, and the
        // bird flies out.
        DOVirtual.DelayedCall(2f, () =>
        {
            FreeWill();

            // After the bird thief has been thwarted, "The Will" control will be returned and the shop spawns visitors again.
            int shopLevel = GameManager.Instance
                .currentGameSlot
                .townboardSaveInfo
                .GetShopLevel();

            ShopManager.Instance.visitorGenerator.EnableSpawn(shopLevel);

            ExitShop();
        });

        // Adds the sound component if it is missing, then starts the fight sound that FreeWill
        // stops.
        if (gameObject) gameObject.GetOrAddComponent<SoundsThief>().PlayFight();
    }

    void ExitShop()
    {
        // ExitShop can be reached from this event, from FixedUpdate or from StartFight, so the
        // handler is removed first to avoid a second run from the event.
        ShopManager.OnShopClose -= ExitShop;

        // Ends the wander loop so only the exit flight moves the bird.
        _caught = true;
        // Only the wander tween is killed here; MoveTo below replaces _currentMovement with the
        // exit flight.
        if (_currentMovement != null)
            _currentMovement.Kill();

        FreeVisitors();

		ShopManager.Instance.references.shopCash.GetComponent<ActionTrigger>().UnblockInteraction();
        ShopManager.Instance.references.shopQuest.GetComponent<ActionTrigger>().UnblockInteraction();

		MoveTo(ShopManager.Instance.references.shopEntranceDoor.transform.position, () =>
		{
			// Setting this lets the door condition release and stops FixedUpdate before the object
			// is destroyed.
			_leaving = true;
			GameManager.Instance.OnExitToMainMenu -= Unload;
			Destroy(gameObject);
		});
    }

    void FreeWill()
    {
        GUIManager.Instance.AllowPanelChange();

        var merchantController = HeroMerchant.Instance.heroMerchantController;
        merchantController.AllowMovement();

        if (_caughtParticles) _caughtParticles.Stop();

        if (gameObject) gameObject.GetOrAddComponent<SoundsThief>().StopFight();
    }

    #endregion

    #region Collision

    /// <summary>
    /// Contacts are ignored once _caught is set, so a fight can start at most once.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (_caught)
            return;

        if (collision.CompareTag("Player") ||
            collision.CompareTag("ActionArea"))
        {
            // A fight starts only if one of the two ability slots is in use at the moment of
            // contact.
            if (HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Ability1).Ability.isInUse ||
                HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Ability2).Ability.isInUse)
            {
                StartFight();
            }
        }
    }

    #endregion

    /// <summary>
    /// Runs when leaving to the main menu and removes both subscriptions before destroying the
    /// bird.
    /// </summary>
    void Unload()
    {
        ShopManager.OnShopClose -= ExitShop;
        GameManager.Instance.OnExitToMainMenu -= Unload;
        Destroy(gameObject);
    }

    #region Catch HUD

    [SerializeField] GameObject CaughtHUD;
    [SerializeField] float CaughtHUDDistanceToShow;

    void ShowCaughtHUD()
    {
        // FixedUpdate calls this every frame while the hero is near, so a hint that is already
        // bobbing is left alone.
        if (CaughtHUD.activeSelf && DOTween.IsTweening(CaughtHUD.transform))
            return;

        CaughtHUD.gameObject.SetActive(true);

        // Resetting the local position before the tween starts keeps repeated showings from
        // drifting.
        CaughtHUD.transform.localPosition = Vector3.zero;

        // Starts one infinite bobbing tween when the hint appears, replacing any earlier one.
        CaughtHUD.transform.DOKill();
        // Yoyo with -1 loops bobs between 0 and 10 local Y every 0.15 s until killed.
        CaughtHUD.transform.DOLocalMoveY(10, 0.15f).SetLoops(-1, LoopType.Yoyo);                            // Move Sprite
        var meshRenderer = CaughtHUD.GetComponentInChildren<MeshRenderer>();
        meshRenderer.sortingLayerName = "UI";
        meshRenderer.sortingOrder = 3;                                                                      // Set sort order
    }

    #endregion
}
