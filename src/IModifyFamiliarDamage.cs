/// <summary>
/// An effect that changes the damage a familiar deals. FamiliarBase adds the returned value of
/// every such effect to the familiar's base attack.
/// </summary>
public interface IModifyFamiliarDamage
{
    float GetFamiliarExtraDamageValue(float actualAppliedDamage);
}
