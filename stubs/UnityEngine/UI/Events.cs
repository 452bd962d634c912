// Stand-in for the Unity engine (UnityEngine.Events): UnityAction delegates and UnityEvent with
// runtime listeners that Invoke really calls, in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		private readonly List<Delegate> m_Listeners = new List<Delegate>();

		protected void AddDelegate(Delegate d)
		{
			if (d != null)
				m_Listeners.Add(d);
		}

		// A copy, so a listener may add or remove listeners while the event runs.
		protected Delegate[] Listeners()
		{
			return m_Listeners.ToArray();
		}

		public void RemoveAllListeners()
		{
			m_Listeners.Clear();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddDelegate(call); }

		public void Invoke()
		{
			foreach (Delegate d in Listeners())
				((UnityAction)d)();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddDelegate(call); }

		public void Invoke(T0 arg0)
		{
			foreach (Delegate d in Listeners())
				((UnityAction<T0>)d)(arg0);
		}
	}
}
