/// <summary>
/// A curse that explodes when a run ends, destroying what lies in its affected slots; the
/// dungeon results panel carries it out.
/// </summary>
public class ExplodeInventoryAction : InventorySlotAction
{
}
