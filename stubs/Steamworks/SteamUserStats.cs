// Stand-in for the Steamworks.NET plug-in (Steamworks.SteamUserStats): the user's stats and
// achievements live in memory for the run. RequestCurrentStats queues UserStatsReceived_t;
// StoreStats queues UserStatsStored_t and a UserAchievementStored_t for each achievement set since
// the last store. Every achievement name the game uses counts as defined.
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamUserStats
	{
		private static readonly Dictionary<string, float> _stats = new Dictionary<string, float>();
		private static readonly List<string> _achievementNames = new List<string>();
		private static readonly HashSet<string> _achieved = new HashSet<string>();
		private static readonly List<string> _unstoredAchievements = new List<string>();

		private static ulong GameId
		{
			get { return (ulong)new CGameID(SteamUtils.GetAppID()); }
		}

		public static bool RequestCurrentStats()
		{
			CallbackDispatcher.PostCallback(new UserStatsReceived_t { m_nGameID = GameId, m_eResult = EResult.k_EResultOK });
			return true;
		}

		public static bool SetStat(string pchName, float fData)
		{
			if (string.IsNullOrEmpty(pchName))
			{
				return false;
			}
			_stats[pchName] = fData;
			return true;
		}

		// False for a stat never set.
		public static bool GetStat(string pchName, out float pData)
		{
			return _stats.TryGetValue(pchName ?? string.Empty, out pData);
		}

		public static bool SetAchievement(string pchName)
		{
			if (string.IsNullOrEmpty(pchName))
			{
				return false;
			}
			Know(pchName);
			if (_achieved.Add(pchName))
			{
				_unstoredAchievements.Add(pchName);
			}
			return true;
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			pbAchieved = false;
			if (string.IsNullOrEmpty(pchName))
			{
				return false;
			}
			Know(pchName);
			pbAchieved = _achieved.Contains(pchName);
			return true;
		}

		public static uint GetNumAchievements()
		{
			return (uint)_achievementNames.Count;
		}

		public static string GetAchievementName(uint iAchievement)
		{
			return iAchievement < _achievementNames.Count ? _achievementNames[(int)iAchievement] : string.Empty;
		}

		public static bool StoreStats()
		{
			ulong gameId = GameId;
			foreach (string name in _unstoredAchievements)
			{
				CallbackDispatcher.PostCallback(new UserAchievementStored_t { m_nGameID = gameId, m_rgchAchievementName = name });
			}
			_unstoredAchievements.Clear();
			CallbackDispatcher.PostCallback(new UserStatsStored_t { m_nGameID = gameId, m_eResult = EResult.k_EResultOK });
			return true;
		}

		// The only player is this one.
		public static SteamAPICall_t GetNumberOfCurrentPlayers()
		{
			return CallbackDispatcher.PostCallResult(new NumberOfCurrentPlayers_t { m_bSuccess = 1, m_cPlayers = 1 });
		}

		private static void Know(string name)
		{
			if (!_achievementNames.Contains(name))
			{
				_achievementNames.Add(name);
			}
		}
	}
}
