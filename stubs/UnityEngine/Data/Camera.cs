// Stand-in for the Unity engine (UnityEngine.Camera): a camera keeps its settings and
// converts between world, viewport and screen points with a plain orthographic mapping (its position
// is the view centre, orthographicSize the half height, Screen's size the pixels); nothing is drawn.
using System;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		// The first enabled, active camera tagged "MainCamera", or null.
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
				{
					if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
				}
				return null;
			}
		}

		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = 5f;
		public Color backgroundColor { get; set; } = new Color(0.192156866f, 0.3019608f, 0.4745098f, 0f);

		float aspect { get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; } }

		Vector3 Center { get { return transform != null ? transform.position : Vector3.zero; } }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 c = Center;
			float h = orthographicSize * 2f;
			float w = h * aspect;
			return new Vector3((position.x - c.x) / w + 0.5f, (position.y - c.y) / h + 0.5f, position.z - c.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector3 c = Center;
			float h = orthographicSize * 2f;
			float w = h * aspect;
			return new Vector3(c.x + (position.x - 0.5f) * w, c.y + (position.y - 0.5f) * h, c.z + position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}
	}
}
