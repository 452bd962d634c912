// Stand-in for the Steamworks.NET plug-in (Steamworks.SteamAPI, Callback<T>, CallResult<T>): a plain
// local client that always counts as running. Services queue their results; SteamAPI.RunCallbacks
// hands each queued result to every Callback<T> of its type and to the CallResult<T> waiting on its
// call handle.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamAPI
	{
		public static bool Init()
		{
			return true;
		}

		public static void RunCallbacks()
		{
			CallbackDispatcher.RunFrame();
		}

		public static bool IsSteamRunning()
		{
			return true;
		}
	}

	internal interface ICallbackTarget
	{
		void Dispatch(object result, SteamAPICall_t call);
	}

	internal static class CallbackDispatcher
	{
		private static readonly List<KeyValuePair<object, SteamAPICall_t>> _queue = new List<KeyValuePair<object, SteamAPICall_t>>();
		private static readonly List<ICallbackTarget> _targets = new List<ICallbackTarget>();
		private static ulong _nextCall = 1;

		internal static SteamAPICall_t NewCall()
		{
			return new SteamAPICall_t(_nextCall++);
		}

		// Queues a result as the result of a call.
		internal static void PostCallResult(object result, SteamAPICall_t call)
		{
			_queue.Add(new KeyValuePair<object, SteamAPICall_t>(result, call));
		}

		// Queues a result as the result of a new call, whose handle is returned.
		internal static SteamAPICall_t PostCallResult(object result)
		{
			SteamAPICall_t call = NewCall();
			PostCallResult(result, call);
			return call;
		}

		internal static void PostCallback(object result)
		{
			_queue.Add(new KeyValuePair<object, SteamAPICall_t>(result, SteamAPICall_t.Invalid));
		}

		internal static void Register(ICallbackTarget target)
		{
			if (!_targets.Contains(target))
			{
				_targets.Add(target);
			}
		}

		internal static void Unregister(ICallbackTarget target)
		{
			_targets.Remove(target);
		}

		// Results queued by a handler wait for the next RunFrame.
		internal static void RunFrame()
		{
			var pending = new List<KeyValuePair<object, SteamAPICall_t>>(_queue);
			_queue.Clear();
			foreach (KeyValuePair<object, SteamAPICall_t> item in pending)
			{
				foreach (ICallbackTarget target in _targets.ToArray())
				{
					target.Dispatch(item.Key, item.Value);
				}
			}
		}

		internal static void Clear()
		{
			_queue.Clear();
			_targets.Clear();
		}
	}

	public sealed class Callback<T> : ICallbackTarget
	{
		public delegate void DispatchDelegate(T param);

		private readonly DispatchDelegate _func;

		private Callback(DispatchDelegate func)
		{
			_func = func;
		}

		public static Callback<T> Create(DispatchDelegate func)
		{
			var callback = new Callback<T>(func);
			CallbackDispatcher.Register(callback);
			return callback;
		}

		void ICallbackTarget.Dispatch(object result, SteamAPICall_t call)
		{
			if (result is T && _func != null)
			{
				_func((T)result);
			}
		}
	}

	public sealed class CallResult<T> : ICallbackTarget
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		private readonly APIDispatchDelegate _func;
		private SteamAPICall_t _call = SteamAPICall_t.Invalid;

		private CallResult(APIDispatchDelegate func)
		{
			_func = func;
		}

		public static CallResult<T> Create(APIDispatchDelegate func = null)
		{
			return new CallResult<T>(func);
		}

		// Waits for the result of this call; a later Set replaces the call waited on.
		public void Set(SteamAPICall_t hAPICall)
		{
			_call = hAPICall;
			if (_call == SteamAPICall_t.Invalid)
			{
				CallbackDispatcher.Unregister(this);
			}
			else
			{
				CallbackDispatcher.Register(this);
			}
		}

		void ICallbackTarget.Dispatch(object result, SteamAPICall_t call)
		{
			if (call == SteamAPICall_t.Invalid || call != _call || !(result is T))
			{
				return;
			}
			_call = SteamAPICall_t.Invalid;
			CallbackDispatcher.Unregister(this);
			if (_func != null)
			{
				_func((T)result, false);
			}
		}
	}
}
