/*
 * Base UI panel. Init finds the child named Content and hides it. Enable shows the content and
 * fades in an optional dark layer, and Disable fades that layer out and hides the content after
 * the same 0.25 s. The input handlers are virtual gates that succeed only while the panel is
 * active, accepting input and not blocked; subclasses call them first and act only when they
 * return true. Enable does not turn input on, so receiveInput must be raised separately, through
 * EnableInput, RegainFocus or direct assignment.
 */
using DG.Tweening;
using UnityEngine;

public class Panel : MonoBehaviour
{
    public GameObject darkLayer;

    /// <summary>
    /// This is null when no direct child is named Content; Enable then only marks the panel active.
    /// </summary>
    private GameObject _content;
    public GameObject Content
    {
        get
        {
            return _content;
        }
    }

    protected bool _isActive = false;
    public bool receiveInput = false;
    public bool blockInput = false;

    /// <summary>
    /// Tween id built from this panel's name. Disable tags its delayed hide with it so that Enable
    /// can cancel that hide.
    /// </summary>
    private string _disableId
    {
        get
        {
            return "ContentDisable-" + this.name;
        }
    }

    public virtual void Init()
    {
        var t = this.transform.Find("Content");
        _content = t ? t.gameObject : null;
        if (darkLayer)
        {
            var canvasGroup = darkLayer.GetOrAddComponent<CanvasGroup>();
            // The dark layer stays active but invisible at alpha 0, so later fades only change its
            // alpha.
            canvasGroup.alpha = 0;
            darkLayer.SetActive(true);
        }
        this.DisableContent();
    }
	public virtual void Enable () 
    {
        _isActive = true;
        if (_content)
        {
            _content.SetActive(true);

            if (darkLayer)
            {
                var canvasGroup = darkLayer.GetOrAddComponent<CanvasGroup>();
                canvasGroup.DOKill();
                canvasGroup.DOFade(1, 0.25f);
            }
            // Cancels a hide still pending from a Disable within the last 0.25 s; otherwise the
            // content would switch off right after reopening.
            DOTween.Kill(_disableId);
        }
    }
    public virtual void Disable()
    {
        _isActive = false;
        receiveInput = false;
        if (darkLayer)
        {
            var canvasGroup = darkLayer.GetOrAddComponent<CanvasGroup>();
            // Passing true completes a running fade-in at once, before the fade-out starts.
            canvasGroup.DOKill(true);
            canvasGroup.DOFade(0, 0.25f);
        }
        // The delay matches the fade length, so the content vanishes when the layer is fully
        // clear.
        DOVirtual.DelayedCall(0.25f, this.DisableContent).SetId(_disableId);
    }
    protected void DisableContent()
    {
        if (_content)
        {
            _content.SetActive(false);
        }
    }
    public void EnableInput()
    {
        receiveInput = true;
    }
    public void DisableInput()
    {
        receiveInput = false;
    }
    public void ToggleVisibility()
    {
        if (this.IsActive())
            this.Disable();
        else
            this.Enable();
    }
    public virtual bool IsActive()
    {
        return _isActive;
    }
    /// <summary>
    /// Each handler below returns the same gate; overrides call base first and handle the press
    /// only when it is true.
    /// </summary>
    public virtual bool OnBButtonPressed()
    {
        return IsActive() && receiveInput && !blockInput;
    }
    public virtual bool OnXButtonPressed()
    {
        return IsActive() && receiveInput && !blockInput;
    }
    public virtual bool OnAButtonPressed(bool repeated = false)
    {
        return IsActive() && receiveInput && !blockInput;
    }
    public virtual bool OnAButtonReleased(bool repeated = false)
    {
        return IsActive() && receiveInput && !blockInput;
    }
    public virtual bool OnAButtonReleased()
    {
        return IsActive() && receiveInput && !blockInput;
    }
    public virtual bool OnYButtonPressed()
    {
        return IsActive() && receiveInput && !blockInput;
    }
    public virtual bool OnRightBumperButtonPressed()
    {
        return IsActive() && receiveInput && !blockInput;
    }
    public virtual bool OnLeftBumperButtonPressed()
    {
        return IsActive() && receiveInput && !blockInput;
    }
    public virtual bool OnLeftStickMove(Vector2 direction)
    {
        return IsActive() && receiveInput && !blockInput;
    }
    public virtual bool OnLeftStickPressed()
    {
        return IsActive() && receiveInput && !blockInput;
    }
    public virtual bool OnRightStickMove(Vector2 lastValue)
    {
        return IsActive() && receiveInput && !blockInput;
    }
    public virtual bool OnRightStickPressed(Vector2 lastValue)
    {
        return IsActive() && receiveInput && !blockInput;
    }
    public virtual bool OnDPadChange(Vector2 lastValue)
    {
        return IsActive() && receiveInput && !blockInput;
    }
    public virtual bool OnAnyKeyPressed()
    {
        return IsActive() && receiveInput && !blockInput;
    }
    public virtual bool OnRightTriggerChange(float lastValue)
    {
        return IsActive() && receiveInput && !blockInput;
    }
    public virtual bool OnLeftTriggerChange(float lastValue)
    {
        return IsActive() && receiveInput && !blockInput;
    }
    public virtual bool OnStartButtonPressed()
    {
        return IsActive() && receiveInput && !blockInput;
    }
    public virtual bool OnStartButtonReleased()
    {
        return IsActive() && receiveInput && !blockInput;
    }

    /// <summary>
    /// Focus changes only touch input while the panel is active, so an inactive panel is never made
    /// to accept input.
    /// </summary>
    public virtual void LostFocus()
    {
        if (IsActive())
        {
            receiveInput = false;
        }
    }
    public virtual void RegainFocus()
    {
        if (IsActive())
        {
            receiveInput = true;
        }
    }
}
