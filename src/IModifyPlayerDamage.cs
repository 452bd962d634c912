/// <summary>
/// An amulet effect that changes the damage the hero deals to an enemy. Enemy adds the returned
/// value to the hit, after the enemy's defense.
/// </summary>
public interface IModifyPlayerDamage
{
    float GetPlayerExtraDamageValue(float actualAppliedDamage, Enemy.EnemyDamageReceivedType damageType);
}
