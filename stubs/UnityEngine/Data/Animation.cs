// Stand-in for the Unity engine (UnityEngine.Animator, AnimatorStateInfo, AnimatorClipInfo,
// AnimatorControllerParameter(Type), RuntimeAnimatorController, AnimatorOverrideController,
// AnimationClip, Animation): there is no state machine and nothing is animated.
// An Animator keeps its parameters (each one is known from its first Set), records the state that
// Play/CrossFade asked for and reports it back; disabling it resets them, as the engine does.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum AnimatorControllerParameterType
	{
		Float = 1,
		Int = 3,
		Bool = 4,
		Trigger = 9
	}

	public class AnimatorControllerParameter
	{
		internal string m_Name = "";
		internal AnimatorControllerParameterType m_Type;

		public string name { get { return m_Name; } set { m_Name = value ?? ""; } }
		public int nameHash { get { return Animator.StringToHash(m_Name); } }
		public AnimatorControllerParameterType type { get { return m_Type; } set { m_Type = value; } }
		public float defaultFloat { get; set; }
		public int defaultInt { get; set; }
		public bool defaultBool { get; set; }

		public override bool Equals(object o)
		{
			AnimatorControllerParameter other = o as AnimatorControllerParameter;
			return other != null && m_Name == other.m_Name && m_Type == other.m_Type;
		}

		public override int GetHashCode() { return m_Name.GetHashCode(); }
	}

	public struct AnimatorStateInfo
	{
		internal int m_FullPath;
		internal int m_ShortName;
		internal float m_NormalizedTime;
		internal float m_Length;
		internal float m_Speed;

		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash == m_FullPath || hash == m_ShortName || (m_ShortName != 0 && Animator.StringToHash("Base Layer." + name) == m_FullPath);
		}

		// State tags live in the controller asset, which is not here.
		public bool IsTag(string tag) { return false; }

		public int fullPathHash { get { return m_FullPath; } }
		public float normalizedTime { get { return m_NormalizedTime; } }
		public float length { get { return m_Length; } }
	}

	public struct AnimatorClipInfo
	{
		internal AnimationClip m_Clip;
		internal float m_Weight;

		public AnimationClip clip { get { return m_Clip; } }
	}

	public sealed class AnimationClip : Object
	{
		public AnimationClip() { }

		public float length { get; set; }
	}

	public class RuntimeAnimatorController : Object
	{
		internal AnimationClip[] m_Clips = new AnimationClip[0];

		public virtual AnimationClip[] animationClips { get { return (AnimationClip[])m_Clips.Clone(); } }
	}

	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		readonly Dictionary<string, AnimationClip> m_Overrides = new Dictionary<string, AnimationClip>();
		// The controller whose clips are overridden.
		RuntimeAnimatorController m_Source;

		public AnimatorOverrideController() { }

		public AnimatorOverrideController(RuntimeAnimatorController controller)
		{
			m_Source = controller;
		}

		AnimationClip[] OriginalClips
		{
			get { return m_Source != null ? m_Source.animationClips : new AnimationClip[0]; }
		}

		public AnimationClip this[string name]
		{
			get
			{
				AnimationClip clip;
				if (m_Overrides.TryGetValue(name, out clip)) return clip;
				foreach (AnimationClip original in OriginalClips)
					if (original != null && original.name == name) return original;
				return null;
			}
			set { m_Overrides[name] = value; }
		}

		public override AnimationClip[] animationClips
		{
			get
			{
				AnimationClip[] clips = OriginalClips;
				for (int i = 0; i < clips.Length; i++)
				{
					AnimationClip o;
					if (clips[i] != null && m_Overrides.TryGetValue(clips[i].name, out o) && o != null) clips[i] = o;
				}
				return clips;
			}
		}
	}

	public class Animator : Behaviour
	{
		// ---------------------------------------------------------------- names and hashes

		static readonly Dictionary<int, string> HashNames = new Dictionary<int, string>();
		static readonly uint[] CrcTable = BuildCrcTable();

		static uint[] BuildCrcTable()
		{
			uint[] t = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				t[i] = c;
			}
			return t;
		}

		// CRC-32 of the UTF-8 name (the names seen are remembered so parameters set by hash keep a name).
		public static int StringToHash(string name)
		{
			if (name == null) name = "";
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name)) crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			int hash = (int)(crc ^ 0xFFFFFFFFu);
			lock (HashNames) HashNames[hash] = name;
			return hash;
		}

		static string NameOf(int hash)
		{
			string name;
			lock (HashNames) return HashNames.TryGetValue(hash, out name) ? name : "";
		}

		// ---------------------------------------------------------------- kept state

		sealed class Param
		{
			public AnimatorControllerParameter info;
			public float f;
			public int i;
			public bool b;
		}

		sealed class State
		{
			public readonly List<Param> parameters = new List<Param>();
			public int fullPath;
			public int shortName;
			public float normalizedTime;

			public State Copy()
			{
				State s = new State();
				foreach (Param p in parameters)
				{
					AnimatorControllerParameter info = new AnimatorControllerParameter();
					info.m_Name = p.info.m_Name;
					info.m_Type = p.info.m_Type;
					s.parameters.Add(new Param { info = info, f = p.f, i = p.i, b = p.b });
				}
				s.fullPath = fullPath;
				s.shortName = shortName;
				s.normalizedTime = normalizedTime;
				return s;
			}
		}

		State m_State = new State();
		// Instance id of the animator that owns m_State (an id, so a copied component never claims it).
		int m_StateOwner;

		public Animator() { m_StateOwner = GetInstanceID(); }

		// An instantiated copy of this component gets its own state on first use.
		State Kept
		{
			get
			{
				if (m_StateOwner != GetInstanceID())
				{
					m_State = m_State.Copy();
					m_StateOwner = GetInstanceID();
				}
				return m_State;
			}
		}

		RuntimeAnimatorController m_Controller;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set { m_Controller = value; }
		}

		public float speed { get; set; } = 1f;
		public bool applyRootMotion { get; set; }

		internal override void OnEnabledChanged(bool nowEnabled)
		{
			if (!nowEnabled) ResetOnDisable();
		}

		internal override void OnBecameInactiveInHierarchy()
		{
			ResetOnDisable();
		}

		void ResetOnDisable()
		{
			State s = Kept;
			foreach (Param p in s.parameters)
			{
				p.f = p.info.defaultFloat;
				p.i = p.info.defaultInt;
				p.b = p.info.defaultBool;
			}
			s.fullPath = 0;
			s.shortName = 0;
			s.normalizedTime = 0f;
		}

		// ---------------------------------------------------------------- parameters

		Param Find(int hash)
		{
			foreach (Param p in Kept.parameters)
				if (p.info.nameHash == hash) return p;
			return null;
		}

		/// <summary>
		/// A parameter this animator does not know is created here with the type of the first
		/// setter, and a known one is matched by hash alone, whatever its type; Unity instead only
		/// warns and changes nothing when the controller has no such parameter or it has another
		/// type.
		/// </summary>
		Param FindOrAdd(int hash, string name, AnimatorControllerParameterType type)
		{
			Param p = Find(hash);
			if (p == null)
			{
				AnimatorControllerParameter info = new AnimatorControllerParameter();
				info.m_Name = name ?? NameOf(hash);
				info.m_Type = type;
				p = new Param { info = info };
				Kept.parameters.Add(p);
			}
			return p;
		}

		public AnimatorControllerParameter[] parameters
		{
			get
			{
				List<AnimatorControllerParameter> list = new List<AnimatorControllerParameter>();
				foreach (Param p in Kept.parameters) list.Add(p.info);
				return list.ToArray();
			}
		}

		public int parameterCount { get { return Kept.parameters.Count; } }

		public AnimatorControllerParameter GetParameter(int index)
		{
			List<Param> ps = Kept.parameters;
			if (index < 0 || index >= ps.Count) throw new IndexOutOfRangeException("Index must be between 0 and " + ps.Count);
			return ps[index].info;
		}

		public void SetBool(string name, bool value) { FindOrAdd(StringToHash(name), name, AnimatorControllerParameterType.Bool).b = value; }
		public void SetBool(int id, bool value) { FindOrAdd(id, null, AnimatorControllerParameterType.Bool).b = value; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { Param p = Find(id); return p != null && p.b; }

		/// <summary>
		/// The trigger stays set until ResetTrigger or a disable clears it; in Unity, a transition
		/// that consumes a trigger also resets it.
		/// </summary>
		public void SetTrigger(string name) { FindOrAdd(StringToHash(name), name, AnimatorControllerParameterType.Trigger).b = true; }
		public void SetTrigger(int id) { FindOrAdd(id, null, AnimatorControllerParameterType.Trigger).b = true; }
		public void ResetTrigger(string name) { FindOrAdd(StringToHash(name), name, AnimatorControllerParameterType.Trigger).b = false; }
		public void ResetTrigger(int id) { FindOrAdd(id, null, AnimatorControllerParameterType.Trigger).b = false; }

		public void SetFloat(string name, float value) { FindOrAdd(StringToHash(name), name, AnimatorControllerParameterType.Float).f = value; }
		public void SetFloat(int id, float value) { FindOrAdd(id, null, AnimatorControllerParameterType.Float).f = value; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { Param p = Find(id); return p != null ? p.f : 0f; }

		public void SetInteger(string name, int value) { FindOrAdd(StringToHash(name), name, AnimatorControllerParameterType.Int).i = value; }
		public void SetInteger(int id, int value) { FindOrAdd(id, null, AnimatorControllerParameterType.Int).i = value; }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id) { Param p = Find(id); return p != null ? p.i : 0; }

		// ---------------------------------------------------------------- states

		void Record(string stateName, float normalizedTime)
		{
			if (stateName == null) stateName = "";
			int dot = stateName.LastIndexOf('.');
			string shortName = dot >= 0 ? stateName.Substring(dot + 1) : stateName;
			string fullPath = dot >= 0 ? stateName : "Base Layer." + stateName;
			Record(StringToHash(fullPath), StringToHash(shortName), normalizedTime);
		}

		void Record(int fullPath, int shortName, float normalizedTime)
		{
			State s = Kept;
			s.fullPath = fullPath;
			s.shortName = shortName;
			s.normalizedTime = float.IsNegativeInfinity(normalizedTime) || float.IsNaN(normalizedTime) ? 0f : normalizedTime;
		}

		/// <summary>
		/// The state is recorded at once, so GetCurrentAnimatorStateInfo reports it straight after
		/// the call; Unity switches state only at the animator's next update.
		/// </summary>
		public void Play(string stateName) { Record(stateName, float.NegativeInfinity); }
		/// <summary>
		/// The layer argument is ignored and the hash is stored as both full path and short name,
		/// so every layer shares this one recorded state.
		/// </summary>
		public void Play(int stateNameHash, int layer, float normalizedTime) { Record(stateNameHash, stateNameHash, normalizedTime); }

		/// <summary>
		/// No transition is made: the target is recorded at once with the offset as its time, and
		/// IsInTransition stays false; the duration and layer are ignored.
		/// </summary>
		public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { Record(stateHashName, stateHashName, normalizedTimeOffset); }

		AnimationClip CurrentClip()
		{
			if (m_Controller == null) return null;
			State s = Kept;
			foreach (AnimationClip clip in m_Controller.animationClips)
			{
				if (clip == null) continue;
				int h = StringToHash(clip.name);
				if (h == s.shortName || h == s.fullPath) return clip;
			}
			return null;
		}

		/// <summary>
		/// The layer index is ignored, and normalizedTime stays at the value that Play or CrossFade
		/// recorded because nothing advances it here; in Unity it grows as the state plays.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			State s = Kept;
			AnimationClip clip = CurrentClip();
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.m_FullPath = s.fullPath;
			info.m_ShortName = s.shortName;
			info.m_NormalizedTime = s.normalizedTime;
			info.m_Length = clip != null ? clip.length : 0f;
			info.m_Speed = 1f;
			return info;
		}

		public bool IsInTransition(int layerIndex) { return false; }

		// The clip of the recorded state, when the controller has a clip of that name.
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			AnimationClip clip = CurrentClip();
			if (clip == null) return new AnimatorClipInfo[0];
			return new AnimatorClipInfo[] { new AnimatorClipInfo { m_Clip = clip, m_Weight = 1f } };
		}

		// State machine behaviours live in the controller asset, which is not here.
		public T[] GetBehaviours<T>() where T : StateMachineBehaviour { return new T[0]; }
	}

	public sealed class Animation : Behaviour
	{

		// The animation's clips are set up in the scene, which is not here: there is nothing to play.
		public bool Play() { return false; }
		public void Stop() { }
	}
}
