// Stand-in for the Unity engine (UnityEngine.Renderer, SpriteRenderer, SpriteMask, MeshRenderer,
// MeshFilter, Mesh, LineRenderer, TrailRenderer and their enums): components that keep what they
// would draw (sprite, colour, materials, sorting, points); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SpriteDrawMode
	{
		Simple = 0,
		Sliced = 1,
		Tiled = 2
	}

	public enum SpriteMaskInteraction
	{
		None = 0,
		VisibleInsideMask = 1,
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
		// Nothing is rendered, so no camera ever sees a renderer.
		public bool isVisible { get { return false; } }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }
		public int rendererPriority { get; set; }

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

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_InstancedFor = 0; }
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

		public Material[] materials
		{
			get
			{
				MakeInstances();
				return (Material[])m_Materials.Clone();
			}
			set
			{
				sharedMaterials = value;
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
				if (!Defaults.TryGetValue(DefaultShaderName, out m))
				{
					m = new Material(Shader.Find(DefaultShaderName));
					m.name = DefaultShaderName.Replace('/', '-');
					Defaults[DefaultShaderName] = m;
				}
				return m;
			}
		}

		internal void SetDefaultMaterial() { m_Materials = new Material[] { DefaultMaterial() }; }

		public virtual Bounds bounds
		{
			get { return new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero); }
		}

		MaterialPropertyBlock m_Block;

		public void SetPropertyBlock(MaterialPropertyBlock properties) { m_Block = properties == null ? null : properties.Copy(); }
		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			if (dest == null) throw new ArgumentNullException("dest");
			dest.CopyFrom(m_Block);
		}
	}

	public sealed class MaterialPropertyBlock
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public bool isEmpty { get { return values.Count == 0; } }
		public void Clear() { values.Clear(); }

		public void SetColor(string name, Color value) { values[name] = value; }
		public void SetColor(int nameID, Color value) { SetColor(Shader.IdToName(nameID), value); }
		public Color GetColor(string name) { object v; return values.TryGetValue(name, out v) && v is Color ? (Color)v : new Color(0f, 0f, 0f, 0f); }
		public void SetFloat(string name, float value) { values[name] = value; }
		public void SetFloat(int nameID, float value) { SetFloat(Shader.IdToName(nameID), value); }
		public float GetFloat(string name) { object v; return values.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
		public void SetTexture(string name, Texture value) { values[name] = value; }
		public void SetVector(string name, Vector4 value) { values[name] = value; }

		internal MaterialPropertyBlock Copy()
		{
			MaterialPropertyBlock b = new MaterialPropertyBlock();
			b.CopyFrom(this);
			return b;
		}

		internal void CopyFrom(MaterialPropertyBlock other)
		{
			values.Clear();
			if (other == null) return;
			foreach (KeyValuePair<string, object> kv in other.values) values[kv.Key] = kv.Value;
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		Sprite m_Sprite;
		Vector2 m_Size = Vector2.one;

		public SpriteRenderer() { SetDefaultMaterial(); }

		internal override string DefaultShaderName { get { return "Sprites/Default"; } }

		public Sprite sprite
		{
			get { return m_Sprite; }
			set
			{
				m_Sprite = value;
				if (drawMode == SpriteDrawMode.Simple && value != null) m_Size = value.bounds.size;
			}
		}

		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
		public SpriteDrawMode drawMode { get; set; }
		public SpriteMaskInteraction maskInteraction { get; set; }

		public Vector2 size
		{
			get { return m_Size; }
			set { m_Size = value; }
		}

		public override Bounds bounds
		{
			get
			{
				Vector3 position = transform != null ? transform.position : Vector3.zero;
				if (m_Sprite == null) return new Bounds(position, Vector3.zero);
				Vector3 scale = transform != null ? transform.lossyScale : Vector3.one;
				Bounds local = m_Sprite.bounds;
				Vector3 center = local.center;
				Vector3 size = drawMode == SpriteDrawMode.Simple ? local.size : new Vector3(m_Size.x, m_Size.y, local.size.z);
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
		public float alphaCutoff { get; set; } = 0.2f;
		public bool isCustomRangeActive { get; set; }
		public int frontSortingOrder { get; set; }
		public int backSortingOrder { get; set; }
	}

	public class MeshRenderer : Renderer
	{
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

		public int vertexCount { get { return m_Vertices.Length; } }

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set
			{
				m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
				RecalculateBounds();
			}
		}
		public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = value == null ? new Color[0] : (Color[])value.Clone(); } }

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

		public void Clear() { Clear(true); }
		public void Clear(bool keepVertexLayout)
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Uv = new Vector2[0];
			m_Colors = new Color[0];
			m_Triangles = new int[0];
			m_Bounds = new Bounds();
		}

		public void MarkDynamic() { }

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			for (int i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
			m_Bounds = b;
		}

		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_Vertices.Length];
			for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
			{
				int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
				Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
				n[a] += face; n[b] += face; n[c] += face;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_Normals = n;
		}
	}

	public enum LineTextureMode
	{
		Stretch = 0,
		Tile = 1,
		DistributePerSegment = 2,
		RepeatPerSegment = 3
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

		public Vector3 GetPosition(int index) { return m_Positions[index]; }

		public void SetPositions(Vector3[] positions)
		{
			if (positions == null) return;
			Vector3[] p = (Vector3[])m_Positions.Clone();
			Array.Copy(positions, p, Math.Min(p.Length, positions.Length));
			m_Positions = p;
		}

		public int GetPositions(Vector3[] positions)
		{
			int n = Math.Min(positions.Length, m_Positions.Length);
			Array.Copy(m_Positions, positions, n);
			return n;
		}

		public bool useWorldSpace { get; set; } = true;
		public bool loop { get; set; }
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public float widthMultiplier { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public LineTextureMode textureMode { get; set; }
	}

	public sealed class TrailRenderer : Renderer
	{
		internal override string DefaultShaderName { get { return "Sprites/Default"; } }

		public float time { get; set; } = 5f;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public float widthMultiplier { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public bool emitting { get; set; } = true;
		public float minVertexDistance { get; set; } = 0.1f;
		public int positionCount { get { return 0; } }
		public void Clear() { }
	}
}
