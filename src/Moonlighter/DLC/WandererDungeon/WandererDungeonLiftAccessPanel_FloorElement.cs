/*
 * A floor button in the lift access panel. Awake finds the Locked, Indicator and Selector child
 * images, and OnEnable/OnDisable attach or detach handlers on the SelectableEvents component. Lock
 * and Unlock set which child image shows and what a click does: an unlocked floor asks the parent
 * panel, given through Init, to enter the dungeon at this floor, and a locked one plays an error
 * shake. While the button is selected, the Selector image pulses in scale. The shake and the pulse
 * both animate that one transform, so each kills running tweens first and relies on ResetTransform
 * to restore it.
 */
using UnityEngine;
using UnityEngine.UI;
using EvsaLin.Languages.I2;
using DarkTonic.MasterAudio;
using Sirenix.OdinInspector;
using DG.Tweening;
using UnityEngine;

namespace Moonlighter.DLC.WandererDungeon
{
    public class WandererDungeonLiftAccessPanel_FloorElement : MonoBehaviour
    {
        /// <summary>
        /// Floor index passed to the parent panel; the prompt text shows it plus one, so floor 0
        /// reads as 1.
        /// </summary>
        [BoxGroup("Lift Data")]
        public int floor;
        [BoxGroup("Lift Data")]
        public Text floorText;
        private Image _locked;
        private Image _indicator;
        private Image _selector;
        private SelectableEvents _selectableEvents;
        private WandererDungeonLiftAccessPanel _parentPanel;
        /// <summary>
        /// Starts false, so a floor counts as locked until Unlock runs; only OnClick reads it.
        /// </summary>
        private bool _isUnlocked;

        [BoxGroup("While Selecting Animation")]
        public Vector3 selectingMaxScale = new Vector3(1.2f, 1.2f, 1f);
        [BoxGroup("While Selecting Animation")]
        public Vector3 selectingMinScale = new Vector3(0.8F, 0.8F, 1f);
        [BoxGroup("While Selecting Animation")]
        public float selectingDuration = 0.25f;

        [BoxGroup("Error Animation")]
        [PropertyTooltip("The offset to apply when player tries to click a locked floor")]
        public Vector3 errorOffset = new Vector3(1.5f, 0f, 1f);
        [BoxGroup("Error Animation")]
        public float errorDuration = 0.5f;
        /// <summary>
        /// Each Yoyo loop is one leg, so an odd count ends at the far side; OnComplete then snaps
        /// the selector back to zero.
        /// </summary>
        [BoxGroup("Error Animation")]
        public int errorLoops = 5;

        private void Awake()
        {
            // transform.Find returns null when a child with that exact name is missing, and
            // calling GetComponent on it then throws.
            _locked = transform.Find("Locked").GetComponent<Image>();
            _indicator = transform.Find("Indicator").GetComponent<Image>();
            _selector = transform.Find("Selector").GetComponent<Image>();
            _selectableEvents = GetComponent<SelectableEvents>();
        }
        /// <summary>
        /// Must run before a click on an unlocked floor, because EnterDungeon calls through
        /// _parentPanel.
        /// </summary>
        public void Init(WandererDungeonLiftAccessPanel parent)
        {
            _parentPanel = parent;
        }

        /// <summary>
        /// Awake runs before OnEnable, so _selectableEvents is already set here. Removing the
        /// handlers in OnDisable stops a hidden element from reacting and prevents double handlers
        /// after it is re-enabled.
        /// </summary>
        private void OnEnable()
        {
            _selectableEvents.OnMoveEvent += OnMove;
            _selectableEvents.OnClickEvent += OnClick;
            _selectableEvents.OnSelectEvent += OnSelect;
            _selectableEvents.OnDeselectEvent += OnDeselect;
        }

        private void OnDisable()
        {
            _selectableEvents.OnMoveEvent -= OnMove;
            _selectableEvents.OnClickEvent -= OnClick;
            _selectableEvents.OnSelectEvent -= OnSelect;
            _selectableEvents.OnDeselectEvent -= OnDeselect;
        }

        /// <summary>
        /// Puts the selector back at rest. Both tweens use it in OnKill, so a killed animation
        /// never leaves the selector offset or scaled.
        /// </summary>
        private void ResetTransform()
        {
            Transform selectorTransform = _selector.transform;
            selectorTransform.localPosition = Vector3.zero;
            selectorTransform.localScale = Vector3.one;
        }
        public void Unlock()
        {
            _isUnlocked = true;
            // Locked and Indicator always take opposite states, so exactly one of them shows.
            _locked.gameObject.SetActive(!_isUnlocked);
            _indicator.gameObject.SetActive(_isUnlocked);
        }
        public void Lock()
        {
            _isUnlocked = false;
            _locked.gameObject.SetActive(!_isUnlocked);
            _indicator.gameObject.SetActive(_isUnlocked);
        }
        private void EnterDungeon()
        {
            _parentPanel.EnterDungeon(this.floor);
        }
        private void GiveErrorFeedback()
        {
            MasterAudio.PlaySound("gui_selector_error");
            ResetTransform();
            Transform selectorTransform = _selector.transform;
            // The kill runs after ResetTransform and before the new start position is set, because
            // the killed pulse's OnKill calls ResetTransform and would otherwise wipe that offset.
            selectorTransform.DOKill();
            // Centres the shake on rest. With errorOffset (1.5, 0, 1), the shake starts at (-0.75,
            // 0, -0.5) and swings to (0.75, 0, 0.5), once per errorDuration.
            selectorTransform.localPosition = Vector3.zero - errorOffset * 0.5f;
            selectorTransform.DOLocalMove(selectorTransform.localPosition + errorOffset, errorDuration).SetLoops(errorLoops, LoopType.Yoyo).OnKill(ResetTransform).OnComplete(() =>
            {
                ResetTransform();
                // When the shake finishes, the pulse starts again for the selection.
                PlaySelectAnimationOnSlots();
            });
        }
        private void PlaySelectAnimationOnSlots()
        {
            Transform selectorTransform = _selector.transform;
            selectorTransform.localScale = selectingMinScale;
            selectorTransform.DOKill();
            // -1 loops repeat until the tween is killed. The pulse therefore ends through
            // StopSelectAnimationOnSlots or another DOKill, and its OnKill restores the transform.
            selectorTransform.DOScale(selectingMaxScale, selectingDuration).SetLoops(-1, LoopType.Yoyo).OnKill(ResetTransform).OnComplete(ResetTransform);
        }
        private void StopSelectAnimationOnSlots()
        {
            _selector.transform.DOKill();
        }
        private void UpdateTextWithSelectedFloor()
        {
            string locSegment = Localization.Get("WANDERER_DLC/LIFT_ACCESS_GO_TO_PORTAL");
            // Example: with floor 2, the "{[FLOOR_NUMBER]}" token in the localized line becomes
            // "3".
            string message = locSegment.Replace("{[FLOOR_NUMBER]}", (this.floor + 1).ToString());
            floorText.text = message;
        }
        #region Actions
        /// <summary>
        /// Does nothing unless this element is the current selection. Otherwise it either enters
        /// the floor or shakes.
        /// </summary>
        private void OnClick()
        {
            if (_selectableEvents.isSelected)
            {
                if (_isUnlocked)
                {
                    EnterDungeon();
                }
                else
                {
                    GiveErrorFeedback();
                }
            }
        }
        private void OnSelect()
        {
            if (_selectableEvents.isSelected)
            {
                this.floorText.text = this.floor.ToString();
                _selector.gameObject.SetActive(true);
                PlaySelectAnimationOnSlots();
                UpdateTextWithSelectedFloor();
            }
        }
        /// <summary>
        /// Hides the selector and kills its pulse only once SelectableEvents reports that the
        /// element is no longer selected.
        /// </summary>
        private void OnDeselect()
        {
            if (!_selectableEvents.isSelected)
            {
                _selector.gameObject.SetActive(false);
                StopSelectAnimationOnSlots();
            }
        }
        private void OnMove(Vector2 direction)
        {
            // Reads this element's Button navigation and compares direction.x to exactly -1 or 1.
            // A press toward a side whose select target is null plays the error shake.
            Navigation navigation = GetComponent<Button>().navigation;
            bool leftPressedButNoOptions = direction.x == -1f && navigation.selectOnLeft == null;
            bool rightPressedButNoOptions = direction.x == 1f && navigation.selectOnRight == null;
            bool isCurrentlySelected = _selectableEvents.isSelected;
            if (isCurrentlySelected && leftPressedButNoOptions || rightPressedButNoOptions)
            {
                GiveErrorFeedback();
            }
        }
        #endregion
    }
}
