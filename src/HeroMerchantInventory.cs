/*
 * Keeps the hero's bag of item stacks and ten equipment slots, loads both from the current save
 * slot in Init, and writes them back whenever the game manager saves to or from a dungeon. Bag
 * changes go through SetItem, which fires container events, reparents the stack and updates
 * _itemIndex, the map from each master to the bag indexes holding it. Equipment changes go through
 * SetEquippedItemByType, which does the same work for equipment slots. Equip, Unequip, TryAddItem
 * and RemoveItem are built on these two and move or merge quantities between bag and equipment.
 * Two weapon sets share the weapon and ability slots, and _currentWeaponSet decides which of them
 * receives equipped events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;
using Random = UnityEngine.Random;

public class HeroMerchantInventory : MonoBehaviour
{
    /// <summary>
    /// Each value is also an index into equippedItems and into the saved equipped entries, so the
    /// order here must match saves. Count is the number of slots, not a slot.
    /// </summary>
    public enum EquipmentSlot {
        Head,
        Body,
        Boots,
        Weapon1,
        Weapon2,
        Ability1,
        Ability2,
        Potion,
        Amulet1,
        Amulet2,
        Count
    }

    /// <summary>
    /// The events are static, so every listener hears changes from any instance, and only the stack
    /// and index identify what changed. The int arguments are bag indexes.
    /// </summary>
    public  static event Action<ItemStack, int> OnItemAddedToInventory;
    /// <summary>
    /// Raised for in-place changes to a bag slot, such as a merged quantity or a flag change, where
    /// no stack was added or removed.
    /// </summary>
    public  static event Action<int> OnItemChanged;
    public  static event Action<ItemStack, int> OnItemRemovedFromInventory;
    public  static event Action<ItemStack, EquipmentSlot> OnItemEquipped;
    public  static event Action<ItemStack, EquipmentSlot> OnItemUnequipped;
    /// <summary>
    /// Carries the set that is now active, 0 or 1.
    /// </summary>
    public  static event Action<int> OnEquippedWeaponSetChange;
    
    [Header("-Hero Inventory")]
    public List<ItemStack>              equippedItems;
    /// <summary>
    /// Bag slots, recreated by Init with the length from the "bagSize" constant. Every index check
    /// in this class compares against this array's length.
    /// </summary>
    public InventorySlot[]              slots;
    /// <summary>
    /// Bag stacks are reparented under this object, and equipped stacks under the parent for their
    /// slot type.
    /// </summary>
    public GameObject                   bagInventoryParent;
    public GameObject                   headParent;
    public GameObject                   bodyParent;
    public GameObject                   bootsParent;
    public GameObject                   weaponParent;
    public GameObject                   abilityParent;
    public GameObject                   potionParent;
    public GameObject                   amuletParent;

    /// <summary>
    /// The active weapon set: 0 selects Weapon1 and Ability1, 1 selects Weapon2 and Ability2. Equip
    /// uses it to choose a slot, and the equip and unequip events only go to the active set's
    /// items.
    /// </summary>
    private                 int                               _currentWeaponSet;
    public const            int                               width                  = 5;
    public const            int                               height                 = 4;

    /// <summary>
    /// Remembered so RefreshArmorEnabled can apply the last ShowArmor or HideArmor choice again.
    /// </summary>
    bool _showArmor = false;

    /// <summary>
    /// Counts filled bag slots, not item quantities. A slot holding a stack of 10 counts once.
    /// </summary>
    public int                                                OccupiedSlots {
        get
        {
            int occupied = 0;
            for (int i = 0; i < slots.Length ; i++)
            {
                if (slots[i].item)
                {
                    occupied++;
                    
                }
            }

            return occupied;
        }
    }

    /// <summary>
    /// Maps each item master to the bag indexes that hold it, so GetItemIndexes needs no scan.
    /// SetItem is the only writer, so a direct assignment to a slot would leave this map out of
    /// step.
    /// </summary>
    private                 Dictionary<ItemMaster, HashSet<int>>   _itemIndex;

    /// <summary>
    /// Created here, before any Init call, because Init clears the map and the SetItem calls it
    /// makes add to it.
    /// </summary>
    private void Awake( ) {
        _itemIndex = new Dictionary<ItemMaster, HashSet<int>>();
    }

    /// <summary>
    /// The order matters: slots and equipment entries must exist before the saved items are placed.
    /// The weapon set is read before the equipment is loaded, because SetEquippedItemByType checks
    /// it to decide which weapons and abilities get equipped events.
    /// </summary>
    public void Init() {
        // The bag size comes from configuration rather than from the width and height constants.
        int bagSize = Constants.GetInt("bagSize");
        slots = new InventorySlot[bagSize];
        for (int i = 0; i < bagSize; i++) {
            slots[i] = new InventorySlot();
            // Each new slot is explicitly emptied so that it starts with no item.
            slots[i].SetItem(null);
        }

        for (int i = 0; i < (int) EquipmentSlot.Count; ++i) {
            equippedItems.Add(null);
        }

        _currentWeaponSet = GameManager.Instance.currentGameSlot.equippedWeaponSet;

        // Clearing drops any index entries left from an earlier Init, since the bag array has just
        // been replaced.
        _itemIndex.Clear();
        SetInitialItems();
        SetInitialEquippedItems();
        // Runs after loading, because it sets the isSafe flag on slots that already hold the
        // loaded items.
        SetDefaultSafeCondition();
        
        // One handler serves both save directions, because the same state is written to the save
        // slot either way.
        GameManager.Instance.OnSaveToDungeon += GameManager_OnSave;
        GameManager.Instance.OnSaveFromDungeon += GameManager_OnSave;
    }

    /// <summary>
    /// Collects equipped stacks in the named slots, then bag stacks whose master maps to any named
    /// slot. For example, asking for Weapon1 also returns every bag weapon, because weapons map to
    /// both Weapon1 and Weapon2. A type named twice adds its equipped stack twice.
    /// </summary>
    public List<ItemStack> GetAllItemsOfType(params EquipmentSlot[] types ) {
        var typesList = new List<EquipmentSlot>(types);

        var items = new List<ItemStack>();

        for (int i = 0; i < types.Length; i++)
        {
            var type = types[i];
            if (equippedItems[(int)type])
            {
                var equippedItem = equippedItems[(int)type];
                if (equippedItem) items.Add(equippedItems[(int)type]);
            }
        }
        
        for (int i = 0; i < slots.Length; i++) {
            // GetEquipmentSlotsByItem returns an empty list for masters that are not equipment, so
            // FindIndex gives -1 and such items are never collected.
            if (slots[i].item && GetEquipmentSlotsByItem(slots[i].item.master).FindIndex(x => typesList.Contains(x)) != -1) {
                items.Add(slots[i].item);
            }
        }

        return items;
    }
    /// <summary>
    /// Appends every equipped and bag stack whose master is searchItem to result without clearing
    /// it first, so the caller controls reuse of the list. A null searchItem leaves result
    /// untouched.
    /// </summary>
    public void GetAllItemsNonAlloc(ItemMaster searchItem, List<ItemStack> result)
    {
        if (searchItem == null)
        {
            return;
        }

        ItemStack item = null;
        for (int i = 0; i < (int)EquipmentSlot.Count; ++i)
        {
            if(equippedItems[i]) {
                // GetComponent on the stack returns the ItemStack on the same GameObject, which
                // here is the stack itself.
                item = equippedItems[i].GetComponent<ItemStack>();
                if (searchItem == item.master)
                {
                    result.Add(item);
                }
            }
        }

        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i].item)
            {
                item = slots[i].item;
                if (searchItem == item.master)
                {
                    result.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// Returns a new list with the equipped stacks first, in slot order, followed by the bag stacks
    /// in index order. Empty slots are skipped.
    /// </summary>
    public List<ItemStack> GetAllItems()
    {
        var result = new List<ItemStack>();

        ItemStack item = null;
        for (int i = 0; i < (int)EquipmentSlot.Count; ++i)
        {
            if (equippedItems[i])
            {
                item = equippedItems[i].GetComponent<ItemStack>();
                result.Add(item);
            }
        }

        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i].item)
            {
                item = slots[i].item;
                result.Add(item);
            }
        }
        
        return result;
    }

    /// <summary>
    /// Unlike the overload above, empty equipment slots and empty bag slots are passed to the
    /// predicate as null, so the predicate must handle null.
    /// </summary>
    public List<ItemStack> GetAllItems(Predicate<ItemStack> predicate)
    {
        var result = new List<ItemStack>();

        result.AddRange(equippedItems.FindAll(predicate));
        // The bag slots are first mapped to their items, so the predicate sees stacks, not slots.
        result.AddRange(Array.FindAll(Array.ConvertAll(slots, (x => x.item)), predicate));
        
        return result;
    }

    /// <summary>
    /// Writes one entry per bag slot, empty slots included, and one per equipment slot, so each
    /// saved position matches its index. SetInitialItems and SetInitialEquippedItems read the
    /// entries back by that position.
    /// </summary>
    private void GameManager_OnSave(GameSlot obj)
    {
        obj.equippedWeaponSet = _currentWeaponSet;
        
        obj.willInventory.Clear();
        for (int i = 0; i < slots.Length; i++)
        {
            ItemSaveInfo info = new ItemSaveInfo(slots[i].item);

            obj.willInventory.Add(info);
        }

        obj.willEquippedItems.Clear();
        for(int i = 0; i < equippedItems.Count; i++)
        {
            ItemSaveInfo info = new ItemSaveInfo(equippedItems[i]);

            obj.willEquippedItems.Add(info);
        }
        
        // The float cast before the int cast truncates the gold value, so 12.9 is saved as 12.
        obj.willGold = (int) (float) HeroMerchant.Instance.heroMerchantStats.gold.Value;
    }

    /// <summary>
    /// Matches on the master, not the instance, so any stack of the same item counts. The loop
    /// stops at the first match.
    /// </summary>
    public bool HasItemInBag( GameObject itemGO ) {
        if (itemGO == null) {
            return false;
        }

        ItemStack stack = itemGO.GetComponent<ItemStack>();
        if (stack == null) {
            return false;
        }

        bool has = false;
        for (int i = 0; i < slots.Length && !has; ++i) {
            InventorySlot slot = slots[i];
            has = (slot.item && slot.item.master == stack.master);
        }

        return has;
    }
    /// <summary>
    /// Returns null for an out-of-range index instead of throwing.
    /// </summary>
    internal InventorySlot GetInventorySlot(int index) {
        if (index < 0 || index >= slots.Length) {
            return null;
        }

        return slots[index];
    }
    
    public bool HasItemEquipped( GameObject item )
    {
        Equipment equipment = item.GetComponent<Equipment>();
        return equipment != null && equippedItems[(int)equipment.equipmentMaster.equipmentSlot] == equipment;
    }

    /// <summary>
    /// Puts stack in the bag slot at index, or empties the slot when stack is null, and returns
    /// false only for a bad index or a blocked slot. Clearing a slot fires the removal events and
    /// drops the index entry. Placing a stack hides it, fires the added events, reparents it under
    /// the bag and records the index. Clearing an already empty slot still returns true.
    /// </summary>
    public bool SetItem(ItemStack stack, int index) {
        if (index < 0 || index >= slots.Length) {
            return false;
        }

        InventorySlot slot = slots[index];
        if (slot.isBlocked) {
            return false;
        }

        ItemStack prevStack = slot.item;
        // The removal events fire only when a stack is being taken out, before the slot changes,
        // so listeners still see the old stack in the slot.
        if (prevStack != null && stack == null) {
            prevStack.SendRemovedFromContainerEvent();
            prevStack.SendRemovedFromHeroInventoryEvent();
            OnItemRemovedFromInventory?.Invoke(prevStack, index);

            _itemIndex[prevStack.master].Remove(index);
        }
        
        slot.SetItem(stack);
        if (slot.item != null && stack != null) {
            stack.Hide();
            stack.SendAddedToHeroInventoryEvent();
            stack.SendAddedToContainerEvent();
            stack.SetParent(bagInventoryParent.transform);
            
            // The first time a master is placed, it gets a new index set. A HashSet means placing
            // the same master twice at one index records that index once.
            if (!_itemIndex.ContainsKey(stack.master)) {
                _itemIndex.Add(stack.master, new HashSet<int>());
            }
            _itemIndex[stack.master].Add(index);
            
            OnItemAddedToInventory?.Invoke(stack, index);
        }

        return true;
    }

    /// <summary>
    /// Returns a copy, so callers may change it freely. A master that was never placed gives an
    /// empty list. The order follows the HashSet and is not sorted.
    /// </summary>
    public List<int> GetItemIndexes(ItemMaster master) {
        if (!_itemIndex.ContainsKey(master)) {
            return new List<int>();
        }

        return new List<int>(_itemIndex[master]);
    }
    public ItemStack GetItem(int index) {
        if (index < 0 || index >= slots.Length) {
            return null;
        }

        return slots[index].item;
    }
    /// <summary>
    /// Returns the lowest index that is empty and not blocked, or -1 when the bag is full. Stacking
    /// into partly filled slots is not considered here.
    /// </summary>
    public int GetFreeSlot() {
        int idx = -1;

        for (int i = 0; i < slots.Length && idx == -1; i++) {
            InventorySlot slot = slots[i];
            if (!slot.item && !slot.isBlocked) {
                idx = i;
            }
        }

        return idx;
    }

    /// <summary>
    /// An out-of-range index counts as blocked, so callers treat it as a slot they cannot use.
    /// </summary>
    public bool IsSlotBlocked( int index ) {
        if (index < 0 || index >= slots.Length) {
            return true;
        }

        return slots[index].isBlocked;
    }
    /// <summary>
    /// BlockSlot, UnblockSlot, SecureSlot and DenySlot always raise OnItemChanged, even when the
    /// flag already had the new value.
    /// </summary>
    public void BlockSlot(int index) {
        if (index < 0 || index >= slots.Length) {
            return;
        }

        slots[index].isBlocked = true;
        OnItemChanged?.Invoke(index);
    }
    public void UnblockSlot(int index) {
        if (index < 0 || index >= slots.Length) {
            return;
        }

        slots[index].isBlocked = false;
        OnItemChanged?.Invoke(index);
    }
    public void SecureSlot(int index) {
        if (index < 0 || index >= slots.Length) {
            return;
        }
        
        slots[index].isSafe = true;
        OnItemChanged?.Invoke(index);
    }
    
    /// <summary>
    /// Unlike the block and safe setters, this method and UnsetAffectedSlot raise OnItemChanged
    /// only when the flag actually changes.
    /// </summary>
    public void SetAffectedSlot(int index) {
        if (index < 0 || index >= slots.Length) {
            return;
        }

        if (slots[index].isAffected) {
            return;
        }
        slots[index].isAffected = true;
        OnItemChanged?.Invoke(index);
    }

    public void UnsetAffectedSlot(int index) {
        if (index < 0 || index >= slots.Length) {
            return;
        }

        if (!slots[index].isAffected) {
            return;
        }
        slots[index].isAffected = false;
        OnItemChanged?.Invoke(index);
    }
    public void DenySlot(int index) {
        if (index < 0 || index >= slots.Length) {
            return;
        }
        
        slots[index].isSafe = false;
        OnItemChanged?.Invoke(index);
    }

    /// <summary>
    /// type must be below Count, because equippedItems holds exactly that many entries. The result
    /// is null for an empty slot.
    /// </summary>
    public ItemStack GetEquippedItemByType(EquipmentSlot type)
    {
        ItemStack itemStack = null;
        int equipmentIndex = (int)type;
        if (equippedItems[equipmentIndex] != null)
        {
            itemStack = equippedItems[(int) type];
        }

        return itemStack;
    }

    /// <summary>
    /// Always returns four entries, in the order head, body, boots and the active set's weapon,
    /// with nulls for empty slots. Abilities, potions and amulets are not included.
    /// </summary>
    public List<ItemStack> GetEquippedArmorAndCurrentWeapon() {
        List<ItemStack> res = new List<ItemStack>();
        
        res.Add(GetEquippedItemByType(EquipmentSlot.Head));
        res.Add(GetEquippedItemByType(EquipmentSlot.Body));
        res.Add(GetEquippedItemByType(EquipmentSlot.Boots));
        if (GetEquippedWeaponSet() == 0) {
            res.Add(GetEquippedItemByType(EquipmentSlot.Weapon1));
        }
        else {
            res.Add(GetEquippedItemByType(EquipmentSlot.Weapon2));
        }

        return res;
    }
    

    public ItemStack GetEquippedGameObjectItemByType(EquipmentSlot type) {
        ItemStack   itemStack = null;
        int         equipmentIndex = (int)type;
        
        if (equippedItems[equipmentIndex] != null)
            itemStack = equippedItems[(int)type];

        return itemStack;
    }

    public ItemStack GetEquippedStackBySlot(EquipmentSlot type) {
        return GetEquippedItemByType(type);
    }

    /// <summary>
    /// Collects the occupied bag indexes and picks one at random, or returns -1 when none qualify.
    /// With forbidEquipment set, stacks whose master is a weapon, equipment or amulet master are
    /// left out.
    /// </summary>
    public int GetRandomItemIndexFromWill(bool forbidEquipment = false) {

        List<int> validIndexList = new List<int>();
        
        for (int i = 0; i < slots.Length; i++)
        {
            ItemStack item = GetItem(i);

            if (item != null) {
                if (forbidEquipment) {
                    if (item.master is WeaponEquipmentMaster ||
                        item.master is EquipmentItemMaster ||
                        item.master is AmuletEquipmentMaster)
                    {
                        continue;
                    }
                }
                
                validIndexList.Add(i);
            }
        }
        
        if(validIndexList.Count > 0)
            return validIndexList.GetRandom();
        
        return -1;
    }

    /// <summary>
    /// With deleteFromInventory set, the slot is emptied through SetItem, but the stack is not
    /// destroyed. It is still returned, and the caller then owns it.
    /// </summary>
    public ItemStack GetRandomItemFromWill(bool deleteFromInventory = false, bool forbidEquipment = false) {

        int rand = GetRandomItemIndexFromWill(forbidEquipment);

        if (rand == -1) {
            return null;
        }

        ItemStack stack = null;
        
        stack = GetItem(rand);

        if (deleteFromInventory) {
            SetItem(null, rand);
        }

        return stack;
    }

    /// <summary>
    /// A null stack always passes, since emptying a slot is allowed. Weapon and Ability components
    /// decide the slot pair directly. Other equipment must map to type through its master. Any
    /// Equipment that is also a Consumable may go in the Potion slot. A stack with no Equipment
    /// component fails before the potion check.
    /// </summary>
    public bool CheckIfCanEquipItem(ItemStack stack, EquipmentSlot type) {
        bool can = false;
        if (stack != null) {
            Equipment equipment = stack.GetComponent<Equipment>();

            if (!equipment) {
                return false;
            }
            
            if (equipment.GetComponent<Weapon>()) {
                can = type == EquipmentSlot.Weapon1 || type == EquipmentSlot.Weapon2;
            }
            else if (equipment.GetComponent<Ability>()) {
                can = type == EquipmentSlot.Ability1 || type == EquipmentSlot.Ability2;
            }
            else {
                List<EquipmentSlot> slots = GetEquipmentSlotsByItem(stack.master);
                can = slots.Contains(type);
            }
            
            if (!can && type == EquipmentSlot.Potion) {
                Consumable consumable = stack.GetComponent<Consumable>();
                can = consumable != null;
            }
        }
        else {
            can = true;
        }

        return can;
    }

    /// <summary>
    /// Refuses an item whose master does not map to type and returns false without changing
    /// anything. Otherwise the previous occupant gets its removal events and leaves the slot, but
    /// it is not placed anywhere, so the caller must already have put it somewhere. Equip does this
    /// through TryAddItem, and Unequip adds the stack to the bag first.
    /// </summary>
    public bool SetEquippedItemByType(ItemStack item, EquipmentSlot type) {
        bool set = false;
        int equipmentIndex = (int)type;
        Equipment equipment = null;
        List<EquipmentSlot> slots = GetEquipmentSlotsByItem(item ? item.master : null);
        if (slots.Contains(type) || item == null)
        { 
            if (equippedItems[equipmentIndex] != null)
            {
                equipment = equippedItems[equipmentIndex].GetComponent<Equipment>();
                    
                equippedItems[equipmentIndex].SendRemovedFromContainerEvent();
                equippedItems[equipmentIndex].SendRemovedFromHeroInventoryEvent();
                if (equipment != null)
                {
                    // The unequip event goes only to a slot that is in use: the active set's
                    // weapon or ability, or any slot outside the weapon and ability pairs. For
                    // example, with set 1 active, replacing Weapon1 skips SendUnequippedEvent, but
                    // OnItemUnequipped still fires.
                    if (_currentWeaponSet == 0 && type == EquipmentSlot.Weapon1 ||
                        (_currentWeaponSet == 1 && type == EquipmentSlot.Weapon2) ||
                        (_currentWeaponSet == 0 && type == EquipmentSlot.Ability1) ||
                        (_currentWeaponSet == 1 && type == EquipmentSlot.Ability2) ||
                        type != EquipmentSlot.Weapon1 && type != EquipmentSlot.Weapon2 &&
                        type != EquipmentSlot.Ability1 && type != EquipmentSlot.Ability2
                    ) {
                        equippedItems[equipmentIndex].SendUnequippedEvent();
                    }
                }
                    
                    
                OnItemUnequipped?.Invoke(equippedItems[equipmentIndex], type);
            }
                
            equippedItems[equipmentIndex] = item;
            set = true;
            if (equippedItems[equipmentIndex] != null)
            {
                equipment = equippedItems[equipmentIndex].GetComponent<Equipment>();
                equippedItems[equipmentIndex].SendAddedToContainerEvent();
                equippedItems[equipmentIndex].SendAddedToHeroInventoryEvent();
                if (equipment != null)
                {
                    // This uses the same active-slot test as above, so an item placed into the
                    // inactive set is stored and announced but gets no equipped event until
                    // EquipWeaponSet swaps the sets.
                    if (_currentWeaponSet == 0 && type == EquipmentSlot.Weapon1 ||
                        (_currentWeaponSet == 1 && type == EquipmentSlot.Weapon2) ||
                        (_currentWeaponSet == 0 && type == EquipmentSlot.Ability1) ||
                        (_currentWeaponSet == 1 && type == EquipmentSlot.Ability2) ||
                        type != EquipmentSlot.Weapon1 && type != EquipmentSlot.Weapon2 &&
                        type != EquipmentSlot.Ability1 && type != EquipmentSlot.Ability2
                    ) {
                        equippedItems[equipmentIndex].SendEquippedEvent();
                    }
                }
                    
                equippedItems[equipmentIndex].Hide();
                OnItemEquipped?.Invoke(equippedItems[equipmentIndex], type);

                // set is always true at this point, so every stored item is reparented under its
                // slot's parent object.
                if (set)
                    equippedItems[equipmentIndex].SetParent(GetEquipmentParentGameObjectByType(type).transform);
            }
        }

        return set;
    }

    /// <summary>
    /// Equips the bag stack at itemIndex into a slot chosen from its master. Weapons and abilities
    /// go to the active set's slot, and anything else goes to the first mapped slot, so amulets go
    /// to Amulet1. The stack leaves the bag first, which frees its slot for the previously equipped
    /// item to land in through TryAddItem.
    /// </summary>
    public bool Equip(int itemIndex) {

        if (itemIndex < 0 || itemIndex >= slots.Length) {
            return false;
        }

        InventorySlot slot = slots[itemIndex];
        if (slot.isBlocked || slot.item == null) {
            return false;
        }

        ItemStack slotItem = slot.item;
        List<EquipmentSlot> itemSlotNumbers = GetEquipmentSlotsByItem(slotItem.master);

        // Items that are not equipment map to no slot and cannot be equipped.
        if (itemSlotNumbers.Count == 0) {
            return false;
        }
        
        EquipmentSlot eSlot = EquipmentSlot.Count;

        if (itemSlotNumbers.Contains(EquipmentSlot.Weapon1)) {
            eSlot = _currentWeaponSet == 0? EquipmentSlot.Weapon1 : EquipmentSlot.Weapon2;
        }
        else if (itemSlotNumbers.Contains(EquipmentSlot.Ability1)) {
            eSlot = _currentWeaponSet == 0? EquipmentSlot.Ability1 : EquipmentSlot.Ability2;
        }
        else {
            eSlot = itemSlotNumbers[0];
        }

        
        ItemStack oldSlotItem = GetEquippedItemByType(eSlot);

        
        
        

        bool awayItemPotion = true;
        SetItem(null, itemIndex);
        // Equipping a potion onto the same potion only moves quantity. For example, with 3 free in
        // the equipped stack and 5 in the bag stack, 3 move over and 2 go back to the same bag
        // index. A fully moved stack is destroyed. This path then returns false, because the
        // equipped stack is not replaced.
        if (eSlot == EquipmentSlot.Potion && oldSlotItem != null && oldSlotItem.master == slotItem.master) {
            int canAdd = oldSlotItem.FreeStack;
            if (canAdd > 0) {
                int finalAdded = Mathf.Clamp(canAdd, 0, slotItem.Quantity);
                slotItem.Quantity -= finalAdded;
                oldSlotItem.Quantity += finalAdded;

                if (slotItem.Quantity == 0) {
                    Destroy(slotItem.gameObject);
                }
                else
                {
                    SetItem(slotItem, itemIndex);
                }
                awayItemPotion = false;
            }
        }

        if (awayItemPotion) {
            // The old item must find room in the bag before the new one goes in, because
            // SetEquippedItemByType does not move the old item anywhere.
            if (oldSlotItem == null || TryAddItem(oldSlotItem)) {
                SetEquippedItemByType(slotItem, eSlot);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// checks whether item may go at index. Without checkStacking, an occupied slot does not block
    /// placement. With checkStacking, an occupied slot accepts only the same master that has free
    /// space and an equal effect, or no effect on either stack. An effect whose action is an
    /// InventorySlotAction can also refuse particular indexes.
    /// </summary>
    public bool CanPlaceItemAt( ItemStack item, int index, bool checkStacking = false ) {
        if (item == null) {
            return false;
        }
        if (index < 0 || index >= slots.Length) {
            return false;
        }

        InventorySlot slot = slots[index];
        if (slot.isBlocked) {
            return false;
        }

        if (checkStacking) {
            if (slot.item != null) {
                if (slot.item.master != item.master) {
                    return false;
                }
                if (slot.item.FreeStack <= 0) {
                    return false;
                }
                // Rejects a mix where exactly one of the two stacks has an effect, so stacks with
                // an effect and stacks without one never merge.
                if ((item.effect && !slot.item.effect) || (!item.effect && slot.item.effect)) {
                    return false;
                }
                if (item.effect && slot.item.effect && !slot.item.effect.IsEqualTo(item.effect)) {
                    return false;
                }
            }
        }

        if (item.effect) {
            InventorySlotAction slotAction = item.effect.GetAction() as InventorySlotAction;

            if (slotAction && !slotAction.CanPlaceItemAt(index)) {
                return false;
            }
        }

        return true;
    }
    /// <summary>
    /// Auto-consumable masters always pass, because TryAddItem consumes them instead of taking a
    /// slot. Any other item needs one slot that passes the stacking check.
    /// </summary>
    public bool CanPlaceItem( ItemStack item ) {

        if (item.master is AutoConsumableItemMaster) {
            return true;
        }
        
        for (int i = 0; i < slots.Length; ++i) {
            if (CanPlaceItemAt(item, i, true)) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A null object, or one without an ItemStack, is rejected without searching the bag.
    /// </summary>
    public bool TryAddItem( GameObject itemGO, int start = 0 ) {
        if (itemGO != null) {
            ItemStack stack = itemGO.GetComponent<ItemStack>();
            if (stack != null) {
                return TryAddItem(stack, start);
            }
        }

        return false;
    }
    /// <summary>
    /// Scans from start for the first placeable slot. An empty slot takes the whole stack. An
    /// existing stack is topped up, and the leftover is retried from the next index. For example, a
    /// quantity of 7 into a stack with 4 free leaves 3 to place further on. Returns false if a
    /// leftover found no room; the part already merged stays.
    /// </summary>
    public bool TryAddItem( ItemStack item, int start = 0 ) {

        if (start < 0 || start >= slots.Length) {
            return false;
        }

        // Auto-consumables are consumed at once and report success without taking a slot. This
        // check comes after the start check, so an out-of-range start still returns false first.
        if (item && item.GetComponent<AutoConsumable>())
        {
            item.GetComponent<Consumable>().SendConsumeEvent();
            return true;
        }

        for (int i = start; i < slots.Length; ++i) {
            if (CanPlaceItemAt(item, i, true)) {
                InventorySlot slot = slots[i];
                ItemStack tStack = slot.item;

                if (tStack == null) {
                    // An empty slot takes the stack through SetItem, which fires its own events,
                    // so OnItemChanged is raised only in the merge branch.
                    SetItem(item, i);
                }
                else {
                    int fSpace = tStack.FreeStack;
                    int finalAdded = Mathf.Clamp(fSpace, 0, item.Quantity);
                    item.Quantity -= finalAdded;
                    tStack.Quantity += finalAdded;
                    OnItemChanged?.Invoke(i);
                    if (item.Quantity > 0) {
                        // The leftover is retried from the next index only, so earlier slots are
                        // never checked again.
                        return TryAddItem(item, i + 1);
                    }
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns how many were removed. The bag is searched from start, then the equipment slots, but
    /// only for equipment masters, and that search ignores start. A quantity of -1 or less takes
    /// whole stacks. For example, -1 with stacks of 4 and 2 removes 4, recurses with -5 and removes
    /// 2, then finds nothing and adds 0, for a total of 6.
    /// </summary>
    public int RemoveItem( ItemMaster master, int quantity = 1, int start = 0 ) {

        if (master == null) {
            return 0;
        }
        
        int                 slotIndex   = GetFirstBagIndexEqualTo(master, start);
        InventorySlot       curSlot     = null;
        ItemStack           stack       = null;

        if (slotIndex == -1)
        {
            slotIndex = GetFirstEquippedIndexEqualTo(master, start);
            if (slotIndex == -1)
            {
                return 0;
            }

            stack =  equippedItems[slotIndex].GetComponent<ItemStack>();
        }
        else
        {
            curSlot = slots[slotIndex];
            stack = curSlot.item;
        }

        // This limits the amount to what the stack holds and never goes below zero, so a quantity
        // of 0 removes nothing. The stack then stays non-empty and the call returns 0.
        int finalQty = Mathf.Max(0, Mathf.Min(stack.Quantity, quantity));
        if (quantity <= -1)
        {
            finalQty = stack.Quantity;
        }
        stack.Quantity -= finalQty;

        // Only an emptied stack leads to the next one. For example, a quantity of 5 with stacks of
        // 3 and 4 empties the first stack, then takes 2 from the second, which keeps 2, for a
        // total of 5.
        if (stack.Quantity <= 0) {
            if (curSlot != null)
            {
                SetItem(null, slotIndex);
            }
            else
            {
                SetEquippedItemByType(null, (EquipmentSlot)slotIndex);
            }
            // Unity destroys the object at the end of the frame, so the stack is first cleared
            // through SetItem or SetEquippedItemByType while it is still valid.
            Destroy(stack.gameObject);

            // The search restarts at the same index, which is now empty, so it moves on to the
            // next matching stack.
            finalQty += RemoveItem(master, quantity - finalQty, slotIndex);
        }

        return finalQty;
    }

    /// <summary>
    /// Removes by the stack's master, forwarding quantity and start.
    /// </summary>
    public bool TryRemoveItem( GameObject itemGO, int quantity = 1, int start = 0 ) {
        if (itemGO == null) {
            return false;
        }

        ItemStack stack = itemGO.GetComponent<ItemStack>();
        if (stack == null) {
            return false;
        }

        return TryRemoveItem(stack.master, quantity, start);
    }

    /// <summary>
    /// A quantity of zero or less succeeds without touching anything. An emptied stack is cleared
    /// and destroyed before the remainder is removed, by recursing from the same index.
    /// </summary>
    public bool TryRemoveItem( ItemMaster master, int quantity = 1, int start = 0 ) {
        if (quantity <= 0) {
            return true;
        }

        if (master == null) {
            return false;
        }

        // Returns false when no stack is found, including while the remainder is still being
        // removed. Quantity already taken from earlier stacks stays taken. For example, asking for
        // 5 when only 3 exist removes and destroys the 3, then returns false.
        int slotIndex = GetFirstBagIndexEqualTo(master, start);
        InventorySlot curSlot = null;
        ItemStack stack = null;
        
        if (slotIndex == -1)
        {
            slotIndex = GetFirstEquippedIndexEqualTo(master, start);
            if (slotIndex == -1)
            {
                return false;
            }

            stack =  equippedItems[slotIndex].GetComponent<ItemStack>();
        }
        else
        {
            curSlot = slots[slotIndex];
            stack = curSlot.item;
        }

        int finalQty = Mathf.Min(stack.Quantity, quantity);
        stack.Quantity -= finalQty;

        if (stack.Quantity > 0) {
            return true;
        }
        if (curSlot != null)
        {
            SetItem(null, slotIndex);
        }
        else
        {
            SetEquippedItemByType(null, (EquipmentSlot)slotIndex);
        }
        Destroy(stack.gameObject);
        return TryRemoveItem(master, quantity - finalQty, slotIndex);
    }

    /// <summary>
    /// Removes stack.Quantity units of the stack's master, starting at the first matching slot from
    /// start. That slot may hold a different stack than the one passed in.
    /// </summary>
    public bool TryRemoveItem(ItemStack stack, int start = 0)
    {
        return TryRemoveItem(stack.master, stack.Quantity, start);
    }

    /// <summary>
    /// The stack is added to the bag before the slot is cleared, so the added events fire before
    /// the removal events. If the bag has no room, the item stays equipped.
    /// </summary>
    public void Unequip( EquipmentSlot slot ) {
        ItemStack stack = GetEquippedItemByType(slot);
        
        if (stack != null && TryAddItem(stack)) {
            SetEquippedItemByType(null, slot);
        }
    }

    /// <summary>
    /// Sums the quantities across all bag stacks of this master. GetBagItemCount() without
    /// arguments counts occupied slots instead.
    /// </summary>
    public int GetBagItemCount(ItemMaster item )
    {
        int c = 0;
        for (int i = 0; i < slots.Length; ++i) {
            InventorySlot slot = slots[i];
            if (slot.item != null && slot.item.master == item) {
                c += slot.item.Quantity;
            }
        }

        return c;
    }
    public int GetBagItemCount()
    {
        int c = 0;
        for (int i = 0; i < slots.Length; ++i) {
            InventorySlot slot = slots[i];
            if (slot.item != null) {
                c++;
            }
        }

        return c;
    }

    /// <summary>
    /// Returns the quantity of the last matching stack among the master's mapped slots. An item
    /// equipped in both amulet slots reports one stack's quantity, not the two added together.
    /// </summary>
    public int GetEquippmentItemCount( ItemMaster item ) {
        int c = 0;
        if (item != null) {
            List<EquipmentSlot> slotsToCheck = GetEquipmentSlotsByItem(item);

            for (int i = 0; i < slotsToCheck.Count; i++) {
                ItemStack stack = equippedItems[(int)slotsToCheck[i]];
                if (stack != null && stack.master == item) {
                    c = stack.Quantity;
                }
            }
        }
        return c;
    }

    public int GetFirstBagIndexEqualTo( ItemMaster item, int start = 0 ) {
        if (item != null) {
            for (int i = start; i < slots.Length; i++) {
                InventorySlot slot = slots[i];
                if (slot.item != null && slot.item.master == item) {
                    return i;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns an EquipmentSlot value as an int, usable directly as an index into equippedItems.
    /// Only EquipmentItemMaster masters are searched, and start is not used.
    /// </summary>
    public int GetFirstEquippedIndexEqualTo( ItemMaster item, int start = 0 )
    {
        if (item != null && item is EquipmentItemMaster)
        {
            List<EquipmentSlot> slotsToCheck = GetEquipmentSlotsByItem(item);

            for (int i = 0; i < slotsToCheck.Count; i++)
            {
                ItemStack stack = equippedItems[(int)slotsToCheck[i]];
                if (stack && item == stack.master)
                {
                    return (int)slotsToCheck[i];
                }
            }
        }
        return -1;
    }

    public ItemStack GetFirstBagItemEqualTo(ItemMaster item )
    {
        if (item != null) {
            for (int i = 0; i < slots.Length; ++i) {
                InventorySlot slot = slots[i];
                if (slot.item != null && slot.item.master == item) {
                    return slot.item;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the equipped stack of this master, or null. Masters that are not equipment never
    /// match.
    /// </summary>
    public ItemStack GetFirstEquippmentItemEqualTo( ItemMaster item )
    {
        if (item != null) {
            int slot = -1;
            EquipmentItemMaster em = item as EquipmentItemMaster;
            if (em != null) {
                slot = GetFirstEquippedIndexEqualTo(em);
            }

            if (slot != -1) {
                ItemStack stack = equippedItems[slot];
                if (stack != null && stack.master == item) {
                    return stack;
                }
            }
        }

        return null;
    }

    public void ShowArmor()
    {
        _showArmor = true;
        RefreshArmorEnabled();

    }

    /// <summary>
    /// Only the head, body and boots stacks are affected, and each is assumed to have an Equipment
    /// component. Both the base art and the extra art follow _showArmor.
    /// </summary>
    void RefreshArmorEnabled()
    {
        var headItem = equippedItems[(int)EquipmentSlot.Head];
        if (headItem)
        {
            if(_showArmor)
            {
                headItem.GetComponent<Equipment>().ShowInGameArt();
                headItem.GetComponent<Equipment>().ShowInGameExtraArt();
            }
            else
            {
                headItem.GetComponent<Equipment>().HideInGameArt();
                headItem.GetComponent<Equipment>().HideInGameExtraArt();
            }
        }

        var bodyItem = equippedItems[(int)EquipmentSlot.Body];
        if (bodyItem)
        {
            if (_showArmor)
            {
                bodyItem.GetComponent<Equipment>().ShowInGameArt();
                bodyItem.GetComponent<Equipment>().ShowInGameExtraArt();
            }
            else
            {
                bodyItem.GetComponent<Equipment>().HideInGameArt();
                bodyItem.GetComponent<Equipment>().HideInGameExtraArt();
            }
        }

        var bootItem = equippedItems[(int)EquipmentSlot.Boots];
        if (bootItem)
        {
            if (_showArmor)
            {
                bootItem.GetComponent<Equipment>().ShowInGameArt();
                bootItem.GetComponent<Equipment>().ShowInGameExtraArt();
            }
            else
            {
                bootItem.GetComponent<Equipment>().HideInGameArt();
                bootItem.GetComponent<Equipment>().HideInGameExtraArt();
            }
        }
    }

    public void HideArmor()
    {
        _showArmor = false;
        RefreshArmorEnabled();
    }

    /// <summary>
    /// Flips between 0 and 1. For example, (1 + 1) % 2 gives 0.
    /// </summary>
    public void ToggleWeaponSet() {
        EquipWeaponSet((_currentWeaponSet + 1) % 2);
    }

    /// <summary>
    /// The events are chosen by the set being left, not by the argument: leaving set 0 unequips
    /// Weapon1 and Ability1 and equips Weapon2 and Ability2. ToggleWeaponSet always passes the
    /// other set. The active set changes only after the events, so listeners on
    /// OnEquippedWeaponSetChange see the new value.
    /// </summary>
    public void EquipWeaponSet( int set ) {

        ItemStack weapon1 = GetEquippedItemByType(EquipmentSlot.Weapon1);
        ItemStack weapon2 = GetEquippedItemByType(EquipmentSlot.Weapon2);
        ItemStack ability1 = GetEquippedItemByType(EquipmentSlot.Ability1);
        ItemStack ability2 = GetEquippedItemByType(EquipmentSlot.Ability2);

        if (_currentWeaponSet == 0) {
            if (weapon1) {
                weapon1.SendUnequippedEvent();
            }
            if (weapon2) {
                weapon2.SendEquippedEvent();
            }
            if (ability1) {
                ability1.SendUnequippedEvent();
            }
            if (ability2) {
                ability2.SendEquippedEvent();
            }
        }
        else if (_currentWeaponSet == 1) {
            if (weapon2) {
                weapon2.SendUnequippedEvent();
            }
            if (weapon1) {
                weapon1.SendEquippedEvent();
            }
            if (ability2) {
                ability2.SendUnequippedEvent();
            }
            if (ability1) {
                ability1.SendEquippedEvent();
            }
        }
        
        _currentWeaponSet = set;
        
        OnEquippedWeaponSetChange?.Invoke(_currentWeaponSet);
    }

    /// <summary>
    /// Places the weapon and ability into the given set's slots, and null empties a slot. Items
    /// displaced from those slots are not returned to the bag.
    /// </summary>
    public void SetWeaponSet( int set, ItemStack weapon, ItemStack ability ) {

        if (set == 0) {
            SetEquippedItemByType(weapon, EquipmentSlot.Weapon1);
            SetEquippedItemByType(ability, EquipmentSlot.Ability1);
        }
        else {
            SetEquippedItemByType(weapon, EquipmentSlot.Weapon2);
            SetEquippedItemByType(ability, EquipmentSlot.Ability2);
        }
    }

    public Weapon GetWeaponSetWeapon( int set ) {
        ItemStack item = null;

        item = GetEquippedItemByType(set == 0? EquipmentSlot.Weapon1 : EquipmentSlot.Weapon2);

        // Returns null for an empty slot. The Weapon component can still be null if the stack has
        // none.
        return item == null ? null: item.gameObject.GetComponent<Weapon>();
    }
    
    public GameObject GetWeaponGameObjectSetWeapon( int set ) {
        ItemStack item = null;

        item = GetEquippedItemByType(set == 0? EquipmentSlot.Weapon1 : EquipmentSlot.Weapon2);

        return item == null ? null: item.gameObject.gameObject;
    }

    public Ability GetWeaponSetAbility( int set ) {
        ItemStack item = null;

        item = GetEquippedItemByType(set == 0? EquipmentSlot.Ability1 : EquipmentSlot.Ability2);

        return item == null ? null: item.gameObject.GetComponent<Ability>();
    }

    public GameObject GetWeaponGameObjectSetAbility( int set ) {
        ItemStack item = null;

        item = GetEquippedItemByType(set == 0? EquipmentSlot.Ability1 : EquipmentSlot.Ability2);

        return item == null ? null: item.gameObject.gameObject;
    }
    
    public int GetEquippedWeaponSet() {
        return _currentWeaponSet;
    }

    /// <summary>
    /// Rebuilds each bag slot from the save entry at the same index. Entries past bagSize, empty
    /// names and names the database does not find are skipped, leaving those slots empty.
    /// Enchantments are applied before SetItem, so the stack is complete when its added events
    /// fire.
    /// </summary>
    private void SetInitialItems() {
        GameSlot slot   = GameManager.Instance.currentGameSlot;
        int      bagSize = Constants.GetInt("bagSize");
        
        for (int i = 0; i < bagSize; ++i) {
            if (i < slot.willInventory.Count) {
                string    itemName        = slot.willInventory[i].name;
                int       plusLevel       = slot.willInventory[i].plusLevel;
                
                if (!string.IsNullOrEmpty(itemName)) {
                    ItemMaster    item            = ItemDatabase.GetItemByName(itemName, plusLevel);
                    if (item != null) {
                        int quantity = slot.willInventory[i].quantity;
                        
                        ItemStack newItemStack = ItemStack.Create(item, quantity);

                        
                        if (slot.willInventory[i].enchantmentLevel > 0)
                        {
                            Equipment equipment = newItemStack.GetComponent<Equipment>();


                            EnchantmentRecipe enchantmentRecipe;

                            // Saves of the effect type record an effect name, which selects the
                            // recipe. Other saves look up a recipe with 0 in place of an effect.
                            if (slot.willInventory[i].enchantmentType == (int) EnchantmentType.EFFECT)
                            {
                                enchantmentRecipe = RecipeManager.Instance.GetEnchantmentRecipeToItemAndEffect(item.name,
                                    slot.willInventory[i].enchantmentEffectName, item.plusLevel);
                            }
                            else
                            {
                                enchantmentRecipe = RecipeManager.Instance.GetEnchantment(item.name,
                                    0,
                                    item.plusLevel);
                            }

                            // The same recipe is applied once per saved level. For example, level
                            // 3 means three EnchantWith calls.
                            for (int enchantmentLevel = 0;
                                enchantmentLevel < slot.willInventory[i].enchantmentLevel;
                                ++enchantmentLevel)
                            {
                                equipment.EnchantWith(enchantmentRecipe);
                            }

                        }


                        SetItem(newItemStack, i);
                    }
                }
            }
        }
    }


    /// <summary>
    /// The entry index is cast straight to EquipmentSlot, which relies on GameManager_OnSave
    /// writing one entry per slot in enum order. Unlike the bag, an item is equipped first and
    /// enchanted afterwards.
    /// </summary>
    private void SetInitialEquippedItems() {
        GameSlot slot = GameManager.Instance.currentGameSlot;
        for (int i = 0; i < slot.willEquippedItems.Count; ++i) {
            if (slot.willEquippedItems[i] != null)
            {
                string itemName = slot.willEquippedItems[i].name;
                int plusLevel = slot.willEquippedItems[i].plusLevel;

                if (!string.IsNullOrEmpty(itemName))
                {
                    ItemMaster    item            = ItemDatabase.GetItemByName(itemName, plusLevel);
                    if (item != null) {
                        int quantity = slot.willEquippedItems[i].quantity;
                        ItemStack newItemStack = ItemStack.Create(item, quantity);
                        EquipmentSlot eSlot = (EquipmentSlot)i;

                        SetEquippedItemByType(newItemStack, eSlot);
                        
                        if (slot.willEquippedItems[i].enchantmentLevel > 0)
                        {
                            Equipment equipment = newItemStack.GetComponent<Equipment>();


                            EnchantmentRecipe enchantmentRecipe;

                            if (slot.willEquippedItems[i].enchantmentType == (int) EnchantmentType.EFFECT)
                            {
                                enchantmentRecipe =
                                    RecipeManager.Instance.GetEnchantmentRecipeToItemAndEffect(item.name,
                                        slot.willEquippedItems[i].enchantmentEffectName, item.plusLevel);
                            }
                            else
                            {
                                enchantmentRecipe =
                                    RecipeManager.Instance.GetEnchantment(item.name,
                                        0,
                                        item.plusLevel);
                            }

                            for (int enchantmentLevel = 0;
                                enchantmentLevel < slot.willEquippedItems[i].enchantmentLevel;
                                ++enchantmentLevel)
                            {
                                equipment.EnchantWith(enchantmentRecipe);
                            }

                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps the master's own slot category to this class's slots. Weapons, abilities and amulets
    /// get both slots of their pair. A master that is not EquipmentItemMaster, or has an unmapped
    /// category, gets an empty list, and callers treat that as not equippable.
    /// </summary>
    public List<EquipmentSlot> GetEquipmentSlotsByItem( ItemMaster item ) {

        List<EquipmentSlot> l = new List<EquipmentSlot>();
        var em = item as EquipmentItemMaster;
        if (em != null) {
            switch (em.equipmentSlot) {
                case EquipmentItemMaster.EquipmentSlot.Head:
                    l.Add(EquipmentSlot.Head);
                    break;
                case EquipmentItemMaster.EquipmentSlot.Body:
                    l.Add(EquipmentSlot.Body);
                    break;
                case EquipmentItemMaster.EquipmentSlot.Boots:
                    l.Add(EquipmentSlot.Boots);
                    break;
                case EquipmentItemMaster.EquipmentSlot.Weapon:
                    l.Add(EquipmentSlot.Weapon1);
                    l.Add(EquipmentSlot.Weapon2);
                    break;
                case EquipmentItemMaster.EquipmentSlot.Ability:
                    l.Add(EquipmentSlot.Ability1);
                    l.Add(EquipmentSlot.Ability2);
                    break;
                case EquipmentItemMaster.EquipmentSlot.Potion:
                    l.Add(EquipmentSlot.Potion);
                    break;
                case EquipmentItemMaster.EquipmentSlot.Amulet:
                    l.Add(EquipmentSlot.Amulet1);
                    l.Add(EquipmentSlot.Amulet2);
                    break;
                default:
                    break;
            }
        }

        return l;
    }

    /// <summary>
    /// Each pair of slots shares one parent object. Count, or any other unlisted value, gives null.
    /// </summary>
    private GameObject GetEquipmentParentGameObjectByType(EquipmentSlot type) {
        switch (type)
        {
            case EquipmentSlot.Head:
                return headParent;
            case EquipmentSlot.Body:
                return bodyParent;
            case EquipmentSlot.Boots:
                return bootsParent;
            case EquipmentSlot.Weapon1:
                return weaponParent;
            case EquipmentSlot.Weapon2:
                return weaponParent;
            case EquipmentSlot.Ability1:
                return abilityParent;
            case EquipmentSlot.Ability2:
                return abilityParent;
            case EquipmentSlot.Potion:
                return potionParent;
            case EquipmentSlot.Amulet1:
                return amuletParent;
            case EquipmentSlot.Amulet2:
                return amuletParent;
            default:
                return null;
        }
    }

    /// <summary>
    /// Drops up to number bag stacks at this object's position, picking at random without picking a
    /// slot twice. When number is larger than the number of candidates, the extra rounds do
    /// nothing. With mustDropCursedItems false, only stacks without an effect can be picked. A
    /// dropped stack is registered with the current dungeon room, if there is one, before its slot
    /// is cleared.
    /// </summary>
    public void DropRandomItems( int number, bool mustDropCursedItems = true )
    {
        List<int> validSlots = new List<int>();

        for (int i = 0; i < slots.Length; i++) {
            InventorySlot slot = slots[i];

            if (slot.item != null && (mustDropCursedItems || (!mustDropCursedItems &&  slot.item.effect == null)))
                validSlots.Add(i);
        }

        for (int i = 0; i < number; i++) {

            if(validSlots.Count > 0) { 
                int r = UnityEngine.Random.Range(0, validSlots.Count);
                Transform drT = null;
                if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom) {
                    drT = DungeonManager.Instance.currentDungeonRoom.transform;
                    DungeonManager.Instance.currentDungeonRoom.AddDropItems(new List<ItemStack>(){slots[validSlots[r]].item});
                }

                // The item is dropped before SetItem clears the slot, because the slot's reference
                // is needed to reach it. The picked index is then taken out of the candidates.
                slots[validSlots[r]].item.Drop(transform.position, 30f, drT);
                SetItem(null, validSlots[r]);
                validSlots.RemoveAt(r);
            }
        }
    }

    public void DropAllNotSafeItems()
    {
        // While an AngelAmuletEffect is registered, nothing is dropped at all. The if statement
        // covers the whole loop below.
        var angelAmulet = MoonlighterEffectRegistry.GetEffect<AngelAmuletEffect>();

        if(!angelAmulet)
        for (int i = 0; i < slots.Length; i++)
        {
            InventorySlot slot = slots[i];

            if (slot.item != null && !slot.isSafe)
            {
                Transform drT = null;
                if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom)
                {
                    drT = DungeonManager.Instance.currentDungeonRoom.transform;
                    DungeonManager.Instance.currentDungeonRoom.AddDropItems(new List<ItemStack>(){slot.item});
                }

                slot.item.Drop(transform.position, 30f, drT);
            }
        }
    }

    /// <summary>
    /// Returns a new list of the stacks in slots without the isSafe flag, in index order.
    /// </summary>
    public List<ItemStack> GetAllNotSafeItems()
    {
        var l = new List<ItemStack>();
        GetAllNotSafeItemsNonAlloc( l );
        return l;
    }

    private void GetAllNotSafeItemsNonAlloc( List<ItemStack> items )
    {
        for (int i = 0; i < slots.Length; i++)
        {
            InventorySlot slot = slots[i];

            if (slot.item != null && !slot.isSafe)
            {
                items.Add( slot.item );
            }
        }
    }

    /// <summary>
    /// Destroy only marks the object, and Unity removes it at the end of the frame, so SetItem can
    /// still fire removal events on the stack. Empty slots that are not safe are skipped.
    /// </summary>
    public void RemoveAllNotSafeItems()
    {
        for (int i = 0; i < slots.Length; i++)
        {
            InventorySlot slot = slots[i];

            if (!slot.isSafe)
            {
                if (slot.item)
                {
                    Destroy(slot.item.gameObject);
                    SetItem(null, i);
                }
            }
        }
    }

    /// <summary>
    /// Clears every affected flag without raising OnItemChanged, so listeners must refresh on their
    /// own. The loop body runs at most once per slot.
    /// </summary>
    public void ResetAffectedSlots() {
        for (int i = 0; i < slots.Length; i++) {
            while (slots[i].isAffected) {
                slots[i].isAffected = false;
            }
        }
    }

    /// <summary>
    /// The context menu makes this callable from the component in the editor. Safe slots are
    /// emptied too.
    /// </summary>
    [ContextMenu("Remove All Items")]
    public void RemoveAllItems()
    {
        for (int i = 0; i < slots.Length; i++)
        {
            InventorySlot slot = slots[i];

            if (slot.item)
            {
                Destroy(slot.item.gameObject);
                SetItem(null, i);
            }
        }
    }

    /// <summary>
    /// Marks the first pocketSize bag slots as safe and the rest as unsafe. For example, with a bag
    /// of 20 and a pocket of 5, indexes 0 to 4 keep their items when unsafe slots are dropped or
    /// removed.
    /// </summary>
    public void SetDefaultSafeCondition() {
        int bagSize = Constants.GetInt("bagSize");
        int pocketSize = Constants.GetInt("pocketSize");
        for (int i = 0; i < bagSize; ++i)
        {
            InventorySlot slot = slots[i];

            slot.isSafe = i < pocketSize;
        }
    }

    /// <summary>
    /// Lets outside code ask listeners to redraw a slot after changing it directly.
    /// </summary>
    public void RefreshSlotAt( int index ) {
        OnItemChanged?.Invoke(index);
    }
}
