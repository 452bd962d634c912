/*
 * Items are used through two messages sent to the item's GameObject. Init attaches the effect
 * component named by the item master. SendConsumeEvent first broadcasts CanConsume with a shared
 * ConsumableChecker, then broadcasts Consume only if a receiver set its flag. Consumable has its
 * own Consume, so that broadcast spends one from the stack while the effect component applies the
 * effect. Effect components answer CanConsume by checking the dungeon scene, health or dungeon
 * culture, and most set the HUD potion icon in OnEquipped.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// Allows use under any condition. Each CanConsume receiver assigns the flag rather than combining
/// it, so when several answer, the last one to run decides.
/// </summary>
public class AutoConsumable : MonoBehaviour {
	public void CanConsume(ConsumableChecker checker)
	{
		checker.canConsume = true;
	}
}


/// <summary>
/// Passed as a reference through SendMessage, so receivers can write their answer back into it.
/// </summary>
public class ConsumableChecker
{
	public bool canConsume;
}

public class Consumable : MonoBehaviour {

	public ConsumableItemMaster consumableMaster;
	private ItemStack _stack;

	/// <summary>
	/// Must run before SendConsumeEvent. It adds the effect component that will answer CanConsume
	/// and Consume, and caches the ItemStack.
	/// </summary>
	public void Init(ConsumableItemMaster master){
		consumableMaster = master;
		
		if(!string.IsNullOrEmpty(consumableMaster.consumableEffectName))
		{
			// The name is resolved with Type.GetType, which searches the calling assembly and
			// mscorlib unless the name is assembly-qualified.
			gameObject.AddComponent(Type.GetType(consumableMaster.consumableEffectName));
		}

		// Consume below relies on this stack being on the same GameObject.
		_stack = GetComponent<ItemStack>();
	}

	/// <summary>
	/// The flag starts false, so an item whose components never answer CanConsume is refused, and
	/// the HUD plays its cannot-use animation. The returned flag tells the caller whether the item
	/// was used.
	/// </summary>
	public bool SendConsumeEvent(){
		ConsumableChecker checker = new ConsumableChecker();
		checker.canConsume = false;
		gameObject.SendMessage("CanConsume", checker, SendMessageOptions.DontRequireReceiver);
		if(checker.canConsume){
			gameObject.SendMessage("Consume", SendMessageOptions.DontRequireReceiver);
		}
		else{
			HUDManager.Instance.PlayCannotUsePotionAnimation();
		}
		return checker.canConsume;
	}

	/// <summary>
	/// A stack of 1 drops to 0 and its GameObject is destroyed. Any other quantity is decremented,
	/// so 3 becomes 2 and the object stays.
	/// </summary>
	public void Consume(){
		if(_stack.Quantity == 1)
		{
			_stack.Quantity = 0;
			// Quantity is zeroed first because Destroy takes effect at the end of the frame, so
			// anything reading the stack later in this frame sees it empty.
			Destroy(gameObject);
		}
		else{
			_stack.Quantity --;
		}
	}
}

/// <summary>
/// Guidance potion for desert dungeons. The forest, golem and tech classes below follow the same
/// steps with their own culture.
/// </summary>
public class GuidanceDesertPotion : MonoBehaviour {
	public void OnEquipped(){
        HUDManager.Instance.SetPotionConsumableIcon();
	}

	public void CanConsume(ConsumableChecker checker)
	{
        // Refused outside a dungeon scene and in a dungeon of any other culture.
        checker.canConsume = (GameManager.Instance.IsDungeonSceneLoaded() && DungeonManager.Instance.culture == ItemMaster.Culture.Desert);
    }

	/// <summary>
	/// Clears the hero's current effects before activating the dungeon guide and playing the potion
	/// sound.
	/// </summary>
	public void Consume()
	{
		HeroMerchant.Instance.DestroyEffects();
        DungeonManager.Instance.ActivateGuide();
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}

/// <summary>
/// Same as the desert guidance potion, but usable only in a forest-culture dungeon.
/// </summary>
public class GuidanceForestPotion : MonoBehaviour {
	public void OnEquipped(){
        HUDManager.Instance.SetPotionConsumableIcon();
	}

	public void CanConsume(ConsumableChecker checker)
	{
        checker.canConsume = (GameManager.Instance.IsDungeonSceneLoaded() && DungeonManager.Instance.culture == ItemMaster.Culture.Forest);
    }

	public void Consume()
	{
		HeroMerchant.Instance.DestroyEffects();
		DungeonManager.Instance.ActivateGuide();
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}

/// <summary>
/// Same as the desert guidance potion, but usable only in a golem-culture dungeon.
/// </summary>
public class GuidanceGolemPotion : MonoBehaviour {
	public void OnEquipped(){
        HUDManager.Instance.SetPotionConsumableIcon();
	}

	public void CanConsume(ConsumableChecker checker)
	{
        checker.canConsume = (GameManager.Instance.IsDungeonSceneLoaded() && DungeonManager.Instance.culture == ItemMaster.Culture.Golem);
    }
	
	public void Consume()
	{
		HeroMerchant.Instance.DestroyEffects();
		DungeonManager.Instance.ActivateGuide();
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}

/// <summary>
/// Same as the desert guidance potion, but usable only in a tech-culture dungeon.
/// </summary>
public class GuidanceTechPotion : MonoBehaviour {
	public void OnEquipped(){
        HUDManager.Instance.SetPotionConsumableIcon();
	}

	public void CanConsume(ConsumableChecker checker)
	{
        checker.canConsume = (GameManager.Instance.IsDungeonSceneLoaded() && DungeonManager.Instance.culture == ItemMaster.Culture.Tech);
    }

	public void Consume()
	{
		HeroMerchant.Instance.DestroyEffects();
		DungeonManager.Instance.ActivateGuide();
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}

/// <summary>
/// Healing potion whose heal comes from the HPPotionI constant. Classes II to VIII repeat this
/// flow, each with its own constant key.
/// </summary>
public class HPPotionI : MonoBehaviour {
	/// <summary>
	/// Consume replaces this value with the constant before healing, so the value assigned here
	/// does not set the heal.
	/// </summary>
	public float HPRecoveryAmount = 40f;

	public void OnEquipped(){
        HUDManager.Instance.SetPotionConsumableIcon();
	}
	
	public void CanConsume(ConsumableChecker checker)
	{
		HeroMerchantStats stats = HeroMerchant.Instance.heroMerchantStats;
        // Usable only in a dungeon scene and below maximum health, so drinking at full health is
        // refused and nothing is spent.
        checker.canConsume = (GameManager.Instance.IsDungeonSceneLoaded() && (float)stats.currentHealth.Value < (float)stats.currentHealth.maxValue);
    }
	

	public void Consume()
	{
		// Reloading the base value on each use keeps the New Game Plus factors below from
		// compounding across drinks.
		HPRecoveryAmount = Constants.GetFloat("HPPotionI");
        GameSlot slot = GameManager.Instance.currentGameSlot;
        // The two flags differ only in wasDlcCompleted, so at most one factor applies, and none
        // applies outside New Game Plus.
        bool isNGPHard = (slot.gameType == GameSlot.GameType.NewGamePlus && !slot.wasDlcCompleted);
        bool isNGPHardpostDLC = (slot.gameType == GameSlot.GameType.NewGamePlus && slot.wasDlcCompleted);
        if (isNGPHard)
        {
            HPRecoveryAmount *= Constants.GetFloat("ngpPotionsHealFactor");
        }
        if (isNGPHardpostDLC)
        {
            HPRecoveryAmount *= Constants.GetFloat("ngpPostDLCPotionsHealFactor");
        }
		HeroMerchant.Instance.DestroyEffects();
		HeroMerchantStats stats = HeroMerchant.Instance.heroMerchantStats;
		bool oldVencible = stats.currentHealth.variableStat;
		float moreHealingPotionsPercent = 0f;
		MedicEmergencyAmuletEffect auxMedicEffect = MoonlighterEffectRegistry.GetEffect<MedicEmergencyAmuletEffect>();
		// The emergency amulet bonus applies only while health is below the amulet's threshold
		// fraction of maximum. Example: max 100, threshold 0.3, health 20, base 40 and bonus 0.5;
		// since 20 < 30, the heal is 40 + 40 × 0.5 = 60 and health is written as 80.
		if(auxMedicEffect != null && (float)stats.currentHealth.Value < (((float)stats.currentHealth.maxValue) * auxMedicEffect.percentHelathDownToApplyEffect))
			moreHealingPotionsPercent = auxMedicEffect.moreHealingPotionsPercent;
        // The flag is forced true for the write and then set back to the value saved above, so the
        // potion leaves it as it found it. Values are wrapped in the anti-cheat obscured types
        // that the stat fields use.
        stats.currentHealth.variableStat = (CodeStage.AntiCheat.ObscuredTypes.ObscuredBool)true;
        stats.currentHealth.Value = (CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat)((float)stats.currentHealth.Value + HPRecoveryAmount + (HPRecoveryAmount * moreHealingPotionsPercent));
        stats.currentHealth.variableStat = (CodeStage.AntiCheat.ObscuredTypes.ObscuredBool)oldVencible;
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}

/// <summary>
/// Same flow as HPPotionI, reading the HPPotionII constant. The field default is replaced on each
/// Consume.
/// </summary>
public class HPPotionII : MonoBehaviour {
	public float HPRecoveryAmount = 75f;

	public void OnEquipped(){
        HUDManager.Instance.SetPotionConsumableIcon();
	}

	public void CanConsume(ConsumableChecker checker)
	{
		HeroMerchantStats stats = HeroMerchant.Instance.heroMerchantStats;
        checker.canConsume = (GameManager.Instance.IsDungeonSceneLoaded() && (float)stats.currentHealth.Value < (float)stats.currentHealth.maxValue);
    }

	public void Consume()
	{
		HPRecoveryAmount = Constants.GetFloat("HPPotionII");
        GameSlot slot = GameManager.Instance.currentGameSlot;
        bool isNGPHard = (slot.gameType == GameSlot.GameType.NewGamePlus && !slot.wasDlcCompleted);
        bool isNGPHardpostDLC = (slot.gameType == GameSlot.GameType.NewGamePlus && slot.wasDlcCompleted);
        if (isNGPHard)
        {
            HPRecoveryAmount *= Constants.GetFloat("ngpPotionsHealFactor");
        }
        if (isNGPHardpostDLC)
        {
            HPRecoveryAmount *= Constants.GetFloat("ngpPostDLCPotionsHealFactor");
        }
		HeroMerchant.Instance.DestroyEffects();
		HeroMerchantStats stats = HeroMerchant.Instance.heroMerchantStats;
		bool oldVencible = stats.currentHealth.variableStat;
		float moreHealingPotionsPercent = 0f;
		MedicEmergencyAmuletEffect auxMedicEffect = MoonlighterEffectRegistry.GetEffect<MedicEmergencyAmuletEffect>();
		// With no such amulet registered the test fails at once, and the heal is the scaled base
		// alone.
		if(auxMedicEffect != null && (float)stats.currentHealth.Value < (((float)stats.currentHealth.maxValue) * auxMedicEffect.percentHelathDownToApplyEffect))
			moreHealingPotionsPercent = auxMedicEffect.moreHealingPotionsPercent;
        stats.currentHealth.variableStat = (CodeStage.AntiCheat.ObscuredTypes.ObscuredBool)true;
        stats.currentHealth.Value = (CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat)((float)stats.currentHealth.Value + HPRecoveryAmount + (HPRecoveryAmount * moreHealingPotionsPercent));
        stats.currentHealth.variableStat = (CodeStage.AntiCheat.ObscuredTypes.ObscuredBool)oldVencible;
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}

/// <summary>
/// Same flow as HPPotionI, keyed by the HPPotionIII constant.
/// </summary>
public class HPPotionIII : MonoBehaviour {
	public float HPRecoveryAmount = 200f;

	public void OnEquipped(){
        HUDManager.Instance.SetPotionConsumableIcon();
	}

	public void CanConsume(ConsumableChecker checker)
	{
		HeroMerchantStats stats = HeroMerchant.Instance.heroMerchantStats;
        checker.canConsume = (GameManager.Instance.IsDungeonSceneLoaded() && (float)stats.currentHealth.Value < (float)stats.currentHealth.maxValue);
    }

	public void Consume()
	{
		HPRecoveryAmount = Constants.GetFloat("HPPotionIII");
        GameSlot slot = GameManager.Instance.currentGameSlot;
        bool isNGPHard = (slot.gameType == GameSlot.GameType.NewGamePlus && !slot.wasDlcCompleted);
        bool isNGPHardpostDLC = (slot.gameType == GameSlot.GameType.NewGamePlus && slot.wasDlcCompleted);
        if (isNGPHard)
        {
            HPRecoveryAmount *= Constants.GetFloat("ngpPotionsHealFactor");
        }
        if (isNGPHardpostDLC)
        {
            HPRecoveryAmount *= Constants.GetFloat("ngpPostDLCPotionsHealFactor");
        }
		HeroMerchant.Instance.DestroyEffects();
		HeroMerchantStats stats = HeroMerchant.Instance.heroMerchantStats;
		bool oldVencible = stats.currentHealth.variableStat;
		float moreHealingPotionsPercent = 0f;
		MedicEmergencyAmuletEffect auxMedicEffect = MoonlighterEffectRegistry.GetEffect<MedicEmergencyAmuletEffect>();
		// The test is strict, so health exactly at the threshold, such as 30 of 100 with 0.3, gets
		// no bonus.
		if(auxMedicEffect != null && (float)stats.currentHealth.Value < (((float)stats.currentHealth.maxValue) * auxMedicEffect.percentHelathDownToApplyEffect))
			moreHealingPotionsPercent = auxMedicEffect.moreHealingPotionsPercent;
        stats.currentHealth.variableStat = (CodeStage.AntiCheat.ObscuredTypes.ObscuredBool)true;
        stats.currentHealth.Value = (CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat)((float)stats.currentHealth.Value + HPRecoveryAmount + (HPRecoveryAmount * moreHealingPotionsPercent));
        stats.currentHealth.variableStat = (CodeStage.AntiCheat.ObscuredTypes.ObscuredBool)oldVencible;
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}

/// <summary>
/// Same flow as HPPotionI, keyed by the HPPotionIV constant.
/// </summary>
public class HPPotionIV : MonoBehaviour {
	public float HPRecoveryAmount = 500f;

	public void OnEquipped(){
        HUDManager.Instance.SetPotionConsumableIcon();
	}

	public void CanConsume(ConsumableChecker checker)
	{
		HeroMerchantStats stats = HeroMerchant.Instance.heroMerchantStats;
        checker.canConsume = (GameManager.Instance.IsDungeonSceneLoaded() && (float)stats.currentHealth.Value < (float)stats.currentHealth.maxValue);
    }

	public void Consume()
	{
		HPRecoveryAmount = Constants.GetFloat("HPPotionIV");
        GameSlot slot = GameManager.Instance.currentGameSlot;
        bool isNGPHard = (slot.gameType == GameSlot.GameType.NewGamePlus && !slot.wasDlcCompleted);
        // If the factor before the DLC is f, a base of 100 heals 100 × f. After the DLC, the
        // post-DLC factor is used in place of f.
        bool isNGPHardpostDLC = (slot.gameType == GameSlot.GameType.NewGamePlus && slot.wasDlcCompleted);
        if (isNGPHard)
        {
            HPRecoveryAmount *= Constants.GetFloat("ngpPotionsHealFactor");
        }
        if (isNGPHardpostDLC)
        {
            HPRecoveryAmount *= Constants.GetFloat("ngpPostDLCPotionsHealFactor");
        }
		HeroMerchant.Instance.DestroyEffects();
		HeroMerchantStats stats = HeroMerchant.Instance.heroMerchantStats;
		bool oldVencible = stats.currentHealth.variableStat;
		float moreHealingPotionsPercent = 0f;
		MedicEmergencyAmuletEffect auxMedicEffect = MoonlighterEffectRegistry.GetEffect<MedicEmergencyAmuletEffect>();
		if(auxMedicEffect != null && (float)stats.currentHealth.Value < (((float)stats.currentHealth.maxValue) * auxMedicEffect.percentHelathDownToApplyEffect))
			moreHealingPotionsPercent = auxMedicEffect.moreHealingPotionsPercent;
        stats.currentHealth.variableStat = (CodeStage.AntiCheat.ObscuredTypes.ObscuredBool)true;
        stats.currentHealth.Value = (CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat)((float)stats.currentHealth.Value + HPRecoveryAmount + (HPRecoveryAmount * moreHealingPotionsPercent));
        stats.currentHealth.variableStat = (CodeStage.AntiCheat.ObscuredTypes.ObscuredBool)oldVencible;
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}

/// <summary>
/// Same flow as HPPotionI, keyed by the HPPotionV constant.
/// </summary>
public class HPPotionV : MonoBehaviour {
	public float HPRecoveryAmount = 500f;

	public void OnEquipped(){
		HUDManager.Instance.SetPotionConsumableIcon();
	}

	public void CanConsume(ConsumableChecker checker)
	{
		HeroMerchantStats stats = HeroMerchant.Instance.heroMerchantStats;
        checker.canConsume = (GameManager.Instance.IsDungeonSceneLoaded() && (float)stats.currentHealth.Value < (float)stats.currentHealth.maxValue);
    }

	public void Consume()
	{
		HPRecoveryAmount = Constants.GetFloat("HPPotionV");
        GameSlot slot = GameManager.Instance.currentGameSlot;
        bool isNGPHard = (slot.gameType == GameSlot.GameType.NewGamePlus && !slot.wasDlcCompleted);
        bool isNGPHardpostDLC = (slot.gameType == GameSlot.GameType.NewGamePlus && slot.wasDlcCompleted);
        if (isNGPHard)
        {
            HPRecoveryAmount *= Constants.GetFloat("ngpPotionsHealFactor");
        }
        if (isNGPHardpostDLC)
        {
            HPRecoveryAmount *= Constants.GetFloat("ngpPostDLCPotionsHealFactor");
        }
		HeroMerchant.Instance.DestroyEffects();
		HeroMerchantStats stats = HeroMerchant.Instance.heroMerchantStats;
		bool oldVencible = stats.currentHealth.variableStat;
		float moreHealingPotionsPercent = 0f;
		MedicEmergencyAmuletEffect auxMedicEffect = MoonlighterEffectRegistry.GetEffect<MedicEmergencyAmuletEffect>();
		// The bonus multiplies the already scaled amount, so the New Game Plus factors also scale
		// the emergency bonus.
		if(auxMedicEffect != null && (float)stats.currentHealth.Value < (((float)stats.currentHealth.maxValue) * auxMedicEffect.percentHelathDownToApplyEffect))
			moreHealingPotionsPercent = auxMedicEffect.moreHealingPotionsPercent;
		stats.currentHealth.variableStat = (CodeStage.AntiCheat.ObscuredTypes.ObscuredBool)true;
        // The new value is the old health plus the heal, and nothing on this line compares it with
        // maxValue.
        stats.currentHealth.Value = (CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat)((float)stats.currentHealth.Value + HPRecoveryAmount + (HPRecoveryAmount * moreHealingPotionsPercent));
        stats.currentHealth.variableStat = (CodeStage.AntiCheat.ObscuredTypes.ObscuredBool)oldVencible;
		HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}

/// <summary>
/// Same flow as HPPotionI, keyed by the HPPotionVI constant.
/// </summary>
public class HPPotionVI : MonoBehaviour {
	public float HPRecoveryAmount = 500f;

	public void OnEquipped(){
        HUDManager.Instance.SetPotionConsumableIcon();
	}

	public void CanConsume(ConsumableChecker checker)
	{
		HeroMerchantStats stats = HeroMerchant.Instance.heroMerchantStats;
        checker.canConsume = (GameManager.Instance.IsDungeonSceneLoaded() && (float)stats.currentHealth.Value < (float)stats.currentHealth.maxValue);
    }

	public void Consume()
	{
		HPRecoveryAmount = Constants.GetFloat("HPPotionVI");
        GameSlot slot = GameManager.Instance.currentGameSlot;
        // Outside New Game Plus both flags are false and the constant is used as read.
        bool isNGPHard = (slot.gameType == GameSlot.GameType.NewGamePlus && !slot.wasDlcCompleted);
        bool isNGPHardpostDLC = (slot.gameType == GameSlot.GameType.NewGamePlus && slot.wasDlcCompleted);
        if (isNGPHard)
        {
            HPRecoveryAmount *= Constants.GetFloat("ngpPotionsHealFactor");
        }
        if (isNGPHardpostDLC)
        {
            HPRecoveryAmount *= Constants.GetFloat("ngpPostDLCPotionsHealFactor");
        }
		HeroMerchant.Instance.DestroyEffects();
		HeroMerchantStats stats = HeroMerchant.Instance.heroMerchantStats;
		bool oldVencible = stats.currentHealth.variableStat;
		float moreHealingPotionsPercent = 0f;
		MedicEmergencyAmuletEffect auxMedicEffect = MoonlighterEffectRegistry.GetEffect<MedicEmergencyAmuletEffect>();
		if(auxMedicEffect != null && (float)stats.currentHealth.Value < (((float)stats.currentHealth.maxValue) * auxMedicEffect.percentHelathDownToApplyEffect))
			moreHealingPotionsPercent = auxMedicEffect.moreHealingPotionsPercent;
        stats.currentHealth.variableStat = (CodeStage.AntiCheat.ObscuredTypes.ObscuredBool)true;
        stats.currentHealth.Value = (CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat)((float)stats.currentHealth.Value + HPRecoveryAmount + (HPRecoveryAmount * moreHealingPotionsPercent));
        stats.currentHealth.variableStat = (CodeStage.AntiCheat.ObscuredTypes.ObscuredBool)oldVencible;
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}

/// <summary>
/// Same flow as HPPotionI, keyed by the HPPotionVII constant.
/// </summary>
public class HPPotionVII : MonoBehaviour {
	public float HPRecoveryAmount = 500f;

	public void OnEquipped(){
		HUDManager.Instance.SetPotionConsumableIcon();
	}

	public void CanConsume(ConsumableChecker checker)
	{
		HeroMerchantStats stats = HeroMerchant.Instance.heroMerchantStats;
        checker.canConsume = (GameManager.Instance.IsDungeonSceneLoaded() && (float)stats.currentHealth.Value < (float)stats.currentHealth.maxValue);
    }

	public void Consume()
	{
		HPRecoveryAmount = Constants.GetFloat("HPPotionVII");
        GameSlot slot = GameManager.Instance.currentGameSlot;
        bool isNGPHard = (slot.gameType == GameSlot.GameType.NewGamePlus && !slot.wasDlcCompleted);
        bool isNGPHardpostDLC = (slot.gameType == GameSlot.GameType.NewGamePlus && slot.wasDlcCompleted);
        if (isNGPHard)
        {
            HPRecoveryAmount *= Constants.GetFloat("ngpPotionsHealFactor");
        }
        if (isNGPHardpostDLC)
        {
            HPRecoveryAmount *= Constants.GetFloat("ngpPostDLCPotionsHealFactor");
        }
		HeroMerchant.Instance.DestroyEffects();
		HeroMerchantStats stats = HeroMerchant.Instance.heroMerchantStats;
		bool oldVencible = stats.currentHealth.variableStat;
		float moreHealingPotionsPercent = 0f;
		MedicEmergencyAmuletEffect auxMedicEffect = MoonlighterEffectRegistry.GetEffect<MedicEmergencyAmuletEffect>();
		if(auxMedicEffect != null && (float)stats.currentHealth.Value < (((float)stats.currentHealth.maxValue) * auxMedicEffect.percentHelathDownToApplyEffect))
			moreHealingPotionsPercent = auxMedicEffect.moreHealingPotionsPercent;
        stats.currentHealth.variableStat = (CodeStage.AntiCheat.ObscuredTypes.ObscuredBool)true;
        stats.currentHealth.Value = (CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat)((float)stats.currentHealth.Value + HPRecoveryAmount + (HPRecoveryAmount * moreHealingPotionsPercent));
        stats.currentHealth.variableStat = (CodeStage.AntiCheat.ObscuredTypes.ObscuredBool)oldVencible;
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}

/// <summary>
/// Same flow as HPPotionI, keyed by the HPPotionVIII constant.
/// </summary>
public class HPPotionVIII : MonoBehaviour {
	public float HPRecoveryAmount = 500f;

	public void OnEquipped(){
        HUDManager.Instance.SetPotionConsumableIcon();
	}

	public void CanConsume(ConsumableChecker checker)
	{
		HeroMerchantStats stats = HeroMerchant.Instance.heroMerchantStats;
        checker.canConsume = (GameManager.Instance.IsDungeonSceneLoaded() && (float)stats.currentHealth.Value < (float)stats.currentHealth.maxValue);
    }

	public void Consume()
	{
		HPRecoveryAmount = Constants.GetFloat("HPPotionVIII");
        GameSlot slot = GameManager.Instance.currentGameSlot;
        bool isNGPHard = (slot.gameType == GameSlot.GameType.NewGamePlus && !slot.wasDlcCompleted);
        bool isNGPHardpostDLC = (slot.gameType == GameSlot.GameType.NewGamePlus && slot.wasDlcCompleted);
        if (isNGPHard)
        {
            HPRecoveryAmount *= Constants.GetFloat("ngpPotionsHealFactor");
        }
        if (isNGPHardpostDLC)
        {
            HPRecoveryAmount *= Constants.GetFloat("ngpPostDLCPotionsHealFactor");
        }
		HeroMerchant.Instance.DestroyEffects();
		HeroMerchantStats stats = HeroMerchant.Instance.heroMerchantStats;
		bool oldVencible = stats.currentHealth.variableStat;
		float moreHealingPotionsPercent = 0f;
		MedicEmergencyAmuletEffect auxMedicEffect = MoonlighterEffectRegistry.GetEffect<MedicEmergencyAmuletEffect>();
		if(auxMedicEffect != null && (float)stats.currentHealth.Value < (((float)stats.currentHealth.maxValue) * auxMedicEffect.percentHelathDownToApplyEffect))
			moreHealingPotionsPercent = auxMedicEffect.moreHealingPotionsPercent;
		stats.currentHealth.variableStat = (CodeStage.AntiCheat.ObscuredTypes.ObscuredBool)true;
        stats.currentHealth.Value = (CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat)((float)stats.currentHealth.Value + HPRecoveryAmount + (HPRecoveryAmount * moreHealingPotionsPercent));
        stats.currentHealth.variableStat = (CodeStage.AntiCheat.ObscuredTypes.ObscuredBool)oldVencible;
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}

/// <summary>
/// Heals a share of maximum health rather than a constant amount. It has no New Game Plus scaling,
/// no emergency bonus and no clearing of effects.
/// </summary>
public class HyperPotion : MonoBehaviour {
	public float HPRecoveryAmount = 100f; // es el porcentaje de vida que recupera

	public void OnEquipped(){
        HUDManager.Instance.SetPotionConsumableIcon();
	}

	public void CanConsume(ConsumableChecker checker)
	{
		HeroMerchantStats stats = HeroMerchant.Instance.heroMerchantStats;
        // Full health still refuses it, as with the fixed-amount potions.
        checker.canConsume = (GameManager.Instance.IsDungeonSceneLoaded() && (float)stats.currentHealth.Value < (float)stats.currentHealth.maxValue);
    }

	public void Consume()
	{
		HeroMerchantStats stats = HeroMerchant.Instance.heroMerchantStats;
		bool oldVencible = stats.currentHealth.variableStat;
        stats.currentHealth.variableStat = (CodeStage.AntiCheat.ObscuredTypes.ObscuredBool)true;
        // Example: max 120, health 30 and the default of 100 give 30 + 120 × 100 / 100 = 150 as
        // the written value.
        stats.currentHealth.Value = (CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat)((float)stats.currentHealth.Value + (((float)stats.currentHealth.maxValue) * HPRecoveryAmount / 100f));
        stats.currentHealth.variableStat = (CodeStage.AntiCheat.ObscuredTypes.ObscuredBool)oldVencible;
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}

/// <summary>
/// It has no CanConsume, so on its own the checker stays false and SendConsumeEvent refuses it
/// unless another component on the item answers.
/// </summary>
public class InvulneravilityPotion : MonoBehaviour {

	[Header("Invulneravility Potion")]
	public float effectTime;
	
	private static bool applied;

	public void Consume()
	{
        // Each drink creates a new child on the hero with its own effect component, and that
        // component then runs the timer.
        GameObject effectGo = Extensions.AddChild(HeroMerchant.Instance.gameObject, "InvulneravilityPotionEffect", true);
        InvulneravilityPotionEffect effect = effectGo.AddComponent<InvulneravilityPotionEffect>();
        // effectTime becomes the Invoke delay, in seconds, before vulnerability returns.
        effect.Init(effectTime);
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}

/// <summary>
/// The static field tracks the running effect, so overlapping drinks extend invincibility instead
/// of ending it early.
/// </summary>
public class InvulneravilityPotionEffect : MonoBehaviour {
	private static InvulneravilityPotionEffect _actualEffect;
	
	public void Init(float time)
	{
		// Only the first effect turns invincibility on. A later one cancels the earlier revert,
		// removes that object after a second and takes over the timer. Example: 5 s drunk at t=0
		// and again at t=3 ends invincibility at t=8, not t=5.
		if(_actualEffect == null)
		{
            HeroMerchant.Instance.heroMerchantStats.SetInvencible(0f);
        }
		else
		{
			_actualEffect.CancelInvoke("RevertEffect");
			Destroy(_actualEffect.gameObject, 1f);
		}
		_actualEffect = this;
		Invoke("RevertEffect", time);
	}
	
	private void RevertEffect()
	{
		// Only the current effect may restore vulnerability. It then removes its object after a
		// second and clears the slot for the next drink.
		if(_actualEffect == this) 
		{
            HeroMerchant.Instance.heroMerchantStats.SetVencible();
            Destroy(gameObject, 1f);
            _actualEffect = null;
        }
	}
}

/// <summary>
/// Desert-only potion that opens the minimap detail panel.
/// </summary>
public class RevealDesertPotion : MonoBehaviour {
	public void OnEquipped(){
        HUDManager.Instance.SetPotionConsumableIcon();
	}
	

	public void CanConsume(ConsumableChecker checker)
	{
        // Same condition as the desert guidance potion.
        checker.canConsume = (GameManager.Instance.IsDungeonSceneLoaded() && DungeonManager.Instance.culture == ItemMaster.Culture.Desert);
		
	}
	
	public void Consume()
	{
		HeroMerchant.Instance.DestroyEffects();
		// DOTween delayed calls with unscaled time: 0.2 s after drinking the current panel closes,
		// and 0.2 s after that the minimap detail panel opens. The sound below plays at once.
		DG.Tweening.DOVirtual.DelayedCall(0.2f,()=>{
			GUIManager.Instance.DisableCurrentPanel();
            DG.Tweening.DOVirtual.DelayedCall(0.2f,()=>{
                GUIManager.Instance.GoToMinimapDetailPanel(true);
            },true);
        }, true);
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}
