/*
 * Modal panel that shows a haggler's offer before the haggle itself. Enable(HaggleVisitor) has to
 * run before the parameterless Enable, because Enable fills the item slots and owned count from
 * the offer stored there. Opening the panel pauses the game, hides the HUD, builds the
 * accept/cancel dialog on first use and only takes input after a short delay. Accept closes the
 * panel and opens the haggle panel for the same visitor; cancel or B just closes it. Closing tells
 * the visitor its transaction is done and restores movement, panel changes, time and HUD.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Sirenix.OdinInspector;
using I2.Loc;
using Moonlighter.DLC.WandererDungeon.Shop;

namespace Moonlighter.DLC.WandererDungeon
{
	public class HagglerVisitorPanel : Panel
	{
		[BoxGroup("InteractiveDialog")]
		public GameObject prefab;

		[BoxGroup("InteractiveDialog")]
		public Vector3 position = Vector3.zero;

		[BoxGroup("InteractiveDialog")]
		public Vector2 size = new Vector2(110f, 70f);

		[BoxGroup("Items")]
		public ItemWithQuantity ItemToTrade;

		[BoxGroup("Items")]
		public ItemWithQuantity itemForWill;

		[BoxGroup("Items")]
		public ItemWithQuantity itemForVisitor;

		[BoxGroup("OtherReferences")]
		public Text ownedQuantity;

		[BoxGroup("OtherReferences")]
		public Localize itemName;

		private HaggleOffer _hagglerOffer;

		private HaggleVisitor _haggleVisitor;

		private InteractiveDialog _interactiveDialog;

		[Serializable]
		public struct ItemWithQuantity
		{
			public Image itemImage;

			public Text itemQuantity;
		}

		/// <summary>
		/// Builds the dialog from the prefab on first access and caches it. It is anchored and
		/// pivoted at the bottom-left, placed at (378, 200), and moved to last sibling so it draws
		/// above the panel's other children.
		/// </summary>
		private InteractiveDialog InteractiveDialog
		{
			get
			{
				if (_interactiveDialog == null)
				{
					GameObject dialogObject = base.transform.AddChild(this.prefab, true);
					Transform dialogTransform = dialogObject.transform;
					RectTransform firstChildRect = dialogTransform.GetChild(0).GetComponent<RectTransform>();
					_interactiveDialog = dialogObject.GetComponent<InteractiveDialog>();
					_interactiveDialog.GetRectTransform().anchorMin = Vector2.zero;
					_interactiveDialog.GetRectTransform().anchorMax = Vector2.zero;
					_interactiveDialog.GetRectTransform().pivot = Vector2.zero;
					_interactiveDialog.GetRectTransform().anchoredPosition3D = new Vector3(378f, 200f, 0f);
					dialogTransform.localScale = Vector3.one;
					dialogTransform.SetAsLastSibling();
				}
				return _interactiveDialog;
			}
		}

		public void Enable(HaggleVisitor haggleVisitor)
		{
			_haggleVisitor = haggleVisitor;
			_hagglerOffer = _haggleVisitor.GetComponent<HaggleVisitorMind>().ActiveHaggle;
			// Tries are reset each time a visitor is bound, before the offer is shown.
			_hagglerOffer.InitTries();
		}

		public override void Enable()
		{
			base.Enable();
			SetupPanel();
			SetupItemForVisitorInfo(_hagglerOffer.ItemForVisitor, _hagglerOffer.ItemForVisitorQuantity);
			SetupItemForWillInfo(_hagglerOffer.ItemForWill, _hagglerOffer.ItemForWillQuantity);
			SetupItemToTradeInfo(_hagglerOffer.ItemForWill, _hagglerOffer.ItemForWillQuantity);
			SetupOwnedItemsInfo(_hagglerOffer.ItemForVisitor);
			GameManager.Instance.PauseGame(0.0f);
			HUDManager.Instance.HideAll();
			// The true argument makes the delay ignore Unity's time scale, and it blocks the
			// button press that opened the panel from also acting on it.
			DOVirtual.DelayedCall(0.2f, delegate()
			{
				receiveInput = true;
			}, true);
		}

		public override void Disable()
		{
			base.Disable();
			// HaggleVisitorMind sets its completion flag for any QuestTransactionComplete,
			// whatever the argument. This is how the visitor learns it may leave the quest point,
			// on both the accept and cancel paths.
			_haggleVisitor.SendAgentMessage(new QuestTransactionComplete(false));
			InteractiveDialog.HideDialog(null);
			HeroMerchant.Instance.heroMerchantController.AllowMovement();
			GUIManager.Instance.AllowPanelChange();
			GameManager.Instance.UnpauseGame();
			HUDManager.Instance.ShowAll(false);
		}

		private void SetupPanel()
		{
			InteractiveDialog.Init(new Action(OnCancel), new Action(OnAccept));
			InteractiveDialog.ShowDialog();
			itemName.SetTerm(_hagglerOffer.ItemForWill.nameKey);
		}

		private void SetupItemToTradeInfo(ItemMaster master, int quantity)
		{
			ItemToTrade.itemImage.overrideSprite = ItemDatabase.GetSprite(master);
			ItemToTrade.itemQuantity.text = quantity.ToString();
		}

		private void SetupItemForWillInfo(ItemMaster master, int quantity)
		{
			itemForWill.itemImage.overrideSprite = ItemDatabase.GetSprite(master);
			itemForWill.itemQuantity.text = quantity.ToString();
		}

		private void SetupItemForVisitorInfo(ItemMaster master, int quantity)
		{
			itemForVisitor.itemImage.overrideSprite = ItemDatabase.GetSprite(master);
			itemForVisitor.itemQuantity.text = quantity.ToString();
		}

		private void SetupOwnedItemsInfo(ItemMaster master)
		{
			// Shows how many of the visitor's wanted item the shop currently holds.
			this.ownedQuantity.text = ShopManager.Instance.GetItemCount(master).ToString();
		}

		private void OnAccept()
		{
			GUIManager.Instance.DisableCurrentPanel();
			// The current panel is disabled first, so the visitor is released before the haggle
			// panel opens for it.
			GUIManager.Instance.GoToHagglePanel(_haggleVisitor);
		}

		private void OnCancel()
		{
			GUIManager.Instance.DisableCurrentPanel();
		}

		public override bool OnAButtonPressed(bool repeated = false)
		{
			if (base.OnAButtonPressed(repeated))
			{
				return true;
			}
			return false;
		}

		public override bool OnBButtonPressed()
		{
			if (base.OnBButtonPressed())
			{
				// The panel closes only when the base handler accepted the press.
				GUIManager.Instance.DisableCurrentPanel();
				return true;
			}
			return false;
		}
	}
}
