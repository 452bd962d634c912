/*
 * Drives the shop helper as a state machine advanced by Tick. It starts in Init and moves straight
 * to Guard, leaves through the shop exit once a CloseShopMessage arrives, and looks around in a
 * Shocked state while a bird is inside. Guarding has its own sub-states: patrol between
 * interesting points, look left and right at each, pursue the nearest robbing thief, and wait out
 * a fight until StopFighting arrives. ProcessMessage fills a distance-sorted queue of robbing
 * thieves and a list of caught ones, which the visitor-left event prunes. ChangeToGuardMode and
 * ChangeToSellMode set animator triggers, and sell mode also spawns the helper chest.
 */
using DarkTonic.MasterAudio;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShopHelperMind : CommonVisitorMind
{
    private enum State { Init, Guard, Leaving, Shocked }
    private enum GuardState { Init, Patrol, Pursue, Checking, Fight }

    /// <summary>
    /// Queue of thieves reported robbing, nearest first; guard sub-states pop index 0 as the next
    /// target.
    /// </summary>
    List<Thief> _thiefsRobbing = new List<Thief>();
    /// <summary>
    /// Thieves already caught; a pursuit ends when its target is in here.
    /// </summary>
    List<Thief> _thiefsCaught = new List<Thief>();

    private State _state;
    private GuardState _guardState;
    private Thief _target;
    private float _lapse;
    private bool _movingToInteresting;
    private bool _movingToTarget;
    private bool _movingToExit;
    private bool _fighting;
    private bool _shopClosed;
    private BirdEnteredShopMessage _activeParrotMessage;
    /// <summary>
    /// State saved when a bird enters and restored when it leaves.
    /// </summary>
    private State _lastState;
    /// <summary>
    /// Countdown before the next random look while shocked; a negative value means pick now.
    /// </summary>
    private float _shokedLapse;
    private int _lastLookingSide;
    private bool _shocked;

    void Start()
    {
        VisitorGenerator.OnVisitorLeft += VisitorGenerator_OnVisitorLeft;
    }

    /// <summary>
    /// The next Tick goes through Init, which re-enters Guard with a fresh sub-state.
    /// </summary>
    public void Restart()
    {
        _state = State.Init;
    }

    private void VisitorGenerator_OnVisitorLeft(Agent agent)
    {
        // Removes the leaving agent's Thief component, if any, from the caught list.
        _thiefsCaught.Remove(agent.GetComponent<Thief>());
    }

    public override bool ProcessMessage(AgentSystemMessage message)
    {
        // Messages are tested independently with no else, and every message is reported handled.
        if(message is ThiefStartRobbing)
        {
            _thiefsRobbing.Add((message as ThiefStartRobbing).thief);
            // Destroyed thieves are dropped and the rest sorted nearest first; the int cast makes
            // distances that differ by less than one unit compare equal.
            _thiefsRobbing.RemoveAll(x => !x);
            _thiefsRobbing.Sort((x, y) => (int)(Vector3.Distance(transform.position, x.transform.position) - Vector3.Distance(transform.position, y.transform.position)));
        }

        if (message is StopFighting)
        {
            _fighting = false;
        }

        if(message is ThiefWasCaught)
        {
            var thief = (message as ThiefWasCaught).thief;
            _thiefsRobbing.Remove(thief);
            _thiefsCaught.Add(thief);
        }

        if(message is CloseShopMessage)
        {
            _shopClosed = true;
        }

        if(message is BirdEnteredShopMessage)
        {
            _activeParrotMessage = message as BirdEnteredShopMessage;
            // _state is saved and the body stopped. _shocked makes Tick run ShockedStep whatever
            // _state holds, until BirdExitedShopMessage restores the saved state.
            _lastState = _state;
            _state = State.Shocked;
            _shocked = true;
            m_OwnerBody.Stop();
        }

        if(message is BirdExitedShopMessage)
        {
            _visitorAnimations.StopOverridingFacing(0f);
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Disable, ItemPriceInfo.Popularity.None);
            _state = _lastState;
            _shocked = false;
        }

        if(message is BirdCloseMessage)
        {
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Warning, ItemPriceInfo.Popularity.None);
        }

        return true;
    }

    public override void Tick(float delta)
    {
        // _shocked takes priority over _state.
        switch (_shocked ? State.Shocked : _state)
        {
            case State.Init:
                InitStep(delta);
                break;
            case State.Guard:
                GuardStep(delta);
                break;
            case State.Leaving:
                LeavingStep(delta);
                break;
            case State.Shocked:
                ShockedStep(delta);
                break;
        }
    }

    void ChangeToGuardState()
    {
        _state = State.Guard;
        _guardState = GuardState.Init;
        
    }

    void InitStep(float delta)
    {
        ChangeToGuardState();
    }

    void GuardStep(float delta)
    {
        // A closed shop overrides any guard sub-state; _movingToExit is reset so LeavingStep first
        // issues the move to the exit.
        if(_shopClosed)
        {
            _state = State.Leaving;
            _movingToExit = false;
            return;
        }

        switch (_guardState)
        {
            case GuardState.Init:
                GuardState_Init(delta);
                break;
            case GuardState.Patrol:
                GuardState_Patrol(delta);
                break;
            case GuardState.Pursue:
                GuardState_Pursue(delta);
                break;
            case GuardState.Checking:
                GuardState_Checking(delta);
                break;
            case GuardState.Fight:
                GuardState_Fight(delta);
                break;
        }
    }

    void ShockedStep(float delta)
    {
        // While the bird is close the helper stares at it each tick and the countdown stays
        // negative. Otherwise a new look lasts 0.1 to 0.4 seconds in a random direction other than
        // the last one, so after left (2) it picks up, down or right.
        if(_shokedLapse < 0f)
        {
            if (_activeParrotMessage.GetBirdClose.Invoke())
            {
                _visitorAnimations.LookTo(_activeParrotMessage.GetBirdPosition(), true);
            }
            else
            {
                _shokedLapse = UnityEngine.Random.Range(.1f, .4f);
                var validIds = new[] { 0, 1, 2, 3 }.Where(x => x != _lastLookingSide);
                _lastLookingSide = validIds.GetRandom();
                switch (_lastLookingSide)
                {
                    case 0:
                        _visitorAnimations.OverrideFacingUp();
                        break;
                    case 1:
                        _visitorAnimations.OverrideFacingDown();
                        break;
                    case 2:
                        _visitorAnimations.OverrideFacingLeft();
                        break;
                    case 3:
                        _visitorAnimations.OverrideFacingRight();
                        break;
                    default:
                        _visitorAnimations.OverrideFacingUp();
                        break;
                }
            }
        }
        else
        {
            _shokedLapse -= delta;
        }

    }

    void GuardState_Init(float delta)
    {
        // The nearest robbing thief becomes the target and leaves the queue.
        if (_thiefsRobbing.Count > 0)
        {
            _guardState = GuardState.Pursue;
            _target = _thiefsRobbing[0];
            _thiefsRobbing.RemoveAt(0);
        }
        else
        {
            _guardState = GuardState.Patrol;
        }
    }

    void GuardState_Patrol(float delta)
    {
        DrawDebugCircle(transform.position, 10f);
        if (_thiefsRobbing.Count > 0)
        {
            _guardState = GuardState.Pursue;
            _target = _thiefsRobbing[0];
            _thiefsRobbing.RemoveAt(0);
        }
        else if (!m_OwnerBody.IsMoving)
        {
            if (_movingToInteresting)
            {
                _movingToInteresting = false;
                _guardState = GuardState.Checking;
                _lapse = 2f;
            }
            else
            {
                _movingToInteresting = true;
                // While a previous point exists, only points in use other than it qualify; on the
                // first pick, with no previous point, free ones are chosen instead.
                var point = _interestingPoints.GetRandom(x => x.InUse && x != _lastTargetPoint);
                if (_lastTargetPoint == null)
                    point = _interestingPoints.GetRandom(x => !x.InUse && x != _lastTargetPoint);

                _lastTargetPoint = point;
                var pointPosition = (Vector2)_lastTargetPoint.transform.position;
                var ownPosition = (Vector2)transform.position;
                const float force = 20;
                var offset = (ownPosition - pointPosition);
                var sqrDistance = offset.sqrMagnitude;
                // Example: helper at (0,0), point at (10,0): offset (-10,0), squared distance 100,
                // so the target is (10 - 0.1 + 20, 0 + 0 + 20) = (29.9, 20).
                var r = new Vector2(pointPosition.x + offset.x / sqrDistance + force, pointPosition.y + offset.y / sqrDistance + force);

                m_OwnerBody.MoveTo(r);
            }
        }
    }

    void GuardState_Checking(float delta)
    {
        if (_thiefsRobbing.Count > 0)
        {
            _visitorAnimations.StopOverridingFacing();
            _guardState = GuardState.Pursue;
            _target = _thiefsRobbing[0];
            _thiefsRobbing.RemoveAt(0);
        }
        else if(_lapse > 0)
        {
            _lapse -= delta;
            // Facing flips every half second: _lapse 1.9 gives i = 3 (right), 1.4 gives 2 (left),
            // and so on down to 0.
            int i = (int)(_lapse / 0.5f);
            if(i%2==0)
            {
                _visitorAnimations.OverrideFacingLeft();
            }
            else
            {
                _visitorAnimations.OverrideFacingRight();
            }
        }
        else
        {
            _visitorAnimations.StopOverridingFacing();
            _guardState = GuardState.Patrol;
        }
    }

    void GuardState_Pursue(float delta)
    {
        // Pursuit ends when the target was caught or destroyed.
        if ((_thiefsCaught.Contains(_target) || !_target))
        {
            _guardState = GuardState.Patrol;
        }
        else
        {
            // Within 10 units the fight starts and the thief is told the helper caught it;
            // otherwise the helper heads to a point 30% of the way from the thief toward the
            // thief's objective.
            if(Vector3.Distance(_target.transform.position, transform.position) <= 10f)
            {
                _guardState = GuardState.Fight;
                _fighting = true;
                _target.SendAgentMessage<ThiefCaughtByHelperMessage>();
            }
            else
            {
                m_OwnerBody.MoveTo(Vector3.Lerp(_target.transform.position, _target.Body().Objective, 0.3f));
            }
        }
    }
    private void DrawDebugCircle(Vector3 position, float radius, int sections = 32)
    {

        var start = new Vector3(Mathf.Sin(0), Mathf.Cos(0)) + position;

        for (int i = 1; i < sections; i++)
        {
            var angle = 2 * Mathf.PI * ((float)i / (float)sections);
            var end = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle)) + position;
            Debug.DrawLine(start, end, Color.red);
            start = end;
        }
    }
    void GuardState_Fight(float delta)
    {
        // Stays in Fight until a StopFighting message clears _fighting.
        if(!_fighting)
        {
            _guardState = GuardState.Patrol;
        }
    }

    void LeavingStep(float delta)
    {
        // Works in two phases keyed on the body stopping: the first stop issues the move to the
        // exit, and the next stop, after arriving, destroys the helper.
        if(!m_OwnerBody.IsMoving)
        {
            if (!_movingToExit)
            {
                m_OwnerBody.MoveTo(ShopManager.Instance.references.shopExit.transform.position);
                _movingToExit = true;
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    internal void ChangeToGuardMode()
    {
        _visitorAnimations.SetTrigger("Topknot");
    }

    public void GuardModeChanged()
    {
        // Re-fetches the Agent, attaches it to the scene's AgentSystem and initializes it.
        m_Owner = GetComponent<Agent>();
        m_Owner.SetAgentSystem(FindObjectOfType<AgentSystem>());
        m_Owner.Init();
    }

    public void ChangeToSellMode()
    {
        _visitorAnimations.SetTrigger("Apron");
        // The chest object is activated before its Spawn trigger is set. Its interaction and
        // collider are then re-enabled, reversing the collider shutdown done on day-time changes.
        var chest = ShopManager.Instance.references.shopHelperChest;
        Animator chestAnimator = chest.GetComponent<Animator>();
        chest.gameObject.SetActive(true);

        chestAnimator.SetTrigger("Spawn");
        chest.trigger.UnblockInteraction();
        chest.GetComponent<Collider2D>().enabled = true;
    }
}
