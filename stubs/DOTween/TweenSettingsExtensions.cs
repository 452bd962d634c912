// Stand-in for the DOTween plug-in (DG.Tweening.TweenSettingsExtensions): the chained settings of
// a tween (ease, delay, loops, update type, id, target, callbacks) and the building of Sequences.
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>
	/// The plug-in also has Prepend, PrependInterval, AppendInterval and PrependCallback for
	/// Sequences, and OnWaypointChange. This stub has none of them, so code that calls them can't
	/// be built against it.
	/// </summary>
	public static class TweenSettingsExtensions
	{
		/// <summary>Settings are taken while a tween is being set up; a killed or nested tween keeps its own.</summary>
		static bool CanSet(Tween t)
		{
			return t != null && t.active && !t.creationLocked;
		}

		public static T SetAutoKill<T>(this T t) where T : Tween
		{
			return SetAutoKill(t, true);
		}

		public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
		{
			if (CanSet(t))
			{
				t.autoKill = autoKillOnCompletion;
			}
			return t;
		}

		public static T SetId<T>(this T t, object id) where T : Tween
		{
			if (t != null && t.active)
			{
				t.id = id;
			}
			return t;
		}

		public static T SetTarget<T>(this T t, object target) where T : Tween
		{
			if (t != null && t.active)
			{
				t.target = target;
			}
			return t;
		}

		public static T SetLoops<T>(this T t, int loops) where T : Tween
		{
			if (CanSet(t))
			{
				SetLoopCount(t, loops);
			}
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			if (CanSet(t))
			{
				SetLoopCount(t, loops);
				t.loopType = loopType;
			}
			return t;
		}

		static void SetLoopCount(Tween t, int loops)
		{
			if (loops < -1)
			{
				loops = -1;
			}
			else if (loops == 0)
			{
				loops = 1;
			}
			t.loops = loops;
		}

		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			if (t != null && t.active)
			{
				SetEaseType(t, ease, DOTween.DefaultEaseOvershootOrAmplitude, 0f);
			}
			return t;
		}

		public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
		{
			if (t != null && t.active)
			{
				SetEaseType(t, ease, overshoot, 0f);
			}
			return t;
		}

		static void SetEaseType(Tween t, Ease ease, float overshootOrAmplitude, float period)
		{
			t.easeType = ease == Ease.Unset ? (t is Sequence ? Ease.Linear : Ease.OutQuad) : ease;
			t.easeCurve = null;
			t.customEase = null;
			t.easeOvershootOrAmplitude = overshootOrAmplitude;
			t.easePeriod = period;
		}

		/// <summary>Eases along the curve (a curve left unset eases linearly).</summary>
		public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
		{
			if (t != null && t.active)
			{
				SetEaseType(t, Ease.Linear, DOTween.DefaultEaseOvershootOrAmplitude, 0f);
				t.easeCurve = animCurve;
			}
			return t;
		}

		public static T SetEase<T>(this T t, EaseFunction customEase) where T : Tween
		{
			if (t != null && t.active)
			{
				SetEaseType(t, Ease.Linear, DOTween.DefaultEaseOvershootOrAmplitude, 0f);
				t.customEase = customEase;
			}
			return t;
		}

		/// <summary>Pooling of killed tweens is not done here: every tween is new, so this changes nothing.</summary>
		public static T SetRecyclable<T>(this T t) where T : Tween
		{
			return t;
		}

		/// <summary>Pooling of killed tweens is not done here: every tween is new, so this changes nothing.</summary>
		public static T SetRecyclable<T>(this T t, bool recyclable) where T : Tween
		{
			return t;
		}

		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
		{
			// A tween set this way always runs in the Normal update here. The plug-in uses
			// DOTween.defaultUpdateType, which is Normal unless it was changed.
			return SetUpdate(t, UpdateType.Normal, isIndependentUpdate);
		}

		public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
		{
			if (t != null && t.active && !t.isSequenced)
			{
				t.updateType = updateType;
				t.isIndependentUpdate = isIndependentUpdate;
			}
			return t;
		}

		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
			{
				t.onStart = action;
			}
			return t;
		}

		public static T OnPause<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
			{
				t.onPause = action;
			}
			return t;
		}

		public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
			{
				t.onRewind = action;
			}
			return t;
		}

		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
			{
				t.onUpdate = action;
			}
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
			{
				t.onComplete = action;
			}
			return t;
		}

		public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
			{
				t.onKill = action;
			}
			return t;
		}

		public static T SetAs<T>(this T t, TweenParams tweenParams) where T : Tween
		{
			if (CanSet(t) && tweenParams != null)
			{
				tweenParams.ApplyTo(t);
			}
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			if (CanSet(t))
			{
				t.delay = delay < 0f ? 0f : delay;
				t.elapsedDelay = 0f;
				t.delayComplete = t.delay <= 0f;
			}
			return t;
		}

		public static T SetRelative<T>(this T t) where T : Tween
		{
			return SetRelative(t, true);
		}

		public static T SetRelative<T>(this T t, bool isRelative) where T : Tween
		{
			if (CanSet(t) && !t.isFrom && !t.startupDone)
			{
				t.isRelative = isRelative;
			}
			return t;
		}

		public static T SetSpeedBased<T>(this T t) where T : Tween
		{
			return SetSpeedBased(t, true);
		}

		public static T SetSpeedBased<T>(this T t, bool isSpeedBased) where T : Tween
		{
			if (CanSet(t) && !t.startupDone && !(t is Sequence))
			{
				t.isSpeedBased = isSpeedBased;
			}
			return t;
		}

		/// <summary>Makes the tween go from the given value to the current one (applied at once).</summary>
		public static T From<T>(this T t) where T : Tweener
		{
			return From(t, false);
		}

		public static T From<T>(this T t, bool isRelative) where T : Tweener
		{
			if (CanSet(t) && !t.startupDone && !t.isFrom)
			{
				t.SetFrom(isRelative);
			}
			return t;
		}

		public static Sequence Append(this Sequence s, Tween t)
		{
			if (CanAdd(s, t))
			{
				s.lastTweenInsertTime = s.duration;
				s.InsertTween(s.duration, t);
			}
			return s;
		}

		public static Sequence Join(this Sequence s, Tween t)
		{
			if (CanAdd(s, t))
			{
				s.InsertTween(s.lastTweenInsertTime, t);
			}
			return s;
		}

		public static Sequence Insert(this Sequence s, float atPosition, Tween t)
		{
			if (CanAdd(s, t))
			{
				s.lastTweenInsertTime = atPosition;
				s.InsertTween(atPosition, t);
			}
			return s;
		}

		public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
		{
			if (CanSet(s) && !s.startupDone && callback != null)
			{
				s.InsertCallback(s.duration, callback);
			}
			return s;
		}

		public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
		{
			if (CanSet(s) && !s.startupDone && callback != null)
			{
				s.InsertCallback(atPosition, callback);
			}
			return s;
		}

		static bool CanAdd(Sequence s, Tween t)
		{
			if (!CanSet(s) || s.startupDone || t == null || !t.active || t.isSequenced || ReferenceEquals(s, t))
			{
				return false;
			}
			return true;
		}
	}
}
