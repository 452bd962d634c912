// Stand-in for the Unity engine (UnityEngine.Component, Behaviour): a part attached to a GameObject; its
// name, tag and component look-ups are those of its GameObject. Behaviour adds the enabled switch.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject attachedTo;

		public Component()
		{
			// Unity: a component exists only once the engine attached it to a GameObject.
			alive = false;
		}

		public GameObject gameObject { get { return attachedTo; } }

		public Transform transform { get { return attachedTo != null ? attachedTo.transform : null; } }

		internal override string GetObjectName() { return attachedTo != null ? attachedTo.name : base.GetObjectName(); }
		internal override void SetObjectName(string value)
		{
			if (attachedTo != null) attachedTo.name = value;
			else base.SetObjectName(value);
		}

		public string tag
		{
			get { return attachedTo.tag; }
			set { attachedTo.tag = value; }
		}

		public bool CompareTag(string tag) { return attachedTo.CompareTag(tag); }

		public T GetComponent<T>() { return attachedTo.GetComponent<T>(); }

		public T GetComponentInChildren<T>() { return attachedTo.GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return attachedTo.GetComponentInChildren<T>(includeInactive); }

		public T GetComponentInParent<T>() { return attachedTo.GetComponentInParent<T>(false); }

		public T[] GetComponents<T>() { return attachedTo.GetComponents<T>(); }

		public T[] GetComponentsInChildren<T>() { return attachedTo.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return attachedTo.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string methodName) { attachedTo.SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { attachedTo.SendMessage(methodName, null, options); }

		// Engine hooks: the GameObject's hierarchy turned active / inactive, or the component is going away.
		internal virtual void OnBecameActiveInHierarchy() { }
		internal virtual void OnBecameInactiveInHierarchy() { }
		internal virtual void OnRemoving() { }
	}

	public class Behaviour : Component
	{
		bool enabledFlag = true;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value) return;
				enabledFlag = value;
				OnEnabledChanged(value);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return alive && enabledFlag && attachedTo != null && attachedTo.activeInHierarchy; }
		}

		internal virtual void OnEnabledChanged(bool nowEnabled) { }

		internal void SetEnabledQuiet(bool value) { enabledFlag = value; }
	}
}
