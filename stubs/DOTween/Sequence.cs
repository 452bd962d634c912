// Stand-in for the DOTween plug-in (DG.Tweening.Sequence): a tween that holds other tweens,
// intervals and callbacks placed on its own timeline, and plays them as one.
using System.Collections.Generic;

namespace DG.Tweening
{
	public sealed class Sequence : Tween
	{
		internal sealed class Item
		{
			public float start;
			public float length;
			public Tween tween;
			public TweenCallback callback;
			public int order;
		}

		internal readonly List<Item> items = new List<Item>();
		internal float lastTweenInsertTime;
		int nextOrder;

		internal Sequence()
		{
			easeType = Ease.Linear;
		}

		internal void InsertTween(float atPosition, Tween t)
		{
			TweenManager.RemoveFromActive(t);
			if (t.loops == -1)
			{
				t.loops = 1;
			}
			atPosition += t.delay;
			t.isSequenced = true;
			t.creationLocked = true;
			t.sequenceParent = this;
			t.autoKill = false;
			t.delay = 0f;
			t.elapsedDelay = 0f;
			t.delayComplete = true;
			t.isPlaying = true;
			t.isSpeedBased = false;
			AddItem(new Item { start = atPosition, length = t.duration * t.loops, tween = t, order = nextOrder++ });
		}

		internal void InsertCallback(float atPosition, TweenCallback callback)
		{
			AddItem(new Item { start = atPosition, length = 0f, callback = callback, order = nextOrder++ });
		}

		internal void InsertInterval(float atPosition, float interval)
		{
			float end = atPosition + interval;
			if (end > duration)
			{
				duration = end;
			}
		}

		void AddItem(Item item)
		{
			int index = items.Count;
			while (index > 0 && items[index - 1].start > item.start)
			{
				index--;
			}
			items.Insert(index, item);
			float end = item.start + item.length;
			if (end > duration)
			{
				duration = end;
			}
		}

		/// <summary>
		/// Startup always succeeds in this stub, even for an empty Sequence. In DOTween, a Sequence
		/// that holds no tweens or inserted callbacks and has no callbacks set fails its startup
		/// and is killed.
		/// </summary>
		internal override bool Startup()
		{
			return true;
		}

		internal override bool Apply(int prevLoopIndex, float prevLoopPosition, UpdateMode mode)
		{
			int newLoopIndex = LoopIndex();
			float newLoopPosition = LoopPosition();
			if (newLoopIndex == prevLoopIndex)
			{
				RunCycle(newLoopIndex, prevLoopPosition, newLoopPosition, mode);
			}
			else if (newLoopIndex > prevLoopIndex)
			{
				RunCycle(prevLoopIndex, prevLoopPosition, duration, mode);
				for (int loop = prevLoopIndex + 1; loop <= newLoopIndex && active; loop++)
				{
					StartLoop(loop, true);
					RunCycle(loop, 0f, loop == newLoopIndex ? newLoopPosition : duration, mode);
				}
			}
			else
			{
				RunCycle(prevLoopIndex, prevLoopPosition, 0f, mode);
				for (int loop = prevLoopIndex - 1; loop >= newLoopIndex && active; loop--)
				{
					StartLoop(loop, false);
					RunCycle(loop, duration, loop == newLoopIndex ? newLoopPosition : 0f, mode);
				}
			}
			return true;
		}

		/// <summary>A Restart loop jumps back to the start of the timeline; a Yoyo one goes on from where it is.</summary>
		void StartLoop(int loop, bool forward)
		{
			if (loopType == LoopType.Yoyo)
			{
				return;
			}
			float internalStart = forward ? 0f : duration;
			float from = forward ? duration : 0f;
			Move(from, internalStart, UpdateMode.Silent);
		}

		void RunCycle(int loopIndex, float from, float to, UpdateMode mode)
		{
			if (!active)
			{
				return;
			}
			if (loopType == LoopType.Yoyo && loopIndex % 2 == 1)
			{
				from = duration - from;
				to = duration - to;
			}
			Move(Eased(from), Eased(to), mode);
		}

		float Eased(float time)
		{
			if (duration <= 0f || (easeType == Ease.Linear && easeCurve == null && customEase == null))
			{
				return time;
			}
			return EaseManager.Evaluate(this, time, duration) * duration;
		}

		/// <summary>Moves the inner timeline from one time to another, driving the nested tweens and callbacks.</summary>
		void Move(float from, float to, UpdateMode mode)
		{
			if (to >= from)
			{
				for (int i = 0; i < items.Count && active; i++)
				{
					Item item = items[i];
					if (item.callback != null)
					{
						bool passed = item.start <= to && (item.start > from || (item.start == 0f && from == 0f && (to > 0f || duration <= 0f)));
						if (passed && mode == UpdateMode.Update)
						{
							Fire(item.callback);
						}
						continue;
					}
					if (item.start > to || !item.tween.active)
					{
						continue;
					}
					float local = to - item.start;
					if (local > item.length)
					{
						local = item.length;
					}
					if (item.tween.startupDone && item.tween.FullPosition() == local && (item.tween.isComplete || local < item.length))
					{
						continue;
					}
					GotoNested(item.tween, local, mode);
				}
			}
			else
			{
				for (int i = items.Count - 1; i >= 0 && active; i--)
				{
					Item item = items[i];
					if (item.callback != null)
					{
						if (item.start >= to && item.start < from && mode == UpdateMode.Update)
						{
							Fire(item.callback);
						}
						continue;
					}
					if (item.start > from || !item.tween.active || !item.tween.startupDone)
					{
						continue;
					}
					float local = to - item.start;
					if (local < 0f)
					{
						local = 0f;
					}
					if (item.tween.FullPosition() == local && !item.tween.isComplete)
					{
						continue;
					}
					GotoNested(item.tween, local, mode);
				}
			}
		}

		static void GotoNested(Tween t, float local, UpdateMode mode)
		{
			bool wasBackwards = t.isBackwards;
			t.isBackwards = false;
			if (t.GotoFull(local, mode))
			{
				// A nested tween whose target was destroyed stops taking part; the Sequence goes on.
				TweenManager.Kill(t, false);
			}
			t.isBackwards = wasBackwards;
		}

		internal override void OnKilled()
		{
			foreach (Item item in items)
			{
				if (item.tween != null && item.tween.active)
				{
					TweenManager.Kill(item.tween, false);
				}
			}
		}
	}
}
