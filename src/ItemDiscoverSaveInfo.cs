using System;

/// <summary>
/// An item the player has discovered, by name and plus level.
/// </summary>
[Serializable]
public class ItemDiscoverSaveInfo
{
	public string name;
	public int plusLevel;
}
