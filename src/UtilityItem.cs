/// <summary>
/// The three usable equipments shown in the utility slots beside the bag.
/// </summary>
public enum UtilityItem
{
	Mirror,
	Pendant,
	Emblem
}
