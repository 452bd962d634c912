// Stand-in for the Unity engine (UnityEngine.AudioSource, AudioClip, AudioListener): no sound is
// played. A source keeps its settings and counts as playing from Play until Stop, or until its
// clip's length has passed in unscaled time when it does not loop.
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		AudioClip() { }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			if (channels <= 0) throw new ArgumentException("Number of channels must be greater than zero.");
			if (frequency <= 0) throw new ArgumentException("Frequency must be greater than zero.");
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.samples = lengthSamples;
			clip.channels = channels;
			clip.frequency = frequency;
			return clip;
		}

		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
		public bool loadInBackground { get { return false; } }
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	public sealed class AudioSource : Behaviour
	{
		bool m_Playing;
		bool m_Paused;
		float m_StartedAt;

		public AudioClip clip { get; set; }
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool ignoreListenerPause { get; set; }
		public bool ignoreListenerVolume { get; set; }
		public bool bypassEffects { get; set; }
		public int priority { get; set; } = 128;
		public float panStereo { get; set; }
		public float spatialBlend { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;

		float Elapsed { get { return (Time.unscaledTime - m_StartedAt) * Math.Abs(pitch); } }

		bool Finished
		{
			get { return !loop && (clip == null || Elapsed >= clip.length); }
		}

		public bool isPlaying
		{
			get
			{
				if (!m_Playing || m_Paused) return false;
				if (Finished) m_Playing = false;
				return m_Playing;
			}
		}

		public float time
		{
			get
			{
				if (!m_Playing || clip == null || clip.length <= 0f) return 0f;
				float t = Elapsed;
				return loop ? t % clip.length : Math.Min(t, clip.length);
			}
			set { m_StartedAt = Time.unscaledTime - value / Math.Max(0.0001f, Math.Abs(pitch)); }
		}

		public void Play()
		{
			if (clip == null) return;
			m_Playing = true;
			m_Paused = false;
			m_StartedAt = Time.unscaledTime;
		}

		public void Play(ulong delay) { Play(); }
		public void PlayDelayed(float delay) { Play(); }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
		}

		public void Pause() { if (m_Playing) m_Paused = true; }
		public void UnPause() { m_Paused = false; }
	}
}
