// Stand-in for the DOTween plug-in (DG.Tweening.Core.TweenerCore): the tweener of one value,
// read through a getter and written through a setter, with its plug-in doing the arithmetic.
using DG.Tweening.Plugins;

namespace DG.Tweening.Core
{
	/// <summary>
	/// Unlike the plug-in's TweenerCore, this stub has no ChangeStartValue, ChangeEndValue or
	/// ChangeValues, so a running tween's start or end value can't be changed through its methods.
	/// </summary>
	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
	{
		public T2 startValue;
		public T2 endValue;
		public T2 changeValue;
		public TPlugOptions plugOptions;
		public DOGetter<T1> getter;
		public DOSetter<T1> setter;

		internal ValuePlugin<T1, T2, TPlugOptions> plugin;
		/// <summary>Runs once the start values are read (punches and shakes take their base there).</summary>
		internal System.Action onStartup;

		internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, ValuePlugin<T1, T2, TPlugOptions> plugin, TPlugOptions options)
		{
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = duration < 0f ? 0f : duration;
			this.plugin = plugin;
			this.plugOptions = options;
		}

		internal override bool Startup()
		{
			if (!isFrom)
			{
				startValue = plugin.ConvertToStartValue(this, getter());
				if (isRelative)
				{
					endValue = plugin.Add(startValue, endValue);
				}
			}
			changeValue = plugin.GetChange(this, startValue, endValue);
			if (isSpeedBased && !isSequenced)
			{
				duration = plugin.GetSpeedBasedDuration(plugOptions, duration, changeValue);
			}
			if (onStartup != null)
			{
				onStartup();
			}
			return true;
		}

		internal override void SetFrom(bool relative)
		{
			isFrom = true;
			isRelative = relative;
			T2 current = plugin.ConvertToStartValue(this, getter());
			startValue = relative ? plugin.Add(current, endValue) : endValue;
			endValue = current;
			if (!IsDestroyed(target))
			{
				setter(plugin.ToValue(plugOptions, startValue));
			}
		}

		internal override bool Apply(int prevLoopIndex, float prevLoopPosition, UpdateMode mode)
		{
			if (IsDestroyed(target))
			{
				return false;
			}
			int loopIndex = LoopIndex();
			float time = LoopPosition();
			if (loopType == LoopType.Yoyo && loopIndex % 2 == 1)
			{
				time = duration - time;
			}
			float eased = EaseManager.Evaluate(this, time, duration);
			int increments = loopType == LoopType.Incremental ? loopIndex : 0;
			setter(plugin.Evaluate(plugOptions, this, startValue, changeValue, eased, increments, time, duration));
			return true;
		}
	}
}
