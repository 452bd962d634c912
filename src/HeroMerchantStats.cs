/*
 * Keeps the hero's stats as Stat objects whose bounds come from Constants. Init has to run before
 * anything else: it builds every stat, routes health changes to death detection, loads gold from
 * the current game slot, refreshes the HUD and routes gold changes to achievements. Invincibility
 * is represented by clearing currentHealth.variableStat, which can be restored later by a DOTween
 * delayed call, and each change is announced through the static OnBecameInvincible event. Die
 * resets controller state through the HeroMerchant singleton.
 */
using System;
using UnityEngine;
using DG.Tweening;
using EvsaLin.Platforms;

public class HeroMerchantStats : MonoBehaviour {
    public Stat gold;
    public Stat slimeCoins;

    // health
    public Stat fullHealth;
    public Stat currentHealth;

    // other game stats
    public Stat speed;
    public Stat intelligence;
    public Stat strength;
    public Stat defense;
    public Stat absorption;
    public Stat shield;

    public static event Action<bool> OnBecameInvincible;

    private Tween _tweenInvincible = null;

    /// <summary>
    /// ObscuredBool comes from the anti-cheat library, so reads elsewhere cast it to bool.
    /// </summary>
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool isDead;

    public void Init() {
        // Arguments follow the key names: maximum, minimum, then starting value.
        gold = new Stat(Constants.GetFloat("kMaxGold"), Constants.GetFloat("kMinGold"), Constants.GetFloat("kInitGold"));
        slimeCoins = new Stat(Constants.GetFloat("kMaxSlimeCoins"), Constants.GetFloat("kMinSlimeCoins"), Constants.GetFloat("kInitSlimeCoins"));

        fullHealth = new Stat(Constants.GetFloat("kMaxHealth"), Constants.GetFloat("kMinHealth"), Constants.GetFloat("kBaseHealth"));
        // Built from the same keys as fullHealth, so both start at kBaseHealth.
        currentHealth = new Stat(Constants.GetFloat("kMaxHealth"), Constants.GetFloat("kMinHealth"), Constants.GetFloat("kBaseHealth"));
        speed = new Stat(Constants.GetFloat("kMaxSpeed"), Constants.GetFloat("kMinSpeed"), Constants.GetFloat("kBaseSpeed"));

        intelligence = new Stat(Constants.GetFloat("kMaxIntelligence"), Constants.GetFloat("kMinIntelligence"), Constants.GetFloat("kBaseIntelligence"));
        strength =  new Stat(Constants.GetFloat("kMaxStrength"), Constants.GetFloat("kMinStrength"), Constants.GetFloat("kBaseStrength"));

        defense = new Stat(Constants.GetFloat("kMaxDefense"), Constants.GetFloat("kMinDefense"), Constants.GetFloat("kBaseDefense"));
        absorption = new Stat(Constants.GetFloat("kMaxAbsorption"), Constants.GetFloat("kMinAbsorption"), Constants.GetFloat("kBaseAbsorption"));

        shield = new Stat(Constants.GetFloat("kMaxShield"), Constants.GetFloat("kMinShield"), Constants.GetFloat("kBaseShield"));

        // Any health value at or below kMinHealth reaches Die through HealthValueChanged.
        currentHealth.OnStateUpdated += HealthValueChanged;

        isDead = false;

        // Gold is loaded before OnGoldStateUpdated is attached, so this assignment cannot reach
        // the achievement handler.
        gold.Value = GameManager.Instance.currentGameSlot.willGold;
        GUIManager.Instance.HUDSPanel.GetComponent<HUDManager>().UpdateGoldQuantity(0, gold.Value, true);

        gold.OnStateUpdated += OnGoldStateUpdated;
        slimeCoins.OnStateUpdated += OnSlimeCoinsUpdated;
    }

    void OnGoldStateUpdated(float gold)
    {
        if(gold >= 5000)
        {
            Platform.Achievements.UnlockAchievement("GOLD_QUANTITY_I");
            if (gold >= 50000)
            {
                Platform.Achievements.UnlockAchievement("GOLD_QUANTITY_II");
                if (gold >= 100000)
                {
                    Platform.Achievements.UnlockAchievement("GOLD_QUANTITY_III");
                    if (gold >= 1000000)
                        Platform.Achievements.UnlockAchievement("GOLD_QUANTITY_IV");
                }
            }
        }
    }

    void OnSlimeCoinsUpdated(float coins)
    {
    }

    /// <summary>
    /// Any pending timer is killed first, so the latest call wins; for example, SetInvencible(2)
    /// followed by SetInvencible(0) leaves the hero invincible with no timer at all.
    /// </summary>
    public void SetInvencible(float time = 0f)
    {
        if (_tweenInvincible != null)
        {
            _tweenInvincible.Kill();
            _tweenInvincible = null;
        }

        // Invincibility is represented only by this flag.
        currentHealth.variableStat = false;

        if(time > 0){
            _tweenInvincible = DOVirtual.DelayedCall(time, SetVencible);
        }

        if (OnBecameInvincible != null)
            OnBecameInvincible(true);
    }

    /// <summary>
    /// Killing the tween here means an early call ends invincibility and the delayed call cannot
    /// fire afterwards.
    /// </summary>
    public void SetVencible()
    {
        if (_tweenInvincible != null)
        {
            _tweenInvincible.Kill();
            _tweenInvincible = null;
        }

        currentHealth.variableStat = true;

        if (OnBecameInvincible != null)
            OnBecameInvincible(false);

    }

    public void RecoverAllHealth()
    {
        isDead = false;

        // The flag is saved, then restored after the write, so healing works during invincibility
        // without ending it.
        bool changableStat = currentHealth.variableStat;

        currentHealth.variableStat = true;

        // Fills to the Stat's maxValue bound, not to fullHealth.Value.
        currentHealth.Value = currentHealth.maxValue;

        currentHealth.variableStat = changableStat;
    }

    public void HealthValueChanged(float newtHealthValue)
    {
        // The isDead guard keeps repeated low-health updates from running Die more than once.
        if (!isDead && newtHealthValue <= Constants.GetFloat("kMinHealth")){
            Die();
        }
    }

    public void MaxHealthValueChanged(float newMaxHealthValue)
    {
        // Applies the same death check to a new maximum health value.
        if (!isDead && newMaxHealthValue <= Constants.GetFloat("kMinHealth")){
            Die();
        }
    }

    public void Die()
    {
        isDead = true;

        HeroMerchant.Instance.heroMerchantController.StopMovement();
        HeroMerchant.Instance.heroMerchantController.ResetCurrentWeaponAnimator();
        HeroMerchant.Instance.heroMerchantController.ResetCharacterSecondaryAttacks();

        HeroMerchant.Instance.heroMerchantController.SetArmorAnimatorTrigger("Death");

        HeroMerchant.Instance.heroMerchantController.HideHeroMerchantArmor();

        HeroMerchant.Instance.heroMerchantController.secondaryAttackReady = false;

        HeroMerchant.Instance.heroMerchantController.PlayDeathAnimation();

        // With a time of 0 no restore timer is scheduled, so health stays locked after death until
        // SetVencible or RecoverAllHealth is used.
        SetInvencible(0f);

        HeroMerchant.Instance.heroMerchantController.ResetSpeedFactor();

        HeroMerchant.Instance.heroMerchantController.StopVibration();

        HeroMerchant.Instance.heroMerchantController.DisableAbilityTrail();


        HeroMerchant.Instance.heroMerchantController.isTrapped = false;

        HeroMerchant.Instance.heroMerchantController.DisableAbilityTrail();
    }

    public void ReturnToShop()
    {
        // Armor is hidden before the town scene load starts.
        HeroMerchant.Instance.heroMerchantController.HideHeroMerchantArmor();
        GameManager.Instance.LoadTownSceneFromDungeon(false);
    }

    void OnDestroy()
    {
        gold.OnStateUpdated -= OnGoldStateUpdated;
        slimeCoins.OnStateUpdated -= OnSlimeCoinsUpdated;
    }
}
