/*
 * Agent for an indecisive visitor. When killed, it asks the VisitorGenerator it was given to
 * remove it, and it can broadcast a WillAttendedCustomerMessage.
 */
using UnityEngine;

namespace Moonlighter.DLC.Shop.Agents
{
    [RequireComponent(typeof(IndecisiveVisitorMind))]
    [RequireComponent(typeof(PolyNav2DBody))]
    public class IndecisiveVisitor : Agent, IVisitor
    {
        private VisitorGenerator _visitorGenerator;

        #region API

        public void SetVisitorGenerator(VisitorGenerator visitorGenerator)
        {
            _visitorGenerator = visitorGenerator;
        }

        #endregion

        #region Overrides

        protected override void OnKill()
        {
            // Skipped when SetVisitorGenerator was never called.
            if (_visitorGenerator)
            {
                _visitorGenerator.RemoveVisitor(this);
            }
        }

        #endregion

        #region ACTIONS

        public void SendWillAttendedCustomerMessage()
        {
            SendAgentMessage<WillAttendedCustomerMessage>();
        }

        #endregion
    }

    /// <summary>
    /// Carries no data; its type alone is the signal.
    /// </summary>
    public class WillAttendedCustomerMessage : AgentSystemMessage
    {
    }
}
