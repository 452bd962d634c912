/*
 * Shows a single text popup, reached through static Show and Hide calls on the instance stored in
 * Awake. The Action<bool> overload shows Accept and Cancel and later passes the choice to its
 * callback. The Action overload hides the buttons and runs its callback when A or B closes the
 * popup. Showing saves and clears the UI selection, sizes the panel to the unescaped text, and
 * fades in. Hide fades out, unblocks the panel beneath, and 0.2 seconds later restores the old
 * selection and delivers the result.
 */
using EvsaLin.Utils;
using DG.Tweening;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = EvsaLin.Utils.Debug;

public class InfoPopUp : Panel
{
  private static InfoPopUp _instance;
  public static bool Active;

  [Header("Info PopUp")]
  public Text textInfo;

  public Button buttonAccept;
  public Button buttonCancel;

  [Space]
  public Vector2 rectText;

  public Vector4 margin;
  public Vector4 buttonMargin;

  private RectTransform _rectTransform;
  private CanvasGroup _canvasGroup;

  private Action<bool> _boolCallback;
  private Action _callback;

  /// <summary>
  /// Hide's delayed call reads this value, which is why OnAccept and OnCancel can set it after
  /// calling Hide.
  /// </summary>
  private bool _accepted;

  private static GameObject _selectedGameObjectBefore;

  private Panel _previousPanel;

  private static TweenCallback cbg;

  private static TweenCallback cbh;

  public static void Show(string text, Action<bool> callback)
  {
    // The callbacks are cleared before a popup that is already open is hidden, so Hide captures
    // null and the replaced question gets no answer.
    _instance._callback = null;
    _instance._boolCallback = null;
    _selectedGameObjectBefore = null;

    if (_instance._isActive)
    {
      Hide();
    }

    _instance.Enable();
    _instance._Show(text, callback);

    // Only the question form blocks the panel underneath; Hide lifts that block.
    if (GUIManager.Instance.CurrentPanel)
    {
      _instance._previousPanel = GUIManager.Instance.CurrentPanel;
      _instance._previousPanel.blockInput = true;
    }
  }

  public static void Show(string text, Action callback = null)
  {
    Debug.Add("InfoPopUp.Show(text, Action)");
    Debug.AddTab();

    _instance._callback = null;
    _instance._boolCallback = null;
    _selectedGameObjectBefore = null;

    if (_instance._isActive)
    {
      Hide();
    }

    _instance.Enable();
    _instance._Show(text, callback);

    Debug.RemoveTab();
    Debug.Print();
  }

  public static void Hide()
  {
    Debug.Add("InfoPopUp.Hide()");
    Debug.AddTab();

    _instance.Disable();

    Debug.Add("previousPanel: {0}", _instance._previousPanel ? _instance._previousPanel.name : "NULL");

    if (_instance._previousPanel)
    {
      _instance._previousPanel.blockInput = false;
    }

    Debug.Add("currentSelected: {0}", EventSystem.current ? EventSystem.current.name : "NULL");

    // Clears the selection only if it is still one of the popup's buttons, so focus that moved
    // elsewhere is left alone.
    if (EventSystem.current && (EventSystem.current.currentSelectedGameObject == _instance.buttonCancel.gameObject || EventSystem.current.currentSelectedGameObject == _instance.buttonAccept.gameObject))
    {
      EventSystem.current.SetSelectedGameObject(null);
    }

    // Copied now, because a Show inside the next 0.2 seconds overwrites _boolCallback before the
    // delayed call runs.
    Action<bool> boolCallback = _instance._boolCallback;
    DOVirtual.DelayedCall(0.2f, delegate
    {
      if (_selectedGameObjectBefore)
      {
        Debug.Add("_selectedGameObjectBefore: {0}", _selectedGameObjectBefore ? _selectedGameObjectBefore.name : "NULL");
        EventSystem.current.SetSelectedGameObject(_selectedGameObjectBefore);
        _selectedGameObjectBefore = null;
      }

      if (boolCallback != null)
      {
        boolCallback(_instance._accepted);
      }

      Debug.Print();
    });

    Debug.RemoveTab();
  }

  private void _Show(string text, Action<bool> callback = null)
  {
    _selectedGameObjectBefore = EventSystem.current.currentSelectedGameObject;
    EventSystem.current.SetSelectedGameObject(null);

    // Must be set before Resize, which chooses the button layout by whether _boolCallback is null.
    _boolCallback = callback;
    _callback = null;

    text = Regex.Unescape(text);

    Resize(text);

    textInfo.text = text;
  }

  private void _Show(string text, Action callback = null)
  {
    Debug.Add("InfoPopUp._Show(text, Action)");
    Debug.AddTab();
    Debug.Add("currentSelectedGameObject", EventSystem.current.currentSelectedGameObject);

    _selectedGameObjectBefore = EventSystem.current.currentSelectedGameObject;
    EventSystem.current.SetSelectedGameObject(null);

    _callback = callback;
    _boolCallback = null;

    text = Regex.Unescape(text);

    Resize(text);

    textInfo.text = text;

    Debug.RemoveTab();
  }

  /// <summary>
  /// Lays the text out at scale 1 inside rectText. The width is the preferred width but never less
  /// than rectText.x; the height is line count times the font's line height. With rectText.x 400
  /// and a preferred width of 250, the width is 400.
  /// </summary>
  private Vector2 GetTextSize(string text)
  {
    TextGenerator tg = textInfo.cachedTextGenerator;
    TextGenerationSettings setting = textInfo.GetGenerationSettings(rectText);
    setting.scaleFactor = 1;
    tg.Populate(text, setting);

    return new Vector2(Mathf.Max(rectText.x, tg.GetPreferredWidth(text, setting)), tg.lineCount * setting.font.lineHeight);
  }

  private void Resize(string text)
  {
    Vector2 size = GetTextSize(text);

    textInfo.rectTransform.sizeDelta = size;

    // Margin x and z add to the width, and y and w add to the height. The text then shifts by a
    // quarter of their difference: margin (20,10,40,10) widens the panel by 60 and moves the text
    // by (20−40)·0.25·−1 = 5 on x.
    size += new Vector2(margin.x + margin.z, margin.y + margin.w);

    if (_boolCallback != null)
    {
      textInfo.rectTransform.anchoredPosition = new Vector2(
        (buttonMargin.x - buttonMargin.z) + (margin.x - margin.z),
        (buttonMargin.y - buttonMargin.w) + (margin.y - margin.w)) * 0.25f * -1;

      size += new Vector2(buttonMargin.x + buttonMargin.z, buttonMargin.y + buttonMargin.w);

      buttonAccept.gameObject.SetActive(true);
      buttonCancel.gameObject.SetActive(true);

      buttonCancel.Select();
    }
    else
    {
      textInfo.rectTransform.anchoredPosition = new Vector2(margin.x - margin.z, margin.y - margin.w) * 0.25f * -1;

      buttonAccept.gameObject.SetActive(false);
      buttonCancel.gameObject.SetActive(false);
    }

    _rectTransform.sizeDelta = size;
  }

  [ContextMenu("Resize")]
  private void Resize()
  {
    Resize(textInfo.text);
  }

  public override void Init()
  {
    base.Init();
    _canvasGroup.alpha = 0;
  }

  public override void Enable()
  {
    base.Enable();
    // Input is taken only after the 0.2-second fade-in ends, but Active turns true at once.
    // Disable does the reverse: it drops input at once and clears Active when the fade-out ends.
    _canvasGroup.DOFade(1, 0.2f).OnComplete(() =>
    {
      receiveInput = true;
    });
    Active = true;
    enabled = true;
  }

  public override void Disable()
  {
    base.Disable();
    receiveInput = false;
    _canvasGroup.DOFade(0, 0.2f).OnComplete(() =>
    {
      Active = false;
    });
    enabled = false;
  }

  public override bool OnBButtonPressed()
  {
    if (base.OnBButtonPressed())
    {
      if (_boolCallback == null)
      {
        if (_callback != null)
        {
          _callback();
        }

        Hide();
        return true;
      }
      else
      {
        OnCancel();
        return true;
      }
    }

    return false;
  }

  public override bool OnAButtonPressed(bool repeated = false)
  {
    // Held-button repeats are ignored. In the question form the press is used up without acting,
    // and the choice comes through the OnClickEvent handlers hooked up in Awake.
    if (!repeated && base.OnAButtonPressed())
    {
      if (_boolCallback == null)
      {
        if (_callback != null)
        {
          _callback();
        }

        Hide();
      }

      return true;
    }

    return false;
  }

  private void Awake()
  {
    // The static Show and Hide calls use this instance, so Awake must have run before them.
    _instance = this;
    _rectTransform = transform as RectTransform;
    _canvasGroup = GetComponent<CanvasGroup>();

    buttonAccept.GetOrAddComponent<SelectableEvents>().OnClickEvent += OnAccept;
    buttonCancel.GetOrAddComponent<SelectableEvents>().OnClickEvent += OnCancel;
  }

  private void Update()
  {
    if (GUIManager.Instance.input.Action1.WasPressed)
    {
      OnAButtonPressed(GUIManager.Instance.input.Action1.WasRepeated);
    }

    if (GUIManager.Instance.input.Action2.WasPressed)
    {
      OnBButtonPressed();
    }
  }

  private void OnCancel()
  {
    Hide();
    _accepted = false;
  }

  private void OnAccept()
  {
    Hide();
    _accepted = true;
  }
}
