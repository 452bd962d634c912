/*
 * Runs a thief visitor as a state machine that Tick advances each frame: Visiting wanders between
 * interesting points, SearchingVictim looks around and picks a target, Stealing runs one of three
 * Approaching→Steal→Exit sub-machines chosen by thiefType, and Leaving walks to the shop exit.
 * ProcessMessage only sets the _caught and _isShopClosed flags; Tick and LeavingStep act on them
 * later. If the thief is caught while leaving with loot, StartFight plays the fight and hands the
 * item or gold back after a random delay. Static IsAnyoneBusy checks every instance's private
 * fields.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;
using Random = UnityEngine.Random;

/// <summary>
/// The thief variant of the visitor mind; all behaviour runs from Tick, so any new state must be
/// added both to the State enum and to the switch there.
/// </summary>
public class ThiefVisitorMind : CommonVisitorMind
{
    public GameObject CaughtHUD;
    public GameObject caughtParticles;

    /// <summary>
    /// Non-thief visitors closer than this (strict less-than) receive SeenSomethingHorribleMessage
    /// when AdviseVisitors runs at the moment of a theft.
    /// </summary>
    [Header ("Thief Visitor")]
    public float adviseRadius;

    /// <summary>
    /// Distance to the victim at which a visitor thief stops chasing and switches to the Steal
    /// sub-state.
    /// </summary>
    [Header ("Vistor Thief Visitor")]
    public float robRadius;

    [Header ("Showcase Thief Visitor")]
    public bool stealShowcase;

	public Sprite spriteVisitorType;
	public ThiefType thiefType;
	private GameObject _leavingShopPoint;
	[Header ("Showcase Visitor")]
	public int minInterestingPoints = 3;
	public int maxInterestingPoints = 5;
	/// <summary>
	/// Countdown in seconds that several states share; each state lowers it by delta and acts only
	/// once it is no longer positive.
	/// </summary>
	private float _lapse;
	/// <summary>
	/// Static, so every thief shares it: once any thief targets a showcase, SearchForShowcase in
	/// all thieves tries to avoid that item name.
	/// </summary>
	private static string _lastItemMasterNameStolen = "";
	/// <summary>
	/// Counts down once per visited point; at zero VisitingStep sends the thief to Leaving.
	/// </summary>
	private int _interestingPointsToVisit;
	private bool _isShopClosed;
	private State _state;
	private StealingVisitorState _stealingVisitorState;
	private StealingShowcaseState _stealingShowcaseState;
	private StealingRegisterState _stealingRegisterState;
	private MovingTo _movingTo;
	private TargetPoint _lastInterestingPointVisited;
	private ItemStack _pickedItem;
	private int _pickedGold;
	/// <summary>
	/// Alternates visiting and searching: set after each trip to a point, cleared when the
	/// look-around ends.
	/// </summary>
	private bool _visitingSearch;
	private Facing _searchingVictimFacing;
	private int _searchingVictimCount;
	private Agent _visitorToSteal;
	private ShowcaseSlot _showcaseToSteal;
	private bool _caught;
	private bool _fighting;
	/// <summary>
	/// Chooses the fight branch in StartFight: true freezes the hero, false moves the ShopHelper.
	/// </summary>
	private bool _caughtByWill;

	private Collider2D _caughtTrigger;
	private ParticleSystem _caughtParticles;

    /// <summary>
    /// Assumes the second child carries the Collider2D that catches the thief; it stays disabled
    /// until something is stolen.
    /// </summary>
    private void Start()
    {
        _leavingShopPoint = ShopManager.Instance.references.shopExit.gameObject;
        _isShopClosed = false;
        _lapse = 0;
        _caught = false;
        // The int overload of Random.Range excludes the maximum, so with 3 and 5 the thief visits
        // 3 or 4 points.
        _interestingPointsToVisit = Random.Range (minInterestingPoints, maxInterestingPoints);
        _showcaseToSteal = null;

		_caughtTrigger = transform.GetChild(1).GetComponent<Collider2D> ();
		_caughtTrigger.enabled = false;

		// The particles are parented to the catch trigger's transform and reset to its local
		// origin, so they play where the thief is grabbed.
		GameObject c = Instantiate (caughtParticles, _caughtTrigger.transform);
		c.transform.Reset ();
		_caughtParticles = c.GetComponent<ParticleSystem> ();

        _movingTo = MovingTo.None;
        _state = State.Visiting;

        if (spriteVisitorType) ShowBubbleWithSpriteForTime(spriteVisitorType, 2);
    }

    /// <summary>
    /// Records flags only. A ThiefCaughtByWillMessage is tested again by the second if/else chain,
    /// which matches neither branch. Returns true for every message.
    /// </summary>
    public override bool ProcessMessage(AgentSystemMessage message)
    {
        if (message is ThiefCaughtByWillMessage)
        {
            _caught = true;
            _caughtByWill = true;
        }
        if (message is ThiefCaughtByHelperMessage)
        {
            _caught = true;
            _caughtByWill = false;
        }
        else if(message is CloseShopMessage)
        {
            _isShopClosed = true;
        }
        return true;
    }

    public override void Tick(float delta)
    {
        // A closed shop overrides every state except Leaving, so a thief in the middle of a theft
        // drops straight into the leave path.
        if (_isShopClosed && _state != State.Leaving)
        {
            ChangeToLeaving();
            return;
        }

        switch (_state)
        {
            case State.Visiting:
                VisitingStep(delta);
                break;

            case State.SearchingVictim:
                SearchingVictimStep(delta);
                break;

            case State.Stealing:
				switch (thiefType) {
				case ThiefType.Showcase:
					StealingShowcaseStep(delta);
					break;
				case ThiefType.Visitor:
					StealingVisitorStep (delta);
					break;
				case ThiefType.Register:
					StealingRegisterStep (delta);
					break;
				default:
					StealingShowcaseStep(delta);
					break;
				}            
				break;

            case State.Leaving:
                LeavingStep(delta);
                break;
        }
    }

    protected void ChangeToVisiting(float lapse)
    {
        _movingTo = MovingTo.None;
        _lapse = lapse;
        _state = State.Visiting;
    }

    protected void ChangeToSearchingVictim()
    {
        _movingTo = MovingTo.None;
        _state = State.SearchingVictim;
        // Random.Range(0, 4) gives 0–3, one of the four Facing values; the search turns from
        // there.
        _searchingVictimFacing = (Facing)Random.Range(0, 4);
        _searchingVictimCount = 0;
        _showcaseToSteal = null;
        // Clearing both targets lets the search steps below accept a new victim.
        _visitorToSteal = null;
    }

    /// <summary>
    /// Stores the victim and broadcasts ThiefStartRobbing to every agent except this thief's owner.
    /// </summary>
    protected void ChangeToStealingVisitor(Agent target)
    {
        _movingTo = MovingTo.None;
        _state = State.Stealing;
        _visitorToSteal = target;

		List<Agent> agents = m_AgentSystem.Agents ();

		for (int i = 0; i < agents.Count; i++) {
			if (agents [i] != m_Owner) {
				Agent o = agents[i];
				ThiefStartRobbing m = new ThiefStartRobbing ();
				m.thief = GetComponent<Thief> ();
				o.SendAgentMessage (m);
			}
		}
    }
	protected void ChangeToStealingRegister()
	{
		_movingTo = MovingTo.None;
		_state = State.Stealing;
	}

    protected void ChangeToStealingShowcase(ShowcaseSlot target)
    {
        _movingTo = MovingTo.None;
        _state = State.Stealing;
        _showcaseToSteal = target;
        // Records the item name before it is taken, so later searches by any thief can skip this
        // item.
        _lastItemMasterNameStolen = target.itemStack.master.name;
    }

    protected void ChangeToLeaving()
    {
        _movingTo = MovingTo.None;
        _state = State.Leaving;
        // Stops any path in progress; LeavingStep then sees the body idle and sends it to the
        // exit.
        m_OwnerBody.Stop();
        _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Disable, ItemPriceInfo.Popularity.None);
    }

    private void VisitingStep(float delta)
    {
        // Waits for the current walk to end and then for the pause timer before choosing the next
        // action.
        if (m_OwnerBody.IsMoving) return;
        if (_lapse > 0)
        {
            _lapse -= delta;
            return;
        }

        if (_visitingSearch)
        {
            ChangeToSearchingVictim();
            return;
        }

        if (_interestingPointsToVisit > 0)
        {
            // Only free points are used, and the last one visited is removed, so the thief never
            // picks the same point twice in a row.
            var pointsToVisit = _interestingPoints.FindAll(x => !x.InUse);
            pointsToVisit.Remove(_lastInterestingPointVisited);
            if (pointsToVisit.Count > 0)
            {
                var point = pointsToVisit.GetRandom();
                MoveToTargetPoint(point);
                // The 2–5 s timer starts now but runs down only after the walk ends, because the
                // step returns early while the body moves.
                _lapse = Random.Range(2f, 5f);
                _interestingPointsToVisit--;
                _lastInterestingPointVisited = point;
                _visitingSearch = true;
            }
            else
            {
                // With no free point, the thief wanders up to 5 units in a random direction. The
                // visit count is not reduced, so it tries again after 1 s.
                Vector2 moveTarget = UnityEngine.Random.insideUnitCircle * 5f;
                m_OwnerBody.MoveTo(transform.position + new Vector3(moveTarget.x, moveTarget.y));
                _lapse = 1;
                FreeLastTargetPoint();
            }
        }
        else
        {
            ChangeToLeaving();
        }
    }

    /// <summary>
    /// Turns four times at 1 s each, then looks for a target that matches thiefType.
    /// </summary>
    private void SearchingVictimStep(float delta)
    {
        if (_lapse > 0)
        {
            _lapse -= delta;
        }
        else if (_searchingVictimCount < 4)
        {
            _searchingVictimCount++;
            // The facing cycles modulo 4, for example Left (3) becomes Up (0). Only two sprite
            // directions exist, so Up and Down map to left and Right and Left map to right.
            _searchingVictimFacing = (Facing)(((int)_searchingVictimFacing + 1) % 4);

            switch (_searchingVictimFacing)
            {
                case Facing.Up: _visitorAnimations.OverrideFacingLeft (); break;
                case Facing.Right: _visitorAnimations.OverrideFacingRight (); break;
                case Facing.Down: _visitorAnimations.OverrideFacingLeft (); break;
                case Facing.Left: _visitorAnimations.OverrideFacingRight (); break;
            }

            _lapse = 1.0f;
        }
        else
        {
            _visitorAnimations.OverrideFacingDown();
            _visitorAnimations.StopOverridingFacing(0.1f);
            _visitingSearch = false;

            bool foundTarget = false;
			switch ( thiefType ) {
			case ThiefType.Showcase:
				// ChangeToSearchingVictim clears the last target, so an aborted showcase attempt
				// lets the thief pick another.
				if (stealShowcase && _showcaseToSteal == null)
            {
					var showcase = SearchForShowcase ();
                if (showcase != null)
                {
						foundTarget = true;
						ChangeToStealingShowcase (showcase);
                }
            }
				break;
			case ThiefType.Visitor:
				if ( _visitorToSteal==null ) {
					var visitor = SearchForVisitor ();
					if (visitor != null)
					{
						foundTarget = true;
						ChangeToStealingVisitor (visitor);
					}
				}
				break;
			case ThiefType.Register:
				// A register thief always finds its target; the hero's distance from the cash
				// register is checked later, during the approach.
				foundTarget = true;
				ChangeToStealingRegister ();
				break;
			default:
				throw new System.Exception ("Thief not registered");
			}

            if (!foundTarget)
            {
				// With no target the thief goes back to visiting after a 2–5 s pause and counts
				// down its remaining points.
				ChangeToVisiting(Random.Range(2f, 5f));
            }
        }
    }

    private void StealingVisitorStep(float delta)
    {
        switch (_stealingVisitorState)
        {
            case StealingVisitorState.Approaching:
                StealingVisitorApproachingStep(delta);
                break;

            case StealingVisitorState.Steal:
                StealingVisitorStealStep(delta);
                break;

            case StealingVisitorState.Exit:
                StealingVisitorExitStep(delta);
                break;
        }
    }

    private void StealingShowcaseStep(float delta)
    {
        switch (_stealingShowcaseState)
        {
            case StealingShowcaseState.Approaching:
                StealingShowcaseApproachingStep(delta);
                break;

            case StealingShowcaseState.Steal:
                StealingShowcaseStealStep(delta);
                break;

            case StealingShowcaseState.Exit:
                StealingShowcaseExitStep(delta);
                break;
        }
    }
	private void StealingRegisterStep(float delta)
	{
		switch (_stealingRegisterState)
		{
		    case StealingRegisterState.Approaching:
			StealingRegisterApproachingStep(delta);
			break;

		    case StealingRegisterState.Steal:
			StealingRegisterStealStep(delta);
			break;

		    case StealingRegisterState.Exit:
			StealingRegisterExitStep(delta);
			break;
		}
	}

    /// <summary>
    /// Does nothing while a fight is running. Otherwise the first idle step starts the walk to the
    /// exit, and the next idle step, on arrival, records the robbery and destroys the thief.
    /// </summary>
    private void LeavingStep(float delta)
    {
        if (!_fighting)
        {
            if (m_OwnerBody.IsMoving)
            {
                // Within 60 units of the exit the catch trigger and HUD are switched off, so the
                // thief can no longer be caught there.
                if (_movingTo == MovingTo.LeavingPoint && _caughtTrigger.enabled)
                {
                    if (Vector3.Distance(_leavingShopPoint.transform.position, m_OwnerBody.transform.position) < 60)
                    {
                        _caughtTrigger.enabled = false;
                        CaughtHUD.SetActive(false);
                    }
                }
            }
            else
            {
                FreeLastTargetPoint();

                if (_movingTo == MovingTo.LeavingPoint)
                {
                    if (_pickedItem)
                    {
                        // The recorded value is the unit price times the quantity, for example 3
                        // items at 20 gold give 60.
                        HeroStatistics.Instance.RegisterThiefRobbery(_pickedItem.master, _pickedItem.Quantity, _pickedItem.unitSellingPrice * _pickedItem.Quantity);
                        _pickedItem = null;
                    }

                    Destroy(gameObject, 1);
                    _movingTo = MovingTo.None;
                }
                else
                {
                    m_OwnerBody.MoveTo(_leavingShopPoint.transform.position);
                    _movingTo = MovingTo.LeavingPoint;
                }
            }

			// Being caught with an item alerts the other agents and starts the fight. StartFight
			// sets _fighting, and the guard above then keeps this block from running again during
			// the fight.
			if (_pickedItem != null && _caught)
			{
				List<Agent> agents = m_AgentSystem.Agents ();

				for (int i = 0; i < agents.Count; i++) {
					if (agents [i] != m_Owner) {
						Agent o = agents [i];
						ThiefWasCaught m = new ThiefWasCaught ();
						m.thief = GetComponent<Thief> ();
						o.SendAgentMessage (m);
					}
				}
				StartFight ();
			}

			// A register thief carries no item, so its Exit sub-state marks it as loaded.
			// StartFight clears _caught, so this block fires once.
			if (_stealingRegisterState == StealingRegisterState.Exit  && _caught)
			{
				List<Agent> agents = m_AgentSystem.Agents ();

				for (int i = 0; i < agents.Count; i++) {
					if (agents [i] != m_Owner) {
						Agent o = agents [i];
						ThiefWasCaught m = new ThiefWasCaught ();
						m.thief = GetComponent<Thief> ();
						o.SendAgentMessage (m);
					}
				}
				StartFight ();
			}
        }
    }

    /// <summary>
    /// Gives up if the victim is destroyed or no longer holds an item. A victim whose mind is not a
    /// VisitorMind just stalls this step.
    /// </summary>
    private void StealingVisitorApproachingStep(float delta)
    {
        if (!_visitorToSteal)
        {
            ChangeToVisiting(1);
            return;
        }

		VisitorMind visitorMind = _visitorToSteal.Mind () as VisitorMind;
        if ( visitorMind == null ) return;

		ItemStack pickedItem = visitorMind.PickedItem();
        if (!pickedItem)
        {
            ChangeToVisiting(1);
            return;
        }
        if (Vector3.Distance(transform.position, _visitorToSteal.transform.position) > robRadius)
        {
            if (_lapse > 0)
            {
                _lapse -= delta;
                return;
            }

            // Re-paths toward the moving victim at most every 0.5 s while it is beyond robRadius.
            m_OwnerBody.MoveTo(_visitorToSteal.transform.position);
            _lapse = 0.5f;
        }
        else
        {
            m_OwnerBody.Stop();
            _stealingVisitorState = StealingVisitorState.Steal;
        }

    }

    private void StealingVisitorStealStep(float delta)
    {
		// Reads the item again because the victim may have lost it since the approach; the thief
		// then still exits, only empty-handed.
		_pickedItem = (_visitorToSteal.Mind () as VisitorMind).PickedItem();
        if (_pickedItem)
        {
			_visitorToSteal.SendAgentMessage<YouAreBeingRobbedMessage>();
            // Parenting the stack to the thief makes it follow the thief, and SetOver draws it
            // above the thief's sprite.
            _pickedItem.transform.SetParent(transform);
            _pickedItem.transform.Reset();
            _pickedItem.depthOrderer.SetOver(_visitorAnimations.depthOrderer);
            _caughtTrigger.enabled = true;
            ShowCaughtHUD();
            AdviseVisitors();
        }

        _stealingVisitorState = StealingVisitorState.Exit;
    }

    private void StealingVisitorExitStep(float delta)
    {
        ChangeToLeaving();
    }

    /// <summary>
    /// Works in two phases keyed on _movingTo: the first idle step requests a path to the slot's
    /// point, and the next idle step with MovingTo.Showcase means the thief has arrived.
    /// </summary>
    private void StealingShowcaseApproachingStep(float delta)
    {
        if (!_showcaseToSteal.itemStack)
        {
            ChangeToVisiting(1);
            return;
        }

        if (m_OwnerBody.IsMoving) return;

        if (_movingTo == MovingTo.Showcase)
        {
            _stealingShowcaseState = StealingShowcaseState.Steal;
            _movingTo = MovingTo.None;
            return;
        }

        // If the point is taken, the thief goes back to visiting with no pause.
        if (_showcaseToSteal.point.InUse)
        {
            //Buscar otro point o cancelar
            ChangeToVisiting(0f);
        }
        else
        {
            _movingTo = MovingTo.Showcase;
            MoveToTargetPoint(_showcaseToSteal.point);
        }
    }
	
	private void StealingRegisterApproachingStep(float delta)
	{
		// Aborts while the hero is within 50 units of the cash register, in any phase of the
		// approach.
		if (Vector2.Distance(HeroMerchant.Instance.transform.position, ShopManager.Instance.references.shopCash.transform.position) < 50)
		{
			ChangeToVisiting(1.0f);
		}
		else if (!m_OwnerBody.IsMoving)
		{
			if (_movingTo == MovingTo.Register)
			{
				_stealingRegisterState = StealingRegisterState.Steal;
				_movingTo = MovingTo.None;
			}
			else
			{
				_movingTo = MovingTo.Register;
				MoveToTargetPoint(ShopManager.Instance.references.shopCash);
			}
		}
	}
    
    /// <summary>
    /// Only a stack that ItemDatabase.IsGenerated rejects can be stolen. Otherwise the sub-state is
    /// reset and the thief searches again.
    /// </summary>
    private void StealingShowcaseStealStep(float delta)
    {
        if (!ItemDatabase.IsGenerated(_showcaseToSteal.itemStack.master))
        {
            //hay que "enojar" a los otros visitantes, igual que en el caso del intimidador
			List<Agent> agents = m_AgentSystem.Agents ();
			for (int i = 0; i < agents.Count; i++) {
				if (agents [i] != m_Owner) {
					Agent o = agents[i];
					ThiefStartRobbing m = new ThiefStartRobbing ();
					m.thief = GetComponent<Thief> ();
					o.SendAgentMessage (m);
				}
			}

			// RetrieveItem takes the stack out of the slot; the parenting below makes it follow
			// the thief.
			_pickedItem = _showcaseToSteal.RetrieveItem();
            ShowCaughtHUD();
            AdviseVisitors();
            _pickedItem.transform.SetParent(transform);
            _pickedItem.transform.Reset();
            _pickedItem.depthOrderer.SetOver(_visitorAnimations.depthOrderer);
            _caughtTrigger.enabled = true;
            _stealingShowcaseState = StealingShowcaseState.Exit;
        }
        else
        {
            _stealingShowcaseState = StealingShowcaseState.Approaching;
            ChangeToSearchingVictim();
        }
    }

	private void StealingRegisterStealStep(float delta)
	{
		//hay que "enojar" a los otros visitantes, igual que en el caso del intimidador
		List<Agent> agents = m_AgentSystem.Agents();
		for (int i = 0; i < agents.Count; i++)
		{
			if (agents[i] != m_Owner)
			{
				Agent o = agents[i];
				ThiefStartRobbing m = new ThiefStartRobbing();
				m.thief = GetComponent<Thief>();
				o.SendAgentMessage(m);
			}
		}

		ShowCaughtHUD();
		AdviseVisitors();
		// Gold leaves the hero at once; _pickedGold keeps the amount so StartFight can refund it.
		_pickedGold = GetNextGoldToSteal();
		HeroMerchant.Instance.addGold(-_pickedGold);

		_caughtTrigger.enabled = true;
		_stealingRegisterState = StealingRegisterState.Exit;
	}

	private int GetNextGoldToSteal()
	{
		float min = Constants.GetFloat("thiefRegisterCashStealGoldPercentageMin");
		float max = Constants.GetFloat("thiefRegisterCashStealGoldPercentageMax");
		// p runs from min to max; with min 0.1, max 0.3 and 1000 gold, the result lies between
		// 100 and 300.
		float p = UnityEngine.Random.Range( min, max );
		// The int cast truncates, for example 999 gold × 0.15 = 149.85 becomes 149.
		return (int)(HeroMerchant.Instance.GetCurrentGold () * p );
	}

    private void StealingShowcaseExitStep(float delta)
    {
        ChangeToLeaving();
    }
	private void StealingRegisterExitStep(float delta)
	{
		ChangeToLeaving ();
	}

    #region Animations & Effects
    private void ShowCaughtHUD()
    {
        CaughtHUD.gameObject.SetActive(true);
        CaughtHUD.transform.localPosition = Vector3.zero;
        // The bob loops forever (-1 loops), so HideCaughtHUD must call DOKill to stop the tween.
        CaughtHUD.transform.DOLocalMoveY(10, 0.15f).SetLoops(-1, LoopType.Yoyo);
		var meshRenderer = CaughtHUD.GetComponentInChildren<MeshRenderer>();
        meshRenderer.sortingLayerName = "UI";
        meshRenderer.sortingOrder = 3;
    }

    private void HideCaughtHUD()
    {
        CaughtHUD.transform.DOKill();
        CaughtHUD.gameObject.SetActive(false);
    }

	/// <summary>
	/// Runs 2 s after StartFight and undoes its hero freeze and panel lock; the checks allow for
	/// the particles or object being gone by then.
	/// </summary>
	private void FreeWill()
	{
		GUIManager.Instance.AllowPanelChange();
		var ctrlr = HeroMerchant.Instance.heroMerchantController;
		ctrlr.AllowMovement();
		_fighting = false;
		// Parar particulas o animación, si la hay
		if (_caughtParticles)
		{
			_caughtParticles.Stop ();
		}
		if (gameObject)
		{
			gameObject.GetOrAddComponent<SoundsThief> ().StopFight ();
		}
	}

	/// <summary>
	/// Called through Invoke by its name as a string, so renaming the method breaks the fight end
	/// silently. Looks up the ShopHelper again instead of keeping a reference.
	/// </summary>
	private void FreeHelper()
	{
		ShopHelper h = UnityEngine.Object.FindObjectOfType<ShopHelper> ();
		h.SendAgentMessage(new StopFighting());
		// Parar particulas o animación, si la hay
		_caughtParticles.Stop();
		_fighting = false;
		gameObject.GetOrAddComponent<SoundsThief> ().StopFight ();
	}

    //Avisar a los otros visitantes del item que se robó
	//Excepto a otro ladrón

	private void AdviseVisitors()
	{
		// Uses the visitor generator's list, not the agent system, and sends the thief's current
		// position with each message.
		var agents = ShopManager.Instance.visitorGenerator.generatedVisitors;
		for (int i = 0; i < agents.Count; i++)
		{
			Agent a = agents [i];
			if (a is Thief) continue;

			if (Vector2.Distance (transform.position, a.transform.position) < adviseRadius)
			{
				a.SendAgentMessage(new SeenSomethingHorribleMessage{ position = transform.position });
			}
		}
	}


    /// <summary>
    /// Stops the thief and doubles its nav speed for the rest of the leave. Every path ends the
    /// fight after 2 s, through FreeWill or FreeHelper.
    /// </summary>
    private void StartFight()
    {
		//Dar una reacción de sorpresa, primer paso
		// Hacer particulas o animación, si la hay
		_caughtParticles.Play();
        HideCaughtHUD();
        m_OwnerBody.Stop();
        m_OwnerBody.Speed = GetComponent<PolyNavAgent>().maxSpeed * 2;
        _movingTo = MovingTo.None;

		if (_caughtByWill)
		{
			var ctrlr = HeroMerchant.Instance.heroMerchantController;
			ctrlr.ForbidMovement();
			ctrlr.StopMovement();
			// The hero is frozen and teleported onto the thief, so the fight plays at the thief's
			// position.
			ctrlr.TeleportTo(transform.position);

			GUIManager.Instance.PreventPanelChange();

			DOVirtual.DelayedCall (2f, FreeWill);
		}
		else
		{
			//Activar animación de lucha del ayudante
			ShopHelper h = UnityEngine.Object.FindObjectOfType<ShopHelper> ();
			h.transform.position = transform.position;
			Invoke("FreeHelper", 2f);
		}
		//En caso de itemStealer, elegiremos cuando, aleatoriamente soltaremos el item, entre 0 y 2 segundos
		if (thiefType == ThiefType.Showcase || thiefType == ThiefType.Visitor) {
			// The item is hidden at once and handed back at a random moment within 2 s, through
			// another Invoke by name.
			Invoke ("GiveItemToWill", Random.Range (0f, 2f));
			_pickedItem.Hide ();
			_caughtTrigger.enabled = false;
			_fighting = true;
			transform.GetOrAddComponent<SoundsThief> ().PlayFight ();
		}

		if( thiefType == ThiefType.Register) {
			// The refund uses the amount stored in _pickedGold after a random delay of up to 2 s.
			DOVirtual.DelayedCall( Random.Range(0f, 2f), () => 
				{ HeroMerchant.Instance.addGold( _pickedGold); }
			);
			_caughtTrigger.enabled = false;
			_fighting = true;
			_caught = false;
			gameObject.GetOrAddComponent<SoundsThief> ().PlayFight ();
		}
    }

    /// <summary>
    /// Tries to put the stolen stack into the hero's inventory; if that fails, the stack is dropped
    /// toward the hero.
    /// </summary>
    private void GiveItemToWill()
    {
        if (HeroMerchant.Instance.heroMerchantInventory.TryAddItem(_pickedItem, 0))
        {
            //To bag
            Vector2 hudPos = HUDManager.Instance.BagInfo.transform.position;
            var cameraScaler = GUIManager.Instance.GetComponent<Canvas>();
            RectTransform rectTransform = cameraScaler.GetRectTransform();
            // Converts the bag icon's canvas position to world space: each axis is scaled by
            // camera extent over canvas size, for example 20 × 800 / (1 × 1600) = 10. Then the
            // camera position minus half the extent is added, so x ends at the camera's x.
            hudPos.x = (CameraManager.Instance.horizExent * hudPos.x) / (cameraScaler.scaleFactor * rectTransform.rect.size.x);
            hudPos.y = (CameraManager.Instance.vertExtent * (hudPos.y) / (cameraScaler.scaleFactor * rectTransform.rect.size.y));
            hudPos += (Vector2)CameraManager.Instance.transform.position - new Vector2(CameraManager.Instance.horizExent, CameraManager.Instance.vertExtent) * 0.5f;

            HUDManager.Instance.PlayItemAnimation(ItemDatabase.GetSprite(_pickedItem.master), (Vector2)transform.position, hudPos, 0.4f, true);
            // A stack that was fully merged into the inventory is left with 0 quantity, so its
            // object is destroyed.
            if (_pickedItem.Quantity == 0)
            {
                Destroy(_pickedItem.gameObject);
            }
        }
        else
        {
            _pickedItem.Drop(transform.position, (Vector2)(HeroMerchant.Instance.transform.position - transform.position).normalized);
        }

        _pickedItem = null;
    }
    #endregion

    /// <summary>
    /// Returns the first visitor, in generator list order, whose mind is a VisitorMind holding an
    /// item; the choice is not random.
    /// </summary>
    protected Agent SearchForVisitor()
    {
		var agents = ShopManager.Instance.visitorGenerator.generatedVisitors;
        for (int i = 0; i < agents.Count; i++)
        {
			VisitorMind mind = agents [i].Mind () as VisitorMind;
			if ( mind != null ) {
				var item = mind.PickedItem ();
				if (item != null) {
					return agents [i];
				}
			}
        }
        return null;
    }

    protected ShowcaseSlot SearchForShowcase()
    {
        var candidates = _showcasePoints
            .FindAll(x => IsShowcaseInteresting(x));
        candidates.RemoveAll(x => x.isCool); //Saco los cool

        if (!string.IsNullOrEmpty(_lastItemMasterNameStolen))
        {
            // The last-stolen name is removed only when some candidate has a different item. For
            // example, with 4 candidates of which 2 share the name, those 2 go, along with any
            // zero-value item; if all 4 share it, all are kept.
            if (candidates.Count > candidates.FindAll(x => x.itemStack != null && x.itemStack.master.name == _lastItemMasterNameStolen).Count)
            {
                Debug.Log("Removing " + _lastItemMasterNameStolen + " from the valid targets");

                candidates.RemoveAll(x => x.itemStack.master.name == _lastItemMasterNameStolen || x.itemStack.master.goldValue == 0);
            }
        }

        if (candidates.Count > 0)
            return candidates.GetRandom();

        return null;
    }
    
    /// <summary>
    /// Resources.FindObjectsOfTypeAll also returns objects on inactive GameObjects, so each loaded
    /// instance is checked.
    /// </summary>
    public static bool IsAnyoneBusy()
    {
        var minds = Resources.FindObjectsOfTypeAll<ThiefVisitorMind>();
        return IsAnyoneFighting(minds) || IsAnyoneStealing(minds);
    }

    private static bool IsAnyoneFighting(ThiefVisitorMind[] minds)
    {
        for (var i = 0; i < minds.Length; i++)
        {
            if (minds[i]._fighting) return true;
        }
        return false;
    }

    private static bool IsAnyoneStealing(ThiefVisitorMind[] minds)
    {
        for (var i = 0; i < minds.Length; i++)
        {
            // A thief still walking out with an item counts as stealing.
            if (minds[i]._state == State.Stealing || ( minds[i]._state == State.Leaving && minds[i]._pickedItem != null ))
            {
                return true;
            };
        }
        return false;
    }

    /// <summary>
    /// Records where the current path leads, so that a body that has stopped can be told apart as
    /// arrived or idle.
    /// </summary>
    private enum MovingTo
    {
        None,
        LeavingPoint,
        Showcase,
		Register,
    }

    private enum State
    {
        Visiting,
        SearchingVictim,
        Stealing,
        Leaving,
    }

    /// <summary>
    /// Each stealing sub-state starts at Approaching, its zero value, and moves to Steal and then
    /// Exit.
    /// </summary>
    private enum StealingVisitorState
    {
        Approaching,
        Steal,
        Exit
    }

    private enum StealingShowcaseState
    {
        Approaching,
        Steal,
        Exit
    }
	
	private enum StealingRegisterState
	{
		Approaching,
		Steal,
		Exit
	}


    /// <summary>
    /// The explicit values 0–3 are relied on by the int casts and the modulo in the searching step.
    /// </summary>
    private enum Facing
    {
        Up = 0,
        Right = 1,
        Down = 2,
        Left = 3
    }

	/// <summary>
	/// Set per prefab; it picks both the search rule and the stealing sub-machine.
	/// </summary>
	public enum ThiefType
	{
		Showcase,
		Visitor,
		Register,
	}
}
