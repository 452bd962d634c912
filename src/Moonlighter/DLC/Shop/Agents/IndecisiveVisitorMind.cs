/*
 * Makes the visitor interactable only in the IndecisiveShowcase state with its showcase sub-state
 * at Waiting. Tick keeps the collider matching that condition, and IsInstantActionBlocked uses the
 * same test.
 */
using UnityEngine;

namespace Moonlighter.DLC.Shop.Agents
{
    public class IndecisiveVisitorMind : VisitorMind, IActionable
    {
        public Collider2D _collider2D;

        #region Overrides

        public override void Tick(float delta)
        {
            // Both states are captured before base.Tick so a transition made during it can be
            // detected.
            State prevState = _state;
            IndecisiveShowcaseState prevShowcaseState = _indecisiveShowcaseState;
            
            base.Tick(delta);
            
            // Runs on every tick, so the collider is off whenever the sub-state is not Waiting.
            if (_indecisiveShowcaseState != IndecisiveShowcaseState.Waiting)
            {
                _collider2D.enabled = false;
            }

            // Collider behaviour depends on both states
            if (prevState != _state || prevShowcaseState != _indecisiveShowcaseState)
            {
                // This is the only place that turns the collider on, and only on a state change. A
                // collider disabled elsewhere while already Waiting stays off.
                _collider2D.enabled = (_state == State.IndecisiveShowcase &&
                    _indecisiveShowcaseState == IndecisiveShowcaseState.Waiting);
            }
        }

        #endregion

        #region IActionable implementation

        public string GetInstantActionText()
        {
            return EvsaLin.Languages.I2.Localization
                .Get("WANDERER_DLC/ACTION_TRIGGER_ATTEND");
        }

        public string GetLongPressedActionText()
        {
            // The long press is always blocked, so this text is not shown.
            return string.Empty;
        }

        public bool IsInstantActionBlocked()
        {
            // Determining whether or not instant actions can be received depends on the
            //  current action and state
            return _state != State.IndecisiveShowcase ||
                _indecisiveShowcaseState != IndecisiveShowcaseState.Waiting;
        }

        public bool IsLongPressedActionBlocked()
        {
            return true;
        }

        #endregion

        #region Collision

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Both trigger handlers match the player but do nothing.
            if (other.CompareTag("Player"))
            {
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.CompareTag("Player"))
            {
            }
        }

        #endregion
    }
}
