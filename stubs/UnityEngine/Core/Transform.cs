// Stand-in for the Unity engine (UnityEngine.Transform): position, rotation and scale of a GameObject in
// a parent/child hierarchy (local values stored, world values derived through the parents), child order,
// Find, Translate/Rotate and point/direction conversions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 localPositionValue = Vector3.zero;
		internal Quaternion localRotationValue = Quaternion.identity;
		internal Vector3 localScaleValue = Vector3.one;

		protected internal Transform() { }

		public bool hasChanged { get; set; } = true;

		// ---------------------------------------------------------------- local values

		public virtual Vector3 localPosition
		{
			get { return localPositionValue; }
			set { localPositionValue = value; hasChanged = true; }
		}

		public Quaternion localRotation
		{
			get { return localRotationValue; }
			set { localRotationValue = value; hasChanged = true; }
		}

		public Vector3 localScale
		{
			get { return localScaleValue; }
			set { localScaleValue = value; hasChanged = true; }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotationValue.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		// ---------------------------------------------------------------- world values

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return parentTransform == null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = FromTo(Vector3.up, value); }
		}

		// The shortest rotation that turns direction a into direction b.
		static Quaternion FromTo(Vector3 a, Vector3 b)
		{
			float la = a.magnitude, lb = b.magnitude;
			if (la < 1e-6f || lb < 1e-6f) return Quaternion.identity;
			a = a / la;
			b = b / lb;
			float d = Vector3.Dot(a, b);
			if (d < -0.999999f)
			{
				Vector3 axis = Vector3.Cross(Vector3.right, a);
				if (axis.magnitude < 1e-6f) axis = Vector3.Cross(Vector3.up, a);
				return Quaternion.AngleAxis(180f, axis.normalized);
			}
			Vector3 c = Vector3.Cross(a, b);
			float n = (float)System.Math.Sqrt(c.x * c.x + c.y * c.y + c.z * c.z + (1f + d) * (1f + d));
			return new Quaternion(c.x / n, c.y / n, c.z / n, (1f + d) / n);
		}

		// ---------------------------------------------------------------- conversions

		static Vector3 Divide(Vector3 v, Vector3 s)
		{
			return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = localPosition + localRotationValue * Vector3.Scale(localScaleValue, position);
			return parentTransform == null ? p : parentTransform.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = parentTransform == null ? position : parentTransform.InverseTransformPoint(position);
			return Divide(Quaternion.Inverse(localRotationValue) * (p - localPosition), localScaleValue);
		}

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

		// ---------------------------------------------------------------- movement

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

		public void Translate(Vector3 translation, Space relativeTo)
		{
			if (relativeTo == Space.World) position += translation;
			else position += TransformDirection(translation);
		}

		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }

		public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }

		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers.x, eulers.y, eulers.z);
			if (relativeTo == Space.Self) localRotation = localRotationValue * q;
			else rotation = rotation * (Quaternion.Inverse(rotation) * q * rotation);
		}

		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self) localRotation = localRotationValue * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}


		// ---------------------------------------------------------------- hierarchy

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if ((object)p == (object)parentTransform) return;
			if (p != null && p.IsChildOf(this))
			{
				Debug.LogError("Can't set a transform to be a child of itself or of its own children.", this);
				return;
			}
			GameObject go = attachedTo;
			int handle = root.attachedTo.sceneHandle;
			bool wasActive = go.activeInHierarchy;
			Vector3 wp = position;
			Quaternion wr = rotation;
			Vector3 ws = lossyScale;
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = p;
			if (p != null) p.children.Add(this);
			go.sceneHandle = p != null ? p.root.attachedTo.sceneHandle : handle;
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				localScale = p == null ? ws : Divide(ws, p.lossyScale);
			}
			OnParentChanged();
			hasChanged = true;
			bool nowActive = go.activeInHierarchy;
			if (wasActive != nowActive) go.PropagateActive(nowActive);
		}

		internal virtual void OnParentChanged() { }

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentTransform != null) t = t.parentTransform;
				return t;
			}
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
			return children[index];
		}

		public bool IsChildOf(Transform parent)
		{
			if (parent == null) return false;
			for (Transform t = this; t != null; t = t.parentTransform)
				if ((object)t == (object)parent) return true;
			return false;
		}

		public Transform Find(string n)
		{
			if (n == null) return null;
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform c in t.children)
					if (c.attachedTo.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}


		public void SetSiblingIndex(int index)
		{
			// A root transform is left where it is in this stub, whereas Unity moves it among the
			// root objects of its scene.
			if (parentTransform == null) return;
			List<Transform> list = parentTransform.children;
			list.Remove(this);
			if (index < 0) index = 0;
			if (index > list.Count) index = list.Count;
			list.Insert(index, this);
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }

		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < children.Count; i++)
				yield return children[i];
		}

		// AddComponent<RectTransform>() on an object with a plain Transform: the new transform takes its place.
		internal void ReplaceWith(Transform replacement)
		{
			GameObject go = attachedTo;
			replacement.attachedTo = go;
			replacement.alive = true;
			replacement.parentTransform = parentTransform;
			if (parentTransform != null)
			{
				int i = parentTransform.children.IndexOf(this);
				parentTransform.children[i] = replacement;
			}
			foreach (Transform c in children)
			{
				c.parentTransform = replacement;
				replacement.children.Add(c);
			}
			children.Clear();
			replacement.localPositionValue = localPositionValue;
			replacement.localRotationValue = localRotationValue;
			replacement.localScaleValue = localScaleValue;
			replacement.AdoptLocalPosition(localPositionValue);
			int index = go.components.IndexOf(this);
			go.components[index] = replacement;
			go.transformComponent = replacement;
			alive = false;
		}

		internal virtual void AdoptLocalPosition(Vector3 p) { }
	}
}
