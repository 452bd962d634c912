// Stand-in for the Unity engine's Invoke/InvokeRepeating timers: calls a script's method by name after a
// delay of scaled time (and again every repeat interval), until cancelled or the script is destroyed.
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class InvokeScheduler
	{
		sealed class Entry
		{
			internal MonoBehaviour owner;
			internal string method;
			internal double due;
			internal float repeat;
			internal bool cancelled;
		}

		static readonly List<Entry> entries = new List<Entry>();

		internal static void Add(MonoBehaviour owner, string method, float delay, float repeat)
		{
			if (repeat >= 0f && repeat <= 0.00001f)
			{
				// InvokeRepeating with a zero interval is refused by the engine.
				throw new UnityException("Invoke repeat rate has to be larger than 0.00001F");
			}
			entries.Add(new Entry { owner = owner, method = method, due = Time.timeExact + (delay < 0f ? 0f : delay), repeat = repeat });
		}

		internal static void Cancel(MonoBehaviour owner, string method)
		{
			foreach (Entry e in entries)
				if ((object)e.owner == (object)owner && (method == null || e.method == method)) e.cancelled = true;
			entries.RemoveAll(e => e.cancelled);
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			foreach (Entry e in entries)
				if (!e.cancelled && (object)e.owner == (object)owner && (method == null || e.method == method)) return true;
			return false;
		}

		internal static void Clear() { entries.Clear(); }

		// Calls every invoke whose time has come (in the order they fall due).
		internal static void Run()
		{
			List<Entry> dueNow = new List<Entry>();
			foreach (Entry e in entries)
				if (!e.cancelled && e.due <= Time.timeExact) dueNow.Add(e);
			dueNow.Sort((a, b) => a.due.CompareTo(b.due));
			foreach (Entry e in dueNow)
			{
				if (e.cancelled) continue;
				if (!Object.IsAlive(e.owner)) { e.cancelled = true; continue; }
				if (e.repeat > 0f) e.due += e.repeat;
				else e.cancelled = true;
				ScriptMessages.InvokeByName(e.owner, e.method);
			}
			entries.RemoveAll(e => e.cancelled || !Object.IsAlive(e.owner));
		}
	}
}
