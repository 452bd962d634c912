/*
 * A cell in the familiars inventory grid. SetResources or SetEmpty decide what it holds,
 * RefreshSlotGUI draws it as unlocked, hatching or blocked, and RefreshEquipped marks the familiar
 * saved as equipped. Select and deselect are rebroadcast through a static event, passing the slot
 * on select and null on deselect, which FamiliarsPanel uses to update its info text and the yard.
 */
using UnityEngine;
using UnityEngine.UI;

public class FamiliarSlotGUI : InventorySlotGUI
{
    public delegate void OnFamiliatSlotGUISelectedDelegate(FamiliarSlotGUI slot);
    /// <summary>
    /// Static, so one subscriber hears every slot; a null argument means the selection left a slot.
    /// </summary>
    public static event OnFamiliatSlotGUISelectedDelegate OnFamiliatSlotGUISelected;

    [Header("FamiliarSlot")]
    public GameObject equippedGO;
    public Material blockedMaterial;
    /// <summary>
    /// Null while the slot is empty; RefreshSlotGUI then returns without drawing.
    /// </summary>
    private FamiliarSlotGUIResources.SlotResources _myResources;
    public FamiliarSlotGUIResources.SlotResources Resources
    {
        get { return _myResources; }
    }

    #region Hooks
    protected override void Awake()
    {
        base.Awake();
        SelectableEvents selectable = gameObject.GetOrAddComponent<SelectableEvents>();
        selectable.OnSelectEvent += Events_OnSelectEvent;
        selectable.OnDeselectEvent += Events_OnDeselectEvent;
    }    
    
    private void OnDisable()
    {
        // Clears the highlight so a slot disabled while selected does not come back looking
        // selected.
        imageSelector.overrideSprite = null;
    }

    #endregion

    public void RefreshSlotGUI()
    {
        if(_myResources == null)
        {
            return;
        }

        // Unlocked is tested before hatching; every other state shows the idle sprite through
        // blockedMaterial.
        if(FamiliarsManager.IsUnlocked(_myResources.familiar))
        {
            imageItem.sprite = _myResources.idleSprite;
            imageItem.color = Color.white;
            imageItem.material = null;
            imageItem.SetNativeSize();
        }
        else if(FamiliarsManager.IsHatching(_myResources.familiar))
        {
            imageItem.sprite = _myResources.eggSprite;
            imageItem.color = Color.white;
            imageItem.material = null;
            imageItem.SetNativeSize();
        }
        else
        {
            imageItem.sprite = _myResources.idleSprite;
            imageItem.color = Color.white;
            imageItem.material = blockedMaterial;
            imageItem.SetNativeSize();
        }

        RefreshEquipped();
    }

    /// <summary>
    /// Compares the enum name with the string saved in the current game slot; it reads _myResources
    /// unchecked, so it must only run while resources are set.
    /// </summary>
    public void RefreshEquipped()
    {
        equippedGO.SetActive(_myResources.familiar.ToString() == GameManager.Instance.currentGameSlot.equippedFamiliar);
    }

    public void SetEmpty()
    {
        _myResources = null;
        imageItem.sprite = null;
        // Alpha zero hides the image without deactivating its object.
        imageItem.color = new Color(0,0,0,0);
        imageItem.material = null;
        equippedGO.SetActive(false);
    }

    /// <summary>
    /// Only stores the resources; RefreshSlotGUI must follow to redraw, as SetPage does.
    /// </summary>
    public void SetResources(FamiliarBase.Familiars familiar)
    {
        _myResources = FamiliarsManager.GetFamiliarGUIInfo(familiar);
    }

    private void Events_OnDeselectEvent()
    {
        if(OnFamiliatSlotGUISelected != null)
        {
            OnFamiliatSlotGUISelected(null);
        }
        imageSelector.overrideSprite = null;
    }

    private void Events_OnSelectEvent()
    {
        if(OnFamiliatSlotGUISelected != null)
        {
            OnFamiliatSlotGUISelected(this);
        }
        imageSelector.overrideSprite = data.spriteSelected;
    }

}
