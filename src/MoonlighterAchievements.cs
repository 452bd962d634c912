/*
 * The constructor fills the two arrays held by the AchievementDatabase base, achievements and
 * achievementStats, through the Direct and Counted helpers, which differ only in whether a stat
 * and a requirement are set. A counted achievement is tied to its stat by the string in StatID,
 * and each StatID used below has its own entry in achievementStats, where the IsGlobal flag is
 * kept. Several achievements may share one stat. No value is computed: the class is plain data,
 * built when an instance is constructed.
 */
using EvsaLin.Platforms;

/// <summary>
/// The base game's achievements and every stat that the game counts. Achievements without a stat
/// are unlocked directly by the game; the others unlock when their stat reaches the requirement.
/// Global stats are shared by all save slots, local ones belong to the loaded slot. The stats that
/// the first expansion's achievements count on are declared here too, as that database has none.
/// </summary>
public class MoonlighterAchievements : AchievementDatabase
{
	/// <summary>
	/// Both arrays are set here and nowhere else in this class, so an achievement or a stat is
	/// added by putting an entry into one of the two lists below.
	/// </summary>
	public MoonlighterAchievements()
	{
		// Thirty-three direct achievements come first, then twenty-four counted ones. With
		// ENEMIES_KILLED at 999, KILL_A_LOT_OF_ENEMIES is still locked, and the next enemy
		// defeated brings the stat to 1000 and meets its requirement. MONEY_TREE_NUM backs two
		// achievements: the first gold from a tree brings it to 1 and meets MONEY_TREE_ONCE, and
		// the tenth brings it to 10 and meets MONEY_TREE_TIMES.
		achievements = new Achievement[]
		{
			Direct("ALL_ACHIEVEMENTS", "Completionist", "Get every other achievement of the game"),
			Direct("DEFEAT_GOLEM_BOSS", "Golem Dungeon Cleared", "Defeat the boss of the Golem dungeon"),
			Direct("DEFEAT_FOREST_BOSS", "Forest Dungeon Cleared", "Defeat the boss of the Forest dungeon"),
			Direct("DEFEAT_DESERT_BOSS", "Desert Dungeon Cleared", "Defeat the boss of the Desert dungeon"),
			Direct("DEFEAT_TECH_BOSS", "Tech Dungeon Cleared", "Defeat the boss of the Tech dungeon"),
			Direct("PERFECT_GOLEM_BOSS", "Untouched by Stone", "Defeat the Golem dungeon boss without taking damage"),
			Direct("PERFECT_FOREST_BOSS", "Untouched by Roots", "Defeat the Forest dungeon boss without taking damage"),
			Direct("PERFECT_DESERT_BOSS", "Untouched by Sand", "Defeat the Desert dungeon boss without taking damage"),
			Direct("PERFECT_TECH_BOSS", "Untouched by Sparks", "Defeat the Tech dungeon boss without taking damage"),
			Direct("BEAT_GAME_UNDER_TIME", "Fast Merchant", "Finish the game in less than ten hours of play"),
			Direct("CRAFT_ALL_WEAPONS", "Armory", "Craft every weapon"),
			Direct("CRAFT_ALL_SHORT_SWORDS", "Sword and Shield Collector", "Craft every short sword"),
			Direct("CRAFT_ALL_BIG_SWORDS", "Big Sword Collector", "Craft every big sword"),
			Direct("CRAFT_ALL_GLOVES", "Gloves Collector", "Craft every pair of gloves"),
			Direct("CRAFT_ALL_SPEARS", "Spear Collector", "Craft every spear"),
			Direct("CRAFT_ALL_BOWS", "Bow Collector", "Craft every bow"),
			Direct("COMPLETE_NOTEBOOK", "Full Notebook", "Discover every item of the notebook"),
			Direct("COMPLETE_GAME_UNDER_DEATHS", "Careful Merchant", "Finish the game dying forty times or fewer"),
			Direct("FINISH_GAME", "Hero Merchant", "Finish the game"),
			Direct("GOLD_QUANTITY_I", "Savings I", "Gather a first fortune of gold"),
			Direct("GOLD_QUANTITY_II", "Savings II", "Gather a bigger fortune of gold"),
			Direct("GOLD_QUANTITY_III", "Savings III", "Gather a great fortune of gold"),
			Direct("GOLD_QUANTITY_IV", "Savings IV", "Gather a huge fortune of gold"),
			Direct("SHOP_SECOND_VERSION", "Growing Shop", "Upgrade the shop for the first time"),
			Direct("SHOP_THIRD_VERSION", "Bigger Shop", "Upgrade the shop for the second time"),
			Direct("SHOP_FOURTH_VERSION", "Grand Shop", "Upgrade the shop for the third time"),
			Direct("SHOP_LAST_VERSION", "Finest Shop", "Upgrade the shop to its last version"),
			Direct("ALL_TOWN_BOARD_IMPROVEMENTS", "Town Planner", "Buy every improvement of the town board"),
			Direct("DEATH_INVENTORY_FULL", "Heavy Loss", "Die with a full bag"),
			Direct("EMBLEM_BEFORE_BOSS", "Early Emblem", "Use the emblem before facing a dungeon boss"),
			Direct("ALL_DECORATIVE_ITEMS", "Decorator", "Buy every decoration for the shop"),
			Direct("3_WAVES_SECRET_ROOM", "Wave Breaker", "Beat the three waves of a secret room"),
			Direct("CRAZY_PETE_SPECIAL_PLACE", "Special Place", "Find a very special place in a dungeon"),
			Counted("ALL_CRAZY_PETE_NOTES", "Note Reader", "Read every note left in the dungeons", "CRAZY_PETE_READ_NOTES", 12f),
			Counted("KILL_BOSSES_BROOM", "Broom Master", "Defeat two bosses with the Broom Spear", "BOSSES_KILLED_BROOM", 2f),
			Counted("KILL_A_LOT_OF_ENEMIES", "Monster Hunter", "Defeat 1000 enemies", "ENEMIES_KILLED", 1000f),
			Counted("BUY_ITEMS_RIVAL", "Good Customer", "Buy 50 items from the rival shop", "NUM_ITEMS_RETAILER_BOUGHT", 50f),
			Counted("GOLEM_THIRD_FLOOR_TIMES", "Golem Explorer", "Reach the third floor of the Golem dungeon 10 times", "GOLEM_THIRD_FLOOR_NUM", 10f),
			Counted("FOREST_THIRD_FLOOR_TIMES", "Forest Explorer", "Reach the third floor of the Forest dungeon 10 times", "FOREST_THIRD_FLOOR_NUM", 10f),
			Counted("DESERT_THIRD_FLOOR_TIMES", "Desert Explorer", "Reach the third floor of the Desert dungeon 10 times", "DESERT_THIRD_FLOOR_NUM", 10f),
			Counted("TECH_THIRD_FLOOR_TIMES", "Tech Explorer", "Reach the third floor of the Tech dungeon 10 times", "TECH_THIRD_FLOOR_NUM", 10f),
			Counted("EARN_MONEY_BANKER_TIMES", "Investor", "Earn money from the banker 10 times", "EARN_MONEY_BANKER_NUM", 10f),
			Counted("FIND_SECRET_ROOM_TIMES", "Secret Seeker", "Find 10 secret rooms", "SECRET_ROOM_FOUND_NUM", 10f),
			Counted("WITCH_SLIME_HIT_TIMES", "Slime Bully", "Hit the witch's slime 10 times", "WITCH_SLIME_HIT_NUM", 10f),
			Counted("MONEY_TREE_ONCE", "Lucky Shake", "Get gold from a tree once", "MONEY_TREE_NUM", 1f),
			Counted("MONEY_TREE_TIMES", "Gold Harvest", "Get gold from a tree 10 times", "MONEY_TREE_NUM", 10f),
			Counted("EARN_POTIONS_BREAKABLES", "Potion Finder", "Find 10 potions in breakable objects", "POTIONS_BREAKABLE_NUM", 10f),
			Counted("KILL_GOLEM_ENEMIES_TIMES", "Golem Slayer", "Defeat 250 enemies of the Golem dungeon", "GOLEM_ENEMIES_KILLED_NUM", 250f),
			Counted("KILL_FOREST_ENEMIES_TIMES", "Forest Slayer", "Defeat 250 enemies of the Forest dungeon", "FOREST_ENEMIES_KILLED_NUM", 250f),
			Counted("KILL_DESERT_ENEMIES_TIMES", "Desert Slayer", "Defeat 250 enemies of the Desert dungeon", "DESERT_ENEMIES_KILLED_NUM", 250f),
			Counted("KILL_TECH_ENEMIES_TIMES", "Tech Slayer", "Defeat 250 enemies of the Tech dungeon", "TECH_ENEMIES_KILLED_NUM", 250f),
			Counted("KILL_BUGS_TIMES", "Bug Squasher", "Squash 50 bugs", "BUG_KILLED_NUM", 50f),
			Counted("VISITORS_RUN_TIMES", "Too Pricey", "Make 25 visitors leave the shop", "VISITORS_OUT_NUM", 25f),
			Counted("SELL_ITEMS_OVERPRICED_TIMES", "Bold Seller", "Sell 50 items at an outrageous price", "ITEMS_OVERPRICED_SELL_NUM", 50f),
			Counted("SELL_ITEMS_PERFECT_TIMES", "Fair Seller", "Sell 50 items at the perfect price", "ITEMS_PERFECT_SELL_NUM", 50f),
			Counted("SELL_ITEMS_CHEAP_TIMES", "Generous Seller", "Sell 50 items cheaply", "ITEMS_CHEAP_SELL_NUM", 50f),
			Counted("SELL_ITEMS_EXPENSIVE_TIMES", "Shrewd Seller", "Sell 50 items at a high price", "ITEMS_HIGH_PRICE_SELL_NUM", 50f)
		};

		// Each stat is declared once, even when several achievements count on it. Only
		// CRAZY_PETE_READ_NOTES and BOSSES_KILLED_BROOM are local, so progress toward
		// ALL_CRAZY_PETE_NOTES and KILL_BOSSES_BROOM belongs to the loaded slot, while every other
		// count here adds up across slots. The last eight entries, the *_DEFEATS_NUM stats, are
		// counted by no achievement of this list.
		achievementStats = new AchievementStat[]
		{
			new AchievementStat { Id = "CRAZY_PETE_READ_NOTES", IsGlobal = false },
			new AchievementStat { Id = "BOSSES_KILLED_BROOM", IsGlobal = false },
			new AchievementStat { Id = "ENEMIES_KILLED", IsGlobal = true },
			new AchievementStat { Id = "NUM_ITEMS_RETAILER_BOUGHT", IsGlobal = true },
			new AchievementStat { Id = "GOLEM_THIRD_FLOOR_NUM", IsGlobal = true },
			new AchievementStat { Id = "FOREST_THIRD_FLOOR_NUM", IsGlobal = true },
			new AchievementStat { Id = "DESERT_THIRD_FLOOR_NUM", IsGlobal = true },
			new AchievementStat { Id = "TECH_THIRD_FLOOR_NUM", IsGlobal = true },
			new AchievementStat { Id = "EARN_MONEY_BANKER_NUM", IsGlobal = true },
			new AchievementStat { Id = "SECRET_ROOM_FOUND_NUM", IsGlobal = true },
			new AchievementStat { Id = "WITCH_SLIME_HIT_NUM", IsGlobal = true },
			new AchievementStat { Id = "MONEY_TREE_NUM", IsGlobal = true },
			new AchievementStat { Id = "POTIONS_BREAKABLE_NUM", IsGlobal = true },
			new AchievementStat { Id = "GOLEM_ENEMIES_KILLED_NUM", IsGlobal = true },
			new AchievementStat { Id = "FOREST_ENEMIES_KILLED_NUM", IsGlobal = true },
			new AchievementStat { Id = "DESERT_ENEMIES_KILLED_NUM", IsGlobal = true },
			new AchievementStat { Id = "TECH_ENEMIES_KILLED_NUM", IsGlobal = true },
			new AchievementStat { Id = "BUG_KILLED_NUM", IsGlobal = true },
			new AchievementStat { Id = "VISITORS_OUT_NUM", IsGlobal = true },
			new AchievementStat { Id = "ITEMS_OVERPRICED_SELL_NUM", IsGlobal = true },
			new AchievementStat { Id = "ITEMS_PERFECT_SELL_NUM", IsGlobal = true },
			new AchievementStat { Id = "ITEMS_CHEAP_SELL_NUM", IsGlobal = true },
			new AchievementStat { Id = "ITEMS_HIGH_PRICE_SELL_NUM", IsGlobal = true },
			new AchievementStat { Id = "GOLEM_WARRIOR_DEFEATS_NUM", IsGlobal = true },
			new AchievementStat { Id = "CORRUPTED_GOLEM_WARRIOR_DEFEATS_NUM", IsGlobal = true },
			new AchievementStat { Id = "MAVU_TREE_DEFEATS_NUM", IsGlobal = true },
			new AchievementStat { Id = "CORRUPTED_MAVU_TREE_DEFEATS_NUM", IsGlobal = true },
			new AchievementStat { Id = "HEXA_DEFEATS_NUM", IsGlobal = true },
			new AchievementStat { Id = "CORRUPTED_HEXA_DEFEATS_NUM", IsGlobal = true },
			new AchievementStat { Id = "OSCILLATOR_DEFEATS_NUM", IsGlobal = true },
			new AchievementStat { Id = "CORRUPTED_OSCILLATOR_DEFEATS_NUM", IsGlobal = true }
		};
	}

	/// <summary>
	/// Builds an achievement with no stat named, so only a direct unlock by the game can complete
	/// it.
	/// </summary>
	static Achievement Direct(string id, string name, string description)
	{
		// StatID is string.Empty and StatRequirement 0f, so no stat is tied to it.
		return new Achievement { Id = id, Name = name, Description = description, StatID = string.Empty, StatRequirement = 0f };
	}

	/// <summary>
	/// Builds an achievement tied to a stat. statID names an entry of achievementStats, and
	/// requirement is the value that stat has to reach, such as 12f notes read for
	/// ALL_CRAZY_PETE_NOTES.
	/// </summary>
	static Achievement Counted(string id, string name, string description, string statID, float requirement)
	{
		// The requirement is a float because StatRequirement takes one, so a count such as 1000
		// enemies is written 1000f.
		return new Achievement { Id = id, Name = name, Description = description, StatID = statID, StatRequirement = requirement };
	}
}
