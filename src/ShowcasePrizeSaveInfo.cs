using System;

/// <summary>
/// The price last set for an item in the shop's showcases.
/// </summary>
[Serializable]
public class ShowcasePrizeSaveInfo
{
	public string name;
	public int prize;
}
