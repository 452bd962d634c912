/*
 * Keeps a float value between a minimum and a maximum, all held in ObscuredFloat fields, and
 * raises events when they change. Writes to Value are clamped and reported through OnStateUpdated,
 * or refused when variableStat is false. Changing minValue or maxValue raises its own event with
 * the old and new bound, then re-clamps the value without raising OnStateUpdated. Subscriptions go
 * through lock-free add and remove accessors.
 */
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class Stat
{
	/// <summary>
	/// Receives a bound's value before and after a change.
	/// </summary>
	public delegate void MinMaxStateUpdate(float oldValue, float newValue);

	private ObscuredFloat _value;

	private ObscuredFloat _minValue;

	private ObscuredFloat _maxValue;

	/// <summary>
	/// When false, writes to Value are refused and only re-announce the current value.
	/// </summary>
	public ObscuredBool variableStat = true;

	private event System.Action<float> OnStateUpdatedEvent;

	private event MinMaxStateUpdate OnMaxValueStateUpdatedEvent;

	private event MinMaxStateUpdate OnMinValueStateUpdatedEvent;

	/// <summary>
	/// Sets max before min, each clamping the default value, then stores initValue directly, so it
	/// is neither clamped nor reported.
	/// </summary>
	public Stat(float max, float min, float initValue)
	{
		maxValue = max;
		minValue = min;
		_value = initValue;
		variableStat = true;
	}

	public ObscuredFloat Value
	{
		get
		{
			return _value;
		}
		set
		{
			// Listeners run before _value is stored, so reading Value inside them still gives the
			// old value. With bounds 0 and 100, writing 150 reports and stores 100, and writing -5
			// reports and stores 0.
			if (variableStat)
			{
				if (value > (float)maxValue)
				{
					if (this.OnStateUpdatedEvent != null)
					{
						this.OnStateUpdatedEvent(maxValue);
					}
					_value = maxValue;
				}
				else if (value < (float)minValue)
				{
					if (this.OnStateUpdatedEvent != null)
					{
						this.OnStateUpdatedEvent(minValue);
					}
					_value = minValue;
				}
				else
				{
					if (this.OnStateUpdatedEvent != null)
					{
						this.OnStateUpdatedEvent(value);
					}
					_value = value;
				}
			}
			else
			{
				UnityEngine.Debug.Log("Stat can not be modified");
				if (this.OnStateUpdatedEvent != null)
				{
					this.OnStateUpdatedEvent(_value);
				}
			}
		}
	}

	public ObscuredFloat minValue
	{
		get
		{
			return _minValue;
		}
		set
		{
			// The min event fires before the re-clamp, so its listeners still see the unclamped
			// Value; the clamp itself raises no OnStateUpdated.
			float oldValue = _minValue;
			_minValue = value;
			if (this.OnMinValueStateUpdatedEvent != null)
			{
				this.OnMinValueStateUpdatedEvent(oldValue, _minValue);
			}
			_value = UnityEngine.Mathf.Clamp(_value, _minValue, _maxValue);
		}
	}

	public ObscuredFloat maxValue
	{
		get
		{
			return _maxValue;
		}
		set
		{
			float oldValue = _maxValue;
			_maxValue = value;
			if (this.OnMaxValueStateUpdatedEvent != null)
			{
				this.OnMaxValueStateUpdatedEvent(oldValue, _maxValue);
			}
			// Same order as minValue: the event fires first, then the value is silently clamped
			// into the new range.
			_value = UnityEngine.Mathf.Clamp(_value, minValue, _maxValue);
		}
	}

	public event System.Action<float> OnStateUpdated
	{
		add
		{
			// Retries until no other thread replaced the delegate between the read and the
			// CompareExchange, so concurrent subscriptions are not lost; every other accessor here
			// uses the same loop.
			System.Action<float> action = this.OnStateUpdatedEvent;
			System.Action<float> action2;
			do
			{
				action2 = action;
				action = System.Threading.Interlocked.CompareExchange(ref this.OnStateUpdatedEvent, (System.Action<float>)System.Delegate.Combine(action2, value), action);
			}
			while (action != action2);
		}
		remove
		{
			System.Action<float> action = this.OnStateUpdatedEvent;
			System.Action<float> action2;
			do
			{
				action2 = action;
				action = System.Threading.Interlocked.CompareExchange(ref this.OnStateUpdatedEvent, (System.Action<float>)System.Delegate.Remove(action2, value), action);
			}
			while (action != action2);
		}
	}

	public event MinMaxStateUpdate OnMaxValueStateUpdated
	{
		add
		{
			MinMaxStateUpdate minMaxStateUpdate = this.OnMaxValueStateUpdatedEvent;
			MinMaxStateUpdate minMaxStateUpdate2;
			do
			{
				minMaxStateUpdate2 = minMaxStateUpdate;
				minMaxStateUpdate = System.Threading.Interlocked.CompareExchange(ref this.OnMaxValueStateUpdatedEvent, (MinMaxStateUpdate)System.Delegate.Combine(minMaxStateUpdate2, value), minMaxStateUpdate);
			}
			while (minMaxStateUpdate != minMaxStateUpdate2);
		}
		remove
		{
			MinMaxStateUpdate minMaxStateUpdate = this.OnMaxValueStateUpdatedEvent;
			MinMaxStateUpdate minMaxStateUpdate2;
			do
			{
				minMaxStateUpdate2 = minMaxStateUpdate;
				minMaxStateUpdate = System.Threading.Interlocked.CompareExchange(ref this.OnMaxValueStateUpdatedEvent, (MinMaxStateUpdate)System.Delegate.Remove(minMaxStateUpdate2, value), minMaxStateUpdate);
			}
			while (minMaxStateUpdate != minMaxStateUpdate2);
		}
	}

	public event MinMaxStateUpdate OnMinValueStateUpdated
	{
		add
		{
			MinMaxStateUpdate minMaxStateUpdate = this.OnMinValueStateUpdatedEvent;
			MinMaxStateUpdate minMaxStateUpdate2;
			do
			{
				minMaxStateUpdate2 = minMaxStateUpdate;
				minMaxStateUpdate = System.Threading.Interlocked.CompareExchange(ref this.OnMinValueStateUpdatedEvent, (MinMaxStateUpdate)System.Delegate.Combine(minMaxStateUpdate2, value), minMaxStateUpdate);
			}
			while (minMaxStateUpdate != minMaxStateUpdate2);
		}
		remove
		{
			MinMaxStateUpdate minMaxStateUpdate = this.OnMinValueStateUpdatedEvent;
			MinMaxStateUpdate minMaxStateUpdate2;
			do
			{
				minMaxStateUpdate2 = minMaxStateUpdate;
				minMaxStateUpdate = System.Threading.Interlocked.CompareExchange(ref this.OnMinValueStateUpdatedEvent, (MinMaxStateUpdate)System.Delegate.Remove(minMaxStateUpdate2, value), minMaxStateUpdate);
			}
			while (minMaxStateUpdate != minMaxStateUpdate2);
		}
	}
}
