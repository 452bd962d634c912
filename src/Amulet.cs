/*
 * Attaches an equipment master's named effect prefab to the hero while the amulet is worn. Init
 * finds the prefab, and OnEquipped subscribes to the static inventory events and builds the
 * effect. Later equips, unequips and weapon set changes rebuild the effect or notify it.
 * OnUnequipped or OnDestroy removes the handlers.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class Amulet : MonoBehaviour {

	public AmuletEquipmentMaster amuletMaster;

	private GameObject amuletEffectGO;
	private MoonlighterEffect amuletEffect;

	public void Init(AmuletEquipmentMaster master){
		amuletMaster = master;
		
		// An empty name skips the register lookup and leaves the field null, so the database
		// fallback below runs.
		if(!string.IsNullOrEmpty(amuletMaster.amuletEffectName))
		{
            amuletEffectGO = PrefabRegister.Instance.GetPrefabByName(amuletMaster.amuletEffectName);
        }

		if(amuletEffectGO == null)
		{
            amuletEffectGO = ItemDatabase.GetPrefab(amuletMaster.amuletEffectName);
        }
	}

	public void OnEquipped(){
		HeroMerchantInventory.OnItemEquipped += HeroMerchantInventory_OnItemEquipped;
		HeroMerchantInventory.OnItemUnequipped += HeroMerchantInventory_OnItemUnequipped;
		HeroMerchantInventory.OnEquippedWeaponSetChange += HeroMerchantInventory_OnEquippedWeaponSetChange;
		ApplyEffect();
	}

	public void OnUnequipped(){
		HeroMerchantInventory.OnItemEquipped -= HeroMerchantInventory_OnItemEquipped;
		HeroMerchantInventory.OnItemUnequipped -= HeroMerchantInventory_OnItemUnequipped;
		HeroMerchantInventory.OnEquippedWeaponSetChange -= HeroMerchantInventory_OnEquippedWeaponSetChange;
		amuletEffect.Destroy();
	}

	private void HeroMerchantInventory_OnEquippedWeaponSetChange(int obj)
	{
        AmuletMoonlighterEffect amuletMoonlighterEffect = amuletEffect as AmuletMoonlighterEffect;
        if (amuletMoonlighterEffect != null)
        {
            amuletMoonlighterEffect.OnSetChange();
        }
		else
		{
            ApplyEffect();
        }
	}


	private void HeroMerchantInventory_OnItemUnequipped(ItemStack arg1,  HeroMerchantInventory.EquipmentSlot arg2)
	{
		ApplyEffect();
	}

	private void HeroMerchantInventory_OnItemEquipped(ItemStack arg1,  HeroMerchantInventory.EquipmentSlot arg2)
	{
		// Equipping this amulet itself is skipped, because OnEquipped has already built its
		// effect.
		if(arg2 == HeroMerchantInventory.EquipmentSlot.Amulet1 || arg2 == HeroMerchantInventory.EquipmentSlot.Amulet2){
			if(arg1.Amulet == this){
				return;
			}
		}
		ApplyEffect();
	}

	/// <summary>
	/// Destroys any earlier instance first, so one amulet keeps at most one live effect. Init must
	/// have found a prefab before this runs.
	/// </summary>
	private void ApplyEffect(){
		if(amuletEffect != null){
			amuletEffect.Destroy ();
		}
        amuletEffect = MoonlighterEffect.Create(amuletEffectGO.GetComponent<MoonlighterEffect>(), HeroMerchant.Instance.gameObject);
    }

	/// <summary>
	/// The events are static, so the handlers must be removed here or they would keep calling a
	/// destroyed amulet.
	/// </summary>
	private void OnDestroy() {
		HeroMerchantInventory.OnItemEquipped -= HeroMerchantInventory_OnItemEquipped;
		HeroMerchantInventory.OnItemUnequipped -= HeroMerchantInventory_OnItemUnequipped;
		HeroMerchantInventory.OnEquippedWeaponSetChange -= HeroMerchantInventory_OnEquippedWeaponSetChange;
	}
}
