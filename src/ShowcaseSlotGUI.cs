/*
 * Runs one showcase slot in the shop inventory UI. It copies whatever stack it holds into the
 * matching position of its owning Showcase and shows the item's popularity as a sprite and a tag
 * colour. It also lets the player edit a unit selling price, one digit button handler per digit.
 * While editing, the price lives only as the unit price label's rich text: AddMoney and
 * SubtractMoney parse that text, clamp the value and rewrite it, and CommitEditingPrize writes it
 * back to the stack and the showcase position. Enable subscribes to the position's OnItemRetrieved
 * event and Disable unsubscribes, so the two calls must stay paired.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using Sirenix.OdinInspector;
using DarkTonic.MasterAudio;
using System;

public class ShowcaseSlotGUI : InventorySlotGUI
{
	//Properties
	[Header("-Showcase Slot GUI")]
	public List<Sprite> popularityImages;
	public Text labelUnitPrice;
	public Text labelTotalPrice;
	public Text labelUnits;
	public List<ButtonPrizeHandler> buttonPrizeHandlers;
	public List<Sprite> showcaseUpgradeSprites;
	public Sprite specialFancyShowcaseSprite;
	public Image fancyCrystalImage;
	public Image baseImage;
	public Image popularityImage;
	public Selectable _selectableWithItem;
	public GameObject gameObjectLabel;

	[Header("-Owner Showcase")]
	public Showcase ownerShowcase;

	//Methods
	[ContextMenu ("GetReferences")]
	public override void GetReferences ()
	{
		base.GetReferences ();

		// Children 0, 2 and 3 of the label object must be the unit price, total and units texts,
		// in that order.
		gameObjectLabel = transform.Find ("Showcase_Label_Image").gameObject;
		labelUnitPrice = gameObjectLabel.transform.GetChild (0).GetComponent<Text> ();
		labelTotalPrice = gameObjectLabel.transform.GetChild (2).GetComponent<Text> ();
		labelUnits = gameObjectLabel.transform.GetChild (3).GetComponent<Text> ();

		buttonPrizeHandlers.Clear ();
		// Each child of the unit price text is taken as one digit handler. The handler count fixes
		// how many digits SetLabelNumber pads to and how high AddMoney and SubtractMoney can go.
		foreach (Transform child in labelUnitPrice.transform)
			buttonPrizeHandlers.Add (child.gameObject.GetComponent<ButtonPrizeHandler> ());

		_selectableWithItem = gameObjectLabel.GetComponent<Selectable> ();

		imageOutline.sprite = data.spriteShowcaseOutline;
		textQuantity.color = new Color32(255, 255, 255, 255);
	}

	protected override void Awake ()
	{
		// Both events from every digit button feed the same editable price label.
		for (int i = 0; i < buttonPrizeHandlers.Count; i++)
		{
			buttonPrizeHandlers[i].OnAdd += AddMoney;
			buttonPrizeHandlers[i].OnSubtract += SubtractMoney;
		}
		
		base.Awake ();
	}

	public override bool SetItemStack (ItemStack stack, bool forInitialize = false)
	{
		bool canDrop = base.SetItemStack (stack, forInitialize);
		// The showcase position is updated even when the stack is null, so clearing the slot also
		// clears the position.
		ownerShowcase.SetItemInPosition (stack, slotIndex);

		if (item != null)
		{
			// The popularity enum value is used directly as an index into popularityImages and
			// into the popularityTagColor array, so each needs an entry for every popularity
			// value.
			ItemPriceInfo.Popularity itemPopularity = ItemPriceManager.Instance.GetPopularity (stack.master, false);
			popularityImage.sprite = popularityImages [(int)itemPopularity];
			popularityImage.SetNativeSize ();

			// A fresh drop starts from a suggested price. Initialising restores the price already
			// saved on the stack and the total for the position, for example 12 per unit times 3
			// units gives 36.
			if (!forInitialize)
			{
				ResetEditingPrize ();
			}
			else
			{
				SetLabelNumber (stack.unitSellingPrice, stack.Quantity);
				ownerShowcase.itemPositions [slotIndex].SetPrice (stack.unitSellingPrice * stack.Quantity);
			}

			Image _imageToColor = _selectableWithItem.GetComponent <Image>();
			if (_imageToColor)
				_imageToColor.color = Constants.GetColorArray ("popularityTagColor") [(int)itemPopularity];
		}
		else
		{
			// An empty slot shows the None popularity sprite, zeroed labels, a zero position price
			// and the first tag colour.
			popularityImage.sprite = popularityImages[(int) ItemPriceInfo.Popularity.None];
			popularityImage.SetNativeSize();
			SetLabelNumber (0, 0);
			ownerShowcase.itemPositions [slotIndex].SetPrice (0);

			Image _imageToColor = _selectableWithItem.GetComponent <Image>();
			if (_imageToColor)
				_imageToColor.color = Constants.GetColorArray ("popularityTagColor") [0];
		}

		return canDrop;
	}

	protected override void OnItemPicked ()
	{
		base.OnItemPicked();
	    // The labels are zeroed only when no stack is left after the pick.
	    if (itemStack) return;
		SetLabelNumber (0, 0);
	}

	/// <summary>
	/// Dropping out of a showcase slot does nothing.
	/// </summary>
	public override void DropItem ()
	{
		return;
	}

	public void Enable ()
	{
		GameSlot _myGameSlot = GameManager.Instance.currentGameSlot;
		int _shopLevel = _myGameSlot.townboardSaveInfo.GetShopLevel ();

		// At shop level 5 a fancy showcase gets the special sprite and hides the crystal. A
		// non-fancy one falls back to the level 4 sprite.
		if (_shopLevel == 5 && ownerShowcase.isFancy)
		{
			baseImage.sprite = specialFancyShowcaseSprite;
			fancyCrystalImage.gameObject.SetActive (false);
		}
		else
		{
			fancyCrystalImage.gameObject.SetActive (true);
		}
		
		if (_shopLevel == 5 && !ownerShowcase.isFancy) _shopLevel--;

		// A level beyond the sprite list leaves the current sprite in place. For example, with
		// five sprites a fancy level 5 showcase keeps the special sprite.
		if (_shopLevel < showcaseUpgradeSprites.Count)
		{
			baseImage.sprite = showcaseUpgradeSprites [_shopLevel];
		}

		foreach (var _buttonHandler in buttonPrizeHandlers)
		{
			_buttonHandler.Enable();
		}
		
	    gameObjectLabel.GetComponent<Button>().interactable = true;

		// Each Enable adds one more handler, so calling it twice without Disable would clear the
		// slot twice per retrieval.
		ownerShowcase.itemPositions [slotIndex].OnItemRetrieved += ShowcaseSlot_OnItemRetrieved;
	}

	/// <summary>
	/// When the showcase position reports the item retrieved, the slot empties and the position's
	/// price goes to zero.
	/// </summary>
	private void ShowcaseSlot_OnItemRetrieved ()
	{
		SetItem (null);
		ownerShowcase.itemPositions [slotIndex].SetPrice (0);
	}

	public void Disable ()
	{
		foreach (var _buttonHandler in buttonPrizeHandlers)
		{
			_buttonHandler.Disable ();
		}

		ownerShowcase.itemPositions [slotIndex].OnItemRetrieved -= ShowcaseSlot_OnItemRetrieved;
	}

	/// <summary>
	/// Needs a stack in the slot. The price shown on the label becomes the stored unit price, the
	/// position total is set, and the price is recorded as the last one set for this item.
	/// </summary>
	public void CommitEditingPrize ()
	{
		itemStack.unitSellingPrice = ParseLabelNumber ();
		ownerShowcase.itemPositions [slotIndex].SetPrice (itemStack.unitSellingPrice * itemStack.Quantity);

		ItemPriceManager.Instance.SetLastSettedPrice (itemStack.master, itemStack.unitSellingPrice);
	}

	public void ResetEditingPrize ()
	{
		// Takes the suggested Cheap price first, then the last price the player set, and otherwise
		// 0.
		int _lastPrice = ItemPriceManager.Instance.GetLastPrice (item, ItemPriceValoration.Cheap);
		if (_lastPrice <= 0)
		{
			if (ItemPriceManager.Instance.GetLastSettedPrice (item) > 0)
				_lastPrice = ItemPriceManager.Instance.GetLastSettedPrice (item);
			else
				_lastPrice = 0;
		}

		itemStack.unitSellingPrice = _lastPrice;

		SetLabelNumber (itemStack.unitSellingPrice, itemStack.Quantity);

		ownerShowcase.itemPositions [slotIndex].SetPrice (itemStack.unitSellingPrice * itemStack.Quantity);
	}

	/// <summary>
	/// Strips rich text tags before parsing. For example,
	/// "&lt;color=#32323244&gt;00&lt;/color&gt;150" becomes "00150" and then 150.
	/// </summary>
	private int ParseLabelNumber ()
	{
		string _labelString = labelUnitPrice.text;
		while (_labelString.Contains ("<"))
		{
			int tagStart = _labelString.IndexOf ("<");
			int tagEnd = _labelString.IndexOf (">") + 1;
			_labelString = _labelString.Remove (tagStart, tagEnd - tagStart);
		}

		return int.Parse (_labelString);
	}

	private void SetLabelNumber (int unitPrice, int units)
	{
		// Builds one "0" per digit handler as a format, so with five handlers 150 prints as
		// "00150".
		string _zeros = string.Join(string.Empty, buttonPrizeHandlers.ConvertAll<string> (x => "0").ToArray());
		string _unitPriceString = unitPrice.ToString (_zeros);
		// Leading zeros are wrapped in a faint colour tag that closes before the first non-zero
		// digit. A zero price leaves every digit faint.
		if (_unitPriceString[0] == '0')
		{
			if (unitPrice == 0)
			{
				_unitPriceString += "</color>";
			}
			else
			{
				for (int i = 1; i < _unitPriceString.Length; i++)
				{
					if (_unitPriceString[i] != '0')
					{
						_unitPriceString = _unitPriceString.Insert(i, "</color>");
						break;
					}
				}
			}
				
			labelUnitPrice.text = "<color=#32323244>" + _unitPriceString;
		}
		else
		{
			labelUnitPrice.text = _unitPriceString;
		}
		
		// The total is unit price times units, printed as a whole number.
		labelTotalPrice.text = (unitPrice * units).ToString ("0.");
		labelUnits.text = "x" + units.ToString ("0.");
	}

	private void AddMoney (int moneyToAdd)
	{
		int _currentMoney = ParseLabelNumber();
		// The upper limit is all nines across the digit count, for example 99999 with five
		// handlers. Adding 100 to 99950 therefore stops at 99999.
		string _nines = string.Join(string.Empty, buttonPrizeHandlers.ConvertAll<string> (x => "9").ToArray());
		int _maxMoney = int.Parse(_nines);
		
		_currentMoney = Mathf.Clamp (_currentMoney + moneyToAdd, 0, _maxMoney);

		// Only the label changes here. The stack keeps its old price until CommitEditingPrize
		// runs.
		SetLabelNumber (_currentMoney, itemStack.Quantity);

	}

	private void SubtractMoney (int moneyToSubtract)
	{
		int _currentMoney = ParseLabelNumber ();
		string _nines = string.Join(string.Empty, buttonPrizeHandlers.ConvertAll<string> (x => "9").ToArray());
		int _maxMoney = int.Parse(_nines);

		_currentMoney = Mathf.Clamp (_currentMoney - moneyToSubtract, 0, _maxMoney);


		SetLabelNumber (_currentMoney, itemStack.Quantity);
	}
    /// <summary>
    /// A showcase slot accepts any stack.
    /// </summary>
    protected override bool CanPlaceItem(ItemStack stack)
    {
        return true;
    }
}
