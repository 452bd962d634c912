using System;

namespace EvsaLin.Platforms
{
	/// <summary>
	/// A set of achievements and the stats they count on; the game and each expansion have one.
	/// </summary>
	[Serializable]
	public class AchievementDatabase
	{
		public Achievement[] achievements = new Achievement[0];
		public AchievementStat[] achievementStats;
	}
}
