/*
 * Builds the props of a shop room inside the Wanderer dungeon and runs the witch's potion shop
 * panel opened from it. The spawner sizes its layout to the room floor on Awake, places portals
 * and NPCs according to the current dungeon level, and hooks the room's enter and music callbacks.
 * The panel picks one recipe per pair of floors and shows its gold and slime costs. The player
 * buys a quantity through a confirmation dialog, and accepting deducts both currencies, adds the
 * potions to the inventory and plays a crafting animation. Stock starts at five, drops with each
 * purchase and resets on floor changes and dungeon generation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using EvsaLin.Languages.I2;
using Sirenix.OdinInspector;

namespace Moonlighter.DLC.WandererDungeon
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    /// <summary>
    /// Must sit under a DungeonRoom: Awake reads the room through GetComponentInParent, and every
    /// later step uses it through _room.
    /// </summary>
    public class WandererShopperSpawner : MonoBehaviour
    {
        public GameObject disguisedWanderer;

        public GameObject saveAndReturnPortal;
        public GameObject returnPortal;
        public GameObject witchPortal;

        public GameObject DungeonLiftUnlockNPC;

        /// <summary>
        /// Local-space rectangle the props are laid out in, centred on the room origin; Awake
        /// replaces it with one sized from the room floor before Generate reads it.
        /// </summary>
        private Rect spawnArea = new Rect(-242, -134, 484, 268);

        /// <summary>
        /// Rectangles already occupied, in the same local space as spawnArea; Generate recreates it
        /// with four fixed reserved areas on each run.
        /// </summary>
        private List<Rect> spawnedAreas;

        /// <summary>
        /// Container named Props that holds the instantiated prefabs, so their local positions are
        /// relative to the room origin.
        /// </summary>
        private GameObject parent;

        private DungeonRoom _room;
        private DungeonDoor _enteringDoor;
        private ItemMaster.Culture culture;

        public Sprite lastFloorsSprite;

        public void Awake()
        {
            _room = GetComponentInParent<DungeonRoom>();
            culture = _room.roomInfo.culture;

            // Example: a 484 by 268 floor gives xMin -242, yMin -134, width 484 and height 268, so
            // GetPosition with uv (0.5, 0.5) lands exactly on the room origin.
            spawnArea = new Rect(_room.roomFloorWidth * -0.5f, _room.roomFloorHeight * -0.5f, _room.roomFloorWidth, _room.roomFloorHeight);
            // Generate reads both spawnArea and _room, so it has to run after both are set here.
            Generate();

            _room = GetComponentInParent<DungeonRoom>();
            // OnMustPlayMusic is assigned, not added to, so it replaces any handler the room
            // already had.
            _room.OnRoomEnter += OnRoomEnter;
            _room.OnRoomExit += OnRoomExit;
            _room.OnMustPlayMusic = () => PlaylistManager.Instance.FadeOutAllMusic();
            // On room initialization, OnRoomInit puts the same fade-out music handler back.
            _room.OnRoomInitialized = OnRoomInit;
        }

        public void OnRoomInit(){
            _room.OnMustPlayMusic = () => PlaylistManager.Instance.FadeOutAllMusic();
        }

        private void OnRoomEnter()
        {
            // Only doors that lead to a room count. With exactly one, it is taken as the entering
            // door; otherwise the door whose destination room holds a NextLevelDoor is chosen, and
            // _enteringDoor is null if none matches.
            List<DungeonDoor> doors = _room.roomDoors.FindAll(x => x != null && x.destinationRoom);
            if (doors.Count == 1)
                _enteringDoor = doors[0];
            else
                _enteringDoor = doors.Find(x => x.destinationRoom.roomDoors.Exists(y => y is NextLevelDoor));

            // Started by name, so the string has to match the coroutine method's name exactly.
            StartCoroutine("CO_PlayStinguer");
        }

        /// <summary>
        /// Per-instance flag: the stinger plays at most once per spawner, however often the room is
        /// entered.
        /// </summary>
        private bool hasPlayedStinger = false;

        private IEnumerator CO_PlayStinguer()
        {
            // Waits one frame, so the check and the stinger happen after the room-entry frame.
            yield return null;

            // Level 0 gets no stinger, just as Generate places no witch portal there.
            if(hasPlayedStinger == false && DungeonManager.Instance.level != 0)
            {
                hasPlayedStinger = true;
                PlaylistManager.Instance.PlayShopStingerDLC();
            }
        }

        private void OnRoomExit()
        {
        }
        
        [ContextMenu("Generate")]
        public void Generate()
        {
            // Each Generate starts from these four reserved rectangles, 96 by 48 or 48 by 96,
            // centred on the top, bottom, left and right edges of the default 484 by 268 area.
            spawnedAreas = new List<Rect>();

            // horizontal things
            spawnedAreas.Add(new Rect(-48, -132, 96, 48));
            spawnedAreas.Add(new Rect(-48, 84, 96, 48));
            // vertical things
            spawnedAreas.Add(new Rect(-240, -48, 48, 96));
            spawnedAreas.Add(new Rect(192, -48, 48, 96));

            parent = new GameObject();
            parent.name = "Props";
            parent.transform.SetParent(transform);
            parent.transform.localPosition = Vector2.zero;

            GameObject spawnedObject;
            // The witch portal is placed on every level but 0. Like the other props, its position
            // is a fixed fraction of spawnArea mapped through GetPosition.
            if(DungeonManager.Instance.level != 0){
                spawnedObject = Object.Instantiate(witchPortal, parent.transform, false);
                spawnedObject.transform.localPosition = GetPosition(spawnArea, new Vector2(0.8905f, 0.19403f));
            }
           

            // The return portal is placed on every level, at the centre of spawnArea.
            spawnedObject = Object.Instantiate(returnPortal, parent.transform, false);
            spawnedObject.transform.localPosition = GetPosition(spawnArea, new Vector2(0.5f, 0.5f));

            // Only odd levels get the disguised wanderer and the lift-unlock NPC, both at uv y
            // 0.849254, near the top edge, on opposite sides.
            if(DungeonManager.Instance.level % 2 != 0){
                spawnedObject = Object.Instantiate(disguisedWanderer, parent.transform, false);
                spawnedObject.transform.localPosition = GetPosition(spawnArea, new Vector2(0.173967f, 0.849254f));

                spawnedObject = Object.Instantiate(DungeonLiftUnlockNPC, parent.transform, false);
                spawnedObject.transform.localPosition = GetPosition(spawnArea, new Vector2(0.878926f, 0.849254f));
            }

            // Levels 8 and above swap the room background for lastFloorsSprite.
            if(DungeonManager.Instance.level > 7){
                _room.backgroundRenderer.sprite = lastFloorsSprite;
            }
        }

        private void Spawn(GameObject spawnedObject, Rect spawnedObjectArea)
        {
            spawnedObject.transform.SetParent(parent.transform);

            bool intersects = false;
            int counter = 0;

            while (!intersects && counter < 100)
            {
                counter++;

                spawnedObjectArea.position = RandomArea(spawnedObjectArea);

                intersects = true;
                for (int i = 0; i < spawnedAreas.Count; i++)
                {
                    if (spawnedAreas[i].Intersect(spawnedObjectArea))
                    {
                        intersects = false;
                        break;
                    }
                }
            }

            spawnedAreas.Add(spawnedObjectArea);
            spawnedObject.transform.localPosition = spawnedObjectArea.position + spawnedObjectArea.size * 0.5f;
        }

        private Vector2 RandomArea(Rect rect)
        {
            Vector2 position = new Vector2(Random.Range(spawnArea.xMin, spawnArea.xMax - rect.width), Random.Range(spawnArea.yMin, spawnArea.yMax - rect.height));
            return position;
        }

        private Rect GetArea(GameObject spawnedObject)
        {
            BoxCollider2D collider = spawnedObject.GetComponent<BoxCollider2D>();
            if (collider != null)
                return new Rect(collider.offset - collider.size * 0.5f, collider.size);

            SpriteRenderer sprite = spawnedObject.GetComponentInChildren<SpriteRenderer>();
            if (sprite != null)
            {
                Sprite spr = sprite.sprite;
                Texture2D texture = spr.texture;
                float unit = 1f / spr.pixelsPerUnit;
                return new Rect(texture.width * unit * -0.5f, texture.height * unit * -0.5f, texture.width * unit, texture.height * unit);
            }

            return Rect.zero;
        }

        private Vector2 GetPosition(Rect rect, Vector2 uv)
        {
            // Maps a 0 to 1 uv pair linearly onto rect. Example: uv (0, 0) gives the bottom-left
            // corner and (1, 1) the top-right; values outside 0 to 1 land outside the rect.
            return new Vector2(rect.xMin + rect.width * uv.x, rect.yMin + rect.height * uv.y);
        }
    }

    /// <summary>
    /// Potion shop panel. Init builds the reusable confirmation dialog, Enable and Disable pause
    /// and resume the game around it, and the A, B and Y handlers drive the purchase flow.
    /// </summary>
    public class WandererWitchPanel : Panel
    {
        /// <summary>
        /// Constants key for the current floor's heal value, and also the placeholder name replaced
        /// in the potion description; empty when the floor has no such data.
        /// </summary>
        private string potionTerm;  /* HPPotionV | HPPotionVI | HPPotionVII | HPPotionVIII | ... */

        [BoxGroup("Children references")] public ShoperQuantityPanel potionQuantityPanel;
        [BoxGroup("Children references")] public Selectable quantitySelectable;
        [BoxGroup("Children references")] public BuyDetailsPanel buyDetailsPanel;

        [BoxGroup("Text references")] public Text NPCName;
        [BoxGroup("Text references")] public Text SellerText;
        [BoxGroup("Text references")] public Text UnitGoldCost;
        [BoxGroup("Text references")] public Text TotalGoldCost;
        [BoxGroup("Text references")] public Text UnitSlimeCost;
        [BoxGroup("Text references")] public Text TotalSlimeCost;
        [BoxGroup("Text references")] public Text ItemName;
        [BoxGroup("Text references")] public Text ItemAvailability;
        [BoxGroup("Text references")] public Text ItemDescription;

        [BoxGroup("Sprite references")] public Image ItemImage;
        [BoxGroup("Sprite references")] public Image quantityCraftingImage;

        [BoxGroup("Shopper Confirmation Panel")] public GameObject shoperConfirmationPanelPrefab;
        [BoxGroup("Shopper Confirmation Panel")] public Vector2 shoperConfirmationPanelInitialPos;

        [BoxGroup("OnCraft Animation")] public WandererPotionSlotCraftAnimationController craftAnimationController;
        [BoxGroup("OnCraft Animation")] public List<CraftAnimationIngredient> animationIngredients;
        [BoxGroup("OnCraft Animation")] public Image CraftingImage;

        /// <summary>
        /// The recipe on sale, which FetchRecipeCollectionForThisFloor sets to the first recipe of
        /// the floor's collection.
        /// </summary>
        private Recipe _activeRecipe;
        private RecipeCollection _recipeCollection;

        /// <summary>
        /// Remaining stock for the current floor. It starts at 5, each accepted purchase lowers it,
        /// and ResetMaxQuantityToSell sets it back to 5.
        /// </summary>
        [HideInInspector] public int maxQuantityToSell = 5; // Limit stock

        /// <summary>
        /// Quantity chosen on the quantity panel, set by OnShopperQuantityUpdated; OnAcceptCraft
        /// counts it down while handing out the potions.
        /// </summary>
        private int _quantityToCraft = 1;
        /// <summary>
        /// Selection restored when a dialog closes; it is captured when a purchase dialog opens.
        /// </summary>
        private GameObject _lastSelectableBeforeCrafting;
        private ShoperConfirmationPanel _shopperConfirmationPanel;

        /// <summary>
        /// New game plus level, forwarded when fetching the floor's recipe collection.
        /// </summary>
        private int PlusLevel => GameManager.Instance.GetCurrentGamePlusLevel();

        #region CONFIGURATION

        private void Start()
        {
            potionQuantityPanel.canHide = false;

            // Removing before adding keeps this instance registered only once on these static
            // events.
            HeroMerchant.OnFloorChange -= OnFloorChange;
            HeroMerchant.OnFloorChange += OnFloorChange;

            DungeonGenerator.OnGeneratedDungeon -= OnGeneratedDungeon;
            DungeonGenerator.OnGeneratedDungeon += OnGeneratedDungeon;
        }

        private void OnDestroy()
        {
            // Unsubscribing here stops the static events from calling into a destroyed panel.
            HeroMerchant.OnFloorChange -= OnFloorChange;
            DungeonGenerator.OnGeneratedDungeon -= OnGeneratedDungeon;
        }

        public override void Init()
        {
            base.Init();
            // The dialog is created once here and reused afterwards. SetAsLastSibling draws it
            // above the panel's other UI children, and it starts hidden.
            _shopperConfirmationPanel = gameObject.AddChild(shoperConfirmationPanelPrefab).GetComponent<ShoperConfirmationPanel>();
            _shopperConfirmationPanel.GetRectTransform().anchoredPosition = shoperConfirmationPanelInitialPos;
            _shopperConfirmationPanel.transform.SetAsLastSibling();
            _shopperConfirmationPanel.Hide();
        }

        public override void Enable()
        {
            base.Enable();
            // Order matters: the recipe is fetched first because SetupPanelInfo and
            // InitPotionQuantityPanel both read _activeRecipe.
            FetchRecipeCollectionForThisFloor(); // Also update potion
            SetupPanelInfo();
            InitPotionQuantityPanel();

            // Input stays off until the fade-in completes, so no press is handled during the 0.25
            // second fade.
            blockInput = true;
            receiveInput = false;

            GameManager.Instance.PauseGame();
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();
            HUDManager.Instance.HideAllHUDSExceptMoney(); // Same as shops

            // Removed again in Disable. The handler ignores which panel raised the event, so any
            // ShoperQuantityPanel that changes quantity while this panel is enabled updates the
            // totals.
            ShoperQuantityPanel.OnQuantityChanged += OnShopperQuantityUpdated;

            _shopperConfirmationPanel.Hide();
            // Hides the crafted-potion slot shown during an earlier purchase.
            CraftingImage.transform.parent.gameObject.SetActive(false);

            GetComponent<CanvasGroup>().alpha = 0f;
            GetComponent<CanvasGroup>()
                .DOFade(1f, 0.25f)
                .SetUpdate(true) // the game is paused above
                .OnComplete(() =>
                {
                    blockInput = false;
                    receiveInput = true;
                });
        }

        public override void Disable()
        {
            base.Disable();
            DisableDialog();

            blockInput = true;
            receiveInput = false;

            HUDManager.Instance.ShowAll();
            GameManager.Instance.UnpauseGame();
            HeroMerchant.Instance.heroMerchantController.AllowMovement();
            ShoperQuantityPanel.OnQuantityChanged -= OnShopperQuantityUpdated;

            // This fade runs in normal time because the game was unpaused just above.
            GetComponent<CanvasGroup>().alpha = 1f;
            GetComponent<CanvasGroup>().DOFade(0f, 0.25f);
        }

        public override bool OnAButtonPressed(bool repeated = false)
        {
            // Acts only when the base panel accepts the press. With no dialog showing, a quantity
            // above zero opens the purchase check, and zero shows the out-of-stock line and
            // freezes the quantity selector. With a dialog that is not waiting for input, the
            // press dismisses it and restores movement and selection.
            if (base.OnAButtonPressed(repeated))
            {
                if (!_shopperConfirmationPanel.IsActive())
                {
                    if (_quantityToCraft > 0)
                    {
                        ShowBuyConfirmationDialog();
                    }
                    else
                    {
                        ShowOutOfStockDialog();
                        potionQuantityPanel.canMove = false;
                    }
                }
                else if (!_shopperConfirmationPanel.IsWaitingForUserInput())
                {
                    DisableDialog();
                    potionQuantityPanel.canMove = true;
                    EventSystem.current.SetSelectedGameObject(_lastSelectableBeforeCrafting);
                }

                return true;
            }

            return false;
        }

        public override bool OnBButtonPressed()
        {
            if (base.OnBButtonPressed())
            {
                // With no dialog open, B closes the whole panel; with a dialog open, it cancels
                // the purchase and unfreezes the quantity selector.
                if (!_shopperConfirmationPanel.IsActive())
                {
                    GUIManager.Instance.DisableCurrentPanel();
                }
                else
                {
                    OnCancelCraft();
                    potionQuantityPanel.canMove = true;
                    return true;
                }

                return true;
            }

            return false;
        }

        public override bool OnYButtonPressed()
        {
            if (base.OnYButtonPressed())
            {
                // Y closes the panel whenever the base accepts the press, even while a dialog is
                // open.
                GUIManager.Instance.DisableCurrentPanel();
                return true;
            }

            return false;
        }

        #endregion
        #region TOOLS

        public void DoItemSwapForCraftingSlot()
        {
            // Plays the craft sound and shows the crafted item's sprite in the crafting slot;
            // Enable and OnCraftAnimEnd hide that slot again.
            MasterAudio.PlaySound("wanderer_craft_potion");
            CraftingImage.transform.parent.gameObject.SetActive(true);
            CraftingImage.overrideSprite = ItemDatabase.GetSprite(_activeRecipe.GetCraftedItem());
        }

        private void PlayCraftAnim()
        {
            blockInput = true;
            float hideAnimDuration = .5f;
            DOVirtual.DelayedCall(hideAnimDuration, OnCraftAnimEnd);

            // Foreach animationIngredient, if it corresponds to a real ingredient for crafted potion
            for (int i = 0; i < animationIngredients.Count; i++)
            {
                if (_activeRecipe.ingredients.Count <= i || _activeRecipe.ingredients[i].GetRequiredItem() == null)
                    continue;
                var ingredient = animationIngredients[i];
                ingredient.StopAnim();
                var animIng = ingredient.transform;
                animIng.DOLocalMove(Vector3.zero, hideAnimDuration).SetUpdate(true).OnComplete(() =>
                {
                    ingredient.Hide();
                });
            }
        }

        /// <summary>
        /// Completion callback given to craftAnimationController. It closes the dialog and then
        /// hides the crafting image after a delay. When that delayed call completes, it re-enables
        /// input, refreshes the quantity panel with the remaining stock and restores the image
        /// parent's scale.
        /// </summary>
        private void OnCraftAnimEnd()
        {
            DisableDialog();

            MasterAudio.PlaySound("shop_item_sold");
            var craftingImageParent = CraftingImage.transform.parent;
            // The scale is captured before the delayed hide and written back when it completes.
            Vector3 originalScale = craftingImageParent.localScale;

            DOVirtual.DelayedCall(.25f, () => { craftingImageParent.gameObject.SetActive(false); })
                .SetDelay(.5f)
                .OnComplete(() =>
                {
                    blockInput = false;
                    InitPotionQuantityPanel();
                    craftingImageParent.localScale = originalScale;

                    // Once the stock is used up, the panel closes itself.
                    if (maxQuantityToSell == 0) Disable();
                });
        }

        public void FetchRecipeCollectionForThisFloor()
        {
            // Levels come in pairs: level 5, for example, selects dungeonLvl5to6Potions and
            // HPPotionVII. Any level outside 0 to 9 returns early, which keeps the previous
            // collection and recipe but leaves potionTerm empty.
            potionTerm = string.Empty;
            string recipeCollectionName;

            switch (DungeonManager.Instance.level)
            {
                case 0:
                case 1:     // Availability: from 1 to 2 floor
                    recipeCollectionName = "dungeonLvl1to2Potions";
                    potionTerm = "HPPotionV";
                    break;
                case 2:
                case 3:
                    recipeCollectionName = "dungeonLvl3to4Potions";
                    potionTerm = "HPPotionVI";
                    break;
                case 4:
                case 5:
                    recipeCollectionName = "dungeonLvl5to6Potions";
                    potionTerm = "HPPotionVII";
                    break;
                case 6:
                case 7:
                    recipeCollectionName = "dungeonLvl7to8Potions";
                    potionTerm = "HPPotionVIII";
                    break;
                case 8:
                case 9:
                    recipeCollectionName = "dungeonLvl9to10Potions";
                    potionTerm = string.Empty;  // NO information about potion available 
                    break;
                default:    // Unable to generate recipeCollection for current level
                    return;
            }

            _recipeCollection = RecipeManager.Instance.GetWitchRecipeCollection(recipeCollectionName, PlusLevel);
            // Only the first recipe is used, so the collection needs at least one.
            _activeRecipe = _recipeCollection.recipes[0];
        }

        private void InitPotionQuantityPanel()
        {
            // Offers the crafted potion with the remaining stock as the limit; it runs on enable
            // and again after each purchase.
            potionQuantityPanel.Show(_activeRecipe.GetCraftedItem(), maxQuantityToSell);
        }

        #endregion
        #region CONFIRMATION PANELS

        private void DisableDialog()
        {
            // The hide waits 0.1 seconds, while the selection is restored at once.
            DOVirtual.DelayedCall(0.1f, _shopperConfirmationPanel.Hide);
            if (_lastSelectableBeforeCrafting != null)
            {
                EventSystem.current.SetSelectedGameObject(_lastSelectableBeforeCrafting);
            }
        }

        private void BuyConfirmationDialogSucceed()
        {
            // Choose a random witch line from translation file
            // Line number between 1 and 3 due current translations
            string translationKey = $"WANDERER_DLC/WANDERER_NPC_BUY_CONFIRMATION_{Random.Range(1, 4)}";

            _lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;
            // The callbacks are set on every show, so the reused dialog calls this panel's accept
            // and cancel handlers.
            _shopperConfirmationPanel.Show(translationKey);
            _shopperConfirmationPanel.SetAcceptCallback(OnAcceptCraft);
            _shopperConfirmationPanel.SetCancelCallback(OnCancelCraft);
        }

        private void BuyConfirmationDialogFailed()
        {
            // Choose a random witch line from translation file
            // Line number between 1 and 3 due current translations
            string translationKey = $"WANDERER_DLC/WANDERER_NPC_UNSUCCESSFUL_DROP_{Random.Range(1, 4)}";
            // No callbacks are set for this message-only line; the A or B handler closes it.
            _shopperConfirmationPanel.Show(translationKey, false);
        }

        /* show witches shop dialog */
        private void ShowBuyConfirmationDialog()
        {
            if (_activeRecipe == null) return;

            _lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;

            // Check if player has enough gold and slime coins
            HeroMerchantStats heroMerchantStats = HeroMerchant.Instance.heroMerchantStats;
            int goldCost = _activeRecipe.labourCostGold;
            // Assumes the recipe has a "Slime Drop" ingredient; Find would return null otherwise.
            // The check compares the cost of the whole chosen quantity.
            int slimeCost = _activeRecipe.ingredients.Find(x => x.itemName == "Slime Drop").quantity;

            // Example: a gold cost of 100, a slime cost of 2 and quantity 3 need 300 gold and 6
            // slime coins, so 250 gold fails and shows the refusal line.
            bool hasEnoughGold = heroMerchantStats.gold.Value >= goldCost * _quantityToCraft;
            bool hasEnoughSlimeCoins = heroMerchantStats.slimeCoins.Value >= slimeCost * _quantityToCraft;
            bool hasEnough = hasEnoughGold && hasEnoughSlimeCoins;

            if (hasEnough)
            {
                BuyConfirmationDialogSucceed();
            }
            else
            {
                BuyConfirmationDialogFailed();
                // The quantity selector stays frozen until A or B dismisses the dialog.
                potionQuantityPanel.canMove = false;
            }
        }

        /* show witches out of stock dialog */
        private void ShowOutOfStockDialog()
        {
            // Choose a random witch line from translation file
            // Line number between 1 and 3 due current translations
            string translationKey = $"WANDERER_DLC/WANDERER_NPC_OUT_OF_STOCK_{Random.Range(1, 4)}";

            // Same message-only kind of dialog as the refusal line, closed by A or B.
            _shopperConfirmationPanel.Show(translationKey, false);
        }

        #endregion



        // ----------------------------------------- SHOPPER CONFIRMATION CALLBACKS ------------------------------------------------- //


        private void OnAcceptCraft()
        {
            // Crafting takes place, stock is updated, updating overall stock of this witch. 
            int goldCost = _activeRecipe.labourCostGold;
            int slimeCost = _activeRecipe.ingredients.Find(x => x.itemName == "Slime Drop").quantity;
            HeroMerchant heroMerchant = HeroMerchant.Instance;
            // Charges the totals. Example: gold 100, slime 2 and quantity 3 take 300 gold and 6
            // slime coins and lower the stock from 5 to 2.
            heroMerchant.addGold(-goldCost * _quantityToCraft);
            heroMerchant.AddSlimeCoins(-slimeCost * _quantityToCraft);
            maxQuantityToSell -= _quantityToCraft;

            // ---- Add the actual craft product to Merchant inventory ----

            ItemMaster master = _activeRecipe.GetCraftedItem();
            // Hands out the quantity in as many stacks as ItemStack.Create yields, subtracting
            // each stack's Quantity, and drops any stack the inventory refuses at the merchant's
            // position. The loop ends only once the created stacks add up to the full quantity,
            // which leaves _quantityToCraft at zero or below.
            do
            {
                ItemStack itemToAdd = ItemStack.Create(master, _quantityToCraft);
                _quantityToCraft -= itemToAdd.Quantity;
                if (!heroMerchant.heroMerchantInventory.TryAddItem(itemToAdd) && itemToAdd.Quantity > 0)
                {
                    itemToAdd.Drop(heroMerchant.transform.position);
                }
            } while (_quantityToCraft > 0);
            // -------------------------------------------------------------
            // --------------------- Closing shopper panel --------------------
            _shopperConfirmationPanel.Hide();
            // Input stays blocked until the delayed completion in OnCraftAnimEnd.
            blockInput = true;
            // -------------------------------------------------------------

            MasterAudio.PlaySound("wanderer_craft_potion");

            #region CS1 CRAFTANIM

            // When the animation finishes, OnCraftAnimEnd closes the dialog and refreshes the
            // panel.
            craftAnimationController.StartAnimation(OnCraftAnimEnd);

            #endregion
        }

        private void OnCancelCraft()
        {
            // Cancelling only closes the dialog and changes no currency or stock.
            DisableDialog();
        }



        // ----------------------------------------- INFORMATION UPDATE ------------------------------------------------- //


        private void SetupPanelInfo()
        {
            //// SELLER PANEL ////

            NPCName.text = Localization.Get("WANDERER_DLC/WANDERER_NPC_TITLE_POTIONS_WEAPONS");
            SellerText.text = Localization.Get("WANDERER_DLC/WANDERER_NPC_POTIONS_PANEL_TITLE");

            int goldCost = _activeRecipe.labourCostGold;
            int slimeCost = _activeRecipe.ingredients.Find(x => x.itemName == "Slime Drop").quantity;

            // The totals preview one unit: with a cost of 100 they show 100 while stock remains
            // and 0 once stock reaches 0.
            int atMostOne = Mathf.Min(1, maxQuantityToSell);

            UnitGoldCost.text = goldCost.ToString();
            UnitSlimeCost.text = slimeCost.ToString();

            TotalGoldCost.text = (goldCost * atMostOne).ToString();
            TotalSlimeCost.text = (slimeCost * atMostOne).ToString();

            ItemMaster potion = _activeRecipe.GetCraftedItem();

            // Get the actual amount of current potions the player has
            ItemStack stack = HeroMerchant.Instance.heroMerchantInventory.GetAllItems().Find(x => x.master == _activeRecipe.GetCraftedItem());
            string description = potion.descriptionKey;
            string translation = Localization.Get(description);

            // Set healing amount if details are know
            if (!string.IsNullOrEmpty(potionTerm))
            {
                // Example: with potionTerm HPPotionVII, the {[HPPotionVII]} placeholder in the
                // text becomes the value from GetPotionHealingValue.
                translation = translation.Replace("{[" + potionTerm + "]}", GetPotionHealingValue().ToString());
            }

            ItemImage.overrideSprite = ItemDatabase.GetSpriteByItemName(potion.worldSpriteName);
            ItemName.text = Localization.Get(potion.nameKey);
            ItemDescription.text = translation;
            ItemAvailability.text = (!stack ? 0 : stack.Quantity).ToString();

            // Grey marks an empty stock.
            quantityCraftingImage.color = maxQuantityToSell > 0 ? Color.white : Color.grey;
        }

        private void OnShopperQuantityUpdated(ShoperQuantityPanel panel, int quantity)
        {
            int goldCost = _activeRecipe.labourCostGold;
            int slimeCost = _activeRecipe.ingredients.Find(x => x.itemName == "Slime Drop").quantity;

            TotalGoldCost.text = (goldCost * quantity).ToString();
            TotalSlimeCost.text = (slimeCost * quantity).ToString();

            // Stored so that the A handler and OnAcceptCraft use the same quantity shown in the
            // totals.
            _quantityToCraft = quantity;
        }

        private void OnFloorChange(ItemMaster.Culture culture, int floor)
        {
            // The culture and floor are ignored: any floor change restores the full stock.
            ResetMaxQuantityToSell();
        }

        private void OnGeneratedDungeon()
        {
            ResetMaxQuantityToSell();
        }

        private void ResetMaxQuantityToSell()
        {
            maxQuantityToSell = 5;
        }

        public float GetPotionHealingValue()
        {
            float healingPower = Constants.GetFloat(potionTerm);
            GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;
            // In new game plus exactly one factor applies, chosen by whether the DLC was completed
            // in this slot; outside new game plus the base value is returned unscaled.
            bool ngp = currentGameSlot.gameType == GameSlot.GameType.NewGamePlus && !currentGameSlot.wasDlcCompleted;
            bool postDLCngp = currentGameSlot.gameType == GameSlot.GameType.NewGamePlus && currentGameSlot.wasDlcCompleted;

            if (ngp)
            {
                healingPower *= Constants.GetFloat("ngpPotionsHealFactor");
            }

            if (postDLCngp)
            {
                healingPower *= Constants.GetFloat("ngpPostDLCPotionsHealFactor");
            }

            return healingPower;
        }
    }
}
