/*
 * Runs the witch shopkeeper. It lights a warning sign when witch recipes, or enchantments for
 * stocked equipment, are unseen, and it opens the potion or enchantment panel for the two dialog
 * options. It also keeps the witch's pet inside a world-space rectangle. The sign is refreshed on
 * each inventory addition and day-time change; the inventory handler is added in Init and removed
 * in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using EvsaLin;
using EvsaLin.Languages.I2;

public class WitchInteractive : ShopkeeperInteractive, IActionable
{
    [Space]
    public GameObject witchPet;
    public Rect petAllowedArea;

    /// <summary>
    /// Read fresh from GameManager on each access.
    /// </summary>
    private int PlusLevel
    {
        get { return GameManager.Instance.GetCurrentGamePlusLevel(); }
    }

    protected override void Init()
    {
        base.Init();
        HeroMerchantInventory.OnItemAddedToInventory += this.HeroMerchantInventory_OnItemAddedToInventory;
    }

    private void HeroMerchantInventory_OnItemAddedToInventory(ItemStack arg1, int arg2)
    {
        this.RefreshHasToSeeSomething();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        HeroMerchantInventory.OnItemAddedToInventory -= this.HeroMerchantInventory_OnItemAddedToInventory;
    }

    /// <summary>
    /// Only equipment stocked at the current plus level is considered. For example, a Knight Sword
    /// stocked at plus level 1 during a plus level 2 game is dropped before its enchantments are
    /// looked up.
    /// </summary>
    public override void RefreshHasToSeeSomething()
    {
        bool hasUnseenRecipes = RecipeManager.Instance.HasAnyWitchRecipeUnseen(PlusLevel);

        List<ItemStack> items = ShopManager.Instance.GetAllItemsOfType(
            HeroMerchantInventory.EquipmentSlot.Head, 
            HeroMerchantInventory.EquipmentSlot.Body, 
            HeroMerchantInventory.EquipmentSlot.Boots, 
            HeroMerchantInventory.EquipmentSlot.Weapon1, 
            HeroMerchantInventory.EquipmentSlot.Weapon2);
        int plusLevel = GameManager.Instance.GetCurrentGamePlusLevel();
        items.RemoveAll(x => x.master.plusLevel != plusLevel);

        List<EnchantmentRecipe> enchantments = RecipeManager.Instance.GetEnchantments(items.ConvertAll(stack => stack.master.name), 0, this.PlusLevel);
        enchantments.RemoveAll(x => x.IsSeen());

        bool hasUnseenEnchantmentRecipes = enchantments.Count > 0;

        bool hasSomethingToReview = hasUnseenEnchantmentRecipes || hasUnseenRecipes;

        this.gameObjectWarningSignal.SetActive(hasSomethingToReview);
    }

    protected override void TimeManagerV2_OnDayTimeChange(DayTime obj)
    {
        this.RefreshHasToSeeSomething();
    }

    protected override void OnOption1Selected()
    {
        GUIManager.Instance.canOpenPanels = true;
        GUIManager.Instance.GoToWitchPotionsPanel();
    }

    protected override void OnOption2Selected()
    {
        GUIManager.Instance.canOpenPanels = true;
        GUIManager.Instance.GoToWitchEnchantmentPanel();
    }

    protected override bool HasToPlayUnlockText()
    {
        // The flag in the slot's townboard save makes the unlock text play once per save slot,
        // after MarkUnlockTextAsPlayed sets it.
        return base.HasToPlayUnlockText() && !GameManager.Instance.currentGameSlot.townboardSaveInfo.witchPlayedUnlockedText;
    }

    protected override void MarkUnlockTextAsPlayed()
    {
        GameManager.Instance.currentGameSlot.townboardSaveInfo.witchPlayedUnlockedText = true;
    }

    /// <summary>
    /// Supplies the localized title for the dialog's WITCH_TITLE placeholder.
    /// </summary>
    protected override KeyValuePair<string, string>[] GetDialogParams()
    {
        return new KeyValuePair<string, string>[]
        {
            new KeyValuePair<string, string>(
                "WITCH_TITLE", Localization.Get("GUI/WITCH_TITLE"))
        };
    }

    /// Witch pet

    public void ActivateWitchPet()
    {
        // Invincibility is set after Init, then the pet starts targeting the player.
        this.witchPet.GetComponent<Enemy>().Init("Slime");
        this.witchPet.GetComponent<Enemy>().enemyStats.Invencible = true;
        this.witchPet.GetComponent<EnemyBehaviour>().StartTargetingPlayer();
    }

    public bool IsWitchPetActive()
    {
        return this.witchPet && this.witchPet.activeInHierarchy;
    }

    void OnDrawGizmosSelected()
    {
        // Draws the allowed rectangle in the z = 0 plane, matching the x and y values tested in
        // LateUpdate.
        Vector3 a = new Vector3(petAllowedArea.xMin, petAllowedArea.yMin);
        Vector3 b = new Vector3(petAllowedArea.xMax, petAllowedArea.yMin);

        Vector3 c = new Vector3(petAllowedArea.xMin, petAllowedArea.yMax);
        Vector3 d = new Vector3(petAllowedArea.xMax, petAllowedArea.yMax);

        Gizmos.DrawLine(a, b);
        Gizmos.DrawLine(a, c);
        Gizmos.DrawLine(d, c);
        Gizmos.DrawLine(d, b);
    }

    void LateUpdate()
    {
        if (!this.witchPet) return;

        // Runs after movement each frame and clamps only x and y. For example, with xMin 0 and
        // xMax 10, a pet at x 12 is moved to x 10 and its z keeps its value.
        if (!petAllowedArea.Contains(this.witchPet.transform.position))
        {
            Vector3 pos = this.witchPet.transform.position;
            pos.x = Mathf.Clamp(pos.x, petAllowedArea.xMin, petAllowedArea.xMax);
            pos.y = Mathf.Clamp(pos.y, petAllowedArea.yMin, petAllowedArea.yMax);
            this.witchPet.transform.position = pos;
        }
    }

    #region Action support

    public string GetInstantActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_TALK");
    }

    public bool IsInstantActionBlocked()
    {
        // Talking is blocked while the shared static options dialog is animating text or waiting
        // for input.
        return ShopkeeperInteractive._optionsDialog.IsAnimatingText() || ShopkeeperInteractive._optionsDialog.IsWaitingForInput();
    }

    /// <summary>
    /// There is no long-press action, so its text is empty and IsLongPressedActionBlocked always
    /// reports it blocked.
    /// </summary>
    public string GetLongPressedActionText()
    {
        return string.Empty;
    }

    public bool IsLongPressedActionBlocked()
    {
        return true;
    }

    #endregion
}
