/*
 * Fills a shop detail view for one decorative item: its name, sprite, an owned count of "0" or
 * "1", an unescaped and colour-tagged description, and a whole-number price. The owned count
 * depends only on whether the item's name is in the current save's discovered list. It then shows
 * one shop effect, the first nonzero stat in a fixed order, with its icon, its size, a localized
 * description and an up or down arrow for its sign. Awake hooks the localization callback so that
 * translated effect descriptions have their escape sequences expanded.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using System.Text.RegularExpressions;
using System.Linq;

public class DecorationBuyPanel : MonoBehaviour
{
    [Header("References")]
    public Text textName;
    public Image itemImage;
    public Text textOwned;
    public Text textDescription;
    public Text textCost;
    [Space]
    public Image imageSelectedEffect;
    public Text textEffect;
    public Image imageArrowUp;
    public Image imageArrowDown;

    public I2.Loc.Localize localizeSelectedEffect;

    [Space]
    public DecorationGUIData delay;
    public DecorationGUIData fasterWalkers;
    public DecorationGUIData generousCustomers;
    public DecorationGUIData longerDays;
    public DecorationGUIData luxury;
    public DecorationGUIData overcapacity;
    public DecorationGUIData patientCustomers;
    public DecorationGUIData repelThieves;
    public DecorationGUIData hagglersReducedItems;

    public RichTextColorTable colorTable;

    private void Awake()
    {
        // The I2 Localize component calls the method by this name on this target, so the string
        // must match the private method below.
        localizeSelectedEffect.LocalizeCallBack.Target = this;
        localizeSelectedEffect.LocalizeCallBack.MethodName = "OnLocalizeCallback";
    }

    private void OnLocalizeCallback() {

        // Runs while the localizer is applying a term, so rewriting MainTranslation here changes
        // the text that is shown. Regex.Unescape turns a written backslash sequence such as \n
        // into the real character.
        if (!string.IsNullOrEmpty(I2.Loc.Localize.MainTranslation))
        {
            string translation = I2.Loc.Localize.MainTranslation;

            translation = Regex.Unescape(translation);

            I2.Loc.Localize.MainTranslation = translation;
        }
    }

    public void Detail(DecorativeItemMaster decorativeMaster, int price)
    {
        // Fields are cleared first, so a null item leaves the panel blank and not showing the
        // previous item.
        Reset();

        if (decorativeMaster == null)
            return;

        textName.text = decorativeMaster.displayName;
        itemImage.overrideSprite = ItemDatabase.GetSprite(decorativeMaster);
        // Reflects discovery only, so it can show "0" or "1" but never a larger quantity.
        textOwned.text = (!GameManager.Instance.currentGameSlot.decorativeItemsDiscovered.Contains(decorativeMaster.name) ? "0" : "1");

        string descriptionText = Regex.Unescape(decorativeMaster.displayDescription);
        textDescription.text = colorTable.CheckTable(descriptionText);
        // The "0." format rounds to a whole number with no decimal point: 149.6 shows as 150.
        textCost.text = price.ToString("0.");
       
        // Only one effect is shown. Each later check is skipped once data is set, so an item with
        // both fasterWalkers and luxury nonzero shows fasterWalkers. If every stat is zero, the
        // block at the end is skipped.
        DecorationGUIData data = null;
        float value = 0f;
        if (decorativeMaster.shopStats.fasterWalkers != 0)
        {
            data = fasterWalkers;
            value = decorativeMaster.shopStats.fasterWalkers;
        }
        if (data == null && decorativeMaster.shopStats.generousCustomers != 0)
        {
            data = generousCustomers;
            value = decorativeMaster.shopStats.generousCustomers;
        }
        if (data == null && decorativeMaster.shopStats.repelThieves != 0)
        {
            data = repelThieves;
            value = decorativeMaster.shopStats.repelThieves;
        }
        if (data == null && decorativeMaster.shopStats.luxury != 0)
        {
            data = luxury;
            value = decorativeMaster.shopStats.luxury;
        }
        if (data == null && decorativeMaster.shopStats.longerDays != 0)
        {
            data = longerDays;
            value = decorativeMaster.shopStats.longerDays;
        }
        if (data == null && decorativeMaster.shopStats.patientCustomers != 0)
        {
            data = patientCustomers;
            value = decorativeMaster.shopStats.patientCustomers;
        }
        if (data == null && decorativeMaster.shopStats.overcapacity != 0)
        {
            data = overcapacity;
            value = decorativeMaster.shopStats.overcapacity;
        }
        if (data == null && decorativeMaster.shopStats.delay != 0)
        {
            data = delay;
            value = decorativeMaster.shopStats.delay;
        }
        if (data == null && decorativeMaster.shopStats.hagglersReducedItems != 0)
        {
            data = hagglersReducedItems;
            value = decorativeMaster.shopStats.hagglersReducedItems;
        }
        if (data != null)
        {
            imageSelectedEffect.overrideSprite = data.sprite;
            // Percentage stats are stored as fractions. A value of -0.15 with isPercentage becomes
            // Abs(-15), shown as "15%", and a flat value of 2 shows as "2". The sign is dropped
            // here and shown by the arrows instead.
            textEffect.text = Mathf.Abs(value * (!data.isPercentage ? 1f : 100f)).ToString("0.") + (!data.isPercentage ? "" : "%");
            localizeSelectedEffect.SetTerm(data.I2KeyDescription);
            // This branch only runs with a nonzero value, so exactly one arrow ends up enabled.
            imageArrowDown.enabled = value < 0f;
            imageArrowUp.enabled = value > 0f;
        }
    }

    /// <summary>
    /// Assumes the effect localizer's target is a Text component, since its text is cleared through
    /// an as-cast.
    /// </summary>
    private void Reset()
    {
        textName.text = string.Empty;
        itemImage.overrideSprite = null;
        textOwned.text = string.Empty;
        textDescription.text = string.Empty;
        textCost.text = string.Empty;
        (localizeSelectedEffect.mTarget as Text).text = string.Empty;
        imageSelectedEffect.overrideSprite = null;
    }
}
