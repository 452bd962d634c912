/*
 * Defines the serializable save records for the Wanderer content: unlocked weapon names, remaining
 * final weapons, first-conversation flags, lift and level progress, and haggle offers. Items are
 * stored by name, and the shopper panel resolves unlockedWeapons names through ItemDatabase when
 * it builds its list.
 */
using System;
using System.Collections.Generic;

namespace Moonlighter.DLC.WandererDungeon
{
    [Serializable]
    public class WandererDLCSaveInfo
    {
        public List<string> unlockedWeapons;
        public List<string> finalWeaponsRemaining;
        public bool hagglerUnlocked;

        public WandererDLCHagglerSaveInfo hagglerInfo;

        public bool isFirstTimePlayerSpeaksWithWandererNPC = true;
        public bool isFirstTimePlayerSpeaksWithHagglerNPC = true;
        public bool isFirstTimePlayerSpeaksWithHagglerUnlockerNPC = true;

        public int unlockedLiftToFloors;
        public int lastLiftAccessOptionSelected;
        public int maxLevelReachedInWandererDungeon;

        public bool hasPlayedDLCIntro;
        public bool hasTalkedToWorker;

        /// <summary>
        /// A new save starts with no unlocked weapons, fresh haggle data and ten final weapon names
        /// remaining; the three first-time flags start true through their initializers.
        /// </summary>
        public WandererDLCSaveInfo()
        {
            hagglerInfo = new WandererDLCHagglerSaveInfo();
            unlockedWeapons = new List<string>();
            finalWeaponsRemaining = new List<string>
            {
                "Final Thief Gloves",
                "Final Ghost Gauntlets",
                "Final Morning Star Big Sword",
                "Final Mechanic Big Sword",
                "Final Bone Sword",
                "Final Spore Sword",
                "Final Parasite Spear",
                "Final Staff Spear",
                "Final Explosive Bow",
                "Final Composite Bow",
            };
        }
    }

    [Serializable]
    public class WandererDLCHagglerSaveInfo
    {
        public int expireDay;
        public List<HaggleOfferSaveInfo> alreadyHaggledItems = new List<HaggleOfferSaveInfo>();
    }

    [Serializable]
    public class HaggleOfferSaveInfo
    {
        public string        itemForWill;
        public int           itemForWillQuantity;
        public int           patience;
        public string        itemForVisitor;
        public int           itemForVisitorQuantity;
        public int           daysToTurnActive;
        public int           itemRatio;
        public int           tries;
        /// <summary>
        /// Copies an offer into save form, keeping both items by name rather than by reference.
        /// </summary>
        public HaggleOfferSaveInfo(HaggleOffer haggleOffer)
        {
            itemForWill = haggleOffer.ItemForWill.name;
            itemForWillQuantity = haggleOffer.ItemForWillQuantity;
            itemForVisitor = haggleOffer.ItemForVisitor.name;
            itemForVisitorQuantity = haggleOffer.ItemForVisitorQuantity;
            itemRatio = haggleOffer.ItemRatio;
            // Random.Range on ints excludes the upper bound, so each saved offer gets a new
            // patience of 2 or 3 instead of copying one from the offer.
            patience = UnityEngine.Random.Range(2, 4);
            tries = haggleOffer.Tries;

            // Every new record starts with daysToTurnActive at -1.
            daysToTurnActive = -1;
        }
    }
}
