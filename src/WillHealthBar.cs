/*
 * Drives the player's health display: a health slider with its text, an absorption slider, a row
 * of shield icons and a row of status-effect icons. Start wires the slider text updates and the
 * static effect events, and Init then binds the hero's current health, absorption and shield
 * stats, whose update events drive every later animation. A health change runs through
 * PlayAnimation, which tweens the bar under shared tween ids, plays damage effects only on a loss,
 * and schedules a low-health check that can loop a heart pulse and warning sound. Shield icons
 * live in a fixed-size slot array, and status icons are keyed by effect in a dictionary holding
 * their drain tween.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

public class WillHealthBar : MonoBehaviour
{
    public List<Sprite> slashAnimation;
    public List<Sprite> heartAnimation;
    public List<Sprite> shieldAnimation;
    /// <summary>
    /// Built in Start as a reversed copy of shieldAnimation; AddShield plays it so a new shield
    /// appears with the break frames run backwards.
    /// </summary>
    private List<Sprite> _reverseShieldAnimation;

    [Header("Wills' health bar")]
    public Color32 healthBarColor = new Color32(232, 71, 71, 255);
    public Color32 absorptionBarColor = new Color32(232, 71, 71, 255);
    public Color32 shieldColor = new Color32(30, 118, 91, 255);
    
    [Header("Low Health")] 
    public float lowHealthDuration;
    public float lowHealthDelay;

    
    [Header("TestValues")]
    [Header("Heart Punch")]
    public float heartPunchStart;
    public float heartPunchDuration;
    public float heartPunchForce;
    [Header("Heart Color")]
    public float heartColorStart;
    public float heartColorDuration;
    [Header("Bar Color")]
    public float barColorStart;
    public float barColorDuration;
    [Header("Bar")]
    public float barStart;
    public float barDuration;
    public Ease barEase;
    [Header("Text Color")]
    public float textLostStart;
    public float textLostDuration;
    [Header("Slash")]
    public float slashSpeed;

    [Header("References")]
    public Slider healthslider;
    public Slider absorptionSlider;
    public Text textHealth;
    public Text textHealthLost;
    public Text textAbsoption;
    public Image imageSlash;
    public Image imageHeart;
    public Image imageFill;
    public RectTransform rectShieldsParent;
    public RectTransform rectStatusParent;

    private Sequence _seq;
    private Tweener _healthAnimation;
    private Stat _currentHealth;
    private Stat _absorption;
    private Stat _shield;
    /// <summary>
    /// While true, CurrentHealth_OnStateUpdated returns without animating; it is set only around
    /// the stat write in CurrentHealth_OnMaxHealthUpdated.
    /// </summary>
    private bool _doesNotAnimate;
    /// <summary>
    /// These ids group tweens so DOTween.Complete can finish a whole group at once before a new one
    /// of the same kind starts.
    /// </summary>
    private string HEALTH_BAR_HEART_TWEEN_ID = "HealthBarLoss";
    private string HEALTH_BAR_FILL_TWEEN_ID = "HealthBar";
    private string HEALTH_BAR_LOW_TWEEN_ID = "HealthBarLow";
    /// <summary>
    /// Fraction of max health, read in Start, at or below which the low-health pulse runs.
    /// </summary>
    private float _lowHealth;
    private PlaySoundResult healthSoundResult;
    
    /// <summary>
    /// Holds each displayed player effect with its drain tween, or null when the effect has no
    /// positive duration; the null entry still lets the destroy handler find and remove the icon.
    /// </summary>
    private Dictionary<MoonlighterEffect,Tween> _activeStatus = new Dictionary<MoonlighterEffect, Tween>();
    /// <summary>
    /// Allocated on the first AddShield; a removed shield leaves a null slot and a new shield takes
    /// the first null slot.
    /// </summary>
    private Image[] shieldImages;
    
    void Start()
    {
        healthslider.onValueChanged.AddListener(SetTextCurrentHealth);
        absorptionSlider.onValueChanged.AddListener(SetTextAbsorption);
        _lowHealth = Constants.GetFloat("lowHealthPercentage");    
        MoonlighterEffect.OnEffectCreated += MoonlighterEffect_OnEffectCreated;
        MoonlighterEffect.OnEffectDestroyed += MoonlighterEffect_OnEffectDestroyed;
        MoonlighterEffect.OnEffectReset += MoonlighterEffect_OnEffectReset;

        // Copies before reversing so shieldAnimation keeps its forward order for RemoveShield.
        _reverseShieldAnimation = new List<Sprite>(shieldAnimation);
        _reverseShieldAnimation.Reverse();
        GameManager.Instance.OnExitToMainMenu += GameManager_OnExitToMainMenu;
    }

    private void GameManager_OnExitToMainMenu()
    {
        // A target of 0 removes every live shield icon.
        Shield_OnStateUpdated(0);
    }

    void PlayAnimation(float finalValue)
    {
        // Finishes earlier bar and low-health tweens or delayed calls under these ids so
        // animations from a previous change don't overlap the new one.
        DOTween.Complete(HEALTH_BAR_LOW_TWEEN_ID);
        DOTween.Complete(HEALTH_BAR_FILL_TWEEN_ID);

        // SetUpdate(true) runs these tweens on unscaled time, so they still play while the game's
        // time scale is zero.
        var rule = new TweenParams().SetUpdate(true).SetId(HEALTH_BAR_FILL_TWEEN_ID);
        healthslider.DOValue(finalValue,barDuration)
            .SetAs(rule).SetDelay(barStart).SetEase(barEase);
        PlayHealthBarTint(rule);
        // The bar tween has not applied yet, so this is new minus old health: 80 to 65 gives -15,
        // shown as "-15".
        float difference = finalValue - healthslider.value;
        // Only a loss plays the damage effect, punch, slash and number; a heal just tweens and
        // tints the bar.
        if (difference < 0)
        {
            HeroMerchant.Instance.heroMerchantController.PlayDamagedEffect(healthBarColor);
            DOTween.Complete(HEALTH_BAR_HEART_TWEEN_ID);
            ///TWEEN GROUP
            TweenParams rule1 = new TweenParams().SetUpdate(true).SetId(HEALTH_BAR_HEART_TWEEN_ID);
            ///Animate Rect
            (imageHeart.rectTransform.parent as RectTransform).DOPunchAnchorPos(Vector2.left * heartPunchForce,heartPunchDuration,10,0)
                .SetAs(rule1)
                .SetDelay(heartPunchStart);

            ///animate slash
            imageSlash.DOOverrideSprite(slashAnimation,slashSpeed)
                .OnComplete(()=>
                {
                    // Clearing the override shows the image's base sprite again after the slash
                    // frames.
                    imageSlash.overrideSprite = null;
                })
                .SetSpeedBased(true)
                .SetAs(rule1);
            
            
            ///number lost
            textHealthLost.text = difference.ToString("0.");
            // From() starts the text fully opaque and fades it to its current alpha.
            textHealthLost.DOFade(1f, textLostDuration)
                .From()
                .SetAs(rule1)
                .SetDelay(textLostStart)
                .SetEase(Ease.InQuint);
        }

        // Tagged with the low-health id so the next health change can complete it.
        DOVirtual.DelayedCall(0.3f, CheckLowHealth).SetId(HEALTH_BAR_LOW_TWEEN_ID);
    }

    void CheckLowHealth()
    {
        // At zero health the warning sound is stopped and nothing is scheduled, which ends the
        // pulse loop.
        if (_currentHealth.Value <= 0)
        {
            if (healthSoundResult != null)
            {
                healthSoundResult.ActingVariation.Stop();
                healthSoundResult = null;
            }
            return;
        }
        // With max 200 and a fraction of 0.25, health of 50 or less schedules a pulse after
        // lowHealthDelay.
        if (_currentHealth.Value <= _currentHealth.maxValue * _lowHealth)
        {
            DOVirtual.DelayedCall(lowHealthDelay, PlayLowHealthAnimation).SetId(HEALTH_BAR_LOW_TWEEN_ID);
            return;
        }
    }

    void PlayLowHealthAnimation()
    {
        DOTween.Complete(HEALTH_BAR_LOW_TWEEN_ID);
        TweenParams healthBarLowParams = new TweenParams().SetUpdate(true).SetId(HEALTH_BAR_LOW_TWEEN_ID);

        // Not given the low-health id, so completing that id does not cut the heart frames short.
        imageHeart.DOSprite(heartAnimation, lowHealthDuration)
            .SetUpdate(true);
        // Each colour half lasts one frame's share: 1 s over 10 frames gives 0.1 s to white and
        // 0.1 s back.
        float step = lowHealthDuration / heartAnimation.Count;
        imageHeart.DOColor(Color.white, step)
            .SetAs(healthBarLowParams)
            .SetEase(Ease.InOutQuint)
            .OnComplete(() =>
            {
                // The sound plays at the peak of the flash, once per pulse.
                PLayLowHealthSound();
                imageHeart.DOColor(healthBarColor, step)
                    .SetAs(healthBarLowParams)
                    .SetEase(Ease.InOutQuint);
            });

        imageFill.DOColor(Color.white, step)
            .SetAs(healthBarLowParams)
            .SetEase(Ease.InQuint)
            .OnComplete(() =>
            {
                imageFill.DOColor(healthBarColor, step)
                    .SetAs(healthBarLowParams)
                    .SetEase(Ease.InOutQuint);
            });
        // Checking again schedules the next pulse, so it repeats while health stays at or below
        // the threshold.
        CheckLowHealth();
    }

    void PLayLowHealthSound()
    {
        // Stops the previous instance so only one warning sound plays at a time.
        if (healthSoundResult != null)
        {
            healthSoundResult.ActingVariation.Stop();
            healthSoundResult = null;
        }
        healthSoundResult = MasterAudio.PlaySound("will_low_health");

    }
    
    
    void PlayHealthBarTint(TweenParams tweenParams)
    {
        // Snaps to white and tweens back to the bar colour, a flash on every health change, heal
        // or loss.
        imageHeart.color = Color.white;

        imageHeart.DOColor(healthBarColor, heartColorDuration)
            .SetAs(tweenParams)
            .SetDelay(heartColorStart)
            .SetEase(Ease.InOutQuint);
        
        imageFill.color = Color.white;

        imageFill.DOColor(healthBarColor, barColorDuration)
            .SetAs(tweenParams)
            .SetDelay(barColorStart)
            .SetEase(Ease.InQuint);
    }

    void FillBar()
    {
        healthslider.DOValue(healthslider.maxValue, 0);
    }

    [Button(ButtonSizes.Medium)]
    public void EditorTestDamageAnimation()
    {
        if (healthslider.value <= 0)
            return;
        // Feeds the display a new value as if the stat changed, without touching the stat itself.
        CurrentHealth_OnStateUpdated(healthslider.value - Random.Range(1f, 50f));
    }

    [Button(ButtonSizes.Medium)]
    public void EditorTestHealAnimation()
    {
        if (healthslider.value >= healthslider.maxValue)
            return;
        CurrentHealth_OnStateUpdated(healthslider.value + Random.Range(1f, 50f));
    }

    public void Init()
    {
        // The events subscribed below drive all later updates, and CheckLowHealth reads
        // _currentHealth.
        _currentHealth = HeroMerchant.Instance.heroMerchantStats.currentHealth;
        _absorption = HeroMerchant.Instance.heroMerchantStats.absorption;
        _shield = HeroMerchant.Instance.heroMerchantStats.shield;
        _currentHealth.OnStateUpdated += CurrentHealth_OnStateUpdated;
        _currentHealth.OnMaxValueStateUpdated += CurrentHealth_OnMaxHealthUpdated;

        _absorption.OnStateUpdated += Absorption_OnStateUpdated;
        _absorption.OnMaxValueStateUpdated += Absorption_OnMaxValueStateUpdated;
        // The absorption slider stays hidden until there is absorption or its max changes.
        if (_absorption.Value > 0)
        {
            Absorption_OnStateUpdated(_absorption.Value);
        }
        else
        {
            absorptionSlider.gameObject.SetActive(false);
        }
            
        _shield.OnStateUpdated += Shield_OnStateUpdated;

        // Builds icons for shields the hero already has.
        if (_shield.Value > 0)
        {
            Shield_OnStateUpdated(_shield.Value);
        }
        
        // Max is set before value so the value isn't clamped to the slider's old max.
        healthslider.maxValue = _currentHealth.maxValue;
        healthslider.value = _currentHealth.Value;
        SetTextCurrentHealth(healthslider.value);
    }

    private void Shield_OnStateUpdated(float obj)
    {
        // Truncates, so 2.7 shields shows 2. Live icons are counted as non-null slots, and the
        // loop adds or removes one at a time until they match: 3 live with a target of 1 removes
        // two.
        int value = (int) obj;
        int childCount = shieldImages == null ? 0 : System.Array.FindAll(shieldImages, s => s != null).Length;
        while (value != childCount)
        {
            if (value < childCount)
            {
                RemoveShield();
                childCount -= 1;
            }
            else if (value > childCount)
            {
                AddShield();
                childCount += 1;
            }
        }
    }

    void RemoveShield()
    {
        // Searches from the end for the highest-index live slot.
        int i = shieldImages.Length - 1;
        while (i >= 0 && shieldImages[i] == null)
        {
            i--;
        }

        if (i < 0)
        {
            return;
        }

        Image shieldImage = shieldImages[i];
        // Clearing the slot right away lowers the live count while the icon is still animating
        // out.
        shieldImages[i] = null;
        // Completing first ends any appear tweens still running on this icon.
        shieldImage.DOKill(true);
        // At 12 frames per second, 24 frames play in 2 s and the fade starts 0.2 s before the end.
        float animationTime = shieldAnimation.Count / 12f;
        shieldImage.DOSprite(shieldAnimation, animationTime)
            .SetAutoKill()
            .SetUpdate(true)
            .OnKill(() =>
            {
                // The GameObject is destroyed when the sprite tween is killed, which SetAutoKill
                // makes happen at completion.
                Destroy(shieldImage.gameObject);
            });
        shieldImage.DOFade(0, 0.2f)
            .SetDelay(animationTime-0.2f)
            .SetUpdate(true);
        HeroMerchant.Instance.heroMerchantController.PlayDamagedEffect(shieldColor);
    }

    void AddShield()
    {
        if (shieldImages == null)
        {
            // Sized once from the shield max at the first add; later max changes do not resize it.
            shieldImages = new Image[(int) _shield.maxValue];
        }
        // The child count used in the name includes icons still fading out.
        var goShield = rectShieldsParent.AddChild("Shield" + rectShieldsParent.childCount, true, new[] { typeof(RectTransform), typeof(Image) });
        var shieldImage = goShield.GetComponent<Image>();
        shieldImage.sprite = _reverseShieldAnimation[0];
        shieldImage.SetNativeSize();
        shieldImage.DOSprite(_reverseShieldAnimation, _reverseShieldAnimation.Count/12f).SetUpdate(true);
        // After the reversed intro the icon rests on the first forward frame.
        DOVirtual.DelayedCall(_reverseShieldAnimation.Count/ 12f, ()=> shieldImage.sprite = shieldAnimation[0]
            ,true);
        // Starts transparent and fades in over 0.2 s while the reversed frames play.
        shieldImage.color = new Color(1,1,1,0);
        shieldImage.DOFade(1, 0.2f).SetUpdate(true);
        shieldImages[System.Array.IndexOf(shieldImages, null)] = shieldImage;
    }
    
    
    private void Absorption_OnMaxValueStateUpdated(float oldMax, float newMax)
    {
        // A max change reveals the slider even if it was hidden after reaching zero.
        if(!absorptionSlider.gameObject.activeInHierarchy)
            absorptionSlider.gameObject.SetActive(true);
        SetTextAbsorption(_absorption.Value);
        absorptionSlider.maxValue = newMax;
    }

    private void Absorption_OnStateUpdated(float obj)
    {
        // Kills the running tween so rapid updates don't fight, and the new tween starts from the
        // slider's current value.
        absorptionSlider.DOKill();
        if (obj < absorptionSlider.value)
        {
            HeroMerchant.Instance.heroMerchantController.PlayDamagedEffect(absorptionBarColor);
        }
        absorptionSlider.DOValue(obj, 0.2f)
            .SetEase(Ease.OutFlash)
            .OnComplete(() =>
            {
                SetTextAbsorption(obj);
                // When the bar empties, the stat's max is zeroed and the slider hidden until a
                // later max update shows it again.
                if (absorptionSlider.value == 0)
                {
                    _absorption.maxValue = 0;
                    absorptionSlider.gameObject.SetActive(false);
                }
            });

    }

    private void CurrentHealth_OnMaxHealthUpdated(float oldMaxHealth, float newMaxHealth)
    {
        // Keeps the same fraction: 50 of 100 with a new max of 150 becomes 75. Min caps the
        // fraction at 1 if health exceeded the old max.
        float lastHealthPercent = Mathf.Min(1, (float)_currentHealth.Value / oldMaxHealth);
        healthslider.maxValue = newMaxHealth;

        _doesNotAnimate = true;
        var variableStat = _currentHealth.variableStat;
        _currentHealth.variableStat = true;
        _currentHealth.Value = (ObscuredFloat) (newMaxHealth * lastHealthPercent);
        _currentHealth.variableStat = variableStat;
        _doesNotAnimate = false;
        // The slider jumps to the rescaled value without animation.
        healthslider.value = _currentHealth.Value;
    }

    private void CurrentHealth_OnStateUpdated(float currentHealth)
    {
        if(_doesNotAnimate)
            return;
        // The lost-health number and slash go to the handle, where the bar ends before the tween
        // moves it.
        var sliderPos = healthslider.handleRect.position;
        var newPosText = textHealthLost.transform.position;
        newPosText.x = sliderPos.x;
        textHealthLost.transform.position = newPosText;
        
        imageSlash.transform.position = sliderPos;
        PlayAnimation(currentHealth);
    }

    public void SetTextCurrentHealth(float f)
    {
        // Runs from the slider's onValueChanged, so the text follows the tween every frame; "0."
        // rounds to whole numbers, e.g. 64.6 of 200 shows "65/200".
        textHealth.text = f.ToString("0.") + "/" + healthslider.maxValue.ToString("0.");
    }
    
    private void SetTextAbsorption(float f)
    {
        textAbsoption.text = f.ToString("0.");
    }
    
    
    
    
    private void MoonlighterEffect_OnEffectReset(MoonlighterEffect obj)
    {
        // Restarts the drain from full when an effect resets; effects stored with a null tween are
        // ignored.
        if (_activeStatus.ContainsKey(obj) && _activeStatus[obj] != null)
        {
            _activeStatus[obj].Restart();
        }
    }

    private void MoonlighterEffect_OnEffectDestroyed(MoonlighterEffect obj)
    {
        // Only effects added on creation have icons, so destroying any other effect does nothing
        // here.
        if (_activeStatus.Remove(obj))
        {
            var trans = rectStatusParent.Find(obj.name);
            if (trans)
            {
                Destroy(trans.gameObject);
            }
        }
    }

    private void MoonlighterEffect_OnEffectCreated(MoonlighterEffect obj)
    {
        // Only player-targeted effects with a sprite get an icon.
        if(!obj.sprite || obj.target != MoonlighterEffect.EffectDamageTarget.Player)
            return;
        // A grey copy of the sprite sits behind a coloured child whose vertical fill drains from 1
        // to 0 over the effect's duration.
        var rectTransform = rectStatusParent.AddChild(obj.name, true, new[] { typeof(RectTransform) }).GetComponent<RectTransform>();
        var statusImage = rectTransform.gameObject.AddComponent<Image>();
        statusImage.sprite = obj.sprite;
        statusImage.color = Color.gray;
        statusImage.SetNativeSize();
        var statusFillImage = rectTransform.AddChild(obj.name, true, new[] { typeof(RectTransform), typeof(Image) }).GetComponent<Image>();
        statusFillImage.sprite = obj.sprite;
        statusFillImage.SetNativeSize();
        statusFillImage.type = Image.Type.Filled;
        statusFillImage.fillMethod = Image.FillMethod.Vertical;
        float duration = obj.GetDuration();
        if (duration > 0)
        {
            statusFillImage.fillAmount = 1;
            // SetUpdate(false) makes the drain follow scaled time, unlike the bar tweens.
            _activeStatus.Add(obj,statusFillImage.DOFillAmount(0,duration).SetUpdate(false).SetEase(Ease.Linear));
        }
        else
        {
            _activeStatus.Add(obj, null);
        }
    }
}
