// Stand-in for the Master Audio plug-in (DarkTonic.MasterAudio.SoundGroupVariation): one playing
// instance of a sound group. There is no audio here and no clip length, so a variation plays until it
// is stopped (by a script, by its group being stopped, or by a newer sound of its group taking its
// voice); stopping raises SoundFinished once.
using System;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class SoundGroupVariation
	{
		public delegate void SoundFinishedEventHandler();

		public event SoundFinishedEventHandler SoundFinished;

		internal readonly string GroupName;
		internal readonly Transform SourceTransform;
		internal float VolumePercentage;
		internal float? Pitch;
		private bool _playing = true;
		private bool _paused;

		internal SoundGroupVariation(string groupName, Transform sourceTransform, float volumePercentage, float? pitch)
		{
			GroupName = groupName;
			SourceTransform = sourceTransform;
			VolumePercentage = volumePercentage;
			Pitch = pitch;
		}

		/// <summary>True from the start until stopped, except while paused.</summary>
		public bool IsPlaying
		{
			get { return _playing && !_paused; }
		}

		internal bool IsActive
		{
			get { return _playing; }
		}

		public void Stop(bool stopAllSoundsOfTransform = false, bool okIfNotPlaying = false)
		{
			if (stopAllSoundsOfTransform && SourceTransform != null)
			{
				MasterAudio.StopAllSoundsOfTransform(SourceTransform);
			}
			Finish();
		}

		/// <summary>Fades the sound out and stops it; with no audio the fade has nothing to wait for.</summary>
		public void FadeOutNow(float fadeTime)
		{
			Finish();
		}

		internal void Pause()
		{
			_paused = true;
		}

		internal void Unpause()
		{
			_paused = false;
		}

		internal void Finish()
		{
			if (!_playing)
			{
				return;
			}
			_playing = false;
			_paused = false;
			MasterAudio.OnVariationFinished(this);
			if (SoundFinished != null)
			{
				SoundFinished();
			}
		}
	}
}
