/*
 * Compares the item under the selected inventory slot with the equipped weapon. While enabled, it
 * adds two handlers to the static InventorySlotGUI.OnSlotSelected event. They run in subscription
 * order: the first writes the equipped weapon's stats into oldStats, then the second writes the
 * candidate's stats into newStats and sets up or down arrows. A blueprint counts as the weapon it
 * unlocks, looked up by name. Any other item counts only if it is a TrickWeaponMaster, whose
 * attack label adds a per-dungeon-level strength bonus.
 */
using Moonlighter.DLC.WandererDungeon;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Moonlighter.DLC.WandererDungeon
{
    public class BlueprintStatsPanel : MonoBehaviour
    {
        #region Public types

        /// <summary>
        /// Four stat labels. Each label's first child must carry the Image used as its hint arrow.
        /// </summary>
        [Serializable]
        public struct Stats
        {
            public Text Health;
            public Text Attack;
            public Text Defense;
            public Text Speed;
        }

        #endregion

        #region Serialized attributes

        /// <summary>
        /// newStats shows the candidate item and oldStats shows the currently equipped weapon.
        /// </summary>
        [Sirenix.OdinInspector.BoxGroup("Stats")] public Stats newStats;
        [Sirenix.OdinInspector.BoxGroup("Stats")] public Stats oldStats;
        [Sirenix.OdinInspector.BoxGroup("Hints")] public Sprite upArrow;
        [Sirenix.OdinInspector.BoxGroup("Hints")] public Sprite downArrow;

        #endregion

        #region Unity lifecycle

        /// <summary>
        /// Passing equal old and new values hides all four arrows until a slot is selected.
        /// </summary>
        private void OnEnable()
        {
            InventorySlotGUI.OnSlotSelected += UpdateOldStatsInfo;
            InventorySlotGUI.OnSlotSelected += UpdateNewStatsInfo;

            ShowHintForStat(newStats.Health.gameObject, 0, 0);
            ShowHintForStat(newStats.Attack.gameObject, 0, 0);
            ShowHintForStat(newStats.Defense.gameObject, 0, 0);
            ShowHintForStat(newStats.Speed.gameObject, 0, 0);
        }

        private void OnDisable()
        {
            // Removes exactly the handlers OnEnable added, so the static event stops calling this
            // panel while it is disabled.
            InventorySlotGUI.OnSlotSelected -= UpdateOldStatsInfo;
            InventorySlotGUI.OnSlotSelected -= UpdateNewStatsInfo;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Zeroes both columns, but only hides the arrows under newStats, the only labels that
        /// ShowHintForStat is called on.
        /// </summary>
        public void ClearItemInfo()
        {
            ClearStatData(newStats.Health);
            ClearStatData(newStats.Attack);
            ClearStatData(newStats.Defense);
            ClearStatData(newStats.Speed);

            oldStats.Health.text = "0";
            oldStats.Attack.text = "0";
            oldStats.Defense.text = "0";
            oldStats.Speed.text = "0";
        }

        #endregion

        #region Private methods

        private void ClearStatData(Text text)
        {
            text.text = "0";
            var hintArrow = text.transform.GetChild(0).GetComponent<Image>();
            hintArrow.gameObject.SetActive(false);
        }

        /// <summary>
        /// Equal values hide the arrow. Otherwise the arrow points up when the new value is higher
        /// and down when it is lower.
        /// </summary>
        private void ShowHintForStat(GameObject text, int oldStat, int newStat)
        {
            var image = text.transform.GetChild(0).GetComponent<Image>();

            if (oldStat == newStat)
            {
                image.gameObject.SetActive(false);
                return;
            }

            image.gameObject.SetActive(true);
            image.overrideSprite = oldStat <= newStat ? upArrow : downArrow;
        }

        /// <summary>
        /// The slot argument is not read; the equipped weapon is Weapon1 when the equipped set is 0
        /// and Weapon2 otherwise. With no equipped weapon, or one that is not equipment, the labels
        /// keep their previous text.
        /// </summary>
        private void UpdateOldStatsInfo(InventorySlotGUI slot)
        {
            var heroMerchantInventory = HeroMerchant.Instance.heroMerchantInventory;
            var weaponType = heroMerchantInventory.GetEquippedWeaponSet() == 0 ? HeroMerchantInventory.EquipmentSlot.Weapon1 : HeroMerchantInventory.EquipmentSlot.Weapon2;
            var equipedItem = heroMerchantInventory.GetEquippedItemByType(weaponType);

            if (equipedItem == null)
            {
                return;
            }

            var weaponItem = equipedItem.master as EquipmentItemMaster;
            if (weaponItem == null)
            {
                return;
            }

            var stats = weaponItem.stats;

            var health = stats.health;
            var attack = stats.strength;
            var defense = stats.armor;
            var speed = stats.speed;
            // Positive values get a leading plus: 5 shows "+5", 0 shows "0" and -2 shows "-2".
            oldStats.Health.text = (health <= 0 ? string.Empty : "+") + health.ToString();
            oldStats.Attack.text = (attack <= 0 ? string.Empty : "+") + attack.ToString();
            oldStats.Defense.text = (defense <= 0 ? string.Empty : "+") + defense.ToString();
            oldStats.Speed.text = (speed <= 0 ? string.Empty : "+") + speed.ToString();
        }

        private void UpdateNewStatsInfo(InventorySlotGUI slot)
        {
            var blueprint = slot.item as WandererBlueprintItemMaster;
            EquipmentItemMaster itemMaster;
            int itemStrengthOverride = 0;
            if (blueprint != null)
            {
                var itemName = blueprint.unlockedWeaponName;
                itemMaster = ItemDatabase.GetItemByName(itemName) as EquipmentItemMaster;
            }
            else
            {
                itemMaster = slot.item as TrickWeaponMaster;
                if (itemMaster == null)
                {
                    return;
                }

                var strengthModifiersPerLevel = Constants.GetFloatArray("trickWeaponsPerLevelStrength");
                var currentDungeonLevel = DungeonManager.Instance.level;
                // The bonus is strength times the level's modifier minus one, truncated. For
                // example, strength 20 with a modifier of 1.5 adds 10, so the attack label shows
                // "+30".
                itemStrengthOverride = (int)(itemMaster.stats.strength * (strengthModifiersPerLevel[currentDungeonLevel] - 1f));
            }

            if (itemMaster == null)
            {
                return;
            }

            var stats = itemMaster.stats;

            var health = stats.health;
            var attack = stats.strength + itemStrengthOverride;
            var defense = stats.armor;
            var speed = stats.speed;
            newStats.Health.text = (health <= 0 ? string.Empty : "+") + health.ToString();
            newStats.Attack.text = (attack <= 0 ? string.Empty : "+") + attack.ToString();
            newStats.Defense.text = (defense <= 0 ? string.Empty : "+") + defense.ToString();
            newStats.Speed.text = (speed <= 0 ? string.Empty : "+") + speed.ToString();

            var heroMerchantInventory = HeroMerchant.Instance.heroMerchantInventory;
            var weaponType = heroMerchantInventory.GetEquippedWeaponSet() == 0 ? HeroMerchantInventory.EquipmentSlot.Weapon1 : HeroMerchantInventory.EquipmentSlot.Weapon2;
            var equipedItem = heroMerchantInventory.GetEquippedItemByType(weaponType);

            // Without an equipped weapon, the new labels are filled but the arrows keep their last
            // state.
            if (equipedItem == null)
            {
                return;
            }

            var oldWeaponItem = equipedItem.master as EquipmentItemMaster;
            if (oldWeaponItem == null)
            {
                return;
            }

            var oldStatsWeaponItem = oldWeaponItem.stats;
            // The arrows compare the stats fields of the two items directly.
            ShowHintForStat(newStats.Health.gameObject, oldStatsWeaponItem.health, stats.health);
            ShowHintForStat(newStats.Attack.gameObject, oldStatsWeaponItem.strength, stats.strength);
            ShowHintForStat(newStats.Defense.gameObject, oldStatsWeaponItem.armor, stats.armor);
            ShowHintForStat(newStats.Speed.gameObject, oldStatsWeaponItem.speed, stats.speed);
        }

        #endregion
    }

}
