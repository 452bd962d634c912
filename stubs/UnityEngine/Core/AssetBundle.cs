// Stand-in for the Unity engine (UnityEngine.AssetBundle, WWW): an asset bundle is a folder here; its
// assets are the files inside it, named by their lower-case path relative to the folder, and load like
// Resources (data files as TextAsset, .asset files as the requested ScriptableObject type; a missing
// material or sprite is the same blank placeholder Resources gives, other missing art is null).
// WWW reads local file:// URLs only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		static readonly List<AssetBundle> loaded = new List<AssetBundle>();

		readonly string folder;
		readonly Dictionary<string, string> files = new Dictionary<string, string>(StringComparer.Ordinal);
		readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.Ordinal);

		AssetBundle(string folder)
		{
			this.folder = Path.GetFullPath(folder);
			name = Path.GetFileName(this.folder.TrimEnd(Path.DirectorySeparatorChar));
			foreach (string f in Directory.GetFiles(this.folder, "*", SearchOption.AllDirectories))
			{
				if (f.EndsWith(".meta") || f.EndsWith(".manifest")) continue;
				string rel = Path.GetRelativePath(this.folder, f).Replace('\\', '/').ToLowerInvariant();
				files[rel] = f;
			}
		}

		public static AssetBundle LoadFromFile(string path)
		{
			if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			string full = Path.GetFullPath(path);
			foreach (AssetBundle b in loaded)
				if (b.folder == full)
				{
					Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
					return null;
				}
			AssetBundle bundle = new AssetBundle(full);
			loaded.Add(bundle);
			return bundle;
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			AssetBundleCreateRequest r = new AssetBundleCreateRequest();
			r.loader = () => LoadFromFile(path);
			EngineLoop.AtNextFrame(r.Finish);
			return r;
		}

		// Bundles are folders here: bytes in memory are not one.
		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			Debug.LogError("Error while loading AssetBundle from memory: only folder bundles can be opened.");
			return null;
		}

		public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
		{
			return loaded.ToArray();
		}

		public static void UnloadAllAssetBundles(bool unloadAllObjects)
		{
			foreach (AssetBundle b in loaded.ToArray()) b.Unload(unloadAllObjects);
			loaded.Clear();
		}

		internal static IEnumerable<Object> LoadedAssets()
		{
			foreach (AssetBundle b in loaded.ToArray())
				foreach (Object o in b.assets.Values) yield return o;
		}

		public string[] GetAllAssetNames()
		{
			List<string> names = new List<string>(files.Keys);
			names.Sort(StringComparer.Ordinal);
			return names.ToArray();
		}

		// A full name, a name without extension, or a bare file name (with or without extension).
		string Resolve(string assetName)
		{
			if (assetName == null) return null;
			string n = assetName.Replace('\\', '/').ToLowerInvariant();
			if (files.ContainsKey(n)) return n;
			foreach (string key in GetAllAssetNames())
			{
				string noExt = Path.ChangeExtension(key, null);
				string file = Path.GetFileName(key);
				if (noExt == n || file == n || Path.GetFileNameWithoutExtension(key) == n) return key;
			}
			return null;
		}

		Object LoadKey(string key, Type type)
		{
			Object o;
			if (!assets.TryGetValue(key, out o) || !IsAlive(o))
			{
				o = AssetFiles.Create(files[key], type);
				if (o != null) assets[key] = o;
			}
			return o != null && type.IsInstanceOfType(o) ? o : null;
		}

		public Object LoadAsset(string name, Type type)
		{
			if (name == null) throw new NullReferenceException("The input asset name cannot be null.");
			string key = Resolve(name);
			type = type ?? typeof(Object);
			return key == null ? Resources.Placeholder(name, type) : LoadKey(key, type);
		}

		public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			AssetBundleRequest r = new AssetBundleRequest();
			r.loader = () => LoadAsset(name, type);
			r.allLoader = () => { Object o = LoadAsset(name, type); return o != null ? new[] { o } : new Object[0]; };
			EngineLoop.AtNextFrame(r.Finish);
			return r;
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return LoadAssetAsync(name, typeof(T)); }

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (Object o in assets.Values) if (IsAlive(o)) o.DestroyInternal();
			assets.Clear();
			loaded.Remove(this);
			DestroyInternal();
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly string localPath;
		AssetBundle bundle;
		bool bundleLoaded;

		public WWW(string url)
		{
			this.url = url;
			if (url != null && url.StartsWith("file://"))
			{
				localPath = url.Substring("file://".Length);
				if (!File.Exists(localPath) && !Directory.Exists(localPath))
					error = "Couldn't open file " + localPath;
			}
			else
				error = "Cannot connect to destination host";
		}

		public string url { get; }
		public string error { get; }
		/// <summary>
		/// Always false, so a coroutine that yields this WWW resumes at once, with the file already
		/// read. Unity's WWW keeps the coroutine waiting until the download is done.
		/// </summary>
		public override bool keepWaiting { get { return false; } }

		public byte[] bytes
		{
			get { return error == null && File.Exists(localPath) ? File.ReadAllBytes(localPath) : new byte[0]; }
		}

		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		public AssetBundle assetBundle
		{
			get
			{
				if (!bundleLoaded)
				{
					bundleLoaded = true;
					if (error == null) bundle = AssetBundle.LoadFromFile(localPath);
				}
				return bundle;
			}
		}

		public void Dispose() { }
	}
}
