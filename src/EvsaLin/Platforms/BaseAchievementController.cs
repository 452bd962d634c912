/*
 * Tracks achievement stats and percentage progress for one main achievement database plus any
 * expansions. Init and AddExpansion register each database's stats at 0 in a local (per save slot)
 * or global map, and link every achievement to the stat it depends on. SetStatValue,
 * AddToStatValue and LoadStats write stats and then recompute the percentage of every linked
 * achievement. A changed percentage goes to UpdateAchievementProgress, which unlocks at 100
 * through the overridable UnlockAchievement. Before any database is registered, GetStatValue
 * returns -1 and the two stat setters store nothing.
 */
using System.Collections.Generic;

namespace EvsaLin.Platforms
{
    public class BaseAchievementController : UnityEngine.MonoBehaviour, IAchievementController
    {
        /// <summary>
        /// Main database; GetAchievementByID searches it before any expansion.
        /// </summary>
        protected AchievementDatabase database;
        /// <summary>
        /// Expansions in the order they were added; GetAchievementByID searches them after the main
        /// database.
        /// </summary>
        protected List<AchievementDatabase> databaseExtensions = new List<AchievementDatabase>();

        /// <summary>
        /// Stats of the current save slot; LoadStats sets any of these that the loaded data lacks
        /// back to 0.
        /// </summary>
        protected Dictionary<string, float> localStats = new Dictionary<string, float>();
        /// <summary>
        /// Stats shared across slots; when an ID is in both maps, reads and writes use the local
        /// entry.
        /// </summary>
        protected Dictionary<string, float> globalStats = new Dictionary<string, float>();
        /// <summary>
        /// Maps a stat ID to the achievements whose progress is computed from that stat's value.
        /// </summary>
        protected Dictionary<string, List<Achievement>> achievementsByStat = new Dictionary<string, List<Achievement>>();
        /// <summary>
        /// Last stored progress percentage per achievement; each registered achievement gets an
        /// entry at 0.
        /// </summary>
        protected Dictionary<Achievement, uint> achievementProgression = new Dictionary<Achievement, uint>();

        public virtual void Init(AchievementDatabase database)
        {
            this.database = database;

            // Clearing before registering means a repeated Init drops earlier stat values and
            // progress instead of merging them.
            this.localStats.Clear();
            this.globalStats.Clear();
            this.achievementsByStat.Clear();
            this.achievementProgression.Clear();

            this.RegisterStats(database);
            this.RegisterAchievements(database);
        }

        public virtual void AddExpansion(AchievementDatabase database)
        {
            this.databaseExtensions.AddUnique(database);

            // Registration runs whatever AddUnique does with the list. RegisterStats only adds
            // missing IDs at 0, so a stat the expansion shares with an earlier database keeps its
            // current value.
            this.RegisterStats(database);
            this.RegisterAchievements(database);
        }

        public Achievement GetAchievementByID(string achievementID)
        {
            // Stays Achievement.None when no database has the ID, so a miss is reported by
            // returning Achievement.None.
            Achievement achievement = Achievement.None;
            
            // Search for achievement in the main database.
            if (!SearchForAchieventInDatabase(achievementID, this.database, ref achievement))
            {
                // Runs only when the main database missed, and stops at the first expansion
                // holding the ID, so an ID repeated across expansions resolves to the one added
                // earliest.
                for (int i = 0; i < this.databaseExtensions.Count; i++)
                {
                    if (SearchForAchieventInDatabase(achievementID, this.databaseExtensions[i], ref achievement))
                    {
                        break;
                    }
                }
            }

            return achievement;
        }

        /// <summary>
        /// Searches for an Achievement within a given database. If the passed result has already been found,
        /// it returns true without searching. Otherwise it searches within the passed database and returns false
        /// if not found. This allows the caller to continue searching in other databases.
        /// </summary>
        /// <param name="achievementId">The ID of the Achievement to search for.</param>
        /// <param name="database">The database to search within.</param>
        /// <param name="result">The found Achievement result, or Achievement.None if it is not found.</param>
        /// <returns>True if it finds an Achievement within the given database, determined by comparing its ID.</returns>
        private bool SearchForAchieventInDatabase(string achievementId, AchievementDatabase database, ref Achievement result)
        {
            if (result.Id != Achievement.None.Id)
            {
                return true;
            }
            
            result = Achievement.None;
            
            // Linear scan using case-sensitive string equality on Id; the first matching array
            // entry wins.
            for (int i = 0; i < database.achievements.Length; i++)
            {
                if (database.achievements[i].Id == achievementId)
                {
                    result = database.achievements[i];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Existing keys are overwritten and unknown keys are added, so loaded data can bring in
        /// stat IDs that no database declared; a local stat the given ones lack goes back to 0, as
        /// local stats belong to the loaded slot. Each loaded value is pushed into every achievement
        /// tied to that stat. Global stats run second, so for a key present in both, progress ends
        /// up computed from the global value.
        /// </summary>
        public virtual void LoadStats(Dictionary<string, float> localStats, Dictionary<string, float> globalStats)
        {
            if (localStats != null)
            {
                List<string> keys = new List<string>(localStats.Keys);
                keys.AddRange(new List<string>(this.localStats.Keys).FindAll(x => !localStats.ContainsKey(x)));

                for (int i = 0; i < keys.Count; i++)
                {
                    string key = keys[i];
                    float value = localStats.ContainsKey(key) ? localStats[key] : 0f;

                    if (!this.localStats.ContainsKey(key))
                    {
                        this.localStats.Add(key, value);
                    }
                    else
                    {
                        this.localStats[key] = value;
                    }

                    if (this.achievementsByStat.ContainsKey(key))
                    {
                        this.achievementsByStat[key].ForEach(x =>
                        {
                            this.UpdateAchievementProgressIfNeeded(x, value);
                        });
                    }
                }
            }

            if (globalStats != null)
            {
                // Only keys present in the loaded data are touched here, so a global stat absent
                // from it keeps its current value, unlike in the local pass above.
                List<string> keys = new List<string>(globalStats.Keys);

                for (int i = 0; i < keys.Count; i++)
                {
                    string key = keys[i];
                    float value = globalStats[key];

                    if (!this.globalStats.ContainsKey(key))
                    {
                        this.globalStats.Add(key, value);
                    }
                    else
                    {
                        this.globalStats[key] = value;
                    }

                    if (this.achievementsByStat.ContainsKey(key))
                    {
                        this.achievementsByStat[key].ForEach(x =>
                        {
                            this.UpdateAchievementProgressIfNeeded(x, value);
                        });
                    }
                }
            }
        }

        private void UpdateAchievementProgressIfNeeded(Achievement achievement, float value)
        {
            // Progress is the percentage of StatRequirement, truncated by the uint cast and held at
            // 100 once the requirement is reached. For example, value 7 with requirement 20 gives 35.
            uint achievementProgress = (uint)System.Math.Min(100f, (value / achievement.StatRequirement) * 100);

            // Only a change in the truncated percentage is forwarded. With requirement 20, moving
            // from 7 to 7.1 still gives 35 and makes no call. Once progress is 100, any later
            // value at or above 20 also makes no call, so the unlock is not repeated.
            if (achievementProgress != this.achievementProgression[achievement])
            {
                this.UpdateAchievementProgress(achievement, achievementProgress);
            }
        }

        public virtual Dictionary<string, float> GetLocalStats()
        {
            // Returns the live dictionary, not a copy; changes made through it skip the progress
            // recalculation that SetStatValue performs.
            return this.localStats;
        }

        public virtual Dictionary<string, float> GetGlobalStats()
        {
            return this.globalStats;
        }

        /// <summary>
        /// Zeroes every stat value in both maps but keeps the keys, and leaves stored achievement
        /// progress as it is.
        /// </summary>
        public virtual void ResetAchievementsAndStats()
        {
            if (localStats != null)
            {
                List<string> keys = new List<string>(localStats.Keys);

                for (int i = 0; i < keys.Count; i++)
                {
                    string key = keys[i];

                    localStats[key] = 0f;
                }
            }

            if (globalStats != null)
            {
                List<string> keys = new List<string>(globalStats.Keys);

                for (int i = 0; i < keys.Count; i++)
                {
                    string key = keys[i];

                    globalStats[key] = 0f;
                }
            }
        }

        public virtual void AddToStatValue(string statID, float value)
        {
            float finalValue = -1;

            // Local entries take precedence over a global entry with the same ID; an ID found in
            // neither map is not added.
            if (this.localStats.ContainsKey(statID))
            {
                this.localStats[statID] += value;
                finalValue = this.localStats[statID];
            }
            else if (this.globalStats.ContainsKey(statID))
            {
                this.globalStats[statID] += value;
                finalValue = this.globalStats[statID];
            }
            
            // For example, a local stat at 3 plus 2 becomes 5, and a linked achievement with
            // requirement 10 moves to 50 percent.
            CheckAchievementCompletion(statID, finalValue);
        }

        private void CheckAchievementCompletion(string statID, float finalValue)
        {
            if (this.achievementsByStat.TryGetValue(statID, out List<Achievement> achievements))
            {
                for (int i = 0; i < achievements.Count; i++)
                {
                    var achievement = achievements[i];
                    this.UpdateAchievementProgressIfNeeded(achievement, finalValue);
                }
            }
        }

        public virtual float GetStatValue(string statID)
        {
            if (this.localStats.ContainsKey(statID))
            {
                return this.localStats[statID];
            }
            else if (this.globalStats.ContainsKey(statID))
            {
                return this.globalStats[statID];
            }

            // -1 marks an ID registered in neither map.
            return -1;
        }

        public virtual void SetStatValue(string statID, float value)
        {
            float finalValue = -1;

            // Uses the same lookup order as AddToStatValue: the value replaces the local entry if
            // there is one, else the global one, and unknown IDs are not added.
            if (this.localStats.ContainsKey(statID))
            {
                this.localStats[statID] = value;
                finalValue = this.localStats[statID];
            }
            else if (this.globalStats.ContainsKey(statID))
            {
                this.globalStats[statID] = value;
                finalValue = this.globalStats[statID];
            }
            
            this.CheckAchievementCompletion(statID, finalValue);
        }

        /// <summary>
        /// Empty here; UpdateAchievementProgress calls it on reaching 100, so subclasses override
        /// it to act on the unlock.
        /// </summary>
        public virtual void UnlockAchievement(string achievementID)
        {

        }

        /// <summary>
        /// The new progress is stored in every case, and the unlock fires when it is 100 or more.
        /// </summary>
        public virtual void UpdateAchievementProgress(Achievement achievement, uint progress)
        {
            this.achievementProgression[achievement] = progress;
            if(progress >= 100)
            {
                this.UnlockAchievement(achievement.Id);
            }
        }
        private void RegisterAchievements(AchievementDatabase database)
        {
            for (int i = 0; i < database.achievements.Length; i++)
            {
                Achievement achievement = database.achievements[i];

                // An achievement without a StatID gets a progress entry but no stat link, so stat
                // changes never move it; only UpdateAchievementProgress or UnlockAchievement reach
                // it.
                if (!string.IsNullOrEmpty(achievement.StatID))
                {
                    if (!this.achievementsByStat.ContainsKey(achievement.StatID))
                    {
                        this.achievementsByStat.Add(achievement.StatID, new List<Achievement>());
                    }

                    this.achievementsByStat[achievement.StatID].Add(achievement);
                }

                // Existing progress is kept, so an achievement registered again through
                // AddExpansion does not lose it.
                if (!this.achievementProgression.ContainsKey(achievement))
                {
                    this.achievementProgression.Add(achievement, 0);
                }
            }
        }

        private void RegisterStats(AchievementDatabase database)
        {
            // A database without stats is accepted; RegisterAchievements still registers its
            // achievements.
            if (database.achievementStats == null)
            {
                return;
            }

            for (int i = 0; i < database.achievementStats.Length; i++)
            {
                AchievementStat stat = database.achievementStats[i];

                // The check covers only the chosen map. An ID declared local in one database and
                // global in another therefore ends up in both, and reads and writes then use the
                // local one.
                if (stat.IsGlobal)
                {
                    if (!this.globalStats.ContainsKey(stat.Id))
                    {
                        this.globalStats.Add(stat.Id, 0f);
                    }
                }
                else
                {
                    if (!this.localStats.ContainsKey(stat.Id))
                    {
                        this.localStats.Add(stat.Id, 0f);
                    }
                }
            }
        }

    }
}
