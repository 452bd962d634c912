using System;

namespace EvsaLin.Platforms
{
	/// <summary>
	/// A stat: a global one is shared by every save slot, a local one belongs to the slot.
	/// </summary>
	[Serializable]
	public struct AchievementStat
	{
		public string Id;
		public bool IsGlobal;
	}
}
