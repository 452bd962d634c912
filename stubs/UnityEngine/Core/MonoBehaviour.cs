// Stand-in for the Unity engine (UnityEngine.MonoBehaviour): the base of game scripts. The engine loop
// (EngineLoop/FrameStepper) calls its message methods (Awake, OnEnable, Start, Update, ...) by reflection;
// it runs coroutines and Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		// Engine state.
		internal bool awoken;
		internal bool started;
		internal bool startQueued;
		internal bool enableCalled;

		public static void print(object message)
		{
			Debug.Log(message);
		}

		// ---------------------------------------------------------------- coroutines

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			return StartCoroutineInternal(routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = ScriptMessages.CallCoroutineMethod(this, methodName, value);
			if (routine == null) return null;
			return StartCoroutineInternal(routine, methodName);
		}

		Coroutine StartCoroutineInternal(IEnumerator routine, string methodName)
		{
			if (!alive) return null;
			if (attachedTo == null || !attachedTo.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!", this);
				return null;
			}
			return CoroutineRunner.Start(this, routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			CoroutineRunner.Stop(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null) CoroutineRunner.Stop(routine);
		}

		public void StopCoroutine(string methodName)
		{
			CoroutineRunner.Stop(this, methodName);
		}

		public void StopAllCoroutines()
		{
			CoroutineRunner.StopAll(this);
		}

		// ---------------------------------------------------------------- Invoke

		public void Invoke(string methodName, float time)
		{
			InvokeScheduler.Add(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			InvokeScheduler.Add(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			InvokeScheduler.Cancel(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			InvokeScheduler.Cancel(this, methodName);
		}

		public bool IsInvoking(string methodName)
		{
			return InvokeScheduler.IsInvoking(this, methodName);
		}

		// ---------------------------------------------------------------- engine hooks

		internal override void OnBecameActiveInHierarchy()
		{
			EngineLoop.Activate(this);
		}

		internal override void OnBecameInactiveInHierarchy()
		{
			EngineLoop.Deactivate(this, true);
		}

		internal override void OnEnabledChanged(bool nowEnabled)
		{
			if (!alive || attachedTo == null || !attachedTo.activeInHierarchy) return;
			if (nowEnabled) EngineLoop.Activate(this);
			else EngineLoop.Deactivate(this, false);
		}

		internal override void OnRemoving()
		{
			EngineLoop.Deactivate(this, true);
			InvokeScheduler.Cancel(this, null);
			if (awoken) ScriptMessages.Send(this, ScriptMessages.Message.OnDestroy);
		}
	}
}
