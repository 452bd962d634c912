/// <summary>
/// Supplies this game's list of 18 achievements to the base AchievementDatabase by filling its
/// achievements field in the constructor. Each entry has an Id, a display Name, an English
/// Description and an optional stat. The eight entries for repeated boss defeats each name a
/// defeat-count StatID with a StatRequirement of 5, matching the 5 in their descriptions. The other
/// ten use an empty StatID and 0. They cover all prior achievements, a first crafted weapon,
/// beating the replay mode, familiars, a boss defeated without hitting it, and perfect badges for
/// four bosses that each also count their corrupted versions.
/// </summary>
public class MoonlighterAchievementsExpansion1 : EvsaLin.Platforms.AchievementDatabase
{
	/// <summary>
	/// Builds a new array each time an instance is constructed.
	/// </summary>
	public MoonlighterAchievementsExpansion1()
	{
		// Id is the upper-case identifier and Name is separate display text. Both Name and
		// Description are literal strings, not localization keys.
		EvsaLin.Platforms.Achievement[] array = new EvsaLin.Platforms.Achievement[]
		{
			new EvsaLin.Platforms.Achievement
			{
				// This entry's description requires every other achievement. Its Name is the
				// literal text "120 %".
				Id = "ALL_EXPANSION_ACHIEVEMENTS",
				Name = "120 %",
				Description = "Get all previous achievements plus the Familiars, Mini Bosses and New Game + achievements.",
				StatID = string.Empty,
				StatRequirement = 0f
			},
			new EvsaLin.Platforms.Achievement
			{
				Id = "FIRST_DIMENSIONAL_WEAPON",
				Name = "Dimensional Blacksmith",
				Description = "Craft your first Pirate Weapon",
				StatID = string.Empty,
				StatRequirement = 0f
			},
			new EvsaLin.Platforms.Achievement
			{
				Id = "FINISH_GAME_PLUS",
				Name = "Hero Merchant ++",
				Description = "Beat New Game +",
				StatID = string.Empty,
				StatRequirement = 0f
			},
			new EvsaLin.Platforms.Achievement
			{
				Id = "ALL_COMPANIONS",
				Name = "A Family",
				Description = "Get all familiars",
				StatID = string.Empty,
				StatRequirement = 0f
			},
			new EvsaLin.Platforms.Achievement
			{
				Id = "FIRST_COMPANION",
				Name = "Not Alone",
				Description = "Get your first familiar",
				StatID = string.Empty,
				StatRequirement = 0f
			},
			new EvsaLin.Platforms.Achievement
			{
				Id = "COMPANION_BOSS_DEFEAT",
				Name = "Lazy Warrior",
				Description = "Defeat a boss without hitting it (let the familiar kill the boss while you avoid attacks).",
				StatID = string.Empty,
				StatRequirement = 0f
			},
			new EvsaLin.Platforms.Achievement
			{
				Id = "GOLEM_WARRIOR_DEFEAT_TIMES",
				Name = "Golem Demolisher",
				Description = "Defeat Golem Warrior 5 times",
				StatID = "GOLEM_WARRIOR_DEFEATS_NUM",
				StatRequirement = 5f
			},
			new EvsaLin.Platforms.Achievement
			{
				Id = "CORRUPTED_GOLEM_WARRIOR_DEFEAT_TIMES",
				Name = "Corrupted Golem Demolisher",
				Description = "Defeat the Corrupted Golem Warrior 5 times",
				StatID = "CORRUPTED_GOLEM_WARRIOR_DEFEATS_NUM",
				StatRequirement = 5f
			},
			new EvsaLin.Platforms.Achievement
			{
				Id = "MAVU_TREE_DEFEAT_TIMES",
				Name = "Woodcutter",
				Description = "Defeat Mavu Tree 5 times",
				StatID = "MAVU_TREE_DEFEATS_NUM",
				StatRequirement = 5f
			},
			new EvsaLin.Platforms.Achievement
			{
				Id = "CORRUPTED_MAVU_TREE_DEFEAT_TIMES",
				Name = "Corrupted Woodcutter",
				Description = "Defeat Corrupted Mavu Tree 5 times",
				StatID = "CORRUPTED_MAVU_TREE_DEFEATS_NUM",
				StatRequirement = 5f
			},
			new EvsaLin.Platforms.Achievement
			{
				Id = "HEXA_DEFEAT_TIMES",
				Name = "Forger",
				Description = "Defeat Hexa 5 times",
				StatID = "HEXA_DEFEATS_NUM",
				StatRequirement = 5f
			},
			new EvsaLin.Platforms.Achievement
			{
				Id = "CORRUPTED_HEXA_DEFEAT_TIMES",
				Name = "Corrupted Forger",
				Description = "Defeat Corrupted Hexa 5 times",
				StatID = "CORRUPTED_HEXA_DEFEATS_NUM",
				StatRequirement = 5f
			},
			new EvsaLin.Platforms.Achievement
			{
				Id = "OSCILLATOR_DEFEAT_TIMES",
				Name = "Technician",
				Description = "Defeat the Oscillator 5 times",
				StatID = "OSCILLATOR_DEFEATS_NUM",
				StatRequirement = 5f
			},
			new EvsaLin.Platforms.Achievement
			{
				Id = "CORRUPTED_OSCILLATOR_DEFEAT_TIMES",
				Name = "Corrupted Technician",
				Description = "Defeat the Corrupted Oscillator 5 times",
				StatID = "CORRUPTED_OSCILLATOR_DEFEATS_NUM",
				StatRequirement = 5f
			},
			new EvsaLin.Platforms.Achievement
			{
				Id = "GOLEM_WARRIOR_PERFECT",
				Name = "Golem Warrior Badge",
				Description = "Perfect the Golem Warrior or its corrupted version",
				StatID = string.Empty,
				StatRequirement = 0f
			},
			new EvsaLin.Platforms.Achievement
			{
				Id = "MAVU_TREE_PERFECT",
				Name = "Mavu Badge",
				Description = "Perfect Mavu Tree or its corrupted version",
				StatID = string.Empty,
				StatRequirement = 0f
			},
			new EvsaLin.Platforms.Achievement
			{
				Id = "HEXA_PERFECT",
				Name = "Hexa Badge",
				Description = "Perfect Hexa or its corrupted version",
				StatID = string.Empty,
				StatRequirement = 0f
			},
			new EvsaLin.Platforms.Achievement
			{
				Id = "OSCILLATOR_PERFECT",
				Name = "Oscillator Badge",
				Description = "Perfect Oscillator or its corrupted version",
				StatID = string.Empty,
				StatRequirement = 0f
			}
		};
		// The base constructor has already run by this point, so this assignment replaces anything
		// it put in achievements.
		achievements = array;
	}
}
