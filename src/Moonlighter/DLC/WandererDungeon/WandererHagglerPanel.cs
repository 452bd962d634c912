/*
 * Runs the wanderer haggler's trade screen, where each offer trades units of a visitor item for
 * units of another item at a fixed ratio. Enable() builds the offer list from HaggleManager and
 * checks each offer against the saved per-item state: its cooldown day and its remaining quantity.
 * It then fills the item selector and pauses the game. Pressing A on an available offer opens a
 * quantity picker, and accepting a quantity builds a new HaggleOffer and hands control to the
 * haggle panel through a coroutine, together with the haggler stored by Enable(rat). When that
 * haggle ends, HaggleEnded writes the remaining quantity back to the save info. Disable() undoes
 * the pause and HUD changes and raises a static event half a second later, unless the move to the
 * haggle panel has cancelled that call.
 */
using DG.Tweening;
using EvsaLin.Languages.I2;
using Moonlighter.DLC.WandererDungeon.Town;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Moonlighter.DLC.WandererDungeon
{
    public class WandererHagglerPanel : Panel
    {
        public delegate void OnWandererHagglerPanelDisableDelegate();
        /// <summary>
        /// Raised by the delayed call that Disable schedules. WaitAndGoToHagglePanel kills that
        /// call, so listeners are not told of a close when the screen is only handing over to the
        /// haggle panel.
        /// </summary>
        public static event OnWandererHagglerPanelDisableDelegate OnWandererHagglerPanelDisable;
        /// <summary>
        /// One shared title, so all haggle tuning fields fall into the same inspector box.
        /// </summary>
        const string _haggleParamsTitle = "Haggle Params";
        [BoxGroup("Shopper Panels")]
        public GameObject shoperQuantityPanelPrefab = null;
        [BoxGroup("Shopper Panels")]
        public Vector2 shoperQuantityPanelInitialPos = new Vector2();
        [BoxGroup("Shopper Panels")]
        public GameObject shoperConfirmationPanelPrefab = null;
        [BoxGroup("Shopper Panels")]
        public Vector2 shoperConfirmationPanelInitialPos = new Vector2();
        [Space()]
        public GameObject blackBackground = null;
        [Space()]
        public int maxUnitsToHaggle;
        [BoxGroup(_haggleParamsTitle)]
        public float mimimumMod = 0.3f;
        [BoxGroup(_haggleParamsTitle)]
        public float insultMod = 0.5f;
        [BoxGroup(_haggleParamsTitle)]
        public float twiceUnitsProb = 0.3f;
        [BoxGroup(_haggleParamsTitle)]
        public float minUnitsForInitialOffer = 6;
        [BoxGroup(_haggleParamsTitle)]
        public float maxUnitsForInitialOffer = 60;
        [BoxGroup(_haggleParamsTitle)]
        public float probWillInventories = 0.85f;
        [BoxGroup(_haggleParamsTitle)]
        public float probNormalItem = 0.15f;
        [BoxGroup("ReferencesForTransition")]
        public GameObject portrait = null;
        [BoxGroup("ReferencesForTransition")]
        public GameObject itemsPanel = null;
        [BoxGroup("ReferencesForTransition")]
        public GameObject buyItemsPanel = null;
        [BoxGroup("ReferencesForTransition")]
        public HagglePanel hagglePanel = null;

        [BoxGroup("References")]
        public ItemSelector itemSelector = null;
        [BoxGroup("References")]
        public Image imageItem = null;
        [BoxGroup("References")]
        public Text textItemName = null;
        [BoxGroup("References")]
        public Text textItemOwned = null;
        [BoxGroup("References")]
        public Text textItemDescription = null;
        [BoxGroup("References")]
        public Text textOwnedRequiredItems = null;

        [BoxGroup("Items references")]
        public GameObject[] ItemsRow = null;
        [BoxGroup("Items references")]
        public Image[] imageItemsForWill = null;
        [BoxGroup("Items references")]
        public Image[] imageItemsForVisitor = null;

        /// <summary>
        /// Indexed by itemSelector.SelectedItemIndex throughout. Enable rebuilds the list each time
        /// the panel opens.
        /// </summary>
        HaggleOffer[] _allHaggleItems; //All inventory items for offer
        /// <summary>
        /// Created in Init and cleared on each Enable. ItemSelector_OnSelectedItemChange searches
        /// it.
        /// </summary>
        List<HaggleOffer> _actualHaggleItems;
        ShoperQuantitySimplePanel _shoperQuantityPanel;
        ShoperConfirmationPanel _shoperConfirmationPanel; //Panel to know ratmans's statement
        /// <summary>
        /// Set by EnableHaggle and read by HaggleEnded, which subtracts it from the saved remaining
        /// quantity.
        /// </summary>
        int _lastQuantityHaggled = 0; //Quantity from player

        /// <summary>
        /// Handle to the delayed close event, kept so the haggle transition can cancel it.
        /// </summary>
        Tween _disableEventCall = null;
        /// <summary>
        /// The show or hide sequence that is currently running, or null once it completes.
        /// WaitAndGoToHagglePanel waits on it.
        /// </summary>
        Sequence _playingSequence = null;

        /// <summary>
        /// Creates and hides both helper panels, then subscribes to selector index changes.
        /// OnDestroy removes that subscription. Enable relies on the list and panels made here, so
        /// Init must run first.
        /// </summary>
        override public void Init()
        {
            base.Init();

            if (shoperQuantityPanelPrefab)
            {
                GameObject tempPanelGO = base.gameObject.AddChild(shoperQuantityPanelPrefab).gameObject;
                _shoperQuantityPanel = tempPanelGO.GetComponent<ShoperQuantitySimplePanel>();

                if (_shoperQuantityPanel)
                {
                    _shoperQuantityPanel.GetRectTransform().anchoredPosition = shoperQuantityPanelInitialPos;
                    // The last sibling is drawn after the other children, so the helper panel
                    // appears on top of them.
                    _shoperQuantityPanel.transform.SetAsLastSibling();

                    _shoperQuantityPanel.SetPanelBlack(blackBackground);
                    _shoperQuantityPanel.Hide();
                }
                else
                {
                    Destroy(tempPanelGO);
                }
            }

            if (shoperConfirmationPanelPrefab)
            {
                GameObject tempPanelGO = base.gameObject.AddChild(shoperConfirmationPanelPrefab).gameObject;
                _shoperConfirmationPanel = tempPanelGO.GetComponent<ShoperConfirmationPanel>();

                if (_shoperConfirmationPanel)
                {
                    _shoperConfirmationPanel.GetRectTransform().anchoredPosition = shoperConfirmationPanelInitialPos;
                    _shoperConfirmationPanel.transform.SetAsLastSibling();
                    _shoperConfirmationPanel.Hide();
                }
                else
                {
                    Destroy(tempPanelGO);
                }
            }

            _actualHaggleItems = new List<HaggleOffer>();

            itemSelector.OnSelectedIndexChange += ItemSelector_OnSelectedIndexChange;
        }

        private void OnDestroy()
        {
            itemSelector.OnSelectedIndexChange -= ItemSelector_OnSelectedIndexChange;
        }

        public void Enable(WandererHaggler rat)
        {
            _hagglerRat = rat;
        }

        override public void Enable()
        {
            base.Enable();

            HUDManager.Instance.HideAllHUDSExceptMoney();

            int gamePlusLevel = GameManager.Instance.GetCurrentGamePlusLevel();

            List<ItemMaster> allCultureItems = ItemDatabase.GetItems(x => x.culture == ItemMaster.Culture.ICT, gamePlusLevel);

            // A fresh set of offers is generated on every Enable from the inspector tuning, the
            // clamp constants and the NPC min/max quantity constants.
            _allHaggleItems = HaggleManager.GetHagglerOffers(new HaggleManager.HaggleParams()
            {
                mimimumMod = mimimumMod,
                insultMod = insultMod,
                twiceUnitsProb = twiceUnitsProb,
                minUnitsForInitialOffer = minUnitsForInitialOffer,
                maxUnitsForInitialOffer = maxUnitsForInitialOffer,
                probWillInventories = probWillInventories,
                probNormalItem = probNormalItem,
                hasToClampItemForVisitorQuantity = true,
                initialClamp = Constants.GetInt("HaggleInitialClamp"),
                minRandomClamp = Constants.GetInt("HaggleMinRandomClamp"),
                maxRandomClamp = Constants.GetInt("HaggleMaxRandomClamp")
            }, Constants.GetInt("HaggleNPCMinQuantity"), Constants.GetInt("HaggleNPCMaxQuantity"));

            // Clears any helper panel left open from a previous visit before the screen fades in.
            _shoperQuantityPanel.Hide();
            _shoperConfirmationPanel.Hide();

            ShowWithEase(Ease.Linear);

            _actualHaggleItems.Clear();

            // Saved entries are matched to offers by comparing the string itemForWill with
            // ItemForWill.name.
            WandererDLCHagglerSaveInfo haggleInfo = WandererDLCController.Instance.saveInfo.hagglerInfo;

            ItemMaster[] willOffers = System.Array.ConvertAll(_allHaggleItems, x => x.ItemForWill);

            // An offer is selectable only when its cooldown day has been reached and its saved
            // remaining quantity is not zero. For example, daysToTurnActive 5 with daysPassed 4
            // gives false, and daysPassed 5 with 3 remaining gives true.
            bool[] availableItems = _allHaggleItems.Select(x => 
            {
                return (haggleInfo.alreadyHaggledItems.FirstOrDefault(y => y.itemForWill == x.ItemForWill.name).daysToTurnActive <= GameManager.Instance.currentGameSlot.daysPassed) 
                && (haggleInfo.alreadyHaggledItems.FirstOrDefault(y => y.itemForWill == x.ItemForWill.name).itemForWillQuantity != 0); 
            }).ToArray();

            // The quantity shown is 0 while the offer is on cooldown. Otherwise it is the offer's
            // full ItemForWillQuantity, not the saved remaining amount.
            int[] availableQuantities = System.Array.ConvertAll(_allHaggleItems, x =>
            {
                return haggleInfo.alreadyHaggledItems.FirstOrDefault(y => y.itemForWill == x.ItemForWill.name).daysToTurnActive > GameManager.Instance.currentGameSlot.daysPassed ?
                    0 : x.ItemForWillQuantity;
            });

            // Every offer goes into tab 0, and the first slot is selected.
            itemSelector.SetTabInfo(0, "Haggle Items", willOffers, availableItems, null, availableQuantities);
            itemSelector.SelectTab(0);
            itemSelector.SelectIndex(0);

            // The game stays paused while the screen is open. Disable unpauses it.
            GameManager.Instance.PauseGame();

            // Removing the handler before adding it stops repeated Enable calls from subscribing
            // HaggleEnded twice. HaggleEnded also unsubscribes itself.
            hagglePanel.OnHaggleEnded -= HaggleEnded;
            hagglePanel.OnHaggleEnded += HaggleEnded;
        }

        /// <summary>
        /// Closes the screen: hides any open helper panel, slides the layout out, unpauses the
        /// game, restores the HUD and schedules the close event.
        /// </summary>
        override public void Disable()
        {
            itemSelector.DeselectSlot();
            
            base.Disable();

            if (_shoperConfirmationPanel.IsActive())
            {
                _shoperConfirmationPanel.Hide();
            }

            if (_shoperQuantityPanel.IsActive())
            {
                _shoperQuantityPanel.Hide();
            }

            HideWithEase(Ease.Linear, 0);

            GameManager.Instance.UnpauseGame();

            HUDManager.Instance.ShowAll();

            // The third argument makes the delay ignore time scale. The half second matches the
            // default duration of the slide-out.
            _disableEventCall = DOVirtual.DelayedCall(0.5f, delegate ()
            {
                if (OnWandererHagglerPanelDisable != null)
                {
                    OnWandererHagglerPanelDisable();
                }
            }, true);
        }

        /// <summary>
        /// Input is blocked until the sequence completes. Every Join tween starts at the same time.
        /// SetUpdate(true) makes the sequence ignore Time.timeScale.
        /// </summary>
        public void ShowWithEase(Ease e, float duration = 0.5f)
        {
            blockInput = true;
            receiveInput = false;

            // The canvas is enabled and alpha set to 0, so the fade always starts from invisible.
            GetComponent<Canvas>().enabled = true;
            
            GetComponent<CanvasGroup>().alpha = 0;

            _playingSequence = DOTween.Sequence()
                                        .Join(portrait.GetRectTransform().DOAnchorPos3D(new Vector3(-200, -13, 0), duration))
                                        .Join(itemsPanel.GetRectTransform().DOAnchorPos3D(new Vector3(-7, 57.5f, 0), duration))
                                        .Join(buyItemsPanel.GetRectTransform().DOAnchorPos3D(new Vector3(-30, 35, 0), duration))
                                        .Join(GetComponent<CanvasGroup>().DOFade(1, duration))
                                        .SetUpdate(true)
                                        .OnComplete(() =>
                                        {
                                            blockInput = false;
                                            receiveInput = true;
                                            _playingSequence = null;
                                            // Hides the quantity panel again in case it was opened
                                            // while the slide-in was still running.
                                            if (_shoperQuantityPanel.IsActive())
                                            {
                                                _shoperQuantityPanel.Hide();
                                            }
                                        });
        }

        /// <summary>
        /// Every Insert uses the same delay, so the three panels slide off screen and the fade runs
        /// together, starting after that delay.
        /// </summary>
        public void HideWithEase(Ease e, float delay, float duration = 0.5f)
        {
            blockInput = true;
            receiveInput = false;

            GetComponent<Canvas>().enabled = true;

            // Alpha is reset to 1, so the fade always starts from fully visible.
            GetComponent<CanvasGroup>().alpha = 1;
            
            _playingSequence = DOTween.Sequence()
                                        .Insert(delay, portrait.GetRectTransform().DOAnchorPos3D(new Vector3(-590, -13, 0), duration))
                                        .Insert(delay, itemsPanel.GetRectTransform().DOAnchorPos3D(new Vector3(-420, 57.5f, 0), duration))
                                        .Insert(delay, buyItemsPanel.GetRectTransform().DOAnchorPos3D(new Vector3(300, 35, 0), duration))
                                        .Insert(delay, GetComponent<CanvasGroup>().DOFade(0, duration))
                                        .OnComplete(() =>
                                        {
                                            _playingSequence = null;
                                            base.Disable();
                                        });
        }

        public void EnableInputForNPC()
        {
        }

        /// <summary>
        /// A closes the confirmation panel if it is open. Otherwise, when the quantity panel is
        /// closed, it acts on the selected offer. It returns true whenever the base panel accepted
        /// the press, whatever happened here.
        /// </summary>
        public override bool OnAButtonPressed(bool repeated = false)
        {
            if (base.OnAButtonPressed(repeated))
            {
                if (_shoperConfirmationPanel.IsActive())
                {
                    HideConfirmationPanel();
                }
                else if (_shoperQuantityPanel.IsActive() == false)
                {
                    int currentItemIndex = itemSelector.SelectedItemIndex;
                    // An index past the offer list does nothing.
                    if (currentItemIndex < _allHaggleItems.Length)
                    {
                        GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;
                        HaggleOffer acceptedOffer = _allHaggleItems[currentItemIndex];
                        WandererDLCHagglerSaveInfo haggle = WandererDLCController.Instance.saveInfo.hagglerInfo;
                        HaggleOfferSaveInfo info = haggle.alreadyHaggledItems.Find(x => x.itemForWill == acceptedOffer.ItemForWill.name);
                        // The same availability test as in Enable. When it passes, the quantity
                        // picker opens with the offer's full quantity as its maximum.
                        if ((info.daysToTurnActive <= GameManager.Instance.currentGameSlot.daysPassed) && (
                            haggle.alreadyHaggledItems.FirstOrDefault(y => y.itemForWill == acceptedOffer.ItemForWill.name).itemForWillQuantity != 0))
                        {
                            EnableSuccessfulCraftDialog(acceptedOffer.ItemForWill, acceptedOffer.ItemForWillQuantity);
                        }
                        else if (haggle.alreadyHaggledItems.Find(x => x.itemForWill == acceptedOffer.ItemForWill.name) != null)
                        {
                            string key = string.Empty;

                            // For example, expireDay 10 with daysPassed 7 gives 3.
                            int daysLeft = haggle.expireDay - currentGameSlot.daysPassed;

                            do
                            {
                                key = "WANDERER_DLC/RATMAN_NO_MORE_LEFT_" + UnityEngine.Random.Range(1, 7).ToString();
                            } while (key == "WANDERER_DLC/RATMAN_NO_MORE_LEFT_1" && daysLeft <= 0);

                            _shoperConfirmationPanel.Show(string.Empty, false);
                            // Replaces the {[DAYS_LEFT]} placeholder in the localized line with
                            // the computed day count.
                            _shoperConfirmationPanel.text.text = Localization.Get(key).Replace("{[DAYS_LEFT]}", daysLeft.ToString());
                            EventSystem.current.SetSelectedGameObject(null);
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// B closes the topmost layer first: the confirmation panel, then the quantity panel, and
        /// only after those the whole screen.
        /// </summary>
        public override bool OnBButtonPressed()
        {
            if (base.OnBButtonPressed())
            {
                if (_shoperConfirmationPanel.IsActive())
                {
                    HideConfirmationPanel();
                }
                else if (_shoperQuantityPanel.IsActive())
                {
                    OnCancelQuantity();
                }
                else
                {
                    // Input is turned off before Disable so that no more presses are handled
                    // during the slide-out.
                    receiveInput = false;
                    Disable();
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Y closes the whole screen at once. Disable hides any helper panel that is still open.
        /// </summary>
        public override bool OnYButtonPressed()
        {
            if (base.OnYButtonPressed())
            {
                receiveInput = false;
                Disable();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds the offer whose ItemForWill is the selected item. A null item clears the details
        /// pane.
        /// </summary>
        void ItemSelector_OnSelectedItemChange(ItemMaster master)
        {
            if (master == null)
            {
                SetEmptyInfo();
                return;
            }

            SetInfo(_actualHaggleItems.Find(x => x.ItemForWill == master));
        }

        /// <summary>
        /// A negative or out-of-range index clears the pane instead of indexing into the offer
        /// array.
        /// </summary>
        void ItemSelector_OnSelectedIndexChange(int index)
        {
            if (index >= _allHaggleItems.Length || index < 0)
            {
                SetEmptyInfo();
                return;
            }

            SetInfo(_allHaggleItems[index]);
        }

        /// <summary>
        /// Blanks the large item view and every ratio row slot on both sides.
        /// </summary>
        void SetEmptyInfo()
        {
            imageItem.overrideSprite = null;
            textItemName.text = string.Empty;
            textItemOwned.text = string.Empty;
            textItemDescription.text = string.Empty;

            System.Array.ForEach(imageItemsForWill, x =>
            {
                SetEmptyItemGUI(x);
            });

            System.Array.ForEach(imageItemsForVisitor, x =>
            {
                SetEmptyItemGUI(x);
            });
        }

        void SetEmptyItemGUI(Image image)
        {
            image.overrideSprite = null;
            Text text = image.GetComponentInChildren<Text>();
            if (text)
            {
                text.text = string.Empty;
            }
        }

        /// <summary>
        /// Fills the details pane for one offer. It takes the ratio from the offer's saved entry
        /// and builds one row per unit, up to the offer's quantity.
        /// </summary>
        void SetInfo(HaggleOffer haggle)
        {
            Sprite spriteForWill = ItemDatabase.GetSprite(haggle.ItemForWill);
            Sprite spriteForVisitor = ItemDatabase.GetSprite(haggle.ItemForVisitor);

            imageItem.overrideSprite = spriteForWill;

            textItemName.text = haggle.ItemForWill.displayName;

            // The "#." format prints zero as an empty string, so the next check rewrites the zero
            // count as "0".
            textItemOwned.text = $"{Localization.Get("ITEMS_OWNED")} { ShopManager.Instance.GetItemCount(haggle.ItemForWill).ToString("#.")}";

            if (ShopManager.Instance.GetItemCount(haggle.ItemForWill) == 0)
            {
                textItemOwned.text = $"{Localization.Get("ITEMS_OWNED")} 0";
            }

            if (textOwnedRequiredItems)
            {
                textOwnedRequiredItems.text = $"{ShopManager.Instance.GetItemCount(haggle.ItemForVisitor).ToString("#.")}";
            }

            (textItemName as Object).name = haggle.ItemForWill.name;
            textItemDescription.text = Localization.Get(haggle.ItemForWill.descriptionKey);
            if (textOwnedRequiredItems)
            {
                textOwnedRequiredItems.text = $"{ShopManager.Instance.GetItemCount(haggle.ItemForVisitor)}";
            }

            // The ratio is the number of visitor items asked for each single unit of the offered
            // item.
            int haggleRatio = WandererDLCController.Instance.saveInfo.hagglerInfo.alreadyHaggledItems.Find(x => x.itemForWill == haggle.ItemForWill.name).itemRatio;
            // Hides the required-items block when the offer has no units left.
            textOwnedRequiredItems.transform.parent.parent.gameObject.SetActive(haggle.ItemForWillQuantity != 0);

            // Row i pairs i+1 offered units with ratio*(i+1) visitor units. For example, with
            // ratio 3 while owning 7 visitor items, the rows ask 3 and 6 in black and 9 in red.
            for (int i = 0; i < imageItemsForWill.Length; i++)
            {
                // With nothing left, the first three rows are cleared and hidden and the loop
                // stops.
                if (i == 0 && haggle.ItemForWillQuantity == 0)
                {
                    SetEmptyItemGUI(imageItemsForVisitor[0]);
                    SetEmptyItemGUI(imageItemsForWill[0]);
                    ItemsRow[0].SetActive(false);
                    SetEmptyItemGUI(imageItemsForVisitor[1]);
                    SetEmptyItemGUI(imageItemsForWill[1]);
                    ItemsRow[1].SetActive(false);
                    SetEmptyItemGUI(imageItemsForVisitor[2]);
                    SetEmptyItemGUI(imageItemsForWill[2]);
                    ItemsRow[2].SetActive(false);

                    break;
                }

                // Rows past the offer quantity are hidden. A quantity of 2 shows only rows 0 and
                // 1.
                if (i < haggle.ItemForWillQuantity)
                {
                    SetItemGUI(imageItemsForVisitor[i], spriteForVisitor, haggleRatio * (i + 1), haggleRatio * (i + 1) <= ShopManager.Instance.GetItemCount(haggle.ItemForVisitor));
                    SetItemGUI(imageItemsForWill[i], spriteForWill, i + 1, true);
                    ItemsRow[i].SetActive(true);
                }
                else
                {
                    SetEmptyItemGUI(imageItemsForVisitor[i]);
                    SetEmptyItemGUI(imageItemsForWill[i]);
                    ItemsRow[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Shows a sprite and count in one row slot. The count is red when the player holds too few
        /// items and black otherwise.
        /// </summary>
        void SetItemGUI(Image image, Sprite sprite, int quantity, bool haveEnoughItems)
        {
            image.overrideSprite = sprite;
            Text text = image.GetComponentInChildren<Text>();
            if (text)
            {
                text.text = quantity.ToString("#.");
            }
            text.color = !haveEnoughItems ? Color.red : Color.black;
        }

        /// <summary>
        /// Samples Perlin noise at x = seed and y = (day*windowSize + offset) scaled, so the same
        /// inputs always give the same count. Noise in [0,1] maps to 1 through maxUnitsToHaggle+1.
        /// With maxUnitsToHaggle 5 and noise 0.5, (int)2.5 + 1 = 3.
        /// </summary>
        int GetQuantityForDay(int seed, int day, int windowSize, int offset)
        {
            float coordinateX = seed;
            float coordinateY = ((day * windowSize) + offset) * 2.679688f;
            float noiseValue = Mathf.PerlinNoise(coordinateX, coordinateY);
            float scaledNoiseValue = Mathf.Clamp(noiseValue, 0f, 1f);
            return ((int)(scaledNoiseValue * maxUnitsToHaggle)) + 1;
        }

        /// <summary>
        /// Set by Enable(rat) and passed to GoToHagglePanel.
        /// </summary>
        WandererHaggler _hagglerRat = null;

        /// <summary>
        /// Opens the quantity picker capped at maxQuantity and connects its accept and cancel
        /// callbacks to this panel.
        /// </summary>
        void EnableSuccessfulCraftDialog(ItemMaster master, int maxQuantity)
        {
            _shoperQuantityPanel.Show(master, maxQuantity);
            _shoperQuantityPanel.SetPanelBlack(blackBackground);
            _shoperQuantityPanel.SetAcceptCallback(OnAcceptQuantity);
            _shoperQuantityPanel.SetCancelCallback(OnCancelQuantity);
        }

        /// <summary>
        /// Takes the quantity the player chose and starts the haggle for the currently selected
        /// offer.
        /// </summary>
        void OnAcceptQuantity(int quantity)
        {
            int currentItemIndex = itemSelector.SelectedItemIndex;
            HaggleOffer acceptedOffer = _allHaggleItems[currentItemIndex];
            List<ItemStack> itemsForHaggle = HeroMerchant.Instance.heroMerchantInventory.GetAllItems().FindAll(x => x.master == acceptedOffer.ItemForVisitor);

            EnableHaggle(quantity);
        }

        /// <summary>
        /// Runs once per haggle because it unsubscribes itself. Success subtracts the haggled
        /// quantity, clamped to 0..999, so 5 remaining minus 2 haggled leaves 3. Failure sets the
        /// quantity to 0, which makes the offer unavailable on the next Enable. The offer is found
        /// from the current selector index.
        /// </summary>
        private void HaggleEnded(bool success)
        {
            hagglePanel.OnHaggleEnded -= HaggleEnded;

            int currentItemIndex = itemSelector.SelectedItemIndex;
            HaggleOffer selectedOffer = _allHaggleItems[currentItemIndex];

            WandererDLCHagglerSaveInfo haggleInfo = WandererDLCController.Instance.saveInfo.hagglerInfo;

            HaggleOfferSaveInfo info = haggleInfo.alreadyHaggledItems.Find(x => x.itemForWill == selectedOffer.ItemForWill.name);
            if (info != null)
            {
                info.itemForWillQuantity = !success ? 0 : Mathf.Clamp(info.itemForWillQuantity - _lastQuantityHaggled, 0, 999);
            }
        }

        /// <summary>
        /// Builds the offer the haggle panel will negotiate. The visitor quantity is the ratio
        /// times the chosen quantity, so ratio 3 for 4 units asks 12. The previous Tries count is
        /// carried over.
        /// </summary>
        void EnableHaggle(int quantity)
        {
            EventSystem.current.SetSelectedGameObject(null);

            _lastQuantityHaggled = quantity;

            int currentItemIndex = itemSelector.SelectedItemIndex;

            HaggleOffer selectedOffer = _allHaggleItems[currentItemIndex];

            ItemMaster itemForWillEvent = selectedOffer.ItemForWill;
            int itemForWillQuantityEvent = quantity;
            int itemRatio = selectedOffer.ItemRatio;

            HaggleOffer offer = HaggleManager.GetNewHaggleOffer(new HaggleManager.HaggleParams() {
                itemForWill = itemForWillEvent,
                itemForWillQuantity = itemForWillQuantityEvent,
                itemForVisitor = selectedOffer.ItemForVisitor,
                itemForVisitorQuantity = itemRatio * itemForWillQuantityEvent,
                mimimumMod = mimimumMod,
                insultMod = insultMod,
                twiceUnitsProb = twiceUnitsProb,
                minUnitsForInitialOffer = minUnitsForInitialOffer,
                maxUnitsForInitialOffer = maxUnitsForInitialOffer,
                probWillInventories = probWillInventories,
                probNormalItem = probNormalItem,
                hasToClampItemForVisitorQuantity = true,
                tries = selectedOffer.Tries,
                initialClamp = Constants.GetInt("HaggleInitialClamp"),
                minRandomClamp = Constants.GetInt("HaggleMinRandomClamp"),
                maxRandomClamp = Constants.GetInt("HaggleMaxRandomClamp")
            });

            StartCoroutine(WaitAndGoToHagglePanel(offer));
        }

        /// <summary>
        /// Hides the helper panels and disables this panel through GUIManager with panel changes
        /// blocked. It kills any pending close event, waits one frame and opens the haggle panel.
        /// It then waits for a running show or hide sequence to finish.
        /// </summary>
        IEnumerator WaitAndGoToHagglePanel(HaggleOffer haggle)
        {
            if (_shoperQuantityPanel.IsActive())
            {
                _shoperQuantityPanel.Hide();
            }
            if (_shoperConfirmationPanel.IsActive())
            {
                _shoperConfirmationPanel.Hide();
            }

            GUIManager.Instance.PreventPanelChange();
            GUIManager.Instance.DisableCurrentPanel();

            if (_disableEventCall != null)
            {
                _disableEventCall.Kill(false);
                _disableEventCall = null;
            }
            yield return null;

            GUIManager.Instance.GoToHagglePanel(haggle, _hagglerRat);
            
            if (_playingSequence != null)
            {
                yield return _playingSequence.WaitForCompletion();
            }
            yield return null;
        }

        void OnCancelQuantity()
        {
            _shoperQuantityPanel.Hide();
        }

        /// <summary>
        /// After the confirmation panel closes, the current index is selected again so the selector
        /// returns to the same offer.
        /// </summary>
        void HideConfirmationPanel()
        {
            _shoperConfirmationPanel.Hide();
            itemSelector.SelectIndex(itemSelector.SelectedItemIndex);
        }
    }
}
