// Stand-in for the Unity engine (UnityEngine.Object): base of every engine object, with a name, an
// instance id, Unity's null rules (a destroyed object compares equal to null and is false), Instantiate
// (copies the GameObject tree with its components), Destroy at the end of the frame, DontDestroyOnLoad
// and FindObjectOfType(s).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		DontUnloadUnusedAsset = 32,
		HideAndDontSave = 61
	}

	public class Object
	{
		static int nextInstanceId;

		int instanceId;
		string objectName = "";
		// False once the object is destroyed (or, for a component, while it is not attached to a GameObject).
		internal bool alive = true;
		internal bool destroyQueued;

		public HideFlags hideFlags { get; set; }

		public Object()
		{
			instanceId = System.Threading.Interlocked.Decrement(ref nextInstanceId);
		}

		public string name
		{
			get { return GetObjectName(); }
			set { SetObjectName(value); }
		}

		internal virtual string GetObjectName() { return objectName; }
		internal virtual void SetObjectName(string value) { objectName = value ?? ""; }

		public int GetInstanceID() { return instanceId; }

		public override int GetHashCode() { return instanceId; }

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null && !(other is Object)) return false;
			return this == o;
		}

		public override string ToString()
		{
			return IsAlive(this) ? name + " (" + GetType().FullName + ")" : "null";
		}

		internal static bool IsAlive(Object o) { return (object)o != null && o.alive; }

		public static implicit operator bool(Object exists) { return IsAlive(exists); }

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = !IsAlive(x), yNull = !IsAlive(y);
			if (xNull && yNull) return true;
			if (xNull || yNull) return false;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		internal Object ShallowCopy() { return (Object)MemberwiseClone(); }

		internal void AssignNewIdentity()
		{
			instanceId = System.Threading.Interlocked.Decrement(ref nextInstanceId);
			alive = true;
			destroyQueued = false;
		}

		// ---------------------------------------------------------------- Instantiate

		static void CheckOriginal(Object original)
		{
			if (!IsAlive(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
		}

		public static Object Instantiate(Object original)
		{
			CheckOriginal(original);
			return Cloner.Clone(original, null, false, null, null);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			CheckOriginal(original);
			return Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			CheckOriginal(original);
			return Cloner.Clone(original, null, true, position, rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			CheckOriginal(original);
			return Cloner.Clone(original, parent, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, parent, false);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Instantiate((Object)original, parent, worldPositionStays);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation, parent);
		}

		// ---------------------------------------------------------------- Destroy

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (!IsAlive(obj)) return;
			EngineLoop.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			// allowDestroyingAssets is ignored in this stub, so any live object is destroyed at
			// once; Unity refuses to destroy an asset unless this argument is true.
			if (!IsAlive(obj)) return;
			EngineLoop.DestroyNow(obj);
		}

		// Called by the engine when the object is destroyed (after OnDisable/OnDestroy for components).
		internal virtual void DestroyInternal()
		{
			alive = false;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (!IsAlive(target)) return;
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go == null) return;
			SceneManagement.SceneManager.MoveToDontDestroyOnLoad(go.transform.root.gameObject);
		}

		// ---------------------------------------------------------------- Find

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T), false);
		}

		public static Object FindObjectOfType(Type type, bool includeInactive)
		{
			foreach (Object o in EngineLoop.FindObjects(type, includeInactive))
				return o;
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindObjectsOfType<T>(false);
		}

		public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in EngineLoop.FindObjects(typeof(T), includeInactive))
				list.Add((T)o);
			return list.ToArray();
		}
	}
}
