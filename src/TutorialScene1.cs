/// <summary>
/// The tutorial scene in which the hero takes up his first weapon: it starts him unarmed and ends
/// once a weapon is equipped. While it waits, isWeaponActive keeps the weapon-set toggle off and
/// keeps a roll from giving the attack input back.
/// </summary>
public class TutorialScene1 : TutorialScene
{
	/// <summary>
	/// Off only while this scene waits for a weapon; the rest of the game runs with it on.
	/// </summary>
	public static bool isWeaponActive = true;

	public override void StartScene()
	{
		isWeaponActive = false;
		HeroMerchantInventory.OnItemEquipped += OnItemEquipped;
		if (HeroMerchant.Instance)
		{
			HeroMerchant.Instance.heroMerchantController.DisableAttackInput();
		}
	}

	private void OnItemEquipped(ItemStack stack, HeroMerchantInventory.EquipmentSlot slot)
	{
		if (slot != HeroMerchantInventory.EquipmentSlot.Weapon1 && slot != HeroMerchantInventory.EquipmentSlot.Weapon2)
		{
			return;
		}

		HeroMerchantInventory.OnItemEquipped -= OnItemEquipped;
		isWeaponActive = true;
		if (HeroMerchant.Instance)
		{
			HeroMerchant.Instance.heroMerchantController.EnableAttackInput();
		}
		EndScene();
	}

	/// <summary>
	/// Leaving the tutorial never leaves the hero unarmed.
	/// </summary>
	public override void InterruptScene()
	{
		HeroMerchantInventory.OnItemEquipped -= OnItemEquipped;
		isWeaponActive = true;
	}

	public override void Dispose()
	{
		HeroMerchantInventory.OnItemEquipped -= OnItemEquipped;
	}
}
