using DarkTonic.MasterAudio;

/// <summary>
/// Keeps one ambient sound loop playing at a time (town morning or night, the dungeon entrance,
/// or a dungeon of one culture). Starting another ambient stops the current one first.
/// </summary>
public static class AmbientSoundManager
{
	private const float EntranceFadeInTime = 1f;

	private static string _currentAmbient;

	public static void PlayTownMorningAmbient()
	{
		Play("town_morning_ambient");
	}

	public static void PlayTownNightAmbient()
	{
		Play("town_night_ambient");
	}

	/// <summary>
	/// The wind of the dungeon entrance zone, rising from silence when fadeIn is set.
	/// </summary>
	public static void PlayDungeonEntranceAmbient(bool fadeIn)
	{
		const string entranceAmbient = "dungeon_entrance_ambient";
		bool alreadyPlaying = _currentAmbient == entranceAmbient;
		Play(entranceAmbient);
		if (fadeIn && !alreadyPlaying)
		{
			MasterAudio.SetGroupVolume(entranceAmbient, 0f);
			MasterAudio.FadeSoundGroupToVolume(entranceAmbient, 1f, EntranceFadeInTime);
		}
	}

	/// <summary>
	/// The ambient of the dungeon of that culture, e.g. golem_dungeon_ambient.
	/// </summary>
	public static void PlayDungeonMainAmbient(ItemMaster.Culture culture)
	{
		Play(culture.ToString().ToLowerInvariant() + "_dungeon_ambient");
	}

	public static void StopCurrentAmbient()
	{
		if (_currentAmbient != null)
		{
			MasterAudio.StopAllOfSound(_currentAmbient);
			_currentAmbient = null;
		}
	}

	/// <summary>
	/// Starts the ambient unless it is the one already playing.
	/// </summary>
	private static void Play(string soundGroup)
	{
		if (_currentAmbient == soundGroup)
		{
			return;
		}
		StopCurrentAmbient();
		MasterAudio.SetGroupVolume(soundGroup, 1f);
		MasterAudio.PlaySound(soundGroup);
		_currentAmbient = soundGroup;
	}
}
