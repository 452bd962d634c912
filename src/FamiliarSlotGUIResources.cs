/*
 * Maps each familiar to its localization keys and inventory sprites; GetSlotResources uses
 * List.Find, which returns the first matching entry or null when none matches.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "FamiliarSlotGUIResources", menuName = "Scriptables/GUI/FamiliarSlotGUIResources", order = 1)]
public class FamiliarSlotGUIResources : ScriptableObject
{
    [Serializable]
    public class SlotResources
    {
        public FamiliarBase.Familiars familiar;
        [TermsPopup("")]
        public string nameKey;
        [TermsPopup("")]
        public string descriptionKey;
        public Sprite eggSprite;    
        public Sprite idleSprite;
    }

    public List<SlotResources> familiars;

    public SlotResources GetSlotResources(FamiliarBase.Familiars familiar)
    {
        return familiars.Find(x => x.familiar == familiar);
    }

}
