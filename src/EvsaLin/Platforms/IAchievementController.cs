using System.Collections.Generic;

namespace EvsaLin.Platforms
{
	/// <summary>
	/// Stats and achievements: a main database plus expansions, stats that drive achievement
	/// progress, and direct unlocks. Local stats belong to the loaded save slot, global ones to
	/// every slot. A controller that keeps no stats loads nothing and hands back empty ones.
	/// </summary>
	public interface IAchievementController
	{
		void Init(AchievementDatabase database);
		void AddExpansion(AchievementDatabase database);
		float GetStatValue(string statID);
		void SetStatValue(string statID, float value);
		void AddToStatValue(string statID, float value);
		void UnlockAchievement(string achievementID);
		void ResetAchievementsAndStats();

		void LoadStats(Dictionary<string, float> localStats, Dictionary<string, float> globalStats)
		{
		}

		Dictionary<string, float> GetLocalStats()
		{
			return new Dictionary<string, float>();
		}

		Dictionary<string, float> GetGlobalStats()
		{
			return new Dictionary<string, float>();
		}
	}
}
