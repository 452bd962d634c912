/*
 * A two-choice dialog under the GUI canvas: it types out a message with an optional portrait, then
 * shows two option buttons and selects the first. Awake finds every part by child index and wires
 * each option's events; Init stores what the options do, and ShowDialog sizes the box and starts
 * the fade and typing tweens kept in _showTweens. Submitting while text is still typing is
 * ignored; otherwise HideDialog fades the box out and the chosen callback runs. The box flips
 * itself to stay on screen and listens for unpause only between ShowDialog and HideDialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using DarkTonic.MasterAudio;
using DG.Tweening;
using EvsaLin;
using EvsaLin.Languages;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class OptionsDialog : MonoBehaviour
{

    /// <summary>
    /// Current mirror state; only FlipHorizontally and FlipVertically change these two flags.
    /// </summary>
    private bool _flippedH;
    private bool _flippedV;

    private Text _dialogText;
    private Text _option1Text;
    private Text _option2Text;

    private CanvasGroup _dialogTextCanvas;
    private CanvasGroup _dialogCanvas;
    private CanvasGroup _dialogButtonsCanvas;

    private Image _dialogPortrait;
    private Image _option1Base;
    private Image _option2Base;
    private Image _option1Selector;
    private Image _option2Selector;

    private RectTransform _dialogBackgroundRect;

    private Selectable _option1Selectable;

    public RichTextColorTable colorTable;

    private Action _option1Callback;
    private Action _option2Callback;

    /// <summary>
    /// Every tween started by ShowDialog. Auto-kill is turned off so CompleteTextAnimation can
    /// finish them and HideDialog can kill them later.
    /// </summary>
    private List<Tween> _showTweens = new List<Tween>();

    public Sprite spriteSelector;

    /// <summary>
    /// Padding around the content: x and z add to the width, y and w to the height.
    /// </summary>
    public Vector4 offset;

    /// <summary>
    /// Gap between the options; GetSize adds 1.2 times this value to the height.
    /// </summary>
    public float optionsSpacing;
    /// <summary>
    /// Minimum box width, applied after the portrait is added.
    /// </summary>
    public float optionsFakeWidth;

    Tween _selectorLeftTween;
    Tween _selectorRightTween;

    /// <summary>
    /// True from the end of typing until HideDialog; the delayed auto-select checks it so a dialog
    /// already hidden does not grab focus.
    /// </summary>
    private bool _waitingForInput = false;
    /// <summary>
    /// True while the text is typing; both submit handlers return early while it is set.
    /// </summary>
    private bool _animating = false;
    
    
    /// <summary>
    /// Setting the current value does nothing, because a flip only happens when the value differs.
    /// </summary>
    public bool IsFlippedHorizontal
    {
        get => _flippedH;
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
        get => _flippedV;
        set
        {
            if (_flippedV != value)
            {
                FlipVertically();
            }
        }
    }
    
    /// <summary>
    /// Converts the position into viewport space, where 0 to 1 spans the screen. The box flips
    /// horizontally when x is past 0.65 and vertically when y is past 0.65. For example, at
    /// viewport x = 0.8 with no horizontal flip yet, FlipHorizontally runs once. Camera.main must
    /// exist.
    /// </summary>
    public void CheckOrientation()
    {
        Vector3 target = Camera.main.WorldToViewportPoint(transform.position);
        
        bool horizontal = _flippedH;
        bool vertical = _flippedV;

        horizontal = target.x > 0.65f;
        vertical = target.y > 0.65f;

        if (vertical != _flippedV)
        {
            FlipVertically();
        }

        if (horizontal != _flippedH)
        {
            FlipHorizontally();
        }
    }

    /// <summary>
    /// Toggles the flag and mirrors both rects on the x axis. Child 0's scale is then rebuilt from
    /// both flags, so with both flips active it becomes (-1,-1).
    /// </summary>
    public void FlipHorizontally()
    {
        _flippedH = !_flippedH;
        
        RectTransformUtility.FlipLayoutOnAxis(transform as RectTransform, 0, false, false);
        RectTransformUtility.FlipLayoutOnAxis(_dialogBackgroundRect, 0, false, false);

        transform.GetChild(0).localScale = new Vector3(_flippedH ? -1 : 1, _flippedV ? -1 : 1);
    }

    public void FlipVertically()
    {
        _flippedV = !_flippedV;
        
        RectTransformUtility.FlipLayoutOnAxis(transform as RectTransform, 1, false, false);
        RectTransformUtility.FlipLayoutOnAxis(_dialogBackgroundRect, 1, false, false);

        transform.GetChild(0).localScale = new Vector3(_flippedH ? -1 : 1, _flippedV ? -1 : 1);
    }

    /// <summary>
    /// Moves under the object named "Canvas - GUI" and resets the transform. A fixed hierarchy is
    /// required: child 1 is the background, whose children 0, 1 and 2 are the portrait, the text
    /// and the button group. Each option in the group has its text at child 0 and its selector at
    /// child 1.
    /// </summary>
    private void Awake()
    {
        transform.SetParent(GameObject.Find("Canvas - GUI").transform);
        transform.Reset();
        
        _dialogCanvas = GetComponent<CanvasGroup>();
        
        _dialogBackgroundRect = transform.GetChild(1).gameObject.GetRectTransform();
        _dialogPortrait = _dialogBackgroundRect.GetChild(0).GetComponent<Image>();
        _dialogText = _dialogBackgroundRect.GetChild(1).GetComponent<Text>();
        _dialogTextCanvas = _dialogText.GetComponent<CanvasGroup>();

        _dialogButtonsCanvas = _dialogBackgroundRect.GetChild(2).GetComponent<CanvasGroup>();

        _option1Base = _dialogButtonsCanvas.transform.GetChild(0).GetComponent<Image>();
        _option1Text = _option1Base.transform.GetChild(0).GetComponent<Text>();
        _option1Selector = _option1Base.transform.GetChild(1).GetComponent<Image>();
        _option1Selectable = _option1Text.GetComponent<Selectable>();

        _option2Base = _dialogButtonsCanvas.transform.GetChild(1).GetComponent<Image>();
        _option2Text = _option2Base.transform.GetChild(0).GetComponent<Text>();
        _option2Selector = _option2Base.transform.GetChild(1).GetComponent<Image>();

        // The three handlers, in order: the first shows the selector sprite with a punch
        // animation, the second clears it, and the third submits.
        _option1Text.GetComponent<SelectableEvents>().Init(() =>
        {
            _option1Selector.overrideSprite = spriteSelector;
            PlaySelectedAnimation(_option1Selector.rectTransform);
        }, ()=>
        {
            _option1Selector.overrideSprite = null;
        }, () =>
        {
            if (_animating)
            {
                return;
            }
            
            // The dialog starts hiding before the option's callback runs; a callback left null is
            // allowed.
            HideDialog();

            _option1Callback?.Invoke();
        });

        _option2Text.GetComponent<SelectableEvents>().Init(() =>
        {
            _option2Selector.overrideSprite = spriteSelector;
            PlaySelectedAnimation(_option2Selector.rectTransform);
        }, ()=>
        {
            _option2Selector.overrideSprite = null;
        }, () =>
        {
            if (_animating)
            {
                return;
            }
            HideDialog();
            _option2Callback?.Invoke();
        });
    }

    public void ShowDialog(string text, string option1Text, string option2Text, Sprite portrait = null, Material portraitMaterial = null)
    {
        gameObject.SetActive(true);

        // Passing true completes any running fades on these canvases before the new ones start.
        _dialogTextCanvas.DOKill(true);
        _dialogButtonsCanvas.DOKill(true);
        _dialogCanvas.DOKill(true);
        
        // Turns escape sequences written in the text, such as \n, into real characters.
        text = Regex.Unescape(text);
        
        text = string.Join("\n", text.SplitLines(20));

        if (colorTable)
        {
            text = colorTable.CheckTable(text);
        }
        
        _option1Text.text = option1Text;
        _option2Text.text = option2Text;

        _dialogText.text = text;
        
        // Rebuilds the layout so the text's preferred size matches the new text before GetSize
        // measures it.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_dialogText.rectTransform);

        Vector2 size = GetSize();

        if (portrait)
        {
            if (portraitMaterial)
            {
                _dialogPortrait.material = portraitMaterial;
            }

            _dialogPortrait.sprite = portrait;

            _dialogPortrait.DOFade(1, 0.2f).SetDelay(.2f).SetUpdate(false);
            _dialogPortrait.SetNativeSize();
            
            // The portrait widens the box by its width plus 8 and raises the height to at least
            // 86. A 64-wide sprite adds 72, and the text moves to x = 78.5.
            float addX = portrait.rect.size.x + 8;
            size.x += addX;
            size.y = Mathf.Max(86, size.y);

            _dialogText.rectTransform.anchoredPosition = new Vector2(6.5f + addX, -13);
        }
        else
        {
            _dialogPortrait.sprite = null;
            _dialogPortrait.DOFade(0, 0);
            
            _dialogText.rectTransform.anchoredPosition = new Vector2(13, -13);
        }
        
        size.x = Mathf.Max(size.x, optionsFakeWidth);
        
        _showTweens.Add(_dialogBackgroundRect.DOSizeDelta(size, 0.2f).OnComplete(() =>
        {
            _dialogText.enabled = true;
        }).SetUpdate(false));

        _dialogCanvas.alpha = 0;
        
        _showTweens.Add(_dialogCanvas.DOFade(1, 0.1f));
        _showTweens.Add(_dialogTextCanvas.DOFade(1, 0.3f).SetDelay(0.2f));
        
        // The text is cleared after measuring so DOText types it in from empty.
        _dialogText.text = String.Empty;

        PlayDialogInProgressSound();

        float[] speeds = new float[] {12, 24, 50};

        // The TextSpeed option picks 12, 24 or 50 characters per second, with 1 (24) as the
        // default. Any other stored value is out of range for the array.
        float speed = speeds[OptionsManager.Get("GAME", "TextSpeed", 1)];
        // The buttons appear once typing should be done: 48 characters at 24 per second gives a 2
        // second delay.
        _showTweens.Add(_dialogButtonsCanvas.DOFade(1, 0.1f).SetDelay(text.Length / speed));
        
        _animating = true;
        
        // Speed-based typing, so speed is characters per second. On completion the dialog starts
        // waiting for input, stops the typing sound and auto-selects the first option after 0.2
        // seconds if it is still waiting.
        _showTweens.Add(_dialogText.DOText(text, speed, true).SetEase(Ease.Linear).SetSpeedBased().OnComplete(() =>
        {
            _waitingForInput = true;
            StopDialogInProgressSound();
    
            DOVirtual.DelayedCall(0.2f, () =>
            {
                if (_waitingForInput)
                {
                    _option1Selectable.Select();
                }
            });
            
            _animating = false;
        }).SetUpdate(false));

        _showTweens.ForEach(x => x.SetAutoKill(false));

        GameManager.OnGamePaused += OnGamePaused;
        Debug.Log("Show");
    }

    /// <summary>
    /// Width is the larger of the text width and one option's width, plus the side padding. Height
    /// is the text, the top and bottom padding, two option heights and 1.2 times the spacing. For
    /// text 200x40, option 120x20, all offsets 10 and spacing 5, this gives (220, 106).
    /// </summary>
    private Vector2 GetSize()
    {
        Vector2 size;
        
        size.x = Mathf.Max(_dialogText.preferredWidth, _option1Base.rectTransform.sizeDelta.x) + offset.x + offset.z;
        size.y = _dialogText.preferredHeight + offset.y + offset.w + _option1Base.rectTransform.sizeDelta.y * 2 + (optionsSpacing * 1.2f);

        return size;
    }

    public bool IsWaitingForInput()
    {
        return _waitingForInput;
    }

    /// <summary>
    /// Must be set before an option is submitted; both callbacks may be null.
    /// </summary>
    public void Init(Action option1Callback = null, Action option2Callback = null)
    {
        _option1Callback = option1Callback;
        _option2Callback = option2Callback;
    }

    public bool IsAnimatingText()
    {
        return _animating;
    }

    public void CompleteTextAnimation()
    {
        // Complete(true) also fires the tweens' OnComplete callbacks, so typing ends, the buttons
        // show and _animating clears immediately.
        _showTweens.ForEach(x => x.Complete(true));
        
        PlayCompleteDialogSound();
    }

    public void HideDialog(Action callback = null)
    {
        // Kill(true) completes each tween before killing it. Clearing the list leaves the next
        // ShowDialog with only its own tweens.
        _showTweens.ForEach(x => x.Kill(true));
        _waitingForInput = false;
                
        _showTweens.Clear();

        _dialogTextCanvas.DOFade(0, 0.1f);
        _dialogButtonsCanvas.DOFade(0, 0.1f);

        // After the fade the callback runs, then the background shrinks to 32x32, ready for the
        // next ShowDialog to grow it.
        _dialogCanvas.DOFade(0, 0.2f).SetDelay(0.1f).OnComplete(() =>
        {
            callback?.Invoke();
                
            _dialogBackgroundRect.sizeDelta = Vector2.one * 32;
        });
        
        EventSystem.current.SetSelectedGameObject(null);

        GameManager.OnGamePaused -= OnGamePaused;
        Debug.Log("Hide");
    }

    public void PlayCompleteDialogSound()
    {
        // Plays the dialogue sound and then stops every instance of it, including one left from
        // the typing.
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

    /// <summary>
    /// DOTween.Restart returns how many tweens on the rect it restarted. At 0 a new tween grows the
    /// rect from the punch size back to its current size, and restores the original size if it is
    /// killed.
    /// </summary>
    protected void PlaySelectedAnimation(RectTransform rect)
    {
        int id = DOTween.Restart(rect);
        if (id == 0)
        {
            Vector2 initialSize = rect.sizeDelta;
            Vector2 animateSize = rect.sizeDelta * Constants.GetFloat("inventorySlotSelectPunchValue");
            
            rect.DOSizeDelta(animateSize, 0.3f).From().OnKill(() =>
            {
                rect.sizeDelta = initialSize;
            });
        }
    }

    /// <summary>
    /// Subscribed only while the dialog is shown; on unpause it selects the first option again.
    /// </summary>
    public void OnGamePaused(bool isGamePaused)
    {
        if (!isGamePaused)
        {
            _option1Selectable.Select();
        }
    }
}
