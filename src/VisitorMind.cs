/*
 * Drives one shop customer as a state machine: Tick dispatches on _state to a step method. Each
 * step waits on one of three things before moving on: the shared _lapse countdown, the body
 * finishing a move, or a bubble animation that ProcessMessage has pushed onto
 * _endedBubbleAnimations. It then switches state through the ChangeTo methods. ProcessMessage
 * mostly records flags (shop closed, queue advance, transaction complete, robbed, attended), which
 * the steps read on later ticks; only bird messages change state at once. The usual path is
 * Visiting, then Showcase or IndecisiveShowcase (approach, judge the price, pick), then Paying
 * (queue, cash point), then Leaving. SalesBox, Robbed and Shocked branch off that path, and
 * _movingTo tells a step whether the move it waits on has been issued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using DG.Tweening;
using Moonlighter.DLC.Shop.Agents;
using EvsaLin;
using DarkTonic.MasterAudio;

/// <summary>
/// Uses members it does not declare (m_Owner, m_OwnerBody, _visitorAnimations, _showcasePoints,
/// _interestingPoints, _salesBoxPoint, _lastTargetPoint, hasHighBudget, GetPriceValoration,
/// MoveToTargetPoint, FreeLastTargetPoint), so they come from CommonVisitorMind or above. Every
/// countdown here subtracts the delta passed to Tick.
/// </summary>
public class VisitorMind : CommonVisitorMind
{
    /// <summary>
    /// Top-level states; Tick maps each value to exactly one step method.
    /// </summary>
    protected enum State
    {
        Visiting,
        IndecisiveShowcase,
        Showcase,
        SalesBox,
        Paying,
        Shocked,
        Robbed,
        Leaving
    }

    /// <summary>
    /// Records which destination the current body move is for. A step that finds the body stopped
    /// compares this value to tell "arrived" (value set) from "move not yet issued" (None).
    /// </summary>
    protected enum MovingTo
    {
        None,
        LeavingPoint,
        Showcase,
        CashQueue,
        SalesBox
    }

    /// <summary>
    /// A slot turned down as TooExpensive, with its price at that moment, so IsShowcaseInteresting
    /// can offer it again once the price changes.
    /// </summary>
    [Serializable]
    class RejectedShowcaseSlot
    {
        public ShowcaseSlot slot;
        public int lastPrize;

        public RejectedShowcaseSlot(ShowcaseSlot s)
        {
            slot = s;
            // Snapshot of the price at rejection; IsShowcaseInteresting compares it with the live
            // unitSellingPrice.
            lastPrize = s.itemStack.unitSellingPrice;
        }
    }

    /// <summary>
    /// Linear sorts the free candidates and takes the first; Random takes any free candidate.
    /// </summary>
    public enum VisitShowcaseTypes
    {
        Linear,
        Random
    }

    /// <summary>
    /// Sub-states of State.Showcase; ShowcaseApproachingStep chooses HighBudgetValidation instead
    /// of Validating when hasHighBudget is true.
    /// </summary>
    protected enum ShowcaseState
    {
        Approaching,
        Validating,
        HighBudgetValidation,
        Pick,
        Exit
    }

    /// <summary>
    /// Sub-states of State.IndecisiveShowcase; Waiting holds the visitor until a
    /// WillAttendedCustomerMessage arrives or indicisiveWaitTime runs out.
    /// </summary>
    protected enum IndecisiveShowcaseState
    {
        Approaching,
        Waiting,
        Validating,
        Pick,
        Exit
    }

    /// <summary>
    /// Filter used by IsShowcaseInteresting: HeroItems accepts only EquipmentItemMaster items,
    /// MerchantItems accepts everything else.
    /// </summary>
    public enum ItemCategory
    {
        AllItems,
        MerchantItems,
        HeroItems
    }

    /// <summary>
    /// Sub-states of State.Paying. Queue position 0 goes to WaitInCashPoint; any other position
    /// goes to WaitInQueue.
    /// </summary>
    protected enum PayingState
    {
        Approaching,
        WaitInQueue,
        WaitInCashPoint,
        Exit
    }

    private const float _showcaseValidateTime = 1f;

    /// <summary>
    /// Index 0 to 3 of the last random look direction in ShockedStep. It starts at -1, which
    /// matches no index, so the first glance may use any of the four.
    /// </summary>
    private int _lastLookingSide = -1;

    /// <summary>
    /// Bounds for the wandering budget drawn in Start. Integer Random.Range excludes its maximum,
    /// so 3 and 5 give a budget of 3 or 4.
    /// </summary>
    [Header("Showcase Visitor")]
    public int minInterestingPoints = 3;

    public int maxInterestingPoints = 5;

    /// <summary>
    /// Slots rejected as too expensive; filled by the validating steps and pruned by
    /// ChangeToShowcase.
    /// </summary>
    private List<RejectedShowcaseSlot> _rejectedShowcasePoints;

    private GameObject _leavingShopPoint;

    /// <summary>
    /// _lastState is written only by ActivateShock and restored when the bird leaves, so the
    /// visitor resumes what it was doing before the shock.
    /// </summary>
    protected State _state;

    protected State _lastState;

    protected IndecisiveShowcaseState _indecisiveShowcaseState;

    protected ShowcaseState _showcaseState;

    protected PayingState _payingState;

    protected MovingTo _movingTo;

    /// <summary>
    /// One countdown in seconds shared by Visiting, SalesBox, the validating steps, Robbed and the
    /// paying waits. Each state sets it when it starts waiting and ticks it down while it is
    /// positive.
    /// </summary>
    private float _lapse;

    /// <summary>
    /// Starts at 0, which is not below zero, so the first Shocked tick only subtracts delta. The
    /// next tick finds it negative and glances.
    /// </summary>
    private float _shockedLapse;

    /// <summary>
    /// Counts TooExpensive verdicts across the whole visit; at 3 the validating and waiting steps
    /// send the visitor out.
    /// </summary>
    private int _overpricedShowcasesVisited;

    /// <summary>
    /// Remaining non-showcase stops. VisitingStep leaves the shop when this reaches 0 and it wants
    /// another stop.
    /// </summary>
    private int _interestingPointsToVisit;

    private bool _isShopClosed;

    private bool _robbed;

    private bool _shocked;

    private Vector3 _shockedPosition;

    /// <summary>
    /// Kept so ShockedStep can ask the bird for its distance and position on every tick.
    /// </summary>
    private BirdEnteredShopMessage _activeParrotMessage;

    private ShowcaseSlot _showcaseSelected;

    /// <summary>
    /// False until the price verdict has been computed and its bubble started. After that, the
    /// validating steps only wait for that bubble to end.
    /// </summary>
    private bool _showcaseValidated;

    /// <summary>
    /// Set when the price verdict changes during Pick. The pick steps then stop trying to take the
    /// item and return to Visiting once TalkAngry ends.
    /// </summary>
    private bool _showcasePriceChanged;

    /// <summary>
    /// Thinking while the high-budget path waits for the approach Thinking bubble to end. It is
    /// then set to Idle so the next ticks reach the decision branches.
    /// </summary>
    private BubbleAnimation _showcaseHighBudgetValidationWaitingAnimation;

    private ItemPriceValoration _showcaseValoration;

    /// <summary>
    /// Reset when indecisive waiting starts and set by WillAttendedCustomerMessage;
    /// IndecisiveShowcaseWaitingStep decides as soon as it is true.
    /// </summary>
    private bool _hasBeenAttendedByWill;

    /// <summary>
    /// Item carried by the visitor. Tick repositions it every frame, and it is cleared on purchase,
    /// robbery or leaving.
    /// </summary>
    private ItemStack _pickedItem;

    private ItemPriceInfo.Popularity _popularityWhenPicking;

    /// <summary>
    /// Stack of finished bubble animations, filled by ProcessMessage. Steps pop the top entry and
    /// act only on the animation they expect, so any other entry popped is discarded.
    /// ChangeToVisiting and ChangeToRobbed clear it so endings from an earlier state cannot trigger
    /// the next one.
    /// </summary>
    private Stack<BubbleAnimation> _endedBubbleAnimations = new Stack<BubbleAnimation>();

    /// <summary>
    /// Slots chosen during this visit. IsShowcaseInteresting excludes them unless the slot was
    /// rejected and its price has changed since.
    /// </summary>
    private List<ShowcaseSlot> _showcasesVisited;

    private Type _selectiveItemToBuy;

    /// <summary>
    /// Set with _nextQueuePosition by AdvanceInQueueMessage; consumed only in
    /// PayingWaitInQueueState.
    /// </summary>
    private bool _hasToAdvanceInQueue;

    private int _nextQueuePosition;

    /// <summary>
    /// Position returned by ShopManager when joining the queue; 0 means standing at the cash point
    /// itself.
    /// </summary>
    private int _queuePosition;

    private bool _buyTransactionComplete;

    /// <summary>
    /// Reset when indecisive waiting starts. A bird leaving during that wait sends the visitor back
    /// to Approaching.
    /// </summary>
    private bool _hasBirdLeft;

    /// <summary>
    /// Set when a bird enters while the visitor is past Approaching in Showcase. ShowcaseStep then
    /// applies the shock only at Exit, after ChangeToPaying, so the shock saves Paying as the state
    /// to resume.
    /// </summary>
    private bool _waitingToShock;

    /// <summary>
    /// When false, VisitingStep never chooses a showcase or the sales box; it wanders interesting
    /// points while any showcase exists, and leaves otherwise.
    /// </summary>
    public bool visitShowcase;

    public ItemCategory interestedIn;

    [SerializeField]
    private VisitShowcaseTypes visitShowcaseType;

    /// <summary>
    /// The sales box is tried only when this is set, a roll falls below visitSalesBoxProb, and the
    /// chest holds something.
    /// </summary>
    public bool visitSalesBox;

    public float visitSalesBoxProb;

    /// <summary>
    /// When set, every visiting decision is a coin flip between showcase or sales box and one
    /// interesting point.
    /// </summary>
    public bool visitAlsoInterestingPoints;

    [Range(0f, 1f)]
    public float visitInterestingPointsProb;

    /// <summary>
    /// isIndecisive routes showcase visits through the IndecisiveShowcase states.
    /// FormerlySerializedAs keeps values saved under the old field name.
    /// </summary>
    [Header("Indecisive Visitor")]
    [FormerlySerializedAs("isIndicisive")]
    public bool isIndecisive;

    /// <summary>
    /// Verdicts an indecisive visitor will wait on; IsShowcaseInteresting also uses them to filter
    /// candidate slots.
    /// </summary>
    public List<ItemPriceValoration> indecisiveValorations;

    /// <summary>
    /// Seconds an indecisive visitor waits at a slot for attention before leaving the shop.
    /// </summary>
    public float indicisiveWaitTime;

    /// <summary>
    /// Base patience at the cash queue, multiplied by shopStats["patientCustomers"] on each arrival
    /// at a queue slot.
    /// </summary>
    [Header("Visitor")]
    public float maxWaitingTime;

    /// <summary>
    /// Shown for 2 seconds at Start and for 1 second after high-budget thinking.
    /// </summary>
    [Header("Selective buyer")]
    public Sprite spriteVisitorType;

    /// <summary>
    /// Verdict from the last showcase validation or pick check.
    /// </summary>
    public ItemPriceValoration LastItemValoration
    {
        get
        {
            return _showcaseValoration;
        }
        set
        {
            _showcaseValoration = value;
        }
    }

    /// <summary>
    /// Popularity of the picked item at the moment it was taken, read without the cool modifier.
    /// </summary>
    public ItemPriceInfo.Popularity PopularityWhenPicked
    {
        get
        {
            return _popularityWhenPicking;
        }
        set
        {
            _popularityWhenPicking = value;
        }
    }

    /// <summary>
    /// Unity calls Start once before the object's first frame update. It resets the visit and draws
    /// the wandering budget.
    /// </summary>
    private void Start()
    {
        _showcasesVisited = new List<ShowcaseSlot>();
        _leavingShopPoint = ShopManager.Instance.references.shopExit.gameObject;
        _rejectedShowcasePoints = new List<RejectedShowcaseSlot>();
        _isShopClosed = false;
        _robbed = false;
        _lapse = 0f;
        _interestingPointsToVisit = UnityEngine.Random.Range(minInterestingPoints, maxInterestingPoints);
        _movingTo = MovingTo.None;
        _state = State.Visiting;
        // A Unity object cast to bool is false when it is null or destroyed, so the type bubble
        // shows only when a sprite is assigned.
        if ((bool)spriteVisitorType)
        {
            ShowBubbleWithSpriteForTime(spriteVisitorType, 2f);
        }
    }

    /// <summary>
    /// Always reports the message as handled. Most branches only set fields that the step methods
    /// read on a later Tick; the bird-entered and bird-exited branches change state immediately.
    /// </summary>
    public override bool ProcessMessage(AgentSystemMessage message)
    {
        if (message is CloseShopMessage)
        {
            _isShopClosed = true;
        }
        else if (message is BubbleAnimationEndedMessage)
        {
            BubbleAnimationEndedMessage bubbleAnimationEndedMessage = message as BubbleAnimationEndedMessage;
            // Finished bubbles are stacked here and consumed by whichever step is waiting on a
            // specific animation.
            _endedBubbleAnimations.Push(bubbleAnimationEndedMessage.animation);
        }
        else if (message is AdvanceInQueueMessage)
        {
            _hasToAdvanceInQueue = true;
            AdvanceInQueueMessage advanceInQueueMessage = message as AdvanceInQueueMessage;
            _nextQueuePosition = advanceInQueueMessage.nextPosition;
            Debug.Log("Has to advance queue to position" + _nextQueuePosition);
        }
        else if (message is BuyTransactionCompleteMessage)
        {
            // Read by PayingWaitInCashPointState, which clears it again.
            _buyTransactionComplete = true;
        }
        else if (message is YouAreBeingRobbedMessage)
        {
            // Dropping the item reference means nothing is repositioned or handed back later;
            // PayingStep sees _robbed on its next tick and switches to Robbed.
            _robbed = true;
            _pickedItem = null;
        }
        else if (message is SeenSomethingHorribleMessage)
        {
            _shocked = true;
            _shockedPosition = (message as SeenSomethingHorribleMessage).position;
        }
        else if (message is WillAttendedCustomerMessage)
        {
            _hasBeenAttendedByWill = true;
        }
        else if (message is BirdEnteredShopMessage)
        {
            BirdEnteredShopMessage birdEnteredShopMessage = message as BirdEnteredShopMessage;
            _activeParrotMessage = birdEnteredShopMessage;
            // Past Approaching the visitor is judging or taking an item, so the shock is deferred
            // to Showcase Exit. In every other state, including Paying and Leaving, the visitor
            // releases its target point and is shocked at once.
            if (_state == State.Showcase && _showcaseState != ShowcaseState.Approaching)
            {
                _waitingToShock = true;
            }
            else
            {
                FreeLastTargetPoint();
                ActivateShock();
            }
        }
        else if (message is BirdExitedShopMessage)
        {
            // Cancels any deferred shock. Showing the item undoes the Hide in ActivateShock.
            _waitingToShock = false;
            if (PickedItem() != null)
            {
                PickedItem().Show();
            }

            _visitorAnimations.StopOverridingFacing();
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Disable, ItemPriceInfo.Popularity.None);
            if (_state == State.Shocked)
            {
                // Resetting _movingTo to None makes a restored state issue its move again.
                // Otherwise the body, stopped by ActivateShock, would be read as having arrived.
                _state = _lastState;
                _movingTo = MovingTo.None;
            }
            _hasBirdLeft = true;
        }
        else if (message is BirdCloseMessage)
        {
            // A Warning bubble as the bird comes near, skipped while a shock is deferred so a
            // showcase visit is not interrupted visually.
            if (!_waitingToShock)
            {
                _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Warning, ItemPriceInfo.Popularity.None);
            }
        }
        else if (message is BirdFarMessage)
        {
        }

        return true;
    }

    /// <summary>
    /// Hides the carried item, remembers the current state for BirdExitedShopMessage and stops the
    /// body. Shocked is left only through that message.
    /// </summary>
    private void ActivateShock()
    {
        if (PickedItem() != null)
        {
            PickedItem().Hide();
        }

        _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Warning, ItemPriceInfo.Popularity.None);
        _lastState = _state;
        _state = State.Shocked;
        m_OwnerBody.Stop();
    }

    /// <summary>
    /// Runs the current state's step, then keeps any carried item at 12 units along the facing
    /// direction. The item is parented to the visitor, so it follows turns.
    /// </summary>
    public override void Tick(float delta)
    {
        switch (_state)
        {
            case State.Visiting:
                VisitingStep(delta);
                break;
            case State.IndecisiveShowcase:
                IndecisiveShowcaseStep(delta);
                break;
            case State.Showcase:
                ShowcaseStep(delta);
                break;
            case State.SalesBox:
                SalesBoxStep(delta);
                break;
            case State.Paying:
                PayingStep(delta);
                break;
            case State.Shocked:
                ShockedStep(delta);
                break;
            case State.Robbed:
                RobbedStep(delta);
                break;
            case State.Leaving:
                LeavingStep(delta);
                break;
        }

        if (_pickedItem != null)
        {
            _pickedItem.transform.localPosition = _visitorAnimations.GetFacing() * 12f;
        }
    }

    /// <summary>
    /// lapse delays the next visiting decision. Clearing the bubble stack keeps old endings from
    /// steering the next showcase.
    /// </summary>
    protected void ChangeToVisiting(float lapse = 0f)
    {
        _lapse = lapse;
        _state = State.Visiting;
        _showcaseValidated = false;
        _endedBubbleAnimations.Clear();
    }

    /// <summary>
    /// Dropping the slot from the rejected list means a later rejection stores a fresh price.
    /// Indecisive visitors take the IndecisiveShowcase branch.
    /// </summary>
    protected void ChangeToShowcase(ShowcaseSlot slot)
    {
        _showcaseSelected = slot;
        _rejectedShowcasePoints.RemoveAll((RejectedShowcaseSlot x) => x.slot == _showcaseSelected);
        if (isIndecisive)
        {
            _state = State.IndecisiveShowcase;
            _indecisiveShowcaseState = IndecisiveShowcaseState.Approaching;
        }
        else
        {
            _state = State.Showcase;
            _showcaseState = ShowcaseState.Approaching;
        }
    }

    protected void ChangeToSalesBox()
    {
        _state = State.SalesBox;
    }

    /// <summary>
    /// Joins the cash queue at once. The returned position picks the slot PayingApproachingState
    /// walks to, and 0 means the cash point.
    /// </summary>
    protected void ChangeToPaying()
    {
        _state = State.Paying;
        _payingState = PayingState.Approaching;
        _movingTo = MovingTo.None;
        _queuePosition = ShopManager.Instance.WaitInCashQueue(m_Owner);
    }

    /// <summary>
    /// Stops and shows a Warning bubble. Clearing the stack lets RobbedStep wait for this Warning
    /// to end rather than an older one.
    /// </summary>
    protected void ChangeToRobbed(float lapse)
    {
        _state = State.Robbed;
        _movingTo = MovingTo.None;
        _lapse = lapse;
        m_OwnerBody.Stop();
        _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Warning, ItemPriceInfo.Popularity.None);
        Debug.Log("ChangeToRobbed 1");
        _endedBubbleAnimations.Clear();
        MasterAudio.PlaySound("shop_thief_warning");
    }

    /// <summary>
    /// Stops the body, drops any facing override and bubble, and forgets the item. LeavingStep
    /// frees the target point and walks to the exit on its next tick.
    /// </summary>
    protected void ChangeToLeaving()
    {
        _movingTo = MovingTo.None;
        _state = State.Leaving;
        m_OwnerBody.Stop();
        _visitorAnimations.StopOverridingFacing();
        _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Disable, ItemPriceInfo.Popularity.None);
        if (_pickedItem != null)
        {
            _pickedItem = null;
        }
    }

    /// <summary>
    /// Decides the next activity once the body is idle and _lapse has run out.
    /// goingForInterestingPoint actually selects the showcase or sales-box branch, and
    /// canVisitInterestingPoints selects a wandering stop. If no showcase is of interest while
    /// visitAlsoInterestingPoints is set, neither branch acts and the next tick rolls again.
    /// </summary>
    private void VisitingStep(float delta)
    {
        if (_isShopClosed)
        {
            ChangeToLeaving();
        }
        else
        {
            // Decisions are made only between moves; a walk in progress is never redirected here.
            if (m_OwnerBody.IsMoving)
            {
                return;
            }

            if (_lapse > 0f)
            {
                _lapse -= delta;
                return;
            }

            bool goingForInterestingPoint = false;
            bool canVisitInterestingPoints = true;
            if (visitShowcase)
            {
                if (visitAlsoInterestingPoints)
                {
                    // 50/50 split. Taking the wandering branch resets the budget to 1, so each
                    // such roll allows exactly one stop.
                    goingForInterestingPoint = UnityEngine.Random.value >= 0.5f;
                    canVisitInterestingPoints = !goingForInterestingPoint;
                    if (canVisitInterestingPoints)
                    {
                        _interestingPointsToVisit = 1;
                    }
                }
                else
                {
                    goingForInterestingPoint = true;
                }
            }

            if (goingForInterestingPoint)
            {
                // The sales box is skipped when empty, even if the roll succeeds.
                if ((visitSalesBox && UnityEngine.Random.value < visitSalesBoxProb) && _salesBoxPoint.chest.ChestContent.Count > 0)
                {
                    ChangeToSalesBox();
                }
                else
                {
                    // With visitAlsoInterestingPoints off and no interesting showcase,
                    // canVisitInterestingPoints keeps its initial true, so the visitor wanders
                    // while budget remains and then leaves.
                    List<ShowcaseSlot> interestingShowcases = _showcasePoints.FindAll((ShowcaseSlot x) => IsShowcaseInteresting(x));
                    if (interestingShowcases.Count > 0)
                    {
                        ShowcaseSlot nextShowcase = null;
                        // Slots another visitor holds are skipped. If all interesting slots are
                        // held, nextShowcase stays null and the visitor wanders instead.
                        List<ShowcaseSlot> interestingShowcasesNotInUse = interestingShowcases.FindAll((ShowcaseSlot x) => !x.point.InUse);
                        if (interestingShowcasesNotInUse.Count > 0)
                        {
                            if (visitShowcaseType == VisitShowcaseTypes.Linear)
                            {
                                // Orders non-cool slots before cool ones, then by ascending total
                                // value, unitSellingPrice times Quantity. Two non-cool slots worth
                                // 10×2=20 and 5×3=15 sort as 15 then 20, so the cheapest free
                                // non-cool stack is visited first.
                                interestingShowcasesNotInUse.Sort((ShowcaseSlot x, ShowcaseSlot y) =>
                                {
                                    if (x.isCool && !y.isCool)
                                    {
                                        return 1;
                                    }
                                    if (y.isCool && !x.isCool)
                                    {
                                        return -1;
                                    }
                                    int prize_compare = (x.itemStack.unitSellingPrice * x.itemStack.Quantity).CompareTo(y.itemStack.unitSellingPrice * y.itemStack.Quantity);
                                    if (x.isCool && y.isCool)
                                    {
                                        return prize_compare;
                                    }
                                    return prize_compare;
                                });

                                nextShowcase = interestingShowcasesNotInUse[0];
                            }
                            else if (visitShowcaseType == VisitShowcaseTypes.Random)
                            {
                                nextShowcase = interestingShowcasesNotInUse.GetRandom();
                            }

                            // Recorded as soon as it is chosen, so IsShowcaseInteresting will not
                            // offer it again unless it is rejected and repriced.
                            _showcasesVisited.Add(nextShowcase);
                        }
                        // Candidates were filtered to free slots, so this fails only when no slot
                        // was chosen.
                        if (nextShowcase != null && !nextShowcase.point.InUse)
                        {
                            ChangeToShowcase(nextShowcase);
                            canVisitInterestingPoints = false;
                        }
                        else
                        {
                            canVisitInterestingPoints = true;
                        }
                    }
                }
            }
            else if (_showcasePoints.Count > 0)
            {
                // visitShowcase is off but the shop has showcases: spend a wandering stop.
                canVisitInterestingPoints = true;
            }
            else
            {
                ChangeToLeaving();
            }

            if (canVisitInterestingPoints)
            {
                if (_interestingPointsToVisit > 0)
                {
                    // Picks a random free interesting point, lingers 2 to 5 seconds after
                    // arriving, and spends one unit of budget.
                    List<TargetPoint> interestingPointsNotInUse = _interestingPoints.FindAll((TargetPoint x) => !x.InUse);
                    if (interestingPointsNotInUse.Count > 0)
                    {
                        MoveToTargetPoint(interestingPointsNotInUse.GetRandom());
                        _lapse = UnityEngine.Random.Range(2f, 5f);
                        _interestingPointsToVisit--;
                    }
                    else
                    {
                        // Every point is taken: steps to a random spot within 5 units and frees
                        // the last point, without spending budget.
                        Vector2 randomInsideUnitCircle = UnityEngine.Random.insideUnitCircle * 5f;
                        m_OwnerBody.MoveTo(base.transform.position + new Vector3(randomInsideUnitCircle.x, randomInsideUnitCircle.y));
                        _lapse = 1f;
                        FreeLastTargetPoint();
                    }
                }
                else
                {
                    ChangeToLeaving();
                }
            }
        }
    }

    /// <summary>
    /// Runs the indecisive sub-state; each sub-step sets the next sub-state itself.
    /// </summary>
    private void IndecisiveShowcaseStep(float delta)
    {
        switch (_indecisiveShowcaseState)
        {
            case IndecisiveShowcaseState.Approaching:
                IndecisiveShowcaseApproachingStep(delta);
                break;
            case IndecisiveShowcaseState.Validating:
                IndecisiveShowcaseValidatingStep(delta);
                break;
            case IndecisiveShowcaseState.Waiting:
                IndecisiveShowcaseWaitingStep(delta);
                break;
            case IndecisiveShowcaseState.Pick:
                IndecisiveShowcasePickStep(delta);
                break;
            case IndecisiveShowcaseState.Exit:
                IndecisiveShowcaseExitStep(delta);
                break;
        }
    }

    /// <summary>
    /// Runs the showcase sub-state. Exit also applies a shock deferred by BirdEnteredShopMessage.
    /// </summary>
    private void ShowcaseStep(float delta)
    {
        switch (_showcaseState)
        {
            case ShowcaseState.Approaching:
                ShowcaseApproachingStep(delta);
                break;
            case ShowcaseState.Validating:
                ShowcaseValidatingStep(delta);
                break;
            case ShowcaseState.HighBudgetValidation:
                ShowcaseHighBudgetValidationStep(delta);
                break;
            case ShowcaseState.Pick:
                ShowcasePickStep(delta);
                break;
            case ShowcaseState.Exit:
                ShowcaseExitStep(delta);
                if (_waitingToShock)
                {
                    ActivateShock();
                }
                break;
        }
    }

    /// <summary>
    /// While the bird is close the visitor keeps facing it, and _shockedLapse stays negative.
    /// Otherwise it glances in a new direction every 0.1 to 0.4 seconds.
    /// </summary>
    private void ShockedStep(float delta)
    {
        if (_shockedLapse < 0f)
        {
            if (_activeParrotMessage.GetBirdClose())
            {
                _visitorAnimations.LookTo(_activeParrotMessage.GetBirdPosition());
            }
            else
            {
                _shockedLapse = UnityEngine.Random.Range(0.1f, 0.4f);
                // Indices 0 to 3 map to up, down, left, right. Excluding the last side means one
                // of the other three is drawn: after 2 (left), only up, down or right can follow.
                int[] indices = new []{ 0, 1, 2, 3 };
                _lastLookingSide = indices.Where(x => x != _lastLookingSide).GetRandom();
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
            _shockedLapse -= delta;
        }
    }

    /// <summary>
    /// Two passes keyed on _movingTo. The first walks to the chest point and sets 1 second; the
    /// pass after arrival sells one random stack and returns to Visiting. An emptied chest or a
    /// closed shop ends the visit to the box early.
    /// </summary>
    private void SalesBoxStep(float delta)
    {
        if (_isShopClosed)
        {
            ChangeToLeaving();
        }
        else if (_salesBoxPoint.chest.ChestContent.Count == 0)
        {
            ChangeToVisiting(0.3f);
        }
        else
        {
            if (m_OwnerBody.IsMoving)
            {
                return;
            }

            if (_lapse > 0f)
            {
                _lapse -= delta;
                return;
            }

            if (_movingTo == MovingTo.SalesBox)
            {
                // The predicate skips null or destroyed entries; if none remain, nothing is sold
                // and the visitor still returns to Visiting.
                ItemStack itemStack = _salesBoxPoint.chest.ChestContent.GetRandom((ItemStack x) => (bool)x);
                if (itemStack != null)
                {
                    // Unit price is the popularity-adjusted price cut by the per-level percentage,
                    // floored to at least 1, then multiplied by quantity. Price 200 with a 0.25
                    // cut gives 150, and 3 units give 450 gold.
                    int money = Mathf.Max(1, (int)(ItemPriceManager.Instance.GetCorrectPriceWithPopularity(itemStack.master) * (1f - Constants.GetFloatArray("salesboxPricePercentPerLevel")[GameManager.Instance.currentGameSlot.townboardSaveInfo.GetSalesBoxLevel()])));
                    if (money > 0)
                    {
                        money *= itemStack.Quantity;
                        HeroStatistics.Instance.RegisterSalesBoxSell(itemStack.master, money);
                        _salesBoxPoint.chest.RemoveItem(itemStack.master, itemStack.Quantity);
                        SalesBoxInventoryPanel.UpdateSalesBoxPreview(_salesBoxPoint.chest);
                    }
                    HeroMerchant.Instance.addGold(money);
                    itemStack.Hide();
                    // The stack is hidden now and its object destroyed a second later, after it
                    // has left the chest.
                    Destroy(itemStack.gameObject, 1f);
                }
                _movingTo = MovingTo.None;
                ChangeToVisiting(0.5f);
            }
            else
            {
                _movingTo = MovingTo.SalesBox;
                MoveToTargetPoint(_salesBoxPoint.target);
                _lapse = 1f;
            }
        }
    }

    /// <summary>
    /// A robbery is checked before anything else on every tick, so it interrupts any paying
    /// sub-state.
    /// </summary>
    private void PayingStep(float delta)
    {
        if (_robbed)
        {
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.StopWaiting, ItemPriceInfo.Popularity.None);
            ChangeToRobbed(1f);
            ShopManager.Instance.LeaveQueue(_queuePosition);
            // Position 0 stands at the cash point, which must stop pointing at this visitor once
            // it leaves.
            if (_queuePosition == 0)
            {
                (_lastTargetPoint as CashPoint).visitorBuying = null;
            }
        }
        else
        {
            switch (_payingState)
            {
                case PayingState.Approaching:
                    PayingApproachingState(delta);
                    break;
                case PayingState.WaitInQueue:
                    PayingWaitInQueueState(delta);
                    break;
                case PayingState.WaitInCashPoint:
                    PayingWaitInCashPointState(delta);
                    break;
                case PayingState.Exit:
                    PayingExitState(delta);
                    break;
            }
        }
    }

    /// <summary>
    /// First waits out the lapse from ChangeToRobbed, 1 second when entered from PayingStep.
    /// </summary>
    private void RobbedStep(float delta)
    {
        if (_lapse > 0f)
        {
            _lapse -= delta;
            return;
        }
        // This pops only once an animation has ended. ChangeToRobbed clears the stack, so this
        // waits for its Warning bubble to end.
        if (_endedBubbleAnimations.Count > 0 && _endedBubbleAnimations.Pop() == BubbleAnimation.Warning)
        {
            ChangeToLeaving();
        }
    }

    /// <summary>
    /// Ends the visit at the exit. A stopped body either has arrived (LeavingPoint), so the object
    /// is destroyed, or has not set off yet, so it frees its point and walks out. A visitor still
    /// moving is destroyed early once within 5 units of the exit.
    /// </summary>
    private void LeavingStep(float delta)
    {
        if (!m_OwnerBody.IsMoving)
        {
            if (_movingTo == MovingTo.LeavingPoint)
            {
                Destroy(gameObject, 0.1f);
                _movingTo = MovingTo.None;
            }
            else
            {
                FreeLastTargetPoint();
                m_OwnerBody.MoveTo(_leavingShopPoint.transform.position);
                _movingTo = MovingTo.LeavingPoint;
            }
        }
        else if (Vector3.Distance(transform.position, _leavingShopPoint.transform.position) < 5f)
        {
            m_OwnerBody.Stop();
            _movingTo = MovingTo.None;
            Destroy(gameObject, 0.1f);
        }
    }

    /// <summary>
    /// Walks to the chosen slot and, on arrival, starts the price judgement with a Thinking bubble
    /// coloured by popularity. If the item disappears the walk is cancelled. If another visitor
    /// holds the slot before the move is issued, the visitor leaves the shop.
    /// </summary>
    private void ShowcaseApproachingStep(float delta)
    {
        if (!_showcaseSelected.itemStack)
        {
            if (m_OwnerBody.IsMoving)
            {
                m_OwnerBody.Stop();
            }
            ChangeToVisiting();
        }
        else if (m_OwnerBody.IsMoving)
        {
            return;
        }
        else if (_movingTo == MovingTo.Showcase)
        {
            _showcaseValidated = false;
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Thinking, ItemPriceManager.Instance.GetPopularity(_showcaseSelected.itemStack.master, _showcaseSelected.isCool));
            // High-budget visitors skip the Talk reactions and go through
            // ShowcaseHighBudgetValidationStep instead.
            if (hasHighBudget)
            {
                _showcaseState = ShowcaseState.HighBudgetValidation;
            }
            else
            {
                _showcaseState = ShowcaseState.Validating;
            }

            // One second of thinking before the verdict is computed.
            _lapse = 1f;
            _visitorAnimations.LookTo(_showcaseSelected.point.transform.position);
            _movingTo = MovingTo.None;
        }
        else if (_showcaseSelected != null && !_showcaseSelected.point.InUse)
        {
            m_OwnerBody.Stop();
            MoveToTargetPoint(_showcaseSelected.point);
            _movingTo = MovingTo.Showcase;
        }
        else
        {
            _state = State.Leaving;
            FreeLastTargetPoint();
        }
    }

    /// <summary>
    /// First pass, after the one-second lapse: computes the verdict once, plays the matching Talk
    /// bubble and may feed the price register. Later passes wait for that bubble to end and then
    /// pick, reject or go back to Visiting.
    /// </summary>
    private void ShowcaseValidatingStep(float delta)
    {
        if (_lapse > 0f)
        {
            _lapse -= delta;
            return;
        }

        if (!_showcaseSelected.itemStack)
        {
            ChangeToVisiting();
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Disable, ItemPriceInfo.Popularity.None);
            return;
        }

        if (!_showcaseValidated)
        {
            // GetPriceValoration judges the current price; the result is kept so ShowcasePickStep
            // can detect a price change before taking the item.
            _showcaseValoration = GetPriceValoration(_showcaseSelected);
            ItemPriceInfo.Popularity popularity = ItemPriceManager.Instance.GetPopularity(_showcaseSelected.itemStack.master, _showcaseSelected.isCool);
            switch (_showcaseValoration)
            {
                case ItemPriceValoration.Ignore:
                    _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.StopThinking, ItemPriceInfo.Popularity.None);
                    _showcaseValidated = true;
                    break;
                case ItemPriceValoration.TooCheap:
                    _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.TalkTooCheap, popularity);
                    // Only untracked (None) or Neutral items feed the per-opinion price register,
                    // since Low and Popular shift the prices; the first valuation starts tracking.
                    if (popularity == ItemPriceInfo.Popularity.None || popularity == ItemPriceInfo.Popularity.Neutral)
                    {
                        if (ItemPriceManager.Instance.RegisterItemPricePerOpinion(_showcaseSelected.itemStack, ItemPriceValoration.TooCheap))
                        {
                            _visitorAnimations.PrepareItemValorationAnimation(_showcaseSelected.itemStack, ItemPriceValoration.TooCheap);
                        }
                    }
                    break;
                case ItemPriceValoration.Cheap:
                    _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.TalkCheap, popularity);
                    if (popularity == ItemPriceInfo.Popularity.None || popularity == ItemPriceInfo.Popularity.Neutral)
                    {
                        if (ItemPriceManager.Instance.RegisterItemPricePerOpinion(_showcaseSelected.itemStack, ItemPriceValoration.Cheap))
                        {
                            _visitorAnimations.PrepareItemValorationAnimation(_showcaseSelected.itemStack, ItemPriceValoration.Cheap);
                        }
                    }
                    break;
                case ItemPriceValoration.Expensive:
                    _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.TalkExpensive, popularity);
                    if (popularity == ItemPriceInfo.Popularity.None || popularity == ItemPriceInfo.Popularity.Neutral)
                    {
                        if (ItemPriceManager.Instance.RegisterItemPricePerOpinion(_showcaseSelected.itemStack, ItemPriceValoration.Expensive))
                        {
                            _visitorAnimations.PrepareItemValorationAnimation(_showcaseSelected.itemStack, ItemPriceValoration.Expensive);
                        }
                    }
                    break;
                case ItemPriceValoration.TooExpensive:
                    _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.TalkTooExpensive, popularity);
                    if (popularity == ItemPriceInfo.Popularity.None || popularity == ItemPriceInfo.Popularity.Neutral)
                    {
                        if (ItemPriceManager.Instance.RegisterItemPricePerOpinion(_showcaseSelected.itemStack, ItemPriceValoration.TooExpensive))
                        {
                            _visitorAnimations.PrepareItemValorationAnimation(_showcaseSelected.itemStack, ItemPriceValoration.TooExpensive);
                        }
                    }
                    // TooExpensive counts toward the three-strike limit and adds to a platform
                    // achievement stat.
                    _overpricedShowcasesVisited++;
                    EvsaLin.Platforms.Platform.Achievements.AddToStatValue("ITEMS_HIGH_PRICE_SELL_NUM", 1f);
                    break;
                case ItemPriceValoration.OverTooExpensive:
                    _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.TalkAngry, ItemPriceManager.Instance.GetPopularity(_showcaseSelected.itemStack.master, _showcaseSelected.isCool));
                    // OverTooExpensive is registered whatever the popularity. The extra second
                    // delays the first check for the TalkAngry ending.
                    if (ItemPriceManager.Instance.RegisterItemPricePerOpinion(_showcaseSelected.itemStack, ItemPriceValoration.OverTooExpensive))
                    {
                        _visitorAnimations.PrepareItemValorationAnimation(_showcaseSelected.itemStack, ItemPriceValoration.OverTooExpensive);
                    }
                    _lapse = 1f;
                    break;
            }

            _showcaseValidated = true;
        }
        else
        {
            // Cheap, Expensive and TooCheap lead to a pick; Ignore, TooExpensive and
            // OverTooExpensive do not.
            bool isPickable = _showcaseValoration == ItemPriceValoration.Cheap || _showcaseValoration == ItemPriceValoration.Expensive || _showcaseValoration == ItemPriceValoration.TooCheap;

            if (!isPickable)
            {
                // After three TooExpensive verdicts the visitor leaves without waiting for the
                // bubble to end.
                if (_overpricedShowcasesVisited >= 3)
                {
                    ChangeToLeaving();
                }
                else if (_endedBubbleAnimations.Count > 0)
                {
                    Debug.LogFormat("VisitorMind.ShowcaseValidatingState - !pickItem animation = {0}", _endedBubbleAnimations.Peek());
                    BubbleAnimation endedAnimation = _endedBubbleAnimations.Pop();
                    if (endedAnimation == BubbleAnimation.TalkTooExpensive)
                    {
                        // Remembering the price lets this slot become interesting again only after
                        // it is repriced.
                        _rejectedShowcasePoints.Add(new RejectedShowcaseSlot(_showcaseSelected));
                        ChangeToVisiting();
                    }
                    else if (endedAnimation == BubbleAnimation.TalkAngry)
                    {
                        ChangeToVisiting();
                        _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Disable, ItemPriceInfo.Popularity.None);
                    }
                    else if (endedAnimation == BubbleAnimation.Disable)
                    {
                        ChangeToVisiting();
                    }
                }
            }
            else if (_endedBubbleAnimations.Count > 0)
            {
                Debug.LogFormat("VisitorMind.ShowcaseValidatingState - pickItem animation = {0}", _endedBubbleAnimations.Peek());
                BubbleAnimation endedAnimation = _endedBubbleAnimations.Pop();
                // Moves on only when the Talk bubble for a pickable verdict has finished, so the
                // reaction is seen in full.
                if (endedAnimation == BubbleAnimation.TalkCheap || endedAnimation == BubbleAnimation.TalkExpensive || endedAnimation == BubbleAnimation.TalkTooCheap)
                {
                    _showcaseState = ShowcaseState.Pick;
                    _showcasePriceChanged = false;
                }
            }
        }
    }

    /// <summary>
    /// Recomputes the verdict and plays StopThinking without Talk reactions or price registration.
    /// Every verdict except Ignore then waits for the approach Thinking bubble to end, shows the
    /// type sprite for 1 second and decides. This path picks on Ignore, Cheap or Expensive, rejects
    /// TooExpensive, and sends TooCheap and OverTooExpensive back to Visiting.
    /// </summary>
    private void ShowcaseHighBudgetValidationStep(float delta)
    {
        if (_lapse > 0f)
        {
            _lapse -= delta;
            return;
        }

        if (!_showcaseSelected.itemStack)
        {
            ChangeToVisiting();
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Disable, ItemPriceInfo.Popularity.None);
            return;
        }

        if (!_showcaseValidated)
        {
            _showcaseValoration = GetPriceValoration(_showcaseSelected);
            ItemPriceInfo.Popularity popularity = ItemPriceManager.Instance.GetPopularity(_showcaseSelected.itemStack.master, _showcaseSelected.isCool);
            switch (_showcaseValoration)
            {
                case ItemPriceValoration.Ignore:
                    _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.StopThinking, ItemPriceInfo.Popularity.None);
                    break;
                case ItemPriceValoration.TooCheap:
                    _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.StopThinking, popularity);
                    _showcaseHighBudgetValidationWaitingAnimation = BubbleAnimation.Thinking;
                    break;
                case ItemPriceValoration.Cheap:
                    _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.StopThinking, popularity);
                    _showcaseHighBudgetValidationWaitingAnimation = BubbleAnimation.Thinking;
                    break;
                case ItemPriceValoration.Expensive:
                    _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.StopThinking, popularity);
                    _showcaseHighBudgetValidationWaitingAnimation = BubbleAnimation.Thinking;
                    break;
                case ItemPriceValoration.TooExpensive:
                    _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.StopThinking, popularity);
                    _showcaseHighBudgetValidationWaitingAnimation = BubbleAnimation.Thinking;
                    _overpricedShowcasesVisited++;
                    EvsaLin.Platforms.Platform.Achievements.AddToStatValue("ITEMS_HIGH_PRICE_SELL_NUM", 1f);
                    break;
                case ItemPriceValoration.OverTooExpensive:
                    _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.StopThinking, popularity);
                    _showcaseHighBudgetValidationWaitingAnimation = BubbleAnimation.Thinking;
                    break;
            }
            _showcaseValidated = true;
        }
        else if (_showcaseHighBudgetValidationWaitingAnimation == BubbleAnimation.Thinking)
        {
            if (_endedBubbleAnimations.Count > 0)
            {
                Debug.LogFormat("VisitorMind.ShowcaseHighBudgetValidationStep - _showcaseHighBudgetValidationStopThinking animation = {0}", _endedBubbleAnimations.Peek());
                // Any other ending popped here is discarded; only the Thinking bubble's end moves
                // the visitor on.
                if (_endedBubbleAnimations.Pop() == BubbleAnimation.Thinking)
                {
                    ShowBubbleWithSpriteForTime(spriteVisitorType, 1f);
                    _lapse = 1f;
                    // Leaving Thinking means the next tick, after the 1-second lapse, reaches the
                    // decision branches below.
                    _showcaseHighBudgetValidationWaitingAnimation = BubbleAnimation.Idle;
                }
            }
        }
        else if (_overpricedShowcasesVisited >= 3)
        {
            ChangeToLeaving();
        }
        else if (_showcaseValoration == ItemPriceValoration.OverTooExpensive)
        {
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Disable, ItemPriceInfo.Popularity.None);
            ChangeToVisiting();
        }
        else if (_showcaseValoration == ItemPriceValoration.TooExpensive)
        {
            _rejectedShowcasePoints.Add(new RejectedShowcaseSlot(_showcaseSelected));
            ChangeToVisiting();
        }
        else if (_showcaseValoration == ItemPriceValoration.Ignore || _showcaseValoration == ItemPriceValoration.Cheap || _showcaseValoration == ItemPriceValoration.Expensive)
        {
            _showcaseState = ShowcaseState.Pick;
            _showcasePriceChanged = false;
        }
        else
        {
            ChangeToVisiting();
        }
    }

    /// <summary>
    /// Rechecks the price every tick before taking the item. A verdict different from validation
    /// triggers an angry bubble and, once it ends, a return to Visiting. Otherwise the item is
    /// taken when the slot allows it.
    /// </summary>
    private void ShowcasePickStep(float delta)
    {
        ItemPriceValoration valoration = GetPriceValoration(_showcaseSelected);
        if (valoration != _showcaseValoration)
        {
            _showcaseValoration = valoration;
            Debug.LogFormat("VisitorMind.ShowcasePickState - Price changed");
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.TalkAngry, ItemPriceInfo.Popularity.None);
            // After this, the stored verdict matches the new one, so later ticks wait for
            // TalkAngry unless the price changes again.
            _showcasePriceChanged = true;
        }
        else if (_showcasePriceChanged)
        {
            if (_endedBubbleAnimations.Count > 0)
            {
                Debug.LogFormat("VisitorMind.ShowcasePickState - animation = {0}", _endedBubbleAnimations.Peek());
                BubbleAnimation animation = _endedBubbleAnimations.Pop();
                if (animation == BubbleAnimation.TalkAngry)
                {
                    ChangeToVisiting();
                }
            }
        }
        else if (_showcaseSelected.canPick)
        {
            // RetrieveItem may return nothing, for example if another visitor emptied the slot,
            // and then the visitor resumes Visiting.
            _pickedItem = _showcaseSelected.RetrieveItem();
            if ((bool)_pickedItem)
            {
                _popularityWhenPicking = ItemPriceManager.Instance.GetPopularity(_pickedItem.master, false);
                // Parenting the item to the visitor and drawing it above the visitor sprite lets
                // Tick carry it at the facing offset.
                _pickedItem.transform.SetParent(base.transform);
                _pickedItem.transform.Reset();
                _pickedItem.depthOrderer.SetOver(_visitorAnimations.depthOrderer);
                _showcaseState = ShowcaseState.Exit;
            }
            else
            {
                ChangeToVisiting();
            }
        }
        else
        {
            ChangeToVisiting();
        }
    }

    /// <summary>
    /// Goes straight to Paying; ShowcaseStep may then apply a deferred shock, which would save
    /// Paying as the state to resume.
    /// </summary>
    private void ShowcaseExitStep(float delta)
    {
        ChangeToPaying();
    }

    /// <summary>
    /// Same walk as ShowcaseApproachingStep, but the Thinking bubble has no popularity and there is
    /// no high-budget path.
    /// </summary>
    private void IndecisiveShowcaseApproachingStep(float delta)
    {
        if (!_showcaseSelected.itemStack)
        {
            if (m_OwnerBody.IsMoving)
            {
                m_OwnerBody.Stop();
            }
            ChangeToVisiting();
        }
        else if (m_OwnerBody.IsMoving)
        {
            return;
        }
        else if (_movingTo == MovingTo.Showcase)
        {
            _showcaseValidated = false;

            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Thinking, ItemPriceInfo.Popularity.None);
            _indecisiveShowcaseState = IndecisiveShowcaseState.Validating;

            _lapse = 1f;
            _visitorAnimations.LookTo(_showcaseSelected.point.transform.position);
            _movingTo = MovingTo.None;
        }
        else if (_showcaseSelected != null && !_showcaseSelected.point.InUse)
        {
            m_OwnerBody.Stop();
            MoveToTargetPoint(_showcaseSelected.point);
            _movingTo = MovingTo.Showcase;
        }
        else
        {
            _state = State.Leaving;
            FreeLastTargetPoint();
        }
    }

    /// <summary>
    /// After the one-second lapse, recomputes the verdict on every tick until it is one of
    /// indecisiveValorations or the item vanishes. A match starts the waiting bubble and the wait
    /// timer.
    /// </summary>
    private void IndecisiveShowcaseValidatingStep(float delta)
    {
        if (_lapse > 0f)
        {
            _lapse -= delta;
            return;
        }

        if (!_showcaseSelected.itemStack)
        {
            ChangeToVisiting();
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Disable, ItemPriceInfo.Popularity.None);
            return;
        }

        _showcaseValoration = GetPriceValoration(_showcaseSelected);
        if (indecisiveValorations.Contains(_showcaseValoration))
        {
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.IndecisiveWaiting, ItemPriceInfo.Popularity.None);
            _lapse = indicisiveWaitTime;
            // Both flags start the wait cleared, so only attention or a bird exit during this wait
            // counts.
            _hasBeenAttendedByWill = false;
            _hasBirdLeft = false;
            _indecisiveShowcaseState = IndecisiveShowcaseState.Waiting;
        }
    }

    /// <summary>
    /// Waits for attention, counting down indicisiveWaitTime. Attention leads to a pick for Cheap
    /// or Expensive, with the price opinion registered; any other verdict is rejected the same way
    /// as in ShowcaseValidatingStep. A timeout sends the visitor out of the shop.
    /// </summary>
    private void IndecisiveShowcaseWaitingStep(float delta)
    {
        if (!_showcaseSelected.itemStack)
        {
            _movingTo = MovingTo.None;
            ChangeToVisiting();
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Disable, ItemPriceInfo.Popularity.None);
        }
        else if (_hasBeenAttendedByWill)
        {
            // Unlike the regular path, TooCheap does not count as pickable here.
            bool isPickable = _showcaseValoration == ItemPriceValoration.Cheap || _showcaseValoration == ItemPriceValoration.Expensive;

            if (!isPickable)
            {
                if (_overpricedShowcasesVisited >= 3)
                {
                    ChangeToLeaving();
                }
                else if (_endedBubbleAnimations.Count > 0)
                {
                    BubbleAnimation endedAnimation = _endedBubbleAnimations.Pop();
                    if (endedAnimation == BubbleAnimation.TalkTooExpensive)
                    {
                        _rejectedShowcasePoints.Add(new RejectedShowcaseSlot(_showcaseSelected));
                        ChangeToVisiting();
                    }
                    else if (endedAnimation == BubbleAnimation.TalkAngry)
                    {
                        ChangeToVisiting();
                        _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Disable, ItemPriceInfo.Popularity.None);
                    }
                    else if (endedAnimation == BubbleAnimation.Disable)
                    {
                        ChangeToVisiting();
                    }
                }
            }
            else
            {
                _indecisiveShowcaseState = IndecisiveShowcaseState.Pick;
                _showcasePriceChanged = false;
                ItemPriceInfo.Popularity popularity = ItemPriceManager.Instance.GetPopularity(_showcaseSelected.itemStack.master, _showcaseSelected.isCool);
                switch (_showcaseValoration)
                {
                    case ItemPriceValoration.TooCheap:
                        if (popularity == ItemPriceInfo.Popularity.None || popularity == ItemPriceInfo.Popularity.Neutral)
                        {
                            if (ItemPriceManager.Instance.RegisterItemPricePerOpinion(_showcaseSelected.itemStack, ItemPriceValoration.TooCheap))
                            {
                                _visitorAnimations.PrepareItemValorationAnimation(_showcaseSelected.itemStack, ItemPriceValoration.TooCheap);
                            }
                        }
                        break;
                    case ItemPriceValoration.Cheap:
                        if (popularity == ItemPriceInfo.Popularity.None || popularity == ItemPriceInfo.Popularity.Neutral)
                        {
                            if (ItemPriceManager.Instance.RegisterItemPricePerOpinion(_showcaseSelected.itemStack, ItemPriceValoration.Cheap))
                            {
                                _visitorAnimations.PrepareItemValorationAnimation(_showcaseSelected.itemStack, ItemPriceValoration.Cheap);
                            }
                        }
                        break;
                    case ItemPriceValoration.Expensive:
                        if (popularity == ItemPriceInfo.Popularity.None || popularity == ItemPriceInfo.Popularity.Neutral)
                        {
                            if (ItemPriceManager.Instance.RegisterItemPricePerOpinion(_showcaseSelected.itemStack, ItemPriceValoration.Expensive))
                            {
                                _visitorAnimations.PrepareItemValorationAnimation(_showcaseSelected.itemStack, ItemPriceValoration.Expensive);
                            }
                        }
                        break;
                    case ItemPriceValoration.TooExpensive:
                        if (popularity == ItemPriceInfo.Popularity.None || popularity == ItemPriceInfo.Popularity.Neutral)
                        {
                            if (ItemPriceManager.Instance.RegisterItemPricePerOpinion(_showcaseSelected.itemStack, ItemPriceValoration.TooExpensive))
                            {
                                _visitorAnimations.PrepareItemValorationAnimation(_showcaseSelected.itemStack, ItemPriceValoration.TooExpensive);
                            }
                        }
                        _overpricedShowcasesVisited++;
                        EvsaLin.Platforms.Platform.Achievements.AddToStatValue("ITEMS_HIGH_PRICE_SELL_NUM", 1f);
                        break;
                    case ItemPriceValoration.OverTooExpensive:
                        if (ItemPriceManager.Instance.RegisterItemPricePerOpinion(_showcaseSelected.itemStack, ItemPriceValoration.OverTooExpensive))
                        {
                            _visitorAnimations.PrepareItemValorationAnimation(_showcaseSelected.itemStack, ItemPriceValoration.OverTooExpensive);
                        }
                        _lapse = 1f;
                        break;
                }
            }

            // Ends the waiting bubble for both outcomes of the decision.
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.StopIndecisiveWaiting, ItemPriceInfo.Popularity.None);
        }
        else if (_lapse > 0f)
        {
            _lapse -= delta;
            // A bird that came and went during the wait restarts the slot visit from Approaching.
            // _movingTo is None, so the visitor re-targets the slot before judging again.
            if (_hasBirdLeft)
            {
                _hasBirdLeft = false;
                _indecisiveShowcaseState = IndecisiveShowcaseState.Approaching;
            }
        }
        else
        {
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.StopIndecisiveWaiting, ItemPriceInfo.Popularity.None);
            ChangeToLeaving();
        }
    }

    /// <summary>
    /// Mirror of ShowcasePickStep for indecisive visitors, ending in IndecisiveShowcaseState.Exit.
    /// </summary>
    private void IndecisiveShowcasePickStep(float delta)
    {
        ItemPriceValoration valoration = GetPriceValoration(_showcaseSelected);
        if (valoration != _showcaseValoration)
        {
            _showcaseValoration = valoration;
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.TalkAngry, ItemPriceInfo.Popularity.None);
            _showcasePriceChanged = true;
        }
        else if (_showcasePriceChanged)
        {
            if (_endedBubbleAnimations.Count > 0)
            {
                BubbleAnimation animation = _endedBubbleAnimations.Pop();
                if (animation == BubbleAnimation.TalkAngry)
                {
                    ChangeToVisiting();
                }
            }
        }
        else if (_showcaseSelected.canPick)
        {
            _pickedItem = _showcaseSelected.RetrieveItem();
            if ((bool)_pickedItem)
            {
                _popularityWhenPicking = ItemPriceManager.Instance.GetPopularity(_pickedItem.master, false);
                _pickedItem.transform.SetParent(base.transform);
                _pickedItem.transform.Reset();
                _pickedItem.depthOrderer.SetOver(_visitorAnimations.depthOrderer);
                _indecisiveShowcaseState = IndecisiveShowcaseState.Exit;
            }
            else
            {
                ChangeToVisiting();
            }
        }
        else
        {
            ChangeToVisiting();
        }
    }

    /// <summary>
    /// Goes straight to Paying; no deferred shock is applied on this path.
    /// </summary>
    private void IndecisiveShowcaseExitStep(float delta)
    {
        ChangeToPaying();
    }

    /// <summary>
    /// First call walks to the slot ShopManager gives for the queue position. Arrival starts the
    /// patience timer and either places the item on the counter (position 0) or waits in line. The
    /// timer restarts on each arrival, so advancing refills patience: maxWaitingTime 20 with
    /// patientCustomers 1.5 gives 30 seconds per slot.
    /// </summary>
    private void PayingApproachingState(float delta)
    {
        if (!m_OwnerBody.IsMoving)
        {
            if (_movingTo == MovingTo.CashQueue)
            {
                _lapse = maxWaitingTime * ShopManager.Instance.shopStats["patientCustomers"];
                if (_queuePosition == 0)
                {
                    _payingState = PayingState.WaitInCashPoint;
                    // The item goes onto the counter and the cash point records this visitor as
                    // the buyer.
                    ShopManager.Instance.references.shopCash.PlaceItem(_pickedItem);
                    (_lastTargetPoint as CashPoint).visitorBuying = m_Owner;
                }
                else
                {
                    _payingState = PayingState.WaitInQueue;
                }

                // Faces up toward the counter and shows the waiting bubble, which later sub-states
                // end with StopWaiting.
                _visitorAnimations.OverrideFacingUp();
                _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Waiting, ItemPriceInfo.Popularity.None);
                _movingTo = MovingTo.None;
            }
            else
            {
                TargetPoint targetPointByQueuePosition = ShopManager.Instance.GetTargetPointByQueuePosition(_queuePosition);
                MoveToTargetPoint(targetPointByQueuePosition);
                _movingTo = MovingTo.CashQueue;
            }
        }
    }

    /// <summary>
    /// An advance message moves the visitor to the new slot through Approaching again. Running out
    /// of patience leaves the queue and credits gold computed from the item.
    /// </summary>
    private void PayingWaitInQueueState(float delta)
    {
        if (_hasToAdvanceInQueue)
        {
            _hasToAdvanceInQueue = false;
            _queuePosition = _nextQueuePosition;
            _payingState = PayingState.Approaching;
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.StopWaiting, ItemPriceInfo.Popularity.None);
        }
        else if (_lapse > 0f)
        {
            _lapse -= delta;
        }
        else
        {
            ShopManager.Instance.LeaveQueue(_queuePosition);
            _payingState = PayingState.Exit;
            _pickedItem.SetParent(base.transform, true);
            _pickedItem.depthOrderer.SetOver(_visitorAnimations.depthOrderer);
            // Amount is int(unitSellingPrice × visitorLeavePenalty × Quantity), raised by
            // indecisiveTipPercentage for indecisive visitors. Price 100, factor 0.5 and 2 units
            // give 100; a 0.2 tip makes it 120.
            int money = (int)((float)_pickedItem.unitSellingPrice * Constants.GetFloat("visitorLeavePenalty") * (float)_pickedItem.Quantity);
            if (isIndecisive)
            {
                money = (int)((float)money * (1f + Constants.GetFloat("indecisiveTipPercentage")));
            }
            HeroMerchant.Instance.addGold(money);
            HeroStatistics.Instance.RegisterItemSell(_pickedItem.master, _pickedItem.Quantity, money);
            EvsaLin.Platforms.Platform.Achievements.AddToStatValue("VISITORS_OUT_NUM", 1f);
        }
    }

    /// <summary>
    /// A completed transaction releases the queue and the cash point and forgets the item, which
    /// stays with the shop. A timeout also releases both and credits gold.
    /// </summary>
    private void PayingWaitInCashPointState(float delta)
    {
        if (_buyTransactionComplete)
        {
            _buyTransactionComplete = false;
            ShopManager.Instance.LeaveQueue(_queuePosition);
            _pickedItem = null;
            _payingState = PayingState.Exit;
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.StopWaiting, ItemPriceInfo.Popularity.None);
            (_lastTargetPoint as CashPoint).visitorBuying = null;
        }
        else if (_lapse > 0f)
        {
            _lapse -= delta;
        }
        else
        {
            ShopManager.Instance.LeaveQueue(_queuePosition);
            // The cash point must stop pointing at this visitor before it leaves.
            _payingState = PayingState.Exit;
            (_lastTargetPoint as CashPoint).visitorBuying = null;
            // Unlike the queue case, this amount is int(unitSellingPrice × visitorLeavePenalty),
            // with no quantity factor and no indecisive tip. Price 100 and factor 0.5 give 50
            // whatever the quantity.
            int money = (int)((float)_pickedItem.unitSellingPrice * Constants.GetFloat("visitorLeavePenalty"));
            _pickedItem.SetParent(base.transform, true);
            _pickedItem.depthOrderer.SetOver(_visitorAnimations.depthOrderer);
            HeroMerchant.Instance.addGold(money);
            HeroStatistics.Instance.RegisterItemSell(_pickedItem.master, _pickedItem.Quantity, money);
            EvsaLin.Platforms.Platform.Achievements.AddToStatValue("VISITORS_OUT_NUM", 1f);
        }
    }

    /// <summary>
    /// Payment is settled in the sub-states before Exit, so this only starts leaving.
    /// </summary>
    private void PayingExitState(float delta)
    {
        ChangeToLeaving();
    }

    public ItemStack PickedItem()
    {
        return _pickedItem;
    }

    /// <summary>
    /// A slot must pass the base check. A rejected slot whose price has changed returns true at
    /// once, bypassing the visited check. Otherwise the item needs a non-zero reference price and a
    /// positive selling price, and must match interestedIn. For indecisive visitors the verdict
    /// must be one of indecisiveValorations. Slots already visited are excluded last.
    /// </summary>
    protected override bool IsShowcaseInteresting(ShowcaseSlot slot)
    {
        bool passesBaseCheck = base.IsShowcaseInteresting(slot);
        if (!passesBaseCheck)
        {
            return false;
        }
        RejectedShowcaseSlot rejectedShowcaseSlot = _rejectedShowcasePoints.Find((RejectedShowcaseSlot x) => x.slot == slot);
        if (rejectedShowcaseSlot != null && rejectedShowcaseSlot.lastPrize != rejectedShowcaseSlot.slot.itemStack.unitSellingPrice)
        {
            return true;
        }

        // Items with no reference price are never offered, since their verdict would have nothing
        // to compare against.
        if (ItemPriceManager.Instance.GetCorrectPriceWithPopularity(slot.itemStack.master) == 0)
        {
            return false;
        }
        bool result = false;
        if ((bool)slot.itemStack && slot.itemStack.unitSellingPrice > 0)
        {
            switch (interestedIn)
            {
                case ItemCategory.AllItems:
                    result = true;
                    break;
                case ItemCategory.MerchantItems:
                    result = !(slot.itemStack.master is EquipmentItemMaster);
                    break;
                case ItemCategory.HeroItems:
                    result = slot.itemStack.master is EquipmentItemMaster;
                    break;
            }
        }
        if (isIndecisive)
        {
            ItemPriceValoration valoration = GetPriceValoration(slot);
            result &= indecisiveValorations.Contains(valoration);
        }
        // A visited slot is dropped here even when every earlier filter passed.
        return _showcasesVisited.Contains(slot) ? false : result;
    }

    /// <summary>
    /// True while any visitor is past Approaching at a showcase or is in Paying, so callers can
    /// tell a purchase is under way. FindObjectsOfTypeAll also returns inactive objects, and the
    /// scan runs over every mind on each call.
    /// </summary>
    public static bool IsAnyoneBuying()
    {
        VisitorMind[] minds = Resources.FindObjectsOfTypeAll<VisitorMind>();
        for (int i = 0; i < minds.Length; i++)
        {
            if ((minds[i]._state == State.Showcase && minds[i]._showcaseState != ShowcaseState.Approaching) || minds[i]._state == State.Paying)
            {
                return true;
            }
        }
        return false;
    }
}
