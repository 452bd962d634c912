/*
 * Satisfies the achievement interface with empty members: stat changes, unlocks, resets and
 * databases are discarded, and GetStatValue reports 0 for every stat.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EvsaLin.Platforms
{
	public class SwitchAchievementController : IAchievementController
	{		
		public void AddToStatValue(string statID, float value)
		{
		}

		public void SetStatValue(string statID, float value)
		{
		}

		public void UnlockAchievement(string achievementID)
		{
		}

		public void ResetAchievementsAndStats()
		{
		}

		public float GetStatValue(string statID)
		{
            return 0;
		}

		#region IAchievementController implementation

		public void Init (AchievementDatabase database)
		{
		}

		#endregion
		#region IAchievementController implementation
		public void AddExpansion (AchievementDatabase database)
		{
		}
		#endregion
	}
}
