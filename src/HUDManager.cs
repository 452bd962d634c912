/*
 * Drives the in-game heads-up display as a scene singleton. It shows and hides groups of HUD
 * canvases with DOTween fades, animates the gold and slime coin counters, and runs the boss health
 * bar, the bag occupancy panel, the potion and weapon icons and the saving indicator. Init
 * subscribes to inventory and pickup events, so equipping, unequipping, adding or removing items
 * and changing weapon sets update the icons, the bag label and the set-swap slide. Boss health
 * enters through SetMaxBossHealth and SetBossHealth, and OnBossHealthValueChanged ends the battle
 * display once health reaches zero. Many effects keep their running tween in a field that
 * OnComplete clears, so repeated calls are ignored or restarted instead of stacking, and string
 * ids let whole groups of tweens be killed together.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using EvsaLin.Languages.I2;
using Moonlighter.DLC.WandererDungeon;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class HUDManager : MonoBehaviour {
	public MinimapPanel               minimap;
	public WillHealthBar              willHealthBar;
	public Text                       goldHUDText;
	public Text                       addedGolHUDText;
	public Text                       slimeCoinsHUDText;
	public Text                       addedSlimeCoinsHUDText;
	public Image                      currentPotionIcon;
	public Text                       potionQuantityLabel;
	/// <summary>
	/// Static reference claimed by the first instance to run Awake; any later copy destroys its own
	/// GameObject.
	/// </summary>
	public static HUDManager          Instance;
	private static HUDManager         _instance;
	
	/// <summary>
	/// Checked after a picked-up item lands in the bag; when true the bag panel slides back out
	/// even outside combat.
	/// </summary>
	public bool isBagBlocked;
	public WandererFeedback wandererFeedback;

	/// <summary>
	/// Id of the delayed call that clears the forbidden mark, so DisableForbidden can cancel a
	/// pending one before it fires.
	/// </summary>
	private string _forbiddenDisableId = "HUD-DisableForbidden";
	/// <summary>
	/// Tween ids for the rumble and fade of the forbidden and full-bag warnings.
	/// </summary>
	private string _forbiddenBagId     = "HUD-ForbiddenBagInfo";
	private string _fullBagId          = "HUD-FullBagInfo";
	private string _showDelayedHideId  = "HUD-ShowBagInfoDelayedHide";
	
	/// <summary>
	/// Length of each fade in the show and hide sequences. ShowAll also starts its fades after this
	/// delay, so a full show ends at twice this value.
	/// </summary>
	public float _showHideDuration = 0.1f;
	
	[Header("Dungeon Info")]
	public CanvasGroup bossHealthGroup;
	public Slider      bossHealthSlider;
	public Image       bossHealthImage;
	public Color       bossHealthColor;

	private BossBehaviour boss;
	
	
	[TestButton(nameMethod: "Show Saving Animation", methodToCall: "ShowSavingAnimation"), Header("AutoSave Info")]
	public Canvas saveCanvas;
	public Text   saveText;
	public Image  saveImage;
	public List<Sprite> saveAnimation;
	private Sequence saveAnimationSequence;

	[Header("Gold Info")] 
	public List<Image> goldBagImage;
	/// <summary>
	/// Index into goldBagImage of the bag image that is currently opaque. ChangeGoldQuantity
	/// advances it modulo the list size and cross-fades from the old image to the new one.
	/// </summary>
	private                      int        currentGoldBagImage;
	public List<Sprite>          goldBagSprites;
	public List<Sprite>          goldSprites;
	public ParticleSystem        goldBagIncremmentParticles;
	public ParticleSystem        goldBagDecremmentParticles;
	/// <summary>
	/// Counter tweens are created with auto-kill off, so they stay in these fields and are killed
	/// explicitly before a replacement starts.
	/// </summary>
	private Tweener						    _goldQuantityAnimation;
	private Tweener						    _slimeCoinQuantityAnimation;
	
	
	[Header("Pendant Info")] 
	public PendantShortcutHUD pendantShortcutHUD;
	
	[Header("Bag Info")]
	public RectTransform transformBagInfo;
	public Image         imageBackgroundBag;
	public Image         imageForbidden;
	public Image         imageButtonBag;

	public Text textBagCount;
	
	[Header("Bag Info")]
	public Image weapon1;
	public Image weapon2;

	public Transform weaponSet1;
	public Transform weaponSet2;

	/// <summary>
	/// Non-null while the potion icon jump plays; further calls skip the jump but can still play
	/// the error sound.
	/// </summary>
	private Tween _cannotUsePotionTween;

	private void Awake() 
	{
		if (Instance == null)	
		{
			Instance = this;
		}
		else
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Takes the anchored position before the jump starts, so OnComplete can put the icon back
	/// exactly where it began.
	/// </summary>
	public void PlayCannotUsePotionAnimation() {
		if (_cannotUsePotionTween == null) {
			var anchorPos = (currentPotionIcon.transform as RectTransform).anchoredPosition;
			_cannotUsePotionTween = (currentPotionIcon.transform as RectTransform).DOAnchorJump(0,5,2,0.4275f,0.6f);
			_cannotUsePotionTween.OnComplete(() => {
				_cannotUsePotionTween = null;
				(currentPotionIcon.transform as RectTransform).anchoredPosition = anchorPos;	
			});
		}
		// The error sound plays only while the HUD is neither fully hidden nor in the money-only
		// state.
		if (!IsHUDHidden() && !IsHUDHiddenExceptMoney()) {
			MasterAudio.PlaySound("gui_selector_error");
		}

	}

	/// <summary>
	/// Both conditions must hold: panels cannot be opened and the hero is in combat. Either one
	/// alone leaves the bag panel visible.
	/// </summary>
	public bool BagShouldBeHidden {
		get {
			return !GUIManager.Instance.canOpenPanels && HeroMerchant.Instance.IsInCombat;
		}
	}

	[Header("Buttons")] 
	public Image xButton;
	public Image aButton;

	private int _weaponSet;

	private Tween _tweenShowBag;

	private int           _currentItemCount;

	/// <summary>
	/// Hiding dims the weapon and button images to half alpha over one second instead of removing
	/// them.
	/// </summary>
	public void HideAttack(bool hide)
	{
		var alpha = hide ? 0.5f : 1f;

		weapon1.DOFade(alpha, 1f);
		weapon2.DOFade(alpha, 1f);
		aButton.DOFade(alpha, 1f);
		xButton.DOFade(alpha, 1f);
	}

	public bool IsAttackHUDHidden()
	{
		// True only when all four alphas differ from 1, so a half-finished fade already counts as
		// hidden, and a single image at full alpha makes the result false.
		return weapon1.color.a != 1 && weapon2.color.a != 1 && aButton.color.a != 1 && xButton.color.a != 1;
	}

	[Header("Inner HUDs")]
	public Canvas BossHealthBarInfo;
	public Canvas WillHealthBarInfo;
	public Canvas HeroInfo;
	public Canvas GoldInfo;
	public Canvas AbilityPanel;
	public Canvas MiniMap;
	public Canvas BagInfo;
	public Canvas PendantInfo;
	public Canvas PriceUpdateInfo;
	public Canvas SlimeDropsInfo;
	public bool   isHidden;
	/// <summary>
	/// Static, so it is shared across instances. ShowAll compares its argument against this flag to
	/// decide whether it may run.
	/// </summary>
	public static bool cinematicMode;

	private Tween _hideAllTween;

	private Tween _showAllTween;
	/// <summary>
	/// Shared id for every item-flight sequence, used by GetAllItemAnimations and
	/// KillAllItemAnimations.
	/// </summary>
	private string _itemAnimationTweenId = "ItemAnimationID";


	/// <summary>
	/// Hero info and gold fade to full and stay enabled, while the other listed canvases fade to 0
	/// and are disabled only once the fade ends, so the fade stays visible. Unlike HideAll, this
	/// does not change isHidden.
	/// </summary>
	public void HideAllHUDSExceptMoney()
	{
		_hideAllTween = DOTween.Sequence().Insert(0, HeroInfo.GetComponent<CanvasGroup>().DOFade(1, _showHideDuration))
								.InsertCallback(_showHideDuration, () => {
									HeroInfo.enabled = true;
								})
								.Insert(0, WillHealthBarInfo.GetComponent<CanvasGroup>().DOFade(0, _showHideDuration))
								.InsertCallback(_showHideDuration, () => { WillHealthBarInfo.enabled = false; })
			.Insert(0, GoldInfo.GetComponent<CanvasGroup>().DOFade(1, _showHideDuration))
			.InsertCallback(_showHideDuration, () => { GoldInfo.enabled = true; })
								.Insert(0, AbilityPanel.GetComponent<CanvasGroup>().DOFade(0, _showHideDuration))
								.InsertCallback(_showHideDuration, () => { AbilityPanel.enabled = false; })
								.Insert(0, MiniMap.GetComponent<CanvasGroup>().DOFade(0, _showHideDuration))
								.InsertCallback(_showHideDuration, () => { MiniMap.enabled = false; })
								.Insert(0, BagInfo.GetComponent<CanvasGroup>().DOFade(0, _showHideDuration))
								.InsertCallback(_showHideDuration, () => { BagInfo.enabled = false; })
								.Insert(0, PendantInfo.GetComponent<CanvasGroup>().DOFade(0, _showHideDuration))
								.InsertCallback(_showHideDuration, () => { PendantInfo.enabled = false; })
								.Insert(0, PriceUpdateInfo.GetComponent<CanvasGroup>().DOFade(0, _showHideDuration))
								.InsertCallback(_showHideDuration, () => { PriceUpdateInfo.enabled = false; })
								.Insert(0, wandererFeedback.PlayHideAnimation(false));
	}

	public bool IsHUDHiddenExceptMoney()
	{
		// Reads only the enabled flags that HideAllHUDSExceptMoney sets, so it turns true once
		// that sequence's end callbacks have run.
		return HeroInfo.enabled && 
				!WillHealthBarInfo.enabled && 
				GoldInfo.enabled &&
			   !AbilityPanel.enabled && 
			   !MiniMap.enabled && 
			   !BagInfo.enabled && 
			   !PendantInfo.enabled;
	}

	public void ShowAll(bool fromCinematic = false)
	{
		// A cinematic show runs only while cinematicMode is set, and a normal show runs only while
		// it is clear. For example, with cinematicMode true, ShowAll() compares false with true
		// and returns without doing anything.
		if (fromCinematic != cinematicMode) return;
		cinematicMode = false;

		var isInDungeon = GameManager.Instance.IsWillInDungeon();
		// The minimap canvas is always enabled, but it fades to full only inside a dungeon whose
		// DungeonManager reports a known culture. Otherwise it fades to 0.
		var showMinimap = isInDungeon
			&& DungeonManager.Instance
			&& DungeonManager.Instance.culture != ItemMaster.Culture.Unknown;
		
		// Slime drops become visible only when three things hold: Will is in a dungeon, the DLC
		// controller exists, and he is in a wanderer DLC dungeon.
		var wandererDLC = WandererDLCController.Instance != null;
		var showWandererDLC = GameManager.Instance.IsWillInWandererDLCDungeon();

		//Do not use scale animation, to prevent oscillations in Layout structure
		_showAllTween = DOTween.Sequence().Insert(_showHideDuration, HeroInfo.GetComponent<CanvasGroup>().DOFade(1, _showHideDuration))
								.InsertCallback(0, () => { HeroInfo.enabled = true; })
								.Insert(_showHideDuration, WillHealthBarInfo.GetComponent<CanvasGroup>().DOFade(1, _showHideDuration))
								.InsertCallback(0, () => { WillHealthBarInfo.enabled = true; })
								.Insert(_showHideDuration, GoldInfo.GetComponent<CanvasGroup>().DOFade(1, _showHideDuration))
								.InsertCallback(0, () => { GoldInfo.enabled = true; })
								.Insert(_showHideDuration, AbilityPanel.GetComponent<CanvasGroup>().DOFade(1, _showHideDuration))
								.InsertCallback(0, () => { AbilityPanel.enabled = true; })
								.Insert(_showHideDuration, MiniMap.GetComponent<CanvasGroup>().DOFade(showMinimap ? 1 : 0, _showHideDuration))
								.InsertCallback(0, () => { MiniMap.enabled = true; })
								.Insert(_showHideDuration, BagInfo.GetComponent<CanvasGroup>().DOFade(1, _showHideDuration))
								.InsertCallback(0, () => { BagInfo.enabled = true; })
								.Insert(_showHideDuration, PendantInfo.GetComponent<CanvasGroup>().DOFade(isInDungeon ? 1 : 0, _showHideDuration))
								.InsertCallback(0, () => { PendantInfo.enabled = true; })
								.Insert(_showHideDuration, PriceUpdateInfo.GetComponent<CanvasGroup>().DOFade(isInDungeon ? 0 : 1, _showHideDuration))
								.InsertCallback(0, () => { PriceUpdateInfo.enabled = true; })
							    .Insert(_showHideDuration, SlimeDropsInfo.GetComponent<CanvasGroup>().DOFade(isInDungeon && wandererDLC && showWandererDLC ? 1 : 0, _showHideDuration))
							    .InsertCallback(0, () => { GoldInfo.enabled = true; });
		

		// Set at once, before any fade has finished.
		isHidden = false;
	}

	public void HideAll()
	{
		//Do not use scale animation, to prevent oscillations in Layout structure
		_hideAllTween = DOTween.Sequence().Insert(0, HeroInfo.GetComponent<CanvasGroup>().DOFade(0, _showHideDuration))
								.InsertCallback(_showHideDuration, () => { HeroInfo.enabled = false; })
								.Insert(0, WillHealthBarInfo.GetComponent<CanvasGroup>().DOFade(0, _showHideDuration))
								.InsertCallback(_showHideDuration, () => { WillHealthBarInfo.enabled = false; })
								.Insert(0, GoldInfo.GetComponent<CanvasGroup>().DOFade(0, _showHideDuration))
								.InsertCallback(_showHideDuration, () => { GoldInfo.enabled = false; })
								.Insert(0, AbilityPanel.GetComponent<CanvasGroup>().DOFade(0, _showHideDuration))
								.InsertCallback(_showHideDuration, () => { AbilityPanel.enabled = false; })
								.Insert(0, MiniMap.GetComponent<CanvasGroup>().DOFade(0, _showHideDuration))
								.InsertCallback(_showHideDuration, () => { MiniMap.enabled = false; })
								.Insert(0, BagInfo.GetComponent<CanvasGroup>().DOFade(0, _showHideDuration))
								.InsertCallback(_showHideDuration, () => { BagInfo.enabled = false; })
								.Insert(0, PendantInfo.GetComponent<CanvasGroup>().DOFade(0, _showHideDuration))
								.InsertCallback(_showHideDuration, () => { PendantInfo.enabled = false; })
								.Insert(0, PriceUpdateInfo.GetComponent<CanvasGroup>().DOFade(0, _showHideDuration))
								.InsertCallback(_showHideDuration, () => { PriceUpdateInfo.enabled = false; })
								.Insert(0, wandererFeedback.PlayHideAnimation(false));
		
		isHidden = true;
	}

	public bool IsHUDHidden()
	{
		// Checks enabled flags, not alpha, so a canvas that is still fading out counts as visible
		// until its hide callback runs.
		return HeroInfo.enabled == false && 
				WillHealthBarInfo.enabled == false && 
				GoldInfo.enabled == false && 
			   AbilityPanel.enabled == false && 
			   MiniMap.enabled == false && 
			   BagInfo.enabled == false && 
			   PendantInfo.enabled == false;
	}
	
	/// <summary>
	/// DisableBossHealthBar calls GUIManager.Instance, so the GUI manager must already exist when
	/// Start runs.
	/// </summary>
	private void Start()
	{
		GameManager.Instance.OnTownLoadedFromMainMenu += DisableMinimap;
		GameManager.Instance.OnTownLoaded             += DisableMinimap;
		DisableBossHealthBar();
	}
	
	public void Init()
	{
		// Handlers below are attached to static inventory and pickup events and are not removed
		// anywhere in this class.
		willHealthBar.Init();
		DisableBossHealthBar();

		HeroMerchantInventory.OnEquippedWeaponSetChange   += HeroMerchantController_OnEquippedWeaponSetChange;
		HeroMerchantInventory.OnItemEquipped              += HeroMerchantInventory_OnItemEquipped;
		HeroMerchantInventory.OnItemUnequipped            += HeroMerchantInventory_OnItemUnequipped;
		HeroMerchantInventory.OnItemAddedToInventory      += HeroMerchantInventory_OnItemAddedToInventory;
		HeroMerchantInventory.OnItemRemovedFromInventory  += HeroMerchantInventory_OnItemRemovedFromInventory;

		PickOnWalk.OnPickItem += PickOnWalk_OnItemPicked;
		
		HeroMerchantInventory heroMerchantInventory = HeroMerchant.Instance.heroMerchantInventory;
		// Set indices 0 and 1 map to weapon1 and weapon2. An empty set gives a null override
		// sprite, so the image falls back to its own sprite.
		GameObject weaponGo = heroMerchantInventory.GetWeaponGameObjectSetWeapon(0);
		weapon1.overrideSprite = weaponGo == null ? null : ItemDatabase.GetSprite(weaponGo.GetComponent<ItemStack>().master);
		weaponGo = heroMerchantInventory.GetWeaponGameObjectSetWeapon(1);
		weapon2.overrideSprite = weaponGo == null ? null : ItemDatabase.GetSprite(weaponGo.GetComponent<ItemStack>().master);
		
		// _weaponSet starts at 0, so initialising with set 0 plays no swap animation and only set
		// 1 slides.
		ChangeWeaponSet(heroMerchantInventory.GetEquippedWeaponSet());

		ItemStack stack = heroMerchantInventory.GetEquippedStackBySlot(HeroMerchantInventory.EquipmentSlot.Potion);
		if(stack)
			SetPotionConsumableIcon();
		else
			SetEmptyConsumableIcon();
	}

	private void HeroMerchantInventory_OnItemRemovedFromInventory(ItemStack arg1, int arg2)
	{
		UpdateBagLabel();
	}

	private void HeroMerchantInventory_OnItemAddedToInventory(ItemStack arg1, int arg2)
	{
		UpdateBagLabel();
	}

	/// <summary>
	/// Resets current health to the maximum but does not move the slider. That happens on the next
	/// SetBossHealth or OnBossBattleStart.
	/// </summary>
	public void SetMaxBossHealth(float maxBossHealth)
	{
		bossMaxHealth = maxBossHealth;
		bossCurrentHealth = maxBossHealth;
	}

	public void SetBossHealth(float health)
	{
		bossCurrentHealth = health;
		OnBossHealthValueChanged();
	}

	public void OnBossBattleStart(BossBehaviour _boss)
	{
		boss = _boss;
		wandererFeedback.PlayHideAnimation(false);

		// Hero death also ends the boss display. OnBossBattleFinished removes this handler again,
		// whichever of the two ends the fight.
		HeroMerchant.OnDie += OnBossBattleFinished;

		EnableBossHealthBar();
		bossHealthImage.color = bossHealthColor;
		
		OnBossHealthValueChanged();
	}

	private void OnBossHealthValueChanged()
	{
		// At zero or below the battle-finished path runs, but the slider still animates down to
		// its clamped value afterwards.
		if (bossCurrentHealth <= 0) {
			OnBossBattleFinished();
		}
		if(bosshealthAnimation != null)
		{
			bosshealthAnimation.Pause();
		}


		// Fraction of health left, clamped to 0..1. For example, 250 of 1000 gives 0.25, and an
		// overheal of 1200 of 1000 clamps to 1.
		var finalValue = Mathf.Clamp01(bossCurrentHealth / bossMaxHealth);

		// Killing first stops the previous flash, so each hit restarts the flash from white back
		// to bossHealthColor over 0.2 s.
		bossHealthImage.DOKill();
		bossHealthImage.color = Color.white;
		bossHealthImage.DOColor(bossHealthColor, 0.2f).SetEase(Ease.InQuint);

		// Tweens from the slider's current value, so a hit landing mid-tween continues from
		// wherever the bar is.
		bosshealthAnimation = DOTween.To(() => bossHealthSlider.value,
										value => bossHealthSlider.value = value, 
										finalValue, 0.2f);
	}
	
	public void EnableBossHealthBar()
	{
		BossHealthBarInfo.enabled = true;
		bossHealthGroup.DOFade(1, 1.5f);
	}

	public void DisableBossHealthBarAndName() {
		DisableBossHealthBar();
		GUIManager.Instance.HideDungeonWelcomeScrollOnBossDeath();
	}

	public void DisableBossHealthBar()
	{
		// Snaps off at once, with no fade.
		BossHealthBarInfo.enabled = false;
		bossHealthGroup.alpha     = 0;
		GUIManager.Instance.HideDungeonWelcomeScrollOnBossDeath();
	}

	void DisableBossHealthBarOverTime() {
		// Fades out over 1.5 s, then calls DisableBossHealthBar, which zeroes alpha and disables
		// the canvas.
		bossHealthGroup.DOFade(0, 1.5f).OnComplete(DisableBossHealthBar);
	}

	private void OnBossBattleFinished()
	{
		HeroMerchant.OnDie -= OnBossBattleFinished;
		wandererFeedback.RestoreStatus();
		
		DisableBossHealthBarOverTime();
		GUIManager.Instance.HideDungeonWelcomeScrollOnBossDeath();
	}

	public void ShowSavingAnimation()
	{
		saveCanvas.enabled = true;
		// Killing old tweens first lets a new save restart the indicator cleanly even while a
		// previous one is still playing.
		saveText.DOKill();
		saveImage.DOKill();

		float frameRate = 12;
		
		// One sprite frame per 1/12 s. For example, 24 sprites give a 2 s animation, during which
		// the saving text is typed out.
		float animationDuration = (float) saveAnimation.Count * (1/frameRate);
		// Zero-length tweens snap the text to empty and both alphas to 0 before the fade-ins,
		// which start after 0.01 s.
		saveText.DOText(string.Empty, 0);
		saveText.DOFade(0, 0);
		saveImage.DOFade(0, 0);
		
		saveImage.DOFade(1, 0.1f).SetDelay(0.01f);
		saveText.DOFade(1, 0.5f).SetDelay(0.01f);
		saveText.DOText(Localization.Get("GUI/SAVING_PANEL") + "...", animationDuration).SetDelay(0.01f);
		saveImage.DOSprite(saveAnimation, animationDuration).SetDelay(0.01f);
		saveImage.DOFade(0, 0.1f).SetDelay(animationDuration);
		saveText.DOFade(0, 0.5f).SetDelay(animationDuration);

		// The canvas is turned off once the 0.5 s text fade-out has finished. The false argument
		// makes this delay follow Unity's time scale.
		DOVirtual.DelayedCall(animationDuration + 0.5f, () => {
			saveCanvas.enabled = false;
		}, false);
	}

	void PickOnWalk_OnItemPicked(GameObject stackGO) {
		if(!stackGO)
			return;
        var stackComponent = stackGO.GetComponent<ItemStack>();
        if (!stackComponent)
		    return;
        
        // Pickups are not animated while an inventory panel is open.
        if(GUIManager.Instance.currentInventory != null)
            return; //PlayerInventory is opened ( in case of treasure rooms

        ShowBagInfo();
        
        Vector2 destPos;
        // Slime drops fly to the slime coin counter, and every other item flies to the bag icon.
        if (stackComponent.master.name != "Slime Drop") {
	        destPos = imageBackgroundBag.rectTransform.position;
        }
        else {
	        destPos = slimeCoinsHUDText.rectTransform.position;
        }
        Canvas canvas = GUIManager.Instance.GetComponent<Canvas>();
        RectTransform rectTransform = canvas.GetRectTransform();
        // Converts the HUD element's screen position into world space. The position's fraction of
        // the scaled canvas size is multiplied by the camera extents and offset by the camera
        // position minus half the extents. Example: x 960 on a 1920-wide canvas at scale 1 with
        // horizExent 20 gives 10, and adding camX - 10 lands it at camX, the view centre.
        destPos.x = CameraManager.Instance.horizExent * (destPos.x / (canvas.scaleFactor * rectTransform.rect.size.x)) ;
        destPos.y = CameraManager.Instance.vertExtent * (destPos.y / (canvas.scaleFactor * rectTransform.rect.size.y));
        destPos += (Vector2)CameraManager.Instance.transform.position - new Vector2(CameraManager.Instance.horizExent, CameraManager.Instance.vertExtent) * 0.5f;
        // When the item lands the bag rumbles, and the panel slides out again if it should stay
        // hidden in combat or is blocked.
        PlayItemAnimation(ItemDatabase.GetSprite(stackComponent.master), HeroMerchant.Instance.transform.position, destPos, 0.4f, true).OnComplete(() => {
            PlayBagRumble();
            if (BagShouldBeHidden || isBagBlocked)
            {
                HideBagInfo();
            }
        });

    }
    
    /// <summary>
    /// Pool of flight images. A disabled image is free, and each flight disables its image when it
    /// ends.
    /// </summary>
    List<Image> _itemsAnimating = new List<Image>();
	public Tween PlayItemAnimation(Sprite sprite, Vector2 from, Vector2 to, float duration = 0.4f, bool isWorldCanvas = false)
	{
		// Reuses the first free pooled image. A new one is created under the named GUI canvas,
		// which is looked up once and cached, or under GUIManager when isWorldCanvas is false.
		Image item = _itemsAnimating.Find(x => !x.enabled);
		if (!item)
		{
			if (canvasGUI == null) {
				canvasGUI = GameObject.Find("Canvas - GUI");
			}
			
			if (isWorldCanvas) {
				item = canvasGUI.AddChild("Item", true,
											typeof(Image)
										   ).GetComponent<Image>();
			}
			else {
				item = GUIManager.Instance.AddChild("Item", true,
											typeof(Image)
										   ).GetComponent<Image>();
			}

			_itemsAnimating.Add(item);
		}
		else {
			if (isWorldCanvas) {
				item.transform.SetParent(canvasGUI.transform);
			}
			else {
				item.transform.SetParent(GUIManager.Instance.content.transform);
			}
		}
		item.sprite = sprite;
		item.SetNativeSize();
		
		var rt = item.rectTransform;
		// Anchors at bottom-right with a centred pivot. The start is set through world position,
		// so the anchors do not affect where it begins, and SetAsLastSibling draws it above its
		// siblings.
		rt.anchorMin = Vector2.right;
		rt.anchorMax = Vector2.right;
		rt.pivot = Vector2.one * 0.5f;
		rt.position = from;
		rt.SetAsLastSibling();
		item.rectTransform.localScale = Vector3.one;
		rt.sizeDelta = item.sprite.rect.size;
		item.enabled  = true;
		// SetUpdate(true) runs the flight on unscaled time, so it still plays while the game is
		// paused.
		var sequence = DOTween.Sequence().SetId(_itemAnimationTweenId).SetUpdate(true);
		// X moves linearly for the whole duration. Y rises to 50 above the higher endpoint in the
		// first half and drops to the target in the second. With 0.4 s that is 0.2 s up and 0.2 s
		// down.
		sequence.Insert(0, rt.DOMoveX(to.x, duration).SetEase(Ease.Linear));
		sequence.Insert(0, rt.DOMoveY(Mathf.Max(to.y, from.y) + 50, duration * 0.5f).SetEase(Ease.OutQuad));
		sequence.Insert(duration * 0.5f, rt.DOMoveY(to.y, duration * 0.5f).SetEase(Ease.InQuad));
		sequence.AppendCallback(() => item.enabled = false);
		return sequence.Play();
	}

	public List<Tween> GetAllItemAnimations()
	{
		// Returns only tweens that are currently playing.
		return DOTween.TweensById(_itemAnimationTweenId, true);
	}
	public int KillAllItemAnimations()
	{
		// Frees every pooled image first. Kill with complete set to true then finishes the
		// sequences and returns how many were killed.
		foreach (var item in _itemsAnimating) {
			item.enabled = false;
		}
		return DOTween.Kill(_itemAnimationTweenId, true);
	}
	
	

	private void HeroMerchantInventory_OnItemUnequipped(ItemStack stack, HeroMerchantInventory.EquipmentSlot slot)
	{
		// Only weapon slots have HUD images. The material is cleared too, removing any enchant
		// shine.
		switch(slot)
		{
			case HeroMerchantInventory.EquipmentSlot.Weapon1:
				weapon1.overrideSprite = null; weapon1.material = null;
				break;
			case HeroMerchantInventory.EquipmentSlot.Weapon2:
				weapon2.overrideSprite = null; weapon2.material = null;
				break;
			
			default:
				break;
		}
	}

	private void HeroMerchantInventory_OnItemEquipped(ItemStack stack, HeroMerchantInventory.EquipmentSlot slot)
	{
		switch(slot)
		{
			case HeroMerchantInventory.EquipmentSlot.Weapon1:
				weapon1.overrideSprite = stack == null ? null : ItemDatabase.GetSprite(stack.master);
				// The shine material is applied only when the equipment has an enchantment level
				// above 0.
				weapon1.material = stack != null && stack.Equipment != null && stack.Equipment.enchantmentLevel > 0
					? enchantesShineMaterial : null;
				break;
			case HeroMerchantInventory.EquipmentSlot.Weapon2:
				weapon2.overrideSprite = stack == null ? null: ItemDatabase.GetSprite(stack.master);
				weapon2.material = stack != null && stack.Equipment != null && stack.Equipment.enchantmentLevel > 0
					? enchantesShineMaterial : null;
				break;
			
			default:
				break;
		}
	}

	void HeroMerchantController_OnEquippedWeaponSetChange(int obj)
	{
		ChangeWeaponSet(obj);
	}

	public void SetPotionConsumableIcon() {
		ItemStack stack = HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Potion);
		if (stack) {
			currentPotionIcon.overrideSprite = ItemDatabase.GetSprite(stack.master);
			// Updates only when a potion is equipped. Otherwise the icon and label keep their
			// previous contents.
			potionQuantityLabel.text         = stack.Quantity.ToString("0.");
		}
	}
	
	public void SetPotionQuantity(int quantity) {
		potionQuantityLabel.text = quantity.ToString("0.");
	}

	public void SetEmptyConsumableIcon() {
		currentPotionIcon.overrideSprite = null;
		potionQuantityLabel.text         = string.Empty;
	}

	public void UpdateGoldQuantity(int addedQuantity, float currentQuantity, bool isInit = false)
	{

		// A positive change shows "+" in green. Zero or negative shows red with the number's own
		// sign, for example -120 becomes "-120" and 0 becomes "0".
		var chunkText = "";
		var chunkColor = Color.red;
		if (addedQuantity > 0) {
			chunkText = "+";
			chunkColor = Color.green;
		}
		chunkText += addedQuantity;

		addedGolHUDText.text = chunkText;
		// The label starts transparent, and the two-loop yoyo fades it in and back out over 1 s in
		// total.
		var origColor = new Color(chunkColor.r,chunkColor.g, chunkColor.b, 0);
		addedGolHUDText.color = origColor;
		
		// With no flash running, the counter changes only after the flash ends. During a flash,
		// the flash restarts and the counter changes at once, and the restarted tween's OnComplete
		// still carries the values of the call that created it.
		if (addedQuantityGoldTweener == null) {
			addedQuantityGoldTweener = addedGolHUDText.DOColor(chunkColor, 0.5f).SetLoops(2, LoopType.Yoyo).OnComplete(() => {
				addedQuantityGoldTweener = null;
				ChangeGoldQuantity(addedQuantity, currentQuantity, isInit);
			}).SetUpdate(true);
		}
		else {
			addedQuantityGoldTweener.Restart(true);
			ChangeGoldQuantity(addedQuantity, currentQuantity, isInit);
		}
	}
	
	Tweener addedQuantityGoldTweener;
	Tweener addedQuantitySlimeCoinsTweener;

	public void UpdatedSlimeCoinsQuantity(int addedQuantity, float currentQuantity, bool isInit = false) {
		string chunkText = "";
		Color chunkColor = Color.red;
		if (addedQuantity > 0) {
			chunkText = "+";
			chunkColor = Color.green;
		}
		chunkText += addedQuantity;
		addedSlimeCoinsHUDText.text = chunkText;

		if (addedQuantitySlimeCoinsTweener == null) {
			addedQuantitySlimeCoinsTweener = addedSlimeCoinsHUDText.DOColor(chunkColor, 0.5f).SetLoops(2, LoopType.Yoyo).OnComplete(() => {
				addedQuantitySlimeCoinsTweener = null;
				ChangeSlimeCoinsQuantity(addedQuantity, currentQuantity, isInit);
			}).SetUpdate(true);
		}
		else {
			addedQuantitySlimeCoinsTweener.Restart(true);
			ChangeSlimeCoinsQuantity(addedQuantity, currentQuantity, isInit);
		}
	}

	private void SetSlimeCoinsQuantity(float coins) {
		// Truncates toward zero, so the label always holds an integer that float.Parse can read
		// back.
		slimeCoinsHUDText.text = ((int)coins).ToString();
	}
	
	private Tweener bosshealthAnimation;
	private float bossMaxHealth;
	private float bossCurrentHealth;
	private GameObject canvasGUI;

	void ChangeSlimeCoinsQuantity(int addedQuantity, float currentQuantity, bool isInit) {
		// Longer changes animate longer, up to 50 units. For example, 10 coins take 0.3 s, 50 or
		// more take 1.5 s, and 0 takes 0 s.
		var animationDuration = 1.5f * Mathf.Clamp01(Mathf.Abs(addedQuantity)/50f);

		if (_slimeCoinQuantityAnimation != null)
			_slimeCoinQuantityAnimation.Kill(false);
		// Counts from the number currently shown to the stat's live value, not to currentQuantity.
		_slimeCoinQuantityAnimation = DOTween.To(SetSlimeCoinsQuantity, float.Parse(slimeCoinsHUDText.text), HeroMerchant.Instance.heroMerchantStats.slimeCoins.Value, animationDuration).SetUpdate(true).SetAutoKill(false).SetRecyclable();
	}

	void ChangeGoldQuantity(int addedQuantity, float currentQuantity, bool isInit)
	{
		// Piecewise-linear map from the size of the change to a particle count, with thresholds
		// 0/1500/5000/10000/40000 mapping to 3/7/16/26/60. Each later segment overrides the
		// earlier one. Example: 3000 gives (1500/3500)*9 = 3.86, truncated to 3, plus 7 = 10.
		// Example: 100 gives 0.27, truncated to 0, plus 3 = 3. Above 40000 the last segment keeps
		// extrapolating.
		var bagSpriteRangesSprites = new float[] { 0f, 1500f, 5000f, 10000f, 40000f };
		var bagSpriteRangesParticle = new int[] { 3, 7, 16, 26, 60 };
		int absAddedQuantity = Mathf.Abs(addedQuantity);
		int particleQuantity = bagSpriteRangesParticle[0];

		if (absAddedQuantity > bagSpriteRangesSprites[0]) {
			particleQuantity = (int)((absAddedQuantity - bagSpriteRangesSprites[0]) / (bagSpriteRangesSprites[1]-bagSpriteRangesSprites[0])*(bagSpriteRangesParticle[1] - bagSpriteRangesParticle[0])) + bagSpriteRangesParticle[0];
		}
		if (absAddedQuantity > bagSpriteRangesSprites[1]) {
			particleQuantity = (int)((absAddedQuantity - bagSpriteRangesSprites[1]) / (bagSpriteRangesSprites[2]-bagSpriteRangesSprites[1])*(bagSpriteRangesParticle[2] - bagSpriteRangesParticle[1])) + bagSpriteRangesParticle[1];
		}
		if (absAddedQuantity > bagSpriteRangesSprites[2]) {
			particleQuantity = (int)((absAddedQuantity - bagSpriteRangesSprites[2]) / (bagSpriteRangesSprites[3]-bagSpriteRangesSprites[2])*(bagSpriteRangesParticle[3] - bagSpriteRangesParticle[2])) + bagSpriteRangesParticle[2];
		}
		if (absAddedQuantity > bagSpriteRangesSprites[3]) {
			particleQuantity = (int)((absAddedQuantity - bagSpriteRangesSprites[3]) / (bagSpriteRangesSprites[4]-bagSpriteRangesSprites[3])*(bagSpriteRangesParticle[4] - bagSpriteRangesParticle[3])) + bagSpriteRangesParticle[3];
		}

		Debug.Log("Number of particles " + particleQuantity);

		// The bag cross-fade tweens are targeted at this particle system, so this kill cancels any
		// cross-fade still pending from the previous change.
		if (goldBagIncremmentParticles)
			goldBagIncremmentParticles.DOKill();

		// Snaps the images so only the current bag is opaque before the next change begins.
		for (int i = 0; i < goldBagImage.Count; i++) {
			goldBagImage[i].color = new Color(1, 1, 1, i == currentGoldBagImage ? 1 : 0);
		}

		// Same scaling as the slime counter: 1.5 s times |added|/50, capped at 1 s times 1.5.
		var animationDuration = 1.5f * Mathf.Clamp01(Mathf.Abs(addedQuantity)/50f);

		if (_goldQuantityAnimation != null)
			_goldQuantityAnimation.Kill(false);
		_goldQuantityAnimation = DOTween.To(SetGoldQuantity, float.Parse(goldHUDText.text), HeroMerchant.Instance.heroMerchantStats.gold.Value, animationDuration).SetUpdate(true).SetAutoKill(false).SetRecyclable();

		if (addedQuantity > 0) {
			particleQuantity = Mathf.Min(particleQuantity, 100);
			float quantityDelay = 0;
			// Particles are spread evenly over the counter animation. For example, 1.5 s and 10
			// particles give one every 0.15 s. Positive changes always have at least 3, so the
			// division is safe.
			float particleInterval = animationDuration / particleQuantity;

			int particleScatterInX = 5;
			float particleSpawPosInY = 90.1f;
			float particleAnimationMinimumTime = 0.2f;
			float particleAnimationMaximumTime = 0.6f;

			float particleMaxWhereToGoUnderOrigin = 20f;
			

			var coinSprites = goldSprites;
			if (coinSprites != null && coinSprites.Count > 0) {
				for (int i = 0; i < particleQuantity; ++i) {
					var timeToAnimation = UnityEngine.Random.Range(particleAnimationMinimumTime, particleAnimationMaximumTime);
					var coin = new GameObject("Coin");
					coin.transform.SetParent(transform);
					// Each coin spawns within ±5 units horizontally and 110.1 units above the bag
					// image, then falls to 20 above it over 0.6 s and is destroyed. It starts
					// fading halfway through the fall.
					coin.transform.position = new Vector2(goldBagImage[currentGoldBagImage].transform.position.x + UnityEngine.Random.Range(-particleScatterInX, particleScatterInX), goldBagImage[currentGoldBagImage].transform.position.y + particleSpawPosInY + particleMaxWhereToGoUnderOrigin);

					var image = coin.AddComponent<Image>();
					image.sprite = coinSprites[0];
					image.SetNativeSize();
					image.transform.localScale = Vector3.one;

					image.DOSprite(coinSprites, 24f).SetSpeedBased().SetLoops(-1, LoopType.Restart);

					coin.transform.eulerAngles =
					new Vector3(0, 0, UnityEngine.Random.Range(0, 360));
					coin.transform.DOMoveY(goldBagImage[currentGoldBagImage].transform.position.y + particleMaxWhereToGoUnderOrigin, particleAnimationMaximumTime).OnComplete(() => {
						Destroy(coin);
					}).SetDelay(quantityDelay);
					image.DOFade(0, particleAnimationMaximumTime * 0.5f).SetEase(Ease.OutExpo).SetDelay(quantityDelay + particleAnimationMaximumTime * 0.5f);
					quantityDelay += particleInterval;
				}
			}
			// isInit suppresses the sound, for example when counters are first filled.
			if (!isInit) {
				PlayGoldBagIncrementSound();
			}
		}
		else {
			// Zero or negative changes squash the bag to 0.8 and back instead of spawning coins.
			var animationImage = goldBagImage[currentGoldBagImage];
			animationImage.transform.DOScale(0.8f,0.1f).SetEase(Ease.OutExpo).OnComplete(() => { animationImage.transform.DOScale(1f,0.2f).SetEase(Ease.OutExpo); });
			if (!isInit) {
				PlayGoldBagDecrementSound();
			}
		} 

		var lastGoldBag = currentGoldBagImage;
		// The next image in the ring receives the new sprite once the counter finishes, and the
		// old one fades out.
		currentGoldBagImage = (currentGoldBagImage+1) % goldBagImage.Count;

		DOVirtual.DelayedCall(animationDuration, () => {
			// Find the first range above the current quantity
			int[] bagSpriteRanges = Constants.GetIntArray("goldBagSpriteRanges");
			// Ends at the first range above currentQuantity, or at the last index when none is
			// higher. With hypothetical ranges {100, 1000}, a quantity of 500 picks 1 and 5000
			// also stays at 1.
			int bagSpriteIndex = 0;
			for (int i = 0; i < bagSpriteRanges.Length; i++)
			{
				bagSpriteIndex = i;
				if (currentQuantity < bagSpriteRanges[i])
				{
					break;
				}
			}
			
			// Clamp it in case it is too far away for any reason
			bagSpriteIndex = Mathf.Clamp(bagSpriteIndex, 0, goldBagSprites.Count - 1);
			
			goldBagImage[lastGoldBag].DOFade(0, 0.1f).SetEase(Ease.InExpo).SetTarget(goldBagIncremmentParticles);
			// The new image copies the old one's tilt, so the swap does not jump in rotation.
			var previousEulerAngles = goldBagImage[lastGoldBag].transform.eulerAngles.z;
			goldBagImage[currentGoldBagImage].transform.eulerAngles = Vector3.forward * previousEulerAngles;
			goldBagImage[currentGoldBagImage].sprite                = goldBagSprites[bagSpriteIndex];
			goldBagImage[currentGoldBagImage].DOFade(1, 0.1f).SetEase(Ease.OutExpo).SetTarget(goldBagIncremmentParticles);
		}, true);
	}

	private void SetGoldQuantity(float gold)
	{
		goldHUDText.text = ((int)gold).ToString();
	}

	private void SetGoldLabelColor()
	{
		goldHUDText.DOColor(Color.white, 0.5f);
	}
	
	public void PlayGoldBagIncrementSound()
	{
		MasterAudio.PlaySound("will_gold_increment");
	}
	
	public void PlayGoldBagDecrementSound()
	{
		MasterAudio.PlaySound("will_gold_decrement");
	}

	[ContextMenu("ChangeAnimation")]
	void TestChangeAnimation()
	{
		ChangeWeaponSet(_weaponSet != 0 ? 0 : 1);
	}
    /// <summary>
    /// Animates only on a real change. _weaponSet is updated after the tweens are queued but before
    /// ChangeWeaponSetColors fires, so the colours read the new set.
    /// </summary>
    public void ChangeWeaponSet(int to)
	{
		if (_weaponSet != to)
		{
			PlayWeaponSetSwapAnimation(to);
			_weaponSet = to;
		}
	}
	
	public void PlayWeaponSetSwapAnimation(int to, float delay = 0)
	{
		var id = "HUDWeaponSetSwapAnimation";
		var animationDuration = 0.35f;
		var animationPercent = 0.5f;
		var ease = Ease.InOutCirc;
		
		if (delay > 0)
		{
			DOVirtual.DelayedCall(delay, () =>
			{
				DOTween.Kill(id, true);
			}, false);
		}
		else
		{
			// Completing rather than just stopping the group jumps any unfinished swap to its end
			// positions first.
			DOTween.Kill(id, true);
		}
		
		// The active set slides to x 0 and the other to -7.
		if (to == 1)
		{
			(weaponSet1 as RectTransform).DOAnchorPosX(-7, animationDuration, true).SetEase(ease).SetDelay(delay).SetId(id);
			(weaponSet2 as RectTransform).DOAnchorPosX(0, animationDuration, true).SetEase(ease).SetDelay(delay).SetId(id);
		}
		else
		{
			(weaponSet2 as RectTransform).DOAnchorPosX(-7, animationDuration, true).SetEase(ease).SetDelay(delay).SetId(id);
			(weaponSet1 as RectTransform).DOAnchorPosX(0, animationDuration, true).SetEase(ease).SetDelay(delay).SetId(id);
		}

		// Colours switch at half of 0.35 s, which is 0.175 s plus any delay, while the sets cross.
		DOVirtual.DelayedCall(animationDuration * animationPercent + delay, ChangeWeaponSetColors).SetId(id);
	}

	void ChangeWeaponSetColors()
	{
		// The inactive set is moved to first sibling, so it draws behind, and is greyed at 150
		// with alpha 200. The active set is drawn white.
		Color32 windupColor = new Color32(150,150,150,200);

		if (_weaponSet == 1)
		{
			weaponSet1.SetAsFirstSibling();
			foreach (var img in weaponSet1.GetComponentsInChildren<Image>())
			{
				img.color = windupColor;
			}
			foreach (var img in weaponSet2.GetComponentsInChildren<Image>())
			{
				img.color = Color.white;
			}
		}
		else
		{
			weaponSet2.SetAsFirstSibling();
			foreach (var img in weaponSet2.GetComponentsInChildren<Image>())
			{
				img.color = windupColor;
			}
			foreach (var img in weaponSet1.GetComponentsInChildren<Image>())
			{
				img.color = Color.white;
			}
		}
	}
	
	public void EnableMinimapFromStart()
	{
		// Existing minimap graphics are kept when the scene was reached through an emblem portal
		// and cleared otherwise.
		if(!GameManager.Instance.isSceneLoadedFromEmblemPortal)
		{
			if(minimap != null)
				minimap.ClearGraphics();
		}
		EnableMinimap();
	}
	
	void CheckEnableMinimap()
	{
		if(GameManager.Instance.IsWillInDungeon())
		{
			EnableMinimap();
		}
	}
	
	public void ClearMinimap()
	{
		if(minimap != null)
		{
			minimap.ClearGraphics();
		}
	}
	
	public void EnableMinimap()
	{
		// The canvas is enabled only outside town with a DungeonManager of known culture, while
		// the panel's Enable is called either way.
		MiniMap.enabled = !GameManager.Instance.IsTownSceneLoaded() && DungeonManager.Instance &&
			DungeonManager.Instance.culture != ItemMaster.Culture.Unknown;
		if (minimap != null)
		{
			minimap.Enable();
		}
	}
	
	public void DisableMinimap()
	{
		if (minimap != null)
		{
			minimap.Disable();
		}
	}

	/// <summary>
	/// ShowBagInfo clears any earlier forbidden state and its pending timer before this marks the
	/// bag forbidden again.
	/// </summary>
	public void ShowForbiddenBagInfo() {
		ShowBagInfo();
		EnableForbidden();
		PlayForbiddenBagInfo();

		float timeToHide = Constants.GetFloat("timeToShowForbiddenBagInfo");
		// Whether the panel hides later depends on the combat state at call time. This hide call
		// carries no id, so a later ShowBagInfo does not cancel it.
		if (BagShouldBeHidden) {
			DOVirtual.DelayedCall(timeToHide, HideBagInfo, false);
		}
		
		DOVirtual.DelayedCall(timeToHide, DisableForbidden, false).SetId(_forbiddenDisableId);
	}

	private void EnableForbidden() {
		imageForbidden.DOFade(1, 0.1f);
		imageButtonBag.color = imageButtonBag.color;
	}

	private void DisableForbidden() {
		// Cancels the pending clear, so a newer warning is not cut short by an older timer.
		DOTween.Kill(_forbiddenDisableId);
		imageForbidden.DOFade(0, 0.1f);
		// Restores the button to white at full alpha, undoing the warning fade.
		imageButtonBag.color = Color.white;
	}

	public void ShowFullBagInfo() {
		ShowBagInfo();
		EnableForbidden();
		PlayFullBagInfo();

		float timeToHide = Constants.GetFloat("timeToShowFullBagInfo");
		if (BagShouldBeHidden) {
			DOVirtual.DelayedCall(timeToHide, HideBagInfo, false);
		}
		DOVirtual.DelayedCall(timeToHide, DisableForbidden, false).SetId(_forbiddenDisableId);
	}

	public void ShowBagInfo()
	{
		DisableForbidden();

		PlayShowBagInfo();
		UpdateBagLabel();
	}

	public void HideBagInfo()
	{
		PlayShowBagInfo(true);
	}

	void UpdateBagLabel()
	{
		if (!HeroMerchant.Instance)
		{
			return;
		}
		HeroMerchantInventory inventory = HeroMerchant.Instance.heroMerchantInventory;
		int count = 0;
		// Counts slots that hold an item. Seven filled slots out of 20 show "7/20".
		for (int i = 0; i < inventory.slots.Length; ++i) {
			if (inventory.slots[i].item) {
				count++;
			}
		}
        
		textBagCount.text = count + "/" + inventory.slots.Length;
	}

	void PlayShowBagInfo(bool backwards = false)
	{
		if (_tweenShowBag != null)
		{
			_tweenShowBag.Kill();
			_tweenShowBag = null;
		}
		// The panel is shown at x -6 and hidden at x 60, a span of 66. Distance to the target sets
		// the duration. At x 27 the ratio is 33/66 = 0.5, so either direction takes 0.25 s, and a
		// panel already at its target gets 0 s.
		var finalValue = -6f;
		var hiddenRelativity = (transformBagInfo.anchoredPosition.x + 6f)/(60.0f+6.0f);
		if (backwards)
		{
			finalValue = 60f;
			// if we need to hide it check if it is already hidden
			hiddenRelativity = 1- hiddenRelativity;
		}

		// Timing this way we preserve the aniamtion speed based on distance from hidden position to visible one, in both transitions
		_tweenShowBag = transformBagInfo.DOAnchorPosX(finalValue, 0.50f * hiddenRelativity);
	}

	void PlayForbiddenBagInfo()
	{
		PlayBagRumble(_forbiddenBagId);
		// The fade time shrinks as the button's alpha rises. Alpha 0.5 gives 0.25 s, and alpha 1
		// gives 0 s, an instant drop to half.
		imageButtonBag.DOFade(0.5f, 0.25f * (1 - imageButtonBag.color.a) / 0.5f).SetId(_forbiddenBagId);
	}

	Tween             fullBagTween;

	void PlayFullBagInfo()
	{
		PlayBagRumble(_fullBagId);
		// Unlike the forbidden fade, this one is not restarted while a previous full-bag fade is
		// still running.
		if (fullBagTween == null) {
			fullBagTween = imageButtonBag.DOFade(0.5f, 0.25f * (1 - imageButtonBag.color.a) / 0.5f).SetId(_fullBagId);
			fullBagTween.OnComplete(() => {
				fullBagTween = null;
			});
		}
	}
	
	public void OnFullBagInfoComplete()
	{
		transformBagInfo.GetChild(1).localRotation = Quaternion.identity;
	}

	Tween bagTween;

	public void PlayBagRumble(string id = "") {
		// The rumble moves the first grandchild of the bag panel. The guard field stops
		// overlapping punches, which would otherwise drift the rest position.
		Transform bag = transformBagInfo.GetChild(0).GetChild(0);
		if (bagTween == null) {
			bagTween = bag.DOPunchPosition(Vector3.down * 3, 0.5f).SetId(id).OnComplete(() => {
				bagTween = null;
				bag.Reset();
			}).SetTarget(bag);
		}
	}
	
	Tween weaponTween;
	public void PlayWeaponRumble(string id = "") {
		// Rumbles the weapon image of the current set and puts it back at the position saved
		// before the punch.
		Transform bag = _weaponSet == 0 ? weapon1.transform : weapon2.transform;
		if (weaponTween == null) {
			var position = bag.transform.position;
			weaponTween = bag.DOPunchPosition(Vector3.down * 3, 0.5f).SetId(id).OnComplete(() => {
				weaponTween = null;
				bag.position = position;
			}).SetTarget(bag);
		}
	}

	Material _enchantedShineMaterial = null;
	/// <summary>
	/// Loaded from Resources on first use and cached. A null load is retried on the next access.
	/// </summary>
	private Material enchantesShineMaterial {
		get {
			if (_enchantedShineMaterial == null) {
				_enchantedShineMaterial = Resources.Load<Material>("Materials/EnchantedShine");
			}
			return _enchantedShineMaterial;
		}
	}

	public void PlayCannotSwapWeaponSet() {
		var id = "HUDWeaponSetSwapAnimation";

		// Shakes the active set, weaponSet1 for set 0 and weaponSet2 for set 1. It shares the swap
		// id, so any running swap is completed first, and on completion it snaps back to the
		// anchored position 0 that the active set uses.
		RectTransform rectTransform = weaponSet1 as RectTransform;

		if (_weaponSet == 1) {
			rectTransform = weaponSet2 as RectTransform;
		}

		DOTween.Kill(id, true);

		rectTransform.DOPunchAnchorPos(Vector2.right * 5, 0.3f, 10, 1, true).SetId(id).OnComplete(() => {
			rectTransform.anchoredPosition = Vector2.zero;
		});
		
		
	}
	
}
