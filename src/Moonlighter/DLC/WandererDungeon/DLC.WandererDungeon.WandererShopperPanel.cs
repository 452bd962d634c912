/*
 * Runs the Wanderer shop screen, where the hero turns carried blueprints into weapons or buys
 * unlocked weapons again for gold and slime coins scaled by dungeon level. Enable builds the item
 * list, hooks selection changes, pauses the game and freezes the hero, and Disable undoes each
 * step, so the two must run in pairs. Each selection change caches the chosen blueprint, weapon
 * and sprites and shows the scaled costs. Pressing A opens a confirmation panel. Its accept
 * callback charges the price, creates the item, records any unlock and plays the craft animation
 * before rebuilding the list.
 */
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using DG.Tweening;
using EvsaLin.Languages.I2;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Moonlighter.DLC.WandererDungeon
{
    public class WandererShopperPanel : Panel
    {
        /// <summary>
        /// Prefab instantiated once in Init as a child; the resulting ShoperConfirmationPanel shows
        /// both the buy question and the purchase-failure message.
        /// </summary>
        [BoxGroup("Shopper Confirmation Panel")]
        public GameObject shoperConfirmationPanelPrefab;

        /// <summary>
        /// Anchored position applied to the confirmation panel when Init creates it.
        /// </summary>
        [BoxGroup("Shopper Confirmation Panel")]
        public Vector2 shoperConfirmationPanelInitialPos;

        /// <summary>
        /// Shown by Enable and hidden by Disable.
        /// </summary>
        [BoxGroup("InfoPanel Refs")] public BlueprintStatsPanel statsPanel;
        /// <summary>
        /// For a selected blueprint this shows the weapon it unlocks, not the blueprint; for other
        /// items it shows the item's own sprite.
        /// </summary>
        [BoxGroup("InfoPanel Refs")]
        [FormerlySerializedAs("blueprintImage")]
        public Image  selectedItemImage;
        [BoxGroup("InfoPanel Refs")]
        [FormerlySerializedAs("blueprintName")]
        public Text   selectedItemName;
        /// <summary>
        /// Both display prices from GetCurrentFloorCost and are reset to 0 on Enable; OnAcceptCraft
        /// computes the charged amounts the same way, so text and charge agree.
        /// </summary>
        [BoxGroup("InfoPanel Refs")] public Text   goldCost;
        [BoxGroup("InfoPanel Refs")] public Text   slimeCost;

        /// <summary>
        /// Placeholder sprite for an empty crafting image, and the default for the cached blueprint
        /// and weapon sprites when a selection has neither.
        /// </summary>
        [BoxGroup("Craft Animation")] public Sprite emptyItem;

        /// <summary>
        /// Shows the blueprint while a blueprint purchase is being confirmed, and
        /// DoItemSwapForCraftingSlot switches it to the weapon sprite; every selection change hides
        /// it until AskForConfirmation runs.
        /// </summary>
        [BoxGroup("Craft Animation")] public Image craftingItemImage;
        /// <summary>
        /// Local position the crafting image moves to and back from in an endless yoyo for a
        /// selected blueprint, each leg lasting TranslationDuration seconds; killing the tween
        /// snaps the image back to local zero.
        /// </summary>
        [BoxGroup("Craft Animation")] public Vector3 TranslationTarget                    = new Vector3(1.3f, 1.3f, 1.0f);
        [BoxGroup("Craft Animation")] public float TranslationDuration                    = 0.2f;
        /// <summary>
        /// Played after a successful purchase; its completion callback re-enables input and
        /// rebuilds the list.
        /// </summary>
        [BoxGroup("Craft Animation")] public WandererBlueprintSlotCraftAnimationController craftAnimationController;


        /// <summary>
        /// Holds the slots, tabs and selected index; its OnSelectedItemChange event drives
        /// ItemSelector_OnSelectedItemChange.
        /// </summary>
        [BoxGroup("Items Panel")] public ItemSelector itemSelector;
        [BoxGroup("Items Panel")] public int          pageSize = 8;
        [BoxGroup("Items Panel")] public List<ImageByType> imageByType;
        
        
        [BoxGroup("I2Keys")] public string I2KeySuccessful;
        [BoxGroup("I2Keys")] public string I2KeyNotEnoughGold;

        private int                         _currentPage;
        private ShoperConfirmationPanel     _shopperConfirmationPanel;
        private List<ItemMaster>            _items;
        /// <summary>
        /// UI object focused when the confirmation opened; DisableDialog restores focus to it after
        /// a cancel.
        /// </summary>
        private GameObject                  _lastSelectableBeforeCrafting;
        /// <summary>
        /// Item picked in the selector, overwritten on every selection change; A does nothing while
        /// it is null.
        /// </summary>
        private ItemMaster                  _selected;
        /// <summary>
        /// Blueprint, weapon and their sprites cached by the latest selection change. The sprites
        /// fall back to emptyItem, and weaponSprite is what DoItemSwapForCraftingSlot shows.
        /// </summary>
        private ItemMaster                  blueprintMaster;
        private Sprite                      blueprintSprite;
        private ItemMaster                  weaponMaster;
        private Sprite                      weaponSprite;
        
        /// <summary>
        /// Creates the confirmation panel once, as the last child so it draws above the rest of
        /// this panel, places it and starts it hidden; Enable and the button handlers rely on it
        /// existing.
        /// </summary>
        public override void Init()
        {
            base.Init();

            _items = new List<ItemMaster>();
            _shopperConfirmationPanel = gameObject.AddChild(shoperConfirmationPanelPrefab)
                                                  .GetComponent<ShoperConfirmationPanel>();
            _shopperConfirmationPanel.transform.SetAsLastSibling();
            _shopperConfirmationPanel.GetRectTransform().anchoredPosition = shoperConfirmationPanelInitialPos;
            _shopperConfirmationPanel.Hide();
        }

        public override void Enable()
        {
            base.Enable();
            // Starts fully transparent so the fade below always runs from zero.
            GetComponent<CanvasGroup>().alpha = 0;
            // Input is enabled only after the fade-in, so a press during the fade does nothing;
            // the fade runs on unscaled time, as the game is paused below.
            GetComponent<CanvasGroup>().DOFade(1f, 0.25f).SetUpdate(true).OnComplete(() =>
                                                                     {
                                                                         receiveInput = true;
                                                                         // Once input is live the first slot is selected
                                                                         // again, repeating the selection made when the fade
                                                                         // began.
                                                                         itemSelector.DeselectSlot();
                                                                         itemSelector.SelectSlot(0);
                                                                     });
            statsPanel.gameObject.SetActive(true);
            goldCost.text = 0.ToString();
            slimeCost.text = 0.ToString();
            craftingItemImage.overrideSprite = emptyItem;
            // The scrollbar is found by its path under this panel on every open; if that hierarchy
            // is renamed, Find returns null and GetComponent throws.
            itemSelector.scrollbar =
                transform.Find("Content/Selector&Details/EquipmentSelector/Slots/Scrollbar")
                         .GetComponent<CustomScrollbar>();

            // The list is rebuilt before subscribing; selecting tab 0 and slot 0 afterwards lets
            // the handler fill in the name, image and costs for the first item.
            RefreshTabs();
            itemSelector.OnSelectedItemChange += ItemSelector_OnSelectedItemChange;
            itemSelector.SelectTab(0);
            itemSelector.DeselectSlot();
            itemSelector.SelectSlot(0);
            // Freezes the hero, hides every HUD except the money display and pauses the game;
            // Disable reverses each of these.
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();

            HUDManager.Instance.HideAllHUDSExceptMoney();
            GameManager.Instance.PauseGame();
        }

        

        public override void Disable()
        {
            itemSelector.DeselectSlot();
            base.Disable();
            statsPanel.gameObject.SetActive(false);
            if (_shopperConfirmationPanel.IsActive())
            {
                _shopperConfirmationPanel.OnCancel();
            }
            // Input stops at once, while the fade-out still runs.
            receiveInput = false;
            GetComponent<CanvasGroup>().DOFade(0f, 0.25f);
            // Balances the subscription made in Enable; without it, each reopening would add
            // another call of the handler per selection change.
            itemSelector.OnSelectedItemChange -= ItemSelector_OnSelectedItemChange;

            HeroMerchant.Instance.heroMerchantController.AllowMovement();

            HUDManager.Instance.ShowAll();
            GameManager.Instance.UnpauseGame();
        }

        /// <summary>
        /// Empties every slot, then lists the blueprints in the hero's inventory followed by each
        /// weapon name in the save's unlockedWeapons, resolved at GameManager's current game-plus
        /// level.
        /// </summary>
        private void RefreshTabs()
        {
            
            for (int i = 0; i < itemSelector.slots.Count; i++)
            {
                itemSelector.slots[i].SetItemStack(null);
            }

            HeroMerchantInventory inv             = HeroMerchant.Instance.heroMerchantInventory;
            List<WandererBlueprintItemMaster> blueprintItems =
                inv.GetAllItems(x => x != null && x.master is WandererBlueprintItemMaster).ConvertAll(
                    x => x.master as WandererBlueprintItemMaster);
            List<string> unlockedWeapons = WandererDLCController.Instance.saveInfo.unlockedWeapons.ToList();
            List<ItemMaster> allitems = new List<ItemMaster>();
            
            
            allitems.AddRange(blueprintItems.Select(x => x));
            allitems.AddRange(unlockedWeapons.Select(x =>
                                                         ItemDatabase.GetItemByName(x, GameManager.Instance
                                                             .GetCurrentGamePlusLevel())));
            // Distinct drops entries that compare equal under ItemMaster's equality, such as the
            // same master resolved twice.
            _items = allitems.Distinct().ToList();
            itemSelector.SetItems(_items);
        }

        /// <summary>
        /// Updates the details panel and the cached blueprint and weapon fields for the newly
        /// selected item, picking one of three cases by its runtime type.
        /// </summary>
        private void ItemSelector_OnSelectedItemChange(ItemMaster obj)
        {
            _selected = obj;
            int goldCostValue = 0;
            int slimCoinsCostValue = 0;

            WandererBlueprintItemMaster blueprintItemMaster = obj as WandererBlueprintItemMaster;
            TrickWeaponMaster trickItemMaster = obj as TrickWeaponMaster;
            
            // The cached fields are reset first so nothing from the previous selection survives
            // into a case that does not set them.
            weaponMaster = null;
            weaponSprite = emptyItem;
            blueprintMaster = null;
            blueprintSprite = emptyItem;
            // Blueprint case: the name and image come from the weapon named by unlockedWeaponName,
            // while the costs come from the blueprint's goldValue and slimeCost.
            if (blueprintItemMaster != null)
            {
                string uWeaponName = blueprintItemMaster.unlockedWeaponName;
                EquipmentItemMaster eimaster =
                    ItemDatabase.GetItemByName(uWeaponName, GameManager.Instance.GetCurrentGamePlusLevel()) as
                        EquipmentItemMaster;
                selectedItemName.text = Localization.Get(eimaster.nameKey);
                selectedItemImage.overrideSprite = ItemDatabase.GetSprite(eimaster);

                goldCostValue = GetCurrentFloorCost(blueprintItemMaster.goldValue);
                slimCoinsCostValue = GetCurrentFloorCost(blueprintItemMaster.slimeCost);
                
                blueprintMaster = blueprintItemMaster;
                blueprintSprite = ItemDatabase.GetSprite(blueprintItemMaster);
                weaponMaster = eimaster;
                weaponSprite = selectedItemImage.overrideSprite;
                
                craftingItemImage.overrideSprite = blueprintSprite;
                // Kills any earlier tween on this transform before starting a new one, so repeated
                // selections do not stack loops; OnKill returns the image to local zero whenever
                // this tween is killed.
                craftingItemImage.transform.DOKill();
                craftingItemImage.transform.DOLocalMove(TranslationTarget,TranslationDuration).SetLoops(-1, LoopType.Yoyo).OnKill(() =>
                {
                    craftingItemImage.transform.localPosition = Vector3.zero;
                });
            }
            else if (trickItemMaster != null)
            {
                var eimaster = trickItemMaster as EquipmentItemMaster;
                weaponMaster = eimaster;
                weaponSprite = ItemDatabase.GetSprite(weaponMaster);

                goldCostValue = GetCurrentFloorCost(_selected.wandererWeaponGoldCost);
                slimCoinsCostValue = GetCurrentFloorCost(_selected.wandererWeaponSlimeCost);

                selectedItemName.text = Localization.Get(eimaster.nameKey);
                selectedItemImage.overrideSprite = weaponSprite;
                
                blueprintMaster = null;
                blueprintSprite = emptyItem;
                craftingItemImage.overrideSprite = weaponSprite;
            }
            else
            {
                // Any other item shows its name plus a level label built from the dungeon level
                // plus one, so level 0 uses key suffix 1. Its shown costs are zero.
                selectedItemName.text = _selected.name + " " +
                                        Localization.Get("WANDERER_DLC/WEAPON_LEVEL_" +
                                                         (DungeonManager.Instance.level + 1));
                selectedItemImage.overrideSprite = ItemDatabase.GetSprite(_selected);
                goldCostValue = 0;
                slimCoinsCostValue = 0;
                craftingItemImage.overrideSprite = emptyItem;
            }
            
            // Stays hidden until AskForConfirmation decides whether to show it.
            craftingItemImage.enabled = false;
            goldCost.text = goldCostValue.ToString();
            slimeCost.text = slimCoinsCostValue.ToString();
        }

        /// <summary>
        /// Scales a base price by the configured factor once per two dungeon levels; level / 2 is
        /// integer division, and the final cast truncates. With a factor of 0.5, a base of 100 at
        /// level 5 gives 100 * (1 + 0.5 * 2) = 200, while levels 0 and 1 leave it at 100.
        /// </summary>
        private static int GetCurrentFloorCost(int cost) =>
            (int)(cost * (1 + Constants.GetFloat("wandererWeaponsCostIncrementalFactorEachTwoFloors") *
                          (DungeonManager.Instance.level / 2)));

        /// <summary>
        /// While the confirmation panel waits for input, the press is reported as unhandled. A
        /// confirmation that is not waiting, such as the failure message, is hidden and the current
        /// item is selected again. Otherwise a non-null selection opens the confirmation.
        /// </summary>
        public override bool OnAButtonPressed(bool repeated = false)
        {
            if (base.OnAButtonPressed(repeated))
            {
                if (_shopperConfirmationPanel.IsWaitingForUserInput())
                {
                    return false;
                }

                if (_shopperConfirmationPanel.IsActive())
                {
                    _shopperConfirmationPanel.Hide();
                    itemSelector.SelectIndex(itemSelector.SelectedItemIndex);
                }
                else if (_selected != null)
                {
                    AskForConfirmation();
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// B cancels an open confirmation; with none open, it closes this panel through GUIManager.
        /// </summary>
        public override bool OnBButtonPressed()
        {
            if (base.OnBButtonPressed())
            {
                if (_shopperConfirmationPanel.IsActive())
                {
                    _shopperConfirmationPanel.OnCancel();
                }
                else
                {
                    GUIManager.Instance.DisableCurrentPanel();
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Y closes the panel whenever the base class accepts the press, even with a confirmation
        /// open.
        /// </summary>
        public override bool OnYButtonPressed()
        {
            if (base.OnYButtonPressed())
            {
                GUIManager.Instance.DisableCurrentPanel();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Saves the focused UI object for DisableDialog and shows one of three random buy
        /// questions; Random.Range with ints excludes 4, so the suffix is 1 to 3. Accept and cancel
        /// are then bound to this panel's handlers.
        /// </summary>
        private void AskForConfirmation()
        {
            _lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;
            string i2Key = "WANDERER_DLC/WANDERER_NPC_BUY_CONFIRMATION_" + UnityEngine.Random.Range(1, 4);
            _shopperConfirmationPanel.Show(i2Key, true);
            _shopperConfirmationPanel.SetAcceptCallback(OnAcceptCraft);
            _shopperConfirmationPanel.SetCancelCallback(OnCancelCraft);

            // Only a blueprint purchase shows the crafting image, which the selection handler set
            // to the blueprint sprite.
            if (_selected is WandererBlueprintItemMaster)
            {
                craftingItemImage.enabled = true;
            }
            else
            {
                craftingItemImage.enabled = false;
            }
        }

        private void EnableUnsuccessfulCraftDialog()
        {
            _lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;
            EventSystem.current.SetSelectedGameObject(null);
            _shopperConfirmationPanel.Show(I2KeyNotEnoughGold, false);
        }

        /// <summary>
        /// Items flagged isDestroyedOnRunEnded get a fresh trick effect attached before they enter
        /// the inventory; other items pass unchanged.
        /// </summary>
        private static void CreateTrickEffectIfNecessary(ItemStack stack)
        {
            if (stack.master.isDestroyedOnRunEnded)
            {
                stack.GenerateEffect(ItemEffectManager.Instance.InstantiateTrickEffect());
            }
        }

        /// <summary>
        /// Accept callback: works out the price again from the selection, scaled exactly like the
        /// displayed costs, and buys only if both slime coins and gold cover it; otherwise neither
        /// currency is touched.
        /// </summary>
        private void OnAcceptCraft()
        {
            WandererBlueprintItemMaster blueprintItemMaster = _selected as WandererBlueprintItemMaster;

            int slimCoinsPrice = 0;
            int goldPrice = 0;
            // Blueprints are priced by goldValue and slimeCost, and every other item by the
            // wanderer weapon cost fields.
            if (blueprintItemMaster != null)
            {
                slimCoinsPrice = blueprintItemMaster.slimeCost;
                goldPrice = blueprintItemMaster.goldValue;
            }
            else
            {
                slimCoinsPrice = _selected.wandererWeaponSlimeCost;
                goldPrice = _selected.wandererWeaponGoldCost;
            }

            slimCoinsPrice = GetCurrentFloorCost(slimCoinsPrice);
            goldPrice = GetCurrentFloorCost(goldPrice);
            // Both checks use <=, so an exact balance is enough: 200 gold buys a 200-gold item.
            bool isEnoughSlimCoins = slimCoinsPrice <= HeroMerchant.Instance.GetCurrentSlimeCoins();
            bool isEnoughMoney = goldPrice <= HeroMerchant.Instance.GetCurrentGold();
            bool isSuccessful = isEnoughSlimCoins && isEnoughMoney;
            
            if (isSuccessful)
            {
                // spend currency
                HeroMerchant.Instance.AddSlimeCoins(-slimCoinsPrice);
                HeroMerchant.Instance.addGold(-goldPrice);
                
                ItemMaster itemToCreate;
                if (blueprintItemMaster != null)
                {
                    // A blueprint is used up: it is removed from the inventory, the weapon it
                    // names is created, and that name is added to the save so RefreshTabs lists
                    // the weapon from then on.
                    HeroMerchant.Instance.heroMerchantInventory.RemoveItem(_selected);
                    // Remove blueprint
                    string uWeaponName = blueprintItemMaster.unlockedWeaponName;
                    itemToCreate =
                        ItemDatabase.GetItemByName(uWeaponName, GameManager.Instance.GetCurrentGamePlusLevel());
                    // unlock
                    WandererDLCController.Instance.saveInfo.unlockedWeapons.Add(uWeaponName);
                }
                else
                {
                    // A weapon bought directly creates another copy of the selected master;
                    // nothing is removed or unlocked.
                    itemToCreate = _selected;
                }
                
                // create item stack
                var itemStack = ItemStack.Create(itemToCreate, 1);
                CreateTrickEffectIfNecessary(itemStack);
                // When the inventory has no room, the new item is dropped in the world at the
                // hero's position instead.
                if (!HeroMerchant.Instance.heroMerchantInventory.TryAddItem(itemStack))
                {
                    itemStack.Drop(HeroMerchant.Instance.transform.position, Vector2.down, 60f, null, 30f, 50f);
                }
                MasterAudio.PlaySound("wanderer_craft_blueprint");
                // Input stays blocked until the craft animation's completion callback, which comes
                // after the 0.5 s delay plus the animation itself.
                blockInput = true;

                craftingItemImage.enabled = blueprintItemMaster != null;
                DOVirtual.DelayedCall(0.5f, () =>
                {
                    craftAnimationController.StartAnimation(() =>
                    {
                        blockInput = false;
                        // Rebuilding is needed because a used blueprint has left the inventory and
                        // a new weapon may now be unlocked; the first slot is then selected.
                        RefreshTabs();
                        itemSelector.SelectSlot(0);
                    
                    });
                });
            }
            else
            {
                _shopperConfirmationPanel.Hide();
                // The failure text picks one of three keys the same way, suffix 1 to 3.
                string i2Key = "WANDERER_DLC/WANDERER_NPC_UNSUCCESSFUL_DROP_" + UnityEngine.Random.Range(1, 4);
                _shopperConfirmationPanel.Show(i2Key, false);
            }

            // Runs on both branches; Show enables the panel 0.1 s later, so the failure message
            // above still appears and stays until A hides it.
            _shopperConfirmationPanel.Hide();
            GUIManager.Instance.preventInputPropagation = true;
        }

        /// <summary>
        /// Cancel callback bound by AskForConfirmation.
        /// </summary>
        private void OnCancelCraft()
        {
            DisableDialog();
        }

        /// <summary>
        /// Hides the confirmation and returns focus to the object saved by AskForConfirmation.
        /// </summary>
        private void DisableDialog()
        {
            _shopperConfirmationPanel.Hide();
            EventSystem.current.SetSelectedGameObject(_lastSelectableBeforeCrafting);
            GUIManager.Instance.preventInputPropagation = true;
        }

        /// <summary>
        /// Inspector pair of a weapon type and a sprite; imageByType holds a list of these.
        /// </summary>
        [System.Serializable]
        public struct ImageByType
        {
            public WeaponEquipmentMaster.WeaponType type;
            public Sprite                           image;
        }

        /// <summary>
        /// Switches the crafting image from the blueprint to the weapon sprite cached by the last
        /// selection change, showing the image even if it was hidden.
        /// </summary>
        public void DoItemSwapForCraftingSlot()
        {
            craftingItemImage.enabled = true;
            craftingItemImage.overrideSprite = weaponSprite;
        }
    }
}
