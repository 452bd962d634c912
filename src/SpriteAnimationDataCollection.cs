using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sprite animations looked up by name (a chest type, a visitor's animator or prefab name).
/// </summary>
[CreateAssetMenu(fileName = "SpriteAnimationDataCollection", menuName = "Scriptables/SpriteAnimationDataCollection")]
public class SpriteAnimationDataCollection : ScriptableObject
{
	[Serializable]
	public class Entry
	{
		public string name;
		public SpriteAnimationData animation;
	}

	public List<Entry> animations = new List<Entry>();

	/// <summary>
	/// The animation stored under the name; false (and null) when there is none.
	/// </summary>
	public bool TryGetValue(string name, out SpriteAnimationData animation)
	{
		Entry entry = animations.Find(x => x.name == name);
		animation = entry != null ? entry.animation : null;
		return entry != null;
	}

	/// <summary>
	/// One of the animations at random, or null when there is none.
	/// </summary>
	public SpriteAnimationData GetRandom()
	{
		Entry entry = animations.GetRandom();
		return entry != null ? entry.animation : null;
	}
}
