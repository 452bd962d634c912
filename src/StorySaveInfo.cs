using System;

/// <summary>
/// State of one storyteller story, matched by its title key.
/// </summary>
[Serializable]
public class StorySaveInfo
{
	public string key;
	public bool hasBeenSelected;
	public bool isRead;
}
