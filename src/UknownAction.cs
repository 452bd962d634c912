/// <summary>
/// An inventory slot action that never counts as equal to any other action.
/// </summary>
public class UknownAction : InventorySlotAction
{
	public override bool IsEqualTo(EffectAction other)
	{
		return false;
	}
}
