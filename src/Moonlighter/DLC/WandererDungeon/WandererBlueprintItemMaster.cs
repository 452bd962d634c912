/*
 * Describes a blueprint that unlocks the weapon named by unlockedWeaponName at a slime cost, and
 * orders blueprints by that weapon's type. Compare calls the < and > operators and returns 0 when
 * neither holds, which means equal types. Each operator looks up a missing weapon master by name,
 * caches it on the blueprint, and then compares the integer values of the weaponType enums.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Moonlighter.DLC.WandererDungeon {

	[Serializable]
	public class WandererBlueprintItemMaster : ItemMaster, IComparer<WandererBlueprintItemMaster> {

		public new string unlockedWeaponName;
		public int slimeCost;

		/// <summary>
		/// Cache for the looked-up weapon master, filled the first time either operator needs it.
		/// </summary>
		ItemMaster master;

		public int Compare(WandererBlueprintItemMaster a, WandererBlueprintItemMaster b) {

			if (a < b) {
				return -1;
			} else if (a > b) {
				return 1;
			} else {
				return 0;
			}
		}

		public static bool operator <(WandererBlueprintItemMaster a, WandererBlueprintItemMaster b) {

			if (a.master == null) {
				a.master = ItemDatabase.GetItemByName(a.unlockedWeaponName);
			}
			// The comparison requires the named item to be a WeaponEquipmentMaster, because the
			// result of the as-cast is read directly.
			WeaponEquipmentMaster.WeaponType aEnum = (a.master as WeaponEquipmentMaster).weaponType;

			if (b.master == null) {
				b.master = ItemDatabase.GetItemByName(b.unlockedWeaponName);
			}
			WeaponEquipmentMaster.WeaponType bEnum = (b.master as WeaponEquipmentMaster).weaponType;

			return (int) (aEnum) < (int) (bEnum);
		}

		public static bool operator >(WandererBlueprintItemMaster a, WandererBlueprintItemMaster b) {

			if (a.master == null) {
				a.master = ItemDatabase.GetItemByName(a.unlockedWeaponName);
			}
			WeaponEquipmentMaster.WeaponType aEnum = (a.master as WeaponEquipmentMaster).weaponType;

			if (b.master == null) {
				b.master = ItemDatabase.GetItemByName(b.unlockedWeaponName);
			}
			WeaponEquipmentMaster.WeaponType bEnum = (b.master as WeaponEquipmentMaster).weaponType;

			return (int) (aEnum) > (int) (bEnum);
		}
	}
}
