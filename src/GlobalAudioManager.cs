using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The volumes of the master mixer's groups, set through their exposed parameters (sfxVol,
/// musicVol, uiVol). A volume is kept from 0 to 1 and written to the mixer in decibels; a muted
/// parameter is held at silence and gets its kept volume back when unmuted. Volumes set before
/// the manager exists are applied when it wakes.
/// </summary>
public class GlobalAudioManager : MonoBehaviour
{
	public static GlobalAudioManager Instance;

	public AudioMixer masterMixer;

	private const float SilenceDecibels = -80f;

	private static readonly Dictionary<string, float> _volumes = new Dictionary<string, float>();
	private static readonly HashSet<string> _muted = new HashSet<string>();
	private static readonly Dictionary<string, Tween> _fades = new Dictionary<string, Tween>();

	private void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
		UpdateVolume(0f, 0f, true);
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Sets the parameter's volume (0 to 1), fading to it over time seconds of real time. A muted
	/// parameter keeps the volume for when it is unmuted.
	/// </summary>
	public static void SetVolume(string parameter, float volume, float time)
	{
		_volumes[parameter] = Mathf.Clamp01(volume);
		Apply(parameter, time, 0f, true);
	}

	public static void MuteMixer(string parameter)
	{
		_muted.Add(parameter);
		Apply(parameter, 0f, 0f, true);
	}

	public static void UnMuteMixer(string parameter)
	{
		_muted.Remove(parameter);
		Apply(parameter, 0f, 0f, true);
	}

	/// <summary>
	/// Writes every kept volume to the mixer again (after a snapshot change), fading over time
	/// seconds after delay seconds, on real time when ignoreTimeScale is set.
	/// </summary>
	public static void UpdateVolume(float time, float delay, bool ignoreTimeScale)
	{
		HashSet<string> parameters = new HashSet<string>(_volumes.Keys);
		parameters.UnionWith(_muted);
		foreach (string parameter in parameters)
		{
			Apply(parameter, time, delay, ignoreTimeScale);
		}
	}

	private static void Apply(string parameter, float time, float delay, bool ignoreTimeScale)
	{
		if (Instance == null || Instance.masterMixer == null)
		{
			return;
		}
		AudioMixer mixer = Instance.masterMixer;
		float target = GetDecibels(parameter);
		Tween fade;
		if (_fades.TryGetValue(parameter, out fade))
		{
			fade.Kill();
			_fades.Remove(parameter);
		}
		float current;
		if (time <= 0f && delay <= 0f || !mixer.GetFloat(parameter, out current))
		{
			mixer.SetFloat(parameter, target);
			return;
		}
		_fades[parameter] = DOTween.To(() => current, x =>
		{
			current = x;
			mixer.SetFloat(parameter, x);
		}, target, time).SetDelay(delay).SetUpdate(ignoreTimeScale).OnComplete(() => _fades.Remove(parameter));
	}

	/// <summary>
	/// The kept volume in decibels: full volume is 0 dB, half is about -6 dB, and silence (or a
	/// mute) is -80 dB. A parameter never set plays at full volume.
	/// </summary>
	private static float GetDecibels(string parameter)
	{
		if (_muted.Contains(parameter))
		{
			return SilenceDecibels;
		}
		float volume;
		if (!_volumes.TryGetValue(parameter, out volume))
		{
			volume = 1f;
		}
		return volume > 0.0001f ? Mathf.Max(SilenceDecibels, 20f * Mathf.Log10(volume)) : SilenceDecibels;
	}
}
