/*
 * Mirrors achievement unlocks and stat changes into Steam user stats, and every ten seconds
 * unlocks the two meta achievements once their sets are complete. Start waits for the platform
 * controller, registers the Steam callbacks and then runs the meta-achievement loop. Each override
 * first updates the base state, then sets the value in Steam, then starts the shared store
 * coroutine if none is running, so at most one store loop is active. LoadStats sets
 * m_bRequestStats through DisplaySteamAchievementsAndStatsState, and Update then requests current
 * stats until Steam accepts the request. OnUserStatsReceived copies Steam's achieved flags back
 * into achievementProgression.
 */
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EvsaLin.Platforms
{
	public class CustomSteamAchievementController : BaseAchievementController
    {
        private IPlatformController controller;
        /// <summary>
        /// Null while no store is pending; each mutator checks it so changes made during a pending
        /// store join that store instead of starting a second loop.
        /// </summary>
        private Coroutine m_StoreStatsCoroutine;
        private CGameID m_GameID;
        /// <summary>
        /// Maps achievement Id to its database entry so Steam's achievement names can be looked up
        /// in OnUserStatsReceived; Dictionary.Add throws on a duplicate Id.
        /// </summary>
        private Dictionary<string, Achievement> _achievementById = new Dictionary<string, Achievement>();
        protected Callback<UserStatsReceived_t> m_UserStatsReceived;
	    protected Callback<UserStatsStored_t> m_UserStatsStored;
	    protected Callback<UserAchievementStored_t> m_UserAchievementStored;
        /// <summary>
        /// Set by DisplaySteamAchievementsAndStatsState and consumed by Update, which keeps it true
        /// until RequestCurrentStats returns true.
        /// </summary>
        private bool m_bRequestStats;

        public override void Init(AchievementDatabase database)
        {
            base.Init(database);
            // Cleared first so a second Init does not fail on keys left from the previous
            // database.
            _achievementById.Clear();
            for(int i=0; i<database.achievements.Length; ++i)
            {
                _achievementById.Add(database.achievements[i].Id, database.achievements[i]);
            }
        }

		/// <summary>
		/// Unity runs an IEnumerator Start as a coroutine, so the waits below happen across frames
		/// without blocking.
		/// </summary>
		private IEnumerator Start()
        {
            while(!Platform.IsControllerInitialized)
            {
                yield return null;
            }

            controller = Platform.Controller;

            while(!controller.Initialized)
            {
                yield return null;
            }
                
            // Used by the callbacks to drop results whose game id differs from this app's.
            m_GameID = new CGameID(SteamUtils.GetAppID());
			// The callback objects are kept in fields so the registrations stay referenced for the
			// component's lifetime.
			m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
			m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
			m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
            
            WaitForSeconds wait = new WaitForSeconds(10);

            // The condition is checked after each ten-second wait, so turning the component off
            // ends the loop at the next pass.
            while(enabled)
            {
                //Check all - 100 progress achievements for ALL_ACHIEVEMENTS
                bool allBut100 = true;
                foreach(Achievement achievement in database.achievements)
                {
                    if(achievement.Id == "ALL_ACHIEVEMENTS")
                    {
                        continue;
                    }

                    // Stops at the first achievement below 100; for progressions 100, 100, 40 the
                    // flag turns false on the third and the loop breaks. ALL_ACHIEVEMENTS is
                    // skipped above so its own progress cannot block itself.
                    allBut100 &= achievementProgression[achievement] == 100;

                    if(!allBut100)
                    {
                        break;
                    }
                }

                if(allBut100)
                {
                    // Once the condition holds, this call repeats on every pass, each time setting
                    // the achievement in Steam and scheduling a store.
                    UnlockAchievement("ALL_ACHIEVEMENTS");
                }

                //Check all - 100 progress achievements for ALL_EXPANSION_ACHIEVEMENTS
                bool allBut100DLC = true;
                // Same check as above, over the first extension database and its
                // ALL_EXPANSION_ACHIEVEMENTS entry.
                foreach(Achievement achievement in databaseExtensions[0].achievements)
                {
                    if(achievement.Id == "ALL_EXPANSION_ACHIEVEMENTS")
                    {
                        continue;
                    }

                    allBut100DLC &= achievementProgression[achievement] == 100;

                    if(!allBut100DLC)
                    {
                        break;
                    }
                }

                if(allBut100DLC)
                {
                    UnlockAchievement("ALL_EXPANSION_ACHIEVEMENTS");
                }
                
                yield return wait;
            }
        }

		public override void SetStatValue(string statID, float value)
		{
			base.SetStatValue(statID, value);
            // SetStat changes only Steam's local copy; the value reaches the server when
            // StoreStatsCoroutine's StoreStats call succeeds.
            SteamUserStats.SetStat(statID, value);
            
            if (m_StoreStatsCoroutine == null)
            {
                m_StoreStatsCoroutine = StartCoroutine(StoreStatsCoroutine());
            }
		}
		public override void AddToStatValue(string statID, float value)
        {
            base.AddToStatValue(statID, value);
            // Sends whatever GetStatValue reports after the base addition rather than the delta,
            // so Steam holds the total.
            SteamUserStats.SetStat(statID, GetStatValue(statID));

            if (m_StoreStatsCoroutine == null)
            {
                m_StoreStatsCoroutine = StartCoroutine(StoreStatsCoroutine());
            }
        }

		public override void LoadStats(Dictionary<string, float> localStats, Dictionary<string, float> globalStats)
        {
            Debug.LogFormat("CustomSteamAchievementController.LoadStats");
			base.LoadStats(localStats, globalStats);
            Debug.LogFormat("CustomSteamAchievementController.LoadStats - LocalStats");
			// Iterates the base fields, not the parameters, so Steam receives the stats as the
			// base class stored them.
			foreach (string key in this.localStats.Keys)
			{
                Debug.LogFormat("CustomSteamAchievementController.LoadStats - ({0} - {1})", key, this.localStats[key]);
                SteamUserStats.SetStat(key, this.localStats[key]);
			}
            Debug.LogFormat("CustomSteamAchievementController.LoadStats - GlobalStats");
            foreach (string key in this.globalStats.Keys)
			{
                Debug.LogFormat("CustomSteamAchievementController.LoadStats - ({0} - {1})", key, this.globalStats[key]);
                SteamUserStats.SetStat(key, this.globalStats[key]);
			}
            if(m_StoreStatsCoroutine == null)
            {
                m_StoreStatsCoroutine = StartCoroutine(StoreStatsCoroutine());
            }
            // Asks Update to fetch Steam's current stats, whose callback syncs achieved flags back
            // into achievementProgression.
            DisplaySteamAchievementsAndStatsState();
        }

        /// <summary>
        /// Yields before each attempt, so changes made in the same frame go out in one StoreStats
        /// call; StoreStats is retried every frame until it returns true.
        /// </summary>
        IEnumerator StoreStatsCoroutine()
        {
            bool storeStats = false;
            while(!storeStats)
            {
                yield return null;
                storeStats = SteamUserStats.StoreStats();
                Debug.Log("Requested Steam Store stats!" + storeStats);
            }
            // Clearing the field lets the next stat or achievement change start a new store loop.
            m_StoreStatsCoroutine = null;
        }

        public override void UnlockAchievement(string achievementID)
        {
            base.UnlockAchievement(achievementID);
			SteamUserStats.SetAchievement(achievementID);

            if(m_StoreStatsCoroutine == null)
			{
				m_StoreStatsCoroutine = StartCoroutine(StoreStatsCoroutine());
			}
        }

		/// <summary>
		/// Only logs the store outcome; no state changes on failure.
		/// </summary>
		private void OnUserStatsStored(UserStatsStored_t pCallback)
		{
			// we may get callbacks for other games' stats arriving, ignore them
			if ((ulong)m_GameID == pCallback.m_nGameID)
			{
				if (EResult.k_EResultOK == pCallback.m_eResult)
				{
					Debug.Log("StoreStats - success");
				}
				else if (EResult.k_EResultInvalidParam == pCallback.m_eResult)
				{
					// One or more stats we set broke a constraint.
					Debug.Log("StoreStats - some failed to validate");
				}
				else
				{
					Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
				}
			}
		}

		private void OnAchievementStored(UserAchievementStored_t pCallback)
		{
			// we may get callbacks for other games' stats arriving, ignore them
			if ((ulong)m_GameID == pCallback.m_nGameID)
			{
				// A zero maximum marks a full unlock; any other value is a progress report with
				// current and maximum.
				if (0 == pCallback.m_nMaxProgress)
				{
					Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
				}
				else
				{
					Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
				}
			}
		}

        /// <summary>
        /// Does nothing until Start has fetched an initialized controller.
        /// </summary>
        private void Update()
		{
			if (controller == null || !controller.Initialized)
				return;

			if (m_bRequestStats)
			{
				if (!controller.Initialized)
				{
					m_bRequestStats = false;
					return;
				}

				bool bSuccess = SteamUserStats.RequestCurrentStats();

                Debug.Log("Requested Steam stats! " + bSuccess);
                // A false return leaves the flag set, so the request is retried on the next frame.
                m_bRequestStats = !bSuccess;
            }
        }

        /// <summary>
        /// Only sets the request flag; the Steam request itself is made from Update.
        /// </summary>
        public void DisplaySteamAchievementsAndStatsState()
		{
            if (!Platform.IsControllerInitialized)
            {
                Debug.Log("Steamworks not Initialized");
				return;
            }
			    
			m_bRequestStats = true;
		}

		private void OnUserStatsReceived(UserStatsReceived_t pCallback)
		{
            Debug.LogFormat("CustomSteamAchievementsController.OnUserStatsReceived - GameId: {0}, Callback.GameId: {1}", (ulong)m_GameID, pCallback.m_nGameID);
			if ((ulong)m_GameID == pCallback.m_nGameID)
            {
                Debug.LogFormat("CustomSteamAchievementsController.OnUserStatsReceived - Result: {0}", pCallback.m_eResult);
				if (EResult.k_EResultOK == pCallback.m_eResult)
				{
					Debug.Log("-- STEAM ACHIEVEMENTS AND STATS STATE --");
                    Debug.Log("----------------------------------------");
                    Debug.Log("-------------ACHIEVEMENTS---------------");
					string strItemState;
					// Walks Steam's own achievement list; names absent from _achievementById are
					// logged but change no progression.
					for (uint iAchievement = 0; iAchievement < SteamUserStats.GetNumAchievements(); iAchievement++)
					{
						string name = SteamUserStats.GetAchievementName(iAchievement);

						bool bItemIsAchieved = false;
						SteamUserStats.GetAchievement(name, out bItemIsAchieved);

						strItemState = "Achievement " + name + " is achieved? -> " + bItemIsAchieved;

                        if(bItemIsAchieved)
                        {
                            Achievement achievement = Achievement.None;
                            if(_achievementById.TryGetValue(name, out achievement))
                            {
                                // Only raises progress to 100 for achieved entries; achievements
                                // not achieved in Steam keep their local progression.
                                achievementProgression[achievement] = 100;
                            }
                        }

						Debug.Log(strItemState);
					}

                    Debug.Log("-------------STATS---------------");
					List<string> statsNames = new List<string>();
                    // Names come from both dictionaries, so a key present in both is queried and
                    // logged twice.
                    statsNames.AddRange(localStats.Keys);
                    statsNames.AddRange(globalStats.Keys);
                    Debug.Log("Number of stats: " + statsNames.Count);
                    for (int i = 0; i < statsNames.Count; i++)
					{
						float fStatValue = 0;
						SteamUserStats.GetStat(statsNames[i], out fStatValue);
						strItemState = "Stat " + statsNames[i] + " value is: " + fStatValue;
                        Debug.Log(strItemState);
                    }
                    Debug.Log("-- END OF STEAM ACHIEVEMENTS AND STATS STATE --");
                    Debug.Log("-----------------------------------------------");
				}
                else {
                    Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
                }
			}
		}

        /// <summary>
        /// Skips the unlock run while the platform controller reports it is not initialized.
        /// </summary>
        public void UnlockAllAchievementsBut100()
        {
            if(!controller.Initialized)
                return;
            
            StartCoroutine(UnlockAllAchievementsBut100Coroutine());
        }

        /// <summary>
        /// Unlocks each database achievement except ALL_ACHIEVEMENTS, two seconds apart; the log
        /// text is built before the unlock, so it shows whether the achievement was already at 100.
        /// </summary>
        public IEnumerator UnlockAllAchievementsBut100Coroutine()
        {
            Debug.Log("----- STEAM ACHIEVEMENTS UNLOCKING -----");
            Debug.Log("----------------------------------------");
            Debug.Log("-------------ACHIEVEMENTS---------------");
            WaitForSeconds wait = new WaitForSeconds(2);
            int i = 0;
            foreach(Achievement achievement in database.achievements)
			{
                if(achievement.Id != "ALL_ACHIEVEMENTS")
                {
                    string strItemState = "Unlocking Achievement " + achievement.Id + " with Name " + achievement.Name + " is achieved? -> " +  (achievementProgression[achievement] == 100);
                    UnlockAchievement(achievement.Id);
                    yield return wait;
				    i++;
				    Debug.Log(strItemState);
                }
			}
        }
    }
}
