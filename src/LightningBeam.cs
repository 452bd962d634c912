/// <summary>
/// The oscillator's lightning beam, fired in a given direction.
/// </summary>
public class LightningBeam : Beam
{
    public void StartBeamAttack(float angle)
    {
        this.angle = angle;
        StartBeamAttack();
    }
}
