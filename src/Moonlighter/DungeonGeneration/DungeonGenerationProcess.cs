/*
 * Holds a static floor counter: generation resets it to zero, and each next level increments it.
 */
using UnityEngine;

namespace Moonlighter.DungeonGeneration
{
	public class DungeonGenerationProcess
	{
		public static int floor = 0;

		public static DungeonGenerationData data;
		
		public static void StartGeneration(ItemMaster.Culture culture)
		{
			floor = 0;
		}

		public static void StartNextLevelGeneration()
		{
			floor++;
		}
	}
}
