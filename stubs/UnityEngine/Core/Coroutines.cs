// Stand-in for the Unity engine's coroutines: Coroutine, YieldInstruction, WaitForSeconds(Realtime),
// WaitForEndOfFrame, WaitForFixedUpdate, WaitUntil, WaitWhile, CustomYieldInstruction, and the runner that
// resumes them on the stand-in's frames (nested IEnumerators and Coroutines are waited for).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { None, NextFrame, Seconds, EndOfFrame, FixedUpdate, Routine, Async }

		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator rootRoutine;
		internal readonly string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal Wait wait;
		internal int readyFrame;
		internal double untilTime;
		internal Coroutine waitRoutine;
		internal AsyncOperation waitAsync;
		internal bool running;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			rootRoutine = routine;
			this.methodName = methodName;
			stack.Push(routine);
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }

		public bool MoveNext() { return keepWaiting; }

		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		double waitUntil = -1;

		public WaitForSecondsRealtime(float time)
		{
			waitTime = time;
		}

		public float waitTime { get; set; }

		public override bool keepWaiting
		{
			get
			{
				if (waitUntil < 0) waitUntil = Time.realtimeExact + waitTime;
				bool wait = Time.realtimeExact < waitUntil;
				if (!wait) waitUntil = -1;
				return wait;
			}
		}

		public override void Reset() { waitUntil = -1; }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;

		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }

		public override bool keepWaiting { get { return !predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;

		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }

		public override bool keepWaiting { get { return predicate(); } }
	}

	internal static class CoroutineRunner
	{
		static readonly List<Coroutine> all = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine(owner, routine, methodName);
			all.Add(c);
			Advance(c);
			return c;
		}

		static void Finish(Coroutine c)
		{
			if (c.done) return;
			c.done = true;
			c.stack.Clear();
			c.wait = Coroutine.Wait.None;
			all.Remove(c);
		}

		internal static void Stop(Coroutine c)
		{
			Finish(c);
		}

		internal static void Stop(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return;
			foreach (Coroutine c in all.ToArray())
				if (c.owner == (object)owner && c.rootRoutine == routine) Finish(c);
		}

		internal static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine c in all.ToArray())
				if (c.owner == (object)owner && c.methodName == methodName) Finish(c);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in all.ToArray())
				if ((object)c.owner == (object)owner) Finish(c);
		}

		internal static void Clear()
		{
			foreach (Coroutine c in all.ToArray()) Finish(c);
			all.Clear();
		}

		// Runs the coroutine until its next yield and records what it waits for.
		static void Advance(Coroutine c)
		{
			if (c.running) return;
			c.running = true;
			try
			{
				while (!c.done)
				{
					if (c.stack.Count == 0) { Complete(c); return; }
					IEnumerator top = c.stack.Peek();
					bool moved;
					try
					{
						moved = top.MoveNext();
					}
					catch (Exception e)
					{
						Debug.LogException(e, c.owner);
						Finish(c);
						return;
					}
					if (c.done) return;
					if (!moved)
					{
						c.stack.Pop();
						continue;
					}
					object y = top.Current;
					if (top is CustomYieldInstruction)
					{
						SetWait(c, Coroutine.Wait.NextFrame);
						return;
					}
					if (y == null) { SetWait(c, Coroutine.Wait.NextFrame); return; }
					if (y is WaitForSeconds)
					{
						SetWait(c, Coroutine.Wait.Seconds);
						c.untilTime = Time.timeExact + ((WaitForSeconds)y).seconds;
						return;
					}
					if (y is WaitForEndOfFrame) { SetWait(c, Coroutine.Wait.EndOfFrame); return; }
					if (y is WaitForFixedUpdate) { SetWait(c, Coroutine.Wait.FixedUpdate); return; }
					if (y is Coroutine)
					{
						Coroutine inner = (Coroutine)y;
						if (inner.done) { SetWait(c, Coroutine.Wait.NextFrame); return; }
						SetWait(c, Coroutine.Wait.Routine);
						c.waitRoutine = inner;
						return;
					}
					if (y is AsyncOperation)
					{
						AsyncOperation op = (AsyncOperation)y;
						SetWait(c, op.isDone ? Coroutine.Wait.NextFrame : Coroutine.Wait.Async);
						c.waitAsync = op;
						return;
					}
					if (y is IEnumerator)
					{
						c.stack.Push((IEnumerator)y);
						continue;
					}
					SetWait(c, Coroutine.Wait.NextFrame);
					return;
				}
			}
			finally
			{
				c.running = false;
			}
		}

		static void SetWait(Coroutine c, Coroutine.Wait wait)
		{
			c.wait = wait;
			c.readyFrame = Time.frameCount + 1;
			c.waitRoutine = null;
			c.waitAsync = null;
		}

		static void Complete(Coroutine c)
		{
			Finish(c);
			// Whoever waited for this coroutine goes on at once.
			foreach (Coroutine w in all.ToArray())
				if (w.wait == Coroutine.Wait.Routine && w.waitRoutine == c && !w.done && OwnerAlive(w))
				{
					w.wait = Coroutine.Wait.None;
					Advance(w);
				}
		}

		static bool OwnerAlive(Coroutine c)
		{
			return Object.IsAlive(c.owner) && c.owner.gameObject != null && c.owner.gameObject.activeInHierarchy;
		}

		static bool Ready(Coroutine c, Coroutine.Wait phase)
		{
			switch (c.wait)
			{
				case Coroutine.Wait.NextFrame:
					return phase == Coroutine.Wait.NextFrame && Time.frameCount >= c.readyFrame;
				case Coroutine.Wait.Seconds:
					return phase == Coroutine.Wait.NextFrame && Time.frameCount >= c.readyFrame && Time.timeExact >= c.untilTime;
				case Coroutine.Wait.Routine:
					return phase == Coroutine.Wait.NextFrame && c.waitRoutine.done;
				case Coroutine.Wait.Async:
					return phase == Coroutine.Wait.NextFrame && c.waitAsync.isDone;
				case Coroutine.Wait.EndOfFrame:
					return phase == Coroutine.Wait.EndOfFrame;
				case Coroutine.Wait.FixedUpdate:
					return phase == Coroutine.Wait.FixedUpdate;
			}
			return false;
		}

		// phase: NextFrame (after Update), FixedUpdate (after the physics step), EndOfFrame.
		internal static void RunPhase(Coroutine.Wait phase)
		{
			foreach (Coroutine c in all.ToArray())
			{
				if (c.done) continue;
				if (!OwnerAlive(c)) { Finish(c); continue; }
				if (!Ready(c, phase)) continue;
				c.wait = Coroutine.Wait.None;
				Advance(c);
			}
		}
	}
}
