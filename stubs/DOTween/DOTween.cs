// Stand-in for the DOTween plug-in (DG.Tweening.DOTween): creating generic tweens and Sequences,
// and controlling the live tweens by target or id.
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		internal const float DefaultEaseOvershootOrAmplitude = 1.70158f;

		internal static TweenerCore<T1, T2, TPlugOptions> Create<T1, T2, TPlugOptions>(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, ValuePlugin<T1, T2, TPlugOptions> plugin, TPlugOptions options) where TPlugOptions : struct
		{
			TweenerCore<T1, T2, TPlugOptions> t = new TweenerCore<T1, T2, TPlugOptions>(getter, setter, endValue, duration, plugin, options);
			TweenManager.AddActive(t);
			return t;
		}

		public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return Create(getter, setter, endValue, duration, FloatPlugin.Instance, new FloatOptions());
		}

		public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
		{
			return Create(getter, setter, endValue, duration, IntPlugin.Instance, new NoOptions());
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
		{
			return Create(getter, setter, endValue, duration, Vector2Plugin.Instance, new VectorOptions());
		}

		public static TweenerCore<Color, Color, NoOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return Create(getter, setter, endValue, duration, ColorPlugin.Instance, new NoOptions());
		}

		public static TweenerCore<string, string, StringOptions> To(DOGetter<string> getter, DOSetter<string> setter, string endValue, float duration)
		{
			return Create(getter, setter, endValue, duration, StringPlugin.Instance, new StringOptions { richTextEnabled = true });
		}

		/// <summary>A virtual tween: only the setter is called, from startValue to endValue.</summary>
		public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
		{
			float value = startValue;
			return To(() => value, x =>
			{
				value = x;
				setter(x);
			}, endValue, duration);
		}

		public static Sequence Sequence()
		{
			Sequence s = new Sequence();
			TweenManager.AddActive(s);
			return s;
		}

		/// <summary>Kills the tweens with the given target or id; returns how many.</summary>
		public static int Kill(object targetOrId, bool complete = false)
		{
			int count = 0;
			foreach (Tween t in TweenManager.Filter(targetOrId))
			{
				if (t.active)
				{
					TweenManager.Kill(t, complete);
					count++;
				}
			}
			return count;
		}

		/// <summary>Sends the tweens with the given target or id to their end; returns how many.</summary>
		public static int Complete(object targetOrId, bool withCallbacks = false)
		{
			int count = 0;
			foreach (Tween t in TweenManager.Filter(targetOrId))
			{
				if (TweenManager.Complete(t, withCallbacks))
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>Restarts the tweens with the given target or id; returns how many.</summary>
		public static int Restart(object targetOrId, bool includeDelay = true, float changeDelayTo = -1f)
		{
			int count = 0;
			foreach (Tween t in TweenManager.Filter(targetOrId))
			{
				if (changeDelayTo >= 0f)
				{
					t.delay = changeDelayTo;
				}
				TweenManager.Restart(t, includeDelay);
				count++;
			}
			return count;
		}

		/// <summary>The live tweens with the given id, or null when there are none.</summary>
		public static List<Tween> TweensById(object id, bool playingOnly = false)
		{
			if (id == null)
			{
				return null;
			}
			List<Tween> found = new List<Tween>();
			foreach (Tween t in TweenManager.All())
			{
				if (t.id != null && (ReferenceEquals(t.id, id) || t.id.Equals(id)) && (!playingOnly || t.isPlaying))
				{
					found.Add(t);
				}
			}
			return found.Count > 0 ? found : null;
		}

		public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
		{
			foreach (Tween t in TweenManager.Filter(targetOrId))
			{
				if (!alsoCheckIfIsPlaying || t.isPlaying)
				{
					return true;
				}
			}
			return false;
		}
	}
}
