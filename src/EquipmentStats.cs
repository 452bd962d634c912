/*
 * Keeps the summed stat modifier of one equipment piece and applies it to the hero's stats as
 * differences. The per-stat added fields record what is currently on the hero, so
 * AddToHeroMerchant adds only modificator minus applied amounts and repeated calls do not stack.
 * While applied, AddModificator and RemoveModificator rerun that step on the remembered hero stats
 * so changes show at once; SubtractToHeroMerchant takes back exactly the recorded amounts and
 * clears the record. Health goes to the max value of currentHealth and armor to defense.
 */
using UnityEngine;

public class EquipmentStats : MonoBehaviour
{
    /// <summary>
    /// True from AddToHeroMerchant until SubtractToHeroMerchant.
    /// </summary>
    bool _Added;

    HeroMerchantStats _HeroMerchantStats;

    public StatsModificator modificator;

    float _HealthAdded;
    float _StrengthAdded;
    float _DefenseAdded;
    float _SpeedAdded;
    float _IntelligenceAdded;
    float _KarmaAdded;

    /// <summary>
    /// modificator is created only here, so AddModificator needs Awake to have run.
    /// </summary>
    public virtual void Awake()
    {
        modificator = new StatsModificator();
    }

    public void AddModificator(StatsModificator mod)
    {
        bool isAdded = _Added;
        HeroMerchantStats preivousStatsClone = _HeroMerchantStats;

        this.modificator.health += mod.health;
        this.modificator.strength += mod.strength;
        this.modificator.armor += mod.armor;
        this.modificator.speed += mod.speed;
        this.modificator.intelligence += mod.intelligence;

        // Example: with strength 5 applied, adding a mod of 2 makes modificator.strength 7, and
        // the rerun adds only 7 - 5 = 2 to the hero.
        if (isAdded)
        {
            AddToHeroMerchant(preivousStatsClone);
        }

    }
    public void RemoveModificator(StatsModificator mod)
    {
        HeroMerchantStats preivousStatsClone = _HeroMerchantStats;

        this.modificator.health -= mod.health;
        this.modificator.strength -= mod.strength;
        this.modificator.armor -= mod.armor;
        this.modificator.speed -= mod.speed;
        this.modificator.intelligence -= mod.intelligence;

        // After a subtraction the rerun finds negative differences, so the hero loses just the
        // removed amounts.
        if (_Added)
        {
            AddToHeroMerchant(preivousStatsClone);
        }
    }

    public void AddToHeroMerchant(HeroMerchantStats heroMerchantStats)
    {
        _Added = true;
        _HeroMerchantStats = heroMerchantStats;

        // Differences from the last application; each is zero when nothing changed since then.
        float healthToAdd = modificator.health - _HealthAdded;
        float strengthToAdd = modificator.strength - _StrengthAdded;
        float defenseToAdd = modificator.armor - _DefenseAdded;
        float speedToAdd = modificator.speed - _SpeedAdded;
        float intelligenceToAdd = modificator.intelligence - _IntelligenceAdded;

        Stat currentHealth = heroMerchantStats.currentHealth;
        currentHealth.maxValue += healthToAdd;

        Stat strength = heroMerchantStats.strength;
        strength.Value += strengthToAdd;

        Stat defense = heroMerchantStats.defense;
        defense.Value += defenseToAdd;

        Stat speed = heroMerchantStats.speed;
        speed.Value += speedToAdd;

        Stat intelligence = heroMerchantStats.intelligence;
        intelligence.Value += intelligenceToAdd;

        _HealthAdded = modificator.health;
        _StrengthAdded = modificator.strength;
        _DefenseAdded = modificator.armor;
        _SpeedAdded = modificator.speed;
        _IntelligenceAdded = modificator.intelligence;
    }

    public void SubtractToHeroMerchant(HeroMerchantStats heroMerchantStats)
    {
        // Does nothing when not applied, so a second call removes nothing more.
        if (_Added)
        {
            _Added = false;
            _HeroMerchantStats = null;

            if (_HealthAdded != 0)
            {
                Stat currentHealth = heroMerchantStats.currentHealth;
                currentHealth.maxValue -= _HealthAdded;
            }

            if (_StrengthAdded != 0)
            {
                Stat strength = heroMerchantStats.strength;
                strength.Value -= _StrengthAdded;
            }

            if (_DefenseAdded != 0)
            {
                Stat defense = heroMerchantStats.defense;
                defense.Value -= _DefenseAdded;
            }

            if (_SpeedAdded != 0)
            {
                Stat speed = heroMerchantStats.speed;
                speed.Value -= _SpeedAdded;
            }

            if (_IntelligenceAdded != 0)
            {
                Stat intelligence = heroMerchantStats.intelligence;
                intelligence.Value -= _IntelligenceAdded;
            }

            // Cleared so the next AddToHeroMerchant applies the full modificator again.
            SetAddedValuesToZero();
        }
    }

    private void SetAddedValuesToZero()
    {
        _HealthAdded = 0;
        _StrengthAdded = 0;
        _DefenseAdded = 0;
        _SpeedAdded = 0;
        _IntelligenceAdded = 0;
    }

}
