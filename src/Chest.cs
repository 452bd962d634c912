/*
 * Holds items in a fixed number of slots, each holding an ItemStack or null, and handles opening,
 * closing and unlocking a chest in the world. A dictionary from ItemMaster to sets of slot indexes
 * lets counting and removal go straight to one item's slots instead of scanning. Content comes
 * from fixed drops and optional random generation in Awake, from save data, or from TryAddItem,
 * which merges into matching stacks or fills an empty slot. SetItem writes slots while keeping
 * that index, the stack's parent and visibility, and the add and remove events in step. Opening
 * runs from OpenChest through a 1.5 second animation delay to OpenChestGUI, which gives control
 * back to the player and shows a panel; CloseChest then sets the closing animator state.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Moonlighter.DungeonGeneration;
using Moonlighter;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using System;
using EvsaLin.Languages.I2;

public class Chest : MonoBehaviour, IActionable
{
    public static int generatedAmuletsInCurrentDungeon = 0;

    public delegate void OnAnimationEndedDelegate();

    /// <summary>
    /// Raised by SetItem once a non-null stack has been stored, reparented, hidden and indexed at
    /// the given slot.
    /// </summary>
    public event Action<ItemStack, int> OnItemAdded;
    /// <summary>
    /// Raised when a stack's quantity changes in place, as when TryAddItem merges into it, and
    /// whenever RefreshSlotAt is called.
    /// </summary>
    public event Action<int> OnItemChanged;
    /// <summary>
    /// Raised by SetItem when an occupied slot is set to null, before the master index drops that
    /// slot.
    /// </summary>
    public event Action<ItemStack, int> OnItemRemoved;
    /// <summary>
    /// Raised by CloseChest, and only while the chest is marked open.
    /// </summary>
    public event Action OnChestClosed;    
    /// <summary>
    /// The enum's position is used as an index into Constants arrays in GenerateChestContent, so
    /// inserting or reordering values changes which limits each type reads.
    /// </summary>
    public enum chestType { WOOD, IRON, GOLD, BLUE, PURPLE, PIRATE, PEDESTAL, SHOP, SLIME, SHOP_5 };

    public bool canContainEffects = true;
    /// <summary>
    /// Number of slots; Awake pads the content list with nulls to this length, and SetItem and
    /// CanPlaceItemAt reject indexes at or above it.
    /// </summary>
    public int capacity = 28;




    public chestType type;
    /// <summary>
    /// When set, Awake starts the chest unlocked and treats it as already opened, so its first
    /// opening registers no statistics and discovers no items.
    /// </summary>
    public bool chestOpenAtStart;
    /// <summary>
    /// Lets OpenChest proceed even when the animator is not in a closed state, and makes the
    /// delayed OnEnable step unlock the chest.
    /// </summary>
    public bool allwaysUnlocked;
    public ParticleSystem particleEffect;
    public ParticleSystem unlockParticles;
    /// <summary>
    /// Fires the DeSpawn animator trigger in Awake and again in the delayed OnEnable step.
    /// </summary>
    public bool disableAtStart;

    public bool generateRandomContentOnInit = false;
    /// <summary>
    /// Fixed drop chances are multiplied by (1 + dropIncrement); with the default of 1, a prob of
    /// 0.3 becomes a 0.6 chance. It is also passed on to random generation.
    /// </summary>
    public float dropIncrement = 1.0f;
    /// <summary>
    /// Each entry is rolled once, independently, when the chest wakes.
    /// </summary>
    public List<ChestDrop> fixedDrop;

    /// <summary>
    /// Fired by OpenChest before the lock, animation and inventory checks, so listeners hear it
    /// even when the chest then refuses to open; only an active screen fade stops it.
    /// </summary>
    public event Action OnChestOpen;

    /// <summary>
    /// One possible fixed drop. An ngpOnly entry can only roll in New Game Plus, prob is compared
    /// against a uniform random value, and the quantity is picked from minQuantity (raised to at
    /// least 1) to maxQuantity inclusive.
    /// </summary>
    [System.Serializable]
    public class ChestDrop
    {
        public bool ngpOnly;
        public string itemName = string.Empty;
        public int minQuantity = 1;
        public int maxQuantity = 1;
        public float prob = 1.0f;
    }

    public Chest()
    {
    }

    /// <summary>
    /// Setting isLocked to true here does nothing further, because _isLocked already starts true
    /// and the setter acts only on a change.
    /// </summary>
    public Chest(int cap, chestType typ)
    {
        type = typ;
        capacity = cap;
        isLocked = true;
    }

    private bool _isLocked = true;
    /// <summary>
    /// The setter acts only when the value changes. Unlocking fires the UnlockChest animator
    /// trigger and records an analytics event; either change also blocks or unblocks the action
    /// trigger to match.
    /// </summary>
    public bool isLocked
    {
        get
        {
            return _isLocked;
        }
        set
        {
            if (_isLocked != value)
            {
                _isLocked = value;
                if (!_isLocked)
                {
                    if (_chestAnimator)
                    {
                        _chestAnimator.SetTrigger("UnlockChest");
                    }

                    if (GameManager.Instance.IsTownSceneLoaded())
                    {
                    }

                    MoonlighterAnalytics.UnlockChest();
                }

                if (_trigger)
                {
                    Debug.LogFormat("Chest.isLocked = {0}", value);
                    _trigger.SetBlocked(_isLocked);
                }
            }
        }
    }

    public Animator Animator { get { return _chestAnimator; } }
    /// <summary>
    /// Gates the per-type opening statistics and item discovery in OpenChest, so they run on the
    /// first successful opening only.
    /// </summary>
    private bool _firstTimeOpened = true;

    public bool isChestOpened { get { return chestOpen; } }
    /// <summary>
    /// Set by OpenChest after all its checks pass and cleared by CloseChest; CloseChest does
    /// nothing while it is false.
    /// </summary>
    private bool chestOpen = false;

    /// <summary>
    /// Filled in Awake with every SpriteRenderer under the chest, including the chest's own.
    /// </summary>
    [HideInInspector]
    public SpriteRenderer[] chestRenderers;

    /// <summary>
    /// The setter swaps the list without rebuilding the master index, so RefreshIndex must follow
    /// any assignment.
    /// </summary>
    public List<ItemStack> ChestContent { get { return _chestContent; } set { _chestContent = value; } }
    private List<ItemStack> _chestContent = new List<ItemStack>();

    protected Animator _chestAnimator;

    /// <summary>
    /// Maps each item master to the slots believed to hold it. An entry can outlive its stack, so
    /// readers drop indexes whose slot is now null or holds another master before using them.
    /// </summary>
    private Dictionary<ItemMaster, HashSet<int>> _itemIndexByItemName;
    /// <summary>
    /// Found lazily on first access, including inactive children, and cached afterwards.
    /// </summary>
    public SpriteDepthOrderRender depthOrderer
    {
        get
        {
            if (!_depthOrderer)
            {
                _depthOrderer = GetComponentInChildren<SpriteDepthOrderRender>(true);
            }
            return _depthOrderer;
        }
    }
    private SpriteDepthOrderRender _depthOrderer;
    public int Size { get { return capacity; } }

    private List<ItemMaster> _selected;

    private ActionTrigger _trigger;
    /// <summary>
    /// Saved in OpenChest before panel changes are blocked; CloseChest uses it to block panel
    /// changes again if they were already blocked before the chest opened.
    /// </summary>
    private bool _previousCanOpenPanel;

    /// <summary>
    /// A child object that holds every stored stack, kept at the chest's origin with identity
    /// rotation and unit scale.
    /// </summary>
    private Transform container;


    /// <summary>
    /// The order matters: the trigger and animator are fetched before isLocked is set so the setter
    /// can reach them, and the index dictionary exists before GenerateFixedDrop adds items through
    /// SetItem.
    /// </summary>
    private void Awake()
    {
        chestRenderers = GetComponentsInChildren<SpriteRenderer>();

        if (container == null)
        {
            container = new GameObject("Container").transform;
            container.parent = transform;
            container.transform.localPosition = Vector3.zero;
            container.transform.localRotation = Quaternion.identity;
            container.transform.localScale = Vector3.one;
        }

        _trigger = GetComponentInChildren<ActionTrigger>();
        _chestAnimator = GetComponent<Animator>();

        // Discards any list set before Awake, so content always starts from an empty list of the
        // configured capacity.
        _chestContent = new List<ItemStack>();

        // Since _isLocked starts true, this line only does work when chestOpenAtStart is set: the
        // chest then unlocks, fires its unlock trigger and records analytics.
        isLocked = !chestOpenAtStart;
        _firstTimeOpened = !chestOpenAtStart;


        // Pads the fresh list with nulls, for example 28 empty slots at the default capacity, so
        // slot indexes are valid before anything is added.
        SetCapacity(capacity);

        _itemIndexByItemName = new Dictionary<ItemMaster, HashSet<int>>();

        GenerateFixedDrop();

        // Random content comes from the dungeon's current culture, so this needs a DungeonManager
        // instance to be present.
        if (generateRandomContentOnInit)
        {
            GenerateChestContent(DungeonManager.Instance.culture);
        }

        // Skips the unlock animation for chests that never lock.
        if(allwaysUnlocked && _chestAnimator)
        {
            _chestAnimator.SetBool("IsAlreadyUnlocked", true);
        }

        if (disableAtStart && _chestAnimator)
        {
            _chestAnimator.SetTrigger("DeSpawn");
        }
    }

    /// <summary>
    /// Makes the list length match the capacity: it appends nulls when growing and removes slots
    /// from the end when shrinking. For example, capacity 10 with 12 slots removes slots 11 and 10.
    /// </summary>
    public void SetCapacity(int capacity)
    {
        this.capacity = capacity;

        while (capacity != ChestContent.Count)
        {
            if (capacity > ChestContent.Count)
            {
                _chestContent.Add(null);
            }
            else
            {
                _chestContent.RemoveAt(_chestContent.Count - 1);
            }
        }

        for (int i = ChestContent.Count; i < capacity; i++)
            _chestContent.Add(null);
    }

    /// <summary>
    /// Each occupied slot is cleared through SetItem so the remove event fires and the index is
    /// updated; the stack is saved first because SetItem nulls the slot, and its GameObject is
    /// destroyed afterwards.
    /// </summary>
    [ContextMenu("Empty")]
    public void Empty()
    {
        for (int i = 0; i < _chestContent.Count; i++)
        {
            if (_chestContent[i])
            {
                var stack = _chestContent[i];
                SetItem(null, i);
                Destroy(stack.gameObject);
            }
        }
    }

    /// <summary>
    /// Loops until every slot tests as occupied, drawing a random non-decorative item of quantity 1
    /// with a random effect for this chest type.
    /// </summary>
    [ContextMenu("Fill")]
    public void Fill()
    {
        while (!_chestContent.TrueForAll((ItemStack x) => x))
        {
            // A null pick just starts another draw.
            ItemMaster master = ItemDatabase.GetItems((ItemMaster x) => true && !(x is DecorativeItemMaster)).GetRandom();

            if (master == null)
            {
                continue;
            }

            ItemStack item = ItemStack.Create(master, 1);
            item.GenerateEffect(ItemEffectManager.Instance.GetRandomEffect(type));

            item.Quantity = 1;

            // A stack that fits nowhere is destroyed so nothing is left loose in the scene.
            if (!TryAddItem(item))
            {
                Destroy(item.gameObject);
                continue;
            }

            // A quantity of zero means the single unit merged into an existing stack, so the
            // now-empty object is destroyed.
            if (item.Quantity <= 0)
            {
                Destroy(item.gameObject);
            }
        }
    }

    /// <summary>
    /// Rolls each fixed drop separately and adds the hits through TryAddItem, so equal drops merge
    /// into one stack where they can.
    /// </summary>
    public void GenerateFixedDrop()
    {
        for (int i = 0; i < fixedDrop.Count; i++)
        {
            float random = UnityEngine.Random.value;
            var drop = fixedDrop[i];

            bool isNGP = GameManager.Instance.currentGameSlot.gameType == GameSlot.GameType.NewGamePlus;
            int ngpLevel = GameManager.Instance.GetCurrentGamePlusLevel();
            // For example, prob 0.25 with dropIncrement 1 passes when the random value is below
            // 0.5. A prob of 0.5 or more with the default increment always passes, and an ngpOnly
            // drop never passes outside New Game Plus.
            if (
                (drop.ngpOnly && isNGP == true && random < drop.prob * (1.0f + dropIncrement)) || 
                (!drop.ngpOnly && random < drop.prob * (1.0f + dropIncrement))
            )
            {
                ItemMaster master = ItemDatabase.GetItemByName(drop.itemName, ngpLevel);
                // Random.Range with integer bounds excludes the upper bound, hence the +1:
                // minQuantity 2 and maxQuantity 4 give 2, 3 or 4.
                TryAddItem(ItemStack.Create(master, UnityEngine.Random.Range(Mathf.Max(1, drop.minQuantity), drop.maxQuantity + 1)));
            }
        }

        // Shuffling moves stacks between slots without going through SetItem, so the index is
        // rebuilt right afterwards.
        ChestContent.Shuffle();
        RefreshIndex();
    }

    /// <summary>
    /// The number of different items and the stack limit come from per-type Constants arrays
    /// indexed by the chest type's enum position.
    /// </summary>
    public void GenerateChestContent(ItemMaster.Culture culture)
    {
        List<ItemStack> generatedItems = Moonlighter.DungeonGeneration.ChestGeneration.GenerateChestContent(culture, type, capacity, Constants.GetIntArray("maxNumberOfDifferentItemsPerChest")[(int)type], Constants.GetIntArray("maxItemStackPerChest")[(int)type], dropIncrement);
        // Stacks are written straight into the list here, bypassing SetItem, so no add events fire
        // and the master index is not changed.
        ChestContent.Clear();
        ChestContent.AddRange(generatedItems);
        ChestContent.ForEach(delegate (ItemStack stack)
        {
            if (stack)
            {
                stack.Hide();
                stack.transform.SetParent(container);
            }
        });
    }

    /// <summary>
    /// With a master, copies that master's indexed slots and drops any slot that is now empty or
    /// holds a different master. Without one, gathers every indexed slot that still holds a stack.
    /// The result follows hash set order, not slot order.
    /// </summary>
    public List<int> GetItemIndexes(ItemMaster master = null)
    {
        if (master != null)
        {
            if (!_itemIndexByItemName.ContainsKey(master))
            {
                return new List<int>();
            }

            List<int> results = new List<int>();
            results.AddRange(_itemIndexByItemName[master]);

            results.RemoveAll(x => !_chestContent[x]);
            results.RemoveAll(x => _chestContent[x].master != master);

            return results;
        }
        else
        {
            List<int> results = new List<int>();

            foreach (var item in _itemIndexByItemName)
            {
                results.AddRange(item.Value);
                results.RemoveAll(x => _chestContent[x] == null);
            }

            return results;
        }
    }

    /// <summary>
    /// Rebuilds the index from scratch by scanning every slot, so any stale entries are gone
    /// afterwards.
    /// </summary>
    public void RefreshIndex()
    {
        _itemIndexByItemName.Clear();

        for (int i = 0; i < _chestContent.Count; i++)
        {
            var stack = _chestContent[i];

            if (stack != null)
            {
                var master = stack.master;

                if (!_itemIndexByItemName.ContainsKey(master))
                {
                    _itemIndexByItemName.Add(master, new HashSet<int>());
                }

                _itemIndexByItemName[master].Add(i);
            }
        }
    }

    /// <summary>
    /// Lets code that changed a stack directly tell listeners to redraw that slot.
    /// </summary>
    public void RefreshSlotAt(int index)
    {
        if(OnItemChanged != null)
        {
            OnItemChanged(index);
        }
    }

    private void OnEnable()
    {
        // The check runs 0.01 seconds after enabling, timed independently of Time.timeScale. A
        // locked chest that is not always unlocked gets no change to its lock state.
        DOVirtual.DelayedCall(0.01f, ()=>
        {
            if (isLocked && !allwaysUnlocked)
            {

            }
            else//unlocked
            {
                // This is a no-op when already unlocked; otherwise it fires the unlock trigger
                // through the setter.
                isLocked = false;
                if (unlockParticles)
                {
                    // Advances the unlock particles by 1.5 seconds so they show as already running
                    // rather than starting over.
                    unlockParticles.Simulate(1.5f);
                }

                // Uses Unity's object truth test, so a destroyed stack also counts as empty; a
                // chest with no live stack shows the empty closed state.
                bool isEmpty = ChestContent.FindIndex(x => x) == -1;

                if (isEmpty)
                {
                    if (_chestAnimator)
                        _chestAnimator.SetBool("CloseChestEmpty", isEmpty);
                }
                else
                {
                    if (_chestAnimator)
                        _chestAnimator.SetBool("IsAlreadyUnlocked", true);
                }
            }

            if (disableAtStart)
            {
                if (_chestAnimator)
                    _chestAnimator.SetTrigger("DeSpawn");
            }

        }, true);
    }

    /// <summary>
    /// Destroys each stack's effect object and clears the reference, leaving the stack with no
    /// effect.
    /// </summary>
    public void RemoveItemEffects()
    {
        for (int i = 0; i < _chestContent.Count; i++)
        {
            if (_chestContent[i])
            {
                var stack = _chestContent[i];
                if (stack.effect != null)
                {
                    Destroy(stack.effect);
                    stack.effect = null;
                }
            }
        }
    }

    /// <summary>
    /// Returns the first empty slot, or -1 when every slot is occupied.
    /// </summary>
    public int GetFreeSlotIndex()
    {
        return _chestContent.FindIndex(x => x == null);
    }

    /// <summary>
    /// Drops indexes whose slot became empty, then adds up the quantities of the rest. For example,
    /// stacks of 3 and 7 give 10; an item never indexed gives 0.
    /// </summary>
    public int GetItemCount(ItemMaster item)
    {
        if (!_itemIndexByItemName.ContainsKey(item))
        {
            return 0;
        }
        _itemIndexByItemName[item].RemoveWhere((int x) => _chestContent[x] == null);
        int total = 0;
        foreach (int index in _itemIndexByItemName[item])
        {
            total += _chestContent[index].Quantity;
        }
        return total;
    }

    /// <summary>
    /// Appends the item's stacks to result without clearing it and returns their total quantity. It
    /// returns -1 only when the master has no index entry, and can return 0 when its entry holds no
    /// occupied slots.
    /// </summary>
    public int GetItemsNonAlloc(ItemMaster item, List<ItemStack> result)
    {
        if (!_itemIndexByItemName.ContainsKey(item))
        {
            return -1;
        }

        _itemIndexByItemName[item].RemoveWhere((int x) => _chestContent[x] == null);
        int total = 0;
        foreach (int index in _itemIndexByItemName[item])
        {
            ItemStack itemStack = _chestContent[index].GetComponent<ItemStack>();
            total += itemStack.Quantity;

            result.Add(itemStack);
        }

        return total;
    }

    /// <summary>
    /// A negative quantity removes every stack of the item, and zero removes nothing. Otherwise
    /// stacks are drained in index order until the amount is met. For example, asking for 5 from
    /// stacks of 3 and 4 empties and destroys the first, reduces the second to 2, and returns 5.
    /// </summary>
    public int RemoveItem(ItemMaster item, int quantity = 1)
    {
        HashSet<int> hashSet;
        if (!_itemIndexByItemName.TryGetValue(item, out hashSet))
        {
            return 0;
        }
        _itemIndexByItemName[item].RemoveWhere((int x) => _chestContent[x] == null);
        int removed = 0;
        if (hashSet.Count > 0 && (quantity > 0 || quantity <= -1))
        {
            // Iterates over a copy because SetItem removes indexes from this set, or the whole
            // key, while the loop runs.
            List<int> list = new List<int>(hashSet);
            for (int i = 0; i < list.Count; i++)
            {
                int index = list[i];
                ItemStack itemStack = _chestContent[index].GetComponent<ItemStack>();
                int amount = Mathf.Max(0, Mathf.Min(itemStack.Quantity, quantity));
                if (quantity <= -1)
                {
                    amount = itemStack.Quantity;
                }
                itemStack.Quantity = itemStack.Quantity - amount;
                quantity -= amount;
                removed += amount;
                // A stack left with units means the request is satisfied, since either all of it
                // was taken or nothing more remains; once quantity reaches 0, the next stack gives
                // up 0 and ends the loop here.
                if (itemStack.Quantity > 0)
                {
                    return removed;
                }
                Destroy(itemStack.gameObject);
                SetItem(null, index);
            }
        }
        hashSet.RemoveWhere((int x) => _chestContent[x] == null);
        return removed;
    }

    /// <summary>
    /// Returns false only for indexes outside capacity. Writing a stack over an occupied slot skips
    /// the remove path, so the old stack raises no remove event and is not destroyed; callers such
    /// as Empty and LoadFromSave clear the slot first.
    /// </summary>
    public bool SetItem(ItemStack item, int index)
    {
        if (index < 0 || index >= capacity)
        {
            return false;
        }
        ItemStack itemStack = _chestContent[index];
        if (itemStack != null && item == null)
        {
            itemStack.SendRemovedFromContainerEvent();

            if (OnItemRemoved != null)
            {
                OnItemRemoved(itemStack, index);
            }
            if (_itemIndexByItemName.ContainsKey(itemStack.master))
            {
                // The last remaining index of a master removes its key entirely, so an absent key
                // means no indexed slots.
                if (_itemIndexByItemName[itemStack.master].Count == 1)
                {
                    _itemIndexByItemName.Remove(itemStack.master);
                }
                else
                {
                    _itemIndexByItemName[itemStack.master].Remove(index);
                }
            }
        }
        _chestContent[index] = item;
        itemStack = _chestContent[index];
        if (itemStack != null)
        {
            itemStack.SendAddedToContainerEvent();

            // Stored stacks are moved under the container and hidden, so they stay with the chest
            // while out of sight.
            itemStack.transform.SetParent(container);
            itemStack.Hide();
            if (!_itemIndexByItemName.ContainsKey(itemStack.master))
            {
                _itemIndexByItemName.Add(itemStack.master, new HashSet<int>());
            }
            _itemIndexByItemName[itemStack.master].Add(index);
            if (OnItemAdded != null)
            {
                OnItemAdded(itemStack, index);
            }
        }

        return true;
    }

    /// <summary>
    /// An empty slot accepts any non-null item. An occupied slot accepts only the same master with
    /// room left and a matching effect: both without one, or both with effects that IsEqualTo
    /// reports equal. A cursed sword cannot join a plain sword's stack.
    /// </summary>
    public bool CanPlaceItemAt(ItemStack item, int index)
    {
        if (item == null)
        {
            return false;
        }
        if (index < 0 || index >= capacity)
        {
            return false;
        }
        ItemStack itemStack = _chestContent[index];
        if (itemStack != null)
        {
            if (itemStack.master != item.master)
            {
                return false;
            }
            if (itemStack.FreeStack <= 0)
            {
                return false;
            }
            if (item.effect && !itemStack.effect || !item.effect && itemStack.effect)
            {
                return false;
            }
            if (item.effect && itemStack.effect && !itemStack.effect.IsEqualTo(item.effect))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Uses the first slot from start that CanPlaceItemAt accepts. An empty slot takes the item
    /// object itself. An occupied slot takes as much as fits, and the rest is passed on to later
    /// slots. It returns true once any placement happened, even if leftover units were dropped.
    /// </summary>
    public bool TryAddItem(ItemStack item, int start = 0)
    {
        for (int i = start; i < capacity; i++)
        {
            if (CanPlaceItemAt(item, i))
            {
                ItemStack itemStack = _chestContent[i];
                if (itemStack == null)
                {
                    SetItem(item, i);
                }
                else
                {
                    int freeStack = itemStack.FreeStack;
                    // For example, 3 free with 5 incoming moves 3 and leaves 2 on the item. An
                    // incoming stack of 0 moves nothing.
                    int moved = Mathf.Clamp(freeStack, 0, item.Quantity);
                    item.Quantity -= moved;
                    itemStack.Quantity += moved;

                    if (OnItemChanged != null)
                    {
                        OnItemChanged(i);
                    }

                    // Searching again from i works because slot i is now full and is rejected;
                    // anything still left over is dropped at the chest's position.
                    if (item.Quantity > 0 && !TryAddItem(item, i))
                    {
                        item.Drop(transform.position, 30.0f);
                    }
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the same per-slot rules as TryAddItem without changing anything.
    /// </summary>
    public bool CanPlaceItemSomewhere(ItemStack item)
    {
        for (int i = 0; i < capacity; i++)
        {
            if (CanPlaceItemAt(item, i))
            {
                return true;
            }
        }
        return false;
    }

    private void OnDestroy()
    {
        // A chest destroyed between OpenChest and OpenChestGUI would otherwise leave the hero
        // frozen and panels and pause locked, so those are restored here.
        if (currentChestOppening == this)
        {
            HeroMerchant.Instance.heroMerchantController.AllowMovement();
            HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
            GUIManager.Instance.AllowPanelChange();
            GUIManager.Instance.canOpenPause = true;
        }

        currentChestOppening = null;
    }

    /// <summary>
    /// Set at the start of OpenChest, before any check, and cleared by OpenChestGUI and OnDestroy.
    /// </summary>
    public static Chest currentChestOppening;
    /// <summary>
    /// Set on every successful opening; nothing in this class resets it.
    /// </summary>
    public bool hasBeenOpened = false;

    /// <summary>
    /// Checks run in order: an active fade, then the event, then the lock, the animator's closed
    /// states and an already open inventory. Only when all pass does the chest mark itself open,
    /// lock panels, pause and hero movement, and start the animation.
    /// </summary>
    public void OpenChest()
    {
        currentChestOppening = this;

        if (GUIManager.Instance.Fading)
        {
            return;
        }

        if (particleEffect != null)
        {
            particleEffect.Stop();
        }

        if(OnChestOpen != null)
        {
            OnChestOpen();
        }

        // Without an animator a default state is used, but each of the three flags below is then
        // forced true, so the state check always passes.
        AnimatorStateInfo animState = (_chestAnimator) ? _chestAnimator.GetCurrentAnimatorStateInfo(0) : new AnimatorStateInfo();

        bool isClosed = !_chestAnimator || animState.IsName("Closed");
        bool isFirstClosed = !_chestAnimator || animState.IsName("FirstClosed");
        bool isIdleClosedEmpty = !_chestAnimator || animState.IsName("ClosedEmpty");

        bool isDisplayable = isClosed || isFirstClosed || isIdleClosedEmpty;

        bool isInventoryOpened = GUIManager.Instance.currentInventory != null;

        if (isLocked)
        {
            return;
        }

        if (!isDisplayable && !allwaysUnlocked)
        {
            return;
        }

        if (isInventoryOpened)
        {
            return;
        }

        hasBeenOpened = true;
        chestOpen = true;
        _previousCanOpenPanel = GUIManager.Instance.canOpenPanels;

        GUIManager.Instance.PreventPanelChange();
        GUIManager.Instance.canOpenPause = false;

        if (_chestAnimator)
        {
            _chestAnimator.SetTrigger("OpenChest");
            // Invoke finds the method by its name as a string, so renaming OpenChestGUI needs this
            // string and the CancelInvoke call to change too.
            Invoke("OpenChestGUI", 1.5f);
        }
        else
        {
            OpenChestGUI();
        }

        PlayOpenChestSound();

        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();

        // Statistics exist only for the five listed types; other types still mark the first
        // opening and discover their items.
        if(_firstTimeOpened)
        {
            _firstTimeOpened = false;

            switch(type)
            {
                case chestType.WOOD:
                    HeroStatistics.Instance.RegisterWoodenChestOpened();
                    break;

                case chestType.IRON:
                    HeroStatistics.Instance.RegisterIronChestOpened();
                    break;

                case chestType.GOLD:
                    HeroStatistics.Instance.RegisterGoldChestOpened();
                    break;

                case chestType.BLUE:
                    HeroStatistics.Instance.RegisterBossChestOpened();
                    break;

                case chestType.PURPLE:
                    HeroStatistics.Instance.RegisterPurpleChestOpened();
                    break;
            }

            for (int i = 0; i < ChestContent.Count; i++)
            {
                ItemStack itemStack = ChestContent[i];

                if (itemStack != null)
                {
                    if (itemStack.master != null)
                    {
                        CultureManager.Instance.DiscoverItem(itemStack.master);
                    }
                }
            }
        }
    }

    /// <summary>
    /// CancelInvoke makes a direct call also cancel the delayed one, so the panel cannot open
    /// twice. Control and pause are restored before the panel opens.
    /// </summary>
    public void OpenChestGUI()
    {
        CancelInvoke("OpenChestGUI");

        currentChestOppening = null;

        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();

        GUIManager.Instance.AllowPanelChange();
        GUIManager.Instance.canOpenPause = true;


        // The chest panel opens only when no other panel is showing and no fade is running;
        // otherwise the chest closes again straight away.
        if (GUIManager.Instance.CurrentPanel == null && !GUIManager.Instance.Fading)
        {
            // The shop's sales box opens its own sales panel instead of the chest panel.
            if (ShopManager.Instance && ShopManager.Instance.references.salesBox == this)
            {
                GUIManager.Instance.GoToSalesBox(this);
            }
            else
            {
                GUIManager.Instance.GoToChestPanel(this);
            }
        }
        else
        {
            CloseChest();
        }
    }

    /// <summary>
    /// Does nothing unless the chest is open. It treats the chest as empty when no slot holds a
    /// stack with a positive quantity.
    /// </summary>
    public void CloseChest()
    {
        if(isChestOpened)
        {
            PlayCloseChestSound();

            if(particleEffect != null)
            {
                particleEffect.Play();
            }

            if (OnChestClosed != null)
            {
                OnChestClosed();
            }

            chestOpen = false;

            bool isEmpty = true;
            foreach (var item in _chestContent)
            {
                if (item != null && item.Quantity > 0)
                {
                    isEmpty = false;
                }
            }   

            // Only the non-empty case fires the CloseChest trigger; an empty chest goes only
            // through the CloseChestEmpty flag.
            if (isEmpty)
            {
                if (_chestAnimator)
                    _chestAnimator.SetBool("CloseChestEmpty", true);
            }
            else
            {
                if (_chestAnimator)
                {
                    _chestAnimator.SetBool("CloseChestEmpty", false);
                    _chestAnimator.SetTrigger("CloseChest");
                }
            }

            // OpenChestGUI already allowed panel changes, so this blocks them again when they were
            // blocked before opening.
            if(!_previousCanOpenPanel)
            {
                GUIManager.Instance.PreventPanelChange();
            }
        }
    }


    /// <summary>
    /// Blocked outside the dungeon while the open shop is waiting for a result or waiting to close,
    /// while this chest is open and the equipped ability is not in use, or during combat.
    /// IsLongPressedActionBlocked applies the same test.
    /// </summary>
    public bool IsInstantActionBlocked()
    {
        bool isInDungeon = GameManager.Instance.IsWillInDungeon();
        return (
            (!isInDungeon && !ShopManager.Instance.IsShopClosed && (ShopManager.Instance.IsShopWaitingForResult || ShopManager.Instance.IsWaitingToCloseShop)) ||
            (isChestOpened && !HeroMerchant.Instance.heroMerchantController.currentEquipedAbility.isInUse) ||
            (HeroMerchant.Instance.IsInCombat)
        );
    }

    public string GetInstantActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_OPEN");
    }

    public string GetLongPressedActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_HOLD_TO_OPEN");
    }

    public bool IsLongPressedActionBlocked()
    {
        bool isInDungeon = GameManager.Instance.IsWillInDungeon();
        return (
            (!isInDungeon && !ShopManager.Instance.IsShopClosed && (ShopManager.Instance.IsShopWaitingForResult || ShopManager.Instance.IsWaitingToCloseShop)) ||
            (isChestOpened && !HeroMerchant.Instance.heroMerchantController.currentEquipedAbility.isInUse) ||
            (HeroMerchant.Instance.IsInCombat)
        );
    }

    public ActionTrigger trigger
    {
        get
        {
            return _trigger;
        }
    }

    /// <summary>
    /// Only WOOD, IRON, GOLD, BLUE and PURPLE play a sound; other types open silently.
    /// PlayCloseChestSound covers the same five types.
    /// </summary>
    public void PlayOpenChestSound()
    {
        switch (type)
        {
            case Chest.chestType.WOOD:
                MasterAudio.PlaySound("dungeon_chest_opening");
                break;
            case Chest.chestType.IRON:
                MasterAudio.PlaySound("dungeon_chest_opening");
                break;
            case Chest.chestType.GOLD:
                MasterAudio.PlaySound("dungeon_chest_opening");
                break;

            case Chest.chestType.BLUE:
                MasterAudio.PlaySound("dungeon_chest_opening");
                break;

            case Chest.chestType.PURPLE:
                MasterAudio.PlaySound("dungeon_chest_opening");
                break;
        }
    }

    public void PlayCloseChestSound()
    {
        switch (type)
        {
            case Chest.chestType.WOOD:
                MasterAudio.PlaySound("dungeon_chest_closing");
                break;
            case Chest.chestType.IRON:
                MasterAudio.PlaySound("dungeon_chest_closing");
                break;
            case Chest.chestType.GOLD:
                MasterAudio.PlaySound("dungeon_chest_closing");
                break;

            case Chest.chestType.BLUE:
                MasterAudio.PlaySound("dungeon_chest_closing");
                break;

            case Chest.chestType.PURPLE:
                MasterAudio.PlaySound("dungeon_chest_closing");
                break;
        }
    }

    /// <summary>
    /// PIRATE also plays an unlock sound here, unlike the open and close sounds.
    /// </summary>
    public void PlayUnlockChestSound()
    {
        switch (type)
        {
            case Chest.chestType.WOOD:
                MasterAudio.PlaySound("dungeon_chest_unlock");
                break;
            case Chest.chestType.IRON:
                MasterAudio.PlaySound("dungeon_chest_unlock");
                break;
            case Chest.chestType.GOLD:
                MasterAudio.PlaySound("dungeon_chest_unlock");
                break;

            case Chest.chestType.BLUE:
                MasterAudio.PlaySound("dungeon_chest_unlock");
                break;

            case Chest.chestType.PURPLE:
                MasterAudio.PlaySound("dungeon_general_magical_chest_unlock ");
                break;

            case Chest.chestType.PIRATE:
                MasterAudio.PlaySound("dungeon_general_pirate_chest_unlock ");
                break;
        }
    }

    /// <summary>
    /// Both arguments come from Constants keys, so changing the feel needs no code change;
    /// ChestStrongUnlockVibration reads a second pair of keys.
    /// </summary>
    public void ChestWeakUnlockVibration()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("chestWeakUnlockVibrationIntensity"), Constants.GetFloat("chestWeakUnlockVibrationVibration"));
    }

    public void ChestStrongUnlockVibration()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("chestStrongUnlockVibrationIntensity"), Constants.GetFloat("chestStrongUnlockVibrationVibration"));
    }

    public void PlayUnlockPartticles()
    {
        if (unlockParticles != null)
        {
            unlockParticles.Play();
        }
    }

    /// <summary>
    /// Save entry i restores slot i. An entry with a known prefab and an item name builds a stack,
    /// reapplies its saved curse and puts it in place of any stack the slot holds, which is
    /// cleared and destroyed. An entry without a prefab name, or with a known prefab but no item
    /// name, clears and destroys whatever stack the slot holds. Null entries and unknown prefabs
    /// leave the slot untouched.
    /// </summary>
    internal void LoadFromSave(ChestSaveInfo savedChest)
    {
        for (int i = 0; i < savedChest.items.Count; i++)
        {
            var item = savedChest.items[i];
            if (item != null)
            {
                var prefabName = item.prefabName;
                if (!string.IsNullOrEmpty(prefabName))
                {
                    var gameObject = PrefabRegister.Instance.GetPrefabByName(prefabName);
                    if (gameObject != null)
                    {
                        // The saved plus level picks the item variant, the same way the New Game
                        // Plus level does for fixed drops.
                        if (!string.IsNullOrEmpty(savedChest.items[i].name))
                        {
                            ItemMaster itemByName = ItemDatabase.GetItemByName(savedChest.items[i].name, savedChest.items[i].plusLevel);
                            ItemStack itemStack = ItemStack.Create(itemByName, savedChest.items[i].quantity);

                            if (!string.IsNullOrEmpty(savedChest.items[i].curseName))
                            {
                                itemStack.GenerateEffect(ItemEffectManager.Instance.GetEffectByName(savedChest.items[i].curseName));
                            }
                            // The length check keeps a save with more entries than slots from
                            // reading past the list.
                            if (i < ChestContent.Count && ChestContent[i])
                            {
                                var stack = ChestContent[i];
                                SetItem(null, i);
                                Destroy(stack.gameObject);
                            }
                            SetItem(itemStack, i);
                            // Loaded items are marked discovered, just as items are on the first
                            // opening.
                            CultureManager.Instance.DiscoverItem(itemStack.master);
                        }
                        else if (i < ChestContent.Count && ChestContent[i])
                        {
                            var stack = ChestContent[i];
                            SetItem(null, i);
                            Destroy(stack.gameObject);
                        }
                    }
                }
                else if (i < ChestContent.Count && ChestContent[i])
                {
                    var stack = ChestContent[i];
                    SetItem(null, i);
                    Destroy(stack.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// A stack is included when any slot its item can go in appears in the request. Weapons map to
    /// both Weapon1 and Weapon2, so asking for Weapon2 alone also returns every weapon.
    /// </summary>
    public List<ItemStack> GetAllItemsOfType(params HeroMerchantInventory.EquipmentSlot[] types)
    {
        List<HeroMerchantInventory.EquipmentSlot> typesList = new List<HeroMerchantInventory.EquipmentSlot>(types);
        List<ItemStack> result = new List<ItemStack>();
        for (int i = 0; i < _chestContent.Count; i++)
        {
            if (_chestContent[i] && GetEquipmentSlotsByItem(_chestContent[i].master).FindIndex(x => typesList.Contains(x)) != -1)
            {
                result.Add(_chestContent[i]);
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the occupied slots' stacks in slot order, with the empty slots left out.
    /// </summary>
    public List<ItemStack> GetAllItems()
    {
        List<ItemStack> result = new List<ItemStack>();
        for (int i = 0; i < _chestContent.Count; i++)
        {
            if (_chestContent[i])
            {
                result.Add(_chestContent[i]);
            }
        }
        return result;
    }

    /// <summary>
    /// Items that are not equipment, or whose slot is not listed, give an empty list.
    /// </summary>
    public List<HeroMerchantInventory.EquipmentSlot> GetEquipmentSlotsByItem(ItemMaster item)
    {
        List<HeroMerchantInventory.EquipmentSlot> result = new List<HeroMerchantInventory.EquipmentSlot>();

        EquipmentItemMaster equipmentMaster = item as EquipmentItemMaster;
        if (equipmentMaster != null)
        {
            switch (equipmentMaster.equipmentSlot)
            {
                case EquipmentItemMaster.EquipmentSlot.Head:
                    result.Add(HeroMerchantInventory.EquipmentSlot.Head);
                    break;
                case EquipmentItemMaster.EquipmentSlot.Body:
                    result.Add(HeroMerchantInventory.EquipmentSlot.Body);
                    break;
                case EquipmentItemMaster.EquipmentSlot.Boots:
                    result.Add(HeroMerchantInventory.EquipmentSlot.Boots);
                    break;
                case EquipmentItemMaster.EquipmentSlot.Weapon:
                    result.Add(HeroMerchantInventory.EquipmentSlot.Weapon1);
                    result.Add(HeroMerchantInventory.EquipmentSlot.Weapon2);
                    break;
                case EquipmentItemMaster.EquipmentSlot.Ability:
                    result.Add(HeroMerchantInventory.EquipmentSlot.Ability1);
                    result.Add(HeroMerchantInventory.EquipmentSlot.Ability2);
                    break;
                case EquipmentItemMaster.EquipmentSlot.Potion:
                    result.Add(HeroMerchantInventory.EquipmentSlot.Potion);
                    break;
                case EquipmentItemMaster.EquipmentSlot.Amulet:
                    result.Add(HeroMerchantInventory.EquipmentSlot.Amulet1);
                    result.Add(HeroMerchantInventory.EquipmentSlot.Amulet2);
                    break;
            }
        }

        return result;
    }
    /// <summary>
    /// WOOD, IRON, GOLD and PURPLE map to positions 0 to 3 of the ChestsIDs constant; every other
    /// type returns an empty string.
    /// </summary>
    public static string GetPrefabName(chestType chestType)
    {
        switch (chestType)
        {
            case chestType.WOOD:
                {
                    return Constants.GetStringArray("ChestsIDs")[0];
                }
            case chestType.IRON:
                {
                    return Constants.GetStringArray("ChestsIDs")[1];
                }
            case chestType.GOLD:
                {
                    return Constants.GetStringArray("ChestsIDs")[2];
                }
            case chestType.SHOP:
                {
                    return string.Empty;
                }
            case chestType.PURPLE:
                {
                    return Constants.GetStringArray("ChestsIDs")[3];
                }
        }
        return string.Empty;
    }

    /// <summary>
    /// Unlike LoadFromSave, this neither clears occupied slots nor restores curses, but it does
    /// restore enchantments. An entry with no name, or a name not found in the database, leaves its
    /// slot as it is.
    /// </summary>
    public void SetChestFromSave(ChestSaveInfo save)
    {
        for (int i = 0; i < save.items.Count; i++)
        {
            if (!string.IsNullOrEmpty(save.items[i].name))
            {
                ItemMaster itemByName = ItemDatabase.GetItemByName(save.items[i].name, save.items[i].plusLevel);
                if (itemByName != null)
                {
                    ItemStack itemStack = ItemStack.Create(itemByName, save.items[i].quantity);
                    if (save.items[i].enchantmentLevel > 0)
                    {
                        Equipment component = itemStack.GetComponent<Equipment>();
                        EnchantmentRecipe enchantmentRecipe;
                        // The recipe is looked up once and applied enchantmentLevel times, so a
                        // saved level of 2 calls EnchantWith twice with the same recipe.
                        if (save.items[i].enchantmentType == (int)EnchantmentType.EFFECT)
                        {
                            enchantmentRecipe = RecipeManager.Instance.GetEnchantmentRecipeToItemAndEffect(itemByName.name, save.items[i].enchantmentEffectName, 0);
                        }
                        else
                        {
                            enchantmentRecipe = RecipeManager.Instance.GetEnchantment(itemByName.name, 0, 0);
                        }
                        for (int j = 0; j < save.items[i].enchantmentLevel; j++)
                        {
                            component.EnchantWith(enchantmentRecipe);
                        }
                    }
                    SetItem(itemStack, i);
                }
            }
        }
    }

    /// <summary>
    /// Needs an animator, and an SMAnimatorHandler whenever a callback is given. The handler
    /// removes itself before calling the callback, so it runs once per call.
    /// </summary>
    public void PlayChestSpawnAnimation(OnAnimationEndedDelegate callback = null)
    {
        _chestAnimator.SetTrigger("Spawn");

        if (callback != null)
        {
            SMAnimatorHandler smHandler = GetComponent<SMAnimatorHandler>();
            smHandler.RegisterOnExit("Spawn", () =>
            {
                smHandler.RemoveOnExit("Spawn");
                callback();
            });
        }
    }

    /// <summary>
    /// Works the same way as PlayChestSpawnAnimation, using the DeSpawn trigger and state.
    /// </summary>
    public void PlayChestDeSpawnAnimation(OnAnimationEndedDelegate callback = null)
    {
        _chestAnimator.SetTrigger("DeSpawn");

        if (callback != null)
        {
            SMAnimatorHandler smHandler = GetComponent<SMAnimatorHandler>();
            smHandler.RegisterOnExit("DeSpawn", () =>
            {
                smHandler.RemoveOnExit("DeSpawn");
                callback();
            });
        }
    }

    public void DestroyChest()
    {
        // Destruction waits 0.1 seconds, so OnDestroy runs after that delay and not right away.
        Destroy(gameObject, 0.1f);
    }
}
