// Stand-in for the Unity engine (UnityEngine.Resources, TextAsset): assets read from the folder
// Resources/ beside the running assembly. Text and binary data files (.json .txt .csv .bytes .xml ...)
// load as TextAsset; a ScriptableObject asset (.asset file holding the object's fields as JSON text)
// loads as the requested ScriptableObject type (or, loaded untyped, as the class it names under
// "m_Script"); art is not shipped: a material or sprite asked for by its type is a blank placeholder,
// anything else missing (prefabs, sounds) gives null. PutPrefabForTest is the one stand-in-only
// member: only a test's own call may put a prefab at a path, as the engine's asset database holds it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] data;

		public TextAsset() : this("") { }

		public TextAsset(string text)
		{
			data = Encoding.UTF8.GetBytes(text ?? "");
		}

		internal static TextAsset FromFile(string file)
		{
			TextAsset t = new TextAsset();
			t.data = File.ReadAllBytes(file);
			t.name = Path.GetFileNameWithoutExtension(file);
			return t;
		}

		public byte[] bytes { get { return data; } }

		public string text
		{
			get
			{
				// A UTF-8 byte order mark is not part of the text.
				if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
					return Encoding.UTF8.GetString(data, 3, data.Length - 3);
				return Encoding.UTF8.GetString(data);
			}
		}

		public override string ToString() { return text; }
	}

	// Turns a file into the engine object it stands for. Only data files have one here.
	internal static class AssetFiles
	{
		static readonly HashSet<string> textExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			".txt", ".json", ".csv", ".bytes", ".xml", ".html", ".htm", ".yaml", ".fnt"
		};

		internal static bool IsTextAsset(string file)
		{
			return textExtensions.Contains(Path.GetExtension(file));
		}

		// The asset held by the file if it is of the requested type (null when the file is art, which
		// has no stand-in). A .asset file holds a ScriptableObject's fields as JSON; it loads as the
		// concrete ScriptableObject type asked for, or, asked for untyped, as the class that the file
		// names under "m_Script" (the engine's asset names its script).
		internal static Object Create(string file, Type type)
		{
			if (type == null) type = typeof(Object);
			if (type == typeof(Object) && IsScriptableAsset(file))
				type = ScriptableObject.FindType((string)JObject.Parse(File.ReadAllText(file))["m_Script"]) ?? type;
			if (IsTextAsset(file) && type.IsAssignableFrom(typeof(TextAsset)))
				return TextAsset.FromFile(file);
			if (IsScriptableAsset(file) && typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject) && !type.IsAbstract)
			{
				ScriptableObject so = ScriptableObject.CreateInstance(type);
				if (so == null) return null;
				JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
				so.name = Path.GetFileNameWithoutExtension(file);
				return so;
			}
			return null;
		}

		internal static bool IsScriptableAsset(string file)
		{
			return string.Equals(Path.GetExtension(file), ".asset", StringComparison.OrdinalIgnoreCase);
		}
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.Ordinal);
		static readonly Dictionary<string, GameObject> prefabsForTest = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);

		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		internal static void ClearCache() { cache.Clear(); prefabsForTest.Clear(); }

		// Stand-in only, for tests: the prefab (built by the test from the game's own components) that
		// Load finds at the path until the next new world. Nothing else puts a prefab anywhere.
		public static void PutPrefabForTest(string path, GameObject prefab)
		{
			prefabsForTest[Normalize(path)] = prefab;
		}

		static string Normalize(string path)
		{
			return (path ?? "").Replace('\\', '/').Trim('/');
		}

		// Files of the Resources folder whose path without extension is `path` (case-insensitive).
		static IEnumerable<string> FilesFor(string path)
		{
			string rel = Normalize(path);
			if (rel.Length == 0) yield break;
			string dir = Path.GetDirectoryName(Path.Combine(Root, rel.Replace('/', Path.DirectorySeparatorChar)));
			string nameOnly = Path.GetFileName(rel);
			if (dir == null || !Directory.Exists(dir)) yield break;
			foreach (string f in Directory.GetFiles(dir))
				if (string.Equals(Path.GetFileNameWithoutExtension(f), nameOnly, StringComparison.OrdinalIgnoreCase) && !f.EndsWith(".meta"))
					yield return f;
		}

		static Object LoadFile(string file, Type type)
		{
			string key = file + "|" + (AssetFiles.IsTextAsset(file) ? "text" : type.FullName);
			Object cached;
			if (cache.TryGetValue(key, out cached) && Object.IsAlive(cached))
				return type.IsInstanceOfType(cached) ? cached : null;
			Object asset = AssetFiles.Create(file, type);
			if (asset != null) cache[key] = asset;
			return asset;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			GameObject prefab;
			if (prefabsForTest.TryGetValue(Normalize(path), out prefab) && Object.IsAlive(prefab) && systemTypeInstance.IsInstanceOfType(prefab))
				return prefab;
			foreach (string f in FilesFor(path))
			{
				Object o = LoadFile(f, systemTypeInstance);
				if (o != null) return o;
			}
			return Placeholder(path, systemTypeInstance);
		}

		// Missing art asked for by its type (a material or a sprite): a blank placeholder of that
		// type, named after the path, the same object on every load.
		internal static Object Placeholder(string path, Type type)
		{
			string key = "placeholder|" + Normalize(path) + "|" + type.FullName;
			Object cached;
			if (cache.TryGetValue(key, out cached) && Object.IsAlive(cached)) return cached;
			Object art = null;
			if (type == typeof(Material)) art = new Material(Shader.Find("Sprites/Default"));
			else if (type == typeof(Sprite)) art = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f);
			if (art == null) return null;
			art.name = Path.GetFileName(Normalize(path));
			cache[key] = art;
			return art;
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> found = new List<Object>();
			string rel = Normalize(path);
			string dir = rel.Length == 0 ? Root : Path.Combine(Root, rel.Replace('/', Path.DirectorySeparatorChar));
			List<string> files = new List<string>();
			if (Directory.Exists(dir)) files.AddRange(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
			else files.AddRange(FilesFor(rel));
			files.Sort(StringComparer.Ordinal);
			foreach (string f in files)
			{
				if (f.EndsWith(".meta")) continue;
				Object o = LoadFile(f, systemTypeInstance);
				if (o != null) found.Add(o);
			}
			return found.ToArray();
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			Object[] all = LoadAll(path, typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++) result[i] = (T)all[i];
			return result;
		}

		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest r = new ResourceRequest();
			r.loader = () => Load(path, type);
			EngineLoop.AtNextFrame(r.Finish);
			return r;
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return LoadAsync(path, typeof(T));
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			EngineLoop.AtNextFrame(op.Complete);
			return op;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			List<string> keys = new List<string>();
			foreach (KeyValuePair<string, Object> p in cache)
				if ((object)p.Value == (object)assetToUnload) keys.Add(p.Key);
			foreach (string k in keys) cache.Remove(k);
		}

		// Every loaded object of the type: scene objects (also inactive ones), loaded resources and
		// assets of loaded bundles.
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> found = new List<Object>();
			HashSet<Object> seen = new HashSet<Object>(ReferenceEqualityComparer.Instance);
			foreach (Object o in EngineLoop.FindObjects(type, true))
				if (seen.Add(o)) found.Add(o);
			foreach (Object o in cache.Values)
				if (Object.IsAlive(o) && type.IsInstanceOfType(o) && seen.Add(o)) found.Add(o);
			foreach (Object o in AssetBundle.LoadedAssets())
				if (Object.IsAlive(o) && type.IsInstanceOfType(o) && seen.Add(o)) found.Add(o);
			return found.ToArray();
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			Object[] all = FindObjectsOfTypeAll(typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++) result[i] = (T)all[i];
			return result;
		}

		// Built-in engine assets (fonts...) are art: a blank object of the type stands in for one.
		public static Object GetBuiltinResource(Type type, string path)
		{
			try
			{
				Object o = (Object)Activator.CreateInstance(type, true);
				o.name = Path.GetFileNameWithoutExtension(path);
				return o;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
