// Stand-in for the Master Audio plug-in (DarkTonic.MasterAudio.MasterAudio): the static sound API.
// There is no audio; it keeps what the game reads back: which sounds of which group are playing
// (a group holds at most VoiceLimit at once, the oldest giving way), group volumes and pitches,
// paused buses, the master and playlist volumes and the mute flag. Playlists are the
// PlaylistController components in the scene.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio : MonoBehaviour
	{
		/// <summary>How a PlaySound result is named from inside this class's scope.</summary>
		public class PlaySoundResult : DarkTonic.MasterAudio.PlaySoundResult
		{
		}

		[Serializable]
		public class Playlist
		{
			public string playlistName = "new playlist";
		}

		private class GroupState
		{
			public float Volume = 1f;
			public float Pitch = 1f;
			public readonly List<SoundGroupVariation> Playing = new List<SoundGroupVariation>();
		}

		/// <summary>How many sounds of one group may play at once.</summary>
		public const int VoiceLimit = 8;

		private static readonly Dictionary<string, GroupState> Groups = new Dictionary<string, GroupState>();
		private static readonly HashSet<string> PausedBuses = new HashSet<string>();
		private static float _masterVolumeLevel = 1f;
		private static float _playlistMasterVolume = 1f;
		private static bool _mixerMuted;

		public static float MasterVolumeLevel
		{
			get { return _masterVolumeLevel; }
			set { _masterVolumeLevel = value; }
		}

		public static float PlaylistMasterVolume
		{
			get { return _playlistMasterVolume; }
			set { _playlistMasterVolume = value; }
		}

		public static bool MixerMuted
		{
			get { return _mixerMuted; }
			set { _mixerMuted = value; }
		}

		private static GroupState GetGroup(string sType)
		{
			GroupState group;
			if (!Groups.TryGetValue(sType, out group))
			{
				group = new GroupState();
				Groups[sType] = group;
			}
			return group;
		}

		/// <summary>Starts a sound of the group; null (nothing played) for an empty group name.</summary>
		private static PlaySoundResult Play(string sType, Transform sourceTrans, float volumePercentage, float? pitch)
		{
			if (string.IsNullOrEmpty(sType))
			{
				return null;
			}
			GroupState group = GetGroup(sType);
			if (group.Playing.Count >= VoiceLimit)
			{
				group.Playing[0].Finish();
			}
			var variation = new SoundGroupVariation(sType, sourceTrans, volumePercentage, pitch);
			group.Playing.Add(variation);
			return new PlaySoundResult { SoundPlayed = true, ActingVariation = variation };
		}

		internal static void OnVariationFinished(SoundGroupVariation variation)
		{
			GroupState group;
			if (Groups.TryGetValue(variation.GroupName, out group))
			{
				group.Playing.Remove(variation);
			}
		}

		private static List<SoundGroupVariation> AllPlaying()
		{
			var all = new List<SoundGroupVariation>();
			foreach (var group in Groups.Values)
			{
				all.AddRange(group.Playing);
			}
			return all;
		}

		public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
		{
			return Play(sType, null, volumePercentage, pitch);
		}

		public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
		{
			return Play(sType, null, volumePercentage, pitch) != null;
		}

		public static PlaySoundResult PlaySound3DAtTransform(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
		{
			return Play(sType, sourceTrans, volumePercentage, pitch);
		}

		public static PlaySoundResult PlaySound3DFollowTransform(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
		{
			return Play(sType, sourceTrans, volumePercentage, pitch);
		}

		public static void StopAllOfSound(string sType)
		{
			GroupState group;
			if (sType != null && Groups.TryGetValue(sType, out group))
			{
				foreach (var variation in group.Playing.ToArray())
				{
					variation.Finish();
				}
			}
		}

		/// <summary>Fades every sound of the group out; with no audio they stop at once.</summary>
		public static void FadeOutAllOfSound(string sType, float fadeTime)
		{
			StopAllOfSound(sType);
		}

		public static void StopAllSoundsOfTransform(Transform sourceTrans)
		{
			foreach (var variation in AllPlaying())
			{
				if (variation.SourceTransform == sourceTrans)
				{
					variation.Finish();
				}
			}
		}

		public static void PauseAllSoundsOfTransform(Transform sourceTrans)
		{
			foreach (var variation in AllPlaying())
			{
				if (variation.SourceTransform == sourceTrans)
				{
					variation.Pause();
				}
			}
		}

		public static void UnpauseAllSoundsOfTransform(Transform sourceTrans)
		{
			foreach (var variation in AllPlaying())
			{
				if (variation.SourceTransform == sourceTrans)
				{
					variation.Unpause();
				}
			}
		}

		public static float GetGroupVolume(string sType)
		{
			return GetGroup(sType).Volume;
		}

		public static void SetGroupVolume(string sType, float volumeLevel)
		{
			GetGroup(sType).Volume = volumeLevel;
		}

		/// <summary>
		/// Sets the group's volume (there is no audio to fade), then calls back; it may stop the
		/// group's sounds and put the volume back as the flags ask.
		/// </summary>
		public static void FadeSoundGroupToVolume(string sType, float newVolume, float fadeTime, Action completionCallback = null, bool willStopAfterFade = false, bool willResetVolumeAfterFade = false)
		{
			GroupState group = GetGroup(sType);
			float previous = group.Volume;
			group.Volume = newVolume;
			if (willStopAfterFade)
			{
				StopAllOfSound(sType);
			}
			if (willResetVolumeAfterFade)
			{
				group.Volume = previous;
			}
			if (completionCallback != null)
			{
				completionCallback();
			}
		}

		public static void ChangeVariationPitch(string sType, bool changeAllVariations, string variationName, float pitch)
		{
			GroupState group = GetGroup(sType);
			group.Pitch = pitch;
			foreach (var variation in group.Playing)
			{
				variation.Pitch = pitch;
			}
		}

		/// <summary>Custom events go to EventSounds listeners; the project has none, so nothing hears it.</summary>
		public static void FireCustomEvent(string customEventName, Transform originObject, bool logDupe = true)
		{
		}

		public static void PauseBus(string busName)
		{
			PausedBuses.Add(busName);
		}

		public static void UnpauseBus(string busName)
		{
			PausedBuses.Remove(busName);
		}

		/// <summary>Stops the bus's sounds; no sound group is assigned to a bus here, so only a pause is lifted.</summary>
		public static void StopBus(string busName)
		{
			PausedBuses.Remove(busName);
		}

		public static void StopAllPlaylists()
		{
			foreach (var controller in PlaylistController.Instances)
			{
				controller.StopPlaylist();
			}
		}

		public static void FadeAllPlaylistsToVolume(float targetVolume, float fadeTime)
		{
			foreach (var controller in PlaylistController.Instances)
			{
				controller.FadeToVolume(targetVolume, fadeTime);
			}
		}

		public static void ToggleMuteAllPlaylists()
		{
			foreach (var controller in PlaylistController.Instances)
			{
				controller.ToggleMutePlaylist();
			}
		}
	}
}
