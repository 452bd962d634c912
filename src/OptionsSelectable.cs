/*
 * Styles one focusable options row and moves a pair of selector arrows onto it when it gains
 * focus. The arrow images are static, so all rows share one left and one right arrow; the first
 * Init creates them under that row's text and each later select re-parents them. Init must run
 * before the row can be selected, because the select and deselect handlers read the gradient and
 * step it stores. Selecting tweens the row's graphics to the gradient's end colour and slides the
 * arrows in; deselecting tweens back to the start colour and fades the arrows out.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(SelectableEvents))]
public class OptionsSelectable : MonoBehaviour 
{
    public Text text;
    /// <summary>
    /// Graphics recoloured along the gradient on focus changes; the text is recoloured only through
    /// this array or the disabled path in Init.
    /// </summary>
    public Graphic[] graphic;

    /// <summary>
    /// When set, Init greys the row with the gradient's midpoint colour.
    /// </summary>
    public bool disabled;

    protected Selectable _selectable;
    protected SelectableEvents _selectableEvents;

    Gradient _gradient;
    float _animationStep;
    
    /// <summary>
    /// The arrows rest this far from the text edge and slide in from twice as far.
    /// </summary>
    static Vector2 _selectorOffset = new Vector2(5f, 0f);
    static Image _imageSelectorLeft;
    static Image _imageSelectorRight;

    protected virtual void Awake()
    {
        _selectable = GetComponent<Selectable>();
        _selectableEvents = GetComponent<SelectableEvents>();
    }
    
    protected virtual void Start()
    {
        _selectableEvents.OnSelectEvent     += SelectableEvents_OnSelectEvent;
        _selectableEvents.OnDeselectEvent   += SelectableEvents_OnDeselectEvent;
    }

    /// <summary>
    /// Fades the shared arrows even though they may now sit on a different row, since only one pair
    /// exists.
    /// </summary>
    protected virtual void SelectableEvents_OnDeselectEvent()
    {
        Color end = _gradient.Evaluate(0f);
 
        for (int i = 0; i < graphic.Length; i++)
            graphic[i].DOColor(end, _animationStep);

        // selector
        _imageSelectorLeft.DOFade(0f, _animationStep).SetUpdate(true);
        _imageSelectorRight.DOFade(0f, _animationStep).SetUpdate(true);
    }

    protected virtual void SelectableEvents_OnSelectEvent()
    {
        SoundManager.Instance.PlayUIMovement();

        // A gradient position of 1 is the focused colour and 0 the unfocused one.
        Color end = _gradient.Evaluate(1f);

        for (int i = 0; i < graphic.Length; i++)
            graphic[i].DOColor(end, _animationStep);

        // selector
        _imageSelectorLeft.transform.SetParent(text.transform);
        _imageSelectorLeft.rectTransform.anchoredPosition = -_selectorOffset;
        
        // Zero-duration fade resets alpha to 0, so the fade-in always starts from invisible.
        _imageSelectorLeft.DOFade(0f, 0f).SetUpdate(true);	
        _imageSelectorLeft.DOFade(1f, _animationStep).SetUpdate(true);	
        // From() makes the tween start at the target and end at the position just set. Example:
        // with offset (5, 0) the left arrow moves from (-10, 0) to (-5, 0) over half a step.
        _imageSelectorLeft.rectTransform.DOAnchorPos(-_selectorOffset * 2f, _animationStep * 0.5f).From().SetUpdate(true);

        _imageSelectorRight.transform.SetParent(text.transform);
        _imageSelectorRight.rectTransform.anchoredPosition = _selectorOffset;
        
        _imageSelectorRight.DOFade(0f, 0f).SetUpdate(true);	
        _imageSelectorRight.DOFade(1f, _animationStep).SetUpdate(true);	
        _imageSelectorRight.rectTransform.DOAnchorPos(_selectorOffset * 2f, _animationStep * 0.5f).From().SetUpdate(true);
    }

    public void Init (Gradient gradient, Sprite selector, float animationStep)
    {
        _gradient = gradient;
        _animationStep = animationStep;

        // Only the first row to initialise creates the arrow; every later Init reuses it.
        if (!_imageSelectorLeft)
        {
            _imageSelectorLeft = text.AddChild ("Image - SelectorLeft", true, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            _imageSelectorLeft.sprite = selector;
            _imageSelectorLeft.color = "greenMoonlighter".GetColor();

            RectTransform leftRect = _imageSelectorLeft.rectTransform;

            // Right-edge pivot on the text's left edge makes the arrow sit just outside the text
            // on the left.
            leftRect.pivot = new Vector2 (1f, 0.5f);
            leftRect.anchorMin = new Vector2 (0f, 0.5f);
            leftRect.anchorMax = new Vector2 (0f, 0.5f);

            leftRect.anchoredPosition = Vector2.zero;
            leftRect.sizeDelta = selector.bounds.size;
        }

        if (!_imageSelectorRight)
        {
            _imageSelectorRight = text.AddChild ("Image - SelectorRight", true, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            _imageSelectorRight.sprite = selector;
            _imageSelectorRight.SetNativeSize();
            _imageSelectorRight.color = "greenMoonlighter".GetColor();

            RectTransform rightRect = _imageSelectorRight.rectTransform;

            rightRect.pivot = new Vector2 (1f, 0.5f);
            rightRect.anchorMin = new Vector2 (1f, 0.5f);
            rightRect.anchorMax = new Vector2 (1f, 0.5f);

            rightRect.anchoredPosition = Vector2.zero;
            // Flipping x mirrors the arrow, so its right-edge pivot now faces the text and it sits
            // just outside the right edge.
            rightRect.localScale = new Vector3(-1f, 1f);
            rightRect.sizeDelta = selector.bounds.size;
        }

        // Starts the row unfocused and hides the arrows.
        SelectableEvents_OnDeselectEvent();
        
        if (disabled)
        {
            Color end = _gradient.Evaluate(0.5f);

            text.color = end;

            for (int i = 0; i < graphic.Length; i++)
            {
                // Kills the colour tween the deselect call just started; otherwise it would
                // overwrite the disabled colour.
                graphic[i].DOKill();
                graphic[i].color = end;
            }
        }
    }

    public void Select()
    {
        _selectable.Select();
    }

    public void Deselect()
    {
        // Clears the event system's selection only when this row holds it, so another row's focus
        // is left alone.
        if (_selectable && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == _selectable.gameObject)
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
    }
}
