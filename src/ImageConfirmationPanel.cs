/*
 * Shows an image or an instantiated prefab over a dimmed backdrop and accepts a confirm press only
 * after a delay. Enable resets the visuals, hides the HUD and blocks pause and other panels,
 * saving their previous states. ShowImage or ShowPrefab then schedules ShowConfirmation, which
 * reveals the button and arms the A press. Confirming raises the static OnImageConfirmed and asks
 * GUIManager to hide the popup, and Disable restores the saved HUD and GUI flags. Show calls must
 * come after Enable, because Enable kills any pending confirmation tween.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ImageConfirmationPanel : Panel
{
    /// <summary>
    /// Static, so listeners hear confirmations from every panel instance.
    /// </summary>
    public static Action OnImageConfirmed;
    public CanvasGroup canvasGroup;

    public Image image;

    public Image fade;

    public Text textTip;

    public CanvasGroup coonfirmationButton;

    /// <summary>
    /// Gates OnAButtonPressed. Enable clears it and only ShowConfirmation sets it.
    /// </summary>
    private bool _awaitingConfirmation;

    private Tween _confirmationTween;

    private bool isHUDEnabled;

    private GameObject prefabInstance;

    private bool canOpenPause;

    private bool canOpenPanels;

    public override void Enable()
    {
        if(_confirmationTween != null)
        {
            _confirmationTween.Kill();
        }

        float fadeDuration = 0.5f;
        canvasGroup.alpha = 0f;
        // Zero-length fades make the image, tip and button start transparent before anything is
        // shown.
        image.DOFade(0f, 0f);
        textTip.DOFade(0f, 0f);
        coonfirmationButton.DOFade(0f, 0f);
        canvasGroup.DOFade(1f, fadeDuration);

        // Remembered so that Disable shows the HUD again only if it was visible before this panel
        // opened.
        isHUDEnabled = !HUDManager.Instance.isHidden;
        Debug.LogFormat("ImageConfirmationPanel.Enable - isHUDEnabled: {0}", isHUDEnabled);
        HUDManager.Instance.HideAll();
        canOpenPause = GUIManager.Instance.canOpenPause;
        GUIManager.Instance.canOpenPause = false;
        canOpenPanels = GUIManager.Instance.canOpenPanels;
        GUIManager.Instance.canOpenPanels = false;

        _awaitingConfirmation = false;
        base.Enable();
    }

    public void ShowPrefab(GameObject prefab, float durationUntilConfirmation = 5f, float fadeAmount = 0.785f)
    {
        receiveInput = false;
        fade.DOFade(fadeAmount, 1f);

        prefabInstance = GameObject.Instantiate(prefab, transform);
        prefabInstance.transform.Reset();

        textTip.text = string.Empty;

        // After durationUntilConfirmation seconds (5 by default) the confirm button appears and
        // input is accepted again.
        _confirmationTween = DOVirtual.DelayedCall(durationUntilConfirmation, ShowConfirmation);
    }

    public void ShowImage(Sprite sprite, float durationUntilConfirmation = 5f, string text = "", float fadeAmount = 0.785f)
    {
        receiveInput = false;
        fade.DOFade(fadeAmount, 1f);

        image.sprite = sprite;
        image.SetNativeSize();
        image.DOFade(1f, 1f);

        textTip.text = text;
        textTip.DOFade(1f, 1f);

        _confirmationTween = DOVirtual.DelayedCall(durationUntilConfirmation, ShowConfirmation);
    }

    private void ShowConfirmation()
    {
        coonfirmationButton.DOFade(1f, 0.5f);
        _awaitingConfirmation = true;
        receiveInput = true;
    }

    public override void Disable()
    {
        receiveInput = false;

        float fadeDuration = 0.5f;
        canvasGroup.DOFade(0f, fadeDuration);
        image.DOFade(0f, fadeDuration);
        textTip.DOFade(0f, fadeDuration);

        GUIManager.Instance.canOpenPause = canOpenPause;
        GUIManager.Instance.canOpenPanels = canOpenPanels;

        // Only a panel opened with ShowPrefab holds an instance, and it is destroyed so the next
        // opening starts empty.
        if (prefabInstance)
        {
            Destroy(prefabInstance);
            prefabInstance = null;
        }

        Debug.LogFormat("ImageConfirmationPanel.Disable - isHUDEnabled: {0}", isHUDEnabled);
        if (isHUDEnabled) HUDManager.Instance.ShowAll(false);

        base.Disable();
    }

    public override bool OnAButtonPressed(bool repeated = false)
    {
        if (_awaitingConfirmation)
        {
            MasterAudio.PlaySound("gui_press_button");
            OnImageConfirmed?.Invoke();
            GUIManager.Instance.HidePopUp();
        }

        return base.OnAButtonPressed(repeated);
    }
}
