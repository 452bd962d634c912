/*
 * State machine driving a haggling visitor. On Start it builds an offer from its inspector
 * parameters and leaves at once if the offer or either of its items is missing. Otherwise it joins
 * the shop's quest queue and walks to the point for its queue position. It waits there until told
 * to advance, and at position 0 it registers on the QuestPoint and waits for the transaction
 * message. Then it frees its queue slot and walks to the shop exit to be destroyed. Messages only
 * set flags that Tick acts on later, and a shop-closed flag sends it leaving from any offering
 * sub-state.
 */
using Sirenix.OdinInspector;
using Moonlighter.Shop;
using UnityEngine;
using EvsaLin;

namespace Moonlighter.DLC.WandererDungeon.Shop
{
    /// <summary>
    /// Mind for the haggle visitor.
    /// </summary>
    public class HaggleVisitorMind : CommonVisitorMind
    {
        #region enums
        private enum State
        {
            OfferingHaggle,
            Leaving
        }

        private enum OfferingHaggleState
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
        #endregion
        private const string wandererDLCID = "WANDERER_DLC";

        private State _state = State.OfferingHaggle;

        private OfferingHaggleState _haggleState = OfferingHaggleState.Approaching;

        private MovingTo _movingTo = MovingTo.None;

        private const string _haggleParamsTittle = "HaggleParams";

        private bool _isShopClosed = false;

        /// <summary>
        /// Set by AdvanceInQueueMessage. WaitInQueue consumes it to move, and Approaching uses it
        /// to skip rejoining the queue.
        /// </summary>
        private bool _hasToAdvanceInQueue = false;

        private bool _questTransactionComplete = false;

        private int _nextQueuePosition;

        /// <summary>
        /// -1 until the queue assigns a slot; 0 is the quest point itself.
        /// </summary>
        private int _queuePosition = -1;

        private GameObject _leavingShopPoint;

        private HaggleOffer _activeHaggle;
        public HaggleOffer ActiveHaggle
        {
            get
            {
                return _activeHaggle;
            }
        }

        #region HaggleParams

        [BoxGroup(_haggleParamsTittle)]
		public float mimimumMod = 0.3f;

		[BoxGroup(_haggleParamsTittle)]
		public float insultMod = 0.5f;

		[BoxGroup(_haggleParamsTittle)]
		public float twiceUnitsProb = 0.3f;

		[BoxGroup(_haggleParamsTittle)]
		public float minUnitsForInitialOffer = 6;

		[BoxGroup(_haggleParamsTittle)]
		public float maxUnitsForInitialOffer = 60f;

		[BoxGroup(_haggleParamsTittle)]
		public float probWillInventories = 0.85f;

		[BoxGroup(_haggleParamsTittle)]
		public float probNormalItem = 0.15f;
		#endregion

		private void Start()
		{
			_leavingShopPoint = ShopManager.Instance.references.shopExit.gameObject;
			// The initial clamp falls as the shop's hagglersReducedItems stat rises. For example,
			// a constant of 10 and a stat of 2 give a clamp of 8.
			_activeHaggle = HaggleManager.GetNewHaggleOffer(new HaggleManager.HaggleParams{
				mimimumMod = mimimumMod,
				insultMod = insultMod,
				twiceUnitsProb = twiceUnitsProb,
				minUnitsForInitialOffer = minUnitsForInitialOffer,
				maxUnitsForInitialOffer = maxUnitsForInitialOffer,
				probWillInventories = probWillInventories,
				probNormalItem = probNormalItem,
				hasToClampItemForVisitorQuantity = true,
				initialClamp = Constants.GetInt("HaggleInitialClamp") - (int)ShopManager.Instance.shopStats["hagglersReducedItems"],
				minRandomClamp = Constants.GetInt("HaggleMinRandomClamp"),
				maxRandomClamp = Constants.GetInt("HaggleMaxRandomClamp")
			});
			// HagglerVisitorPanel reads both items of the offer, so an incomplete offer makes the
			// visitor leave instead of queueing.
			if (_activeHaggle == null || _activeHaggle.ItemForVisitor == null || _activeHaggle.ItemForWill == null)
			{
				ChangeToLeaving();
				return;
			}
			
			ChangeToOfferingHaggle();
		}

		/// <summary>
		/// Processes the message.
		/// </summary>
		/// <returns><c>true</c>, if message was processed, <c>false</c> otherwise.</returns>
		/// <param name="message">Message.</param>
		public override bool ProcessMessage(AgentSystemMessage message)
		{
			if (message is CloseShopMessage)
			{
				_isShopClosed = true;
			}
			else if (message is AdvanceInQueueMessage)
			{
				_hasToAdvanceInQueue = true;
				AdvanceInQueueMessage advanceInQueueMessage = message as AdvanceInQueueMessage;
				_nextQueuePosition = advanceInQueueMessage.nextPosition;
			}
			else if (message is QuestTransactionComplete)
			{
				_questTransactionComplete = true;
			}

			// Every message is reported as processed, including ones with no branch here.
			return true;
		}

		/// <summary>
		/// Tick the specified delta.
		/// </summary>
		/// <param name="delta">Delta.</param>
		public override void Tick(float delta)
		{
			switch (_state)
			{
				case State.OfferingHaggle:
					OfferingHaggleStep(delta);
					break;
				case State.Leaving:
					LeavingStep(delta);
					break;
			}
		}

		#region ChangeState
		protected void ChangeToOfferingHaggle()
		{
			_movingTo = MovingTo.None;
			_state = State.OfferingHaggle;
		}

		protected void ChangeToLeaving()
		{
			_movingTo = MovingTo.None;
			_state = State.Leaving;
			// Stopping the body makes the next LeavingStep see it idle and start the walk to the
			// exit.
			m_OwnerBody.Stop();
		}
		#endregion

		#region StateStep
		public void OfferingHaggleStep(float delta)
		{
			if (_isShopClosed)
			{
				ChangeToLeaving();
				return;
			}

			switch (_haggleState)
			{
				case OfferingHaggleState.Approaching:
					OfferingHaggleState_ApproachingStep(delta);
					break;
				case OfferingHaggleState.WaitInQueue:
					OfferingHaggleState_WaitInQueueStep(delta);
					break;
				case OfferingHaggleState.WaitInQuestPoint:
					OfferingHaggleState_WaitInQuestPointStep(delta);
					break;
				case OfferingHaggleState.Exit:
					OfferingHaggleState_ExitStep(delta);
					break;
			}
		}

		/// <summary>
		/// Works in two idle phases. The first frees the last target point and heads for the exit.
		/// Once the walk there ends, the object is destroyed after 0.1 seconds.
		/// </summary>
		private void LeavingStep(float delta)
		{
			if (m_OwnerBody.IsMoving)
			{
				// suponemos q seguimos andando
			}
			else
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

		#region HaggleOffer
		private void OfferingHaggleState_ApproachingStep(float delta)
		{
			if (m_OwnerBody.IsMoving)
			{
				// suponemos q seguimos andando
			}
			else
			{
				// Arriving at a queue point picks the next sub-state from the position.
				if (_movingTo == MovingTo.QuestQueue)
				{
					if (_queuePosition == 0)
					{
						// At the front the visitor registers itself on the quest point so it can
						// be served. The completion flag is cleared so a message from before
						// arrival cannot end the wait.
						_haggleState = OfferingHaggleState.WaitInQuestPoint;
						((QuestPoint)_lastTargetPoint).haggleVisitor = m_Owner as HaggleVisitor;
						_questTransactionComplete = false;
					}
					else
					{
						_haggleState = OfferingHaggleState.WaitInQueue;
					}
					
					_movingTo = MovingTo.None;
				}
				else
				{
					// When advancing, _queuePosition already holds the new slot copied by
					// WaitInQueueStep, so the queue is not asked again.
					if (!_hasToAdvanceInQueue)
					{
						_queuePosition = ShopManager.Instance.WaitInQuestQueue(m_Owner);
					}

					_hasToAdvanceInQueue = false;

					TargetPoint questTargetPoint = ShopManager.Instance.GetTargetPointByQuestQueuePosition(_queuePosition);

					// With no point for this position the visitor stays in Approaching and this
					// branch runs again on the next idle tick.
					if (questTargetPoint)
					{
						MoveToTargetPoint(questTargetPoint);
						_movingTo = MovingTo.QuestQueue;
					}
				}
			}
		}

		private void OfferingHaggleState_WaitInQueueStep(float delta)
		{
			if (_hasToAdvanceInQueue)
			{
				// Going back to Approaching makes the visitor walk to the new slot's point.
				_queuePosition = _nextQueuePosition;
				_haggleState = OfferingHaggleState.Approaching;
			}
		}

		private void OfferingHaggleState_WaitInQuestPointStep(float delta)
		{
			if (_questTransactionComplete)
			{
				_haggleState = OfferingHaggleState.Exit;
				((QuestPoint)_lastTargetPoint).haggleVisitor = null;
				// The quest queue slot is released by position before the visitor heads out.
				ShopManager.Instance.LeaveQuestQueue(_queuePosition);
			}
		}

		private void OfferingHaggleState_ExitStep(float delta)
		{
			// The Exit sub-state hands over to Leaving on the tick after the transaction ends.
			ChangeToLeaving();
		}
		#endregion
		#endregion
	}
}
