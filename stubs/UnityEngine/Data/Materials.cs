// Stand-in for the Unity engine (UnityEngine.Material, Shader): materials keep their shader and every
// property set on them; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> ByName = new Dictionary<string, Shader>();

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
	}

	public class Material : Object
	{
		Dictionary<string, object> props = new Dictionary<string, object>();
		Shader shader;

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
			name = source.name;
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		// Only what was set is known (the shaders' own property lists are not here).
		public bool HasProperty(string name) { return props.ContainsKey(name); }

		public void SetColor(string name, Color value) { props[name] = value; }
		public Color GetColor(string name)
		{
			object v;
			if (props.TryGetValue(name, out v) && v is Color) return (Color)v;
			return name == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f);
		}

		public void SetFloat(string name, float value) { props[name] = value; }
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

		public void SetInt(string name, int value) { props[name] = (float)value; }

		public void SetVector(string name, Vector4 value) { props[name] = value; }

		public void SetTexture(string name, Texture value) { props[name] = value; }

		public void SetTextureScale(string name, Vector2 value) { props[name + "_ST.scale"] = value; }
	}
}
