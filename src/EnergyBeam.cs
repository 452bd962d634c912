/// <summary>
/// The energy beam of the fire rhombus and of the patrol golem's front attack, which sweeps it
/// by tweening its angle.
/// </summary>
public class EnergyBeam : Beam
{
}
