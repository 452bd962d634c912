/*
 * Mind of a visitor who comes to the shop's quest counter to offer a quest or to settle one the
 * hero took earlier. Start picks a quest the slot qualifies for and records it in a static list,
 * so visitors present at the same time don't offer the same quest. GiveQuest walks the visitor
 * through the quest queue to the quest point and waits there for the shop to finish the
 * transaction. No quest, a closed shop or a finished transaction leads to Leaving, which walks to
 * the exit and destroys the visitor. Messages only set flags that the next Tick reads.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class QuestVisitorMind : CommonVisitorMind
{
    public enum QuestVisitorType
    {
        Merchant,
        Hero,
    }

    public ActiveQuest ActiveQuest { get { return _activeQuest; } }
    /// <summary>
    /// Null when nothing qualified; replaced by the active quest's own quest when the visitor
    /// returns for it.
    /// </summary>
    public Quest selectedQuest;

    public QuestVisitorType visitorType;

    private enum State
    {
        GiveQuest,
        Leaving
    }

    private enum GiveQuestState
    {
        Approaching,
        WaitInQueue,
        WaitInQuestPoint,
        Exit
    }

    private enum MovingTo
    {
        None,
        LeavingPoint,
        QuestQueue
    }

    /// <summary>
    /// Shared by every visitor; each one adds its quest in Start and removes it at the exit step or
    /// when destroyed.
    /// </summary>
    public static List<Quest> currentVisitorsPendingQuests = new List<Quest>();

    private State _state;
    private GiveQuestState _giveQuestState;
    private MovingTo _movingTo;

    private bool _isShopClosed;
    private bool _hasToAdvanceInQueue;
    private bool _questTransactionComplete;
    public bool hasReturnedForQuest;
    /// <summary>
    /// Set from outside; read only for a returning visitor, where it decides whether the reward is
    /// paid.
    /// </summary>
    public bool questFulfilled;

    private bool _questAccepted;
    /// <summary>
    /// -1 until the shop assigns a place; 0 is the quest point itself.
    /// </summary>
    private int _queuePosition = -1;
    private int _nextQueuePosition;
    private GameObject _leavingShopPoint;
    private ActiveQuest _activeQuest;

    void Start()
    {
        _leavingShopPoint = ShopManager.Instance.references.shopExit.gameObject;
        
        GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;
        // Takes the highest of bits 1 to 4 set in the defeated mask, starting from 1. Example: a
        // mask with bits 2 and 3 set gives 3, and an empty mask gives 1.
        int maxCultureDefeated = 1;
        for (int i=1; i<5; ++i)
        {
            if ((currentGameSlot.culturesDefeated & (1 << i)) > 0)
                maxCultureDefeated = i;
        }

        // A quest qualifies when its culture index is at most that value, its floor has been
        // visited in its culture, its giver type matches this visitor, and neither the hero nor
        // another visitor present holds it.
        var availableQuests = QuestManager.GetQuests(x => (int)x.culture <= maxCultureDefeated &&
                                                     x.floor <= currentGameSlot.maxDungeonLevelVisited[(int)x.culture] &&
                                                     x.giverType == visitorType &&
                                                     HeroMerchant.Instance.activeQuests.Find(y => y.quest == x) == null &&
                                                     currentVisitorsPendingQuests.Contains(x) == false);
        selectedQuest = availableQuests.GetRandom();
        AddSelectedQuest();

        // With no quest picked, the visitor heads straight for the exit.
        if (selectedQuest != null)
        {
            ChangeToGiveQuest();
            
            // A kill quest loads the common enemy prefabs and those of the quest's culture.
            if (!string.IsNullOrEmpty(selectedQuest.killQuestTarget))
            {
                EnemiesPrefabRegister.LoadCommonBundle();
                EnemiesPrefabRegister.LoadBundle(selectedQuest.culture);
            }
        }
        else
        {
            ChangeToLeaving();
        }
    }

    void OnDestroy()
    {
        // Covers visitors destroyed before the exit step; removing a quest that isn't in the list
        // does nothing.
        RemoveSelectedQuest();
    }

    public override bool ProcessMessage(AgentSystemMessage message)
    {
        if (message is CloseShopMessage)
        {
            _isShopClosed = true;
        }
        else if (message is AdvanceInQueueMessage)
        {
            _hasToAdvanceInQueue = true;
            var advanceMessage = message as AdvanceInQueueMessage;
            _nextQueuePosition = advanceMessage.nextPosition;
        }
        else if (message is QuestTransactionComplete)
        {
            _questTransactionComplete = true;
            _questAccepted = (message as QuestTransactionComplete).accepted;
        }
        else if (message is HasReturnedForQuestMessage)
        {
            hasReturnedForQuest = true;
            var hasReturnedForQuestMessage = message as HasReturnedForQuestMessage;
            _activeQuest = hasReturnedForQuestMessage.activeQuest;
            // The randomly picked quest goes back to the pool before the returned one replaces it.
            RemoveSelectedQuest();
            selectedQuest = _activeQuest.quest;
        }

        return true;
    }

    public override void Tick(float delta)
    {
        switch (_state)
        {
            case State.GiveQuest:
                GiveQuestStep(delta);
                break;

            case State.Leaving:
                LeavingStep(delta);
                break;
        }
    }

    protected void ChangeToGiveQuest()
    {
        _movingTo = MovingTo.None;
        _state = State.GiveQuest;
    }

    protected void ChangeToLeaving()
    {
        _movingTo = MovingTo.None;
        _state = State.Leaving;
        // Stopping the body lets LeavingStep see it idle and head for the exit on the next tick.
        m_OwnerBody.Stop();
    }

    public void GiveQuestStep(float delta)
    {
        // A closed shop overrides every sub-state, even while waiting at the quest point.
        if (_isShopClosed)
        {
            ChangeToLeaving();
            return;
        }

        switch (_giveQuestState)
        {
            case GiveQuestState.Approaching:
                GiveQuest_ApproachingStep(delta);
                break;

            case GiveQuestState.WaitInQueue:
                GiveQuest_WaitInQueueStep(delta);
                break;

            case GiveQuestState.WaitInQuestPoint:
                GiveQuest_WaitInQuestPointStep(delta);
                break;

            case GiveQuestState.Exit:
                GiveQuest_ExitStep(delta);
                break;
        }
    }

    void LeavingStep(float delta)
    {
        // The first idle tick sends the visitor to the exit; the idle tick after arrival destroys
        // it 0.1 seconds later.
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
    }

    void GiveQuest_ApproachingStep(float delta)
    {
        if (!m_OwnerBody.IsMoving)
        {
            if (_movingTo == MovingTo.QuestQueue)
            {
                // Reaching place 0 registers the visitor on the quest point and clears any
                // transaction flag left from before.
                if (_queuePosition == 0)
                {
                    _giveQuestState = GiveQuestState.WaitInQuestPoint;
                    (_lastTargetPoint as QuestPoint).questVisitor = m_Owner as QuestVisitor;

                    _questTransactionComplete = false;
                }
                else
                {
                    _giveQuestState = GiveQuestState.WaitInQueue;
                }

                _movingTo = MovingTo.None;
            }
            else
            {
                // A visitor told to advance already has its new place from the message, so it
                // doesn't join the queue again.
                if (!_hasToAdvanceInQueue)
                {
                    _queuePosition = ShopManager.Instance.WaitInQuestQueue(m_Owner);
                }
                
                _hasToAdvanceInQueue = false;
                var nextPoint = ShopManager.Instance.GetTargetPointByQuestQueuePosition(_queuePosition);
                // Without a point for that place the visitor stays put and tries again next tick.
                if (nextPoint)
                {
                    MoveToTargetPoint(nextPoint);
                    _movingTo = MovingTo.QuestQueue;
                }
            }
        }
    }

    void GiveQuest_WaitInQueueStep(float delta)
    {
        if (_hasToAdvanceInQueue)
        {
            // Takes the place sent with the message and walks there through Approaching.
            _queuePosition = _nextQueuePosition;
            _giveQuestState = GiveQuestState.Approaching;
        }
    }

    void GiveQuest_WaitInQuestPointStep(float delta)
    {
        if (_questTransactionComplete)
        {
            if (hasReturnedForQuest)
            {
                if (questFulfilled)
                {
                    float ngpMultiplier = 0f;

                    GameSlot gameSlot = GameManager.Instance.currentGameSlot;
                    bool isPreDlcNG = gameSlot.gameType == GameSlot.GameType.NewGamePlus &&
                        !gameSlot.wasDlcCompleted;
                    bool isPostDlcNGP = gameSlot.gameType == GameSlot.GameType.NewGamePlus &&
                        gameSlot.wasDlcCompleted;
                    if (isPreDlcNG)
                    {
                        ngpMultiplier = Constants.GetFloat("ngpItemsValueFactor");
                    }
                    if (isPostDlcNGP)
                    {
                        ngpMultiplier = Constants.GetFloat("ngpPostDLCItemsValueFactor");
                    }
                    // Outside New Game Plus the reward is unchanged. Example: a reward of 500 with
                    // a factor of 1.5 pays 750, and the cast drops any fraction.
                    float priceModifier = GameManager.Instance.currentGameSlot.gameType != GameSlot.GameType.NewGamePlus ? 1 : ngpMultiplier;

                    HeroMerchant.Instance.addGold((int) (_activeQuest.quest.reward * priceModifier));
                    // The delivered item is taken from the first child of the quest spot and
                    // carried off as a child of the visitor, drawn over it.
                    ItemStack itemStack = ShopManager.Instance.references.shopQuest.transform.GetChild(0).GetComponent<ItemStack>();
                    itemStack.transform.parent = transform;
                    itemStack.transform.Reset();
                    itemStack.depthOrderer.SetOver(_visitorAnimations.depthOrderer);
                }
            }
            else
            {
                // An acceptance is ignored when the hero already holds the maximum number of
                // active quests.
                if (_questAccepted && HeroMerchant.Instance.activeQuests.Count < Constants.GetInt("maxActiveQuests"))
                {
                    HeroMerchant.Instance.activeQuests.Add(new ActiveQuest(selectedQuest, m_Owner as QuestVisitor));
                }
            }
            
            _giveQuestState = GiveQuestState.Exit;
            (_lastTargetPoint as QuestPoint).questVisitor = null;

            // Hands this visitor's place back to the shop's quest queue.
            ShopManager.Instance.LeaveQuestQueue(_queuePosition);
        }
    }

    void GiveQuest_ExitStep(float delta)
    {
        // Returns the quest to the pool before the visitor leaves.
        RemoveSelectedQuest();
        ChangeToLeaving();
    }

    void AddSelectedQuest()
    {
        if (selectedQuest != null)
        {
            currentVisitorsPendingQuests.Add(selectedQuest);
        }
    }

    void RemoveSelectedQuest()
    {
        if (selectedQuest != null)
        {
            currentVisitorsPendingQuests.Remove(selectedQuest);
        }
    }
}
