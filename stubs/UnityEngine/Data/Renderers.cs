// Stand-in for the Unity engine (UnityEngine.Renderer, SpriteRenderer, SpriteMask, MeshRenderer,
// MeshFilter, Mesh, LineRenderer, TrailRenderer, SpriteMaskInteraction): components that keep what they
// would draw (sprite, colour, materials, sorting, points); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SpriteMaskInteraction
	{
		None = 0,
		VisibleOutsideMask = 2
	}

	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		// Instance id of the renderer whose .material made the current instances (0: none); a copied
		// renderer has another id, so it makes its own, as in the engine.
		int m_InstancedFor;
		bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";

		internal virtual string DefaultShaderName { get { return "Standard"; } }

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				Material[] copy = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
				copy[0] = value;
				m_Materials = copy;
				m_InstancedFor = 0;
			}
		}

		// The first read makes this renderer's own copy of its materials, as the engine does.
		public Material material
		{
			get
			{
				MakeInstances();
				return m_Materials.Length > 0 ? m_Materials[0] : null;
			}
			set
			{
				sharedMaterial = value;
				m_InstancedFor = GetInstanceID();
			}
		}

		void MakeInstances()
		{
			if (m_InstancedFor == GetInstanceID()) return;
			if (m_Materials.Length == 0) m_Materials = new Material[] { DefaultMaterial() };
			Material[] copies = new Material[m_Materials.Length];
			for (int i = 0; i < m_Materials.Length; i++)
			{
				Material source = m_Materials[i];
				if (source == null) continue;
				copies[i] = new Material(source);
				copies[i].name = source.name + " (Instance)";
			}
			m_Materials = copies;
			m_InstancedFor = GetInstanceID();
		}

		static readonly Dictionary<string, Material> Defaults = new Dictionary<string, Material>();

		internal Material DefaultMaterial()
		{
			lock (Defaults)
			{
				Material m;
				if (!Defaults.TryGetValue(DefaultShaderName, out m) || m == null)
				{
					m = new Material(Shader.Find(DefaultShaderName));
					m.name = DefaultShaderName.Replace('/', '-');
					Defaults[DefaultShaderName] = m;
				}
				return m;
			}
		}

		internal void SetDefaultMaterial() { m_Materials = new Material[] { DefaultMaterial() }; }

		/// <summary>
		/// LineRenderer and TrailRenderer keep this version. Their bounds are therefore a zero-size
		/// box at the transform's position, not the box around their points as in Unity.
		/// </summary>
		public virtual Bounds bounds
		{
			get { return new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero); }
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		Sprite m_Sprite;
		Vector2 m_Size = Vector2.one;
		// Set once the game gives a size of its own (as for a sliced sprite); until then the sprite's size.
		bool m_SizeSet;

		public SpriteRenderer() { SetDefaultMaterial(); }

		internal override string DefaultShaderName { get { return "Sprites/Default"; } }

		public Sprite sprite
		{
			get { return m_Sprite; }
			set
			{
				m_Sprite = value;
				if (!m_SizeSet && value != null) m_Size = value.bounds.size;
			}
		}

		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
		public SpriteMaskInteraction maskInteraction { get; set; }

		public Vector2 size
		{
			get { return m_Size; }
			set { m_Size = value; m_SizeSet = true; }
		}

		/// <summary>
		/// The size comes from size even when the game never chose a sliced or tiled draw mode.
		/// Rotation is ignored. In Unity, a simple-mode sprite takes its bounds from the sprite
		/// itself, and a rotated sprite widens the world box.
		/// </summary>
		public override Bounds bounds
		{
			get
			{
				Vector3 position = transform != null ? transform.position : Vector3.zero;
				if (m_Sprite == null) return new Bounds(position, Vector3.zero);
				Vector3 scale = transform != null ? transform.lossyScale : Vector3.one;
				Bounds local = m_Sprite.bounds;
				Vector3 center = local.center;
				Vector3 size = new Vector3(m_Size.x, m_Size.y, local.size.z);
				if (flipX) center.x = -center.x;
				if (flipY) center.y = -center.y;
				return new Bounds(position + Vector3.Scale(center, scale),
					new Vector3(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y), Math.Abs(size.z * scale.z)));
			}
		}
	}

	public sealed class SpriteMask : Renderer
	{
		public SpriteMask() { SetDefaultMaterial(); }

		internal override string DefaultShaderName { get { return "Sprites/Mask"; } }

		public Sprite sprite { get; set; }
	}

	public class MeshRenderer : Renderer
	{
		/// <summary>
		/// As with sprites, the transform's rotation is ignored here. Unity's bounds enclose the
		/// rotated mesh.
		/// </summary>
		public override Bounds bounds
		{
			get
			{
				MeshFilter filter = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
				Vector3 position = transform != null ? transform.position : Vector3.zero;
				if (filter == null || filter.sharedMesh == null) return new Bounds(position, Vector3.zero);
				Bounds local = filter.sharedMesh.bounds;
				Vector3 scale = transform.lossyScale;
				return new Bounds(position + Vector3.Scale(local.center, scale),
					new Vector3(Math.Abs(local.size.x * scale.x), Math.Abs(local.size.y * scale.y), Math.Abs(local.size.z * scale.z)));
			}
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_Mesh;
		int m_InstancedFor;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; m_InstancedFor = 0; }
		}

		// The first read makes this filter's own mesh (a copy of the shared one, or a new empty mesh).
		public Mesh mesh
		{
			get
			{
				if (m_InstancedFor != GetInstanceID())
				{
					m_Mesh = m_Mesh == null ? new Mesh() : m_Mesh.Copy();
					m_InstancedFor = GetInstanceID();
				}
				return m_Mesh;
			}
			set { m_Mesh = value; m_InstancedFor = GetInstanceID(); }
		}
	}

	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector2[] m_Uv = new Vector2[0];
		Color[] m_Colors = new Color[0];
		int[] m_Triangles = new int[0];
		Bounds m_Bounds;

		public Mesh() { name = ""; }

		internal Mesh Copy()
		{
			Mesh m = new Mesh();
			m.name = name;
			m.m_Vertices = (Vector3[])m_Vertices.Clone();
			m.m_Normals = (Vector3[])m_Normals.Clone();
			m.m_Uv = (Vector2[])m_Uv.Clone();
			m.m_Colors = (Color[])m_Colors.Clone();
			m.m_Triangles = (int[])m_Triangles.Clone();
			m.m_Bounds = m_Bounds;
			return m;
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set
			{
				m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
				RecalculateBounds();
			}
		}
		/// <summary>
		/// Any length is accepted. Unity reports an error when the array's length differs from the
		/// vertex count.
		/// </summary>
		public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }

		public int[] triangles
		{
			get { return (int[])m_Triangles.Clone(); }
			set
			{
				int[] t = value == null ? new int[0] : (int[])value.Clone();
				foreach (int i in t)
				{
					if (i < 0 || i >= m_Vertices.Length)
						throw new ArgumentException("Mesh.triangles: some indices are referencing out of bounds vertices.");
				}
				m_Triangles = t;
			}
		}

		public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

		public void MarkDynamic() { }

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			for (int i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
			m_Bounds = b;
		}
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[2];

		internal override string DefaultShaderName { get { return "Sprites/Default"; } }

		public int positionCount
		{
			get { return m_Positions.Length; }
			set
			{
				Vector3[] p = new Vector3[Math.Max(0, value)];
				Array.Copy(m_Positions, p, Math.Min(p.Length, m_Positions.Length));
				m_Positions = p;
			}
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= m_Positions.Length) throw new IndexOutOfRangeException("LineRenderer.SetPosition index out of bounds!");
			Vector3[] p = (Vector3[])m_Positions.Clone();
			p[index] = position;
			m_Positions = p;
		}

		public void SetPositions(Vector3[] positions)
		{
			if (positions == null) return;
			Vector3[] p = (Vector3[])m_Positions.Clone();
			Array.Copy(positions, p, Math.Min(p.Length, positions.Length));
			m_Positions = p;
		}
	}

	public sealed class TrailRenderer : Renderer
	{
		internal override string DefaultShaderName { get { return "Sprites/Default"; } }

		public float time { get; set; } = 5f;
	}
}
