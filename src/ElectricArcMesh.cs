/// <summary>
/// The short electric arc the recharger throws at a target.
/// </summary>
public class ElectricArcMesh : BeamMesh
{
}
