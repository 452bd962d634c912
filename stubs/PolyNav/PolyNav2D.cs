// Stand-in for the PolyNav 2D navigation plug-in (PolyNav2D): the navigation map of a scene. The
// walkable area is the polygon of the collider on this object (a box or a polygon collider; with none
// the whole plane), minus the polygons of the enabled PolyNavObstacles. A point is valid inside the
// walkable area and outside every obstacle. Paths are plain: a straight line from start to end (the
// end moved to the nearest valid point when it is not valid); they do not bend around obstacles.
using System;
using System.Collections.Generic;
using UnityEngine;

public class PolyNav2D : MonoBehaviour
{
	public class Polygon
	{
		public Vector2[] points;

		public Polygon(Vector2[] points)
		{
			this.points = points;
		}

		/// <summary>Even-odd test, so the winding of the points does not matter.</summary>
		internal bool PointInside(Vector2 point)
		{
			bool inside = false;
			for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
			{
				Vector2 a = points[i];
				Vector2 b = points[j];
				if ((a.y > point.y) != (b.y > point.y) && point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x)
				{
					inside = !inside;
				}
			}
			return inside;
		}
	}

	public class PolyMap
	{
		public Polygon[] masterPolygons = new Polygon[0];
		public Polygon[] obstaclePolygons = new Polygon[0];
		public Polygon[] allPolygons = new Polygon[0];
	}

	// How far a point found on an edge is moved into the valid side.
	private const float EdgeOffset = 0.05f;

	private static PolyNav2D _current;

	public bool generateOnUpdate = true;
	public bool regenerateFlag;

	private Collider2D _masterCollider;
	private PolyMap _map;
	private Polygon[] _masterPolygons = new Polygon[0];

	/// <summary>The first PolyNav2D in the scene.</summary>
	public static PolyNav2D current
	{
		get
		{
			if (_current == null)
			{
				_current = FindObjectOfType<PolyNav2D>();
			}
			return _current;
		}
	}

	/// <summary>The collider on this object whose shape is the walkable area.</summary>
	public Collider2D masterCollider
	{
		get
		{
			if (_masterCollider == null)
			{
				_masterCollider = GetComponent<Collider2D>();
			}
			return _masterCollider;
		}
	}

	public PolyMap map
	{
		get
		{
			if (_map == null)
			{
				GenerateMap(true);
			}
			return _map;
		}
	}

	private void Awake()
	{
		if (_current == null)
		{
			_current = this;
		}
	}

	private void OnDestroy()
	{
		if (_current == this)
		{
			_current = null;
		}
	}

	private void LateUpdate()
	{
		if (generateOnUpdate && regenerateFlag)
		{
			regenerateFlag = false;
			GenerateMap(false);
		}
	}

	/// <summary>Reads the obstacles again, and with generateMaster the walkable area too.</summary>
	public void GenerateMap(bool generateMaster = true)
	{
		if (generateMaster || _map == null)
		{
			Vector2[] master = ColliderPolygon(masterCollider);
			_masterPolygons = master == null ? new Polygon[0] : new[] { new Polygon(master) };
		}
		var obstacles = new List<Polygon>();
		foreach (PolyNavObstacle obstacle in FindObjectsOfType<PolyNavObstacle>())
		{
			if (!obstacle.enabled)
			{
				continue;
			}
			Vector2[] points = obstacle.points;
			if (points != null && points.Length >= 3)
			{
				obstacles.Add(new Polygon(points));
			}
		}
		var all = new List<Polygon>(_masterPolygons);
		all.AddRange(obstacles);
		_map = new PolyMap
		{
			masterPolygons = _masterPolygons,
			obstaclePolygons = obstacles.ToArray(),
			allPolygons = all.ToArray(),
		};
		regenerateFlag = false;
	}

	public bool PointIsValid(Vector2 point)
	{
		PolyMap m = map;
		if (m.masterPolygons.Length > 0)
		{
			bool inside = false;
			foreach (Polygon master in m.masterPolygons)
			{
				if (master.PointInside(point))
				{
					inside = true;
					break;
				}
			}
			if (!inside)
			{
				return false;
			}
		}
		foreach (Polygon obstacle in m.obstaclePolygons)
		{
			if (obstacle.PointInside(point))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The nearest valid point on the edges of the map (just inside the walkable area, just outside
	/// an obstacle); the point itself when no such point exists.
	/// </summary>
	public Vector2 GetCloserEdgePoint(Vector2 point)
	{
		PolyMap m = map;
		Vector2 best = point;
		float bestDistance = float.PositiveInfinity;
		foreach (Polygon polygon in m.allPolygons)
		{
			bool isMaster = Array.IndexOf(m.masterPolygons, polygon) >= 0;
			Vector2[] edge = InflatePolygon(polygon.points, isMaster ? -EdgeOffset : EdgeOffset);
			for (int i = 0; i < edge.Length; i++)
			{
				Vector2 candidate = ClosestPointOnSegment(point, edge[i], edge[(i + 1) % edge.Length]);
				float distance = (candidate - point).sqrMagnitude;
				if (distance < bestDistance && PointIsValid(candidate))
				{
					bestDistance = distance;
					best = candidate;
				}
			}
		}
		return best;
	}

	/// <summary>Calls back with the path from start to end (both included); empty when no valid end exists.</summary>
	public void FindPath(Vector2 start, Vector2 end, Action<Vector2[]> callback)
	{
		if (!PointIsValid(end))
		{
			end = GetCloserEdgePoint(end);
		}
		if (!PointIsValid(end))
		{
			callback(new Vector2[0]);
			return;
		}
		callback(new[] { start, end });
	}

	/// <summary>
	/// Moves every point away from the polygon's inside by dist (toward the inside when dist is
	/// negative), along the mean of the normals of its two edges.
	/// </summary>
	public static Vector2[] InflatePolygon(Vector2[] points, float dist)
	{
		int n = points.Length;
		var result = new Vector2[n];
		if (n < 3)
		{
			Array.Copy(points, result, n);
			return result;
		}
		float area = 0f;
		for (int i = 0; i < n; i++)
		{
			Vector2 a = points[i];
			Vector2 b = points[(i + 1) % n];
			area += a.x * b.y - b.x * a.y;
		}
		// For a counter-clockwise polygon the outward normal of edge a->b is (dy, -dx).
		float side = area >= 0f ? 1f : -1f;
		for (int i = 0; i < n; i++)
		{
			Vector2 prev = points[(i - 1 + n) % n];
			Vector2 here = points[i];
			Vector2 next = points[(i + 1) % n];
			Vector2 e1 = (here - prev).normalized;
			Vector2 e2 = (next - here).normalized;
			Vector2 normal = new Vector2(e1.y + e2.y, -(e1.x + e2.x)) * side;
			if (normal.sqrMagnitude < 1e-12f)
			{
				normal = new Vector2(e2.y, -e2.x) * side;
			}
			result[i] = here + normal.normalized * dist;
		}
		return result;
	}

	/// <summary>True when segment a-b and segment c-d cross at a point inside both.</summary>
	public static bool SegmentsCross(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
	{
		Vector2 r = b - a;
		Vector2 s = d - c;
		float denominator = r.x * s.y - r.y * s.x;
		if (denominator == 0f)
		{
			return false;
		}
		Vector2 ac = c - a;
		float t = (ac.x * s.y - ac.y * s.x) / denominator;
		float u = (ac.x * r.y - ac.y * r.x) / denominator;
		return t > 0f && t < 1f && u > 0f && u < 1f;
	}

	private static Vector2 ClosestPointOnSegment(Vector2 point, Vector2 a, Vector2 b)
	{
		Vector2 ab = b - a;
		float lengthSquared = ab.sqrMagnitude;
		if (lengthSquared == 0f)
		{
			return a;
		}
		float t = Mathf.Clamp01(Vector2.Dot(point - a, ab) / lengthSquared);
		return a + ab * t;
	}

	/// <summary>The world-space outline of a box or polygon collider; null for any other collider.</summary>
	internal static Vector2[] ColliderPolygon(Collider2D collider)
	{
		if (collider == null)
		{
			return null;
		}
		Transform t = collider.transform;
		var box = collider as BoxCollider2D;
		if (box != null)
		{
			Vector2 half = box.size * 0.5f;
			Vector2 o = box.offset;
			return new[]
			{
				(Vector2)t.TransformPoint(o + new Vector2(-half.x, -half.y)),
				(Vector2)t.TransformPoint(o + new Vector2(half.x, -half.y)),
				(Vector2)t.TransformPoint(o + new Vector2(half.x, half.y)),
				(Vector2)t.TransformPoint(o + new Vector2(-half.x, half.y)),
			};
		}
		var poly = collider as PolygonCollider2D;
		if (poly != null && poly.points != null)
		{
			var result = new Vector2[poly.points.Length];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = t.TransformPoint(poly.points[i] + poly.offset);
			}
			return result;
		}
		return null;
	}
}
