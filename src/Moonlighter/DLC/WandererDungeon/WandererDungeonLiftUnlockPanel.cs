/*
 * Runs the lift-unlock shop for the current Wanderer dungeon floor. Enable(npc) must be called
 * before Enable(), because it fetches the floor's payment, and every later check reads that
 * payment. Enable() shows the recipe panel, which lists the gold, slime and cursed chest item
 * costs, and opens a portrait dialog whose accept action depends on whether the player can afford
 * it. On the payment panel the right bumper moves cursed items between the bag and the two lift
 * slots. Confirming needs exact slot quantities plus enough gold and slimes, and ConfirmPayment
 * consumes them, raises onFloorUnlocked and closes the panel. Input is gated by receiveInput and
 * blockInput while fades and item animations run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using Sirenix.OdinInspector;

namespace Moonlighter.DLC.WandererDungeon
{
    /// <summary>
    /// Bag slots, utility slots, darkLayer, currentSelectedSlot, MoveToBag and the receiveInput and
    /// blockInput flags come from InventoryPanel. This class only rewires them for the two lift
    /// payment slots.
    /// </summary>
    public class WandererDungeonLiftUnlockPanel : InventoryPanel
    {
        /// <summary>
        /// Maps a dungeon level to its floor icon. SetupRecipePanel searches this list with
        /// List.Find, so a level with no entry yields a default struct whose sprite is null.
        /// </summary>
        [Serializable]
        public struct ImagesForFloors
        {
            public int floor;
            public Sprite sprite;
        }

        /// <summary>
        /// Static, so subscribers hear unlocks from any instance. ConfirmPayment null-checks it
        /// before invoking it with the dungeon level that was just paid for.
        /// </summary>
        public static Action<int> onFloorUnlocked;

        [BoxGroup("Panel References")]
        [Space]
        public GameObject recipePanel;
        [BoxGroup("Panel References")]
        public GameObject paymentPanel;
        [BoxGroup("Panel References")]
        public GameObject shopperConfirmationPanel;
        [BoxGroup("Panel References")]
        public GameObject shopperConfirmationPanelPortrait;
        [BoxGroup("Panel References")]
        public Vector2 shopperConfirmationPanelInitialPosition;

        [BoxGroup("Recipe Panel")]
        [Space]
        public List<ImagesForFloors> imagesForFloors;
        [BoxGroup("Recipe Panel")]
        public GameObject DarkSideLayer;
        [BoxGroup("Recipe Panel")]
        public Image floorIcon;
        [BoxGroup("Recipe Panel")]
        public Text floorText;
        [BoxGroup("Recipe Panel")]
        public Text requiredGold;
        [BoxGroup("Recipe Panel")]
        public Text requiredSlimes;
        [BoxGroup("Recipe Panel")]
        public Text requiredChestItems2;
        [BoxGroup("Recipe Panel")]
        public Text ownedChestItems2;
        [BoxGroup("Recipe Panel")]
        public Text requiredChestItems;
        [BoxGroup("Recipe Panel")]
        public Text ownedChestItems;
        [BoxGroup("Recipe Panel")]
        public Image hintForChest1;
        [BoxGroup("Recipe Panel")]
        public Image hintForChest2;
        [BoxGroup("Recipe Panel")]
        public Sprite HintValid;
        [BoxGroup("Recipe Panel")]
        public Sprite HintInvalid;

        [BoxGroup("Payment Panel")]
        [Space]
        public InventorySlotGUI chestItemSlot2;
        [BoxGroup("Payment Panel")]
        public InventorySlotGUI chestItemSlot;
        [BoxGroup("Payment Panel")]
        public Text goldTextbox;
        [BoxGroup("Payment Panel")]
        public Text slimeTextbox;
        [BoxGroup("Payment Panel")]
        public Button confirmButton;
        [BoxGroup("Payment Panel")]
        public WandererDungeonLiftUnlock_DecoratorsController decoratorsController;

        /// <summary>
        /// Set by Enable(npc). Used to fetch the payment, to report success and to unblock the NPC
        /// after Disable.
        /// </summary>
        private WandererDungeonLiftUnlock _npcReference;
        /// <summary>
        /// A runtime copy of shopperConfirmationPanel, created once in Enable() and reused on later
        /// openings.
        /// </summary>
        private ShoperConfirmationPanel _confirmationPanel;
        /// <summary>
        /// Taken straight from the assigned scene object, not instantiated. It shows the NPC
        /// dialogs with accept and cancel callbacks.
        /// </summary>
        private ShoperConfirmationPanel _confirmationPanelPortrait;
        /// <summary>
        /// Captured once per Enable(npc) call for the floor current at that moment. A level change
        /// without a new Enable(npc) leaves stale costs.
        /// </summary>
        private WandererDungeonLiftUnlock.SPaymentElement _paymentInfo;

        public override void Init()
        {
            base.Init();

            // Without a confirmation panel prefab, the panel's GameObject is activated and Init
            // returns early.
            if (shopperConfirmationPanel == null)
            {
                gameObject.SetActive(true);
                return;
            }
        }

        /// <summary>
        /// Must run before Enable(), since SetupRecipePanel, SetupPaymentPanel and every
        /// requirement check read _paymentInfo.
        /// </summary>
        public void Enable(WandererDungeonLiftUnlock npc)
        {
            _npcReference = npc;

            int currentFloor = DungeonManager.Instance.level;
            _paymentInfo = _npcReference.GetPaymentFor(currentFloor);
        }

        public override void Enable()
        {
            base.Enable();

            // The null check on _confirmationPanel makes instantiation happen only on the first
            // Enable. Parenting under the first child and moving to last sibling draws it above
            // that child's other UI, and it starts hidden.
            if ((shopperConfirmationPanel != null) && (_confirmationPanel == null))
            {
                _confirmationPanel = Instantiate(shopperConfirmationPanel).GetComponent<ShoperConfirmationPanel>();
                _confirmationPanel.GetRectTransform().anchoredPosition = shopperConfirmationPanelInitialPosition;
                _confirmationPanel.transform.SetParent(transform.GetChild(0));
                _confirmationPanel.transform.SetAsLastSibling();
                _confirmationPanel.Hide();
            }
            if ((shopperConfirmationPanelPortrait != null) && (_confirmationPanelPortrait == null))
            {
                // The portrait panel is resolved once and then cached.
                _confirmationPanelPortrait = shopperConfirmationPanelPortrait.GetComponent<ShoperConfirmationPanel>();
            }
            if (_confirmationPanel.IsActive())
            {
                _confirmationPanel.Hide();
            }

            // The order matters: the recipe panel is shown first, then filled, which also opens
            // the portrait dialog, and then the payment panel is reset so confirm starts disabled.
            ShowRecipePanel();
            SetupRecipePanel();
            SetupPaymentPanel();

            RecalculateSlotNavigation();

            // Input stays off for 0.25 seconds, matching the recipe fade-in. The delayed call then
            // re-enables it and pauses the game with a zero argument.
            receiveInput = false;

            DOVirtual.DelayedCall(0.25f, () =>
            {
                receiveInput = true;
                GameManager.Instance.PauseGame(0f);
            });

            // ShowRecipePanel has just deactivated darkLayer. Setting its alpha here readies it
            // for ShowPaymentPanel, which reactivates it.
            darkLayer.GetComponent<CanvasGroup>().alpha = 1;
            HUDManager.Instance.HideAllHUDSExceptMoney();
            HUDManager.Instance.wandererFeedback.PlayHideAnimation(true);
        }

        /// <summary>
        /// Tears down in reverse: slots are emptied, panels are hidden, the HUD is restored, the
        /// game is unpaused, and the NPC is unblocked only after a 0.25 second delay.
        /// </summary>
        public override void Disable()
        {
            base.Disable();

            // Each lift slot gets DropItem and then an explicit ClearSlot, so neither keeps a
            // stack reference when the panel reopens.
            chestItemSlot2.DropItem();
            ClearSlot(chestItemSlot2);
            chestItemSlot.DropItem();
            ClearSlot(chestItemSlot);

            DarkSideLayer.SetActive(false);
            recipePanel.SetActive(false);
            paymentPanel.SetActive(false);
            _confirmationPanel.Hide();
            HideSubPanels();

            darkLayer.GetComponent<CanvasGroup>().alpha = 0;

            HUDManager.Instance.ShowAll(false);
            GUIManager.Instance.AllowPanelChange();
            HUDManager.Instance.KillAllItemAnimations();
            GameManager.Instance.UnpauseGame();

            // The NPC is released after the delay rather than at once.
            DOVirtual.DelayedCall(0.25f, () =>
            {
                _npcReference.UnblockNPC();
            });
        }

        /// <summary>
        /// Also runs from the inspector context menu. It first installs placement filters on the
        /// lift slots and then wraps controller navigation between the bag's top and bottom rows
        /// and the utility slots.
        /// </summary>
        [ContextMenu("RecalculateSlotNavigation")]
        protected override void RecalculateSlotNavigation()
        {
            // Setup Position Filters
            LiftInventorySlotGUI slotGui1 = chestItemSlot as LiftInventorySlotGUI;
            LiftInventorySlotGUI slotGui2 = chestItemSlot2 as LiftInventorySlotGUI;
            if (slotGui1)
            {
                // Both lift slots reject a stack whose master already sits in either slot, so the
                // two slots can't hold the same item type.
                slotGui1.CanPlaceItemAppend = (stack) => !IsItemAlreadyInLift(stack);
            }
            if (slotGui2)
            {
                slotGui2.CanPlaceItemAppend = (stack) => !IsItemAlreadyInLift(stack);
            }

            // Bag Navigation
            int utilityIndex;
            Selectable selectable;
            Navigation navigation;
            // The utility target depends on unlocks. Mirror unlocked picks index 0, otherwise 1.
            // Emblem unlocked picks index 2, otherwise 1. For example, with the mirror locked and
            // the emblem unlocked, bag slots 0 and 1 go up to utility 1, and slots 3 and 4 go up
            // to utility 2.
            utilityIndex = HeroMerchant.Instance.UnlockedMirror ? 0 : 1;
            selectable = slots[0].GetComponent<Selectable>();
            // Navigation is a struct, so it is copied, edited and assigned back. Editing
            // selectable.navigation in place would not stick.
            navigation = selectable.navigation;
            navigation.selectOnUp = utilitySlots[utilityIndex].GetComponent<Selectable>();
            selectable.navigation = navigation;
            utilityIndex = HeroMerchant.Instance.UnlockedMirror ? 0 : 1;
            selectable = slots[1].GetComponent<Selectable>();
            navigation = selectable.navigation;
            navigation.selectOnUp = utilitySlots[utilityIndex].GetComponent<Selectable>();
            selectable.navigation = navigation;
            utilityIndex = HeroMerchant.Instance.UnlockedEmblem ? 2 : 1;
            selectable = slots[3].GetComponent<Selectable>();
            navigation = selectable.navigation;
            navigation.selectOnUp = utilitySlots[utilityIndex].GetComponent<Selectable>();
            selectable.navigation = navigation;
            utilityIndex = HeroMerchant.Instance.UnlockedEmblem ? 2 : 1;
            selectable = slots[4].GetComponent<Selectable>();
            navigation = selectable.navigation;
            navigation.selectOnUp = utilitySlots[utilityIndex].GetComponent<Selectable>();
            selectable.navigation = navigation;

            // The bottom-row bag slots 15, 16, 18 and 19 wrap down to the same utility slots as
            // their top-row columns. Slots 2 and 17 are not rewired here.
            utilityIndex = HeroMerchant.Instance.UnlockedMirror ? 0 : 1;
            selectable = slots[15].GetComponent<Selectable>();
            navigation = selectable.navigation;
            navigation.selectOnDown = utilitySlots[utilityIndex].GetComponent<Selectable>();
            selectable.navigation = navigation;
            utilityIndex = HeroMerchant.Instance.UnlockedMirror ? 0 : 1;
            selectable = slots[16].GetComponent<Selectable>();
            navigation = selectable.navigation;
            navigation.selectOnDown = utilitySlots[utilityIndex].GetComponent<Selectable>();
            selectable.navigation = navigation;
            utilityIndex = HeroMerchant.Instance.UnlockedEmblem ? 2 : 1;
            selectable = slots[18].GetComponent<Selectable>();
            navigation = selectable.navigation;
            navigation.selectOnDown = utilitySlots[utilityIndex].GetComponent<Selectable>();
            selectable.navigation = navigation;
            utilityIndex = HeroMerchant.Instance.UnlockedEmblem ? 2 : 1;
            selectable = slots[19].GetComponent<Selectable>();
            navigation = selectable.navigation;
            navigation.selectOnDown = utilitySlots[utilityIndex].GetComponent<Selectable>();
            selectable.navigation = navigation;
        }

        /// <summary>
        /// Both panels start at zero alpha, and only the recipe panel fades in. Input returns when
        /// the 0.25 second fade completes.
        /// </summary>
        private void ShowRecipePanel()
        {
            receiveInput = false;
            _confirmationPanel.Hide();

            paymentPanel.SetActive(false);
            recipePanel.SetActive(true);

            // The recipe view uses the side dark layer instead of the full darkLayer.
            // ShowPaymentPanel swaps them back.
            darkLayer.SetActive(false);
            DarkSideLayer.SetActive(true);

            recipePanel.GetComponent<CanvasGroup>().alpha = 0;
            paymentPanel.GetComponent<CanvasGroup>().alpha = 0;
            recipePanel.GetComponent<CanvasGroup>().DOFade(1.0f, 0.25f)
                .OnComplete(() =>
                {
                    receiveInput = true;
                });
        }

        private void SetupRecipePanel()
        {
            int floor = DungeonManager.Instance.level;
            // Shows the icon for the current level, taken from imagesForFloors.
            floorIcon.overrideSprite = imagesForFloors.Find(x => x.floor == floor).sprite;

            var playerInventory = HeroMerchant.Instance.heroMerchantInventory.GetAllItems();
            // Counts matching stacks, not units. Three stacks of one cursed item each, or three
            // different stacks of any size, both count as 3.
            int cursedItemsCount = playerInventory.FindAll(stack => IsChestCursedItem(stack)).Count;

            bool hasRequirementForGold = HeroMerchant.Instance.heroMerchantStats.gold.Value >= _paymentInfo.goldQuantity;
            bool hasRequirementForSlimes = HeroMerchant.Instance.heroMerchantStats.slimeCoins.Value >= _paymentInfo.slimeQuantity;
            bool hasRequirementForChestItems = cursedItemsCount >= _paymentInfo.chestItemQuantity;
            // The second requirement needs enough items for both slots together. For example, with
            // chestItemQuantity 2, chestItem2Quantity 1 and 2 cursed stacks owned, hint 1 is
            // valid, hint 2 is invalid (2 < 3), and the dialog receives false.
            bool hasRequirementForChestItems2 = cursedItemsCount >= _paymentInfo.chestItem2Quantity + _paymentInfo.chestItemQuantity;

            // The level is zero-based, so level 0 is displayed as floor 1.
            floorText.text = (DungeonManager.Instance.level + 1).ToString();
            requiredGold.text = _paymentInfo.goldQuantity.ToString();
            requiredSlimes.text = _paymentInfo.slimeQuantity.ToString();
            requiredChestItems2.text = _paymentInfo.chestItem2Quantity.ToString();
            requiredChestItems.text = _paymentInfo.chestItemQuantity.ToString();
            ownedChestItems.text = cursedItemsCount.ToString();
            ownedChestItems2.text = cursedItemsCount.ToString();
            hintForChest1.overrideSprite = (hasRequirementForChestItems) ? HintValid : HintInvalid;
            hintForChest2.overrideSprite = (hasRequirementForChestItems2) ? HintValid : HintInvalid;

            // Only gold, slimes and the combined item count decide which accept action the dialog
            // gets.
            ShowRecipeCompleteDialog(hasRequirementForGold && hasRequirementForSlimes && hasRequirementForChestItems2);
        }

        private void SetupPaymentPanel()
        {
            goldTextbox.text = _paymentInfo.goldQuantity.ToString();
            slimeTextbox.text = _paymentInfo.slimeQuantity.ToString();
            // Confirm stays disabled until ValidateConfirmButton finds the lift slots filled
            // correctly.
            confirmButton.interactable = false;
        }

        public void ShowRecipeIncompleteDialog()
        {
            // Integer Random.Range excludes its maximum, so the key suffix is 1, 2 or 3.
            string dialog = "WANDERER_DLC/WANDERER_NPC_UNSUCCESSFUL_DROP_" + UnityEngine.Random.Range(1, 4);
            _confirmationPanelPortrait.Show(dialog, false);
        }

        /// <summary>
        /// Accepting goes to the payment panel when everything is affordable, and otherwise to the
        /// "unsuccessful" line. Cancelling closes the whole panel through Disable.
        /// </summary>
        public void ShowRecipeCompleteDialog(bool hasAllIngredients)
        {
            Action onAccept = null;
            if (hasAllIngredients) onAccept = ShowPaymentPanel;
            else onAccept = ShowRecipeIncompleteDialog;
            string dialog = "WANDERER_DLC/WANDERER_NPC_BUY_CONFIRMATION_" + UnityEngine.Random.Range(1, 4);
            _confirmationPanelPortrait.Show(dialog, true);
            _confirmationPanelPortrait.SetAcceptCallback(onAccept);
            _confirmationPanelPortrait.SetCancelCallback(Disable);
        }

        /// <summary>
        /// Crossfades from recipe to payment. The recipe panel is deactivated only after its
        /// fade-out, and input returns when the payment fade-in completes. The first bag slot is
        /// selected so the controller has a focus point.
        /// </summary>
        public void ShowPaymentPanel()
        {
            receiveInput = false;
            _confirmationPanel.Hide();

            paymentPanel.SetActive(true);

            darkLayer.SetActive(true);
            DarkSideLayer.SetActive(false);

            // Decorations are chosen from the Wanderer culture and the current dungeon level.
            decoratorsController.SetupDecorations(ItemMaster.Culture.Wanderer, DungeonManager.Instance.level);

            slots[0].GetComponent<Selectable>().Select();

            recipePanel.GetComponent<CanvasGroup>().alpha = 1;
            paymentPanel.GetComponent<CanvasGroup>().alpha = 0;
            recipePanel.GetComponent<CanvasGroup>().DOFade(0.0f, 0.25f)
                .OnComplete(() =>
                {
                    recipePanel.SetActive(false);
                });
            paymentPanel.GetComponent<CanvasGroup>().DOFade(1.0f, 0.25f)
                .OnComplete(() =>
                {
                    receiveInput = true;
                });
        }

        private void HideSubPanels()
        {
            if (recipePanel.activeInHierarchy)
            {
                recipePanel.GetComponent<CanvasGroup>().alpha = 1;
                recipePanel.GetComponent<CanvasGroup>().DOFade(0.0f, 0.25f)
                    .OnComplete(() =>
                {
                    receiveInput = true;
                });
            }
            else if (paymentPanel.activeInHierarchy)
            {
                paymentPanel.GetComponent<CanvasGroup>().alpha = 0;
                paymentPanel.GetComponent<CanvasGroup>().DOFade(1.0f, 0.25f)
                    .OnComplete(() =>
                {
                    receiveInput = true;
                });
            }
        }

        /// <summary>
        /// Each lift slot must hold a cursed item in exactly the required quantity, and a zero
        /// requirement makes that slot pass while empty. For example, with chestItemQuantity 2, a
        /// slot holding 3 fails until FixExceedOfItems trims it to 2. Gold and slimes are re-read
        /// live from HeroMerchant.
        /// </summary>
        bool AreRequirementsMet()
        {
            bool itemsSlot1ATP = _paymentInfo.chestItemQuantity == 0 || (IsChestCursedItem(chestItemSlot.itemStack) && chestItemSlot.quantity == _paymentInfo.chestItemQuantity);
            bool itemsSlot2ATP = _paymentInfo.chestItem2Quantity == 0 || (IsChestCursedItem(chestItemSlot2.itemStack) && chestItemSlot2.quantity == _paymentInfo.chestItem2Quantity);
            bool itesmGoldATP = HeroMerchant.Instance.GetCurrentGold() >= _paymentInfo.goldQuantity;
            bool itesmSlimeATP = HeroMerchant.Instance.GetCurrentSlimeCoins() >= _paymentInfo.slimeQuantity;

            return itemsSlot1ATP && itemsSlot2ATP && itesmGoldATP && itesmSlimeATP;
        }

        /// <summary>
        /// Runs after every lift-slot change. It toggles the button and moves controller selection
        /// onto it when payment is possible.
        /// </summary>
        private void ValidateConfirmButton()
        {
            bool haveItems = AreRequirementsMet();

            confirmButton.interactable = haveItems;

            if (haveItems)
                SelectConfirmButton();
            else
                DeselectConfirmButton();
        }

        public void SelectConfirmButton()
        {
            decoratorsController.EnableConfirmButton();
            EventSystem.current.SetSelectedGameObject(confirmButton.gameObject);
        }

        public void DeselectConfirmButton()
        {
            decoratorsController.DisableConfirmButton();
        }

        /// <summary>
        /// Re-checks requirements at the moment of confirmation, so payment proceeds only if
        /// AreRequirementsMet still holds then.
        /// </summary>
        public void ShowConfirmDialog()
        {
            if (AreRequirementsMet())
                ConfirmPayment();
        }

        IEnumerator ShowConfirmDialog(Action onAccept, Action onCancel)
        {
            yield return 0;
        }

        /// <summary>
        /// The lift slot stacks are dropped rather than returned to the bag, so the offered items
        /// are consumed. Gold and slimes are deducted by adding negative amounts. Listeners and the
        /// NPC are told before GUIManager closes the panel, which then runs Disable.
        /// </summary>
        private void ConfirmPayment()
        {
            chestItemSlot2.SetItemStack(null);
            chestItemSlot.SetItemStack(null);
            HeroMerchant.Instance.addGold(-_paymentInfo.goldQuantity);
            HeroMerchant.Instance.AddSlimeCoins(-_paymentInfo.slimeQuantity);

            if (onFloorUnlocked != null)
                onFloorUnlocked(DungeonManager.Instance.level);

            _npcReference.PaymentSucceed();

            GUIManager.Instance.DisableCurrentPanel();
        }

        private void CancelPayment()
        {
            currentSelectedSlot = null;
        }

        /// <summary>
        /// This trims a slot down to the needed quantity and returns the surplus to the bag as a
        /// cloned stack. For example, 5 in the slot with 3 needed sends 2 back and leaves 3. A slot
        /// holding fewer than needed gives a negative difference, and such a slot is left as it
        /// is.
        /// </summary>
        private static void FixExceedOfItems(InventorySlotGUI slot, int neededQuantity)
        {
            int quantityDif = slot.quantity - neededQuantity;
            ItemStack originalStack = slot.itemStack;
            if (quantityDif <= 0 || originalStack == null)
                return;

            var surplusStack = originalStack.Clone(howMany: quantityDif);            
            HeroMerchant.Instance.heroMerchantInventory.TryAddItem(surplusStack);
            slot.itemStack.Quantity -= quantityDif;
            slot.UpdateItem();
        }

        /// <summary>
        /// Routes navigation around chestItemSlot so it can be hidden: slot 2 goes down to confirm,
        /// and slot 1's left and lower neighbours point at slot 2. It reads slot 1's current
        /// neighbours, so slot 1's navigation must still hold valid selectOnLeft and selectOnDown
        /// targets.
        /// </summary>
        private void RemoveChestSlotFromNavigation()
        {
            var slot2 = chestItemSlot2.GetComponent<Button>();
            var slot2nav = slot2.navigation;
            var slot1 = chestItemSlot.GetComponent<Button>();
            var slot1nav = slot1.navigation;
            var leftSlot1 = slot1nav.selectOnLeft.GetComponent<Button>();
            var leftSlot1nav = leftSlot1.navigation;
            var downSlot1 = slot1nav.selectOnDown.GetComponent<Button>();
            var downSlot1nav = downSlot1.navigation;

            slot2nav.selectOnDown = confirmButton;
            slot2.navigation = slot2nav;
            leftSlot1nav.selectOnRight = slot2;
            leftSlot1.navigation = leftSlot1nav;
            downSlot1nav.selectOnUp = slot2;
            downSlot1.navigation = downSlot1nav;

            chestItemSlot.gameObject.SetActive(false);
        }

        /// <summary>
        /// The inverse of RemoveChestSlotFromNavigation. It relinks slot 1 between slot 2, its left
        /// neighbour and its lower neighbour, then shows it again.
        /// </summary>
        private void AddChestSlotToNavigation()
        {
            var slot2 = chestItemSlot2.GetComponent<Button>();
            var slot2nav = slot2.navigation;
            var slot1 = chestItemSlot.GetComponent<Button>();
            var slot1nav = slot1.navigation;
            var leftSlot1 = slot1nav.selectOnLeft.GetComponent<Button>();
            var leftSlot1nav = leftSlot1.navigation;
            var downSlot1 = slot1nav.selectOnDown.GetComponent<Button>();
            var downSlot1nav = downSlot1.navigation;

            slot2nav.selectOnDown = slot1;
            slot2.navigation = slot2nav;
            leftSlot1nav.selectOnRight = slot1;
            leftSlot1.navigation = leftSlot1nav;

            slot1nav.selectOnUp = slot2;
            slot1nav.selectOnLeft = leftSlot1;
            slot1nav.selectOnDown = downSlot1;
            slot1.navigation = slot1nav;
            downSlot1nav.selectOnUp = slot1;
            downSlot1.navigation = downSlot1nav;

            chestItemSlot.gameObject.SetActive(true);
        }

        private void AddItemToInventory(InventorySlotGUI source)
        {
            HeroMerchant.Instance.heroMerchantInventory.TryAddItem(source.itemStack);
        }

        /// <summary>
        /// An occupied destination has its stack added back to the bag before the slot is cleared.
        /// The clear only drops the slot's reference; the stack object itself is what gets re-added.
        /// </summary>
        private void AddItemToLiftSlot(InventorySlotGUI source, InventorySlotGUI destination)
        {
            if (destination.itemStack != null)
            {
                AddItemToInventory(destination);
                ClearSlot(destination);
            }
            destination.SetItemStack(source.itemStack);
        }

        /// <summary>
        /// SetItemStack(null) only clears the slot. Whatever stack it held must already be stored
        /// elsewhere, or it is lost.
        /// </summary>
        private void ClearSlot(InventorySlotGUI slot)
        {
            slot.SetItemStack(null);
        }

        private void RefreshSlot(InventorySlotGUI slot)
        {
            slot.UpdateItem();
        }

        /// <summary>
        /// Empty lift slots are ignored. Once MoveToBag finishes, the slot is refreshed, the
        /// decorator learns which slot type was picked from, and the confirm button is revalidated.
        /// </summary>
        private void FromLiftToInventory(InventorySlotGUI source)
        {
            if (source.itemStack == null)
                return;

            MoveToBag(source, () =>
            {
                RefreshSlot(source);
                var liftSlot = source.GetComponent<LiftInventorySlotGUI>();
                decoratorsController.OnItemPicked(liftSlot, liftSlot.slotGUIType);
                ValidateConfirmButton();
            });
        }

        /// <summary>
        /// A cursed stack goes to slot 2 if that slot is needed and holds no cursed item, otherwise
        /// to slot 1 under the same conditions. Anything else plays the wrong animation. blockInput
        /// is held for the 0.4 second flight, and the move happens only when the animation
        /// completes.
        /// </summary>
        private void FromInventoryToLift(InventorySlotGUI source)
        {
            bool isACursedItem = IsChestCursedItem(source.itemStack);
            if (isACursedItem &&
                _paymentInfo.chestItem2Quantity > 0 &&
                !IsChestCursedItem(chestItemSlot2.itemStack) &&
                !IsItemAlreadyInLift(source.itemStack))
            {
                blockInput = true;
                HUDManager.Instance.PlayItemAnimation(source.itemStack.itemImage.sprite, source.gameObject.transform.position, chestItemSlot2.gameObject.transform.position, 0.4f)
                    .OnComplete(() =>
                    {
                        // The destination now holds the same stack object the bag slot had.
                        // Clearing the source afterwards keeps the two slots from sharing it, and
                        // trimming then returns any surplus. For example, with chestItem2Quantity
                        // 1, a stack of 3 leaves 1 in slot 2 and puts a cloned stack of 2 back in
                        // the bag.
                        AddItemToLiftSlot(source, chestItemSlot2);
                        source.SetItemStack(null);
                        FixExceedOfItems(chestItemSlot2, _paymentInfo.chestItem2Quantity);
                        RefreshSlot(source);
                        ValidateConfirmButton();
                        blockInput = false;
                    });
            }
            else if (isACursedItem &&
                _paymentInfo.chestItemQuantity > 0 &&
                !IsChestCursedItem(chestItemSlot.itemStack) &&
                !IsItemAlreadyInLift(source.itemStack))
            {
                blockInput = true;
                HUDManager.Instance.PlayItemAnimation(source.itemStack.itemImage.sprite, source.gameObject.transform.position, chestItemSlot.gameObject.transform.position, 0.4f)
                    .OnComplete(() =>
                    {
                        AddItemToLiftSlot(source, chestItemSlot);
                        source.SetItemStack(null);
                        FixExceedOfItems(chestItemSlot, _paymentInfo.chestItemQuantity);
                        RefreshSlot(source);
                        ValidateConfirmButton();
                        blockInput = false;
                    });
            }
            else
            {
                source.PlayWrongAnimation();
            }
        }

        /// <summary>
        /// Compares by item master, not by stack, so a second stack of the same item is rejected
        /// even when the quantities differ.
        /// </summary>
        private bool IsItemAlreadyInLift(ItemStack stack)
        {
            if (stack == null) return false;
            return stack.master.Equals(chestItemSlot.item) || stack.master.Equals(chestItemSlot2.item);
        }

        /// <summary>
        /// An item counts as a cursed chest item only if all of these hold: it has a master, that
        /// master can appear in chests and belongs to the Wanderer culture, and the stack carries
        /// an effect. A null stack returns false.
        /// </summary>
        public static bool IsChestCursedItem(ItemStack stack)
        {
            return stack != null &&
                stack.master != null &&
                stack.master.canAppearInChest &&
                stack.master.culture == ItemMaster.Culture.Wanderer &&
                stack.effect != null;
        }

        /// <summary>
        /// Handles input only when the base handler accepts it. A lift slot holding an item sends
        /// it back to the bag. Otherwise a bag slot holding an item is offered to the lift. Lift
        /// slots are tested first because they are also InventorySlotGUI components.
        /// </summary>
        public override bool OnRightBumperButtonPressed()
        {
            if(base.OnRightBumperButtonPressed())
            {
                if (currentSelectedSlot != null)
                {
                    var liftSlot = currentSelectedSlot.GetComponent<LiftInventorySlotGUI>();
                    var invSlot = currentSelectedSlot.GetComponent<InventorySlotGUI>();

                    // bottom lift slots to inventory slots
                    if (liftSlot && liftSlot.itemStack != null)
                    {
                        FromLiftToInventory(invSlot);
                    }
                    // inventory slots to bottom lift slots
                    else if (invSlot && invSlot.itemStack != null)
                    {
                        FromInventoryToLift(invSlot);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// On the recipe panel this returns false even when the base handled the press, closing the
        /// panel first if the confirmation panel is showing. On the payment panel with a lift slot
        /// selected, both slots are trimmed to their required quantities and confirm is
        /// revalidated.
        /// </summary>
        public override bool OnAButtonReleased()
        {
            if(base.OnAButtonReleased())
            {
                if (recipePanel.activeInHierarchy)
                {
                    if (_confirmationPanel.IsActive())
                        GUIManager.Instance.DisableCurrentPanel();
                    return false;
                }
                else if (paymentPanel.activeInHierarchy)
                {
                    var invSlot = EventSystem.current.currentSelectedGameObject.GetComponent<LiftInventorySlotGUI>();
                    if (invSlot)
                    {
                        if (chestItemSlot2.quantity > _paymentInfo.chestItem2Quantity)
                        {
                            FixExceedOfItems(chestItemSlot2, _paymentInfo.chestItem2Quantity);
                        }
                        if (chestItemSlot.quantity > _paymentInfo.chestItemQuantity)
                        {
                            FixExceedOfItems(chestItemSlot, _paymentInfo.chestItemQuantity);
                        }
                        ValidateConfirmButton();
                    }
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// B closes the panel only from the recipe view. On the payment view only the base handler
        /// acts.
        /// </summary>
        public override bool OnBButtonPressed()
        {
            if(base.OnBButtonPressed())
            {
                if (recipePanel.activeInHierarchy)
                {
                    GUIManager.Instance.DisableCurrentPanel();
                }
                else if (paymentPanel.activeInHierarchy)
                {
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Y behaves like B: it closes from the recipe view and leaves the payment view to the base
        /// handler.
        /// </summary>
        public override bool OnYButtonPressed()
        {
            if(base.OnYButtonPressed())
            {
                if (recipePanel.activeInHierarchy)
                {
                    GUIManager.Instance.DisableCurrentPanel();
                }
                else if (paymentPanel.activeInHierarchy)
                {
                }
                return true;
            }
            return false;
        }
    }
}
