using System;
using UnityEngine;

namespace Moonlighter.Shop
{
	/// <summary>
	/// One visitor a spawner may pick: its prefab, its weight in the roulette and the lowest shop
	/// level it comes to.
	/// </summary>
	[Serializable]
	public class VisitorGenerationParams
	{
		public Agent agent;
		public float weight = 1f;
		public int minShopLvl;
	}
}
