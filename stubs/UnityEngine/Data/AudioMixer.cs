// Stand-in for the Unity engine (UnityEngine.Audio.AudioMixer, AudioMixerSnapshot): a
// mixer keeps the values of its exposed parameters (set ones only, as the mixer asset is not here).
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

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

		public AudioMixerSnapshot FindSnapshot(string name) { return null; }
	}

	public class AudioMixerSnapshot : Object
	{
		public void TransitionTo(float timeToReach) { }
	}
}
