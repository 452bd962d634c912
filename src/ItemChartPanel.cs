/*
 * Fills an item detail card from either a utility inventory slot or an equipment item master, then
 * shows it. Both Init overloads set the picture, name and description and finish with Show. The
 * utility overload clears every stat label to "-", while the master overload writes signed
 * equipped stats through SetValueWithFormat. Show and Hide keep the active flag in step with the
 * GameObject so that IsShowing can report it.
 */
using EvsaLin.Languages.I2;
using UnityEngine;
using UnityEngine.UI;

public class ItemChartPanel : MonoBehaviour
{
    [Header("Item")]
    public Image imageItem;
    public Text labelItemName;
    public Text labelItemType;
    public Text labelItemDescription;
    public Text textEffectName;
    public Text textEffectDescription;
    public Image imageEffect;
    [Header("Bag Stats")]
    public Text labelBagLife;
    public Text labelBagAttack;
    public Text labelBagArmor;
    public Text labelBagSpeed;
    public Text labelBagIntelligence;
    [Header("Equipment Stats")]
    public Text labelEquippedLife;
    public Text labelEquippedAttack;
    public Text labelEquippedArmor;
    public Text labelEquippedSpeed;
    public Text labelEquippedIntelligence;
    [Header("Other References")]
    public GameObject itemChartBase;
    public Image imageDarkLayer;
    [Header("Positions")]
    public Vector3 itemChartBagPosition;
    [Header("Positions")]
    public Vector3 itemChartChestPosition;
    [Header("Sprites")]
    public Sprite spriteUtilityMirror;
    public Sprite spriteUtilityEmblem;
    public Sprite spriteUtilityPendant;

    private bool active;

    /// <summary>
    /// Left uses the chest offset and right uses the bag offset, both applied as local positions of
    /// the card base.
    /// </summary>
    public void SetAtLeftPosition()
    {
        itemChartBase.transform.localPosition = itemChartChestPosition;
    }

    public void SetAtRightPosition()
    {
        itemChartBase.transform.localPosition = itemChartBagPosition;
    }

    public void Init(UtilityInventorySlot utilitySlot)
    {
        // An enum value outside these three cases leaves the sprite from the previous Init in
        // place.
        switch(utilitySlot.utility)
        {
            case UtilityItem.Mirror:
                imageItem.sprite = spriteUtilityMirror;
                break;
            case UtilityItem.Pendant:
                imageItem.sprite = spriteUtilityPendant;
                break;
            case UtilityItem.Emblem:
                imageItem.sprite = spriteUtilityEmblem;
                break;
        }

        // The name goes through localization, but the description is shown exactly as stored on
        // the slot.
        labelItemName.text = Localization.Get(utilitySlot.nameKey);
        labelItemType.text = string.Empty;
        labelItemDescription.text = utilitySlot.description;

        textEffectName.text = string.Empty;

        labelBagLife.text = "-"; 
        labelBagAttack.text = "-";
        labelBagArmor.text = "-";
        labelBagSpeed.text = "-";
        labelBagIntelligence.text = "-";

        labelEquippedLife.text = "-";
        labelEquippedAttack.text = "-";
        labelEquippedArmor.text = "-";
        labelEquippedSpeed.text = "-";
        labelEquippedIntelligence.text = "-";

        Show();
    }

    public void Init(ItemMaster master)
    {
        imageItem.sprite = ItemDatabase.GetSprite(master);
        labelItemName.text = master.displayName;
        labelItemType.text = string.Empty;
        labelItemDescription.text = master.displayDescription;

        // Only equipment masters fit here: the as-cast gives null for any other ItemMaster, and
        // reading stats from that null throws.
        StatsModificator stats = (master as EquipmentItemMaster).stats;

        // With no stats block, every equipped label shows "-", the same as a zero stat would.
        if(stats != null)
        {
            SetValueWithFormat(labelEquippedLife, stats.health);
            SetValueWithFormat(labelEquippedAttack, stats.strength);
            SetValueWithFormat(labelEquippedArmor, stats.armor);
            SetValueWithFormat(labelEquippedSpeed, stats.speed);
            SetValueWithFormat(labelEquippedIntelligence, stats.intelligence);
        }
        else
        {
            labelEquippedLife.text = "-";
            labelEquippedAttack.text = "-";
            labelEquippedArmor.text = "-";
            labelEquippedSpeed.text = "-";
            labelEquippedIntelligence.text = "-";
        }

        Show();
    }

    public void Show()
    {
        active = true;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        // Only Show and Hide change this flag, so deactivating the GameObject elsewhere leaves
        // IsShowing unchanged.
        active = false;
        gameObject.SetActive(false);
    }

    public bool IsShowing()
    {
        return active;
    }

    /// <summary>
    /// Rounds to a whole number through the "0." format and adds a plus sign for gains: 2.6 gives
    /// "+3", -1.4 gives "-1", and exactly 0 gives "-". A small gain such as 0.3 still shows "+0".
    /// </summary>
    private void SetValueWithFormat(Text label, float value)
    {
        if (value > 0)
        {
            label.text = "+" + value.ToString("0.");
        }
        else if (value < 0)
        {
            label.text = value.ToString("0.");
        }
        else
        {
            label.text = "-";
        }
    }
}
