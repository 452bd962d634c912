// Stand-in for the DOTween plug-in (DG.Tweening): the list of live tweens, advanced every frame
// by the hidden host object, and the operations on them by target or id.
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	internal static class TweenManager
	{
		static readonly List<Tween> activeTweens = new List<Tween>();
		static readonly List<Tween> addedWhileUpdating = new List<Tween>();
		static int updateDepth;
		static DOTweenComponent host;

		internal static void AddActive(Tween t)
		{
			EnsureHost();
			if (updateDepth > 0)
			{
				addedWhileUpdating.Add(t);
			}
			else
			{
				activeTweens.Add(t);
			}
		}

		internal static void RemoveFromActive(Tween t)
		{
			activeTweens.Remove(t);
			addedWhileUpdating.Remove(t);
		}

		internal static DOTweenComponent Host()
		{
			EnsureHost();
			return host;
		}

		/// <summary>The host lives on a hidden object; a new one is made when the old was destroyed.</summary>
		static void EnsureHost()
		{
			if (host != null)
			{
				return;
			}
			GameObject go = new GameObject("[DOTween]");
			Object.DontDestroyOnLoad(go);
			host = go.AddComponent<DOTweenComponent>();
		}

		/// <summary>The host went away (the engine destroyed every object): the tweens go with it, firing nothing.</summary>
		internal static void HostDestroyed(DOTweenComponent component)
		{
			if (!ReferenceEquals(component, host))
			{
				return;
			}
			host = null;
			foreach (Tween t in All())
			{
				t.active = false;
			}
			activeTweens.Clear();
			addedWhileUpdating.Clear();
		}

		internal static void Update(UpdateType type, float deltaTime, float unscaledDeltaTime)
		{
			updateDepth++;
			try
			{
				int count = activeTweens.Count;
				for (int i = 0; i < count && i < activeTweens.Count; i++)
				{
					Tween t = activeTweens[i];
					if (!t.active || t.updateType != type)
					{
						continue;
					}
					if (Tween.IsDestroyed(t.target))
					{
						Kill(t, false);
						continue;
					}
					t.Advance((t.isIndependentUpdate ? unscaledDeltaTime : deltaTime));
				}
			}
			finally
			{
				updateDepth--;
			}
			if (updateDepth == 0)
			{
				activeTweens.RemoveAll(t => !t.active);
				if (addedWhileUpdating.Count > 0)
				{
					foreach (Tween t in addedWhileUpdating)
					{
						if (t.active && !t.isSequenced)
						{
							activeTweens.Add(t);
						}
					}
					addedWhileUpdating.Clear();
				}
			}
		}

		/// <summary>The live root tweens (nested ones are driven by their Sequence).</summary>
		internal static List<Tween> All()
		{
			List<Tween> all = new List<Tween>(activeTweens.Count + addedWhileUpdating.Count);
			foreach (Tween t in activeTweens)
			{
				if (t.active)
				{
					all.Add(t);
				}
			}
			foreach (Tween t in addedWhileUpdating)
			{
				if (t.active && !t.isSequenced)
				{
					all.Add(t);
				}
			}
			return all;
		}

		internal static List<Tween> Filter(object targetOrId)
		{
			List<Tween> found = new List<Tween>();
			foreach (Tween t in All())
			{
				if (Matches(t, targetOrId))
				{
					found.Add(t);
				}
			}
			return found;
		}

		static bool Matches(Tween t, object targetOrId)
		{
			if (targetOrId == null)
			{
				return false;
			}
			if (t.target != null && ReferenceEquals(t.target, targetOrId))
			{
				return true;
			}
			return t.id != null && (ReferenceEquals(t.id, targetOrId) || t.id.Equals(targetOrId));
		}

		/// <summary>Kills a tween (completing it first when asked); OnKill fires.</summary>
		internal static void Kill(Tween t, bool complete)
		{
			if (t == null || !t.active)
			{
				return;
			}
			if (complete)
			{
				Complete(t, false);
				if (!t.active)
				{
					return;
				}
			}
			// A killed tween is only marked inactive and dropped from the lists. The plug-in can
			// instead give a recyclable tween back to its pool and reuse it for a later tween.
			t.active = false;
			t.isPlaying = false;
			if (updateDepth == 0)
			{
				activeTweens.Remove(t);
			}
			addedWhileUpdating.Remove(t);
			Tween.Fire(t.onKill);
			t.OnKilled();
		}

		/// <summary>Sends a tween to its end (not for infinite loops). Returns true if it was completed.</summary>
		internal static bool Complete(Tween t, bool withCallbacks)
		{
			if (t == null || !t.active || t.loops == -1 || t.isComplete)
			{
				return false;
			}
			t.isBackwards = false;
			t.delayComplete = true;
			t.elapsedDelay = t.delay;
			bool kill = t.GotoFull(t.FullDuration(), withCallbacks ? UpdateMode.Update : UpdateMode.Goto);
			t.isPlaying = false;
			if (t.active && (kill || (t.autoKill && !t.isSequenced)))
			{
				Kill(t, false);
			}
			return true;
		}

		internal static void Goto(Tween t, float to, bool andPlay)
		{
			if (to < 0f)
			{
				to = 0f;
			}
			if (t.loops != -1 && to > t.FullDuration())
			{
				to = t.FullDuration();
			}
			t.delayComplete = true;
			t.elapsedDelay = t.delay;
			t.isPlaying = andPlay;
			if (to < t.FullPosition() || (to == 0f && t.isComplete))
			{
				t.isComplete = false;
			}
			bool kill = t.GotoFull(to, UpdateMode.Goto);
			t.isPlaying = andPlay && !t.isComplete;
			if (kill && t.active)
			{
				Kill(t, false);
			}
		}

		internal static bool Rewind(Tween t, bool includeDelay)
		{
			t.isPlaying = false;
			bool moved = false;
			if (t.delay > 0f)
			{
				if (includeDelay)
				{
					moved = t.elapsedDelay > 0f;
					t.elapsedDelay = 0f;
					t.delayComplete = false;
				}
				else
				{
					t.elapsedDelay = t.delay;
					t.delayComplete = true;
				}
			}
			bool wasMoved = t.FullPosition() > 0f || t.isComplete;
			if (wasMoved || !t.startupDone)
			{
				t.isComplete = false;
				if (t.startupDone || t.DoStartup())
				{
					t.GotoFull(0f, UpdateMode.Goto);
				}
				t.isComplete = false;
			}
			if (wasMoved)
			{
				Tween.Fire(t.onRewind);
			}
			return moved || wasMoved;
		}

		internal static void Restart(Tween t, bool includeDelay)
		{
			t.isBackwards = false;
			Rewind(t, includeDelay);
			t.isPlaying = true;
		}

		internal static bool Play(Tween t)
		{
			if (t.isPlaying)
			{
				return false;
			}
			if (!t.isBackwards && t.isComplete)
			{
				return false;
			}
			if (t.isBackwards && t.FullPosition() <= 0f)
			{
				return false;
			}
			t.isPlaying = true;
			return true;
		}

		internal static bool Pause(Tween t)
		{
			if (!t.isPlaying)
			{
				return false;
			}
			t.isPlaying = false;
			Tween.Fire(t.onPause);
			return true;
		}
	}
}
