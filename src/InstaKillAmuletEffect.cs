/*
 * While applied, listens to both main and secondary weapon hit events and, with probability
 * probabilityOfEffect per hit, deals infinite damage to the struck enemy unless it is a boss or
 * mini-boss. Applying subscribes and removing unsubscribes, so the two calls must stay paired to
 * avoid duplicate or lingering handlers.
 */
using UnityEngine;

public class InstaKillAmuletEffect : AmuletMoonlighterEffect
{
    [Range(0, 1)]
    public float probabilityOfEffect;

    [Header("Effect prefab")]
    public MoonlighterEffect effect;

    HeroMerchant hero;

    protected override void ApplyToHeroMerchant(HeroMerchant merchant)
    {
        print("Apply");
        hero = merchant;
        Weapon.OnMainAttackHitEvent += OnHit;
        Weapon.OnSecondaryAttackHitEvent += OnHit;

        OnEffectEnabled();
        base.ApplyToHeroMerchant(merchant);
    }

    protected override void RemoveFromHeroMerchant()
    {
        print("Remove");
        Weapon.OnMainAttackHitEvent -= OnHit;
        Weapon.OnSecondaryAttackHitEvent -= OnHit;

        OnEffectDisabled();
        base.RemoveFromHeroMerchant();
    }

    protected void OnHit(Weapon wp, GameObject go)
    {
        float rand = Random.value;
        Enemy enemy = go.GetComponent<Enemy>();
        // Random.value is in 0..1 inclusive, so 0.25 kills on about one eligible hit in four and 1
        // kills on every eligible hit.
        if (rand <= probabilityOfEffect && enemy != null && !enemy.IsBoss() && !enemy.IsMiniBoss)
        {
            enemy.DealDamageToEnemy(float.PositiveInfinity, null, Enemy.EnemyDamageReceivedType.Normal);
        }
    }
}
