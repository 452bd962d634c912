/*
 * Plays a one-shot revive sequence over the hero and cancels enemy damage once that sequence
 * starts. UseAmuletEffect places the image over the hero, and AmuletAnimation slides and fades it
 * in. ChangeAmuletSrpite then steps through the sprites by rescheduling itself with DOTween
 * delayed calls. Chosen frames tint the hero and start a white cross-fade. Under full white the
 * hero is restored, then the white fades out, and a coroutine later unequips the amulet.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class AngelAmuletEffect : AmuletMoonlighterEffect, IModifyEnemyDamage {

    [Header("Animation Parameters")]
	public float			startAnimationDelay;
    public Vector2          offsetAnimationPos;
	public float			amuletAppearDuarion;
	public int 				framesPerSecond;
	public int				frameToStartWhiteFade;
	public int 				frameToStartWillColorAnimation;
	public Ease				fadeInEaseType;
	public Ease				fadeOutEaseType;
	public float			whiteFadeDuration;
	public float			timeBetweenWhiteFade;
	public float		    framesAfterWillColorTurnWhite;

	[Header("Invencibility time")]
	public float 			invencibilityTime;

    [Header("References")]
    public Canvas           canvas;
    public Image			whiteFade;
    public Image            animationImage;
    public Sprite[]         amuletAnimationSprites;
    public Color			willBlinkColor;
	public ParticleSystem	featherParticle;

	private RectTransform	animationImageRT;
	private float			timeBetweenAnimations;
	private int				currentAnimationFrame;
	private bool			isWhiteAnimationPlaying;
	private bool			isWillColorAnimationPlaying;
	private bool			usingAmulet;
	private HeroMerchant	heroMerchant;

    public void Awake() {
        SetImageAlpha(animationImage, 0.0f);
        SetImageAlpha(whiteFade, 0.0f);
        animationImageRT = animationImage.GetComponent<RectTransform>();
    }

    protected override void ApplyToHeroMerchant(HeroMerchant merchant) {
		// Every later step of the sequence reads the hero through this reference, so the effect
		// must be applied before UseAmuletEffect runs.
		heroMerchant = merchant;
		OnEffectEnabled();

		base.ApplyToHeroMerchant (merchant);
    }

    protected override void RemoveFromHeroMerchant() {
		OnEffectDisabled();

		base.RemoveFromHeroMerchant ();
    }

    [ContextMenu("Test Animation")]
    public void UseAmuletEffect() {
        // Ignores repeat calls. usingAmulet is not cleared anywhere in this class, so the sequence
        // plays at most once per instance, and damage is cancelled from here on, even during
        // startAnimationDelay.
        if(usingAmulet) { return; }

		usingAmulet = true;

		SetImageAlpha(animationImage, 0.0f);
		SetImageAlpha(whiteFade, 0.0f);

        PositionAmuletInCanvasSpace();
        DOVirtual.DelayedCall(startAnimationDelay, AmuletAnimation);
    }

	private void AmuletAnimation() {
		MasterAudio.PlaySound("Will_resurrect_OK");

        currentAnimationFrame = 0;
        isWhiteAnimationPlaying = false;
        isWillColorAnimationPlaying = false;

        // SetRelative makes the y value an offset from the spot set in
        // PositionAmuletInCanvasSpace, so the image rises by offsetAnimationPos.y while it fades
        // in over the same duration.
        animationImageRT.DOAnchorPosY(offsetAnimationPos.y, amuletAppearDuarion, false).SetRelative();
        animationImage.DOFade(1.0f, amuletAppearDuarion);

        DOVirtual.DelayedCall(amuletAppearDuarion, PlaySpriteAnimation);
	}

    private void PlaySpriteAnimation() {
        timeBetweenAnimations = 1.0f / (float)framesPerSecond;
        DOVirtual.DelayedCall(timeBetweenAnimations, ChangeAmuletSrpite);
    }

    /// <summary>
    /// Each call advances one frame and schedules the next; once the counter reaches the sprite
    /// count, the chain stops on the last sprite. Index 0 is never assigned here, so with 10
    /// sprites this shows frames 1 to 9.
    /// </summary>
    private void ChangeAmuletSrpite() {
        currentAnimationFrame++;
        if (currentAnimationFrame < amuletAnimationSprites.Length) {
            animationImage.sprite = amuletAnimationSprites[currentAnimationFrame];

			// Both triggers fire only when the counter hits their exact frame, so a value outside
			// 1 to Length minus 1 never fires. Without the white fade, the restore in
			// OnFadeToWhiteCompleted never runs.
			if( currentAnimationFrame == frameToStartWillColorAnimation && !isWillColorAnimationPlaying) {
				isWillColorAnimationPlaying = true;
				PlayWillColorChange();
			}

            if (currentAnimationFrame == frameToStartWhiteFade && !isWhiteAnimationPlaying) {
				isWhiteAnimationPlaying = true;
				animationImage.DOFade(0.0f, whiteFadeDuration).SetEase(fadeInEaseType);
				whiteFade.DOFade(1.0f, whiteFadeDuration).SetEase(fadeInEaseType).OnComplete(OnFadeToWhiteCompleted); 
            }

            DOVirtual.DelayedCall(timeBetweenAnimations, ChangeAmuletSrpite);
        }
    }

	/// <summary>
	/// Runs with the screen fully white, which hides the shader reset and hero restore. The white
	/// then stays for timeBetweenWhiteFade after the game is unpaused.
	/// </summary>
	private void OnFadeToWhiteCompleted() {
		SetWillShaderToDefault();
        RestoreWillHealthAndAnimator();
        GameManager.Instance.UnpauseGame();

        DOVirtual.DelayedCall(timeBetweenWhiteFade, OnTimeBetweenFadeCompleted);
	}

	private void OnTimeBetweenFadeCompleted() {
		// RestoreWillHealthAndAnimator has already allowed movement, so it is forbidden again
		// while the white fades out and allowed once more in OnFadeToGameCompleted.
		heroMerchant.heroMerchantController.ForbidMovement();
		featherParticle.Play();
		whiteFade.DOFade(0.0f, whiteFadeDuration).SetEase(fadeOutEaseType).OnComplete(OnFadeToGameCompleted); 
	}

	private void OnFadeToGameCompleted() {
        GUIManager.Instance.AllowPanelChange();
		heroMerchant.heroMerchantController.AllowMovement();
	}

	private void PlayWillColorChange() {
		// Tints the hero with willBlinkColor, then switches the tint to white after
		// framesAfterWillColorTurnWhite sprite frames; for example, 3 frames at 12 fps is 0.25 s.
		heroMerchant.heroMerchantController.SetPlayerShaderFlashAmount (0.694f);
		heroMerchant.heroMerchantController.SetPlayerShaderColor (willBlinkColor);

		DOVirtual.DelayedCall (framesAfterWillColorTurnWhite * timeBetweenAnimations, OnPlayWillColorWhiteCompleted);
	}

	private void OnPlayWillColorWhiteCompleted() {
		heroMerchant.heroMerchantController.SetPlayerShaderColor(Color.white);
	}

	private void SetWillShaderToDefault() {
		heroMerchant.heroMerchantController.SetPlayerShaderToDefault();
	}

    private void RestoreWillHealthAndAnimator() {
		// Starts the invincibility countdown. The amulet is unequipped only after
		// invencibilityTime, by which point the rest of this method has already run.
		StartCoroutine(BreakAngelAmulet());
		heroMerchant.heroMerchantController.SetDefaultMode(0);
		heroMerchant.heroMerchantController.ResetHeroMerchantAnimator();
		heroMerchant.heroMerchantController.EnableHeroMerchantArt(true);
		heroMerchant.heroMerchantController.ShowHeroMerchantArmor();
		heroMerchant.heroMerchantStats.RecoverAllHealth();
		heroMerchant.heroMerchantController.EnableMoveInput();
		heroMerchant.heroMerchantController.AllowMovement();
	}

    private void PositionAmuletInCanvasSpace() {
        RectTransform canvasRT = canvas.GetComponent<RectTransform>();
        // Maps the hero's viewport position (0 to 1) to an offset from the canvas centre; viewport
        // x 0.75 on a 1920-wide canvas gives 0.75 × 1920 − 960 = 480. Only the x offset is added
        // here; the rise tween supplies the y offset.
        Vector2 viewportPos = Camera.main.WorldToViewportPoint(heroMerchant.transform.position);
        Vector2 WorldObject_ScreenPosition = new Vector2((viewportPos.x * canvasRT.sizeDelta.x) - canvasRT.sizeDelta.x * 0.5f, (viewportPos.y * canvasRT.sizeDelta.y) - canvasRT.sizeDelta.y * 0.5f);
        animationImageRT.anchoredPosition = WorldObject_ScreenPosition + new Vector2(offsetAnimationPos.x, 0);
    }

    private void SetImageAlpha(Image imageToSet, float alpha) {
        imageToSet.color = new Color(imageToSet.color.r, imageToSet.color.g, imageToSet.color.b, Mathf.Clamp01(alpha));
    }

	private IEnumerator BreakAngelAmulet() {
		// After the wait, clears the first equipped slot whose amulet effect name matches,
		// checking Amulet1 before Amulet2; if neither matches, nothing changes. Slots are read
		// through the stored hero but written through HeroMerchant.Instance.
		yield return new WaitForSeconds (invencibilityTime);
		ItemStack equipedAmulet1 = heroMerchant.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Amulet1);
		ItemStack equipedAmulet2 = heroMerchant.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Amulet2);

		if (equipedAmulet1 != null && equipedAmulet1.Amulet.amuletMaster.amuletEffectName == "AngelAmuletEffect") {
			HeroMerchant.Instance.heroMerchantInventory.SetEquippedItemByType(null, HeroMerchantInventory.EquipmentSlot.Amulet1);
		} else if (equipedAmulet2 != null && equipedAmulet2.Amulet.amuletMaster.amuletEffectName == "AngelAmuletEffect") {
			HeroMerchant.Instance.heroMerchantInventory.SetEquippedItemByType(null, HeroMerchantInventory.EquipmentSlot.Amulet2);
		}
	}

	/// <summary>
	/// Adds nothing until the revive has started; then returning the negated damage cancels incoming
	/// damage for the rest of this instance's life.
	/// </summary>
	public float GetEnemyExtraDamageValue (float actualAppliedDamage, HeroMerchant.DamageType damageType) {
		if (!usingAmulet) {
			return 0;
		}

		return -actualAppliedDamage;
	}
}
