/*
 * A paged menu of available familiars with side text for the selected one, where a click equips or
 * unequips it. Slot selection arrives through FamiliarSlotGUI's static event and is mirrored onto
 * the yard's slots. Clicks update FamiliarsManager and the yard, then redraw the visible slots.
 * Pages change with the bumpers or by moving up past the first row or down past the last.
 * SetFamiliarsInteractivePoint must be called before selection, clicks or Disable, since all three
 * use the yard.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Selectable = UnityEngine.UI.Selectable;

public class FamiliarsPanel : Panel
{
    [Header("Familiar Panel")]
    public List<FamiliarSlotGUI> familiarSlots;

    public Text familiarName;
    public Text familiarDescription;
    public Text equippedText;

    [Space]
    public RectTransform sidePanel;
    public RectTransform buttonsPanel;
    public RectTransform buttons;

    private FamiliarSlotGUI _familiarSlotGUI;
    private FamiliarsYard _familiarsYard;
    private int _currentPage;
    private FamiliarBase.Familiars[] _availableFamiliars;

    /// <summary>
    /// The grid is treated as two rows; with 8 slots, _elementsPerRow is 4.
    /// </summary>
    private readonly int rows = 2;

    /// <summary>
    /// Last page index: 10 familiars over 8 slots gives ceil(1.25) - 1 = 1, so pages 0 and 1; with
    /// no familiars it is -1.
    /// </summary>
    private int _maxPage {
        get { return Mathf.CeilToInt((float) _availableFamiliars.Length / (float) familiarSlots.Count) - 1; }
    }

    private int _elementsPerRow {
        get { return familiarSlots.Count / rows; }
    }

    /// <summary>
    /// With 8 slots, indices 4 to 7 count as the last row and turn the page forward on a downward
    /// move, and indices 0 to 3 turn it back on an upward move. Every slot's click goes to one
    /// shared handler.
    /// </summary>
    protected void Awake()
    {
        for (var i = 0; i < familiarSlots.Count; i++)
        {
            var slot = familiarSlots[i];
            var selectable = slot.GetOrAddComponent<SelectableEvents>();
            selectable.OnClickEvent += Events_OnClickEvent;

            // Esta en la ultima fila
            if (i >= familiarSlots.Count - _elementsPerRow)
            {
                selectable.OnMoveEvent += (Vector2 moveDirection) =>
                {
                    if (moveDirection.y < 0)
                    {
                        DragPageDown();
                    }
                };
            }
            // Esta en la primera fila
            else if (i < _elementsPerRow)
            {
                selectable.OnMoveEvent += (Vector2 moveDirection) =>
                {
                    if (moveDirection.y > 0)
                    {
                        DragPageUp();
                    }
                };
            }
        }

        // The static event outlives this panel, so OnDestroy must remove the handler.
        FamiliarSlotGUI.OnFamiliatSlotGUISelected += FamiliarSlotGUI_OnFamiliarSlotGUISelected;
    }

    private void OnDestroy()
    {
        FamiliarSlotGUI.OnFamiliatSlotGUISelected -= FamiliarSlotGUI_OnFamiliarSlotGUISelected;
    }

    private void DragPageDown()
    {
        if (_currentPage < _maxPage)
        {
            SetPage(_currentPage + 1);

            // The slot is read before the selection is cleared, because a slot's deselect event
            // sets _familiarSlotGUI to null through the handler below.
            var currentIndex = familiarSlots.FindIndex(x => x == _familiarSlotGUI);

            EventSystem.current.SetSelectedGameObject(null);
            // The selection moves one row up to the same column in the first row of the new page;
            // from index 6 with 4 per row, index 2 is selected.
            familiarSlots[currentIndex - _elementsPerRow].GetComponent<Selectable>().Select();
        }
    }   
    
    private void DragPageUp()
    {
        if (_currentPage > 0)
        {
            SetPage(_currentPage - 1);

            // Cached for the same reason as in DragPageDown; the same first-row slot is selected
            // again, now holding the previous page's familiar.
            var currentInventorySlot = _familiarSlotGUI;

            EventSystem.current.SetSelectedGameObject(null);
            currentInventorySlot.GetComponent<Selectable>().Select();
        }
    }

    private void FamiliarSlotGUI_OnFamiliarSlotGUISelected(FamiliarSlotGUI slot)
    {
        _familiarSlotGUI = slot;

        // A null slot (a deselect) or an empty slot clears the text; the implicit bool also treats
        // a destroyed slot as null.
        if (!_familiarSlotGUI || _familiarSlotGUI.Resources == null) {
            SetEmptyInfo();
            return;
        }

        string name = EvsaLin.Languages.I2.Localization.Get(slot.Resources.nameKey);
        string description = EvsaLin.Languages.I2.Localization.Get(slot.Resources.descriptionKey);

        SetName(name);
        SetDescription(description);
        SetEquipped(FamiliarsManager.IsEquipped(slot.Resources.familiar));

        // Deselects every yard slot before selecting one, so a single yard slot shows the
        // selector.
        _familiarsYard.DeselectAllSlots();
        _familiarsYard.SelectSlot(_familiarSlotGUI.Resources.familiar);

        PlaySelectorMovementSound();
    }

    private void SetPage(int page)
    {
        Debug.Log("FamiliarsPanel - SetPage: "+page);
        // Slot i shows familiar page * slotCount + i; page 1 with 8 slots covers indices 8 to 15,
        // and slots past the end are emptied. This method does not play the page sound; the bumper
        // callers do.
        _currentPage = Mathf.Clamp(page, 0, _maxPage);
        for (var i = 0; i < familiarSlots.Count; i++)
        {
            var index = _currentPage * familiarSlots.Count + i;
            if (_availableFamiliars == null || index >= _availableFamiliars.Length)
            {
                familiarSlots[i].SetEmpty();
            }
            else
            {
                familiarSlots[i].SetResources(_availableFamiliars[index]);
                familiarSlots[i].RefreshSlotGUI();
            }
        }
    }

    public override void Disable()
    {
        base.Disable();

        // Closing hands the HUD and movement back to the hero and slides both panels back over 0.2
        // s.
        HUDManager.Instance.ShowAll(false);
        sidePanel.DOAnchorPosX(0, 0.2f);
        buttonsPanel.DOAnchorPosY(0, 0.2f);
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
        _familiarsYard.DeselectAllSlots();

        EventSystem.current.SetSelectedGameObject(null);
        // The yard unblocks interaction only after 0.2 s, the length of the slide tweens, counted
        // in scaled time.
        DOVirtual.DelayedCall(0.2f, () => _familiarsYard.actionTrigger.UnblockInteraction(), false);
    }

    public void SetFamiliarsInteractivePoint(FamiliarsYard familiarsYard)
    {
        _familiarsYard = familiarsYard;
    }

    public void RefreshVisibleSlotsGUI()
    {
        foreach (FamiliarSlotGUI familiarSlotGUI in familiarSlots)
        {
            // Inactive slots are skipped.
            if (familiarSlotGUI.gameObject.activeSelf)
            {
                familiarSlotGUI.RefreshSlotGUI();
            }
        }
    }

    public void SetName(string name)
    {
        familiarName.text = name;
    }

    public void SetDescription(string description)
    {
        familiarDescription.text = description;
    }

    public void SetEquipped(bool isEquipped)
    {
        string equippedKey = !isEquipped ? "FAMILIAR_NOT_EQUIPPED_KEY" : "FAMILIAR_EQUIPPED_KEY";
        equippedText.text = EvsaLin.Languages.I2.Localization.Get(equippedKey);
    }

    public void SetEmptyInfo()
    {
        familiarName.text = string.Empty;
        familiarDescription.text = string.Empty;
        equippedText.text = string.Empty;
    }

    public void PlayOpenPanelSound() {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("gui_inventory_open");
    }

    public void PlaySelectorMovementSound() {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("gui_selector_movement");
    }

    public void PlayChangePageSound() {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("gui_inventory_notebook_section");
    }

    /// <summary>
    /// Only unlocked familiars react. Clicking the equipped one unequips it; clicking another first
    /// despawns and unequips whatever is equipped, then equips, spawns and teleports the new one 20
    /// units below the hero. Visible slots are always redrawn afterwards so the equipped markers
    /// match.
    /// </summary>
    private void Events_OnClickEvent()
    {
        if (_familiarSlotGUI == null)
        {
            Debug.Log("FamiliarsPanel - Events_OnClickEvent: _familiarSlotGUI is null");
            return;
        }

        if (_familiarSlotGUI.Resources == null)
        {
            return;
        }

        FamiliarBase.Familiars selectedFamiliar = _familiarSlotGUI.Resources.familiar;

        if (FamiliarsManager.IsUnlocked(selectedFamiliar))
        {
            if (FamiliarsManager.IsEquipped(selectedFamiliar))
            {
                // Familiar desequipado
                FamiliarsManager.DespawnRequestedFamiliar(selectedFamiliar, true);
                FamiliarsManager.RemoveEquippedFamiliar();
                _familiarsYard.OnFamiliarUnequipped(selectedFamiliar);
                DarkTonic.MasterAudio.MasterAudio.PlaySound("familiar_unswap");
            }
            else
            {
                // Desequipo el anterior si es que lo hay
                if (FamiliarsManager.IsThereAFamiliarEquipped())
                {
                    FamiliarsManager.DespawnRequestedFamiliar(FamiliarsManager.GetFamiliarInSaveSlot(), true);
                }

                // busco el familiar anterior si es que existe
                if (System.Enum.IsDefined(typeof(FamiliarBase.Familiars), GameManager.Instance.currentGameSlot.equippedFamiliar))
                {
                    FamiliarBase.Familiars previousFamiliarEquipped = (FamiliarBase.Familiars) System.Enum.Parse(typeof(FamiliarBase.Familiars), GameManager.Instance.currentGameSlot.equippedFamiliar);
                    FamiliarsManager.RemoveEquippedFamiliar();
                    _familiarsYard.OnFamiliarUnequipped(previousFamiliarEquipped);
                }

                // Familiar equipado
                FamiliarsManager.SetEquippedFamiliar(selectedFamiliar);
                _familiarsYard.OnFamiliarEquipped(selectedFamiliar);
                FamiliarsManager.SpawnEquippedFamiliar();
                FamiliarsManager.TeleportFamiliarsTo(HeroMerchant.Instance.transform.position + Vector3.down * 20, false, true);
                DarkTonic.MasterAudio.MasterAudio.PlaySound("familiar_swap");
            }
        }
        else
        {
            Debug.Log("FamiliarsPanel - Familiar " + selectedFamiliar + " is not unlocked. Get it first!");
        }

        RefreshVisibleSlotsGUI();
    }

    #region Events

    /// <summary>
    /// Y and B both close the panel whenever the base class accepts the press.
    /// </summary>
    public override bool OnYButtonPressed()
    {
        if (base.OnYButtonPressed())
        {
            GUIManager.Instance.DisableCurrentPanel();
            return true;
        }

        return false;
    }

    public override bool OnBButtonPressed()
    {
        if (base.OnBButtonPressed())
        {
            GUIManager.Instance.DisableCurrentPanel();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false on the first page so no page change or sound happens there.
    /// </summary>
    public override bool OnLeftBumperButtonPressed()
    {
        if (base.OnLeftBumperButtonPressed() && _currentPage > 0)
        {
            SetPage(Mathf.Max(_currentPage - 1, 0));
            PlayChangePageSound();
            return true;
        }

        return false;
    }

    public override bool OnRightBumperButtonPressed()
    {
        // Returns false on the last page so no page change or sound happens there.
        if (base.OnRightBumperButtonPressed() && _currentPage < _maxPage)
        {
            SetPage(Mathf.Min(_currentPage + 1, _maxPage));
            PlayChangePageSound();
            return true;
        }

        return false;
    }
    #endregion

    private void AllowReceiveInput()
    {
        receiveInput = true;
    }
}
