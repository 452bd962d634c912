/*
 * Declares the DLC's achievement table as an AchievementDatabase. The constructor fills the
 * inherited achievements array with ten entries, each with a string Id, a display name and a
 * description.
 */
using EvsaLin.Platforms;
using UnityEngine;

public class MoonlighterAchievmentsWandererDLC : AchievementDatabase
{
	public MoonlighterAchievmentsWandererDLC()
	{
		// Each Id string identifies its entry; Name and Description are only display text.
		achievements = new Achievement[]
		{
			new Achievement {
				// Every entry leaves StatID empty and StatRequirement at 0, so no entry here is
				// tied to a stat counter.
				Id = "FIRST_ICT_WEAPON",
				Name = "Inter-Dimensional Balcksmith",
				Description = "Craft your first ICT weapon",
				StatID = string.Empty,
				StatRequirement = 0
			},
			new Achievement {
				Id = "GREED_IS_OVER",
				Name = "Greed is Over",
				Description = "Beat the Boss of the New Portal",
				StatID = string.Empty,
				StatRequirement = 0
			},
			new Achievement {
				Id = "A_BIGGER_FAMILY",
				Name = "A bigger family",
				Description = "Get all DLC companions",
				StatID = string.Empty,
				StatRequirement = 0
			},
			new Achievement {
				Id = "SECOND_FLOOR",
				Name = "Second Floor",
				Description = "Build the elevator to the second floor",
				StatID = string.Empty,
				StatRequirement = 0
			},
			new Achievement {
				Id = "FOURTH_FLOOR",
				Name = "Third Floor",
				Description = "Build the elevator to the third floor",
				StatID = string.Empty,
				StatRequirement = 0
			},
			new Achievement {
				Id = "SIXTH_FLOOR",
				Name = "Sixth Floor",
				Description = "Build the elevator to the sixth floor",
				StatID = string.Empty,
				StatRequirement = 0
			},
			new Achievement {
				Id = "EIGHT_FLOOR",
				Name = "Eight Floor",
				Description = "Build the elevator to the eight floor",
				StatID = string.Empty,
				StatRequirement = 0
			},
			new Achievement {
				Id = "IMPROVE_YOURSELF",
				Name = "Improve Ypurself",
				Description = "Defeat Evil Will",
				StatID = string.Empty,
				StatRequirement = 0
			},
			new Achievement {
				Id = "STRANGE_WEAPON",
				Name = "Strange Weapon",
				Description = "Get your first Trick Weapon",
				StatID = string.Empty,
				StatRequirement = 0
			},
			new Achievement {
				Id = "TRICK_WEAPON_COLLECTOR",
				Name = "Trick= Weapon Collector",
				Description = "Get all Trick Weapons from the Dimensional Watcher",
				StatID = string.Empty,
				StatRequirement = 0
			}
		};
	}
}
