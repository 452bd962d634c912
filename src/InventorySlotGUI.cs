/*
 * Drives one inventory slot in the UI, and holds the pick-and-swap state that all slots share.
 * Each slot mirrors an ItemStack, usually the one in the hero inventory slot bound through
 * SetInventorySlotIndex. SetItemStack passes it on to SetItem, SetEffect and SetWeaponEffect,
 * which set sprites, quantity text, outlines and the eight direction arrows. Static fields hold
 * the carried stack (swapItem), the slot it came from (swapOrigin), a lazily created selector and
 * effect tooltip, and the auto-consume target. PickOrSwap and PickItem route a press to _PickItem
 * or _SwapItems, and CancelSwap returns what is held. Selection events wired in Awake move the
 * selector, schedule the effect tooltip and show the use prompt.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using EvsaLin.Languages.I2;
using System.Text.RegularExpressions;
using DarkTonic.MasterAudio;
using DG.Tweening;

using System.Linq;







#pragma warning disable 109, 169, 414

/// <summary>
/// Subclasses change behaviour through the virtual hooks such as CanPickItem, CanPlaceItem,
/// OnItemPicked, OnSwapFailed and the auto-consume callbacks, while every static member is shared
/// by all slot instances.
/// </summary>
public class InventorySlotGUI : MonoBehaviour
{
	[Header("-Inventory Slot GUI")]
	[Header("In-Game References")]
	public ItemStack itemStack;
	/// <summary>
	/// Copies of the master and count last passed to SetItem; UpdateItem falls back to them when
	/// neither an inventory slot nor a stack is bound.
	/// </summary>
	public ItemMaster item = null;
	public int quantity = 0;
	/// <summary>
	/// Effect last passed to SetEffect; when set, selection schedules the effect tooltip and
	/// AnimateAffectArrows pulses the effect icon.
	/// </summary>
	public Effect effect;

    /// <summary>
    /// Returned by the base CanPickItem, so clearing it stops _PickItem from lifting anything out
    /// of this slot.
    /// </summary>
    public bool canPick = true;

	[Header("Per Panel References")]
	public int slotIndex;
	/// <summary>
	/// Hero inventory slot bound by SetInventorySlotIndex; its isBlocked and isAffected flags
	/// choose the blocked overlay and the outline variant, and it stays null when no hero exists.
	/// </summary>
	private InventorySlot _inventorySlot = null;


	[Header("Inner References")]
	public Image imageItem;
	public Text textQuantity;
	public Image imageWishlisted;
	public Image imageOutline;
	public Image imageEffect;
    public Image imageWeaponEffect;
	public Image imageSelector;
    public Image imageBlocked;
    public Image imageExclamation;

	private RectTransform _rectTransform;

	/// <summary>
	/// Self-rescheduling one-second timer of AnimateAffectArrows, killed in OnDisable.
	/// </summary>
	private Tween _animateArrowsTween = null;
	private Tween _showTooltipTween = null;
    private Tween _refreshTooltipParticlesTween = null;

	/// <summary>
	/// One dialog shared by all slots for the use prompt on consumables, created by CreateDialog;
	/// _slotShowingTooltip records which slot owns it, so only that slot hides it again.
	/// </summary>
	private static DialogGUIWithButton _tooltipDialog;
	private static InventorySlotGUI _slotShowingTooltip;

	public Transform transformAffectParent;

	[Header("Inventory Slot GUI Data")]
	public InventorySlotGUIData data;

    /// <summary>
    /// Auto-consume state: the slot receiving items, the stacks still flying toward it, and whether
    /// presses are diverted to it instead of picking.
    /// </summary>
    protected static InventorySlotGUI slotForAutoConsume = null;
    protected static List<ItemStack> itemsForAutoConsume = new List<ItemStack>();
	protected static Tween tweenAutoConsume;

	public static bool isAutoConsuming = false;

	/// <summary>
	/// Caches the cast on first access; the cast throws if the object carries a plain Transform
	/// instead of a RectTransform.
	/// </summary>
	public RectTransform RectTransform
	{
		get
		{
			if (!_rectTransform)
				_rectTransform = (RectTransform)transform;
			return _rectTransform;
		}
	}

	/// <summary>
	/// Gives the shared selector its waiting look for auto-consume: clears the effect icon, arrows,
	/// quantity and material, then loops the blob animation on the item image. It needs selector to
	/// exist, which StartAutoConsuming ensures through CheckReferences.
	/// </summary>
	protected static void StartBlobSelector(SpriteAnimationData animationData)
	{
		Image selectorImageItem = selector.transform.Find ("Item").GetComponent<Image>();
		Text selectorImageQuantity = selector.transform.Find ("Quantity").GetComponent<Text>();
		Image selectorEffect = selector.transform.Find ("Effect").GetComponent<Image>();
		Transform selectorAffect = selector.transform.Find ("Affect");

		selectorEffect.overrideSprite = null;
		foreach (Transform affect in selectorAffect)
			affect.gameObject.SetActive (false);

		selectorImageQuantity.text = string.Empty;
		selectorImageItem.material = null;

		animationData.PlayOnImage (selectorImageItem, true).SetLoops (-1);
		selectorImageItem.SetNativeSize ();
	}

	/// <summary>
	/// Killing the tweens on the selector's item image stops the looping blob animation, and
	/// dropping its override sprite lets SetSelectorInfo repaint it later.
	/// </summary>
	protected static void StopBlobSelector()
	{
		Image selectorImageItem = selector.transform.Find ("Item").GetComponent<Image>();

		selectorImageItem.DOKill (false);
		selectorImageItem.overrideSprite = null;
	}

	/// <summary>
	/// Editor helper that builds or repairs the slot's child hierarchy and wires the inner
	/// references. It strips the root Image and a sprite-swap button graphic, creates named
	/// children, sets their rects and sprites from data and finally orders the siblings, so data
	/// must be assigned first.
	/// </summary>
	[ContextMenu("GetReferences")]
	public virtual void GetReferences()
	{
		imageOutline = gameObject.GetComponent<Image>();
		if (imageOutline)
			DestroyImmediate(imageOutline);
		Button b = gameObject.GetComponent<Button>();
		if (b)
		{
			if (b.targetGraphic && b.transition == Selectable.Transition.SpriteSwap)
				DestroyImmediate(b.targetGraphic.gameObject);
			b.transition = Selectable.Transition.None;
		}

		Transform child;

		Vector2 anchor_max = Vector2.one;
		Vector2 anchor_min = Vector2.zero;
		Vector2 anchor_right = Vector2.right;
		Vector2 anchor_botton = new Vector2(0.5f, 0);
		Vector2 anchor_center = new Vector2(0.5f, 0.5f);

		RectTransform rt = transform as RectTransform;

		//Calculos
		child = GetOrAddChild("Effect");
		// First pass only lays out rects; existing children are found by name and reused, so
		// running the helper again repositions them rather than duplicating them.
		imageEffect = child.GetOrAddComponent<Image>();
		SetRect(imageEffect.rectTransform, anchor_max, anchor_max, new Vector2(-5, -5), new Vector2(16, 16));

		child = GetOrAddChild("WeaponEffect");
		imageWeaponEffect = child.GetOrAddComponent<Image>();
		SetRect(imageWeaponEffect.rectTransform, anchor_right, anchor_right, new Vector2(-7, 7), new Vector2(16, 16));

		child = GetOrAddChild("Item");
		imageItem = child.GetOrAddComponent<Image>();
		SetRect(imageItem.rectTransform, anchor_center, anchor_center, Vector2.zero, rt.sizeDelta);

		child = GetOrAddChild("Quantity");
		textQuantity = child.GetOrAddComponent<Text>();
		// Quantity uses the six-argument overload, so its pivot is set to bottom centre as well as
		// its anchors.
		SetRect(textQuantity.rectTransform, anchor_botton, anchor_botton, anchor_botton, new Vector2(-1.3f, -2), new Vector2(30, 16));
		textQuantity.font = data.fontBig;
		textQuantity.fontSize = 16;
		textQuantity.alignment = TextAnchor.MiddleRight;
		textQuantity.color = new Color32(50, 50, 50, 255);

		child = GetOrAddChild("Exclamation");
		imageExclamation = child.GetOrAddComponent<Image>();
		imageExclamation.sprite = data.spriteExcalamation;
		imageExclamation.SetNativeSize();
		SetRect(imageExclamation.rectTransform, anchor_center, anchor_center, new Vector2(-10,10));
		imageExclamation.enabled = false;

		child = GetOrAddChild("Selector");
		imageSelector = child.GetOrAddComponent<Image>();
		SetRect(imageSelector.rectTransform, anchor_center, anchor_center, anchor_center, Vector2.zero, new Vector2(34.0f, 34.0f));

		child = GetOrAddChild("Blocked");
		imageBlocked = child.GetOrAddComponent<Image>();
		SetRect(imageBlocked.rectTransform, anchor_center, anchor_center, anchor_center, Vector2.zero, rt.sizeDelta);

		child = GetOrAddChild("Outline");
		imageOutline = child.GetOrAddComponent<Image>();
		SetRect(imageOutline.rectTransform, anchor_center, anchor_center, anchor_center, Vector2.zero, new Vector2(34.0f, 34.0f));

		//Imagenes
		child = GetOrAddChild("Effect");
		// Second pass assigns default sprites, fetching the same children again by name.
		imageEffect = child.GetOrAddComponent<Image>();
		imageEffect.sprite = data.spriteEmpty;

		child = GetOrAddChild("WeaponEffect");
		imageWeaponEffect = child.GetOrAddComponent<Image>();
		imageWeaponEffect.sprite = data.spriteEmpty;

		child = GetOrAddChild("Item");
		imageItem = child.GetOrAddComponent<Image>();
		imageItem.sprite = data.spriteEmpty;
		imageItem.material = null;

		child = GetOrAddChild("Selector");
		imageSelector = child.GetOrAddComponent<Image>();
		imageSelector.sprite = data.spriteEmpty;

		child = GetOrAddChild("Blocked");
		imageBlocked = child.GetOrAddComponent<Image>();
		imageBlocked.sprite = data.spriteEmpty;

		child = GetOrAddChild("Outline");
		imageOutline = child.GetOrAddComponent<Image>();
		imageOutline.sprite = data.spriteOutline;

		child = GetOrAddChild("Wishlishted");
		imageWishlisted = child.GetOrAddComponent<Image>();
		imageWishlisted.sprite = data.spriteIngredientOfWishlist;
		imageWishlisted.SetNativeSize();
		SetRect(imageWishlisted.rectTransform, anchor_center, anchor_center, new Vector2(-10,10));
		imageWishlisted.enabled = false;

		// Tops the Affect parent up to eight children; extra children are left alone, and only the
		// first eight are configured below.
		transformAffectParent = GetOrAddChild("Affect");
		if (transformAffectParent.childCount < 8)
		{
			for (int i = transformAffectParent.childCount; i < 8; i++)
				transformAffectParent.gameObject.AddRectChild(string.Empty).AddComponent<Image>();
		}

		// Child i stands for the direction whose flag is 1 << i, the mapping that
		// AnimateAffectArrows, SetEffect, ShowEffectTooltip and SetSelectorInfo also use. Three
		// base sprites cover all eight directions by mirroring with negative scale, e.g. Bottom is
		// the up sprite with y scale -1 and BottomLeft is the diagonal flipped on both axes.
		for (int i = 0; i < 8; i++)
		{
			RectTransform rect = transformAffectParent.GetChild(i) as RectTransform;

			Image image = rect.GetComponent<Image>();
			switch ((InventorySlotAction.Direction) (1 << i))
			{
				case InventorySlotAction.Direction.Top:
				{
					rect.name = "Top";
					image.sprite = data.spriteAffectUp;
					break;
				}
				case InventorySlotAction.Direction.TopRight:
				{
					rect.name = "TopRight";
					image.sprite = data.spriteAffectDiagonal;
					break;
				}
				case InventorySlotAction.Direction.Right:
				{
					rect.name = "Right";
					image.sprite = data.spriteAffectRight;
					break;
				}
				case InventorySlotAction.Direction.BottomRight:
				{
					rect.name = "BottomRight";
					image.sprite = data.spriteAffectDiagonal;
					rect.localScale = new Vector3(1,-1, 1);
					break;
				}
				case InventorySlotAction.Direction.Bottom:
				{
					rect.name = "Bottom";
					image.sprite = data.spriteAffectUp;
					rect.localScale = new Vector3(1, -1, 1);
					break;
				}
				case InventorySlotAction.Direction.BottomLeft:
				{
					rect.name = "BottomLeft";
					image.sprite = data.spriteAffectDiagonal;
					rect.localScale = new Vector3(-1, -1, 1);
					break;
				}
				case InventorySlotAction.Direction.Left:
				{
					rect.name = "Left";
					image.sprite = data.spriteAffectRight;
					rect.localScale = new Vector3(-1, 1, 1);
					break;
				}
				case InventorySlotAction.Direction.TopLeft:
				{
					rect.name = "TopLeft";
					image.sprite = data.spriteAffectDiagonal;
					rect.localScale = new Vector3(-1, 1, 1);
					break;
				}
			}

			// Arrows start hidden; SetEffect shows the ones the effect affects.
			image.SetNativeSize ();
			image.color = Color.white;
			rect.gameObject.SetActive(false);
		}


		// Later siblings draw on top, so this order fixes the layering from the item image at the
		// bottom to the exclamation mark on top, with the selector above the arrows.
		imageItem.rectTransform.SetAsLastSibling();
		if (textQuantity)
			textQuantity.rectTransform.SetAsLastSibling();
		imageBlocked.rectTransform.SetAsLastSibling();
        imageWeaponEffect.rectTransform.SetAsLastSibling();
        imageOutline.rectTransform.SetAsLastSibling();
        imageEffect.rectTransform.SetAsLastSibling();
		transformAffectParent.SetAsLastSibling();
		imageSelector.rectTransform.SetAsLastSibling();
		imageWishlisted.rectTransform.SetAsLastSibling();
		imageExclamation.rectTransform.SetAsLastSibling();
	}

	/// <summary>
	/// The three overloads differ only in whether they also set pivot and size; this shortest one
	/// leaves the size alone, so a preceding SetNativeSize result is kept.
	/// </summary>
	protected static void SetRect(RectTransform rect, Vector2 anchorMin, Vector2 anchorMax, Vector2 anchorPos)
	{
		rect.anchorMin = anchorMin;
		rect.anchorMax = anchorMax;
		rect.anchoredPosition = anchorPos;
	}

	protected static void SetRect(RectTransform rect, Vector2 anchorMin, Vector2 anchorMax, Vector2 anchorPos, Vector2 size)
	{
		rect.anchorMin = anchorMin;
		rect.anchorMax = anchorMax;
		rect.anchoredPosition = anchorPos;
		rect.sizeDelta = size;
	}

	protected static void SetRect(RectTransform rect, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 anchorPos, Vector2 size)
	{
		rect.anchorMin = anchorMin;
		rect.anchorMax = anchorMax;
		rect.pivot = pivot;
		rect.anchoredPosition = anchorPos;
		rect.sizeDelta = size;
	}

	/// <summary>
	/// Searches only direct children by exact name and creates a missing one under this transform,
	/// so child names must stay unique per slot.
	/// </summary>
	protected Transform GetOrAddChild(string name)
	{
		var child = transform.Find(name);
		if (child == null)
		{
			GameObject go = new GameObject(name);
			child = go.transform;
			child.parent = transform;
			child.Reset();
		}
		return child;
	}

	public void DisableExclamation()
	{
		imageExclamation.enabled = false;
	}

	/// <summary>
	/// Adds SelectableEvents when it is absent, so every slot reports select and deselect to the
	/// handlers below.
	/// </summary>
	protected virtual void Awake ()
	{
		SelectableEvents events = GetComponent<SelectableEvents>();
		if (events == null)
		{
			events = gameObject.AddComponent<SelectableEvents>();
		}
		events.OnSelectEvent += _OnSlotSelected;
		events.OnDeselectEvent += _OnSlotDeselected;
	}

    /// <summary>
    /// Shared by all slots and created lazily by CheckReferences, which must run before code that
    /// touches them.
    /// </summary>
    public static GameObject selector { get; private set; }
    public static GameObject tooltip { get; private set; }

	/// <summary>
	/// Punch tween on the selector started by _PickItem; while it exists it is restarted instead of
	/// recreated.
	/// </summary>
	public static DG.Tweening.Tweener selectorTweener = null;

	/// <summary>
	/// Hides the shared selector, which may be parented to this slot, and stops this slot's arrow
	/// and outline animations.
	/// </summary>
	void OnDisable()
	{
		if (selector != null)
			selector.gameObject.SetActive(false);
        // Leaving the panel drops the swap origin only when no item is held.
        if (tooltip != null && swapItem == null)
            swapOrigin = null;
		
		if (_animateArrowsTween != null)
		{
			_animateArrowsTween.Kill (true);
		}

        if (_outlineTween != null)
            _outlineTween.Kill (false);
        _outlineTween = null;
	}

	/// <summary>
	/// The static events fire for any slot; OnSetItemStack is per instance and carries the stack
	/// together with SetItem's result.
	/// </summary>
	public static event Action<InventorySlotGUI> OnSlotSelected;
	public static event Action<InventorySlotGUI> OnSlotDeselected;
	public static event Action OnCancelSwap;

	public event Action<ItemStack, bool> OnSetItemStack;

	/// <summary>
	/// Binds this widget to the hero inventory slot with the same index and draws its stack;
	/// without a HeroMerchant the previous binding is kept.
	/// </summary>
	public virtual void SetInventorySlotIndex(int index)
	{
		slotIndex = index;
		if (HeroMerchant.Instance)
			_inventorySlot = HeroMerchant.Instance.heroMerchantInventory.GetInventorySlot(index);
		if (_inventorySlot != null)
			SetItemStack(_inventorySlot.item, true);
	}

	/// <summary>
	/// Draws the item and quantity and refreshes the blocked overlay and outline from the bound
	/// slot. Override sprites and material are reset first, so nothing from the previous item
	/// survives; effect and enchantment visuals are layered on afterwards. It always returns true.
	/// </summary>
	public virtual bool SetItem(ItemMaster master, int howMany = 0, bool forInitialize = false)
	{

		if (imageBlocked)
			imageBlocked.overrideSprite = _inventorySlot == null || !_inventorySlot.isBlocked ? null : data.spriteBlocked;
		if (imageOutline)
		{
			if (_inventorySlot != null && _inventorySlot.isAffected)
			{
				imageOutline.overrideSprite = data.spriteOutlineAffected;
				imageOutline.color = data.colorEffect;
			}
			else
			{
				imageOutline.overrideSprite = null;
				imageOutline.color = Color.white;

				// An unaffected slot must not keep running the outline fade from
				// AnimateAffectArrows.
				if (_outlineTween != null)
					_outlineTween.Kill (true);
				_outlineTween = null;
			}
		}
		
		imageItem.overrideSprite = null;
		imageItem.material = null;
		if (imageEffect)
			imageEffect.overrideSprite = null;

		// A null master empties the slot: the visuals are hidden, the mirrored fields are zeroed
		// and both markers are turned off.
		if (master == null)
		{
			_Show(false);
			item = null;
			quantity = 0;
			if (imageWishlisted)
				imageWishlisted.enabled = false;
            if(imageExclamation)
                imageExclamation.enabled = false;
		}
		else
		{
			item = master;
			quantity = howMany;

			// The wishlist marker shows when the wishlist manager reports this master as an
			// ingredient.
			if (HeroMerchant.Instance && imageWishlisted)
			{
				WishlistManager manager = HeroMerchant.Instance.wishlistManager;
				imageWishlisted.enabled = manager.IsIngredient(master);
			}
			if (imageItem == null)
			{
				Debug.LogError("imageitem is null");
			}
			if (imageItem.overrideSprite == null)
			{
				Debug.LogError("imageitem.override is null");
			}
			if (item == null)
			{
				Debug.LogError("item is null");
			}
			Sprite sprite = ItemDatabase.GetSprite(item);
			if (sprite == null)
			{
				Debug.LogError("ItemDatabase.GetSprite(item) is null");
			}
			imageItem.overrideSprite = sprite;

			// The format "0." prints the count with no decimals, e.g. 12 gives "12"; a zero or
			// negative count shows nothing.
			if (textQuantity != null)
				textQuantity.text = quantity <= 0 ? string.Empty : quantity.ToString("0.");

			
			_Show(true);
		}
		return true;
	}

    /// <summary>
    /// Outline fade on affected slots, started by AnimateAffectArrows and killed whenever the
    /// outline stops using the affected variant.
    /// </summary>
    private Tween _outlineTween = null;

	/// <summary>
	/// Plays one pulse, then reschedules itself one second later regardless of time scale. The
	/// global TweenParams.Params is set to relative moves with two yoyo loops, so each tween goes
	/// out and comes back; it is cleared at the end so later code does not inherit it.
	/// </summary>
	public void AnimateAffectArrows()
	{
		DG.Tweening.TweenParams.Params.Clear();
		DG.Tweening.TweenParams.Params.SetRelative(true).SetLoops(2, DG.Tweening.LoopType.Yoyo);

		float offset = 0.1f;

		// Outline fade: a 0.2 s delay, then 0.4 s up and 0.4 s back, so it ends exactly at the 1 s
		// repeat.
		if (_inventorySlot != null && _inventorySlot.isAffected)
		{
			Color c = imageOutline.color;
			c.a = 0;
			imageOutline.color = c;
			if (_outlineTween != null)
				_outlineTween.Kill (true);

			_outlineTween = imageOutline.DOFade(1, (1 - offset * 2 ) * 0.5f).SetDelay(offset * 2).SetLoops(2, LoopType.Yoyo);
		}

		if (effect)
		{
			// The effect icon grows by 2 × 2 and shrinks back, 0.1 s each way, after a 0.2 s
			// delay.
			imageEffect.rectTransform.DOSizeDelta(new Vector2(2, 2), offset).SetAs(DG.Tweening.TweenParams.Params).SetDelay(offset * 2);
		}

        // Only visible arrows move, each nudging 2 units toward the slot centre and back; e.g. Top
        // moves down, and TopRight moves left and down.
        for (int i=0; i< transformAffectParent.childCount; i++)
        {
			RectTransform rt = transformAffectParent.GetChild(i) as RectTransform;

			if (rt.gameObject.activeInHierarchy)
			{
				switch ((InventorySlotAction.Direction) (1 << i))
				{
				case InventorySlotAction.Direction.Top:
					{
						rt.DOAnchorPosY(-2, offset).SetAs(DG.Tweening.TweenParams.Params);
						break;	
					}
				case InventorySlotAction.Direction.TopRight:
					{
						rt.DOAnchorPosX (-2, offset).SetAs(DG.Tweening.TweenParams.Params);
						rt.DOAnchorPosY (-2, offset).SetAs(DG.Tweening.TweenParams.Params);
						break;
					}
				case InventorySlotAction.Direction.Right:
					{
						rt.DOAnchorPosX (-2, offset).SetAs(DG.Tweening.TweenParams.Params);
						break;
					}
				case InventorySlotAction.Direction.BottomRight:
					{
						rt.DOAnchorPosX (-2, offset).SetAs(DG.Tweening.TweenParams.Params);
						rt.DOAnchorPosY (2, offset).SetAs(DG.Tweening.TweenParams.Params);
						break;
					}
				case InventorySlotAction.Direction.Bottom:
					{
						rt.DOAnchorPosY (2, offset).SetAs(DG.Tweening.TweenParams.Params);
						break;
					}
				case InventorySlotAction.Direction.BottomLeft:
					{
						rt.DOAnchorPosX (2, offset).SetAs(DG.Tweening.TweenParams.Params);
						rt.DOAnchorPosY (2, offset).SetAs(DG.Tweening.TweenParams.Params);
						break;
					}

				case InventorySlotAction.Direction.Left:
					{
						rt.DOAnchorPosX (2, offset).SetAs(DG.Tweening.TweenParams.Params);
						break;
					}
				case InventorySlotAction.Direction.TopLeft:
					{
						rt.DOAnchorPosX (2, offset).SetAs(DG.Tweening.TweenParams.Params);
						rt.DOAnchorPosY (-2, offset).SetAs(DG.Tweening.TweenParams.Params);
						break;
					}
				}
			}
        }

		DG.Tweening.TweenParams.Params.Clear();

		// Replacing the pending repeat keeps a single loop per slot.
		if (_animateArrowsTween != null)
			_animateArrowsTween.Kill (true);
		_animateArrowsTween = DOVirtual.DelayedCall(1, AnimateAffectArrows, true);
    }

	/// <summary>
	/// Shows or clears an effect. With an effect it picks the outline variant (affected slots keep
	/// the effect tint), sets the effect icon, swaps in the unknown-item sprite for an UknownAction
	/// and lights the arrows of the affected directions. With null it hides every arrow and the
	/// effect tooltip.
	/// </summary>
	public virtual void SetEffect(Effect effect)
	{
        this.effect = effect;

        if (effect != null)
        {
			if (_inventorySlot != null && _inventorySlot.isAffected)
			{
				imageOutline.overrideSprite = data.spriteOutlineAffectedEffect;
				imageOutline.color = data.colorEffect;
			}
			else
			{
				imageOutline.overrideSprite = data.spriteOutlineEffect;
				imageOutline.color = Color.white;

                if (_outlineTween != null)
                    _outlineTween.Kill (true);
                _outlineTween = null;
			}
			
			imageEffect.overrideSprite = effect.spriteEffect;
			imageEffect.SetNativeSize ();

			if (effect.GetAction () is UknownAction)
			{
				imageItem.overrideSprite = ItemDatabase.LoadFromBundle<Sprite> ("UknownItem");
			}

			InventorySlotAction effectAction = effect.GetAction() as InventorySlotAction;

			if (effectAction)
			{
				// The walk moves through affected in step with the children, so the list must be
				// sorted by ascending flag value; an entry that follows a larger one is never
				// matched and its arrow stays unlit.
				List<InventorySlotAction.Direction> affected = effectAction.GetAffectedDirections();

                int count = 0;
				for (int i = 0; i < transformAffectParent.childCount; i++)
				{
					RectTransform rect = transformAffectParent.GetChild(i) as RectTransform;

					if (count < affected.Count && 1 << i == (int) affected[count])
					{
						rect.gameObject.SetActive(true);
						count++;
					}
					else
					{
						rect.gameObject.SetActive(false);
					}
				}
			}
        }
		else
		{
            for (int i=0; i< transformAffectParent.childCount; i++)
            {
				transformAffectParent.GetChild(i).gameObject.SetActive(false);
            }

			// Clearing the effect also cancels a pending tooltip and hides a shown one.
			if(_showTooltipTween != null)
				_showTooltipTween.Kill (true);
			HideTooltip ();
        }
	}

	/// <summary>
	/// Main entry for drawing a stack, and the order matters: SetItem resets sprites and material,
	/// SetEffect may then replace the outline and item sprite, and the enchantment material comes
	/// last. A null stack also hides the use prompt if this slot owns it.
	/// </summary>
	public virtual bool SetItemStack(ItemStack stack, bool forInitialize = false)
	{

        bool success = false;
        itemStack = stack;

        if (stack)
        {
            success = SetItem(stack.master, stack.Quantity, forInitialize);
            SetEffect(stack.effect);
            SetWeaponEffect(stack.Weapon);

            if(itemStack.Equipment && itemStack.Equipment.enchantmentLevel > 0)
            {
                imageItem.material = GetEnchantedShineMaterial();
            } else
            {
                imageItem.material = null;
            }
        }
        else
        {
            if (_slotShowingTooltip == this)
            {
                _tooltipDialog.HideDialog();
                _slotShowingTooltip = null;
            }
            success = SetItem(null, 0, forInitialize);
            SetEffect(null);
            SetWeaponEffect(null);
            imageItem.material = null;
        }
        if (OnSetItemStack != null)
            OnSetItemStack(itemStack, success);
		return success;
	}

    /// <summary>
    /// Shows the weapon's combat-effect sprite when it has one, otherwise the empty sprite; slots
    /// without this image skip it.
    /// </summary>
    private void SetWeaponEffect(Weapon weapon)
    {
		if (!imageWeaponEffect)
			return;

		if (weapon && weapon.CombatEffect && weapon.CombatEffect.sprite != null)
			imageWeaponEffect.sprite = weapon.CombatEffect.sprite;
		else
			imageWeaponEffect.sprite = data.spriteEmpty;
    }

	/// <summary>
	/// Redraws from the first available source: the bound inventory slot, else the stored stack,
	/// else the bare item and quantity.
	/// </summary>
	public virtual void UpdateItem()
	{
		if (_inventorySlot != null)
			SetItemStack(_inventorySlot.item, true);
		else if (itemStack)
			SetItemStack(itemStack, true);
		else
			SetItem(item, quantity, true);


	}

	/// <summary>
	/// Toggles item, effect and arrow visibility while reapplying the slot flags. The quantity text
	/// needs show, a stackable master (maxStack above 1) and a positive count; when show is false
	/// the check stops before item is read, so a null item is fine then.
	/// </summary>
	protected virtual void _Show(bool show)
	{
		if (imageOutline)
			imageOutline.overrideSprite = _inventorySlot == null || !_inventorySlot.isAffected ? null : data.spriteOutlineAffected;
		
		if(imageOutline)
			imageOutline.color = _inventorySlot == null || !_inventorySlot.isAffected ? Color.white : data.colorEffect;

		if (imageBlocked)
			imageBlocked.overrideSprite = _inventorySlot == null || !_inventorySlot.isBlocked? null : data.spriteBlocked;
		
		if (imageItem)
			imageItem.enabled = show;
		if (textQuantity)
			textQuantity.gameObject.SetActive(show && item.maxStack > 1 && quantity > 0);
		if (imageEffect)
			imageEffect.enabled = show;
		if (transformAffectParent)
			transformAffectParent.gameObject.SetActive(show);
	}

	/// <summary>
	/// The selector follows selection only while a stack is held or auto-consume is on. After the
	/// punch, an effect schedules its tooltip after the timeToShowTooltip constant, and a
	/// consumable stack shows the localized use prompt at this slot, which requires CreateDialog to
	/// have run.
	/// </summary>
	protected virtual void _OnSlotSelected()
	{
		if (selector != null)
        {
			if (swapOrigin != null || isAutoConsuming)
            {
				selector.SetActive(true);
				MoveSelectorTo(transform);
            }
        }
		InventoryPanel.currentSelectedSlot = gameObject;
		
        PlaySelectedAnimation (Constants.GetFloat("inventorySlotSelectPunchValue"));
		imageSelector.overrideSprite = data.spriteSelected;

		if (effect)
			_showTooltipTween = DOVirtual.DelayedCall(Constants.GetFloat("timeToShowTooltip"), ShowEffectTooltip, true).OnComplete(()=>
				{
					_showTooltipTween = null;
				});


		if (itemStack && itemStack.Consumable)
        {
            _slotShowingTooltip = this;
            _tooltipDialog.transform.position = transform.position;
			_tooltipDialog.ShowDialog(Localization.Get("GUI/ACTION_TRIGGER_USE"), 0);
            _tooltipDialog.transform.localScale = Vector3.one;
        }
		if (OnSlotSelected != null)
			OnSlotSelected(this);
	}

	/// <summary>
	/// Drops the stack near the hero and hides the visuals; the itemStack and quantity fields are
	/// left as they are.
	/// </summary>
	public virtual void DropItem()
	{
		if (itemStack != null)
		{
			itemStack.Drop(HeroMerchant.Instance.transform.position, 30);
			item = null;
			_Show(false);
		}
	}

	/// <summary>
	/// Reverses selection: hides the selector, clears the panel's current slot and the selector
	/// sprite, cancels or hides the effect tooltip, hides the use prompt if this slot owns it, then
	/// raises OnSlotDeselected.
	/// </summary>
	protected virtual void _OnSlotDeselected()
	{
		if (selector != null)
        {
			selector.SetActive(false);
        }

		InventoryPanel.currentSelectedSlot = null;
		imageSelector.overrideSprite = null;

        if (_showTooltipTween != null)
            _showTooltipTween.Kill (true);
        HideTooltip();

        if (_slotShowingTooltip == this)
        {
            _tooltipDialog.HideDialog();
            _slotShowingTooltip = null;
        }

		if (OnSlotDeselected != null)
			OnSlotDeselected(this);
	}

	/// <summary>
	/// Hooks for subclasses; OnSwapFailed plays the error sound by default and is called on the
	/// origin slot of a failed swap.
	/// </summary>
	protected virtual void OnItemPicked()
	{
	}

    protected virtual void OnSwapFailed()
    {
		MasterAudio.PlaySound ("gui_selector_error");
    }

    protected virtual void OnItemPickedFailed()
    {

    }

    protected virtual void OnStopAutoConsuming()
    {

    }

    protected virtual void OnStartAutoConsuming()
    {

    }

    protected virtual bool CanPickItem()
    {
        return canPick;
    }

    /// <summary>
    /// The base slot refuses every stack, so placing onto an empty slot or exchanging different
    /// items only works in subclasses that override this.
    /// </summary>
    protected virtual bool CanPlaceItem(ItemStack stack)
	{
		return false;
	}

	public void EnableExclamation()
	{
		imageExclamation.enabled = true;
	}

	/// <summary>
	/// Builds and shows the effect tooltip beside this slot: tint from the description, copy of the
	/// effect icon, unaffected arrows greyed, wrapped localized text, mirroring toward the screen
	/// centre, fade-in and sorting above the GUI. The prefab must have its arrow image as the
	/// second Image found, with eight arrow children under it.
	/// </summary>
	public void ShowEffectTooltip()
	{
		if (!effect)
			return;

		CheckReferences ();

		MoveTooltipTo (transform);

		// Descriptions containing "wanderer_dlc", compared in lower case, get the first tint; all
		// others get the second.
		Color tooltipColor = effect.description.ToLower ().Contains ("wanderer_dlc") ? new Color (0, 1, 0.7098039f) : new Color (0.7411765f, 0.2470588f, 0.3490196f);
		Image tooltipImage = tooltip.GetComponent<Image> ();
		tooltipImage.color = tooltipColor;
		tooltipImage.type = Image.Type.Sliced;

		// GetComponentsInChildren lists the tooltip's own Image first, so index 1 is the first
		// Image below it.
		Image tooltipEffect = tooltip.GetComponentsInChildren<Image> ()[1];
		Text tooltipDescription = tooltip.GetComponentInChildren<Text> ();
		tooltipParticles = tooltip.GetComponentInChildren<ParticleSystem> ();

		tooltipEffect.overrideSprite = imageEffect.overrideSprite;

		if ((effect.GetAction () as InventorySlotAction))
		{
			InventorySlotAction effectAction = effect.GetAction () as InventorySlotAction;

			List<InventorySlotAction.Direction> affected = effectAction.GetAffectedDirections ();

			Color colorUnaffected = new Color32 (120, 120, 120, 150);

			int count = 0;
			for (int i = 0; i < 8; i++)
			{
				Image rect = tooltipEffect.transform.GetChild (i).GetComponent<Image> ();

				if (count < affected.Count && 1 << i == (int)affected [count])
				{
					rect.color = Color.white;
					count++;
				}
				else
				{
					rect.color = colorUnaffected;
				}
			}
		}

		string effectDescription = Localization.Get (itemStack.effect.description);

		effectDescription = Regex.Unescape (effectDescription);
		// Breaks the text about every 25 characters at the next space, putting the newline before
		// that space. E.g. with spaces at 27 and 52, the first break lands at 27, which shifts the
		// second space to 53, and the scan starting at 52 finds it there.
		for (int i = 25; i < effectDescription.Length; i += 25)
		{
			while (i < effectDescription.Length && effectDescription [i] != ' ')
				i++;
			
			if (i < effectDescription.Length)
				effectDescription = effectDescription.Insert (i, "\n");
		}

		tooltipDescription.text = effectDescription;
		Canvas guiCanvas = GUIManager.Instance.GetComponent<Canvas> ();

		RectTransform ownerRect = guiCanvas.GetRectTransform ();

		Vector3 swap = Vector3.one;
		Vector3 calcPosition = transform.position;

		// Dividing by the scaled canvas size turns the position into a fraction across the canvas;
		// e.g. 0.8 across gives swap.x = -1, so the tooltip opens to the left.
		calcPosition.x = calcPosition.x / (guiCanvas.scaleFactor * ownerRect.rect.size.x);
		calcPosition.y = calcPosition.y / (guiCanvas.scaleFactor * ownerRect.rect.size.y);

		Vector3 v = Camera.main.WorldToViewportPoint(transform.position);

		swap.x = -Mathf.Sign (calcPosition.x - 0.5f);
		swap.y = -Mathf.Sign (calcPosition.y - 0.5f);

		// Children get the same scale, so under a mirrored parent they flip back and their text
		// and icons read normally.
		tooltip.transform.localScale = swap;
		foreach (Transform t in tooltip.transform)
		{
            t.localScale = swap;
		}

		// Starts the 0.1 s particle re-fit loop, which runs until HideTooltip kills it.
		ScheduleTooltipParticlesRefresh();

		tooltip.SetActive(true);
		CanvasGroup cg = tooltip.GetComponent<CanvasGroup>();
		cg.alpha = 0;
		cg.DOFade(1, 0.2f);

		Canvas tooltipCanvas = tooltip.GetComponent<Canvas> ();
		tooltipCanvas.overrideSorting = true;
		tooltipCanvas.sortingOrder = 110;
    }

    ParticleSystem tooltipParticles;

    /// <summary>
    /// Fits the particle emitter to the tooltip: the shape spans 98% of the size with 7 units taken
    /// off the height, the emitter sits at half that size plus 5 units up, and the next re-fit is
    /// scheduled.
    /// </summary>
    void RefreshTooltipParticles()
    {
        ParticleSystem.ShapeModule shape = tooltipParticles.shape;

		Vector3 rectSize = tooltip.GetRectTransform ().sizeDelta;
		rectSize.y -= 7f;

		tooltipParticles.transform.localPosition = rectSize * 0.5f + new Vector3(0, 5);

		shape.scale = rectSize * 0.98f;

		ScheduleTooltipParticlesRefresh();
    }

	/// <summary>
	/// The next re-fit runs 0.1 s later. Its end clears the field only if no newer re-fit has
	/// replaced it, so HideTooltip can still kill the running one.
	/// </summary>
	void ScheduleTooltipParticlesRefresh()
	{
		Tween refreshTween = null;
		refreshTween = _refreshTooltipParticlesTween = DOVirtual.DelayedCall(0.1f, RefreshTooltipParticles, true).OnComplete(() =>
			{
				if (_refreshTooltipParticlesTween == refreshTween)
					_refreshTooltipParticlesTween = null;
			});
	}

	/// <summary>
	/// Hides the shared tooltip and stops both the pending show and the particle loop.
	/// </summary>
	public void HideTooltip()
	{
		if (tooltip != null)
			tooltip.SetActive(false);
		if (_showTooltipTween != null)
			_showTooltipTween.Kill (true);

		if (_refreshTooltipParticlesTween != null)
			_refreshTooltipParticlesTween.Kill (true);
	}

    /// <summary>
    /// One dialog shared by all slots; CreateDialog does nothing when it already exists, and
    /// DestroyDialog clears the reference so it can be created again.
    /// </summary>
    public static void CreateDialog()
    {
        if (!_tooltipDialog)
            _tooltipDialog = (Instantiate(Resources.Load("Dialogs/DialogGUIWithButton")) as GameObject).GetComponent<DialogGUIWithButton>();
    }
    public static void DestroyDialog()
    {
        if (_tooltipDialog)
            Destroy(_tooltipDialog.gameObject);

        _tooltipDialog = null;
    }

	/// <summary>
	/// Shared cursor state: swapItem is the stack being carried and swapOrigin the slot it was
	/// taken from; both null means nothing is held.
	/// </summary>
	public static InventorySlotGUI swapOrigin = null;
    public static ItemStack swapItem = null;

	/// <summary>
	/// Handles a press. During auto-consume a filled slot is sent to the target. Otherwise it picks
	/// when nothing is held, or when the origin is pressed again with a stack that can join the
	/// held one while the held stack has room; every other case goes to _SwapItems.
	/// </summary>
	public static void PickOrSwap(InventorySlotGUI slot)
	{
		if (slot != null)
		{
			if (isAutoConsuming && slot.itemStack)
			{
				SendItemToAutoConsume (slot);
				return;
			}

            slot.PlaySelectedAnimation(Constants.GetFloat("inventorySlotPressPunchValue"));

            CheckReferences();
            if (swapOrigin == null || slot == swapOrigin && slot.itemStack && (!swapItem || (swapItem && slot.itemStack.CanStackWith(swapItem) && swapItem.FreeStack > 0)))
            {
                slot.HideTooltip();
                _PickItem(slot);
            }
            else
            {
                _SwapItems(slot);
            }
        }
	}

	/// <summary>
	/// Like PickOrSwap but never swaps; it accepts pickAll and also tells the inventory panel about
	/// the pick.
	/// </summary>
	public static void PickItem(InventorySlotGUI slot, bool pickAll = false)
	{
		if (slot != null)
		{
			if (isAutoConsuming && slot.itemStack)
			{
				SendItemToAutoConsume (slot);
				return;
			}

            if (swapOrigin == null || slot == swapOrigin && slot.itemStack && (!swapItem || (swapItem && slot.itemStack.CanStackWith(swapItem))) && swapItem.FreeStack >= slot.itemStack.Quantity)
            {
                slot.PlaySelectedAnimation(Constants.GetFloat("inventorySlotPressPunchValue"));

                CheckReferences();
				slot.HideTooltip();
				_PickItem(slot, pickAll);

				if (GUIManager.Instance.currentInventory is InventoryPanel)
				{
                	GUIManager.Instance.CurrentInventory.OnInventorySlotPicked(slot);
                }
            }
        }
	}

    /// <summary>
    /// Empties the slot at once, flies the item sprite to the target over 0.4 s, and only then
    /// hands the stack to the target. While in flight the stack sits in itemsForAutoConsume, which
    /// keeps StopAutoConsuming from ending the mode.
    /// </summary>
    private static void SendItemToAutoConsume(InventorySlotGUI slot)
    {
        ItemStack stack = slot.itemStack;
        slot.SetItemStack(null);
        itemsForAutoConsume.Add(stack);

		var message = HUDManager.Instance.PlayItemAnimation(ItemDatabase.GetSprite(stack.master), slot.transform.position, slotForAutoConsume.transform.position, 0.4f);
		message.OnComplete(()=>
			{
				itemsForAutoConsume.Remove(stack);
				slotForAutoConsume.SetItemStack(stack);
			});
    }

	/// <summary>
	/// Returns the held stack. It first tops up an origin stack of the same master, e.g. origin
	/// free 3 and held 5 moves 3 back and leaves 2; an empty origin takes the whole held stack. Any
	/// remainder goes into the hero inventory, or is dropped at the hero when that fails. With no
	/// origin, the held stack is only destroyed when empty, and then the cursor state and selector
	/// are cleared.
	/// </summary>
	public static void CancelSwap()
	{
		bool canDestroy = true;
		if (swapItem)
		{
			if (swapOrigin)
			{
				if (swapOrigin.itemStack)
				{
					if (swapOrigin.itemStack.master == swapItem.master && swapOrigin.itemStack.FreeStack > 0)
					{
						int stackable = Mathf.Clamp(swapOrigin.itemStack.FreeStack, 0, swapItem.Quantity);
						if (stackable > 0)
						{
							swapItem.Quantity -= stackable;
							swapOrigin.itemStack.Quantity += stackable;
							swapOrigin.UpdateItem();
						}
					}
					canDestroy = swapItem.Quantity == 0;
				}
				else
				{
					swapOrigin.SetItemStack(swapItem);
					canDestroy = true;
				}
			}


			if (!canDestroy)
			{
				if (!HeroMerchant.Instance.heroMerchantInventory.TryAddItem(swapItem))
				{
					swapItem.Drop(HeroMerchant.Instance.transform.position, 30);
					canDestroy = true;
				}
				else
				{
					canDestroy = true;
				}
			}

			if (swapItem.Quantity == 0)
				Destroy(swapItem.gameObject);
		}

		if (canDestroy)
		{
			swapOrigin = null;
			swapItem = null;

			if (selector)
                selector.SetActive(false);


            if (OnCancelSwap != null)
                OnCancelSwap();
		}
		else
			SetSelectorInfo(swapItem);
    }

	/// <summary>
	/// Instantiates the shared selector and tooltip prefabs from Resources on first need and leaves
	/// them inactive.
	/// </summary>
	private static void CheckReferences()
	{
		if (selector == null)
		{
			selector = (GameObject)Instantiate(Resources.Load("Items/Selector"));
			selector.gameObject.SetActive(false);
		}
        if (tooltip == null)
        {
            tooltip = (GameObject)Instantiate(Resources.Load("Items/Effects/EffectTooltip"));
            tooltip.gameObject.SetActive(false);
        }
	}

	/// <summary>
	/// Reparents the selector to the slot, 35 units above its centre, with scale and rotation
	/// reset.
	/// </summary>
	private static void MoveSelectorTo(Transform t)
	{
		selector.transform.SetParent(t);
		selector.transform.localPosition = Vector3.up * 35.0f;
        selector.transform.localScale = Vector3.one;
		selector.transform.localRotation = Quaternion.identity;
	}

	/// <summary>
	/// The tooltip lives under the GUI's dynamic foreground and is placed at the slot plus (10,
	/// 18); slots of a slime chest use (10, -18), which puts it below them.
	/// </summary>
	private static void MoveTooltipTo(Transform t)
	{
		tooltip.transform.SetParent(GUIManager.Instance.dynamicForeground);
		if (t.gameObject.GetComponent<ChestSlotGUI>() != null)
		{
			ChestSlotGUI chestSlot = t.gameObject.GetComponent<ChestSlotGUI>();

			if (chestSlot.ownerChest != null && chestSlot.ownerChest.type == Chest.chestType.SLIME)
				tooltip.transform.position = t.position + new Vector3(10, -18, 0);
			else
				tooltip.transform.position = t.position + new Vector3(10, 18, 0);
		}
		else
			tooltip.transform.position = t.position + new Vector3(10, 18, 0);
	}

	// Cuando el personaje ya tiene un item y quiere intercambiar el item actual con otro
	private static void _SwapItems(InventorySlotGUI slot)
	{
		// canDestroy clears the cursor state at the end, swapComplete notifies the panel, and
		// hasFailed triggers the error feedback on the origin.
		bool canDestroy = false;
        bool swapComplete = false;
        bool hasFailed = true;

		// Empty target: the whole held stack moves in if the slot accepts it.
		if (slot.itemStack == null)
		{
			if (slot.CanPlaceItem(swapItem))
			{
				slot.SetItemStack(swapItem);
				hasFailed = false;
				canDestroy = true;
                swapComplete = true;
			}
		}
		else
		{
			// Stacking target: as much as fits moves over, e.g. free 2 and held 5 leaves 3 held
			// and keeps the cursor; an emptied held stack is destroyed after 1 s.
			int freeSpace = slot.itemStack.FreeStack;
			if (slot.itemStack.CanStackWith(swapItem) && freeSpace > 0)
			{
				int stackable = Mathf.Clamp(freeSpace, 0, swapItem.Quantity);

				swapItem.Quantity -= stackable;
				slot.itemStack.Quantity += stackable;
				slot.UpdateItem();
				
				
				if (swapItem.Quantity <= 0)
				{
					Destroy(swapItem.gameObject, 1);
					canDestroy = true;
				}
				else
				{
					SetSelectorInfo(swapItem);
				}

                swapComplete = true;
                hasFailed = false;
			}
            else if (slot.CanPlaceItem(swapItem))
            {
				// Otherwise the target's stack either goes onto the cursor in exchange for the
				// held one, or, when the origin accepts it, goes back to the origin while the held
				// stack fills the target and the cursor is cleared.
				if (swapItem.master == slot.itemStack.master && (freeSpace == 0) || swapOrigin.itemStack) // swap both items
				{
					ItemStack temp = slot.itemStack;
					slot.SetItemStack(swapItem);
					swapItem = temp;
					SetSelectorInfo(swapItem);
                    swapComplete = true;
                    hasFailed = false;
				}
                else if (swapOrigin.CanPlaceItem(slot.itemStack))
				{
					ItemStack temp = slot.itemStack;
					slot.SetItemStack(null);
					swapOrigin.SetItemStack(temp);
					slot.SetItemStack(swapItem);

					canDestroy = true;
					swapComplete = true;
                    hasFailed = false;
				}
			}

		}

        if (hasFailed)
        {
            swapOrigin.OnSwapFailed();
			swapOrigin.PlayWrongAnimation();
			MasterAudio.PlaySound ("gui_selector_error");
		}

		if (swapComplete && GUIManager.Instance.currentInventory is InventoryPanel)
		{
			(GUIManager.Instance.currentInventory as InventoryPanel).OnInventorySlotSwap(swapOrigin, slot);
		}

		if (canDestroy)
		{
			selector.gameObject.SetActive(false);
			swapItem = null;
			swapOrigin = null;
		}
	}

	/// <summary>
	/// Lifts from a pickable slot and makes it the origin. With something already held, a
	/// single-item slot merges into it; pickAll takes the whole stack; otherwise one unit moves,
	/// e.g. a slot of 4 with nothing held keeps 3 and a clone becomes the held stack, while a slot
	/// of 1 hands over its own stack. Then the selector is updated and punched, and the subclass
	/// and the panel are notified.
	/// </summary>
	private static void _PickItem(InventorySlotGUI slot, bool pickAll = false)
	{
		if (slot.itemStack != null && slot.CanPickItem())
		{
			swapOrigin = slot;
			if (swapItem && slot.itemStack.Quantity == 1)
			{
				swapItem.Quantity += 1;
				Destroy(slot.itemStack.gameObject);
				slot.SetItemStack(null);
			}
			else if (pickAll)
			{
				if (swapItem)
				{
					swapItem.Quantity += slot.itemStack.Quantity;
					Destroy(slot.itemStack.gameObject);
				}
				else
					swapItem = slot.itemStack;
				slot.SetItemStack(null);
			}
			else
			{
				bool destroy = false;

				if (swapItem == null)
				{
					if (slot.itemStack.Quantity > 1)
					{
						swapItem = slot.itemStack.Clone(null, 1, true);
						slot.itemStack.Quantity -= 1;
					}
					else
					{
						swapItem = slot.itemStack;
						swapOrigin = slot;
						destroy = true;
					}
				}
				else
				{
					swapItem.Quantity += 1;
					slot.itemStack.Quantity -= 1;
				}
				
				// destroy marks a single item handed over as is: the stack object now belongs to
				// the cursor, so the slot only forgets it.
				if (destroy || slot.itemStack.Quantity == 0)
					slot.SetItemStack(null);
				else
					slot.UpdateItem();
			}

			SetSelectorInfo(swapItem);

			slot.OnItemPicked();

			if (GUIManager.Instance.currentInventory is InventoryPanel)
			{
				(GUIManager.Instance.currentInventory as InventoryPanel).OnInventorySlotPicked(slot);
			}

			selector.SetActive(true);
			MoveSelectorTo(slot.transform);

			// OnKill restores the scale and clears the field, so a killed punch is rebuilt on the
			// next pick.
			if (selectorTweener == null)
			{
				selectorTweener = selector.transform.DOPunchScale(Vector3.one * 0.1f, 0.3f, 3, 0.5f).OnKill(()=>
					{
						selector.transform.localScale = Vector3.one;
						selectorTweener = null;
					});
			}
			else
				selectorTweener.Restart ();
		}
	
	}

	/// <summary>
	/// Enters auto-consume, after which presses on filled slots send their stacks to
	/// autoConsumeTarget; the selector sits on the target and plays the blob animation from its
	/// data.
	/// </summary>
	public static void StartAutoConsuming(InventorySlotGUI autoConsumeTarget)
	{
		slotForAutoConsume = autoConsumeTarget;
		isAutoConsuming = true;

		slotForAutoConsume.OnStartAutoConsuming ();
        CheckReferences();

		selector.SetActive(true);
        MoveSelectorTo(autoConsumeTarget.transform);

		StartBlobSelector (autoConsumeTarget.data.animationBloblInsideSelector);
	}

    /// <summary>
    /// Ends the mode only when no stack is still flying to the target; otherwise the call does
    /// nothing and has to be repeated later.
    /// </summary>
    public static void StopAutoConsuming()
    {
        if (itemsForAutoConsume.Count == 0)
        {
            slotForAutoConsume.OnStopAutoConsuming ();

            slotForAutoConsume = null;
            isAutoConsuming = false;
            selector.SetActive(false);

			StopBlobSelector ();
        }
    }

    /// <summary>
    /// Repaints the selector as the held stack: sprite sized to its rect, enchantment material,
    /// count, effect icon, and arrows lit by the same ascending-flag walk as SetEffect. The master
    /// must have a sprite, because its rect is read.
    /// </summary>
    private static void SetSelectorInfo(ItemStack stack)
    {
        int quantity = stack.Quantity;

		Image selectorImageItem = selector.transform.Find ("Item").GetComponent<Image>();
		Text selectorImageQuantity = selector.transform.Find ("Quantity").GetComponent<Text>();

        Image effect = selector.transform.Find("Effect").GetComponent<Image>();
        Transform selectorAffect = selector.transform.Find("Affect");

		selectorImageItem.overrideSprite = ItemDatabase.GetSprite (stack.master);
		selectorImageItem.rectTransform.sizeDelta = selectorImageItem.overrideSprite.rect.size;

		selectorImageItem.material = stack.Equipment != null && stack.Equipment.enchantmentLevel > 0 ? enchantedShineMaterial_Static : null;

		selectorImageQuantity.text = quantity.ToString ();

        if (stack.effect != null)
        {
            effect.overrideSprite = stack.effect.spriteEffect;

            InventorySlotAction effectAction = stack.effect.GetAction() as InventorySlotAction;
            if (effectAction)
            {
                if (effectAction as UknownAction)
                {
					selectorImageItem.overrideSprite = ItemDatabase.LoadFromBundle<Sprite>("UknownItem");
                 }

                List<InventorySlotAction.Direction> affected = effectAction.GetAffectedDirections();

                int count = 0;
				for (int i = 0; i < 8; i++)
				{
					if (count < affected.Count && 1 << i == (int) affected[count])
					{
						selectorAffect.GetChild(i).gameObject.SetActive(true);
						count++;
					}
					else
					{
						selectorAffect.GetChild(i).gameObject.SetActive(false);
					}
				}
            }
        }
        else
        {
            effect.overrideSprite = null;
			foreach (Transform affect in selectorAffect)
				affect.gameObject.SetActive(false);
        }
    }
		
	/// <summary>
	/// Loaded from Resources once and copied; each slot copies it again in
	/// GetEnchantedShineMaterial, while the selector uses it directly.
	/// </summary>
	private static Material _enchantedShineMaterial_Static = null;

	private static Material enchantedShineMaterial_Static
	{
		get
		{
			if (_enchantedShineMaterial_Static == null)
				_enchantedShineMaterial_Static = CreateNewEnchantedShineMaterialFromResources();
			return _enchantedShineMaterial_Static;
		}
	}

	private Material _enchantedShineMaterial = null;

    public DG.Tweening.Tweener targetGraphicTweener = null;
	private DG.Tweening.Tweener _tweenerSelectorWrong = null;

    /// <summary>
    /// Punches the selector frame from a scaled size back to its current size over 0.3 s.
    /// spriteProportion reduces to width divided by height, e.g. 34 × 34 with punch 1.2 starts at
    /// 40.8 × 40.8. A running punch is restarted, and OnKill restores the size and frees the field.
    /// </summary>
    public void PlaySelectedAnimation(float punchValue)
    {
        if (targetGraphicTweener == null)
        {
            RectTransform rt = imageSelector.transform as RectTransform;
            Vector2 initialSize = rt.sizeDelta;
            float spriteProportion = initialSize.x / 34.0f / (initialSize.y / 34.0f); //calculos de proporcion porque el width quiero que sea mas grande que el height;

            targetGraphicTweener = rt.DOSizeDelta(rt.sizeDelta * punchValue * spriteProportion, 0.3f).From().OnKill(() => 
            {
                rt.sizeDelta = initialSize;
                targetGraphicTweener = null;
            });
        }
        else
            targetGraphicTweener.Restart();
    }

    /// <summary>
    /// Shakes the selector frame sideways with the error sound. It takes over targetGraphicTweener,
    /// first completing a running punch, so the next PlaySelectedAnimation builds a fresh punch
    /// once the shake ends. The x offset is the sine of the tweened value times
    /// inventorySlotWrongPunchValue, and the start position is restored on completion.
    /// </summary>
    public void PlayWrongAnimation()
	{
		MasterAudio.PlaySound ("gui_selector_error");

		if (targetGraphicTweener != null)
			targetGraphicTweener.Kill (true);

		RectTransform rt = imageSelector.transform as RectTransform;
		Vector2 initialPosition = rt.anchoredPosition;
		targetGraphicTweener = DOVirtual.Float(0, 62.831856f, 0.5f, (float f) =>
		{
			Vector2 newPosition = initialPosition;
			newPosition.x += Mathf.Sin(f) * Constants.GetFloat("inventorySlotWrongPunchValue");
			rt.anchoredPosition = newPosition;
		}).OnComplete(()=>
		{
			rt.anchoredPosition = initialPosition;
			targetGraphicTweener = null;
		});
    }

	/// <summary>
	/// Punches the shared selector sideways by punchValue over 0.3 s, completing any earlier run
	/// first.
	/// </summary>
	private void PlaySelectorWrongAnimation(float punchValue)
	{
		if (_tweenerSelectorWrong != null)
			_tweenerSelectorWrong.Kill (true);

		RectTransform rt = selector.transform as RectTransform;
		Vector2 initialSize = rt.sizeDelta;
		_tweenerSelectorWrong = rt.DOPunchAnchorPos(Vector2.right * punchValue, 0.3f, 10, 0.5f)
			.OnKill(() =>
			{
				rt.transform.rotation = Quaternion.identity;
				targetGraphicTweener = null;
			});
	}

	/// <summary>
	/// Each slot makes its own copy of the shared shine material once, with a random _TimeOffset
	/// from 0 to 0.5, and reuses it afterwards.
	/// </summary>
	private Material GetEnchantedShineMaterial()
	{
		if(_enchantedShineMaterial == null)
		{
			_enchantedShineMaterial = new Material(enchantedShineMaterial_Static);

			float timeOffset = UnityEngine.Random.value * .5f;

			_enchantedShineMaterial.SetFloat("_TimeOffset", timeOffset);
		}

		return _enchantedShineMaterial;
	}

	/// <summary>
	/// Copies the material loaded from Resources, so later changes go to the copy and not to the
	/// loaded asset.
	/// </summary>
	private static Material CreateNewEnchantedShineMaterialFromResources()
	{
		Material mat = Resources.Load<Material>("Materials/EnchantedShine");
		return new Material(mat);
	}

}
