// Stand-in for the Unity engine (UnityEngine.Rigidbody2D, Collider2D and its shapes, Collision2D,
// ContactPoint2D, ContactFilter2D, RaycastHit2D, Physics2D, PhysicsMaterial2D and their enums): there is
// no physics simulation here. Bodies and colliders keep their settings (an impulse changes a dynamic
// body's velocity; MovePosition moves the transform), no collision is ever reported and every
// Physics2D query finds nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode2D
	{
		Force = 0,
		Impulse = 1
	}

	public enum RigidbodyType2D
	{
		Dynamic = 0,
		Kinematic = 1,
		Static = 2
	}

	[Flags]
	public enum RigidbodyConstraints2D
	{
		None = 0,
		FreezePositionX = 1,
		FreezePositionY = 2,
		FreezeRotation = 4,
		FreezeAll = 7
	}

	public sealed class PhysicsMaterial2D : Object
	{
		public PhysicsMaterial2D() { }
		public PhysicsMaterial2D(string name) { this.name = name; }

		public float bounciness { get; set; }
		public float friction { get; set; } = 0.4f;
	}

	public sealed class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public RigidbodyConstraints2D constraints { get; set; }
		public RigidbodyType2D bodyType { get; set; }
		public bool isKinematic
		{
			get { return bodyType == RigidbodyType2D.Kinematic; }
			set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
		}

		// The body's pose is its transform's (there is no simulation to keep them apart).
		public void MovePosition(Vector2 position) { transform.position = new Vector3(position.x, position.y, transform.position.z); }

		// A force only acts in a simulation step (none here); an impulse changes the velocity at once.
		public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }
		public void AddForce(Vector2 force, ForceMode2D mode)
		{
			if (mode != ForceMode2D.Impulse || bodyType != RigidbodyType2D.Dynamic || mass <= 0f) return;
			Vector2 change = force / mass;
			if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) change.x = 0f;
			if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) change.y = 0f;
			velocity += change;
		}

		// A body never moves on its own here, so sleeping or waking changes nothing.
		public void Sleep() { }
		public void WakeUp() { }
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
		public PhysicsMaterial2D sharedMaterial { get; set; }

		public Rigidbody2D attachedRigidbody
		{
			get { return gameObject != null ? gameObject.GetComponentInParent<Rigidbody2D>() : null; }
		}

		// The shape's extent in its own space before the transform's scale (a point for the base class).
		internal virtual Vector2 LocalSize { get { return Vector2.zero; } }

		/// <summary>
		/// The box ignores the transform's rotation. A box collider turned 45 degrees keeps its
		/// unrotated width and height here, whereas Unity's bounds grow to the axis-aligned box
		/// around the turned shape.
		/// </summary>
		public Bounds bounds
		{
			get
			{
				if (transform == null) return new Bounds();
				Vector3 scale = transform.lossyScale;
				Vector3 center = transform.TransformPoint(new Vector3(offset.x, offset.y, 0f));
				Vector2 size = LocalSize;
				return new Bounds(new Vector3(center.x, center.y, transform.position.z),
					new Vector3(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y), 0f));
			}
		}

		/// <summary>
		/// No collider is ever reported as overlapping or touching. OverlapCollider writes nothing
		/// into results and returns 0, and IsTouching returns false. Unity answers both from the
		/// colliders' current contacts.
		/// </summary>
		public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results) { return 0; }
		public bool IsTouching(Collider2D collider) { return false; }
		public bool IsTouching(Collider2D collider, ContactFilter2D contactFilter) { return false; }
	}

	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;

		internal override Vector2 LocalSize { get { return size; } }
	}

	public sealed class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;

		/// <summary>
		/// Through bounds this extent is scaled per axis. With radius 0.5 and scale (2, 1) the
		/// extent is 2 by 1. Unity scales a circle's radius by the larger of the two axis scales,
		/// giving 2 by 2.
		/// </summary>
		internal override Vector2 LocalSize { get { return Vector2.one * (radius * 2f); } }
	}

	public sealed class PolygonCollider2D : Collider2D
	{
		List<Vector2[]> m_Paths = new List<Vector2[]> { new Vector2[0] };
		int m_PathsOwner;

		public PolygonCollider2D() { m_PathsOwner = GetInstanceID(); }

		List<Vector2[]> Paths
		{
			get
			{
				if (m_PathsOwner != GetInstanceID())
				{
					m_Paths = new List<Vector2[]>(m_Paths);
					m_PathsOwner = GetInstanceID();
				}
				return m_Paths;
			}
		}

		public int pathCount
		{
			get { return Paths.Count; }
			set
			{
				List<Vector2[]> p = Paths;
				while (p.Count < value) p.Add(new Vector2[0]);
				if (value >= 0 && p.Count > value) p.RemoveRange(value, p.Count - value);
			}
		}

		public Vector2[] points
		{
			get { return Paths.Count > 0 ? (Vector2[])Paths[0].Clone() : new Vector2[0]; }
			set
			{
				List<Vector2[]> p = Paths;
				p.Clear();
				p.Add(value == null ? new Vector2[0] : (Vector2[])value.Clone());
			}
		}

		public Vector2[] GetPath(int index)
		{
			if (index < 0 || index >= Paths.Count) throw new ArgumentOutOfRangeException("index", "Path " + index + " does not exist.");
			return (Vector2[])Paths[index].Clone();
		}

		public void SetPath(int index, Vector2[] points)
		{
			if (index < 0) throw new ArgumentOutOfRangeException("index");
			if (index >= pathCount) pathCount = index + 1;
			Paths[index] = points == null ? new Vector2[0] : (Vector2[])points.Clone();
		}

		internal override Vector2 LocalSize
		{
			get
			{
				bool any = false;
				Vector2 min = Vector2.zero, max = Vector2.zero;
				foreach (Vector2[] path in Paths)
				{
					foreach (Vector2 p in path)
					{
						if (!any) { min = max = p; any = true; }
						else { min = Vector2.Min(min, p); max = Vector2.Max(max, p); }
					}
				}
				return max - min;
			}
		}
	}

	public struct ContactPoint2D
	{
		public Vector2 normal { get; internal set; }
	}

	// Handed to collision messages by the physics engine, which is not here (none is ever made).
	public class Collision2D
	{
		internal Collider2D m_Collider;
		internal ContactPoint2D[] m_Contacts = new ContactPoint2D[0];

		public Collider2D collider { get { return m_Collider; } }
		public GameObject gameObject
		{
			get
			{
				Rigidbody2D body = m_Collider != null ? m_Collider.attachedRigidbody : null;
				return body != null ? body.gameObject : (m_Collider != null ? m_Collider.gameObject : null);
			}
		}
		public ContactPoint2D[] contacts { get { return (ContactPoint2D[])m_Contacts.Clone(); } }
	}

	public struct RaycastHit2D
	{
		public Vector2 point { get; set; }
		public Vector2 normal { get; set; }
		public Collider2D collider { get; internal set; }
		public Transform transform
		{
			get
			{
				Rigidbody2D body = collider != null ? collider.attachedRigidbody : null;
				if (body != null) return body.transform;
				return collider != null ? collider.transform : null;
			}
		}

		public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
	}

	public struct ContactFilter2D
	{
		public bool useTriggers;
	}

	public static class Physics2D
	{
		// No collision is simulated, so the layer collision matrix is not kept.
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
		{
			if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31)
				throw new ArgumentOutOfRangeException("layer1", "Layer numbers must be between 0 and 31.");
		}

		// ---------------------------------------------------------------- queries (nothing to find)

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) { return new RaycastHit2D(); }
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask) { return new RaycastHit2D[0]; }

		public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance) { return new RaycastHit2D(); }
		public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask) { return new RaycastHit2D(); }

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) { return new Collider2D[0]; }
		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) { return new Collider2D[0]; }
		public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results) { return 0; }

		public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask) { return null; }
		public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle) { return new Collider2D[0]; }
		public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask) { return new Collider2D[0]; }
	}
}
