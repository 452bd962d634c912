// Stand-in for the DOTween plug-in (DG.Tweening.TweenExtensions): controlling and querying one
// tween (Kill, Complete, Play, Pause, Restart, Rewind, Goto, state, coroutine waits). A null or
// killed tween is ignored, as the plug-in does.
using System.Collections;
using UnityEngine;

namespace DG.Tweening
{
	public static class TweenExtensions
	{
		static bool IsControllable(Tween t)
		{
			return t != null && t.active && !t.isSequenced;
		}

		public static void Kill(this Tween t, bool complete = false)
		{
			if (IsControllable(t))
			{
				TweenManager.Kill(t, complete);
			}
		}

		public static void Complete(this Tween t)
		{
			Complete(t, false);
		}

		public static void Complete(this Tween t, bool withCallbacks)
		{
			if (IsControllable(t))
			{
				TweenManager.Complete(t, withCallbacks);
			}
		}

		public static T Pause<T>(this T t) where T : Tween
		{
			if (IsControllable(t))
			{
				TweenManager.Pause(t);
			}
			return t;
		}

		public static T Play<T>(this T t) where T : Tween
		{
			if (IsControllable(t))
			{
				TweenManager.Play(t);
			}
			return t;
		}

		public static void PlayForward(this Tween t)
		{
			if (IsControllable(t))
			{
				t.isBackwards = false;
				TweenManager.Play(t);
			}
		}

		public static void PlayBackwards(this Tween t)
		{
			if (IsControllable(t))
			{
				t.isBackwards = true;
				TweenManager.Play(t);
			}
		}

		public static void Flip(this Tween t)
		{
			if (IsControllable(t))
			{
				t.isBackwards = !t.isBackwards;
			}
		}

		public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
		{
			if (IsControllable(t))
			{
				if (changeDelayTo >= 0f)
				{
					t.delay = changeDelayTo;
				}
				TweenManager.Restart(t, includeDelay);
			}
		}

		public static void Rewind(this Tween t, bool includeDelay = true)
		{
			if (IsControllable(t))
			{
				TweenManager.Rewind(t, includeDelay);
			}
		}

		/// <summary>Sends the tween to the given time (loops included), playing on from there if asked.</summary>
		public static void Goto(this Tween t, float to, bool andPlay = false)
		{
			if (IsControllable(t))
			{
				TweenManager.Goto(t, to, andPlay);
			}
		}

		public static bool IsActive(this Tween t)
		{
			return t != null && t.active;
		}

		public static bool IsPlaying(this Tween t)
		{
			return t != null && t.active && t.isPlaying;
		}

		public static bool IsComplete(this Tween t)
		{
			return t != null && t.active && t.isComplete;
		}

		public static float Duration(this Tween t, bool includeLoops = true)
		{
			if (t == null || !t.active)
			{
				return 0f;
			}
			if (includeLoops)
			{
				return t.loops == -1 ? float.PositiveInfinity : t.duration * t.loops;
			}
			return t.duration;
		}

		public static float Elapsed(this Tween t, bool includeLoops = true)
		{
			if (t == null || !t.active)
			{
				return 0f;
			}
			return includeLoops ? t.FullPosition() : t.LoopPosition();
		}

		public static float ElapsedPercentage(this Tween t, bool includeLoops = true)
		{
			if (t == null || !t.active)
			{
				return 0f;
			}
			if (includeLoops)
			{
				if (t.loops == -1 || t.duration <= 0f)
				{
					return t.duration <= 0f ? (t.isComplete ? 1f : 0f) : t.LoopPosition() / t.duration;
				}
				return t.FullPosition() / (t.duration * t.loops);
			}
			return t.duration <= 0f ? (t.isComplete ? 1f : 0f) : t.LoopPosition() / t.duration;
		}

		/// <summary>For coroutines: waits until the tween is complete or killed.</summary>
		public static YieldInstruction WaitForCompletion(this Tween t)
		{
			if (t == null || !t.active)
			{
				return null;
			}
			return TweenManager.Host().StartCoroutine(WaitUntilCompleteOrKilled(t));
		}

		static IEnumerator WaitUntilCompleteOrKilled(Tween t)
		{
			while (t.active && !t.isComplete)
			{
				yield return null;
			}
		}
	}
}
