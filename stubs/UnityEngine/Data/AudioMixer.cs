// Stand-in for the Unity engine (UnityEngine.Audio.AudioMixer, AudioMixerGroup, AudioMixerSnapshot): a
// mixer keeps the values of its exposed parameters (set ones only, as the mixer asset is not here).
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		public bool SetFloat(string name, float value)
		{
			if (name == null) return false;
			exposed[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			if (name != null && exposed.TryGetValue(name, out value)) return true;
			value = 0f;
			return false;
		}

		public bool ClearFloat(string name) { return name != null && exposed.Remove(name); }

		public AudioMixerSnapshot FindSnapshot(string name) { return null; }
		public AudioMixerGroup[] FindMatchingGroups(string subPath) { return new AudioMixerGroup[0]; }
		public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach) { }
	}

	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer { get; internal set; }
	}

	public class AudioMixerSnapshot : Object
	{
		public AudioMixer audioMixer { get; internal set; }
		public void TransitionTo(float timeToReach) { }
	}
}
