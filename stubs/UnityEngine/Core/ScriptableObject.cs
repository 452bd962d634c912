// Stand-in for the Unity engine (UnityEngine.ScriptableObject, StateMachineBehaviour): data objects that
// are not part of a scene. CreateInstance makes one and calls its Awake and OnEnable, as the engine does.
using System;
using System.Reflection;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public ScriptableObject()
		{
			EngineLoop.RegisterScriptable(this);
		}

		internal void Wake()
		{
			ScriptMessages.Send(this, ScriptMessages.Message.Awake);
			if (IsAlive(this)) ScriptMessages.Send(this, ScriptMessages.Message.OnEnable);
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("Instance of " + (type != null ? type.Name : "null") + " couldn't be created because it is not a ScriptableObject.");
				return null;
			}
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			SerializationRules.FillDefaults(so);
			so.Wake();
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		internal static Type FindType(string className)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types)
					if (t != null && (t.Name == className || t.FullName == className) && typeof(ScriptableObject).IsAssignableFrom(t))
						return t;
			}
			return null;
		}
	}
}

namespace UnityEngine
{
	// Scripts of animator states. No animator state machine runs here, so nothing calls these.
	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}
}
