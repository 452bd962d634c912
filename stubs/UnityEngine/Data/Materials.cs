// Stand-in for the Unity engine (UnityEngine.Material, Shader, MaterialPropertyBlock): materials keep
// their shader, keywords and every property set on them; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> ByName = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
		static readonly List<string> IdNames = new List<string>();

		Shader() { }

		// The project's shaders are not here: every name finds one placeholder shader of that name.
		public static Shader Find(string name)
		{
			if (name == null) return null;
			lock (ByName)
			{
				Shader s;
				if (!ByName.TryGetValue(name, out s) || s == null)
				{
					s = new Shader();
					s.name = name;
					ByName[name] = s;
				}
				return s;
			}
		}

		public static int PropertyToID(string name)
		{
			lock (Ids)
			{
				int id;
				if (!Ids.TryGetValue(name, out id))
				{
					id = IdNames.Count + 1;
					Ids[name] = id;
					IdNames.Add(name);
				}
				return id;
			}
		}

		internal static string IdToName(int id)
		{
			lock (Ids) return id >= 1 && id <= IdNames.Count ? IdNames[id - 1] : "#" + id;
		}
	}

	public class Material : Object
	{
		Dictionary<string, object> props = new Dictionary<string, object>();
		HashSet<string> keywords = new HashSet<string>();
		int m_RenderQueue = -1;

		public Material(Shader shader)
		{
			if (shader == null) throw new ArgumentNullException("shader");
			this.shader = shader;
			name = "";
		}

		public Material(Material source)
		{
			if (source == null) throw new ArgumentNullException("source");
			shader = source.shader;
			props = new Dictionary<string, object>(source.props);
			keywords = new HashSet<string>(source.keywords);
			m_RenderQueue = source.m_RenderQueue;
			name = source.name;
		}

		public Shader shader { get; set; }
		public int renderQueue { get { return m_RenderQueue; } set { m_RenderQueue = value; } }

		public string[] shaderKeywords
		{
			get { return new List<string>(keywords).ToArray(); }
			set { keywords = new HashSet<string>(value ?? new string[0]); }
		}
		public void EnableKeyword(string keyword) { keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
		public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

		// Only what was set is known (the shaders' own property lists are not here).
		public bool HasProperty(string name) { return props.ContainsKey(name); }
		public bool HasProperty(int nameID) { return HasProperty(Shader.IdToName(nameID)); }

		T Get<T>(string name, T fallback)
		{
			object v;
			return props.TryGetValue(name, out v) && v is T ? (T)v : fallback;
		}

		public void SetColor(string name, Color value) { props[name] = value; }
		public void SetColor(int nameID, Color value) { SetColor(Shader.IdToName(nameID), value); }
		public Color GetColor(string name)
		{
			object v;
			if (props.TryGetValue(name, out v) && v is Color) return (Color)v;
			return name == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f);
		}
		public Color GetColor(int nameID) { return GetColor(Shader.IdToName(nameID)); }

		public void SetFloat(string name, float value) { props[name] = value; }
		public void SetFloat(int nameID, float value) { SetFloat(Shader.IdToName(nameID), value); }
		public float GetFloat(string name)
		{
			object v;
			if (props.TryGetValue(name, out v))
			{
				if (v is float) return (float)v;
				if (v is int) return (int)v;
			}
			return 0f;
		}
		public float GetFloat(int nameID) { return GetFloat(Shader.IdToName(nameID)); }

		public void SetInt(string name, int value) { props[name] = (float)value; }
		public void SetInt(int nameID, int value) { SetInt(Shader.IdToName(nameID), value); }
		public int GetInt(string name) { return (int)GetFloat(name); }
		public int GetInt(int nameID) { return GetInt(Shader.IdToName(nameID)); }

		public void SetVector(string name, Vector4 value) { props[name] = value; }
		public void SetVector(int nameID, Vector4 value) { SetVector(Shader.IdToName(nameID), value); }
		public Vector4 GetVector(string name) { return Get(name, Vector4.zero); }
		public Vector4 GetVector(int nameID) { return GetVector(Shader.IdToName(nameID)); }

		public void SetTexture(string name, Texture value) { props[name] = value; }
		public void SetTexture(int nameID, Texture value) { SetTexture(Shader.IdToName(nameID), value); }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public Texture GetTexture(int nameID) { return GetTexture(Shader.IdToName(nameID)); }

		public void SetTextureScale(string name, Vector2 value) { props[name + "_ST.scale"] = value; }
		public Vector2 GetTextureScale(string name) { return Get(name + "_ST.scale", Vector2.one); }
		public void SetTextureOffset(string name, Vector2 value) { props[name + "_ST.offset"] = value; }
		public Vector2 GetTextureOffset(string name) { return Get(name + "_ST.offset", Vector2.zero); }

		public void CopyPropertiesFromMaterial(Material mat)
		{
			if (mat == null) throw new ArgumentNullException("mat");
			props = new Dictionary<string, object>(mat.props);
			keywords = new HashSet<string>(mat.keywords);
		}
	}
}
