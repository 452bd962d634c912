/// <summary>
/// Plain pairing of a target point with a chest, no behaviour.
/// </summary>
public class ChestVisitorSlot
{
    #region Instance Fields
    public TargetPoint target;
    public Chest chest;
    #endregion
}
