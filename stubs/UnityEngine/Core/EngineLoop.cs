// Stand-in for the Unity engine's player loop: the registry of live objects, the lifecycle of scripts
// (Awake/OnEnable when their object is active, Start before the first Update, OnDisable, OnDestroy),
// end-of-frame destroys, and the frame itself, driven by FrameStepper.Step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// The one entry that plays the engine's frames (used by the start program and the tests).
	public static class FrameStepper
	{
		public const float FrameTime = 1f / 60f;

		// Runs that many engine frames: new scripts' Start, FixedUpdate (every Time.fixedDeltaTime of scaled
		// time), Update, Invoke timers, coroutines, LateUpdate, end-of-frame coroutines and destroys.
		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames; i++) EngineLoop.RunFrame();
		}

		// Destroys every object (their OnDisable/OnDestroy run), drops coroutines, timers and scenes, and
		// puts the clock back to zero.
		public static void Reset()
		{
			EngineLoop.ResetAll();
		}
	}

	internal static class EngineLoop
	{
		static readonly List<GameObject> gameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<ScriptableObject> scriptables = new List<ScriptableObject>();
		static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
		static readonly List<Action> frameStartActions = new List<Action>();
		static double fixedAccumulator;
		static bool inFrame;

		// Work the stand-in does at the start of the next frame (async loads and the like).
		internal static void AtNextFrame(Action action)
		{
			frameStartActions.Add(action);
		}

		// ---------------------------------------------------------------- registry

		internal static void RegisterGameObject(GameObject go)
		{
			go.sceneHandle = SceneManagement.SceneManager.ActiveHandle;
			gameObjects.Add(go);
		}

		internal static void RegisterComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) behaviours.Add(mb);
		}

		internal static void RegisterScriptable(ScriptableObject so)
		{
			scriptables.Add(so);
		}

		internal static GameObject[] AllGameObjects()
		{
			return gameObjects.ToArray();
		}

		internal static List<GameObject> RootsOfScene(int handle)
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject g in gameObjects)
				if (Object.IsAlive(g) && g.transform.parentTransform == null && g.sceneHandle == handle) roots.Add(g);
			return roots;
		}

		internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
		{
			if (type == null) yield break;
			if (type.IsAssignableFrom(typeof(GameObject)))
				foreach (GameObject go in gameObjects.ToArray())
					if (Object.IsAlive(go) && (includeInactive || go.activeInHierarchy)) yield return go;
			bool components = typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object);
			if (components)
				foreach (GameObject go in gameObjects.ToArray())
				{
					if (!Object.IsAlive(go) || (!includeInactive && !go.activeInHierarchy)) continue;
					foreach (Component c in go.components.ToArray())
						if (Object.IsAlive(c) && type.IsInstanceOfType(c)) yield return c;
				}
			if (typeof(ScriptableObject).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
				foreach (ScriptableObject so in scriptables.ToArray())
					if (Object.IsAlive(so) && type.IsInstanceOfType(so)) yield return so;
		}

		// ---------------------------------------------------------------- lifecycle

		internal static void Activate(MonoBehaviour mb)
		{
			GameObject go = mb.gameObject;
			if (!Object.IsAlive(mb) || go == null || !go.activeInHierarchy) return;
			if (!mb.awoken)
			{
				mb.awoken = true;
				ScriptMessages.Send(mb, ScriptMessages.Message.Awake);
				if (!Object.IsAlive(mb) || !go.activeInHierarchy) return;
			}
			if (mb.enabled && !mb.enableCalled)
			{
				mb.enableCalled = true;
				ScriptMessages.Send(mb, ScriptMessages.Message.OnEnable);
			}
			if (mb.enabled && !mb.started && !mb.startQueued)
			{
				mb.startQueued = true;
				pendingStart.Add(mb);
			}
		}

		internal static void Deactivate(MonoBehaviour mb, bool stopCoroutines)
		{
			if (mb.enableCalled)
			{
				mb.enableCalled = false;
				ScriptMessages.Send(mb, ScriptMessages.Message.OnDisable);
			}
			if (stopCoroutines) CoroutineRunner.StopAll(mb);
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 8 && pendingStart.Count > 0; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in pendingStart.ToArray())
				{
					if (!Object.IsAlive(mb) || mb.started) { pendingStart.Remove(mb); continue; }
					if (!mb.isActiveAndEnabled) continue;
					pendingStart.Remove(mb);
					mb.started = true;
					any = true;
					ScriptMessages.Send(mb, ScriptMessages.Message.Start);
				}
				if (!any) break;
			}
		}

		static void RunMessage(ScriptMessages.Message message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && mb.isActiveAndEnabled && ScriptMessages.Has(mb, message))
					ScriptMessages.Send(mb, message);
		}

		// ---------------------------------------------------------------- destroy

		internal static void QueueDestroy(Object obj, float delay)
		{
			if (delay <= 0f)
			{
				if (obj.destroyQueued) return;
				obj.destroyQueued = true;
			}
			destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.timeExact + Math.Max(0f, delay)));
		}

		static void ProcessDestroyQueue()
		{
			for (int pass = 0; pass < 16 && destroyQueue.Count > 0; pass++)
			{
				List<KeyValuePair<Object, double>> due = destroyQueue.FindAll(e => e.Value <= Time.timeExact + 1e-9);
				if (due.Count == 0) break;
				destroyQueue.RemoveAll(e => e.Value <= Time.timeExact + 1e-9);
				foreach (KeyValuePair<Object, double> e in due)
					if (Object.IsAlive(e.Key)) DestroyNow(e.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (!Object.IsAlive(obj)) return;
			GameObject go = obj as GameObject;
			if (go != null) { DestroyGameObject(go); return; }
			Component c = obj as Component;
			if (c != null)
			{
				if (c is Transform)
				{
					Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.", c);
					return;
				}
				c.OnRemoving();
				if (c.attachedTo != null) c.attachedTo.RemoveComponent(c);
				Unregister(c);
				c.DestroyInternal();
				return;
			}
			ScriptableObject so = obj as ScriptableObject;
			if (so != null)
			{
				ScriptMessages.Send(so, ScriptMessages.Message.OnDisable);
				ScriptMessages.Send(so, ScriptMessages.Message.OnDestroy);
				scriptables.Remove(so);
			}
			obj.DestroyInternal();
		}

		static void Unregister(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				behaviours.Remove(mb);
				pendingStart.Remove(mb);
			}
		}

		static void CollectTree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.transform.children)
				CollectTree(child.attachedTo, list);
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go.activeInHierarchy)
			{
				// Everything below turns inactive first (OnDisable, coroutines stop), as the engine does.
				List<GameObject> active = new List<GameObject>();
				CollectTree(go, active);
				foreach (GameObject g in active)
				{
					if (!g.activeInHierarchy) continue;
					foreach (Component c in g.components.ToArray())
						if (Object.IsAlive(c)) c.OnBecameInactiveInHierarchy();
				}
			}
			Transform t = go.transform;
			if (t.parentTransform != null)
			{
				t.parentTransform.children.Remove(t);
				t.parentTransform = null;
			}
			List<GameObject> tree = new List<GameObject>();
			CollectTree(go, tree);
			foreach (GameObject g in tree)
				foreach (Component c in g.components.ToArray())
				{
					if (!Object.IsAlive(c)) continue;
					c.OnRemoving();
					Unregister(c);
				}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.components) c.DestroyInternal();
				g.DestroyInternal();
				gameObjects.Remove(g);
			}
		}

		// ---------------------------------------------------------------- the frame

		internal static void RunFrame()
		{
			if (inFrame) throw new InvalidOperationException("FrameStepper.Step called from inside a frame.");
			inFrame = true;
			try
			{
				Time.frameCount++;
				// Every frame here lasts exactly FrameTime (1/60 s) on the scaled, unscaled and
				// realtime clocks alike, whereas Unity measures deltaTime from real time and it
				// varies per frame. Example: with timeScale 0.5, each frame adds 1/120 s to
				// Time.timeExact and 1/60 s to the unscaled and realtime clocks.
				float dt = FrameStepper.FrameTime;
				Time.unscaledDeltaTime = dt;
				Time.frameDelta = dt * Time.timeScale;
				Time.timeExact += Time.frameDelta;
				Time.unscaledExact += dt;
				Time.realtimeExact += dt;

				Action[] actions = frameStartActions.ToArray();
				frameStartActions.Clear();
				foreach (Action a in actions)
				{
					try { a(); }
					catch (Exception e) { Debug.LogException(e); }
				}

				RunStarts();

				fixedAccumulator += Time.frameDelta;
				// At most ten fixed steps run per frame, while Unity bounds the catch-up by
				// Time.maximumDeltaTime instead. If fixedDeltaTime is 0.02 s, the accumulator
				// gives one step on five frames out of six and none on the sixth, since 6 × 1/60 =
				// 0.1 = 5 × 0.02.
				for (int n = 0; n < 10 && Time.fixedDeltaTime > 0f && fixedAccumulator + 1e-7 >= Time.fixedDeltaTime; n++)
				{
					fixedAccumulator -= Time.fixedDeltaTime;
					Time.fixedTimeExact += Time.fixedDeltaTime;
					Time.inFixedStep = true;
					try
					{
						RunMessage(ScriptMessages.Message.FixedUpdate);
						CoroutineRunner.RunPhase(Coroutine.Wait.FixedUpdate);
					}
					finally
					{
						Time.inFixedStep = false;
					}
				}

				RunStarts();
				RunMessage(ScriptMessages.Message.Update);
				InvokeScheduler.Run();
				CoroutineRunner.RunPhase(Coroutine.Wait.NextFrame);
				RunMessage(ScriptMessages.Message.LateUpdate);
				CoroutineRunner.RunPhase(Coroutine.Wait.EndOfFrame);
				// Destroys queued this frame take effect only here, after LateUpdate and the
				// end-of-frame coroutines. In Unity they happen before rendering, so
				// WaitForEndOfFrame coroutines there no longer see those objects.
				ProcessDestroyQueue();
			}
			finally
			{
				inFrame = false;
			}
		}

		internal static void SendToAll(ScriptMessages.Message message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (Object.IsAlive(mb) && mb.isActiveAndEnabled) ScriptMessages.Send(mb, message);
		}

		internal static void ResetAll()
		{
			foreach (GameObject go in gameObjects.ToArray())
				if (Object.IsAlive(go) && go.transform.parentTransform == null) DestroyNow(go);
			foreach (GameObject go in gameObjects.ToArray())
				if (Object.IsAlive(go)) DestroyNow(go);
			foreach (ScriptableObject so in scriptables.ToArray())
				if (Object.IsAlive(so)) DestroyNow(so);
			gameObjects.Clear();
			behaviours.Clear();
			scriptables.Clear();
			pendingStart.Clear();
			destroyQueue.Clear();
			frameStartActions.Clear();
			CoroutineRunner.Clear();
			InvokeScheduler.Clear();
			fixedAccumulator = 0;
			Time.Reset();
			SceneManagement.SceneManager.ResetScenes();
			AssetBundle.UnloadAllAssetBundles(true);
			Resources.ClearCache();
			inFrame = false;
		}
	}
}
