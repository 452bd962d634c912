/*
 * Extends the base achievement tracking with two roll-up achievements. Start waits until Platform
 * and its controller report initialized. Then, every 10 seconds while the component is enabled, it
 * unlocks ALL_ACHIEVEMENTS when every other main-database achievement is at progress 100, and
 * ALL_EXPANSION_ACHIEVEMENTS when the same holds for the first expansion.
 * UnlockAllAchievementsBut100 walks the main database and unlocks every achievement except the
 * roll-up one, two seconds apart, logging each step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvsaLin.Platforms
{
    public class OriginAchievementsController : BaseAchievementController
    {
        /// <summary>
        /// Assigned once Platform has a controller; read only to wait for its Initialized flag.
        /// </summary>
        private IPlatformController controller;

        /// <summary>
        /// Maps achievement ID strings to integer values.
        /// </summary>
        private static readonly Dictionary<string, int> AchievementById = new Dictionary<string,int>()
        {
            { "ALL_ACHIEVEMENTS" , 30},
            { "DEFEAT_GOLEM_BOSS", 1 },
            { "DEFEAT_FOREST_BOSS", 2 },
            { "DEFEAT_DESERT_BOSS", 3 },
            { "DEFEAT_TECH_BOSS", 4 },
            { "PERFECT_GOLEM_BOSS", 5 },
            { "PERFECT_FOREST_BOSS", 6 },
            { "PERFECT_DESERT_BOSS", 7 },
            { "PERFECT_TECH_BOSS", 8 },
            { "ALL_CRAZY_PETE_NOTES", 9 },
            { "BEAT_GAME_UNDER_TIME", 57},
            { "CRAFT_ALL_WEAPONS", 10 },
            { "CRAFT_ALL_SHORT_SWORDS", 11 },
            { "CRAFT_ALL_BIG_SWORDS", 12 },
            { "CRAFT_ALL_GLOVES", 13 },
            { "CRAFT_ALL_SPEARS", 14 },
            { "CRAFT_ALL_BOWS", 15 },
            { "KILL_BOSSES_BROOM", 16 },
            { "COMPLETE_NOTEBOOK" , 17},
            { "KILL_A_LOT_OF_ENEMIES", 18 },
            { "COMPLETE_GAME_UNDER_DEATHS", 19 },
            { "FINISH_GAME", 20 },
            { "GOLD_QUANTITY_I" , 21},
            { "GOLD_QUANTITY_II", 22 },
            { "GOLD_QUANTITY_III" , 23},
            { "GOLD_QUANTITY_IV", 24 },
            { "SHOP_SECOND_VERSION", 25 },
            { "SHOP_THIRD_VERSION", 26 },
            { "SHOP_FOURTH_VERSION", 27 },
            { "SHOP_LAST_VERSION", 28 },
            { "ALL_TOWN_BOARD_IMPROVEMENTS", 29 },
            { "DEATH_INVENTORY_FULL", 31 },
            { "EMBLEM_BEFORE_BOSS", 32 },
            { "BUY_ITEMS_RIVAL", 33 },
            { "GOLEM_THIRD_FLOOR_TIMES", 34 },
            { "FOREST_THIRD_FLOOR_TIMES", 35 },
            { "DESERT_THIRD_FLOOR_TIMES", 36 },
            { "TECH_THIRD_FLOOR_TIMES", 37 },
            { "EARN_MONEY_BANKER_TIMES", 38 },
            { "ALL_DECORATIVE_ITEMS", 39 },
            { "3_WAVES_SECRET_ROOM", 40 },
            { "FIND_SECRET_ROOM_TIMES", 41 },
            { "WITCH_SLIME_HIT_TIMES", 42 },
            { "MONEY_TREE_ONCE", 43 },
            { "MONEY_TREE_TIMES", 44 },
            { "EARN_POTIONS_BREAKABLES", 45 },
            { "KILL_GOLEM_ENEMIES_TIMES", 46 },
            { "KILL_FOREST_ENEMIES_TIMES", 47 },
            { "KILL_DESERT_ENEMIES_TIMES", 48 },
            { "KILL_TECH_ENEMIES_TIMES", 49 },
            { "KILL_BUGS_TIMES", 51 },
            { "VISITORS_RUN_TIMES", 52 },
            { "SELL_ITEMS_OVERPRICED_TIMES", 53 },
            { "SELL_ITEMS_PERFECT_TIMES", 54 },
            { "SELL_ITEMS_CHEAP_TIMES", 55 },
            { "SELL_ITEMS_EXPENSIVE_TIMES", 56 },
            { "CRAZY_PETE_SPECIAL_PLACE", 50 }
        };

        public override void Init(AchievementDatabase database)
        {
            // Adds nothing to the base setup.
            base.Init(database);
        }

        /// <summary>
        /// Unity runs an IEnumerator Start as a coroutine, so these loops yield one frame at a time
        /// instead of blocking.
        /// </summary>
        private System.Collections.IEnumerator Start()
        {
            while (!Platform.IsControllerInitialized)
            {
                yield return null;
            }

            this.controller = Platform.Controller;
            while (!this.controller.Initialized)
            {
                yield return null;
            }

            WaitForSeconds wait = new WaitForSeconds(10);
            while (this.enabled)
            {
                // Starts true and is overwritten for each achievement, stopping at the first one
                // below 100, so a database holding only ALL_ACHIEVEMENTS counts as complete. The
                // indexer needs each achievement to have been registered by Init.
                bool allBut100 = true;
                foreach (var a in this.database.achievements)
                {
                    if (a.Id != "ALL_ACHIEVEMENTS")
                    {
                        allBut100 = this.achievementProgression[a] == 100;
                        if (!allBut100)
                        {
                            break;
                        }
                    }
                }

                if (allBut100)
                {
                    // Called on every 10-second pass while the condition holds, not only once.
                    this.UnlockAchievement("ALL_ACHIEVEMENTS");
                }

                bool allBut100DLC = true;
                // Expects at least one expansion added through AddExpansion; only the first
                // expansion is checked.
                foreach (var a in this.databaseExtensions[0].achievements)
                {
                    if (a.Id != "ALL_EXPANSION_ACHIEVEMENTS")
                    {
                        // An expansion achievement without a progress entry counts as not done.
                        if (!achievementProgression.ContainsKey(a))
                        {
                            allBut100DLC = false;
                            break;
                        }

                        allBut100DLC = this.achievementProgression[a] == 100;

                        if (!allBut100DLC)
                        {
                            break;
                        }
                    }
                }

                if (allBut100DLC)
                {
                    this.UnlockAchievement("ALL_EXPANSION_ACHIEVEMENTS");
                }

                yield return wait;
            }
        }

        /// <summary>
        /// The coroutine runs on this component, so Unity stops it if the GameObject is
        /// deactivated.
        /// </summary>
        public void UnlockAllAchievementsBut100()
        {
            StartCoroutine(UnlockAllAchievementsBut100Coroutine());
        }

        public System.Collections.IEnumerator UnlockAllAchievementsBut100Coroutine()
        {
            Debug.Log("----- ORIGIN ACHIEVEMENTS UNLOCKING -----");
            Debug.Log("----------------------------------------");
            Debug.Log("-------------ACHIEVEMENTS---------------");

            var wait = new WaitForSeconds(2);
            int count = 0;
            foreach (Achievement achievement in database.achievements)
            {
                if (achievement.Id == "ALL_ACHIEVEMENTS")
                {
                    continue;
                }

                // The message is built before the unlock, so it reports whether progress was
                // already 100; it is logged after the two-second wait.
                string strItemState = string.Format("Unlocking Achievement {0} with Name {1} is achieved? -> {2}", achievement.Id, achievement.Name, achievementProgression[achievement] == 100);

                // Unlocks whatever the current progress is.
                this.UnlockAchievement(achievement.Id);

                yield return wait;

                count++;

                Debug.Log(strItemState);
            }
        }

        /// <summary>
        /// The base body is empty, so this has no effect unless a further subclass overrides it.
        /// </summary>
        public override void UnlockAchievement(string achievementID)
        {
            base.UnlockAchievement(achievementID);
        }
    }
}
