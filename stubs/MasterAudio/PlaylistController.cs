// Stand-in for the Master Audio plug-in (DarkTonic.MasterAudio.PlaylistController): a music player
// component. No music plays; it keeps the playlist it was asked to play, its state, its volume and
// mute flag, and runs volume fades over the engine's frames (in real time, so they go on while the
// game is paused), calling the fade's callback when it ends.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class PlaylistController : MonoBehaviour
	{
		public enum PlaylistStates
		{
			NotInScene,
			Stopped,
			Playing,
		}

		public bool isMuted;

		private float _playlistVolume = 1f;
		private PlaylistStates _state = PlaylistStates.Stopped;
		private MasterAudio.Playlist _currentPlaylist;

		private bool _fading;
		private float _fadeFrom;
		private float _fadeTo;
		private float _fadeTime;
		private float _fadeElapsed;
		private Action _fadeCallback;

		/// <summary>Every playlist controller in the loaded scenes.</summary>
		public static List<PlaylistController> Instances
		{
			get { return new List<PlaylistController>(FindObjectsOfType<PlaylistController>()); }
		}

		/// <summary>Setting the volume ends any running fade (without its callback).</summary>
		public float PlaylistVolume
		{
			get { return _playlistVolume; }
			set
			{
				_fading = false;
				_fadeCallback = null;
				_playlistVolume = value;
			}
		}

		public PlaylistStates PlaylistState
		{
			get { return _state; }
		}

		public void StartPlaylist(string playlistName)
		{
			_currentPlaylist = new MasterAudio.Playlist { playlistName = playlistName };
			_state = PlaylistStates.Playing;
		}

		public void StopPlaylist(bool onlyFadingClip = false)
		{
			_state = PlaylistStates.Stopped;
		}

		public void ToggleMutePlaylist()
		{
			isMuted = !isMuted;
		}

		/// <summary>
		/// Moves the volume to targetVolume linearly over fadeTime seconds, then calls callback. A
		/// time of zero sets it at once. A new fade replaces a running one.
		/// </summary>
		public void FadeToVolume(float targetVolume, float fadeTime, Action callback = null)
		{
			if (fadeTime <= 0f)
			{
				_fading = false;
				_fadeCallback = null;
				_playlistVolume = targetVolume;
				if (callback != null)
				{
					callback();
				}
				return;
			}
			_fading = true;
			_fadeFrom = _playlistVolume;
			_fadeTo = targetVolume;
			_fadeTime = fadeTime;
			_fadeElapsed = 0f;
			_fadeCallback = callback;
		}

		private void Update()
		{
			if (!_fading)
			{
				return;
			}
			_fadeElapsed += Time.unscaledDeltaTime;
			if (_fadeElapsed < _fadeTime)
			{
				_playlistVolume = Mathf.Lerp(_fadeFrom, _fadeTo, _fadeElapsed / _fadeTime);
				return;
			}
			_playlistVolume = _fadeTo;
			_fading = false;
			Action callback = _fadeCallback;
			_fadeCallback = null;
			if (callback != null)
			{
				callback();
			}
		}
	}
}
