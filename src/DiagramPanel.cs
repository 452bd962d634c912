/*
 * Shows a progress diagram: it fades in, locks the hero in place, and marks a cross and a lit path
 * for each culture up to the furthest one defeated. Input is ignored until a 2 s delay fades in
 * the confirm buttons. Pressing A fades everything out, and hero movement comes back only after
 * that fade ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

public class DiagramPanel : Panel
{
    public List<Image> crosses;
    public List<Image> paths;
    public CanvasGroup canvasGroup;
    public CanvasGroup buttonGroup;
    public Color disabledPathColor;
    public Color enabledPathColor;

    private bool _awaitingConfirmation;

    public override void Enable()
    {
        base.Enable();
        // Input stays off until ShowConfirmation runs.
        receiveInput = false;
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();

        _awaitingConfirmation = false;

        float duration = 0.5f;
        canvasGroup.alpha = 0f;
        canvasGroup.DOFade(1f, duration);
        buttonGroup.alpha = 0f;
        // The true flag makes the delay ignore Time.timeScale.
        DOVirtual.DelayedCall(2.0f, ShowConfirmation, true);

        int arrowsToShow = -1;
        GameSlot gs = GameManager.Instance.currentGameSlot;
        ItemMaster.Culture lastCultureDefeated = ItemMaster.Culture.Merchant;
        ItemMaster.Culture bossDefeatedCulture = GameManager.Instance.bossDefeatedCulture;
        // culturesDefeated is a bit mask in which bit i means culture i was defeated; the highest
        // set bit among bits 0 to 4 wins. A mask of 0b01011 gives culture 3.
        for(int i = 0; i < 5; i++)
        {
            if((gs.culturesDefeated & (int)Mathf.Pow(2, i)) > 0)
            {
                lastCultureDefeated = (ItemMaster.Culture)i;
            }
        }
        // The boss just defeated also counts if it ranks higher, unless its culture is Developer.
        if(bossDefeatedCulture != ItemMaster.Culture.Developer && (int)bossDefeatedCulture > (int)lastCultureDefeated)
        {
            lastCultureDefeated = bossDefeatedCulture;
        }

        arrowsToShow = (int)lastCultureDefeated;
        Color colorTransparent = new Color(1f, 1f, 1f, 0f);
        Color colorVisible = new Color(1f, 1f, 1f, 1f);
        for(int i = 0; i < crosses.Count; i++)
        {
            // With arrowsToShow 3, indices 0, 1 and 2 are lit. paths must have at least as many
            // entries as crosses.
            if (arrowsToShow - 1 >= i)
            {
                crosses[i].color = colorVisible;
                paths[i].color = enabledPathColor;
            }
            else
            {
                crosses[i].color = colorTransparent;
                paths[i].color = disabledPathColor;
            }
        }
    }

    private void ShowConfirmation()
    {
        buttonGroup.DOFade(1f, 0.5f);
        receiveInput = true;
    }

    public override void Disable()
    {
        receiveInput = false;
        float duration = 0.5f;
        canvasGroup.alpha = 1f;
        canvasGroup.DOFade(0f, duration);
        buttonGroup.DOFade(0f, duration).OnComplete(() =>
        {
            // base.Disable runs only after the fade ends, so the panel stays up while it fades.
            base.Disable();
            HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
            HeroMerchant.Instance.heroMerchantController.AllowMovement();
        });
    }

    public override bool OnAButtonPressed(bool repeated = false)
    {
        if (base.OnAButtonPressed(repeated))
        {
            // Repeats from a held button are ignored, so only a fresh press closes the panel.
            if (!repeated)
            {
                _awaitingConfirmation = false;
                Disable();
                return true;
            }
        }
        return false;
    }
}
