/*
 * A Unity UI dialog that types out a prompt, then offers a scrolling list of option slots, some of
 * which may be locked. ShowDialog resets the slot list, builds one info entry per option, fills
 * the visible slots from a window starting at _currentOffset, grows and fades in the background,
 * and types the text with a speed-based tween. When typing completes it waits for input and
 * selects the first slot. Slot children raise select, deselect, click and move events, which are
 * wired in Awake. Moving past the top or bottom slot scrolls the window by one, and every index
 * sent outward is the slot index plus _currentOffset. Clicking an unlocked option raises
 * OnOptionClicked and calls HideDialog, which kills the show tweens, fades out and unsubscribes
 * from pause.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using System.Text.RegularExpressions;

public class MultipleOptionsDialog : MonoBehaviour
{
    /// <summary>
    /// Per-option state built from ShowDialog's parallel lists; SetSlot reads it to choose the
    /// text, the color and whether the exclamation mark shows.
    /// </summary>
    public class MultipleOptionsSlotInfo
    {
        public string text;
        public bool isUnlocked;
        public bool hasBeenSelected;
        public bool isRead;
    }

    public RichTextColorTable colorTable;

    public Sprite spriteSelector;
    public Color regularTextColor;
    public Color notReadTextColor;
    /// <summary>
    /// The setter never stores the value itself: it calls FlipHorizontally, which toggles the flag,
    /// and only when the value differs, so assigning the current state does nothing.
    /// </summary>
    public bool IsFlippedHorizontal
    {
        get
        {
            return _flippedH;
        }
        set
        {
            if (_flippedH != value)
            {
                FlipHorizontally();
            }
        }
    }
    public bool IsFlippedVertical
    {
        get
        {
            return _flippedV;
        }
        set
        {
            if (_flippedV != value)
            {
                FlipVertically();
            }
        }
    }
    /// <summary>
    /// Thresholds in viewport space (0 to 1) used by CheckOrientation; a dialog at viewport x 0.7
    /// is past 0.65 and gets flipped horizontally.
    /// </summary>
    public float flipHValue = 0.65f;
    public float flipVValue = 0.65f;
    bool _flippedH = false;
    bool _flippedV = false;

    /// <summary>
    /// Reads the dialog's viewport position from Camera.main and flips an axis only when its wanted
    /// state differs from the current one, because each Flip call toggles rather than sets.
    /// </summary>
    public void CheckOrientation()
    {
        var p = Camera.main.WorldToViewportPoint(transform.position);
        bool newFlippedH = _flippedH, newFlippedV = _flippedV;
        newFlippedH = p.x > flipHValue;
        newFlippedV = p.y > flipVValue;
        if (newFlippedV != _flippedV)
        {
            FlipVertically();
        }
        if (newFlippedH != _flippedH)
        {
            FlipHorizontally();
        }
    }

    [ContextMenu("FlipHorizontally")]
    public void FlipHorizontally()
    {
        _flippedH = !_flippedH;
        // Axis 0 mirrors the pivot and anchors of both the root and background rects; child 0 is
        // then scaled to -1 on each flipped axis, using both flags so the other axis keeps its
        // state.
        RectTransformUtility.FlipLayoutOnAxis(transform as RectTransform, 0, false, false);
        RectTransformUtility.FlipLayoutOnAxis(_dialogBackgroundRect, 0, false, false);
        transform.GetChild(0).localScale = new Vector3(!_flippedH ? 1f : -1f, !_flippedV ? 1f : -1f);
    }

    public void FlipVertically()
    {
        _flippedV = !_flippedV;
        // Same steps as FlipHorizontally, on axis 1.
        RectTransformUtility.FlipLayoutOnAxis(transform as RectTransform, 1, false, false);
        RectTransformUtility.FlipLayoutOnAxis(_dialogBackgroundRect, 1, false, false);
        transform.GetChild(0).localScale = new Vector3(!_flippedH ? 1f : -1f, !_flippedV ? 1f : -1f);
    }

    /// <summary>
    /// Cached in Awake through fixed child indices, so reordering the prefab hierarchy breaks these
    /// lookups.
    /// </summary>
    Text _dialogText;
    CanvasGroup _dialogTextCanvas;
    CanvasGroup _dialogCanvas;
    CanvasGroup _dialogButtonsCanvas;
    Image _dialogPortrait;
    RectTransform _dialogBackgroundRect;
    Image _upArrow;
    Image _downArrow;

    /// <summary>
    /// _waitingForInput is set when typing finishes and cleared by HideDialog; _animating is true
    /// while typing and makes clicks be ignored.
    /// </summary>
    bool _waitingForInput = false;
    bool _animating = false;

    /// <summary>
    /// Tweens started by ShowDialog, kept alive so CompleteTextAnimation can finish them and
    /// HideDialog can kill them.
    /// </summary>
    private List<Tween> _showTweens = new List<Tween>();

    public List<Transform> slots;
    private List<Transform> originalSlots;
    private List<MultipleOptionsSlotInfo> _slotsInfo = new List<MultipleOptionsSlotInfo>();
    /// <summary>
    /// Index in _slotsInfo of the option shown in the first visible slot.
    /// </summary>
    private int _currentOffset = 0;
    /// <summary>
    /// Remembered so OnGamePaused can put the selection back after unpausing.
    /// </summary>
    private Selectable _lastSelectedSlot;

    /// <summary>
    /// Each event carries the option index, which is the slot index plus _currentOffset.
    /// </summary>
    public event Action<int> OnOptionSelected;
    public event Action<int> OnOptionDeselected;
    public event Action<int> OnOptionClicked;

    void Awake()
    {
        // Reparents under the object named "Canvas - GUI" found by name, so that object must exist
        // when this awakes.
        transform.SetParent(GameObject.Find("Canvas - GUI").transform);
        transform.Reset();
        _dialogCanvas = GetComponent<CanvasGroup>();
        // Child 1 of the root is the background; its child 0 is the portrait, and its child 1
        // holds the text (child 0) and the buttons group (child 1), whose children 0 and 2 are the
        // arrows.
        _dialogBackgroundRect = transform.GetChild(1).gameObject.GetRectTransform();
        _dialogPortrait = _dialogBackgroundRect.GetChild(0).GetComponent<Image>();
        _dialogText = _dialogBackgroundRect.GetChild(1).GetChild(0).GetComponent<Text>();
        _dialogTextCanvas = _dialogText.GetComponent<CanvasGroup>();
        _dialogButtonsCanvas = _dialogBackgroundRect.GetChild(1).GetChild(1).GetComponent<CanvasGroup>();
        _upArrow = _dialogButtonsCanvas.transform.GetChild(0).GetComponent<Image>();
        _downArrow = _dialogButtonsCanvas.transform.GetChild(2).GetComponent<Image>();
        // Uses the slots list as assigned in the inspector, so handlers exist for every slot,
        // including ones ShowDialog later hides.
        RegisterSlotEvents();
    }

    public void ShowDialog(string text, List<string> optionText, List<bool> isUnlocked, List<bool> hasBeenSelected, List<bool> isRead, Sprite portrait = null)
    {
        // With fewer than three options the slot list is cut to the first optionText.Count entries
        // and the rest are hidden; slots keeps that shortened list until the next call, while
        // originalSlots holds the full one.
        if (originalSlots == null)
        {
            originalSlots = slots;
        }
        slots = originalSlots;
        slots.ForEach(x => x.gameObject.SetActive(true));
        // Example: with two options the first two slots stay active and the third is hidden; with
        // three or more, every slot is kept and the extra options are reached by scrolling.
        if (optionText.Count < 3)
        {
            slots = slots.GetRange(0, optionText.Count);
            originalSlots.ForEach(x => x.gameObject.SetActive(false));
            slots.ForEach(x => x.gameObject.SetActive(true));
        }
        gameObject.SetActive(true);
        // Escape sequences written as text, such as a backslash followed by n, become real
        // characters before the text is rejoined with newlines from the pieces SplitLines(50)
        // returns.
        text = Regex.Unescape(text);
        text = String.Join("\n", text.SplitLines(50));
        if (colorTable)
        {
            text = colorTable.CheckTable(text);
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(_dialogText.rectTransform);
        if (portrait)
        {
            _dialogPortrait.gameObject.SetActive(true);
            _dialogPortrait.sprite = portrait;
            // SetUpdate(false) makes this fade follow scaled time, starting 0.2 s in.
            _dialogPortrait.DOFade(1f, 0.2f).SetDelay(0.2f).SetUpdate(false);
            _dialogPortrait.SetNativeSize();
        }
        else
        {
            _dialogPortrait.gameObject.SetActive(false);
        }

        // The window goes back to the first option before the slots are filled.
        _currentOffset = 0;
        SetSlotsInfo(optionText, isUnlocked, hasBeenSelected, isRead);
        RefreshSlots();

        // Width is the sum of the children's widths and height is their maximum; a 100x120
        // portrait beside a 300x80 text panel gives 400x120.
        Vector2 finalSize = Vector2.zero;
        for(int i = 0; i < _dialogBackgroundRect.childCount; i ++)
        {
            var rt = _dialogBackgroundRect.GetChild(i).GetRectTransform();
            finalSize.x += rt.sizeDelta.x;
            finalSize.y = Math.Max(finalSize.y, rt.sizeDelta.y);
        }
        _showTweens.Add(_dialogBackgroundRect.DOSizeDelta(finalSize, 0.2f).OnComplete(() =>
        {
            _dialogText.enabled = true;
        }).SetUpdate(false));

        // Starts at 0 so the fade-in always runs from fully transparent.
        _dialogCanvas.alpha = 0;
        _showTweens.Add(_dialogCanvas.DOFade(1, 0.1f));
        _showTweens.Add(_dialogTextCanvas.DOFade(1, 0.3f).SetDelay(0.2f));
        _dialogText.text = string.Empty;
        PlayDialogInProgressSound();
        // TextSpeed must be 0, 1 or 2 to index this array; the default 1 gives 24 characters per
        // second.
        float[] speeds = {12f, 24f, 50f};
        float speed = speeds[OptionsManager.Get("GAME", "TextSpeed", 1)];
        // The buttons fade in when typing should end: 120 characters at 24 per second gives a 5 s
        // delay.
        _showTweens.Add(_dialogButtonsCanvas.DOFade(1, 0.1f).SetDelay(text.Length/speed));

        _animating = true;
        // Speed-based DOText types at speed characters per second. On completion the delayed call
        // uses unscaled time and selects the first slot only if HideDialog has not already cleared
        // _waitingForInput.
        _showTweens.Add(_dialogText.DOText(text, speed, true).SetEase(Ease.Linear).SetSpeedBased().OnComplete(() =>
        {
            _waitingForInput = true;
            StopDialogInProgressSound();
            DOVirtual.DelayedCall(0.2f, () =>
            {
                if (_waitingForInput)
                {
                    GetSlotSelectable(slots[0]).Select();
                    RefreshArrows();
                }
            }, true);
            _animating = false;
        }).SetUpdate(false));
        // Without this, finished tweens would be auto-killed and later Complete or Kill calls
        // would not reach them.
        _showTweens.ForEach(x => x.SetAutoKill(false));
        // HideDialog removes this subscription.
        GameManager.OnGamePaused += OnGamePaused;
        Debug.Log("Show");
    }

    /// <summary>
    /// Selected and read are ANDed with unlocked (and read also with selected), so a locked option
    /// is never marked selected or read. Each flag list must be at least as long as options.
    /// </summary>
    private void SetSlotsInfo(List<string> options, List<bool> isUnlockedList, List<bool> hasBeenSelectedList, List<bool> isReadList)
    {
        _slotsInfo.Clear();
        for (int i = 0; i < options.Count; i++)
        {
            MultipleOptionsSlotInfo newInfo = new MultipleOptionsSlotInfo();
            newInfo.text = options[i];
            newInfo.isUnlocked = isUnlockedList[i];
            newInfo.hasBeenSelected = isUnlockedList[i] && hasBeenSelectedList[i];
            newInfo.isRead = isUnlockedList[i] && hasBeenSelectedList[i] && isReadList[i];
            _slotsInfo.Add(newInfo);
        }
    }

    /// <summary>
    /// An out-of-range index is ignored, the flags are stored as given without the AND rules, and
    /// nothing is redrawn until RefreshSlots runs.
    /// </summary>
    public void SetSlotInfo(int index, string title, bool isUnlocked, bool hasBeenSelected, bool isRead)
    {
        if (_slotsInfo.Count > index)
        {
            _slotsInfo[index].text = title;
            _slotsInfo[index].isUnlocked = isUnlocked;
            _slotsInfo[index].hasBeenSelected = hasBeenSelected;
            _slotsInfo[index].isRead = isRead;
        }
    }

    public void RefreshSlots()
    {
        // Example: five options, three slots and offset 2 show options 2, 3 and 4.
        List<MultipleOptionsSlotInfo> visibleSlots = _slotsInfo.GetRange(_currentOffset, slots.Count);
        for (int i = 0; i < slots.Count; i++)
        {
            SetSlot(slots[i], visibleSlots[i].text, visibleSlots[i].isUnlocked, visibleSlots[i].hasBeenSelected, visibleSlots[i].isRead);
        }
    }

    /// <summary>
    /// A locked option shows "???" in the regular color. An unlocked read option uses the regular
    /// color. An unlocked unread option uses notReadTextColor and shows the exclamation mark only
    /// if it has never been selected.
    /// </summary>
    private void SetSlot(Transform slotTransform, string option, bool isUnlocked, bool hasBeenSelected, bool isRead)
    {
        Text slotText = GetSlotText(slotTransform);
        if (!isUnlocked)
        {
            slotText.text = "???";
            slotText.color = regularTextColor;
            GetSlotExclamationMark(slotTransform).enabled = false;
        }
        else
        {
            slotText.text = option;
            if (isRead)
            {
                slotText.color = regularTextColor;
                GetSlotExclamationMark(slotTransform).enabled = false;
            }
            else
            {
                slotText.color = notReadTextColor;
                if (hasBeenSelected)
                {
                    GetSlotExclamationMark(slotTransform).enabled = false;
                }
                else
                {
                    GetSlotExclamationMark(slotTransform).enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Slot layout: child 0 carries the Text, Selectable and SelectableEvents, child 1 the selector
    /// image and child 2 the exclamation mark; each getter returns null when the child is missing.
    /// </summary>
    private Text GetSlotText(Transform t)
    {
        if (t.childCount > 0)
        {
            return t.GetChild(0).GetComponent<Text>();
        }
        return null;
    }

    private Image GetSlotSelector(Transform t)
    {
        if (t.childCount > 1)
        {
            return t.GetChild(1).GetComponent<Image>();
        }
        return null;
    }

    private Image GetSlotExclamationMark(Transform t)
    {
        if (t.childCount > 2)
        {
            return t.GetChild(2).GetComponent<Image>();
        }
        return null;
    }

    private Selectable GetSlotSelectable(Transform t)
    {
        if (t.childCount > 0)
        {
            return t.GetChild(0).GetComponent<Selectable>();
        }
        return null;
    }

    private SelectableEvents GetSlotSelectableEvents(Transform t)
    {
        if (t.childCount > 0)
        {
            return t.GetChild(0).GetComponent<SelectableEvents>();
        }
        return null;
    }

    public void MoveToPrevious()
    {
        if (_currentOffset > 0)
        {
            // Clearing the selection makes the following Select raise deselect and select again,
            // even though the same slot object stays selected, so listeners get the new option
            // index.
            EventSystem.current.SetSelectedGameObject(null);
            _currentOffset--;
            RefreshSlots();
            var slotToSelect = GetSlotSelectable(slots[0]);
            slotToSelect.Select();
            RefreshArrows();
        }
    }

    public void MoveToNext()
    {
        // With five options and three slots the offset can grow from 0 to 2 and then stops.
        if (_currentOffset + slots.Count < _slotsInfo.Count)
        {
            EventSystem.current.SetSelectedGameObject(null);
            _currentOffset++;
            RefreshSlots();
            var slotToSelect = GetSlotSelectable(slots[slots.Count-1]);
            slotToSelect.Select();
            RefreshArrows();
        }
    }

    public void RegisterSlotEvents()
    {
        for (int i = 0; i < slots.Count; i++)
        {
            // Copied so each handler captures its own slot index instead of the shared loop
            // variable.
            int index = i;
            SelectableEvents events = GetSlotSelectableEvents(slots[i]);
            events.OnSelectEvent += () =>
            {
                OnSlotSelected(index);
            };
            events.OnDeselectEvent += () =>
            {
                OnSlotDeselected(index);
            };
            events.OnClickEvent += () =>
            {
                OnClickEvent(index);
            };
            events.OnMoveEvent += (dir) =>
            {
                OnMoveEvent(index, dir);
            };
        }
    }

    public void OnSlotSelected(int slotIndex)
    {
        Debug.LogFormat("MultipleOptionsDebug - OnSlotSelected: {0}",slotIndex);
        Transform selectedSlot = slots[slotIndex];
        // Swaps in the selector sprite, plays the punch animation and reports the option index.
        _lastSelectedSlot = GetSlotSelectable(selectedSlot);
        Image selector = GetSlotSelector(selectedSlot);
        selector.overrideSprite = spriteSelector;
        PlaySelectedAnimation(selector.rectTransform);
        if (OnOptionSelected != null)
        {
            OnOptionSelected(slotIndex + _currentOffset);
        }
    }

    public void OnSlotDeselected(int slotIndex)
    {
        Debug.LogFormat("MultipleOptionsDebug - OnSlotDeselected: {0}",slotIndex);
        Transform selectedSlot = slots[slotIndex];
        Image selector = GetSlotSelector(selectedSlot);
        selector.overrideSprite = null;
        if (OnOptionDeselected != null)
        {
            OnOptionDeselected(slotIndex + _currentOffset);
        }
    }

    public void OnClickEvent(int slotIndex)
    {
        // Clicks are ignored while text is typing, and a locked option raises no event and leaves
        // the dialog open.
        if (_animating)
        {
            return;
        }
        if (_slotsInfo[slotIndex + _currentOffset].isUnlocked)
        {
            if (OnOptionClicked != null)
            {
                OnOptionClicked(slotIndex + _currentOffset);
            }
            HideDialog();
        }
    }

    public void OnMoveEvent(int slotIndex, Vector2 dir)
    {
        // Only moving up from the top slot or down from the bottom slot scrolls; other moves are
        // left to normal UI navigation.
        if (slotIndex == 0 && dir.y > 0)
        {
            MoveToPrevious();
        }
        else if(slotIndex == slots.Count - 1 && dir.y < 0)
        {
            MoveToNext();
        }
    }

    public bool IsWaitingForInput()
    {
        return _waitingForInput;
    }

    public bool IsAnimatingText()
    {
        return _animating;
    }

    public void CompleteTextAnimation()
    {
        // Completing with callbacks runs the typing OnComplete, so input waiting starts and the
        // typing sound stops.
        _showTweens.ForEach(x => x.Complete(true));
        PlayCompleteDialogSound();
    }

    public void HideDialog(Action callback = null)
    {
        // Kill(true) completes each tween first, which runs the typing callback and sets
        // _waitingForInput; it must be cleared after this call.
        _showTweens.ForEach(x => x.Kill(true));
        _waitingForInput = false;
        _showTweens.Clear();
        _dialogTextCanvas.DOFade(0, 0.1f);
        _dialogButtonsCanvas.DOFade(0, 0.1f);
        // After the delayed fade the callback runs and the background shrinks to 32x32, ready for
        // the next ShowDialog size tween.
        _dialogCanvas.DOFade(0, 0.2f).OnComplete(() =>
        {
            if (callback != null) callback();
            _dialogBackgroundRect.sizeDelta = Vector2.one * 32;
        }).SetDelay(0.1f);
        EventSystem.current.SetSelectedGameObject(null);
        GameManager.OnGamePaused -= OnGamePaused;
        Debug.Log("Hide");
    }

    public void PlayCompleteDialogSound()
    {
        MasterAudio.PlaySound("gui_citizen_dialogue");
        MasterAudio.StopAllOfSound("gui_citizen_dialogue");
    }

    public void PlayDialogInProgressSound()
    {
        MasterAudio.PlaySound("gui_citizen_dialogue");
    }

    public void StopDialogInProgressSound()
    {
        MasterAudio.StopAllOfSound("gui_citizen_dialogue");
    }

    protected void PlaySelectedAnimation(RectTransform rect)
    {
        // Restart returns how many tweens on this rect were restarted; only when none exist is a
        // new one created.
        int id = DOTween.Restart(rect);

        if (id == 0)
        {
            Vector2 initialSize = rect.sizeDelta;
            // From() animates from the scaled size back to the current one over 0.3 s, and OnKill
            // restores the original size if the tween is cut short.
            rect.DOSizeDelta(rect.sizeDelta * Constants.GetFloat("inventorySlotSelectPunchValue"), 0.3f).From().OnKill(() =>
            {
                rect.sizeDelta = initialSize;
            });
        }
    }

    /// <summary>
    /// The up arrow shows when the offset is above 0 and the down arrow when options remain below
    /// the window; with five options, three slots and offset 1, both show. A fade starts only when
    /// alpha is not already at its target.
    /// </summary>
    void RefreshArrows()
    {
        if (_currentOffset > 0)
        {
            Color upColor = _upArrow.color;
            if (upColor.a < 1)
            {
                _upArrow.DOKill(false);
                _upArrow.DOFade(1f, 0.1f);
            }
        }
        else
        {
            Color upColor = _upArrow.color;
            if (upColor.a > 0)
            {
                _upArrow.DOKill(false);
                _upArrow.DOFade(0f, 0.1f);
            }
        }
        if (_currentOffset < _slotsInfo.Count - slots.Count)
        {
            Color downColor = _downArrow.color;
            if (downColor.a < 1)
            {
                _downArrow.DOKill(false);
                _downArrow.DOFade(1f, 0.1f);
            }
        }
        else if (_downArrow.color.a > 0)
        {
            _downArrow.DOKill(false);
            _downArrow.DOFade(0f, 0.1f);
        }
    }

    public void OnGamePaused(bool isGamePaused)
    {
        // On unpause the selection returns to the last selected slot, or to the first slot if none
        // was selected.
        if (!isGamePaused)
        {
            if (_lastSelectedSlot != null)
            {
                _lastSelectedSlot.Select();
            }
            else
            {
                GetSlotSelectable(slots[0]).Select();
            }
        }
    }
}
