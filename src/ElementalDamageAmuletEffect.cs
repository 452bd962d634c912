/*
 * Amulet effect that, while applied, listens to main and secondary weapon hits. On each hit it may
 * create the configured effect on the hit object when that object has an Enemy component, using
 * the hero merchant's stats.
 */
using UnityEngine;

public class ElementalDamageAmuletEffect : AmuletMoonlighterEffect
{
    [Range(0, 1)]
    public float probabilityOfEffect;

    [Header("Effect prefab")]
    public MoonlighterEffect effect;

    private HeroMerchant hero;

    protected override void ApplyToHeroMerchant(HeroMerchant merchant)
    {
        hero = merchant;

        Weapon.OnMainAttackHitEvent += OnHit;
        Weapon.OnSecondaryAttackHitEvent += OnHit;

        OnEffectEnabled();


        base.ApplyToHeroMerchant(merchant);
    }

    protected override void RemoveFromHeroMerchant()
    {
        Weapon.OnMainAttackHitEvent -= OnHit;
        Weapon.OnSecondaryAttackHitEvent -= OnHit;
        OnEffectDisabled();
        base.RemoveFromHeroMerchant();
    }

    protected void OnHit(Weapon wp, GameObject go)
    {
        float rnd = Random.value;
        // Random.value is in [0, 1] inclusive. A probability of 1 therefore always applies, and 0
        // applies only when the value is exactly 0.
        if (rnd <= probabilityOfEffect)
        {
            if (go.GetComponent<Enemy>() != null)
            {
                print("APPLYING EFFECT " + effect.gameObject.name);
                MoonlighterEffect.Create(effect, go, HeroMerchant.Instance.heroMerchantStats);
            }

        }
    }
}
