using System;

namespace Moonlighter.Shop
{
	/// <summary>
	/// A quest giver look: its voice, the kind of quest it hands out, the culture (dungeon) it
	/// belongs to and its weight in the roulette.
	/// </summary>
	[Serializable]
	public class QuestVisitorGenerationParams : AnimatorVisitorGenerationParams
	{
		public bool isMale = true;
		public QuestVisitorMind.QuestVisitorType questVisitorType;
		public ItemMaster.Culture culture;
		public float weight = 1f;
	}
}
