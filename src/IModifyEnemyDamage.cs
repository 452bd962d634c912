/// <summary>
/// An amulet effect that changes the damage the hero takes. HeroMerchant adds the returned value to
/// the hit, after the hero's defense; a negative value lowers it.
/// </summary>
public interface IModifyEnemyDamage
{
    float GetEnemyExtraDamageValue(float actualAppliedDamage, HeroMerchant.DamageType damageType);
}
