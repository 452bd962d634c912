using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The camera's colour filter for the time of day. In the morning its fade runs from 0 (full day)
/// to 1 (dusk) while the shop is open; in the afternoon the night effect takes over, with an
/// amount that a room may lower (the final boss room darkens it less). A new morning starts from
/// full day again.
/// </summary>
public class MorningNightFilter : MonoBehaviour
{
	[Serializable]
	public class NightEffect
	{
		public bool enabled;
		[Range(0, 1)]
		public float Amount = 1f;
	}

	public NightEffect nightEffect_v2 = new NightEffect();

	[Range(0, 1)]
	[SerializeField]
	private float _fade;
	private DayTime _currentDayTime;
	private Tweener _fadeTween;

	public DayTime currentDayTime
	{
		get { return _currentDayTime; }
		set
		{
			if (value == DayTime.Morning && _currentDayTime != DayTime.Morning)
			{
				StopFade();
				_fade = 0f;
			}
			_currentDayTime = value;
			UpdateTime();
		}
	}

	public float GetFade()
	{
		return _fade;
	}

	/// <summary>
	/// Moves the fade to value over duration seconds, replacing a running fade; with no duration it
	/// is set at once and no tween is returned.
	/// </summary>
	public Tweener SetFade(float value, float duration = 0f)
	{
		StopFade();
		if (duration <= 0f)
		{
			_fade = Mathf.Clamp01(value);
			return null;
		}
		_fadeTween = DOTween.To(GetFade, x => _fade = Mathf.Clamp01(x), value, duration).SetEase(Ease.Linear).SetTarget(this);
		return _fadeTween;
	}

	/// <summary>
	/// Holds the fade where it is (the shop closed before its time ran out).
	/// </summary>
	public void PauseFade()
	{
		if (_fadeTween != null)
		{
			_fadeTween.Pause();
		}
	}

	public void StopFade()
	{
		if (_fadeTween != null)
		{
			_fadeTween.Kill();
			_fadeTween = null;
		}
	}

	/// <summary>
	/// Applies the look of the current time of day again, after the camera moved to another area.
	/// </summary>
	public void UpdateTime()
	{
		nightEffect_v2.enabled = _currentDayTime == DayTime.Afternoon;
	}
}
