/*
 * Manages the player's shop for one game slot: it builds the shop layout, bed, bed chest and cash
 * machine from saved levels, and swaps them when upgrades happen, and it writes chest, showcase
 * and decoration contents back into the save. Init must run first; it calls LoadShopFromSave and
 * sets up the navigation bounds that the PlacePolynav methods depend on. OpenShop starts a timed
 * day, and the close paths (CloseShop, CloseShopWithoutResultsPanel, the timer and day-change
 * callbacks) all end in FadeToNightAndCloseShopDefinitely. Visitors get showcase, interest and
 * sales-box points through static fields on CommonVisitorMind, and line up through the cash and
 * quest queues held here. The chest methods add up and remove item counts across the shop chests,
 * the bed chest, the hero's inventory and the mimic familiar's chest.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public class ShopManager : MonoBehaviour
{
    /// <summary>
    /// Singleton reference set in Awake and cleared in OnDestroy; static helpers such as
    /// GetItemCountFromSave check it to choose between live chests and save data.
    /// </summary>
    public static ShopManager Instance;

    public delegate void OnWillWakeAnimationEndedDelegate();
    /// <summary>
    /// Raised at the end of OnAnimationFinished, after the hero has been teleported to the bed's
    /// start point and control has been restored.
    /// </summary>
    public static event OnWillWakeAnimationEndedDelegate OnWillWakeAnimationEnded;

    public bool IsShopClosed { get; private set; }
    /// <summary>
    /// Set by CloseShop and cleared only by OnClosedResultPanel, so it stays true while the results
    /// panel is up.
    /// </summary>
    public bool IsShopWaitingForResult { get; private set; }
    /// <summary>
    /// True only between a CloseShop that found visitors still busy and the
    /// VisitorGenerator_OnVisitorLeft call that sees the shop empty.
    /// </summary>
    public bool IsWaitingToCloseShop { get; private set; }
    /// <summary>
    /// Backing field for isWillInShop; writing it directly skips the speed-effect toggle and helper
    /// refresh that the property setter does.
    /// </summary>
    public bool _isWillInShop = true;

    public static event System.Action OnShopClose;
    public static event System.Action OnShopOpen;

    public bool isWillInShop
    {
        get { return _isWillInShop; }
        // OnWillInShopChanged runs only on a real change, so the speed effect is not re-applied;
        // the helper check and daytime refresh run on every assignment, even when the value stays
        // the same.
        set { if (_isWillInShop != value) { OnWillInShopChanged(value); } _isWillInShop = value; ; CheckHelperInstance(); CameraManager.Instance.RefreshDayTime(); }
    }
    public VisitorGenerator            visitorGenerator;
    public bool                        canOpenShop = true;
    /// <summary>
    /// Cash-register line in arrival order; the position an agent is told comes from its index
    /// here, and LeaveQueue rebuilds the queue to drop one entry from the middle.
    /// </summary>
    private Queue<Agent>               visitorsInQueue = new Queue<Agent>();
    /// <summary>
    /// Quest line, handled the same way as visitorsInQueue but without the closing check; OpenShop
    /// replaces it each day.
    /// </summary>
    private Queue<Agent>               questVisitorsInQueue = new Queue<Agent>();
    /// <summary>
    /// Scene object "RescuedItems", looked up in Awake; item stacks parented under it are moved
    /// into shop chests by RecoverRescuedItems.
    /// </summary>
    private Transform                  _rescuedItemsParent;
    public ShopReferences              references;
    public ActionTrigger               villageEntranceDoor;
    public GameObject                  environment;
    public GameObject                  shopHelperPrefab;
    public Bounds                      dungeonEntranceBounds;
    private GameObject                 _shop;
    private BoundingBox2D              _townBB2D;
    private BoundingBox2D              _dungeonEntranceBB2D;
    private BoundingBox2D              _shopBB2D;
    private PolyNav2D                  _polynav;
    /// <summary>
    /// Named modifiers read through string keys; ResetShopStats sets the defaults, and
    /// "overcapacity" is then set from the shop level, while OpenShop scales the day length by
    /// "longerDays".
    /// </summary>
    public ShopStats                   shopStats;

    [HideInInspector]
    public Transform willStartPoint;
    [HideInInspector]
    public Transform bedChestStartPoint;
    [HideInInspector]
    public Bed bed;
    [HideInInspector]
    public Animator bedAnimator;
    [HideInInspector]
    public Chest bedChest;
    [HideInInspector]
    public Animator cashAnimator;

    private List<ItemStack> showcaseSoldItems;
    public PoolManager poolManager;

    public bool IsShopInited { get; private set; }
    public event Action OnShopInited;

    /// <summary>
    /// Rebuilds the shop from the save in a fixed order: layout prefab, stats, showcases, chests,
    /// helper chest and sales box, bed and bed chest, decorations, then visitor points and the cash
    /// machine. The bed must exist before the bed chest, because UpgradeBedChestTo reads spawn
    /// points from the bed.
    /// </summary>
    private void LoadShopFromSave(GameSlot savedInfo)
    {
        ShopSaveInfo savedShopInfo = savedInfo.shopSaveInfo;

        // The layout prefab is picked by level, for example level 2 loads "Shop/Shop_Lvl2", first
        // from Resources and then from each loaded DLC bundle until one contains it.
        shopLevel = savedInfo.townboardSaveInfo.GetShopLevel();
        string path = "Shop/Shop_Lvl" + shopLevel;
        GameObject go = Resources.Load<GameObject>(path);

        if (go == null)
        {
            var dlcs = EvsaLin.Platforms.Platform.DLC.GetLoadedDLCs();
            foreach (var dlc in dlcs)
            {
                go = dlc.bundle.LoadAssetContaining<GameObject>(path);
                if (go)
                {
                    break;
                }
            }
        }

        _shop = Instantiate(go);
        ResetShopStats();
        // Adds a per-level visitor limit, with the index clamped to the array's last entry: with a
        // four-entry "maxNumberOfVisitorsPerShop" and shopLevel 5, index 3 is used. ResetShopStats
        // has just zeroed the key, so the result equals that entry.
        shopStats["overcapacity"] += shopLevel >= Constants.GetIntArray("maxNumberOfVisitorsPerShop").Length - 1 ? Constants.GetIntArray("maxNumberOfVisitorsPerShop")[Constants.GetIntArray("maxNumberOfVisitorsPerShop").Length - 1] : Constants.GetIntArray("maxNumberOfVisitorsPerShop")[shopLevel];

        Scene town = SceneManager.GetSceneByName("Town");
        SceneManager.MoveGameObjectToScene(_shop, town);
        references = _shop.GetComponent<ShopReferences>();

        // The saved showcases form one flat list in the same order in which the slots are walked
        // here, showcase by showcase, slot by slot; showcaseItemCounter is the index into it, and
        // slots past the end of the save stay empty.
        int showcaseItemCounter = 0;
        for (int i = 0; i < references.shopShowcases.Count; i++)
        {
            for (int j = 0; j < references.shopShowcases[i].itemPositions.Count; j++)
            {
                // These entries are rebuilt anyway by RefreshItemPositions near the end of this
                // method.
                this.itemPoints.Add(references.shopShowcases[i].itemPositions[j]);
                if (showcaseItemCounter < savedShopInfo.shopShowcases.Count)
                {
                    string prefabName = savedShopInfo.shopShowcases[showcaseItemCounter].prefabName;

                    if (!string.IsNullOrEmpty(prefabName))
                    {
                        GameObject prefab = PrefabRegister.Instance.GetPrefabByName(prefabName);

                        if ((prefab != null) && (!string.IsNullOrEmpty(savedShopInfo.shopShowcases[showcaseItemCounter].name)))
                        {
                            ItemMaster itemMaster = ItemDatabase.GetItemByName(savedShopInfo.shopShowcases[showcaseItemCounter].name, savedShopInfo.shopShowcases[showcaseItemCounter].plusLevel);
                            ItemStack itemStack = ItemStack.Create(itemMaster, savedShopInfo.shopShowcases[showcaseItemCounter].quantity);

                            // Enchantments are restored by looking up the recipe again and
                            // applying it once per saved level, so a level of 3 calls EnchantWith
                            // three times with the same recipe.
                            if (savedShopInfo.shopShowcases[showcaseItemCounter].enchantmentLevel > 0)
                            {
                                Equipment eq = itemStack.GetComponent<Equipment>();

                                EnchantmentRecipe enchRecipe;
                                if (savedShopInfo.shopShowcases[showcaseItemCounter].enchantmentType == (int)EnchantmentType.EFFECT)
                                {
                                    enchRecipe = RecipeManager.Instance.GetEnchantmentRecipeToItemAndEffect(itemMaster.name, savedShopInfo.shopShowcases[showcaseItemCounter].enchantmentEffectName, itemMaster.plusLevel);
                                }
                                else
                                {
                                    enchRecipe = RecipeManager.Instance.GetEnchantment(itemMaster.name, 0, itemMaster.plusLevel);
                                }

                                for (int l = 0; l < savedShopInfo.shopShowcases[showcaseItemCounter].enchantmentLevel; l++)
                                {
                                    eq.EnchantWith(enchRecipe);
                                }
                            }
                            // The saved price is restored after enchanting, so it replaces
                            // whatever price the stack was created with.
                            itemStack.unitSellingPrice = savedShopInfo.shopShowcases[showcaseItemCounter].sellingPrize;
                            references.shopShowcases[i].SetItemInPosition(itemStack, j);
                            CultureManager.Instance.DiscoverItem(itemMaster);
                        }

                    }

                    showcaseItemCounter++;
                }
            }
        }

        for (int i = 0; i < savedShopInfo.shopChests.Count; i++)
        {
            Chest chest = null;
            ChestSaveInfo chestInfo = savedShopInfo.shopChests[i];
            // Saved chests beyond the chest count of the current layout get a null chest, and
            // their items go to the drop branch below.
            if (i < references.shopChests.Count)
            {
                chest = references.shopChests[i];
            }
            for (int j = 0; j < chestInfo.items.Count; j++)
            {
                ItemSaveInfo itemSaveInfo = chestInfo.items[j];
                if (itemSaveInfo != null)
                {
                    string prefabName = itemSaveInfo.prefabName;

                    if (!string.IsNullOrEmpty(prefabName))
                    {
                        var prefab = PrefabRegister.Instance.GetPrefabByName(prefabName);

                        if ((prefab != null) && (!string.IsNullOrEmpty(chestInfo.items[j].name)))
                        {
                            ItemMaster itemMaster = ItemDatabase.GetItemByName(chestInfo.items[j].name, chestInfo.items[j].plusLevel);

                            if (itemMaster != null)
                            {
                                ItemStack itemStack = ItemStack.Create(itemMaster, chestInfo.items[j].quantity);

                                if (itemSaveInfo.enchantmentLevel > 0)
                                {
                                    Equipment eq = itemStack.GetComponent<Equipment>();

                                    EnchantmentRecipe enchRecipe;
                                    if (itemSaveInfo.enchantmentType == (int)EnchantmentType.EFFECT)
                                    {
                                        enchRecipe = RecipeManager.Instance.GetEnchantmentRecipeToItemAndEffect(itemMaster.name, itemSaveInfo.enchantmentEffectName, itemMaster.plusLevel);
                                    }
                                    else
                                    {
                                        enchRecipe = RecipeManager.Instance.GetEnchantment(itemMaster.name, 0, itemMaster.plusLevel);
                                    }

                                    for (int k = 0; k < itemSaveInfo.enchantmentLevel; k++)
                                    {
                                        eq.EnchantWith(enchRecipe);
                                    }
                                }

                                // The bed is only created by UpgradeBedTo further down, so the
                                // drop uses the bed's spawn point, which the shop layout holds.
                                if (chest)
                                {
                                    chest.SetItem(itemStack, j);
                                    CultureManager.Instance.DiscoverItem(itemStack.master);
                                }
                                else
                                {
                                    itemStack.Drop(references.bedSpawnPoint.position, 30f);
                                }
                            }
                        }
                    }
                }
            }
        }
        if (references.shopHelperChest)
        {
            references.shopHelperChest.SetChestFromSave(savedShopInfo.helperChest);
        }
        if (references.salesBox)
        {
            references.salesBox.SetChestFromSave(savedShopInfo.salesBox);
            SalesBoxInventoryPanel.UpdateSalesBoxPreview(references.salesBox);
        }

        // The bed must be built before the bed chest, and bedChest only exists after
        // UpgradeBedChestTo, so the saved contents can be applied only here.
        UpgradeBedTo(savedInfo.townboardSaveInfo.GetBedLevel());
        UpgradeBedChestTo(savedInfo.townboardSaveInfo.GetBedChestLevel());

        bedChest.SetChestFromSave(savedShopInfo.bedChest);
        for (int i = 0; i < savedShopInfo.shopDecorativeItems.Count; i++)
        {
            var itemName = savedShopInfo.shopDecorativeItems[i];
            if (!string.IsNullOrEmpty(itemName))
            {
                var decorativeItem = ItemDatabase.GetItemByName(itemName);
                if (decorativeItem != null)
                {
                    // Decoration names are matched to slots by index, in the order written by
                    // GameSlot_OnSaveToDungeon, where null entries keep empty slots in place.
                    references.shopDecorativeSlots[i].SetDecorativeItem(decorativeItem as DecorativeItemMaster);
                }
            }
        }

        if (references.salesBox)
        {
            references.salesBox.gameObject.SetActive(savedInfo.townboardSaveInfo.GetSalesBoxLevel() > 0);
        }
        // Rebuilds itemPoints and the static visitor points from the new references;
        // visitorGenerator.Init then gets the exit of this layout.
        RefreshItemPositions();

        visitorGenerator.Init(references.shopExit);

        UpgradeCashMachineTo(savedInfo.townboardSaveInfo.GetCashMachineLevel());
    }

    /// <summary>
    /// Lowers the item's popularity by one step, never below the enum value 1, and makes thieves
    /// more likely through the visitor generator. The statistic recorded depends on whether the new
    /// value is Neutral.
    /// </summary>
    public void OnExpensiveItemSold(ItemMaster master)
    {
        var pop = (ItemPriceInfo.Popularity)Mathf.Max(1, (int)ItemPriceManager.Instance.GetPopularity(master) - 1);
        ItemPriceManager.Instance.SetPopularity(master, pop);

        visitorGenerator.IncrementThiefProbability(Constants.GetFloat("thiefProbIncrement"));
        visitorGenerator.DecrementRichProbability(-Constants.GetFloat("richProbDecrement"));

        if (pop == ItemPriceInfo.Popularity.Neutral)
        {
            HeroStatistics.Instance.RegisterPopularityDescendedToNeutral(master);
        }
        else
        {
            HeroStatistics.Instance.RegisterPopulatityDescendedToLow(master);
        }
    }

    /// <summary>
    /// Makes sure a shop helper sits at the current layout's start point. It is visible only in the
    /// morning, or when the save marks that the helper sold items and its saved chest holds a named
    /// item. When checkReferences is an older layout (during an upgrade), the existing helper is
    /// moved over, and the old helper chest replaces the new one, so its contents carry across.
    /// </summary>
    private void CheckHelperInstance(ShopReferences checkReferences = null)
    {
        if (!checkReferences)
        {
            checkReferences = references;
        }
        GameSlot savedInfo = GameManager.Instance.currentGameSlot;

        bool helperSoldAtLeastOneItem = savedInfo.shopSaveInfo.helperSoldItems && savedInfo.shopSaveInfo.helperChest.items.Find(x => !String.IsNullOrEmpty(x.name)) != null;
        if (references.shopHelperStartPoint)
        {
            ShopHelperMind shopHelper = checkReferences.GetComponentInChildren<ShopHelperMind>(true);

            if (references.shopHelperStartPoint)
            {
                if (shopHelper != null)
                {
                    shopHelper.transform.SetParent(references.shopHelperStartPoint);
                    shopHelper.gameObject.SetActive(TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning || helperSoldAtLeastOneItem);
                    shopHelper.Restart();

                    if (checkReferences != references)
                    {
                        checkReferences.shopHelperChest.transform.SetParent(references.shopHelperChest.transform.parent);
                        checkReferences.shopHelperChest.transform.position = references.shopHelperChest.transform.position;
                        Destroy(references.shopHelperChest.gameObject);
                        shopHelper.gameObject.SetActive(false);
                        shopHelper.gameObject.SetActive(TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning || helperSoldAtLeastOneItem);
                        references.shopHelperChest = checkReferences.shopHelperChest;
                    }
                }
                else
                {
                    // No helper exists yet, so a new one is created from shopHelperPrefab under
                    // the start point, and the door bell plays.
                    GameObject go = references.shopHelperStartPoint.AddChild(shopHelperPrefab);
                    go.SetActive(TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning || helperSoldAtLeastOneItem);
                    references.shopEntranceDoor.PlayShopDoorBell();
                }
            }
        }
    }

    /// <summary>
    /// Replaces the bed with the prefab for the given level and registers OnAnimationFinished on
    /// the exit of the "Bed_WakeUp" state; PlayWillBedAnimation depends on this callback to give
    /// control back. Spawn points are then read from the new bed's children.
    /// </summary>
    public void UpgradeBedTo(int level)
    {
        if (bed)
            Destroy(bed.gameObject);
        bed = references.bedSpawnPoint.AddChild(Resources.Load<GameObject>("Shop/Bed_Lvl" + level)).GetComponent<Bed>();
        bedAnimator = bed.GetComponent<Animator>();
        bedAnimator.GetComponent<SMAnimatorHandler>().RegisterOnExit("Bed_WakeUp", OnAnimationFinished);
        UpdateBedSpawnPoints();
    }

    /// <summary>
    /// Builds the bed chest for the given level at the bed's chest point and copies each occupied
    /// slot of the old chest to the same index. The new chest's capacity comes from
    /// "bedChestSizePerLevel"[level].
    /// </summary>
    public void UpgradeBedChestTo(int level)
    {
        Chest oldBedChest = bedChest;
        // Refreshes bedChestStartPoint from the current bed before it is used as the parent below.
        UpdateBedSpawnPoints();
        bedChest = bedChestStartPoint.AddChild(Resources.Load<GameObject>("Shop/Bed_Chest_Lvl" + level)).GetComponent<Chest>();
        // The chest is reparented next to the bed, not under it, so that destroying the bed in a
        // later UpgradeBedTo does not destroy the chest with it.
        bedChest.transform.parent = bed.transform.parent;
        bedChest.transform.position = bedChestStartPoint.position;
        bedChest.SetCapacity(Constants.GetIntArray("bedChestSizePerLevel")[level]);
        if (oldBedChest)
        {
            var itemIndexes = oldBedChest.GetItemIndexes();
            for (int i = 0; i < itemIndexes.Count; ++i)
            {
                var itemIndex = itemIndexes[i];
                bedChest.SetItem(oldBedChest.ChestContent[itemIndex], itemIndex);
            }
            Destroy(oldBedChest.gameObject);
        }
    }

    /// <summary>
    /// Scans only the direct children of the bed for the names "WillStartPoint" and
    /// "BedChestStartPoint"; if either is missing, the previous transform stays in the field. An
    /// existing bed chest is moved onto the new chest point.
    /// </summary>
    private void UpdateBedSpawnPoints()
    {
        foreach (Transform child in bed.transform)
        {
            if (child.name == "WillStartPoint")
            {
                willStartPoint = child;
            }
            if (child.name == "BedChestStartPoint")
            {
                bedChestStartPoint = child;
                if (bedChest)
                {
                    bedChest.transform.position = bedChestStartPoint.transform.position;
                }
            }
        }
    }

    public void UpgradeCashMachineTo(int level)
    {
        if (cashAnimator)
            Destroy(cashAnimator.gameObject);
        cashAnimator = references.cashMachineSpawnPoint.AddChild(Resources.Load<GameObject>("Shop/CashMachine_Lvl" + level)).GetComponent<Animator>();
        // Puts the cash machine sprite above the cash table in depth order.
        cashAnimator.GetComponentInChildren<SpriteDepthOrderRender>().SetOver(references.cashTableOrderer);
    }

    public void UnlockSalesBoxIfAvailable()
    {
        if(references.salesBox)
        {
            references.salesBox.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Swaps in the layout for a new level while the old one still exists, so that sales box,
    /// chest, showcase and helper contents can be copied across. The old shop is then hidden and
    /// destroyed 0.2 seconds later. Navigation, door actions, visitor points, bed, bed chest and
    /// cash machine are then rebuilt for the new layout.
    /// </summary>
    public void UpgradeShopTo(int level)
    {
        GameObject oldShop = _shop;

        string path = "Shop/Shop_Lvl" + level;
        GameObject go = Resources.Load<GameObject>(path);

        if (go == null)
        {
            var dlcs = EvsaLin.Platforms.Platform.DLC.GetLoadedDLCs();
            foreach (var dlc in dlcs)
            {
                go = dlc.bundle.LoadAssetContaining<GameObject>(path);
                if (go)
                {
                    break;
                }
            }
        }

        _shop = Instantiate(go);
        ResetShopStats();
        Scene town = SceneManager.GetSceneByName("Town");
        SceneManager.MoveGameObjectToScene(_shop, town);
        shopLevel = level;

        ShopReferences oldReferences = references;
        references = _shop.GetComponent<ShopReferences>();

        // Transfer chests' contents.
        if (GameManager.Instance.currentGameSlot.townboardSaveInfo.GetSalesBoxLevel() > 0)
        {
            // The sales box is copied slot by slot only when its saved level is above zero;
            // otherwise the new layout's sales box is hidden.
            Chest oldSalesBox = oldReferences.salesBox;
            Chest newSalesBox = references.salesBox;
            for (int i = 0; i < oldSalesBox.ChestContent.Count; ++i)
            {
                newSalesBox.SetItem(oldSalesBox.ChestContent[i], i);
            }
        }
        else if (references.salesBox)
        {
            references.salesBox.gameObject.SetActive(false);
        }

        // Chests are paired by index; old chests beyond the new layout's chest count are not
        // copied.
        for (int i = 0; i < oldReferences.shopChests.Count; ++i)
        {
            Chest oldChestContent = oldReferences.shopChests[i];
            if (references.shopChests.Count > i)
            {
                Chest chest = references.shopChests[i];
                for (int j = 0; j < oldChestContent.ChestContent.Count; ++j)
                {
                    chest.SetItem(oldChestContent.ChestContent[j], j);
                }
            }
        }

        // Showcase items are taken out of every old slot first and then placed into the first free
        // slot of the new layout. Each slot's price is set to quantity times unit price, so 3
        // units at 40 give 120. Stacks left over when no slot is free are not placed.
        var showcaseItems = new List<ItemStack>();
        for (int showcaseIndex = 0; showcaseIndex < oldReferences.shopShowcases.Count; ++showcaseIndex)
        {
            Showcase showcase = oldReferences.shopShowcases[showcaseIndex];

            for (int itemIndex = 0; itemIndex < showcase.itemPositions.Count; ++itemIndex)
            {
                ShowcaseSlot slot = showcase.itemPositions[itemIndex];
                if (slot.itemStack)
                {
                    showcaseItems.Add(slot.RetrieveItem());
                }
            }
        }
        if (showcaseItems.Count > 0)
        {
            for (int itemIndex = 0; itemIndex < showcaseItems.Count; ++itemIndex)
            {
                var itemStack = showcaseItems[itemIndex];
                bool itemPositioned = false;
                for (int showcaseIndex = 0; showcaseIndex < references.shopShowcases.Count; ++showcaseIndex)
                {
                    Showcase showcase = references.shopShowcases[showcaseIndex];
                    for (int slotIndex = 0; slotIndex < showcase.itemPositions.Count; ++slotIndex)
                    {
                        var slot = showcase.itemPositions[slotIndex];
                        if (!slot.itemStack)
                        {
                            slot.SetItem(itemStack);
                            slot.SetPrice(itemStack.Quantity * itemStack.unitSellingPrice);
                            itemPositioned = true;
                            break;
                        }
                    }
                    if (itemPositioned)
                    {
                        break;
                    }
                }
            }
        }

        // Must run before the old shop is destroyed, because it reads the helper and helper chest
        // from oldReferences.
        CheckHelperInstance(oldReferences);

        oldShop.SetActive(false);
        Destroy(oldShop, 0.2f);

        villageEntranceDoor.SetActionable(references.shopEntranceDoor);
        // Listeners are cleared first so that the door does not keep calling OpenDoorFromOutside
        // on the destroyed layout's door.
        villageEntranceDoor.onExecuteAction.RemoveAllListeners();
        villageEntranceDoor.onExecuteAction.AddListener(references.shopEntranceDoor.OpenDoorFromOutside);

        GameSlot savedInfo = GameManager.Instance.currentGameSlot;

        if (references.salesBox)
        {
            references.salesBox.gameObject.SetActive(savedInfo.townboardSaveInfo.GetSalesBoxLevel() > 0);
        }
        RefreshItemPositions();

        shopStats["overcapacity"] += shopLevel >= Constants.GetIntArray("maxNumberOfVisitorsPerShop").Length - 1 ? Constants.GetIntArray("maxNumberOfVisitorsPerShop")[Constants.GetIntArray("maxNumberOfVisitorsPerShop").Length - 1] : Constants.GetIntArray("maxNumberOfVisitorsPerShop")[shopLevel];

        visitorGenerator.Init(references.shopExit);

        UpgradeBedTo(savedInfo.townboardSaveInfo.GetBedLevel());
        // The bed chest's contents are held before UpgradeBedChestTo replaces the chest, and are
        // then written back slot by slot.
        var bedChestItems = bedChest.ChestContent;
        UpgradeBedChestTo(savedInfo.townboardSaveInfo.GetBedChestLevel());
        for (int i = 0; i < bedChestItems.Count; ++i)
        {
            bedChest.SetItem(bedChestItems[i], i);
        }

        UpgradeCashMachineTo(savedInfo.townboardSaveInfo.GetCashMachineLevel());

        // At level 1, every decorative slot is filled with a pot, chosen by whether the slot is a
        // table place or any other place.
        if (level == 1)
        {
            var potSelfCarry = ItemDatabase.GetItemByName("MerchantTablePot");
            var potWall = ItemDatabase.GetItemByName("MerchantWallPot");
            for (int i = 0; i < references.shopDecorativeSlots.Count; ++i)
            {
                var slot = references.shopDecorativeSlots[i];
                if (slot.place == DecorativeItemMaster.DecorationPlace.Table)
                {
                    slot.SetDecorativeItem(potSelfCarry as DecorativeItemMaster);
                }
                else
                {
                    slot.SetDecorativeItem(potWall as DecorativeItemMaster);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the flat slot list from the current showcases and publishes it, the interest points
    /// and the sales box target as static fields on CommonVisitorMind. It must be called after
    /// references changes. The list itself is assigned, not copied, so later clears and refills are
    /// seen through the static field too.
    /// </summary>
    public void RefreshItemPositions()
    {
        this.itemPoints.Clear();
        for (int i = 0; i < references.shopShowcases.Count; ++i)
        {
            for (int j = 0; j < references.shopShowcases[i].itemPositions.Count; ++j)
            {
                this.itemPoints.Add(references.shopShowcases[i].itemPositions[j]);
            }
        }

        CommonVisitorMind._showcasePoints = this.itemPoints;
        CommonVisitorMind._interestingPoints = references.interestPoints;
        ChestVisitorSlot slot = new ChestVisitorSlot();
        slot.chest = references.salesBox;
        slot.target = references.salesBox.GetComponentInChildren<TargetPoint>();
        CommonVisitorMind._salesBoxPoint = slot;
    }


    /// <summary>
    /// Current layout level; LoadShopFromSave sets it from the save and UpgradeShopTo from its
    /// argument.
    /// </summary>
    public int                                  shopLevel;
    /// <summary>
    /// Flat list of every showcase slot, in showcase then slot order; saving and loading rely on
    /// this same order.
    /// </summary>
    public List<ShowcaseSlot>                   itemPoints;
    /// <summary>
    /// Timer started by OpenShop that calls ChangeTimeAndCloseShop when the day runs out; the close
    /// paths end it with Complete and PreventShopFromCloseAfterTime kills it.
    /// </summary>
    private DG.Tweening.Tween                   changeTimeAndCloseCall;

    /// <summary>
    /// Sets the singleton and subscribes to save and day-time events. The handler is called once
    /// right away, so canOpenShop matches the current time of day before any event arrives. A
    /// PoolManager is added when none is assigned.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        GameManager.Instance.OnSaveToDungeon += GameSlot_OnSaveToDungeon;

        IsShopClosed = true;
        _rescuedItemsParent = GameObject.Find("RescuedItems").transform;

        TimeManagerV2.Instance.OnDayTimeChange += TimeManagerV2_OnDayTimeChange;
        TimeManagerV2_OnDayTimeChange(TimeManagerV2.Instance.CurrrentDayTime);

        if(poolManager == null)
        {
            poolManager = gameObject.AddComponent<PoolManager>();
        }
    }

    private void Start()
    {
        HeroStatistics.Instance.ResetShopThisRunStatistics();
    }

    private void TimeManagerV2_OnDayTimeChange(DayTime obj)
    {
        canOpenShop = (obj == DayTime.Morning);
    }

    #region ShopManagerMethods
    /// <summary>
    /// When the object is destroyed while the shop is open, the timer, night fade and wheel
    /// animation are ended so they do not keep running without the shop.
    /// </summary>
    private void OnDestroy()
    {
        Instance = null;

        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnSaveToDungeon -= GameSlot_OnSaveToDungeon;
        }
        if (!IsShopClosed)
        {
            changeTimeAndCloseCall.Complete();
            CameraManager.Instance.nightFilter.StopFade();
            GUIManager.Instance.dayAfternoonPanel.StopWheelAnimation();
        }
    }

    /// <summary>
    /// Builds one save entry per chest slot, so indexes in the save match slot indexes.
    /// </summary>
    private ChestSaveInfo GetChestSaveInfo(Chest chest)
    {
        ChestSaveInfo chestInfo = new ChestSaveInfo();
        ItemSaveInfo itemInfo = null;
        itemInfo = null;
        for (int i = 0; i < chest.ChestContent.Count; i++)
        {
            itemInfo = new ItemSaveInfo(chest.ChestContent[i]);
            chestInfo.items.Add(itemInfo);
        }
        return chestInfo;
    }

    /// <summary>
    /// Restores items into the given chest at their saved indexes, skipping entries with no name or
    /// an unknown item; enchantments are applied again the same way as in LoadShopFromSave.
    /// </summary>
    private void SetChestFromSave(Chest chest, ChestSaveInfo save)
    {
        for (int i = 0; i < save.items.Count; i++)
        {
            if (!string.IsNullOrEmpty(save.items[i].name))
            {
                ItemMaster itemMaster = ItemDatabase.GetItemByName(save.items[i].name, save.items[i].plusLevel);
                if (itemMaster != null)
                {
                    ItemStack itemStack = ItemStack.Create(itemMaster, save.items[i].quantity);

                    if (save.items[i].enchantmentLevel > 0)
                    {
                        Equipment eq = itemStack.GetComponent<Equipment>();

                        EnchantmentRecipe enchRecipe;
                        if (save.items[i].enchantmentType == (int)EnchantmentType.EFFECT)
                        {
                            enchRecipe = RecipeManager.Instance.GetEnchantmentRecipeToItemAndEffect(itemMaster.name, save.items[i].enchantmentEffectName, itemMaster.plusLevel);
                        }
                        else
                        {
                            enchRecipe = RecipeManager.Instance.GetEnchantment(itemMaster.name, 0, itemMaster.plusLevel);
                        }

                        for (int j = 0; j < save.items[i].enchantmentLevel; ++j)
                        {
                            eq.EnchantWith(enchRecipe);
                        }
                    }

                    chest.SetItem(itemStack, i);
                }
            }
        }
    }

    /// <summary>
    /// Writes the live shop state into the slot: shop chests, sales box, helper chest, bed chest,
    /// every showcase slot and every decorative slot. Lists are cleared first, so each call
    /// replaces the previous data and does not append to it.
    /// </summary>
    public void GameSlot_OnSaveToDungeon(GameSlot gameSlot)
    {
        Debug.LogFormat("ShopManager.GameSlot_OnSaveToDungeon");

        // Shop Chests.
        ItemSaveInfo itemSaveInfo = null;
        Chest chest = null;
        gameSlot.shopSaveInfo.shopChests.Clear();
        for (int i = 0; i < references.shopChests.Count; i++)
        {
            chest = references.shopChests[i];
            gameSlot.shopSaveInfo.shopChests.Add(new ChestSaveInfo(chest));
        }
        chest = references.salesBox;
        if (chest)
        {
            gameSlot.shopSaveInfo.salesBox = new ChestSaveInfo(chest);
        }

        chest = references.shopHelperChest;
        Debug.LogFormat("  HelperChest {0}, HelperSoldItems {1}", chest == null ? "(NULL)" : "Exists", gameSlot.shopSaveInfo.helperSoldItems);

        // The helper chest is saved only while helperSoldItems is false and at least one slot
        // holds a stack. helperSoldItems is then set to true, so later saves keep the first helper
        // chest snapshot.
        if (chest && !gameSlot.shopSaveInfo.helperSoldItems)
        {
            var chestContent = chest.ChestContent;
            if (chestContent.Find(x => x != null))
            {
                gameSlot.shopSaveInfo.helperChest = new ChestSaveInfo(chest);
                Debug.LogFormat("  Items in HelperChest:\n{0}", string.Join("\n", gameSlot.shopSaveInfo.helperChest.items.ConvertAll(x => string.Format("{0,-20}({1})", x.name, x.quantity)).ToArray()));
                if (chestContent.Count > 0)
                {
                    Debug.LogFormat("  Setting helperSoldItems to true");
                    gameSlot.shopSaveInfo.helperSoldItems = true;
                }
            }
        }
        chest = bedChest;
        if (chest)
        {
            gameSlot.shopSaveInfo.bedChest = new ChestSaveInfo(chest);
        }

        // Shop Showcases.
        gameSlot.shopSaveInfo.shopShowcases.Clear();
        // An entry is written for every slot, filled or not, so the flat index lines up with
        // showcaseItemCounter in LoadShopFromSave.
        for (int i = 0; i < this.itemPoints.Count; i++)
        {
            ShowcaseSlot slot = this.itemPoints[i];
            itemSaveInfo = new ItemSaveInfo(slot.itemStack);
            gameSlot.shopSaveInfo.shopShowcases.Add(itemSaveInfo);
        }

        gameSlot.shopSaveInfo.shopDecorativeItems.Clear();
        for (int i = 0; i < references.shopDecorativeSlots.Count; i++)
        {
            if (references.shopDecorativeSlots[i] && references.shopDecorativeSlots[i].decorativeMaster != null)
            {
                gameSlot.shopSaveInfo.shopDecorativeItems.Add(references.shopDecorativeSlots[i].decorativeMaster.name);
            }
            else
            {
                // A null entry keeps the position of an empty decorative slot, so loading can
                // match names to slots by index.
                gameSlot.shopSaveInfo.shopDecorativeItems.Add(null);
            }
        }
    }

    /// <summary>
    /// Entry point after the scene loads. It needs currentGameSlot set, and everything that uses
    /// _shop, the bounding boxes or _polynav relies on it having run. OnShopInited fires last,
    /// after rescued items have been recovered and saved.
    /// </summary>
    public void Init()
    {
        shopStats = new ShopStats();
        ResetShopStats();
        GameSlot savedInfo = GameManager.Instance.currentGameSlot;
        LoadShopFromSave(savedInfo);

        transform.position = _shop.transform.position;

        _townBB2D = new BoundingBox2D(environment.transform.Find("VillageOutdoors"));
        _dungeonEntranceBB2D = new BoundingBox2D(dungeonEntranceBounds);
        _shopBB2D = new BoundingBox2D(_shop.transform);

        _polynav = PolyNav2D.current;
        // The navigation map is only rebuilt by the explicit GenerateMap calls in
        // PlacePolynavInBB.
        _polynav.generateOnUpdate = false;
        _polynav.regenerateFlag = false;
        _polynav.transform.position = Vector3.zero;

        villageEntranceDoor.SetActionable(references.shopEntranceDoor);
        villageEntranceDoor.onExecuteAction.AddListener(references.shopEntranceDoor.OpenDoorFromOutside);

        RecoverRescuedItems();
        IsShopInited = true;
        if (OnShopInited != null)
        {
            OnShopInited();
        }
    }

    /// <summary>
    /// Sets the default modifiers; "luxury" starts at 0.2 and most multipliers start at 1. It is
    /// called again on every load and upgrade, which wipes any modifiers applied in between.
    /// </summary>
    private void ResetShopStats()
    {
        shopStats["fasterWalkers"] = 1;
        shopStats["generousCustomers"] = 1;
        shopStats["repelThieves"] = 0;
        shopStats["luxury"] = 0.2f;
        shopStats["longerDays"] = 1;
        shopStats["patientCustomers"] = 1;
        shopStats["overcapacity"] = 0;
        shopStats["delay"] = 0;
        shopStats["hagglersReducedItems"] = 0;
    }

    [Serializable]
    public class ItemQuantity
    {
        public string name;
        public int quantity;
    }
    public List<ItemQuantity> listItems;

    /// <summary>
    /// Editor helper: creates stacks from listItems under the rescued-items parent and runs the
    /// normal recovery, which also saves the slot.
    /// </summary>
    [ContextMenu("PrepareTestList")]
    public void PrepareTestList()
    {
        foreach (ItemQuantity item in listItems)
        {
            var itemStack = ItemStack.Create(ItemDatabase.GetItemByName(item.name), item.quantity);
            itemStack.transform.SetParent(_rescuedItemsParent.transform);
        }

        RecoverRescuedItems();
    }

    /// <summary>
    /// Moves every ItemStack under the rescued-items parent into the shop chests, trying each chest
    /// in order. Null or empty stacks are destroyed. When no chest accepts a stack, it is dropped
    /// 30 units below the first chest. If anything was found, the shop is written to the slot and
    /// the slot is serialized.
    /// </summary>
    private void RecoverRescuedItems()
    {
        List<ItemStack> rescuedItems = new List<ItemStack>(_rescuedItemsParent.GetComponentsInChildren<ItemStack>());
        var recoveredAnyItem = rescuedItems.Count > 0;
        while (rescuedItems.Count > 0)
        {
            ItemStack item = rescuedItems[0];
            if (item == null || item.Quantity == 0)
            {
                rescuedItems.RemoveAt(0);
                if (item != null)
                {
                    Destroy(item.gameObject);
                }
                continue;
            }
            bool moved = false;
            int i = 0;
            while (!moved)
            {
                if (i >= references.shopChests.Count)
                {
                    item.SetParent(null, false);
                    item.transform.position = references.shopChests[0].transform.position - Vector3.up * 30;
                    item.Drop(references.shopChests[0].transform.position -  Vector3.up * 30, 20);
                    moved = true;
                    rescuedItems.RemoveAt(0);
                    continue;
                }

                // Entries leave the list only once they are placed or dropped, so the outer loop
                // always works on index 0.
                moved = references.shopChests[i].TryAddItem(item, 0);
                if (moved)
                {
                    if (item.Quantity <= 0)
                    {
                        Destroy(item.gameObject);
                    }
                    rescuedItems.RemoveAt(0);
                }
                ++i;
            }
        }
        if (recoveredAnyItem)
        {
            GameSlot_OnSaveToDungeon(GameManager.Instance.currentGameSlot);
            GameManager.Instance.SerializeGameSlot();
        }
    }

    #region SpeedMethods
    /// <summary>
    /// The parameter shadows the field of the same name; only the passed value decides whether the
    /// speed effect is added or removed.
    /// </summary>
    public void OnWillInShopChanged(bool _isWillInShop)
    {
        if(_isWillInShop)
        {
            ApplySpeedFactor();
        }
        else
        {
            UnapplySpeedFactor();
        }
    }

    /// <summary>
    /// Static, so a single speed effect under the hero is shared across ShopManager instances;
    /// Restart reuses it instead of creating a second one.
    /// </summary>
    private static SpeedEffect shopSpeedEffect;
    public void ApplySpeedFactor()
    {
        if (shopSpeedEffect != null)
        {
            shopSpeedEffect.Restart();
        }
        else
        {
            GameObject go = new GameObject("shopSpeedEffect");
            shopSpeedEffect = go.AddComponent<SpeedEffect>();
            shopSpeedEffect.hasTimer = false;
            shopSpeedEffect.multiplier = Constants.GetFloat("willShopModeSpeedFactor");
            shopSpeedEffect.transform.SetParent(HeroMerchant.Instance.transform);
            shopSpeedEffect.Init();
        }
    }

    public void UnapplySpeedFactor()
    {
        if (shopSpeedEffect != null)
        {
            shopSpeedEffect.Destroy();
            shopSpeedEffect = null;
        }
    }
    #endregion


    /// <summary>
    /// Plays the bed wake-up, locks the hero's movement, input and panel changes, and gives bed
    /// benefits. Control is only handed back by OnAnimationFinished, which UpgradeBedTo registers
    /// on the exit of "Bed_WakeUp".
    /// </summary>
    public void PlayWillBedAnimation()
    {
        bedAnimator.SetTrigger("WakeUp");
        HeroMerchantController controller = HeroMerchant.Instance.heroMerchantController;

        controller.SetFlyingLayer();
        controller.ForbidMovement();
        controller.DisableMoveInput();
        GUIManager.Instance.PreventPanelChange();
        controller.stopActionableFromAnimatic = true;

        GiveWillBedBenefits(GameManager.Instance.currentGameSlot.townboardSaveInfo.GetBedLevel());
    }

    /// <summary>
    /// Applies the bed bonuses for a level. Absorption is "bedAbsorptionPerLevel"[bedLevel] times a
    /// factor that is 1 by default and comes from constants at game-plus level 1 or 2: for example,
    /// 0.1 times 2 gives 0.2. A positive shield entry sets the shield; otherwise an existing shield
    /// is zeroed only when an ArmorAmuletEffect is registered.
    /// </summary>
    public static void GiveWillBedBenefits(int bedLevel)
    {
        float ngpFactor = 1;
        var ngpLevel = GameManager.Instance.GetCurrentGamePlusLevel();
        if(ngpLevel == 1)
        {
            ngpFactor = Constants.GetInt("ngpArmorsHealthFactor");
        }
        if (ngpLevel == 2)
        {
            ngpFactor = Constants.GetInt("ngpPostDLCArmorsHealthFactor");
        }
        float absorptionValue = Constants.GetFloatArray("bedAbsorptionPerLevel")[bedLevel] * ngpFactor;
        int shieldPoints = Constants.GetIntArray("bedShieldsPerLevel")[bedLevel];
        var heroMechantStats = HeroMerchant.Instance.heroMerchantStats;

        if (absorptionValue > 0)
        {
            HeroMerchant.Instance.SetAbsorption(absorptionValue);
        }

        if (shieldPoints > 0)
        {
            heroMechantStats.shield.Value = shieldPoints;
        }
        else if(MoonlighterEffectRegistry.GetEffect<ArmorAmuletEffect>() != null && heroMechantStats.shield.Value > 0)
        {
            heroMechantStats.shield.Value = 0;
        }
    }

    /// <summary>
    /// Gives control back after the wake-up: moves the hero to the bed's start point and refreshes
    /// the helper. The hero's depth sorter is run by hand so its order matches the new position
    /// straight away. Panels, pause and the HUD are unlocked after OnWillWakeAnimationEnded fires.
    /// </summary>
    private void OnAnimationFinished()
    {
        HeroMerchantController controller = HeroMerchant.Instance.heroMerchantController;
        controller.SetDefaultLayer();
        controller.TeleportTo(willStartPoint.position);
        controller.EnableHeroMerchantArt(false);
        controller.stopActionableFromAnimatic = false;

        CheckHelperInstance();
        SpriteDepthOrderRender sDOR = controller.heroMerchantArt.GetComponentInChildren<SpriteDepthOrderRender>();
        if (sDOR)
        {
            sDOR.Start();
            sDOR.Update();
        }

        controller.EnableMoveInput();
        controller.AllowMovement();
        controller.SetDirection(HeroMerchantController.Direction.Front);
        ApplySpeedFactor();

        if (OnWillWakeAnimationEnded != null)
        {
            OnWillWakeAnimationEnded();
        }

        GUIManager.Instance.canOpenPause = true;
        GUIManager.Instance.AllowPanelChange();
        HUDManager.Instance.ShowAll(false);
    }

    public void PlayCashRegisterAnimation()
    {
        if (cashAnimator)
        {
            cashAnimator.SetTrigger("Charge");
            HeroMerchant.Instance.heroMerchantController.VibrateForTime(
                Constants.GetFloat("cashRegisterSaleVibrationIntensity"),
                Constants.GetFloat("cashRegisterSaleVibrationDuration")
                );
        }
    }


    /// <summary>
    /// Counts occupied showcase slots, not units, so one slot holding a stack of 5 counts as 1.
    /// </summary>
    public int GetRemainingNumberOfItemsToSell()
    {
        int remaingItems = 0;
        for (short i = 0; i < ShopManager.Instance.itemPoints.Count; i++)
        {
            if (ShopManager.Instance.itemPoints[i].itemStack)
                remaingItems++;
        }

        return remaingItems;
    }

    /// <summary>
    /// Marks the hero as in the shop, recentres and resizes the navigation area to the shop bounds,
    /// disables the slime pet, and resets the helper under its start point.
    /// </summary>
    public void PlacePolynavInShop()
    {
        isWillInShop = true;
        _polynav.transform.position = _shopBB2D.Center;
        PlacePolynavInBB(_shopBB2D);
        SlimePet slime = FindObjectOfType<SlimePet>();
        if (slime)
        {
            slime.enabled = false;
        }
        if (references.shopHelperStartPoint)
        {
            references.shopHelperStartPoint.gameObject.SetActive(true);
            if(references.shopHelperStartPoint.childCount > 0)
                references.shopHelperStartPoint.GetChild(0).Reset();
        }
    }

    public void PlacePolynavInTown()
    {
        isWillInShop = false;
        _polynav.transform.position = _townBB2D.Center;
        PlacePolynavInBB(_townBB2D);
        SlimePet slime = FindObjectOfType<SlimePet>();
        if (slime)
        {
            slime.enabled = true;
        }
        if (references.shopHelperStartPoint)
        {
            references.shopHelperStartPoint.gameObject.SetActive(false);
        }
    }

    public void PlacePolynavInDungeonEntrance()
    {
        isWillInShop = false;
        _polynav.transform.position = _dungeonEntranceBB2D.Center;
        PlacePolynavInBB(_dungeonEntranceBB2D);
    }

    /// <summary>
    /// The navigation mesh is rebuilt by sizing the master collider to the box and calling
    /// GenerateMap; the callers move the object to the box centre first.
    /// </summary>
    private void PlacePolynavInBB(BoundingBox2D bb)
    {
        (_polynav.masterCollider as BoxCollider2D).size = bb.Size;
        _polynav.GenerateMap(true);
    }

    /// <summary>
    /// Ends the day with a results panel. It does nothing unless canOpenShop is true. It stops
    /// spawning, sells the sales box, and closes at once if no one is buying and no thief is busy.
    /// Otherwise it tells every visitor to leave and waits for VisitorGenerator_OnVisitorLeft to
    /// report an empty shop.
    /// </summary>
    public void CloseShop()
    {
        if (!canOpenShop)
            return;

        PlaylistManager.Instance.StartCloseShopTrack(1f);

        changeTimeAndCloseCall.Complete();
        visitorGenerator.DisableSpawn();
        IsShopWaitingForResult = true;
        IsShopClosed = true;
        GUIManager.Instance.dayAfternoonPanel.Hide();
        CameraManager.Instance.nightFilter.PauseFade();
        SellAllSaleBoxItems();
        if (OnShopClose != null)
        {
            OnShopClose();
        }
        ItemPriceManager.Instance.RegisterEndOfRun();

        if (!VisitorMind.IsAnyoneBuying() && !ThiefVisitorMind.IsAnyoneBusy())
        {
            ShowShopResultsAndClose();
        }
        else
        {
            IsWaitingToCloseShop = true;
            visitorGenerator.generatedVisitors.ForEach(x => x.SendAgentMessage<CloseShopMessage>());
            VisitorGenerator.OnVisitorLeft += VisitorGenerator_OnVisitorLeft;
        }
    }

    /// <summary>
    /// Unsubscribes itself once the shop is empty, so the results are shown once per close.
    /// </summary>
    private void VisitorGenerator_OnVisitorLeft(Agent obj)
    {
        if (visitorGenerator.VisitorsInShop <= 0)
        {
            ShowShopResultsAndClose();
            VisitorGenerator.OnVisitorLeft -= VisitorGenerator_OnVisitorLeft;
            IsWaitingToCloseShop = false;
        }
    }

    /// <summary>
    /// Called when the results panel is dismissed; it clears the waiting flag and refreshes the
    /// helper.
    /// </summary>
    public void OnClosedResultPanel()
    {
        IsShopWaitingForResult = false;
        CheckHelperInstance();
    }

    /// <summary>
    /// Sets canOpenShop to false, so neither close method can run again until the day-time handler
    /// turns it back on for a morning. The helper is destroyed 0.2 seconds later. Visitors not
    /// waiting at the cash register are told to leave, and the fade runs with the results panel.
    /// </summary>
    private void ShowShopResultsAndClose()
    {
        canOpenShop = false;
        ShopHelperMind shopHelper = references.GetComponentInChildren<ShopHelperMind>(true);
        if (shopHelper)
        {
            Destroy(shopHelper.gameObject, 0.2f);
        }

        for (int i = 0; i < visitorGenerator.generatedVisitors.Count; ++i)
        {
            Visitor visitor = visitorGenerator.generatedVisitors[i] as Visitor;
            if (visitor && !visitorsInQueue.Contains(visitor))
            {
                visitor.SendAgentMessage<CloseShopMessage>();
            }
        }
        FadeToNightAndCloseShopDefinitely(true);
        ShopHelper shopHelperAgent = FindObjectOfType<ShopHelper>();
        if (shopHelperAgent)
        {
            if (shopHelperAgent.AgentSystem() == null)
            {
                shopHelperAgent.Init(FindObjectOfType<AgentSystem>(), null); // HACK: Lazy initialize them
            }
            shopHelperAgent.SendAgentMessage(new CloseShopMessage());
        }

        GiveWillBedBenefits(GameManager.Instance.currentGameSlot.townboardSaveInfo.GetBedLevel());
    }

    /// <summary>
    /// Killing the tween, unlike completing it, ends the timed close for this day without any
    /// further step.
    /// </summary>
    public void PreventShopFromCloseAfterTime()
    {
        changeTimeAndCloseCall.Kill();
    }

    /// <summary>
    /// Closes without a results panel. Unlike CloseShop, it sets canOpenShop to false at once, does
    /// not set IsShopWaitingForResult or register the end of run, checks only for buyers before
    /// fading, and sells the sales box after the helper has been messaged.
    /// </summary>
    public void CloseShopWithoutResultsPanel()
    {
        if (!canOpenShop)
            return;

        canOpenShop = false;
        PlaylistManager.Instance.StartCloseShopTrack(1f);

        changeTimeAndCloseCall.Complete();
        visitorGenerator.DisableSpawn();
        IsShopClosed = true;
        GUIManager.Instance.dayAfternoonPanel.Hide();
        CameraManager.Instance.nightFilter.PauseFade();
        if (OnShopClose != null)
        {
            OnShopClose();
        }
        if (!VisitorMind.IsAnyoneBuying())
        {
            for (int i = 0; i < visitorGenerator.generatedVisitors.Count; ++i)
            {
                Visitor visitor = visitorGenerator.generatedVisitors[i] as Visitor;
                if (visitor && !visitorsInQueue.Contains(visitor))
                {
                    visitor.SendAgentMessage<CloseShopMessage>();
                }
            }
            FadeToNightAndCloseShopDefinitely();
        }
        else
        {
            visitorGenerator.generatedVisitors.ForEach(x => x.SendAgentMessage<CloseShopMessage>());
        }

        ShopHelper shopHelperAgent = FindObjectOfType<ShopHelper>();
        if (shopHelperAgent)
        {
            if (shopHelperAgent.AgentSystem() == null)
            {
                shopHelperAgent.Init(FindObjectOfType<AgentSystem>(), null); // HACK: Lazy initialize them
            }
            shopHelperAgent.SendAgentMessage(new CloseShopMessage());
        }

        SellAllSaleBoxItems();

        GiveWillBedBenefits(GameManager.Instance.currentGameSlot.townboardSaveInfo.GetBedLevel());
    }

    /// <summary>
    /// Runs the final close. It stops listening for day changes, unloads enemy bundles and starts a
    /// full fade. The first callback switches the time to afternoon, destroys all generated
    /// visitors and saves the slot. The second either opens the results panel or gives movement
    /// back.
    /// </summary>
    private void FadeToNightAndCloseShopDefinitely(bool showShopResultPanel = false)
    {
        TimeManagerV2.Instance.OnDayTimeChange -= OnOpenedShopDayChanged;
        EnemiesPrefabRegister.UnloadBundles(true);
        CameraManager.Instance.nightFilter.StopFade();
        GUIManager.Instance.FadeBoth(() =>
        {
            ChangeTimeAndCloseShop();
            GUIManager.Instance.dayAfternoonPanel.StopWheelAnimation();
            for (int i = 0; i < visitorGenerator.generatedVisitors.Count; ++i)
            {
                Destroy(visitorGenerator.generatedVisitors[i].gameObject);
            }
            GameManager.Instance.SaveSlotOnGoToDungeon(true);
        },
        () =>
        {
            if (showShopResultPanel)
            {
                GUIManager.Instance.GoToShopResultsPanel();
            }
            else
            {
                HeroMerchant.Instance.heroMerchantController.AllowMovement();
                HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
            }
        }
        );
    }

    /// <summary>
    /// Sells every occupied sales-box slot at a reduced price and adds the total to the hero's
    /// gold. The unit price is the popularity price times (1 minus
    /// "salesboxPricePercentPerLevel"[sales box level]), truncated and never below 1. For example,
    /// 100 at a 0.3 cut gives 70, and 4 units give 280. The list is a copy, so clearing chest slots
    /// during the loop does not disturb it.
    /// </summary>
    public void SellAllSaleBoxItems()
    {
        int price = 0;
        List<ItemStack> goods = new List<ItemStack>(references.salesBox.ChestContent);
        goods.RemoveAll(x => !x);
        if(goods != null)
            for (int i = 0; i < goods.Count; ++i)
            {
                ItemStack itemStack = goods[i];
                var itemPrice = Mathf.Max(1, (int)(ItemPriceManager.Instance.GetCorrectPriceWithPopularity(itemStack.master) * (1f - Constants.GetFloatArray("salesboxPricePercentPerLevel")[GameManager.Instance.currentGameSlot.townboardSaveInfo.GetSalesBoxLevel()])));
                if(itemPrice > 0)
                    {
                        price += itemPrice * itemStack.Quantity;
                        references.salesBox.SetItem(null, references.salesBox.ChestContent.IndexOf(itemStack));
                    }
                itemStack.Hide();
            }
        HeroStatistics.Instance.RegisterSalesBoxSell(goods.ConvertAll(x => x.master), price);
        if (price > 0)
            HeroMerchant.Instance.addGold(price);

        goods.ForEach(x => Destroy(x));
    }

    /// <summary>
    /// Closes the door only if it is open, then moves the day to the afternoon.
    /// </summary>
    private void ChangeTimeAndCloseShop()
    {
        changeTimeAndCloseCall.Complete();
        if (IsShopOpen())
        {
            references.shopEntranceDoor.CloseShop();
        }
        TimeManagerV2.Instance.ChangeToAfternoon();
    }

    /// <summary>
    /// Starts a shop day when canOpenShop allows it. The length is "timePerShopLvl"[level], with
    /// the level clamped to the last entry, times 60 and times the "longerDays" stat. For example,
    /// an entry of 8 with longerDays 1.25 gives a 600-second tween before ChangeTimeAndCloseShop
    /// runs. The night fade and wheel animation use the same length.
    /// </summary>
    public void OpenShop()
    {
        if (!canOpenShop)
            return;

        int lvl = GameManager.Instance.currentGameSlot.townboardSaveInfo.GetShopLevel();
        float[] times = Constants.GetFloatArray("timePerShopLvl");
        float remainingTime = lvl < times.Length ? times[lvl] : times[times.Length - 1];
        remainingTime *= 60;
        remainingTime *= shopStats["longerDays"];

        changeTimeAndCloseCall = DG.Tweening.DOVirtual.DelayedCall(remainingTime, ChangeTimeAndCloseShop);
        CameraManager.Instance.nightFilter.SetFade(1f, remainingTime).SetUpdate(false);

        GUIManager.Instance.dayAfternoonPanel.StartWheelAnimation(remainingTime);
        TimeManagerV2.Instance.OnDayTimeChange += OnOpenedShopDayChanged;
        questVisitorsInQueue = new Queue<Agent>();
        questVisitorsInQueue.Clear();
        if (references && references.shopQuest)
        {
            references.shopQuest.InUse = false;
        }
        visitorGenerator.EnableSpawn(lvl);
        IsShopClosed = false;
        PlaylistManager.Instance.StartOpenShopTrack(1f);
        if (OnShopOpen != null)
        {
            OnShopOpen();
        }
    }

    /// <summary>
    /// Subscribed by OpenShop and removed in FadeToNightAndCloseShopDefinitely. It finishes the
    /// close on a day change only when the cash queue is empty, the shop is marked closed, and no
    /// buyer or thief is still busy.
    /// </summary>
    private void OnOpenedShopDayChanged(DayTime time)
    {
        if (visitorsInQueue.Count == 0 && IsShopClosed && !VisitorMind.IsAnyoneBuying() && !ThiefVisitorMind.IsAnyoneBusy())
        {
            FadeToNightAndCloseShopDefinitely();
        }
    }

    /// <summary>
    /// Reports whether the entrance door is open, which is separate from the IsShopClosed flag.
    /// </summary>
    public bool IsShopOpen()
    {
        return references.shopEntranceDoor.opened;
    }

    public bool IsThereAnyVisitorInTheShop()
    {
        return visitorGenerator.generatedVisitors.Count > 0;
    }

    /// <summary>
    /// Returns the position the visitor takes, which is the queue length before it joins: the first
    /// visitor gets 0.
    /// </summary>
    public int WaitInCashQueue(Agent visitor)
    {
        int retCode = visitorsInQueue.Count;
        visitorsInQueue.Enqueue(visitor);

        Debug.Log("CashQueue request: " + retCode + " with " + visitorsInQueue.Count);

        return retCode;
    }

    /// <summary>
    /// Positions beyond the number of queue points share the last point, so a long line bunches up
    /// there.
    /// </summary>
    public TargetPoint GetTargetPointByQueuePosition(int i)
    {
        if (i < references.queuePoints.Count)
        {
            return references.queuePoints[i];
        }
        else
        {
            return references.queuePoints.Last();
        }
    }

    /// <summary>
    /// Tells each queued agent from advanceFromIndex onward its current index. If the line is
    /// empty, the shop is closed and no one is buying, the final close also starts here.
    /// </summary>
    public void UpdateQueue(int advanceFromIndex = 0)
    {
        Debug.Log("Update queue with count " + visitorsInQueue.Count);
        Agent agent;
        Agent[] queuedAgents = visitorsInQueue.ToArray();
        for (int i = advanceFromIndex; i < queuedAgents.Length; ++i)
        {
            agent = queuedAgents[i];
            agent.SendAgentMessage(new AdvanceInQueueMessage(i));
        }

        if (visitorsInQueue.Count == 0 && IsShopClosed && !VisitorMind.IsAnyoneBuying())
        {
            FadeToNightAndCloseShopDefinitely();
        }
    }

    /// <summary>
    /// Removes the agent at the given index and renumbers the ones behind it: with [A, B, C] and
    /// index 1, the queue becomes [A, C] and C is told position 1.
    /// </summary>
    public void LeaveQueue(int index)
    {
        List<Agent> queuedAgents = new List<Agent>(visitorsInQueue.ToArray());
        queuedAgents.RemoveAt(index);
        visitorsInQueue = new Queue<Agent>(queuedAgents);

        Instance.UpdateQueue(index);
    }

    public int WaitInQuestQueue(Agent visitor)
    {
        int retCode = questVisitorsInQueue.Count;
        questVisitorsInQueue.Enqueue(visitor);

        Debug.Log("QuestQueue request: " + retCode + " with " + questVisitorsInQueue.Count);

        return retCode;
    }

    /// <summary>
    /// Same clamping to the last point as GetTargetPointByQueuePosition, for the quest line.
    /// </summary>
    public TargetPoint GetTargetPointByQuestQueuePosition(int i)
    {
        if (i < references.queueQuestPoints.Count)
        {
            return references.queueQuestPoints[i];
        }
        else
        {
            return references.queueQuestPoints.Last();
        }
    }

    public void UpdateQuestQueue(int advanceFromIndex = 0)
    {
        Agent agent;
        Agent[] queuedAgents = questVisitorsInQueue.ToArray();
        for (int i = advanceFromIndex; i < queuedAgents.Length; ++i)
        {
            agent = queuedAgents[i];
            agent.SendAgentMessage(new AdvanceInQueueMessage(i));
        }
    }

    /// <summary>
    /// Works like LeaveQueue, but on the quest line and without the closing check.
    /// </summary>
    public void LeaveQuestQueue(int index)
    {
        List<Agent> queuedAgents = new List<Agent>(questVisitorsInQueue.ToArray());
        queuedAgents.RemoveAt(index);
        questVisitorsInQueue = new Queue<Agent>(queuedAgents);

        UpdateQuestQueue(index);
    }

    /// <summary>
    /// Draws a grey diagonal across each renderer's bounds in the shop and a red outline of the
    /// shop bounding box.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        var renderers = _shop.GetComponentsInChildren<Renderer>(true);
        foreach (var renderer in renderers)
        {
            Gizmos.color = Color.grey;
            Bounds bounds = renderer.bounds;
            Gizmos.DrawLine(bounds.min, renderer.bounds.max);
        }

        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(_shopBB2D.Center, _shopBB2D.Size);
    }
    #endregion

    #region ChestManipulationMethods

    /// <summary>
    /// Appends matches from every shop chest and the bed chest to result and returns the summed
    /// counts. A null item returns -1, so callers can tell it apart from zero found.
    /// </summary>
    public int GetChestItemsNonAlloc(ItemMaster searchItem, List<ItemStack> result)
    {
        if (searchItem == null) return -1;
        int totalSize = 0;
        for (int i = 0; i < references.shopChests.Count; ++i)
        {
            Chest chest = references.shopChests[i];
            totalSize += chest.GetItemsNonAlloc(searchItem, result);
        }
        totalSize += bedChest.GetItemsNonAlloc(searchItem, result);
        return totalSize;

    }

    public int GetChestItemCount(ItemMaster searchItem)
    {
        if (searchItem == null) return 0;
        int totalSize = 0;
        for (int i = 0; i < references.shopChests.Count; ++i)
        {
            Chest chest = references.shopChests[i];
            totalSize += chest.GetItemCount(searchItem);
        }
        totalSize += bedChest.GetItemCount(searchItem);
        return totalSize;
    }

    /// <summary>
    /// Checks the total first, so nothing is removed unless the chests hold the full quantity.
    /// </summary>
    public bool TryRemoveChestItem(ItemMaster item, int quantity = 1)
    {
        if (GetChestItemCount(item) >= quantity)
        {
            RemoveItemFromChests(item, quantity);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Removes from the shop chests in order, then from the bed chest, and returns how many were
    /// removed. A negative quantity keeps the loop going through every chest, because subtracting
    /// removed counts only makes it more negative: -1 after removing 3 becomes -4.
    /// </summary>
    public int RemoveItemFromChests(ItemMaster item, int quantity = 1)
    {
        int deletedItems = 0;
        int removed;
        for (int i = 0; i < references.shopChests.Count && (quantity > 0 || quantity <= -1); i++)
        {
            Chest chest = references.shopChests[i];
            removed = chest.RemoveItem(item, quantity);
            quantity -= removed;
            deletedItems += removed;
        }
        removed = bedChest.RemoveItem(item, quantity);
        quantity -= removed;
        deletedItems += removed;
        return deletedItems;
    }

    private List<ItemStack> GetAllChestItemsOfType(params HeroMerchantInventory.EquipmentSlot[] types)
    {
        List<ItemStack> list = new List<ItemStack>();
        if (!references)
        {
            return list;
        }
        for (int i = 0; i < references.shopChests.Count; i++)
        {
            Chest chest = references.shopChests[i];
            list.AddRange(chest.GetAllItemsOfType(types));
        }
        list.AddRange(bedChest.GetAllItemsOfType(types));
        return list;
    }

    private List<ItemStack> GetChestItems()
    {
        List<ItemStack> list = new List<ItemStack>();
        if (!references)
        {
            return list;
        }
        for (int i = 0; i < references.shopChests.Count; i++)
        {
            Chest chest = references.shopChests[i];
            list.AddRange(chest.GetAllItems());
        }
        list.AddRange(bedChest.GetAllItems());
        return list;
    }

    /// <summary>
    /// Counts an item wherever the player owns it. It reads the live chests when a ShopManager
    /// exists and the saved bed and shop chests when none does, and always adds the mimic
    /// familiar's chest, bag and equipment.
    /// </summary>
    public static int GetItemCountFromSave(ItemMaster searchItem)
    {
        GameSlot gameSlot = GameManager.Instance.currentGameSlot;
        int quantity = 0;
        if (Instance)
        {
            quantity += Instance.GetChestItemCount(searchItem);
        }
        else
        {
            quantity += GetItemCountFromChestSave(searchItem, gameSlot.shopSaveInfo.bedChest);
            for (int i = 0; i < gameSlot.shopSaveInfo.shopChests.Count; i++)
            {
                quantity += GetItemCountFromChestSave(searchItem, gameSlot.shopSaveInfo.shopChests[i]);
            }
        }
        quantity += GetItemCountFromMimicFamiliar(searchItem);
        quantity += HeroMerchant.Instance.heroMerchantInventory.GetBagItemCount(searchItem);
        quantity += HeroMerchant.Instance.heroMerchantInventory.GetEquippmentItemCount(searchItem);
        return quantity;
    }

    /// <summary>
    /// Reads the live mimic chest when the familiar exists, otherwise its saved chest.
    /// </summary>
    public static int GetItemCountFromMimicFamiliar(ItemMaster master)
    {
        int mimicQuantity = 0;
        FamiliarBase mimic = FamiliarsManager.GetFamiliarOfType(FamiliarBase.Familiars.WOOD_MIMIC);
        if(mimic != null)
        {
            mimicQuantity += (mimic as WoodMimicFamiliar).chest.GetItemCount(master);
        }
        else
        {
            mimicQuantity += GetItemCountFromChestSave(master, GameManager.Instance.currentGameSlot.mimicFamiliarChest);
        }
        return mimicQuantity;
    }

    public static int RemoveItemFromMimicFamiliarChest(ItemMaster item, int quantity = -1)
    {
        int deletedItems = 0;
        FamiliarBase mimic = FamiliarsManager.GetFamiliarOfType(FamiliarBase.Familiars.WOOD_MIMIC);
        if (mimic != null)
        {
            deletedItems += (mimic as WoodMimicFamiliar).chest.RemoveItem(item, quantity);
        }
        else
        {
            deletedItems += RemoveItemFromChestSave(item, GameManager.Instance.currentGameSlot.mimicFamiliarChest, quantity);
        }
        return deletedItems;
    }

    public static int GetItemCountFromChestSave(ItemMaster master, ChestSaveInfo chest)
    {
        int quantityFromChestSave = 0;
        for (int j = 0; j < chest.items.Count; j++)
        {
            if (chest.items[j].name == master.name)
            {
                quantityFromChestSave += chest.items[j].quantity;
            }
        }
        return quantityFromChestSave;
    }

    /// <summary>
    /// Removes up to quantity units of the item from saved entries, working from the last entry
    /// back so RemoveAt does not shift entries still to be visited. An entry that reaches zero is
    /// deleted; -1 means no limit. For example, with quantity 5 and entries [A:3, B:2, A:4], the
    /// last A loses 4, B is skipped, the first A loses 1 and keeps 2, and 5 is returned.
    /// </summary>
    public static int RemoveItemFromChestSave(ItemMaster master, ChestSaveInfo chest, int quantity = -1)
    {
        if(quantity == -1)
        {
            quantity = int.MaxValue;
        }
        List<ItemSaveInfo> items = new List<ItemSaveInfo>(chest.items);
        int removedItems = 0;
        for (int j = items.Count - 1; j >= 0 && quantity > removedItems; j--)
        {
            if (items[j].name == master.name)
            {
                int removedFromItem = Math.Min(quantity - removedItems, items[j].quantity);
                removedItems += removedFromItem;
                chest.items[j].quantity = items[j].quantity - removedFromItem;
                if (chest.items[j].quantity <= 0)
                {
                    chest.items.RemoveAt(j);
                }
            }
        }
        return removedItems;
    }

    public int GetItemCount(ItemMaster searchItem)
    {
        int quantity = GetChestItemCount(searchItem);
        quantity += HeroMerchant.Instance.heroMerchantInventory.GetBagItemCount(searchItem);
        quantity += HeroMerchant.Instance.heroMerchantInventory.GetEquippmentItemCount(searchItem);
        quantity += GetItemCountFromMimicFamiliar(searchItem);
        return quantity;
    }

    /// <summary>
    /// Takes from the hero's inventory first, then the chests. With quantity 5 and 3 found in the
    /// inventory, 2 are requested from the chests. With -1 the remainder stays negative, so the
    /// chests are emptied of the item too.
    /// </summary>
    public int RemoveItems(ItemMaster item, int quantity = -1)
    {
        int deletedItems = HeroMerchant.Instance.heroMerchantInventory.RemoveItem(item, quantity);
        quantity -= deletedItems;
        if (quantity > 0 || quantity <= -1)
        {
            deletedItems += RemoveItemFromChests(item, quantity);
        }

        return deletedItems;
    }

    public List<ItemStack> GetAllItemsOfType(params HeroMerchantInventory.EquipmentSlot[] types)
    {
        List<ItemStack> list = new List<ItemStack>();
        list.AddRange(GetAllChestItemsOfType(types));
        list.AddRange(HeroMerchant.Instance.heroMerchantInventory.GetAllItemsOfType(types));
        return list;
    }

    public List<ItemStack> GetItems()
    {
        List<ItemStack> list = new List<ItemStack>();
        list.AddRange(GetChestItems());
        list.AddRange(HeroMerchant.Instance.heroMerchantInventory.GetAllItems());
        return list;
    }

    #endregion
}
