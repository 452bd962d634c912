// Stand-in for the Unity engine (UnityEngine.SceneManagement: SceneManager, Scene, LoadSceneMode,
// SceneUtility). Scenes have no content here: loading a scene records it as loaded (Single mode first
// unloads the others, destroying their objects except DontDestroyOnLoad ones) and raises sceneLoaded;
// LoadScene takes effect at the start of the next frame, the async forms complete over the next frame.
// Every scene name counts as part of the build; build indices are given in the order names are first used
// (index 0 is the first scene, the one the player starts in).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		readonly int sceneHandle;

		internal Scene(int handle) { sceneHandle = handle; }

		internal SceneManager.SceneInfo Info { get { return SceneManager.InfoOf(sceneHandle); } }

		public string name { get { SceneManager.SceneInfo i = Info; return i != null ? i.name : null; } }
		public bool isLoaded { get { SceneManager.SceneInfo i = Info; return i != null && i.loaded; } }
		public bool IsValid() { return Info != null; }
		public override int GetHashCode() { return sceneHandle; }
		public override bool Equals(object other) { return other is Scene && ((Scene)other).sceneHandle == sceneHandle; }
		public static bool operator ==(Scene lhs, Scene rhs) { return lhs.sceneHandle == rhs.sceneHandle; }
		public static bool operator !=(Scene lhs, Scene rhs) { return lhs.sceneHandle != rhs.sceneHandle; }
	}

	public static class SceneManager
	{
		internal sealed class SceneInfo
		{
			internal int handle;
			internal string name;
			internal int buildIndex;
			internal bool loaded;
		}

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		/// <summary>
		/// The starting scene always takes this fixed name and build index 0, whereas Unity starts
		/// in whichever scene is first in the build settings.
		/// </summary>
		const string FirstSceneName = "Boot";
		const int DontDestroyHandle = -1000;

		static readonly List<SceneInfo> scenes = new List<SceneInfo>();
		static readonly List<string> buildList = new List<string>();
		static readonly SceneInfo dontDestroyScene = new SceneInfo { handle = DontDestroyHandle, name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
		static int nextHandle = 1;
		static SceneInfo active;

		static SceneManager()
		{
			ResetScenes();
		}

		internal static void ResetScenes()
		{
			scenes.Clear();
			buildList.Clear();
			active = NewScene(FirstSceneName);
			active.loaded = true;
		}

		static SceneInfo NewScene(string name)
		{
			SceneInfo s = new SceneInfo { handle = nextHandle++, name = name, buildIndex = BuildIndexOf(name), loaded = false };
			scenes.Add(s);
			return s;
		}

		static int BuildIndexOf(string name)
		{
			int i = buildList.IndexOf(name);
			if (i >= 0) return i;
			buildList.Add(name);
			return buildList.Count - 1;
		}

		static string NameOfIndex(int buildIndex)
		{
			if (buildIndex < 0 || buildIndex >= buildList.Count)
				throw new ArgumentException("The scene index " + buildIndex + " is out of range (no scene has that build index).");
			return buildList[buildIndex];
		}

		internal static int IndexOfName(string name) { return BuildIndexOf(name); }

		internal static SceneInfo InfoOf(int handle)
		{
			if (handle == DontDestroyHandle) return dontDestroyScene;
			foreach (SceneInfo s in scenes)
				if (s.handle == handle) return s;
			return null;
		}

		internal static int ActiveHandle { get { return active != null ? active.handle : 0; } }

		internal static void MoveToDontDestroyOnLoad(GameObject root)
		{
			root.sceneHandle = DontDestroyHandle;
		}

		static List<SceneInfo> Loaded()
		{
			return scenes.FindAll(s => s.loaded);
		}

		public static Scene GetActiveScene() { return new Scene(ActiveHandle); }

		static bool NameMatches(SceneInfo s, string name)
		{
			return s.name == name || "Assets/Scenes/" + s.name + ".unity" == name || "Scenes/" + s.name == name;
		}

		public static Scene GetSceneByName(string name)
		{
			foreach (SceneInfo s in scenes)
				if (s.loaded && NameMatches(s, name)) return new Scene(s.handle);
			foreach (SceneInfo s in scenes)
				if (NameMatches(s, name)) return new Scene(s.handle);
			return new Scene(0);
		}

		public static Scene GetSceneByBuildIndex(int buildIndex)
		{
			string name = NameOfIndex(buildIndex);
			foreach (SceneInfo s in scenes)
				if (s.loaded && s.name == name) return new Scene(s.handle);
			return new Scene(0);
		}

		static string SceneName(string sceneName)
		{
			string n = sceneName.Replace('\\', '/');
			if (n.EndsWith(".unity")) n = n.Substring(0, n.Length - 6);
			int slash = n.LastIndexOf('/');
			return slash >= 0 ? n.Substring(slash + 1) : n;
		}

		// ---------------------------------------------------------------- load / unload

		static void DoLoad(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (SceneInfo s in Loaded())
					DoUnload(s, false);
			}
			SceneInfo scene = NewScene(name);
			scene.loaded = true;
			if (mode == LoadSceneMode.Single || active == null || !active.loaded)
			{
				Scene old = active != null ? new Scene(active.handle) : new Scene(0);
				active = scene;
				if (activeSceneChanged != null) activeSceneChanged(old, new Scene(scene.handle));
			}
			if (sceneLoaded != null) sceneLoaded(new Scene(scene.handle), mode);
		}

		static void DoUnload(SceneInfo s, bool pickActive)
		{
			foreach (GameObject go in EngineLoop.RootsOfScene(s.handle))
				EngineLoop.DestroyNow(go);
			s.loaded = false;
			scenes.Remove(s);
			if (sceneUnloaded != null) sceneUnloaded(new Scene(s.handle));
			if (pickActive && s == active)
			{
				List<SceneInfo> loaded = Loaded();
				active = loaded.Count > 0 ? loaded[0] : null;
				if (active != null && activeSceneChanged != null) activeSceneChanged(new Scene(s.handle), new Scene(active.handle));
			}
		}

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			string name = SceneName(sceneName);
			// Any name is added to the build list, so a scene that is not in the build still loads
			// here, where Unity logs an error and loads nothing.
			BuildIndexOf(name);
			EngineLoop.AtNextFrame(() => DoLoad(name, mode));
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			string name = SceneName(sceneName);
			BuildIndexOf(name);
			AsyncOperation op = new AsyncOperation();
			EngineLoop.AtNextFrame(() => FinishLoad(op, name, mode));
			return op;
		}

		// The load is ready after a frame; it waits at 0.9 while allowSceneActivation is false.
		static void FinishLoad(AsyncOperation op, string name, LoadSceneMode mode)
		{
			if (!op.allowSceneActivation)
			{
				op.SetProgress(0.9f);
				EngineLoop.AtNextFrame(() => FinishLoad(op, name, mode));
				return;
			}
			DoLoad(name, mode);
			op.Complete();
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			return UnloadSceneAsync(GetSceneByName(SceneName(sceneName)));
		}

		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			SceneInfo s = scene.Info;
			if (s == null || !s.loaded || s == dontDestroyScene)
				throw new ArgumentException("Scene to unload is invalid");
			if (Loaded().Count <= 1)
			{
				Debug.LogWarning("Unloading the last loaded scene " + s.name + ", is not supported. Please use SceneManager.LoadScene()/EditorSceneManager.OpenScene() to switch to another scene.");
				return null;
			}
			AsyncOperation op = new AsyncOperation();
			EngineLoop.AtNextFrame(() =>
			{
				if (s.loaded) DoUnload(s, true);
				op.Complete();
			});
			return op;
		}

		public static void MoveGameObjectToScene(GameObject go, Scene scene)
		{
			if (go == null) throw new ArgumentException("Gameobject is null");
			SceneInfo s = scene.Info;
			if (s == null || !s.loaded) throw new ArgumentException("Scene is invalid or not loaded");
			if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
			go.sceneHandle = s.handle;
		}
	}

	public static class SceneUtility
	{
		public static int GetBuildIndexByScenePath(string scenePath)
		{
			string n = scenePath.Replace('\\', '/');
			if (n.EndsWith(".unity")) n = n.Substring(0, n.Length - 6);
			string name = Path.GetFileName(n);
			// A path never seen before is given a new build index here, where Unity returns -1 for
			// a scene that is not in the build settings.
			return SceneManager.IndexOfName(name);
		}
	}
}
