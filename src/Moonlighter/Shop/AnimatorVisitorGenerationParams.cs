using System;
using UnityEngine;

namespace Moonlighter.Shop
{
	/// <summary>
	/// A visitor look: the animator controller put on the spawned prefab. Its name also tells
	/// visitors apart, so no two in the shop share one.
	/// </summary>
	[Serializable]
	public class AnimatorVisitorGenerationParams
	{
		public RuntimeAnimatorController runtimeAnimatorController;
	}
}
