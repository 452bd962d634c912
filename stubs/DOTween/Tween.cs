// Stand-in for the DOTween plug-in (DG.Tweening.Tween / Tweener): the state every tween keeps
// (delay, loops, ease, callbacks, position) and how it moves to a new position.
using System;
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>How a move to a new position treats the callbacks.</summary>
	internal enum UpdateMode
	{
		/// <summary>A normal frame update: every callback fires.</summary>
		Update,
		/// <summary>A jump (Goto, Complete, Rewind): no OnStart/OnStepComplete nor Sequence callbacks.</summary>
		Goto,
		/// <summary>An internal reset: no callback at all.</summary>
		Silent
	}

	public abstract class Tween
	{
		public float timeScale = 1f;
		internal bool isBackwards;
		public object id;
		internal object target;
		internal UpdateType updateType = UpdateType.Normal;
		internal bool isIndependentUpdate;
		internal TweenCallback onPause;
		internal TweenCallback onRewind;
		internal TweenCallback onUpdate;
		internal TweenCallback onStepComplete;
		internal TweenCallback onComplete;
		internal TweenCallback onKill;

		internal TweenCallback onStart;
		internal bool active = true;
		internal bool isSequenced;
		internal Sequence sequenceParent;
		internal bool autoKill = true;
		internal float duration;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal float delay;
		internal float elapsedDelay;
		internal bool delayComplete = true;
		internal bool isRelative;
		internal bool isFrom;
		internal bool isSpeedBased;
		internal bool isPlaying = true;
		internal bool isComplete;
		internal bool playedOnce;
		internal bool startupDone;
		internal float position;
		internal int completedLoops;
		internal Ease easeType = Ease.OutQuad;
		internal AnimationCurve easeCurve;
		internal EaseFunction customEase;
		internal float easeOvershootOrAmplitude = DOTween.DefaultEaseOvershootOrAmplitude;
		internal float easePeriod;
		internal bool creationLocked;

		/// <summary>The elapsed time of the tween, loops included and delay excluded.</summary>
		public float fullPosition
		{
			get { return FullPosition(); }
			set { this.Goto(value, isPlaying); }
		}

		/// <summary>Reads the start values (and the duration of a speed-based tween) the first time the tween runs.</summary>
		internal abstract bool Startup();

		/// <summary>Puts the target where the tween is now (from the previous position for Sequences).</summary>
		internal abstract bool Apply(int prevLoopIndex, float prevLoopPosition, UpdateMode mode);

		internal float FullDuration()
		{
			if (loops == -1)
			{
				return float.PositiveInfinity;
			}
			return duration * loops;
		}

		internal float FullPosition()
		{
			if (loops != -1 && completedLoops >= loops)
			{
				return duration * loops;
			}
			return duration * completedLoops + position;
		}

		internal int LoopIndex()
		{
			if (loops != -1 && completedLoops >= loops)
			{
				return Math.Max(0, loops - 1);
			}
			return completedLoops;
		}

		internal float LoopPosition()
		{
			if (loops != -1 && completedLoops >= loops)
			{
				return duration;
			}
			return position;
		}

		void SetFullPosition(float full)
		{
			if (full < 0f)
			{
				full = 0f;
			}
			if (loops != -1 && full >= duration * loops)
			{
				completedLoops = loops;
				position = duration;
				return;
			}
			if (duration <= 0f)
			{
				completedLoops = 0;
				position = 0f;
				return;
			}
			int done = (int)Math.Floor(full / duration);
			float inLoop = full - done * duration;
			if (inLoop < 0f)
			{
				inLoop = 0f;
			}
			completedLoops = done;
			position = inLoop;
		}

		internal static bool IsDestroyed(object target)
		{
			UnityEngine.Object obj = target as UnityEngine.Object;
			return !ReferenceEquals(obj, null) && obj == null;
		}

		internal static void Fire(TweenCallback callback)
		{
			if (callback == null)
			{
				return;
			}
			try
			{
				callback();
			}
			catch (Exception e)
			{
				Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e);
			}
		}

		/// <summary>
		/// Moves the tween to a full position (loops included). Returns true when the tween must
		/// be killed (it completed with auto-kill, or its target was destroyed).
		/// </summary>
		internal bool GotoFull(float toFull, UpdateMode mode)
		{
			if (!startupDone)
			{
				if (!DoStartup())
				{
					return true;
				}
			}
			if (IsDestroyed(target))
			{
				return true;
			}
			if (!playedOnce && mode == UpdateMode.Update)
			{
				playedOnce = true;
				Fire(onStart);
				if (!active)
				{
					return false;
				}
			}
			bool wasComplete = isComplete;
			bool wasPlaying = isPlaying;
			int prevCompleted = completedLoops;
			int prevLoopIndex = LoopIndex();
			float prevLoopPosition = LoopPosition();
			SetFullPosition(toFull);
			isComplete = loops != -1 && completedLoops >= loops;
			bool rewound = isBackwards && !isComplete && completedLoops == 0 && position <= 0f && mode == UpdateMode.Update;
			if (isComplete || rewound)
			{
				if (!isSequenced)
				{
					isPlaying = false;
				}
			}
			bool applied;
			try
			{
				applied = Apply(prevLoopIndex, prevLoopPosition, mode);
			}
			catch (Exception e)
			{
				Debug.LogWarning("DOTween: a tween failed to set its target and was killed: " + e.Message);
				applied = false;
			}
			if (!applied)
			{
				return true;
			}
			if (!active)
			{
				return false;
			}
			if (mode != UpdateMode.Silent)
			{
				Fire(onUpdate);
			}
			if (mode == UpdateMode.Update)
			{
				int steps = completedLoops - prevCompleted;
				for (int i = 0; i < steps && active; i++)
				{
					Fire(onStepComplete);
				}
			}
			if (isComplete && !wasComplete && mode != UpdateMode.Silent && active)
			{
				Fire(onComplete);
			}
			if (rewound && active)
			{
				Fire(onRewind);
			}
			if (!isPlaying && wasPlaying && (!isComplete || !autoKill) && mode != UpdateMode.Silent && active)
			{
				Fire(onPause);
			}
			return isComplete && autoKill && !isSequenced;
		}

		internal bool DoStartup()
		{
			if (IsDestroyed(target))
			{
				return false;
			}
			bool ok;
			try
			{
				ok = Startup();
			}
			catch (Exception e)
			{
				Debug.LogWarning("DOTween: a tween could not start and was killed: " + e.Message);
				ok = false;
			}
			startupDone = ok;
			return ok;
		}

		/// <summary>One frame of time for a playing root tween.</summary>
		internal void Advance(float deltaTime)
		{
			if (!active || !isPlaying)
			{
				return;
			}
			deltaTime *= timeScale;
			if (!delayComplete)
			{
				elapsedDelay += deltaTime;
				if (elapsedDelay < delay)
				{
					return;
				}
				deltaTime = elapsedDelay - delay;
				elapsedDelay = delay;
				delayComplete = true;
				if (!startupDone && !DoStartup())
				{
					TweenManager.Kill(this, false);
					return;
				}
			}
			float to;
			if (isBackwards)
			{
				to = FullPosition() - deltaTime;
				if (to < 0f)
				{
					to = 0f;
				}
			}
			else if (duration <= 0f && loops == -1)
			{
				// Zero duration with infinite loops: one loop a frame.
				if (!startupDone && !DoStartup())
				{
					TweenManager.Kill(this, false);
					return;
				}
				if (!playedOnce)
				{
					playedOnce = true;
					Fire(onStart);
				}
				Apply(LoopIndex(), 0f, UpdateMode.Update);
				completedLoops++;
				Fire(onUpdate);
				Fire(onStepComplete);
				return;
			}
			else
			{
				to = FullPosition() + deltaTime;
			}
			if (GotoFull(to, UpdateMode.Update))
			{
				TweenManager.Kill(this, false);
			}
		}

		/// <summary>Called by Kill: the Sequence also kills what it holds.</summary>
		internal virtual void OnKilled()
		{
		}
	}

	/// <summary>A tween that animates one value.</summary>
	public abstract class Tweener : Tween
	{
		/// <summary>Makes the tween start from the given value and end on the current one.</summary>
		internal abstract void SetFrom(bool relative);
	}
}
