// Stand-in for the Unity engine (UnityEngine.Rigidbody2D, Collider2D and its shapes, Collision2D,
// ContactPoint2D, ContactFilter2D, RaycastHit2D, Physics2D, PhysicsMaterial2D and the enums): there is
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
		FreezePosition = 3,
		FreezeAll = 7
	}

	public enum RigidbodyInterpolation2D
	{
		None = 0,
		Interpolate = 1,
		Extrapolate = 2
	}

	public enum CollisionDetectionMode2D
	{
		Discrete = 0,
		Continuous = 1
	}

	public enum RigidbodySleepMode2D
	{
		NeverSleep = 0,
		StartAwake = 1,
		StartAsleep = 2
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
		bool m_Sleeping;

		public Vector2 velocity { get; set; }
		public float angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public float gravityScale { get; set; } = 1f;
		public bool simulated { get; set; } = true;
		public bool freezeRotation
		{
			get { return (constraints & RigidbodyConstraints2D.FreezeRotation) != 0; }
			set { constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation; }
		}
		public RigidbodyConstraints2D constraints { get; set; }
		public RigidbodyType2D bodyType { get; set; }
		public bool isKinematic
		{
			get { return bodyType == RigidbodyType2D.Kinematic; }
			set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
		}
		public RigidbodyInterpolation2D interpolation { get; set; }
		public CollisionDetectionMode2D collisionDetectionMode { get; set; }
		public RigidbodySleepMode2D sleepMode { get; set; } = RigidbodySleepMode2D.StartAwake;
		public bool useFullKinematicContacts { get; set; }
		public PhysicsMaterial2D sharedMaterial { get; set; }

		// The body's pose is its transform's (there is no simulation to keep them apart).
		public Vector2 position
		{
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		public float rotation
		{
			get { return transform.eulerAngles.z; }
			set { Vector3 e = transform.eulerAngles; transform.eulerAngles = new Vector3(e.x, e.y, value); }
		}

		public void MovePosition(Vector2 position) { this.position = position; }
		public void MoveRotation(float angle) { rotation = angle; }

		// A force only acts in a simulation step (none here); an impulse changes the velocity at once.
		public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }
		public void AddForce(Vector2 force, ForceMode2D mode)
		{
			if (mode != ForceMode2D.Impulse || bodyType != RigidbodyType2D.Dynamic || !simulated || mass <= 0f) return;
			Vector2 change = force / mass;
			if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) change.x = 0f;
			if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) change.y = 0f;
			velocity += change;
			m_Sleeping = false;
		}
		public void AddTorque(float torque) { }
		public void AddTorque(float torque, ForceMode2D mode) { }

		public bool IsSleeping() { return m_Sleeping; }
		public bool IsAwake() { return !m_Sleeping; }
		public void Sleep() { m_Sleeping = true; }
		public void WakeUp() { m_Sleeping = false; }

		public bool IsTouching(Collider2D collider) { return false; }
		public bool IsTouchingLayers() { return false; }
		public bool IsTouchingLayers(int layerMask) { return false; }
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
		public float density { get; set; } = 1f;
		public bool usedByEffector { get; set; }
		public PhysicsMaterial2D sharedMaterial { get; set; }

		public Rigidbody2D attachedRigidbody
		{
			get { return gameObject != null ? gameObject.GetComponentInParent<Rigidbody2D>() : null; }
		}

		// The shape's extent in its own space before the transform's scale (a point for the base class).
		internal virtual Vector2 LocalSize { get { return Vector2.zero; } }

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

		public bool OverlapPoint(Vector2 point) { return false; }
		public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results) { return 0; }
		public int OverlapCollider(ContactFilter2D contactFilter, List<Collider2D> results) { if (results != null) results.Clear(); return 0; }
		public bool IsTouching(Collider2D collider) { return false; }
		public bool IsTouching(Collider2D collider, ContactFilter2D contactFilter) { return false; }
		public bool IsTouchingLayers() { return false; }
		public bool IsTouchingLayers(int layerMask) { return false; }
		public int GetContacts(ContactPoint2D[] contacts) { return 0; }
		public int Cast(Vector2 direction, RaycastHit2D[] results) { return 0; }
		public int Cast(Vector2 direction, RaycastHit2D[] results, float distance) { return 0; }
		public int Raycast(Vector2 direction, RaycastHit2D[] results) { return 0; }
		public int Raycast(Vector2 direction, RaycastHit2D[] results, float distance) { return 0; }
	}

	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		public float edgeRadius { get; set; }
		public bool autoTiling { get; set; }

		internal override Vector2 LocalSize { get { return size + Vector2.one * (edgeRadius * 2f); } }
	}

	public sealed class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;

		internal override Vector2 LocalSize { get { return Vector2.one * (radius * 2f); } }
	}

	public enum CapsuleDirection2D
	{
		Vertical = 0,
		Horizontal = 1
	}

	public sealed class CapsuleCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = new Vector2(0.5f, 1f);
		public CapsuleDirection2D direction { get; set; }

		internal override Vector2 LocalSize { get { return size; } }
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

		public bool autoTiling { get; set; }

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

		public int GetTotalPointCount()
		{
			int n = 0;
			foreach (Vector2[] path in Paths) n += path.Length;
			return n;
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

	public sealed class EdgeCollider2D : Collider2D
	{
		Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

		public float edgeRadius { get; set; }
		public int pointCount { get { return m_Points.Length; } }
		public int edgeCount { get { return Math.Max(0, m_Points.Length - 1); } }

		public Vector2[] points
		{
			get { return (Vector2[])m_Points.Clone(); }
			set { if (value != null && value.Length >= 2) m_Points = (Vector2[])value.Clone(); }
		}
	}

	public struct ContactPoint2D
	{
		public Vector2 point { get; internal set; }
		public Vector2 normal { get; internal set; }
		public float separation { get; internal set; }
		public Vector2 relativeVelocity { get; internal set; }
		public Collider2D collider { get; internal set; }
		public Collider2D otherCollider { get; internal set; }
		public Rigidbody2D rigidbody { get; internal set; }
		public Rigidbody2D otherRigidbody { get; internal set; }
		public bool enabled { get; internal set; }
	}

	public class Collision2D
	{
		internal Collider2D m_Collider;
		internal Collider2D m_OtherCollider;
		internal ContactPoint2D[] m_Contacts = new ContactPoint2D[0];
		internal Vector2 m_RelativeVelocity;

		public Collider2D collider { get { return m_Collider; } }
		public Collider2D otherCollider { get { return m_OtherCollider; } }
		public Rigidbody2D rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
		public Rigidbody2D otherRigidbody { get { return m_OtherCollider != null ? m_OtherCollider.attachedRigidbody : null; } }
		public Transform transform { get { return rigidbody != null ? rigidbody.transform : (m_Collider != null ? m_Collider.transform : null); } }
		public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : (m_Collider != null ? m_Collider.gameObject : null); } }
		public ContactPoint2D[] contacts { get { return (ContactPoint2D[])m_Contacts.Clone(); } }
		public int contactCount { get { return m_Contacts.Length; } }
		public Vector2 relativeVelocity { get { return m_RelativeVelocity; } }
		public bool enabled { get { return true; } }

		public ContactPoint2D GetContact(int index) { return m_Contacts[index]; }
		public int GetContacts(ContactPoint2D[] contacts)
		{
			int n = Math.Min(contacts.Length, m_Contacts.Length);
			Array.Copy(m_Contacts, contacts, n);
			return n;
		}
	}

	public struct RaycastHit2D
	{
		public Vector2 centroid { get; set; }
		public Vector2 point { get; set; }
		public Vector2 normal { get; set; }
		public float distance { get; set; }
		public float fraction { get; set; }
		public Collider2D collider { get; internal set; }
		public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
		public Transform transform
		{
			get
			{
				Rigidbody2D body = rigidbody;
				if (body != null) return body.transform;
				return collider != null ? collider.transform : null;
			}
		}

		public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
	}

	public struct ContactFilter2D
	{
		public bool useTriggers;
		public bool useLayerMask;
		public bool useDepth;
		public bool useOutsideDepth;
		public bool useNormalAngle;
		public bool useOutsideNormalAngle;
		public LayerMask layerMask;
		public float minDepth;
		public float maxDepth;
		public float minNormalAngle;
		public float maxNormalAngle;

		public bool isFiltering
		{
			get { return !useTriggers || useLayerMask || useDepth || useNormalAngle; }
		}

		public ContactFilter2D NoFilter()
		{
			useTriggers = true;
			useLayerMask = false;
			layerMask = -1;
			useDepth = false;
			useOutsideDepth = false;
			minDepth = float.NegativeInfinity;
			maxDepth = float.PositiveInfinity;
			useNormalAngle = false;
			useOutsideNormalAngle = false;
			minNormalAngle = 0f;
			maxNormalAngle = 359.9999f;
			return this;
		}

		public void SetLayerMask(LayerMask layerMask)
		{
			this.layerMask = layerMask;
			useLayerMask = true;
		}

		public void ClearLayerMask() { useLayerMask = false; }

		public void SetDepth(float minDepth, float maxDepth)
		{
			this.minDepth = minDepth;
			this.maxDepth = maxDepth;
			useDepth = true;
		}
	}

	public static class Physics2D
	{
		public const int IgnoreRaycastLayer = 4;
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		static readonly HashSet<long> IgnoredLayerPairs = new HashSet<long>();
		static readonly HashSet<long> IgnoredColliderPairs = new HashSet<long>();

		public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
		public static bool queriesHitTriggers { get; set; } = true;
		public static bool queriesStartInColliders { get; set; } = true;
		public static bool autoSimulation { get; set; } = true;

		// ---------------------------------------------------------------- collision settings (kept)

		static long PairKey(int a, int b) { return a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a; }

		public static void IgnoreLayerCollision(int layer1, int layer2) { IgnoreLayerCollision(layer1, layer2, true); }
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
		{
			if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31)
				throw new ArgumentOutOfRangeException("layer1", "Layer numbers must be between 0 and 31.");
			lock (IgnoredLayerPairs)
			{
				if (ignore) IgnoredLayerPairs.Add(PairKey(layer1, layer2));
				else IgnoredLayerPairs.Remove(PairKey(layer1, layer2));
			}
		}
		public static bool GetIgnoreLayerCollision(int layer1, int layer2)
		{
			lock (IgnoredLayerPairs) return IgnoredLayerPairs.Contains(PairKey(layer1, layer2));
		}

		public static void IgnoreCollision(Collider2D collider1, Collider2D collider2) { IgnoreCollision(collider1, collider2, true); }
		public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore)
		{
			if (collider1 == null || collider2 == null) return;
			long key = PairKey(collider1.GetInstanceID(), collider2.GetInstanceID());
			lock (IgnoredColliderPairs)
			{
				if (ignore) IgnoredColliderPairs.Add(key);
				else IgnoredColliderPairs.Remove(key);
			}
		}
		public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2)
		{
			if (collider1 == null || collider2 == null) return false;
			lock (IgnoredColliderPairs) return IgnoredColliderPairs.Contains(PairKey(collider1.GetInstanceID(), collider2.GetInstanceID()));
		}

		// ---------------------------------------------------------------- queries (nothing to find)

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return new RaycastHit2D(); }
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) { return new RaycastHit2D(); }
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) { return new RaycastHit2D(); }
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth) { return new RaycastHit2D(); }
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth) { return new RaycastHit2D(); }
		public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results) { return 0; }
		public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance) { return 0; }
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return new RaycastHit2D[0]; }
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance) { return new RaycastHit2D[0]; }
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask) { return new RaycastHit2D[0]; }
		public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results) { return 0; }
		public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance) { return 0; }
		public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask) { return 0; }

		public static RaycastHit2D Linecast(Vector2 start, Vector2 end) { return new RaycastHit2D(); }
		public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask) { return new RaycastHit2D(); }
		public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end) { return new RaycastHit2D[0]; }
		public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask) { return new RaycastHit2D[0]; }

		public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction) { return new RaycastHit2D(); }
		public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance) { return new RaycastHit2D(); }
		public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask) { return new RaycastHit2D(); }
		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction) { return new RaycastHit2D[0]; }
		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance) { return new RaycastHit2D[0]; }
		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask) { return new RaycastHit2D[0]; }

		public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction) { return new RaycastHit2D(); }
		public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance) { return new RaycastHit2D(); }
		public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask) { return new RaycastHit2D(); }
		public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask, float minDepth) { return new RaycastHit2D(); }
		public static int BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results) { return 0; }
		public static int BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance) { return 0; }
		public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction) { return new RaycastHit2D[0]; }
		public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance) { return new RaycastHit2D[0]; }
		public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask) { return new RaycastHit2D[0]; }

		public static Collider2D OverlapPoint(Vector2 point) { return null; }
		public static Collider2D OverlapPoint(Vector2 point, int layerMask) { return null; }
		public static Collider2D[] OverlapPointAll(Vector2 point) { return new Collider2D[0]; }
		public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask) { return new Collider2D[0]; }

		public static Collider2D OverlapCircle(Vector2 point, float radius) { return null; }
		public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) { return null; }
		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) { return new Collider2D[0]; }
		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) { return new Collider2D[0]; }
		public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results) { return 0; }
		public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask) { return 0; }
		public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, Collider2D[] results) { return 0; }

		public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle) { return null; }
		public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask) { return null; }
		public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask, float minDepth) { return null; }
		public static int OverlapBox(Vector2 point, Vector2 size, float angle, ContactFilter2D contactFilter, Collider2D[] results) { return 0; }
		public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle) { return new Collider2D[0]; }
		public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask) { return new Collider2D[0]; }
		public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results) { return 0; }
		public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask) { return 0; }

		public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB) { return null; }
		public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask) { return null; }
		public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, Collider2D[] results) { return 0; }

		public static bool IsTouching(Collider2D collider1, Collider2D collider2) { return false; }
		public static bool IsTouchingLayers(Collider2D collider) { return false; }
		public static bool IsTouchingLayers(Collider2D collider, int layerMask) { return false; }
	}
}
