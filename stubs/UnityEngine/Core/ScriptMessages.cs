// Stand-in for the Unity engine's script message dispatch: finds a script's message methods (Awake, Start,
// Update, ... of any access level) by reflection, cached per type, and calls them; an exception thrown by a
// script is logged through Debug.LogException, as the engine does, and does not stop the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class ScriptMessages
	{
		internal enum Message
		{
			Awake,
			OnEnable,
			Start,
			Update,
			LateUpdate,
			FixedUpdate,
			OnDisable,
			OnDestroy,
			OnApplicationQuit,
			Count
		}

		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<Type, MethodInfo[]> messageCache = new Dictionary<Type, MethodInfo[]>();
		static readonly Dictionary<(Type, string), MethodInfo[]> nameCache = new Dictionary<(Type, string), MethodInfo[]>();

		static MethodInfo[] MessagesOf(Type type)
		{
			MethodInfo[] found;
			lock (messageCache)
			{
				if (messageCache.TryGetValue(type, out found)) return found;
				found = new MethodInfo[(int)Message.Count];
				for (int i = 0; i < found.Length; i++)
					found[i] = FindParameterless(type, ((Message)i).ToString());
				messageCache[type] = found;
				return found;
			}
		}

		// Most derived method of that name without parameters, below MonoBehaviour.
		static MethodInfo FindParameterless(Type type, string name)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Flags))
					if (m.Name == name && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition) return m;
			return null;
		}

		internal static bool Has(Object target, Message message)
		{
			return MessagesOf(target.GetType())[(int)message] != null;
		}

		// Calls the message if the script has it. A Start (or other message) written as a coroutine is started.
		internal static void Send(Object target, Message message)
		{
			MethodInfo m = MessagesOf(target.GetType())[(int)message];
			if (m == null) return;
			object result = Call(target, m, null);
			IEnumerator routine = result as IEnumerator;
			MonoBehaviour mb = target as MonoBehaviour;
			if (routine != null && Object.IsAlive(mb) && mb.gameObject.activeInHierarchy)
				mb.StartCoroutine(routine);
		}

		internal static object Call(Object mb, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, mb);
			}
			catch (Exception e)
			{
				Debug.LogException(e, mb);
			}
			return null;
		}

		static MethodInfo[] Named(Type type, string name)
		{
			MethodInfo[] found;
			lock (nameCache)
			{
				if (nameCache.TryGetValue((type, name), out found)) return found;
				List<MethodInfo> list = new List<MethodInfo>();
				HashSet<string> seen = new HashSet<string>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(Flags))
						if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
						{
							string key = m.GetParameters().Length == 0 ? "" : m.GetParameters()[0].ParameterType.FullName;
							if (seen.Add(key)) list.Add(m);
						}
				found = list.ToArray();
				nameCache[(type, name)] = found;
				return found;
			}
		}

		static bool Accepts(Type parameterType, object value)
		{
			if (value == null) return !parameterType.IsValueType || Nullable.GetUnderlyingType(parameterType) != null;
			return parameterType.IsInstanceOfType(value);
		}

		// SendMessage: the method of that name taking no argument or the value. True if the script had one.
		internal static bool SendByName(MonoBehaviour mb, string name, object value)
		{
			MethodInfo[] methods = Named(mb.GetType(), name);
			if (methods.Length == 0) return false;
			MethodInfo chosen = null;
			foreach (MethodInfo m in methods)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 1 && Accepts(ps[0].ParameterType, value)) { chosen = m; break; }
			}
			if (chosen == null)
				foreach (MethodInfo m in methods)
					if (m.GetParameters().Length == 0) { chosen = m; break; }
			if (chosen == null)
			{
				Debug.LogError("Failed to call function " + name + " of class " + mb.GetType().Name + "\nCalling function " + name + " with no parameters but the function requires 1.", mb);
				return true;
			}
			object result = Call(mb, chosen, chosen.GetParameters().Length == 1 ? new[] { value } : null);
			IEnumerator routine = result as IEnumerator;
			if (routine != null && Object.IsAlive(mb) && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
			return true;
		}

		// Invoke / InvokeRepeating: a method of that name without parameters.
		internal static bool InvokeByName(MonoBehaviour mb, string name)
		{
			foreach (MethodInfo m in Named(mb.GetType(), name))
				if (m.GetParameters().Length == 0)
				{
					object result = Call(mb, m, null);
					IEnumerator routine = result as IEnumerator;
					if (routine != null && Object.IsAlive(mb) && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
					return true;
				}
			Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.", mb);
			return false;
		}

		// StartCoroutine(string[, value]): calls the method and returns its enumerator.
		internal static IEnumerator CallCoroutineMethod(MonoBehaviour mb, string name, object value)
		{
			foreach (MethodInfo m in Named(mb.GetType(), name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (!typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) continue;
				if (ps.Length == 0 && value == null) return Call(mb, m, null) as IEnumerator;
				if (ps.Length == 1 && Accepts(ps[0].ParameterType, value)) return Call(mb, m, new[] { value }) as IEnumerator;
			}
			Debug.LogError("Coroutine '" + name + "' couldn't be started!", mb);
			return null;
		}
	}
}
