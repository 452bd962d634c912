using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// An entry of a town board page: its price and the art that shows it.
/// </summary>
[Serializable]
public class TownBoardEntry
{
	public int cost;

	[Header("GUI")]
	public SelectableEvents selectable;
	public Image image;
	public Text textCost;
	public GameObject newMark;
	public GameObject boughtMark;
}

/// <summary>
/// A page of the town board (TownBoardStaffPanel, TownBoardShopPanel): its entries, each showing
/// its price while on offer and not bought, and a tooltip when selected; clicking one buys it
/// with gold after a confirmation.
/// </summary>
public abstract class TownBoardPage<TEntry> : MonoBehaviour where TEntry : TownBoardEntry
{
	public List<TEntry> entries = new List<TEntry>();

	[Header("Tooltip")]
	public GameObject tooltip;
	public Text textTooltipTitle;
	public Text textTooltipDescription;

	[Header("Confirmation")]
	public ShoperConfirmationPanel confirmationPanel;
	[I2.Loc.TermsPopup] public string confirmLocKey;

	private TEntry _pending;

	protected static TownboardSaveInfo Info
	{
		get { return GameManager.Instance.currentGameSlot.townboardSaveInfo; }
	}

	/// <summary>
	/// Puts on offer what progress allows.
	/// </summary>
	protected abstract void RefreshOffers();

	protected abstract void RefreshEntry(TEntry entry);

	protected abstract void OnEntrySelected(TEntry entry);

	protected abstract bool CanBuy(TEntry entry);

	public abstract bool Buy(TEntry entry);

	public void Enable()
	{
		gameObject.SetActive(true);
		RefreshOffers();

		foreach (TEntry entry in entries)
		{
			TEntry e = entry;
			if (e.selectable)
			{
				e.selectable.Init(() => OnEntrySelected(e), DisableTooltip, () => OnEntryClicked(e));
			}
			RefreshEntry(e);
		}

		if (entries.Count > 0 && entries[0].selectable && EventSystem.current)
		{
			EventSystem.current.SetSelectedGameObject(entries[0].selectable.gameObject);
		}
	}

	public void Disable()
	{
		_pending = null;
		if (confirmationPanel && confirmationPanel.IsActive())
		{
			confirmationPanel.Hide();
		}
		DisableTooltip();
		gameObject.SetActive(false);
	}

	/// <summary>
	/// False while a confirmation is open (B closes it instead of leaving the page).
	/// </summary>
	public bool OnBPressed()
	{
		if (confirmationPanel && confirmationPanel.IsActive())
		{
			_pending = null;
			confirmationPanel.OnCancel();
			return false;
		}
		return true;
	}

	public void DisableTooltip()
	{
		if (tooltip)
		{
			tooltip.SetActive(false);
		}
	}

	/// <summary>
	/// Shows an entry's price while it is on offer and not bought, and its new and bought marks.
	/// </summary>
	protected void ShowEntry(TEntry entry, bool available, bool bought, bool isNew)
	{
		if (entry.image)
			entry.image.material = available ? null : TownBoardPanel.materialLocked;
		if (entry.textCost)
			entry.textCost.text = available && !bought ? entry.cost.ToString("0.") : string.Empty;
		if (entry.newMark)
			entry.newMark.SetActive(available && !bought && isNew);
		if (entry.boughtMark)
			entry.boughtMark.SetActive(bought);
	}

	private void OnEntryClicked(TEntry entry)
	{
		if (!CanBuy(entry) || HeroMerchant.Instance.heroMerchantStats.gold.Value < entry.cost)
		{
			MasterAudio.PlaySound("gui_selector_error");
			return;
		}

		if (!confirmationPanel)
		{
			Buy(entry);
			return;
		}
		_pending = entry;
		confirmationPanel.Show(confirmLocKey, true, new KeyValuePair<string, string>("PRICE", entry.cost.ToString()));
		confirmationPanel.SetAcceptCallback(() =>
		{
			if (_pending != null)
			{
				Buy(_pending);
			}
			_pending = null;
		});
		confirmationPanel.SetCancelCallback(() => { _pending = null; });
	}
}
