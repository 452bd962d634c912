/// <summary>
/// The two halves of the game day: the shop opens in the morning, and the afternoon is the night.
/// Day and Night are the same two values under the names some callers use.
/// </summary>
public enum DayTime
{
	Morning,
	Afternoon,
	Day = Morning,
	Night = Afternoon
}
