/// <summary>
/// The lightning band of a LightningBeam, also used alone for the mechanic sword's chain
/// lightning between two enemies.
/// </summary>
public class LightningBeamMesh : BeamMesh
{
}
