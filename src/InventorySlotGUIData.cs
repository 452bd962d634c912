/*
 * Asset that bundles the fonts, sprites, colors, material and animations that slot GUIs read, so
 * one instance can style many slots. It has no logic of its own; RecipeSlotGUI reads its
 * wishlisted outline and notebook slot sprites.
 */
using UnityEngine;
using I2.Loc;

/// <summary>
/// Adds a Create menu entry so instances can be made as project assets.
/// </summary>
[CreateAssetMenu(menuName = "Scriptables/Inventory Slot GUI Data")]
public class InventorySlotGUIData : ScriptableObject
{
    /// <summary>
    /// Header attributes only group the fields in the Inspector.
    /// </summary>
    [Header("Font")]
    public Font fontBig;
    public Font fontSmall;

    [Header("Outline normal")]
    public Sprite spriteOutline;
    public Sprite spriteOutlineEffect;
    /// <summary>
    /// RecipeSlotGUI puts this on its outline image and shows it only when the wishlist holds a
    /// recipe for the slot's item.
    /// </summary>
    public Sprite spriteOutlineWishlisted;

    [Header("Chest Outline")]
    public Sprite spriteChestOutline;
    public Sprite spriteChestOutlineEffect;

    [Space]
    public Color colorWoodenOutline;
    public Color colorWoodenShopOutline;
    public Color colorIronOutline;
    public Color colorGoldOutline;
    public Color colorPurpleOutline;
    public Color colorBlueOutline;
    public Color colorPirateOutline;
    public Color colorPedestalOutline;
    public Color colorSalesBoxOutline;
    public Color colorSlimeOutline;

    [Header("Outline Affected")]
    public Sprite spriteOutlineAffected;
    public Sprite spriteOutlineAffectedEffect;
    public Color colorEffect;
        
    [Header("Blocked")]
    public Sprite spriteBlocked;

    [Header("Affect")]
    public Sprite spriteAffectDiagonal;
    public Sprite spriteAffectRight;
    public Sprite spriteAffectUp;

    [Header("Utils")]
    public Sprite spriteEmpty;
    public Sprite spriteExcalamation;
    public Sprite spriteIngredientOfWishlist;

    [Header("Selected")]
    public Sprite spriteSelected;
    public Sprite spriteSelectedOff;

    [Header("Notebook")]
    public Sprite spriteNotebookSlot;

    public Sprite spriteUpArrow;
    public Sprite spriteDownArrow;

    /// <summary>
    /// Color32 stores each channel as a byte from 0 to 255, unlike the float Color fields above.
    /// </summary>
    public Color32 colorTextItemName;
    public Color32 colorTextSlotNumber;

    [Header("Decorative")]
    public Sprite spriteDecorativeBase;
    public Color colorTextDecorativeEquipped;

    [Header("Result Sprites")]
    public Sprite spriteLostItem;
    public Sprite spriteLostBagItem;

    [Header("Showcase Sprites")]
    public Sprite spriteShowcaseOutline;

    [Header("Equipment Base Sprites")]
    public Sprite imageHeadEquipmentBase;
    public Sprite imageHeadBodyEquipmentBase;
    public Sprite imageHeadBootsEquipmentBase;
    public Sprite imageWeaponEquipmentBase;
    public Sprite imagePotionEquipmentBase;

    [Header("Materials")]
    public Material enchantedShineMaterial;

    [Header("Animations")]
    public SpriteAnimationData animationBloblInsideMirror;
    public SpriteAnimationData animationBloblInsideSelector;
}
