using System;

namespace EvsaLin.Platforms
{
	/// <summary>
	/// An achievement: unlocked directly when StatID is empty, otherwise when the stat reaches
	/// StatRequirement. A value, so it can key a dictionary; None has an empty Id.
	/// </summary>
	[Serializable]
	public struct Achievement
	{
		public static readonly Achievement None = new Achievement { Id = string.Empty, Name = string.Empty, Description = string.Empty, StatID = string.Empty, StatRequirement = 0f };

		public string Id;
		public string Name;
		public string Description;
		public string StatID;
		public float StatRequirement;
	}
}
