using UnityEngine;

/// <summary>
/// Debug aid toggled from the debug HUD: while verbose, the bounds of every enabled 2D collider
/// are drawn each frame (green for triggers, red for solid ones). The instance is made on first use.
/// </summary>
public class DebugColliders : MonoBehaviour
{
	private static DebugColliders _instance;

	public bool verbose;

	public static DebugColliders instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameObject("DebugColliders").AddComponent<DebugColliders>();
			}
			return _instance;
		}
	}

	private void Awake()
	{
		_instance = this;
	}

	private void Update()
	{
		if (!verbose)
		{
			return;
		}
		foreach (Collider2D collider in FindObjectsOfType<Collider2D>())
		{
			if (collider.enabled)
			{
				DrawBounds(collider.bounds, collider.isTrigger ? Color.green : Color.red);
			}
		}
	}

	private static void DrawBounds(Bounds bounds, Color color)
	{
		Vector3 min = bounds.min;
		Vector3 max = bounds.max;
		Debug.DrawLine(new Vector3(min.x, min.y), new Vector3(max.x, min.y), color);
		Debug.DrawLine(new Vector3(max.x, min.y), new Vector3(max.x, max.y), color);
		Debug.DrawLine(new Vector3(max.x, max.y), new Vector3(min.x, max.y), color);
		Debug.DrawLine(new Vector3(min.x, max.y), new Vector3(min.x, min.y), color);
	}
}
