using System;
using System.Collections.Generic;

namespace EvsaLin.SaveData
{
	/// <summary>
	/// Root of the save file: the slots (a null entry is an empty slot) and the achievement stats
	/// shared by every slot.
	/// </summary>
	[Serializable]
	public class GameSaveData
	{
		public GameSlot[] gameSlots;
		public Dictionary<string, float> globalAchievementStats = new Dictionary<string, float>();

		public GameSaveData()
		{
			gameSlots = new GameSlot[0];
		}

		public GameSaveData(int slotCount)
		{
			gameSlots = new GameSlot[slotCount];
		}
	}
}
