/*
 * Drives a slot for one utility item: Mirror, Pendant or Emblem. The Mirror accepts a dropped
 * item, plays its absorb animation and hands the item to HeroMerchant after a delay. Looping and
 * sizing tweens on imageItem show the mirror's state: half size when idle, full when selected,
 * empty while an item is held. The Pendant and Emblem show a cost, dim when they can't be used,
 * and ask for confirmation through one InteractiveDialog shared by every slot. A single tooltip
 * dialog is also shared, and a static field records which slot is showing it. Enable and Disable
 * add and remove the gold update handlers, so they must stay paired.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using UnityEngine.Serialization;

public class UtilityInventorySlot : InventorySlotGUI
{
	//Properties
	[Header ("-Utility Slot")]
	[FormerlySerializedAs("name")]
	public string nameKey;

	public UtilityItem utility;

	[Multiline]
	public string description;
	public Text textCost;
	public Image imageUtility;


	[Space]
	public bool tooltipFlip;
	public Vector2 tooltipOffset;

	public string I2TooltipKey;

	/// <summary>
	/// Set while the mirror absorbs an item or a confirmation dialog is open. It is cleared by
	/// OnEndAnimation and by every dialog outcome.
	/// </summary>
	private bool _isBusy;
	/// <summary>
	/// Delay in seconds between accepting a stack and consuming it.
	/// </summary>
	public const float mirrorAbsorbItemTime = 0.5f;

	public bool IsBusy { get{ return _isBusy; } }

	/// <summary>
	/// Shared by all utility slots and created by the first slot to run Awake.
	/// </summary>
	static InteractiveDialog _interactiveDialog;

	/// <summary>
	/// The looping blob sprite animation and the current blob size tween. Each is null when not
	/// running.
	/// </summary>
	DG.Tweening.Tween tweenBlobAnimation;
	DG.Tweening.Tween tweenBlobSize;

	static TutorialDialog _internalTooltipDialog;
	/// <summary>
	/// Lazily loads the tooltip dialog from Resources, and loads it again if the earlier instance
	/// was destroyed.
	/// </summary>
	static TutorialDialog _tooltipDialog { get {
			if (_internalTooltipDialog == null || _internalTooltipDialog.gameObject == null)
			{
				_internalTooltipDialog = ((GameObject)Instantiate (Resources.Load ("Tutorial/TutorialDialog"))).GetComponent<TutorialDialog> ();
			}

			return _internalTooltipDialog;
		} }

	/// <summary>
	/// Lets only the slot that opened the tooltip hide it on deselect.
	/// </summary>
	static UtilityInventorySlot _utilitySlotShowingTooltip;

	DG.Tweening.Tween _tweenTooltip;
	bool _selected;

	//Methods
	public override void GetReferences ()
	{
		base.GetReferences ();

		// Moves the utility image to the end of its siblings so it draws above the other slot
		// images.
		imageUtility.rectTransform.SetAsLastSibling ();
	}

	protected override void Awake ()
	{
		base.Awake();

		// Only the Mirror listens to animator state changes, because only it has absorb and end
		// states.
		if (utility == UtilityItem.Mirror)
		{
			GetComponent<SMAnimatorHandler> ().OnStateEnter += UtilityInventorySlot_OnStateEnter;
			GetComponent<SMAnimatorHandler> ().OnStateExit += UtilityInventorySlot_OnStateExit;
		}

		if (!_interactiveDialog)
		{
			_interactiveDialog = ((GameObject)Instantiate (Resources.Load ("Dialogs/InteractiveDialog"))).GetComponent<InteractiveDialog> ();
		}

		OnCancelSwap += UtilityInventorySlot_OnCancelSwap;
	}

	void UtilityInventorySlot_OnCancelSwap ()
	{
		// Cancelling a swap while the selected Mirror is in the dungeon closes the mirror and
		// shrinks the blob to empty. The cycle sound stops 0.25 s later in unscaled time.
		if (utility == UtilityItem.Mirror && _selected && GameManager.Instance.IsWillInDungeon())
		{
			GetComponent<Animator> ().SetBool ("HasItem", false);
			if (swapItem && !isAutoConsuming)
			{
				PlayTweenBlob ();
				PlayTweenBlobEmpty ();
			}
			DOVirtual.DelayedCall (0.25f, this.GetOrAddComponent<MirrorSounds>().StopMirrorCycleSound).SetUpdate (true);
		}
	}

	void UtilityInventorySlot_OnStateEnter (string stateName)
	{
		if (stateName == "Mirror_Absorb")
		{
			OnAbsorbAnimationStart ();
		}
	}
	void UtilityInventorySlot_OnStateExit (string stateName)
	{
		Debug.LogFormat ("UitilityInventorySlot.UtilityInventorySlot_OnStateExit({0})", stateName);

		// Leaving either the absorb state or the end state finishes the mirror cycle.
		if (stateName == "Mirror_Absorb" || stateName == "Mirror_End")
		{
			OnEndAnimation ();
		}
	}

	protected override bool CanPickItem ()
	{
		// Items can be picked from a utility slot only while in the dungeon.
		return base.CanPickItem() && GameManager.Instance.IsWillInDungeon ();
	}

	public void Enable ()
	{
		string textCostString = "-";
		float fade = 0.3f;
		TextAnchor textCostAlign = TextAnchor.MiddleCenter;

		// Defaults are a dash for the cost, alpha 0.3 and no picking. Each case raises the alpha
		// to 1 and allows picking only when the item is usable in the dungeon.
		canPick = false;

		switch (utility)
		{
		case UtilityItem.Mirror:
			if (HeroMerchant.Instance.CanUseMirror)
			{
				StopTweenBlob ();
				
				if(GameManager.Instance.IsWillInDungeon()){
					fade = 1;
					PlayTweenBlob();
					PlayTweenBlobHalf();
					canPick = true;
				}
			}

			MirrorSounds mirrorSounds = this.GetOrAddComponent<MirrorSounds>();
			mirrorSounds.StopMirrorCycleSound();
			
			break;
		case UtilityItem.Pendant:
			// Pendant and Emblem watch gold so their fade can follow affordability. Disable
			// removes this handler.
			HeroMerchant.Instance.heroMerchantStats.gold.OnStateUpdated += Gold_OnStateUpdated;
			if(GameManager.Instance.IsWillInDungeon()){
				if (HeroMerchant.Instance.CanUsePendant)
				{
					fade = 1f;
					canPick = true;
				}
				int cost = HeroMerchant.GetPendantCost ();
				textCostString = cost.ToString("0.");
			}else{
				textCostString = string.Empty;
			}
			
			break;
		case UtilityItem.Emblem:
			HeroMerchant.Instance.heroMerchantStats.gold.OnStateUpdated += Gold_OnStateUpdated;
			
			// The Emblem is also unavailable while a dungeon portal is set. Outside these
			// conditions its cost text is blank.
			if(GameManager.Instance.IsWillInDungeon() && !GameManager.Instance._dungeonPortal){
				if (HeroMerchant.Instance.CanUseEmblem)
				{
					fade =1;
					canPick = true;
				}
				textCostString = HeroMerchant.GetEmblemCost ().ToString ("0.");
			}else{
				textCostString = string.Empty;
			}
			break;
		}
		
		// A duration of 0 applies the fade immediately.
		imageUtility.DOFade (fade, 0);
		if (textCost)
		{
			textCost.text = textCostString;
			textCost.alignment = textCostAlign;
		}
	}

	void Gold_OnStateUpdated (float gold)
	{
		// Waits 0.3 s after a gold change before rechecking.
		DOVirtual.DelayedCall (0.3f, CheckCanUsePendant);
	}

	/// <summary>
	/// Handles all three utilities, but it only retints the image and never changes canPick.
	/// </summary>
	void CheckCanUsePendant ()
	{
		float fade = 0.3f;
		switch (utility)
		{
		case UtilityItem.Mirror:
			if (HeroMerchant.Instance.CanUseMirror)
			{
				fade = 1f;
			}
			break;
		case UtilityItem.Pendant:
			if (HeroMerchant.Instance.CanUsePendant)
			{
				fade = 1f;
			}
			break;
		case UtilityItem.Emblem:
			if (HeroMerchant.Instance.CanUseEmblem)
			{
				fade = 1f;
			}
			break;
		}

		imageUtility.DOFade (fade, 0.3f);
	}

	public void Disable ()
	{
		switch (utility)
		{
		case UtilityItem.Mirror:
			// The Mirror fades out its cycle sound and collapses the blob.
			MasterAudio.FadeOutAllOfSound("gui_inventory_mirror_cycle", 0.2f);
			StopTweenBlob ();
			PlayTweenBlobEmpty();
			break;
		case UtilityItem.Pendant:
			HeroMerchant.Instance.heroMerchantStats.gold.OnStateUpdated -= Gold_OnStateUpdated;
			break;
		case UtilityItem.Emblem:
			HeroMerchant.Instance.heroMerchantStats.gold.OnStateUpdated -= Gold_OnStateUpdated;
			break;
		}

		// Restores interactivity and closes any confirmation dialog still waiting for an answer.
		GetComponent<Selectable>().interactable = true;
		imageSelector.sprite = data.spriteEmpty;

		if (_interactiveDialog != null)
		{
			if (_interactiveDialog.IsAnimating ())
				_interactiveDialog.CompleteAnimation ();

			if (_interactiveDialog.IsWaitingForResponse)
				_interactiveDialog.HideDialog ();
		}
	}

	protected override void OnStopAutoConsuming ()
	{
		base.OnStopAutoConsuming ();

		// After auto-consume ends, the blob returns to full size if the slot is selected and half
		// size if not, unless an absorb is still running.
		if (!_isBusy)
		{
			PlayTweenBlob ();
			if (_selected)
				PlayTweenBlobFull ();
			else
				PlayTweenBlobHalf ();

			GetComponent<Animator>().SetBool("HasItem", false);
		}
	}


	void PlayTweenBlob ()
	{
		// Starts the looping animation only once and reuses it while it runs.
		if (tweenBlobAnimation == null)
		{
			imageItem.enabled = true;
			tweenBlobAnimation = data.animationBloblInsideMirror.PlayOnImage (imageItem, true).SetLoops (-1);
		}
	}
	Tween PlayTweenBlobFull ()
	{
		// Kill(true) completes the old tween first, so its OnComplete clears the field before the
		// new tween is stored.
		if (tweenBlobSize != null)
			tweenBlobSize.Kill (true);

		tweenBlobSize = imageItem.rectTransform.DOSizeDelta (imageItem.overrideSprite.rect.size, 0.1f).SetUpdate (true)
			.OnComplete(()=>{ tweenBlobSize = null; });
		return tweenBlobSize;
	}

	Tween PlayTweenBlobHalf ()
	{
		if (tweenBlobSize != null)
			tweenBlobSize.Kill (true);
		
		// The half target is 50% of the override sprite's size, for example 32x32 becomes 16x16,
		// over 0.1 s in unscaled time.
		tweenBlobSize = imageItem.rectTransform.DOSizeDelta (imageItem.overrideSprite.rect.size * 0.5f, 0.1f).SetUpdate (true)
			.OnComplete(()=>{ tweenBlobSize = null; });
		return tweenBlobSize;
	}

	Tween PlayTweenBlobEmpty ()
	{
		if (tweenBlobSize != null)
			tweenBlobSize.Kill (true);
		
		tweenBlobSize = imageItem.rectTransform.DOSizeDelta (Vector2.zero, 0.1f).SetUpdate (true)
			.OnComplete(()=>{ tweenBlobSize = null; });
		return tweenBlobSize;
	}

	void StopTweenBlob ()
	{
		if (tweenBlobAnimation != null)
		{
			tweenBlobAnimation.Kill ();
			tweenBlobAnimation = null;

			// Clearing the override sprite and disabling the image hides the blob once its
			// animation stops.
			imageItem.overrideSprite = null;

			imageItem.enabled = false;
		}
	}

	protected override void OnStartAutoConsuming ()
	{
		base.OnStartAutoConsuming ();

		StopTweenBlob ();
		PlayTweenBlobEmpty ();
		imageItem.overrideSprite = null;

		GetComponent<Animator>().SetBool("HasItem", true);

		gameObject.GetOrAddComponent<MirrorSounds> ().PlayMirrorCycleSound ();
		
		HideTooltip ();
	}

	public override bool SetItemStack (ItemStack stack, bool forInitialize = false)
	{
		// Loading and initial setup can never place an item here, and nothing is accepted while
		// picking is disabled.
		if (!canPick || forInitialize)
			return false;

		bool consumeItem = false;

		// Only a usable Mirror accepts a stack. It marks the slot busy, triggers the absorb
		// animation and shows the item.
		if (utility == UtilityItem.Mirror && HeroMerchant.Instance.CanUseMirror && stack != null)
		{
			Animator animator = GetComponent<Animator> ();

			_isBusy = true;
			animator.SetTrigger ("Consume");

			SetItem (stack.master, stack.Quantity);

			// An item whose effect is an UknownAction is shown with the UknownItem sprite.
			if (stack.effect != null && stack.effect.GetAction () is UknownAction)
			{
				imageItem.overrideSprite = ItemDatabase.LoadFromBundle<Sprite>("UknownItem");
			}
			
			consumeItem = true;

			// The stack is captured for the delayed call, and the method returns true so the drop
			// counts as taken.
			ItemStack consumeStack = stack;
			DOVirtual.DelayedCall (mirrorAbsorbItemTime, () => { ConsumeItem(consumeStack); });
		}

		return consumeItem;
	}

	void OnAbsorbAnimationStart ()
	{
		// Cancels any pending tooltip so it can't appear during the absorb.
		GetComponent<Animator>().SetBool("HasItem", false);

		if (_tweenTooltip != null)
			_tweenTooltip.Kill ();
		_tweenTooltip = null;
	}

	void OnEndAnimation ()
	{
		Debug.LogFormat ("UitilityInventorySlot.OnEndAnimation()");

		// If the slot is still selected when the animation ends, the tooltip is scheduled again.
		// The busy flag is then cleared.
		if (_selected)
			_tweenTooltip = DOVirtual.DelayedCall (Constants.GetFloat ("timeToShowTooltip"), ShowUtilityTooltip);
		_isBusy = false;

		if (!isAutoConsuming)
		{
			PlayTweenBlob ();
			if (_selected)
				PlayTweenBlobFull ();
			else 
				PlayTweenBlobHalf ();
		}
		else
		{
			GetComponent<Animator>().SetBool("HasItem",  true);
		}

	}

	/// <summary>
	/// Runs mirrorAbsorbItemTime after the drop. The stack's GameObject is destroyed one second
	/// after HeroMerchant uses it.
	/// </summary>
	void ConsumeItem (ItemStack consumeStack)
	{
		HeroMerchant.Instance.UseMerchantMirror (consumeStack);

		Destroy (consumeStack.gameObject, 1f);
		SetItem (null);

		MirrorSounds mirrorSounds = this.GetOrAddComponent<MirrorSounds>();
		mirrorSounds.PlayMirrorAbsorbSound();
		mirrorSounds.StopMirrorCycleSound();
	}

	protected override void _OnSlotSelected ()
	{
		base._OnSlotSelected();

		if (utility == UtilityItem.Mirror && HeroMerchant.Instance.CanUseMirror)
		{
			if (!isAutoConsuming)
			{
				// A usable Mirror opens when an item is being swapped and grows its blob to full
				// size otherwise.
				GetComponent<Animator> ().SetBool ("HasItem", swapItem);
				if (swapItem)
				{
					StopTweenBlob ();
					PlayTweenBlobEmpty ();
				}
				else
				{
					PlayTweenBlobFull ();
				}
			}
			if (swapItem)
			{
				this.GetOrAddComponent<MirrorSounds> ().PlayMirrorCycleSound ();
			}

		}

		imageSelector.sprite = data.spriteSelected;
		// The tooltip appears after the configured delay unless deselection kills this call first.
		_tweenTooltip = DOVirtual.DelayedCall (Constants.GetFloat ("timeToShowTooltip"), ShowUtilityTooltip);

		_selected = true;
	}

	private void ShowUtilityTooltip ()
	{
		// No tooltip is shown while auto-consuming.
		if (isAutoConsuming)
			return;

		_utilitySlotShowingTooltip = this;

		// The shared tooltip is reparented beside this slot, reset, flipped as set and moved by
		// tooltipOffset.
		RectTransform tooltipRect = _tooltipDialog.gameObject.GetRectTransform ();
		tooltipRect.SetParent (transform.parent, false);
		tooltipRect.Reset ();
		
		_tooltipDialog.IsFlippedHorizontal = tooltipFlip;
		
		tooltipRect.anchoredPosition = tooltipOffset;

		// The text is shown only when no swap origin is set.
		if (swapOrigin == null)
			_tooltipDialog.ShowDialog (EvsaLin.Languages.I2.Localization.Get (I2TooltipKey), Constants.GetFloat ("timeToShowTooltip"), 24f);
	}

	protected override void _OnSlotDeselected ()
	{
		if (_tweenTooltip != null)
			_tweenTooltip.Kill ();
		_tweenTooltip = null;

		// The tooltip is hidden only if this slot opened it.
		if (_utilitySlotShowingTooltip == this)
		{
			_tooltipDialog.HideDialog ();
			_utilitySlotShowingTooltip = null;
		}
		base._OnSlotDeselected ();

		// Leaving the Mirror in the dungeon closes it, stops the cycle sound 0.25 s later and
		// returns the blob to half size.
		if (utility == UtilityItem.Mirror && GameManager.Instance.IsWillInDungeon() && !isAutoConsuming)
		{
			GetComponent<Animator> ().SetBool ("HasItem", false);
			DOVirtual.DelayedCall (0.25f, this.GetOrAddComponent<MirrorSounds>().StopMirrorCycleSound).SetUpdate (true);
			if (swapItem)
				PlayTweenBlob ();

			PlayTweenBlobHalf ();
		}

		imageSelector.sprite = data.spriteEmpty;

		_selected = false;
	}

	protected override bool CanPlaceItem(ItemStack stack)
	{
		// Only a usable Mirror lets items be placed on it.
		return utility == UtilityItem.Mirror && HeroMerchant.Instance.CanUseMirror;
	}

	public void UseUtilityItem ()
	{
		// Presses are ignored while the slot isn't interactable, for example while a confirmation
		// dialog is open.
		if (!GetComponent<Selectable> ().interactable)
			return;

		switch (utility)
		{
		case UtilityItem.Mirror:
			// Pressing the Mirror only plays sounds. Items reach it by being dropped.
			if (HeroMerchant.Instance.CanUseMirror)
			{
				MirrorSounds mirrorSounds = this.GetOrAddComponent<MirrorSounds>();
				mirrorSounds.PlayMirrorAbsorbSound();
				mirrorSounds.StopMirrorCycleSound();
			}
			
			break;
		case UtilityItem.Pendant:
			if (HeroMerchant.Instance.CanUsePendant)
			{
				// The first callback handles cancel and the second handles accept.
				_interactiveDialog.Init (DisableDialog, OnPendantAccept);
				ShowInteractiveDialog ();
			}
			break;
		case UtilityItem.Emblem:
			if (HeroMerchant.Instance.CanUseEmblem)
			{
				_interactiveDialog.Init (DisableDialog, OnEmblemAccept);
				ShowInteractiveDialog ();
			}
			break;
		}
	}

	void OnPendantAccept ()
	{
		_isBusy = false;
		HeroMerchant.Instance.UseMerchantPendant ();

		_interactiveDialog.HideDialog ();
	}
	void OnEmblemAccept ()
	{
		_isBusy = false;
		HeroMerchant.Instance.UseMerchantEmblem ();

		_interactiveDialog.HideDialog ();
	}

	public void DisableDialog ()
	{
		_isBusy = false;
		// Once the dialog has hidden, the slot is made interactable again and reselected.
		_interactiveDialog.HideDialog (()=>{
			GetComponent<Selectable> ().interactable = true;
			EventSystem.current.SetSelectedGameObject (gameObject);
		});
	}

	void ShowInteractiveDialog ()
	{
		// Marks the slot busy, locks it, clears the UI selection and opens the dialog 18 units
		// above the slot.
		_isBusy = true;
		GetComponent<Selectable> ().interactable = false;
		imageSelector.sprite = data.spriteSelectedOff;
		EventSystem.current.SetSelectedGameObject(null);
		
		_interactiveDialog.transform.position = transform.position;
		_interactiveDialog.GetRectTransform ().anchoredPosition += new Vector2 (0, 18);

		_interactiveDialog.ShowDialog ();
	}

	void OnApplicationFocus(bool focus)
	{
		// Losing focus unlocks the slot and closes any open confirmation dialog.
		if (!focus)
		{
			GetComponent<Selectable>().interactable = true;
			imageSelector.sprite = data.spriteEmpty;

			if (_interactiveDialog.IsAnimating ())
				_interactiveDialog.CompleteAnimation ();

			if (_interactiveDialog.IsWaitingForResponse)
				_interactiveDialog.HideDialog ();
		}
	}
}
