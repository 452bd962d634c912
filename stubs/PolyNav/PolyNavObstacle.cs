// Stand-in for the PolyNav 2D navigation plug-in (PolyNavObstacle): marks the shape of the box or
// polygon collider on its object as not walkable. Turning it on or off asks the map to read the
// obstacles again.
using UnityEngine;

public class PolyNavObstacle : MonoBehaviour
{
	/// <summary>The plug-in flips the outline's winding with it; the inside test here does not depend on winding.</summary>
	public bool invertPolygon;

	/// <summary>The world-space outline of the obstacle, or null without a box or polygon collider.</summary>
	public Vector2[] points
	{
		get { return PolyNav2D.ColliderPolygon(GetComponent<Collider2D>()); }
	}

	private void OnEnable()
	{
		FlagMap();
	}

	private void OnDisable()
	{
		FlagMap();
	}

	private static void FlagMap()
	{
		PolyNav2D map = PolyNav2D.current;
		if (map != null)
		{
			map.regenerateFlag = true;
		}
	}
}
