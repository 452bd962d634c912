/*
 * Applies the effect ticks times, timeBetweenTicks seconds apart, and then calls TriggerFinish.
 */
using UnityEngine;

public class TemporalTrigger : EffectTrigger
{
	public int ticks;

	public float timeBetweenTicks;

	private int _ticks;

	private float _lapse;

	private void Start()
	{
		_lapse = 0f;
		_ticks = ticks;
	}

	private void Update()
	{
		// Example: with ticks 2 at 1 second, it fires on the first frame and again about a second
		// later. Once the second lapse runs out, it calls finish on every later frame.
		if (_lapse > 0f)
		{
			_lapse -= Time.deltaTime;
		}
		else if (_ticks > 0)
		{
			_lapse = timeBetweenTicks;
			_ticks--;
			TriggerApply();
		}
		else
		{
			TriggerFinish();
		}
	}

	public override bool IsEqualTo(EffectTrigger other)
	{
		if (base.IsEqualTo(other))
		{
			TemporalTrigger temporalTrigger = other as TemporalTrigger;
			if (!temporalTrigger)
			{
				return false;
			}
			// Compares the configured values, not the running counters.
			if (temporalTrigger.ticks != ticks || temporalTrigger.timeBetweenTicks != timeBetweenTicks)
			{
				return false;
			}
			return true;
		}
		return false;
	}
}
