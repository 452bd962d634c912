// Stand-in for the Unity engine (UnityEngine.AudioSource, AudioClip): no sound is
// played. A source keeps its settings and counts as playing from Play until Stop, or until its
// clip's length has passed in unscaled time when it does not loop.
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		AudioClip() { }

		// The sound data is not here: a clip lasts no time.
		public float length { get { return 0f; } }
	}

	public sealed class AudioSource : Behaviour
	{
		bool m_Playing;
		bool m_Paused;
		float m_StartedAt;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }

		float Elapsed { get { return Time.unscaledTime - m_StartedAt; } }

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

		public void Play()
		{
			if (clip == null) return;
			m_Playing = true;
			m_Paused = false;
			m_StartedAt = Time.unscaledTime;
		}

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
		}
	}
}
