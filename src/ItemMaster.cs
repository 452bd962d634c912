/*
 * Serializable data classes for item definitions, loaded from JSON by ItemDatabase. ItemMaster
 * holds the naming, value, tier, chest generation and plus level fields, and each subclass adds
 * fields for one kind of equipment. The display properties build localized text from the key
 * fields and append a plus-level suffix to names. ItemDatabase scales goldValue and the equipment
 * stats when it upgrades copies to a plus level.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ItemMaster
{
    [Header("Item Master")]
    public string name;
    public string nameKey;
    public string worldSpriteName;
    public string description;
    public string descriptionKey;
    /// <summary>
    /// ItemDatabase multiplies this by a factor and by the plus level for upgraded copies.
    /// </summary>
    public int goldValue;
    public enum Tier { Tier1, Tier2, Tier3, Tier4, Tier5 };
    public Tier tier;
    public enum Culture { Merchant, Golem, Forest, Desert, Tech, Unknown, Developer, Wanderer, ICT, Alpine };
    public Culture culture;
    public int maxStack;
    [Header("Chest Generation")]
    public bool canAppearInChest;
    public float chestWeight;
    public int minChestStack;
    public int maxChestStack;
    public int fixedChestStack;
    public bool isDestroyedOnRunEnded;
    public int wandererWeaponGoldCost;
    public int wandererWeaponSlimeCost;
    /// <summary>
    /// 0 for base items. ItemDatabase raises it when upgrading, and it selects which collection
    /// IsGenerated and IsFromDLC search.
    /// </summary>
    public int plusLevel;

    /// <summary>
    /// Both branches overwrite t from nameKey, so name only seeds it. A language code containing
    /// "ja", "zh-CN" or "ko" passes Dutch to the lookup and any other code passes English; "zh-TW"
    /// does not match "zh-CN".
    /// </summary>
    public string displayName
    {
        get
        {
            string t = name;
            if (I2.Loc.LocalizationManager.CurrentLanguageCode.Contains("ja")
                || I2.Loc.LocalizationManager.CurrentLanguageCode.Contains("zh-CN")
                || I2.Loc.LocalizationManager.CurrentLanguageCode.Contains("ko"))
            {
                t = EvsaLin.Languages.I2.Localization.Get(nameKey, SystemLanguage.Dutch);
            }
            else
            {
                t = EvsaLin.Languages.I2.Localization.Get(nameKey, SystemLanguage.English);
            }
            if (plusLevel > 0)
            {
                t = GetPlusLevelName(t, plusLevel);
            }
            return t;
        }
    }
    /// <summary>
    /// Uses the same language choice as displayName, but adds no plus-level suffix.
    /// </summary>
    public string displayDescription
    {
        get
        {
            if (I2.Loc.LocalizationManager.CurrentLanguageCode.Contains("ja")
                || I2.Loc.LocalizationManager.CurrentLanguageCode.Contains("zh-CN")
                || I2.Loc.LocalizationManager.CurrentLanguageCode.Contains("ko"))
            {
                return EvsaLin.Languages.I2.Localization.Get(descriptionKey, SystemLanguage.Dutch);
            }
            else
            {
                return EvsaLin.Languages.I2.Localization.Get(descriptionKey, SystemLanguage.English);
            }
        }
    }
    /// <summary>
    /// Inserts " +N" before the first "&lt;/size&gt;" when that tag appears after position 0, so
    /// the suffix stays inside the sized text: "&lt;size=20&gt;Sword&lt;/size&gt;" at level 2
    /// becomes "&lt;size=20&gt;Sword +2&lt;/size&gt;". Otherwise the suffix goes at the end, giving
    /// "Sword +2".
    /// </summary>
    public static string GetPlusLevelName(string name, int plusLevel)
    {
        string plusLevelString = " +" + plusLevel;
        int sizeEndIndex = name.IndexOf("</size>");

        if (sizeEndIndex > 0)
        {
            name = name.Insert(sizeEndIndex, plusLevelString);
        }
        else
        {
            name = name + plusLevelString;
        }
        return name;
    }
}

/// <summary>
/// ItemDatabase scales stats for every subclass: weapons with the weapon factors, all others with
/// the armor factors.
/// </summary>
[System.Serializable]
public class EquipmentItemMaster : ItemMaster
{
    /// <summary>
    /// Count is the last member, so its value, 7, equals the number of real slots.
    /// </summary>
    public enum EquipmentSlot { Head, Body, Boots, Weapon, Ability, Potion, Amulet, Count };
    [Header("Equipment Master")]
    public string inGameArtPrefabName;
    public string inGameExtraPieceArtPrefabName;
    public Color extraPieceBaseColor1;
    public Color extraPieceBaseColor2;
    public Color extraPieceBaseColor3;
    public Color extraPieceFinalColor1;
    public Color extraPieceFinalColor2;
    public Color extraPieceFinalColor3;
    public EquipmentSlot equipmentSlot;
    /// <summary>
    /// Strength, armor, health and speed are the fields ItemDatabase scales per plus level.
    /// </summary>
    public StatsModificator stats;
}

[System.Serializable]
public class AbilityItemMaster : EquipmentItemMaster
{
    [Header("Ability Master")]
    public float cooldown;
    public string guiSpriteName;
}

[System.Serializable]
public class ConsumableItemMaster : EquipmentItemMaster
{
    [Header("Consumable Master")]
    public string consumableEffectName;
}

[System.Serializable]
public class AutoConsumableItemMaster : ConsumableItemMaster
{
}

[System.Serializable]
public class DecorativeItemMaster : AutoConsumableItemMaster
{
    [System.Serializable]
    public class ShopStatMod
    {
        public float fasterWalkers;
        public float generousCustomers;
        public float repelThieves;
        public float luxury;
        public float longerDays;
        public float patientCustomers;
        public float hagglersReducedItems;
        public float overcapacity;
        public float delay;
    }
    public enum DecorationPlace { Wall, Table }
    [Header("Decorative Master")]
    public string decorativePrefabName;
    public DecorationPlace place;
    public bool isFromBoss;
    public ShopStatMod shopStats;
}

[System.Serializable]
public class FamiliarItemMaster : AutoConsumableItemMaster
{
    [Header("Familiar Master")]
    public string familiarPrefabName;
}

[System.Serializable]
public class AmuletEquipmentMaster : EquipmentItemMaster
{
    [Header("Amulet Master")]
    public string amuletEffectName;
    public float appearProbability;
    public bool canAppearMoreThanOnce;
    public bool bossDrop;
}

[System.Serializable]
public class WeaponEquipmentMaster : EquipmentItemMaster
{
    public enum WeaponType { None, ShortSword, BigSword, Spear, Gloves, Bow };
    [Header("Weapon Master")]
    public WeaponType weaponType;
    public float mainAttackCooldown;
    public float secondaryAttackCooldown;
    public float mainAttackPushBackwardsForce;
    public float secondaryAttackPushBackwardsForce;
    public string mainAttackEffectCombo1;
    public string mainAttackEffectCombo2;
    public string mainAttackEffectCombo3;
    public string secondaryAttackEffect;
    public string secondaryAttackChargedEffect;
    public string missAttackEffect;
    public string combatEffect;
    /// <summary>
    /// Starts at 2 whenever an instance is constructed.
    /// </summary>
    public float secondaryAttackDamageMultiplier = 2f;
}

[System.Serializable]
public class TrickWeaponMaster : WeaponEquipmentMaster
{
    public float trickAttackCooldown;
    public float trickAttackPushBackwardsForce;
    public string trickEffect;
    public string arrowPrefabName;
    public int minLevelToAppear;
    public int maxLevelToAppear;
}

[System.Serializable]
public class BowWeaponMaster : WeaponEquipmentMaster
{
    [Header("Bow Master")]
    public string arrowPrefabName;
    public float mainAttackArrowReackTime;
    public float secondaryAttackArrowReachTime;
}

[System.Serializable]
public class ShortSwordWeaponMaster : WeaponEquipmentMaster
{
    public int shieldHits;
}

[System.Serializable]
public class BigSwordWeaponMaster : WeaponEquipmentMaster
{
}

[System.Serializable]
public class GlovesWeaponMaster : WeaponEquipmentMaster
{

}

[System.Serializable]
public class SpearWeaponMaster : WeaponEquipmentMaster
{

}
