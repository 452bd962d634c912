// Stand-in for the Unity engine (UnityEngine.GameObject): an object of the scene holding a Transform and
// components, with its active state, tag, layer, scene, look-ups (Find, FindGameObjectWithTag, GetComponent...) and
// SendMessage. AddComponent honours RequireComponent and, like the engine's serializer, leaves no
// serialized list, array, string or [Serializable] class field of a new script null.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform transformComponent;
		internal int sceneHandle;
		bool activeSelfFlag = true;
		string tagName = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, (Type[])null) { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			bool rect = false;
			if (components != null)
				foreach (Type t in components)
					if (t != null && typeof(RectTransform).IsAssignableFrom(t)) rect = true;
			AttachTransform(rect ? new RectTransform() : new Transform());
			EngineLoop.RegisterGameObject(this);
			if (components != null)
				foreach (Type t in components)
					if (t != null && !typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		// Used by Instantiate: a bare object whose transform the cloner supplies.
		internal GameObject(string name, Transform transformCopy)
		{
			this.name = name;
			AttachTransform(transformCopy);
			EngineLoop.RegisterGameObject(this);
		}

		void AttachTransform(Transform t)
		{
			t.attachedTo = this;
			t.alive = true;
			transformComponent = t;
			components.Insert(0, t);
		}

		public GameObject gameObject { get { return this; } }

		public Transform transform { get { return transformComponent; } }

		/// <summary>
		/// Any int is kept here, while Unity accepts only layers 0 to 31 and logs an error for
		/// others.
		/// </summary>
		public int layer { get; set; }

		public string tag
		{
			get { return tagName; }
			// Any non-empty string is stored, and null or empty becomes Untagged. Unity throws a
			// UnityException when the tag is not defined in its tag list.
			set { tagName = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public bool CompareTag(string tag) { return tagName == tag; }

		// ---------------------------------------------------------------- active state

		public bool activeSelf { get { return activeSelfFlag; } }

		public bool activeInHierarchy
		{
			get
			{
				if (!alive) return false;
				for (Transform t = transformComponent; t != null; t = t.parentTransform)
					if (!t.attachedTo.activeSelfFlag) return false;
				return true;
			}
		}

		internal void SetActiveSelfQuiet(bool value) { activeSelfFlag = value; }

		public void SetActive(bool value)
		{
			if (!alive || activeSelfFlag == value) return;
			bool was = activeInHierarchy;
			activeSelfFlag = value;
			bool now = activeInHierarchy;
			if (was != now) PropagateActive(now);
		}

		// The hierarchy under this object turned active (or inactive): tell every component whose object
		// is now (no longer) active in the hierarchy, parents first.
		internal void PropagateActive(bool nowActive)
		{
			if (!alive || activeInHierarchy != nowActive) return;
			foreach (Component c in components.ToArray())
			{
				if (!Object.IsAlive(c) || c.attachedTo != this) continue;
				if (nowActive)
				{
					if (!activeInHierarchy) break;
					c.OnBecameActiveInHierarchy();
				}
				else c.OnBecameInactiveInHierarchy();
			}
			if (transformComponent == null) return;
			foreach (Transform child in transformComponent.children.ToArray())
				if (child.attachedTo != null && child.attachedTo.activeSelfFlag) child.attachedTo.PropagateActive(nowActive);
		}

		// ---------------------------------------------------------------- components

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == null) throw new ArgumentNullException(nameof(componentType));
			if (!alive) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
			if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type '" + componentType.Name + "'");
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType.IsInstanceOfType(transformComponent)) return null;
				if (typeof(RectTransform).IsAssignableFrom(componentType))
				{
					transformComponent.ReplaceWith(new RectTransform());
					return transformComponent;
				}
				return null;
			}
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (needed != null && GetComponent(needed) == null) AddComponent(needed);

			Component comp = (Component)Activator.CreateInstance(componentType, true);
			SerializationRules.FillDefaults(comp);
			comp.attachedTo = this;
			comp.alive = true;
			components.Add(comp);
			EngineLoop.RegisterComponent(comp);
			if (activeInHierarchy) comp.OnBecameActiveInHierarchy();
			return comp;
		}

		// Clone support: attach an already built component without running its messages.
		internal void AttachCopiedComponent(Component comp)
		{
			comp.attachedTo = this;
			comp.alive = true;
			components.Add(comp);
			EngineLoop.RegisterComponent(comp);
		}

		internal void RemoveComponent(Component comp)
		{
			components.Remove(comp);
		}

		static bool Matches(Type type, Component c)
		{
			return Object.IsAlive(c) && type.IsInstanceOfType(c);
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (Matches(type, c)) return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			GetComponents(list);
			return list.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in components)
				if (Matches(typeof(T), c)) results.Add((T)(object)c);
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return null;
			Component c = GetComponent(type);
			if (c != null) return c;
			foreach (Transform child in transformComponent.children)
			{
				c = child.attachedTo.GetComponentInChildren(type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			GetComponentsInChildren(includeInactive, list);
			return list.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			List<Component> found = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, found);
			foreach (Component c in found) results.Add((T)(object)c);
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in components)
				if (Matches(type, c)) found.Add(c);
			foreach (Transform child in transformComponent.children)
				child.attachedTo.CollectInChildren(type, includeInactive, found);
		}

		public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

		public T GetComponentInParent<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInParent(typeof(T), includeInactive);
		}

		public Component GetComponentInParent(Type type, bool includeInactive)
		{
			for (Transform t = transformComponent; t != null; t = t.parentTransform)
			{
				if (!includeInactive && !t.attachedTo.activeInHierarchy) continue;
				Component c = t.attachedTo.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		// ---------------------------------------------------------------- messages

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!alive) return;
			bool received = Deliver(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!", this);
		}

		// Messages go to the scripts of an active object, enabled or not (as in the engine).
		bool Deliver(string methodName, object value)
		{
			if (!activeInHierarchy) return false;
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (!Object.IsAlive(mb)) continue;
				received |= ScriptMessages.SendByName(mb, methodName, value);
			}
			return received;
		}

		// ---------------------------------------------------------------- find

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			bool rooted = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
				Transform t = go.transformComponent;
				bool ok = true;
				for (int i = parts.Length - 2; i >= 0; i--)
				{
					t = t.parentTransform;
					if (t == null || t.attachedTo.name != parts[i]) { ok = false; break; }
				}
				if (ok && rooted && t.parentTransform != null) ok = false;
				if (ok) return go;
			}
			return null;
		}

		/// <summary>
		/// A tag that is not defined simply finds nothing here (null, or an empty array below),
		/// whereas Unity throws a UnityException for it.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in EngineLoop.AllGameObjects())
				if (go.activeInHierarchy && go.tagName == tag) return go;
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in EngineLoop.AllGameObjects())
				if (go.activeInHierarchy && go.tagName == tag) list.Add(go);
			return list.ToArray();
		}
	}
}
