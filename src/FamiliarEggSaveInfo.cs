using System;

/// <summary>
/// An egg that is hatching: the familiar, the calendar day it hatches on and the time of day it
/// was laid. A day has two hatching cycles, the morning and the afternoon.
/// </summary>
[Serializable]
public class FamiliarEggSaveInfo
{
	public FamiliarBase.Familiars familiar;
	public int hatchingDay;
	public DayTime dayTime;

	public FamiliarEggSaveInfo()
	{
	}

	public FamiliarEggSaveInfo(FamiliarBase.Familiars familiar, int hatchingDay, DayTime dayTime)
	{
		this.familiar = familiar;
		this.hatchingDay = hatchingDay;
		this.dayTime = dayTime;
	}

	/// <summary>
	/// Half days left until the hatching day at the time of day it was laid. For example, laid on
	/// day 10 in the morning with 3 hatching days, it reads 6 then and 5 that afternoon.
	/// </summary>
	public int GetRemainingHatchingCycles()
	{
		int hatchingCycle = hatchingDay * 2 + GetCycleOfDay(dayTime);
		int currentCycle = MoonlighterCalendar.TotalDays * 2 + GetCycleOfDay(TimeManagerV2.Instance.CurrrentDayTime);
		return hatchingCycle - currentCycle;
	}

	static int GetCycleOfDay(DayTime time)
	{
		return time == DayTime.Morning ? 0 : 1;
	}
}
