/*
 * Runs a modal message box that shows a localized text, optionally with accept and cancel buttons,
 * and reports the choice through stored callbacks. Show fills the localization parameters and
 * term, enables the panel's Canvas after a short delay and preselects cancel; the Canvas enabled
 * flag is the panel's visible state. Selecting either button moves the looping sprite animation,
 * the label and the tint to that button and pulses its size. OnAccept and OnCancel hide the panel
 * and then run the matching callback.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ShoperConfirmationPanel : MonoBehaviour
{
    [Header("Shoper Confirmation")]
    public Text text;
    
    public Text textYes;
    public Text textNo; 
    
    public Image imageAccept;
    public Image imageCancel;
    
    public Button buttonAccept;
    public Button buttonCancel;

    public SpriteAnimationData animationYes;
    public SpriteAnimationData animationNo;

    public Color colorSelected;
    public Color colorNormal;
    
    private Action _acceptCallback;
    private Action _cancelCallback;

    private Localize _localization;

    private LocalizationParamsManager _localizationParams;

    private bool _waitingForUserInput;

    private void Awake()
    {
        imageAccept.sprite = this.animationYes.sprites[0];
        imageCancel.sprite = this.animationNo.sprites[0];

        textYes.enabled = false;
        textNo.enabled = false;

        buttonAccept.GetOrAddComponent<SelectableEvents>().OnSelectEvent += OnAcceptSelected;
        buttonCancel.GetOrAddComponent<SelectableEvents>().OnSelectEvent += OnCancelSelected;

        _localization = text.GetComponent<Localize>();
        // Registers OnLocalizeCallback by name, so the Localize component calls it when it
        // translates this text.
        _localization.LocalizeCallBack.Target = this;
        _localization.LocalizeCallBack.MethodName = "OnLocalizeCallback";

        _localizationParams = text.GetComponent<LocalizationParamsManager>();
    }

    private void OnLocalizeCallback()
    {
        if (!string.IsNullOrEmpty(Localize.MainTranslation))
        {
            var str = Localize.MainTranslation;
            // Regex.Unescape turns escape sequences in the translation, such as \n, into the
            // characters they stand for.
            str = System.Text.RegularExpressions.Regex.Unescape(str);
            Localize.MainTranslation = str;
        }
    }

    private void OnCancelSelected()
    {
        // DOKill(false) stops the accept animation without completing it, and the sprite goes back
        // to its first frame. SetUpdate(true) runs the new loop on unscaled time, so it still
        // plays while the game is paused.
        imageAccept.DOKill(false);
        imageAccept.sprite = this.animationYes.sprites[0];
        textYes.enabled = false;

        this.animationNo.PlayOnImage(imageCancel).SetLoops(-1).SetUpdate(true);
        textNo.enabled = true;

        buttonAccept.GetComponent<Image>().color = this.colorNormal;
        buttonCancel.GetComponent<Image>().color = this.colorSelected;
        this.PlaySelectedAnimation(buttonCancel.targetGraphic.transform as RectTransform);
    }

    private void OnAcceptSelected()
    {
        imageCancel.DOKill(false);
        imageCancel.sprite = this.animationNo.sprites[0];
        textNo.enabled = false;

        this.animationYes.PlayOnImage(imageAccept).SetLoops(-1).SetUpdate(true);
        textYes.enabled = true;

        buttonAccept.GetComponent<Image>().color = this.colorSelected;
        buttonCancel.GetComponent<Image>().color = this.colorNormal;
        this.PlaySelectedAnimation(buttonAccept.targetGraphic.transform as RectTransform);
    }
    
    protected void PlaySelectedAnimation(RectTransform rect)
    {
        // Restart returns how many tweens on rect it restarted, and a new tween is built only when
        // there are none.
        int id = DOTween.Restart(rect, true);

        if (id == 0)
        {
            var initialSize = rect.sizeDelta;
            // From() starts at the current size times the looked-up constant times two and tweens
            // back to the current size over 0.3 s. OnKill restores the original size if the tween
            // is stopped early.
            rect.DOSizeDelta(rect.sizeDelta*Constants.GetFloat("inventorySlotSelectPunchValue")*2, 0.3f).SetUpdate(true).From().OnKill(
                delegate
                {
                    rect.sizeDelta = initialSize;
                });
        }
    }

    public void Show(string I2key, bool showAcceptButtons = false, params KeyValuePair<string,string>[] I2params)
    {
        _waitingForUserInput = showAcceptButtons;

        // Clearing first stops parameters from an earlier Show from carrying into the new text.
        _localizationParams._Params.Clear();
        for (int i = 0; i < I2params.Length; i++)
        {
            _localizationParams.SetParameterValue(I2params[i].Key, I2params[i].Value);
        }
        _localization.SetTerm(I2key);
        // The delayed call reveals the panel and selects cancel, which makes cancel the default
        // choice; isActiveAndEnabled skips the selection when the lines below hide the buttons.
        DOVirtual.DelayedCall(0.1f, delegate
        {
            gameObject.GetOrAddComponent<Canvas>().enabled = true;
            if(buttonCancel.isActiveAndEnabled) buttonCancel.Select();
        });
        
        buttonAccept.gameObject.SetActive(showAcceptButtons);
        buttonCancel.gameObject.SetActive(showAcceptButtons);

        textYes.enabled = false;
        textNo.enabled = showAcceptButtons;

        if (!showAcceptButtons)
        {
            // Without buttons the text takes the full 210-unit width; with them it narrows to 125.
            this.text.rectTransform.sizeDelta = new Vector2(210, 55);
        }
        else
        {
            this.text.rectTransform.sizeDelta = new Vector2(125, 55);
        }
    }

    public void Hide()
    {
        var selectedEvent = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        // Clears the selection only when it sits on one of this panel's buttons, leaving other
        // selections alone.
        if (selectedEvent == buttonAccept.gameObject || selectedEvent == buttonCancel.gameObject)
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        }
        
        gameObject.GetOrAddComponent<Canvas>().enabled = false;

        imageAccept.DOKill(true);
        imageCancel.DOKill(true);
    }

    public void SetAcceptCallback(Action callback)
    {
        this._acceptCallback = callback;
    }

    public void SetCancelCallback(Action callback)
    {
        this._cancelCallback = callback;
    }

    public bool IsActive()
    {
        return this.gameObject.GetOrAddComponent<Canvas>().enabled;
    }

    public bool IsWaitingForUserInput()
    {
        return IsActive() && this._waitingForUserInput;
    }

    public void OnAccept()
    {
        this._waitingForUserInput = false;
        this.textYes.enabled = false;
        
        // Hiding before the callback lets the callback call Show again without Hide undoing it;
        // the callbacks stay set for later Shows.
        this.Hide();
        
        if (this._acceptCallback != null)
            this._acceptCallback();
    }

    public void OnCancel()
    {
        this._waitingForUserInput = false;
        this.textNo.enabled = false;

        this.Hide();
        
        if (this._cancelCallback != null)
            this._cancelCallback();
    }
}
