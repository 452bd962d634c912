/*
 * Hosts two sub-panels, potions and enchantments, inside an inventory panel and routes controller
 * input to whichever one is active, as tracked by _inPotionsPanel. The animator bool
 * "EnchantmentOpen" drives the visual switch between them. The right trigger moves from potions to
 * enchantments and the left trigger or B moves back; each switch disables one sub-panel and
 * enables the other, passing this panel as owner. Most handlers first ask the base inventory panel
 * and forward only when it accepts the input. Enable hides the other HUD elements and wakes the
 * witch pet, and Disable restores the HUD and disables both sub-panels.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class WitchPanel : InventoryPanel
{
    [Header("-Witch Panel")]
    public WitchPotionsPanel panelWitchPotions;
    public WitchEnchantmentsPanel panelWitchEnchantments;
    public GameObject addToWishlistButtonGO;
    public GameObject addToWishlistTextGO;

    /// <summary>
    /// True while the potions view is active. Every input handler branches on it, and it must stay
    /// in step with the animator's "EnchantmentOpen" bool.
    /// </summary>
    private bool _inPotionsPanel;
    private int _minEnchantableIndex;
    private int _currentSlot;
    private List<GameObject> _enchantableItems = new List<GameObject>();

    protected override void Awake()
    {
        base.Awake();
    }

    public void EnablePotions()
    {
        // The flag and the animator are set before the sub-panel's Enable runs, so any input
        // arriving during that call is routed to the potions side.
        _inPotionsPanel = true;
        animator.SetBool("EnchantmentOpen", false);
        panelWitchPotions.Enable(this);
    }

    public void EnableEnchantments()
    {
        _inPotionsPanel = false;
        animator.SetBool("EnchantmentOpen", true);
        panelWitchEnchantments.Enable(this);
        MoonlighterAnalytics.WitchOpenEnchantmentPanelLogEvent();
    }

    public override void Enable()
    {
        HUDManager.Instance.HideAllHUDSExceptMoney();
        base.Enable();
        
        // Searched in the scene on every open and used directly, so a WitchInteractive must exist
        // whenever this panel opens.
        WitchInteractive witch = FindObjectOfType<WitchInteractive>();
        if(!witch.IsWitchPetActive())
        {
            witch.ActivateWitchPet();
        }

        MasterAudio.PlaySound("witch_open_gui");

        MoonlighterAnalytics.WitchOpenPanelLogEvent();
    }

    public override void Disable()
    {
        HUDManager.Instance.ShowAll(false);
        base.Disable();
        // Both sub-panels are disabled whichever one is showing, and ShowEnchantments(false)
        // resets the flag so routing starts on the potions side next time.
        panelWitchPotions.Disable();
        panelWitchEnchantments.Disable();
        ShowEnchantments(false);
        MoonlighterAnalytics.WitchClosePanelLogEvent();
    }

    /// <summary>
    /// Only flips the animator bool and the flag; callers must disable and enable the sub-panels
    /// themselves.
    /// </summary>
    private void ShowEnchantments(bool show)
    {
        animator.SetBool("EnchantmentOpen", show);
        _inPotionsPanel = !show;
        MoonlighterAnalytics.WitchOpenEnchantmentPanelLogEvent();
    }

    public override bool OnAButtonPressed(bool repeated)
    {
        // Forwarded only when the base accepts it and it is not an auto-repeat from a held button,
        // so holding A does not keep reopening crafting dialogs.
        if (base.OnAButtonPressed(repeated) && !repeated)
        {
            if (_inPotionsPanel)
            {
                panelWitchPotions.OnAButtonPressed();
            }
            else
            {
                panelWitchEnchantments.OnAButtonPressed();
            }
            return true;
        }
        return false;
    }

    public override bool OnBButtonPressed()
    {
        // B closes the enchantments view only when the enchantments panel did not use the press
        // itself, and the view switches back to potions only if the enchantments panel agrees to
        // close.
        if (!_inPotionsPanel && !panelWitchEnchantments.OnBButtonPressed())
        {
            // Disable returns whether the enchantments panel agreed to close; if it refuses, the
            // view stays on enchantments but the press still counts as handled.
            if (panelWitchEnchantments.Disable())
            {
                ShowEnchantments(false);
                panelWitchPotions.Enable(this);
            }
            return true;
        }
        else if (_inPotionsPanel)
        {
            // In the potions view, B first closes an open crafting dialog; only when the potions
            // panel did not consume it does the base panel get B.
            if (!panelWitchPotions.OnBButtonPressed())
            {
                return base.OnBButtonPressed();
            }
        }

        return false;
    }

    public override bool OnYButtonPressed()
    {
        // In the enchantments view, Y is refused unless the enchantments panel agrees to close;
        // the animator's "ForceInit" trigger is then set before the base handles Y.
        if (!_inPotionsPanel)
        {
            if (!panelWitchEnchantments.Disable())
            {
                return false;
            }
            animator.SetTrigger("ForceInit");
        }
        return base.OnYButtonPressed();
    }
    public override bool OnXButtonPressed()
    {
        // X reaches the active sub-panel first, and the base result is returned whatever the
        // sub-panel did.
        if (_inPotionsPanel)
        {
            panelWitchPotions.OnXButtonPressed();
        }
        else
        {
            panelWitchEnchantments.OnXButtonPressed();
        }
        return base.OnXButtonPressed();
    }

    public override bool OnRightStickMove(Vector2 lastValue)
    {
        // Zero stick values may be accepted by the base, but they are not forwarded to the
        // enchantments panel.
        if (base.OnRightStickMove(lastValue) && lastValue != Vector2.zero)
        {
            if (!_inPotionsPanel)
            {
                panelWitchEnchantments.OnRightStickChanged(lastValue);
            }
            return true;
        }
        return false;
    }

    public override bool OnLeftBumperButtonPressed()
    {
        if (base.OnLeftBumperButtonPressed())
        {
            if (!_inPotionsPanel)
            {
                panelWitchEnchantments.OnLeftBumperPressed();
            }
            return true;
        }
        return false;
    }

    public override bool OnRightBumperButtonPressed()
    {
        if (base.OnRightBumperButtonPressed())
        {
            if (!_inPotionsPanel)
            {
                panelWitchEnchantments.OnRightBumperPressed();
            }
            return true;
        }
        return false;
    }

    public override bool OnRightTriggerChange(float lastValue)
    {
        if (base.OnRightTriggerChange(lastValue))
        {
            // Acts only when the reported value is 0, so one press-and-release switches once
            // instead of on every trigger change.
            if (lastValue == 0f && _inPotionsPanel)
            {
                ShowEnchantments(true);
                panelWitchPotions.Disable();
                panelWitchEnchantments.Enable(this);
            }
            return true;
        }
        return false;
    }

    public override bool OnLeftTriggerChange(float lastValue)
    {
        if (base.OnLeftTriggerChange(lastValue))
        {
            // Mirror of the right trigger; the view returns to potions only if the enchantments
            // panel agrees to close.
            if (lastValue == 0f && !_inPotionsPanel)
            {
                if (panelWitchEnchantments.Disable())
                {
                    ShowEnchantments(false);
                    panelWitchPotions.Enable(this);
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Called by the potions panel when it is enabled.
    /// </summary>
    public void SetActiveWishlistButtons(bool active)
    {
        addToWishlistButtonGO.SetActive(active);
        addToWishlistTextGO.SetActive(active);
    }
}
