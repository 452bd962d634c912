/*
 * Coroutine generator that yields once and builds nothing from the given prefab.
 */
using System.Collections;
using UnityEngine;


namespace Moonlighter.DungeonGeneration
{
	public class PrefabDungeonGenerator : IPrefabDungeonGenerator
	{
		public IEnumerator GenerateDungeon(GameObject prefab)
		{
			yield return null;
		}
	}
}
