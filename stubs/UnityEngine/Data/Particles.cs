// Stand-in for the Unity engine (UnityEngine.ParticleSystem with its modules, MinMaxCurve,
// MinMaxGradient, Burst, Particle; ParticleSystemRenderer and the enums they use): a particle system
// keeps its settings and its play state (Play/Simulate/Stop, with children); nothing is emitted,
// simulated or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemGradientMode
	{
		Color = 0
	}

	public enum ParticleSystemTriggerEventType
	{
		Enter = 2
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
		public ParticleSystemRenderer() { SetDefaultMaterial(); }

		internal override string DefaultShaderName { get { return "Particles/Standard Unlit"; } }
	}

	public sealed class ParticleSystem : Component
	{
		// ---------------------------------------------------------------- value types

		[Serializable]
		public struct MinMaxCurve
		{
			float m_ConstantMin;
			float m_ConstantMax;

			public MinMaxCurve(float constant)
			{
				m_ConstantMin = 0f;
				m_ConstantMax = constant;
			}

			public MinMaxCurve(float min, float max)
			{
				m_ConstantMin = min;
				m_ConstantMax = max;
			}

			public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }

			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		[Serializable]
		public struct MinMaxGradient
		{
			ParticleSystemGradientMode m_Mode;
			Color m_Color;

			public ParticleSystemGradientMode mode { get { return m_Mode; } set { m_Mode = value; } }
			public Color color { get { return m_Color; } set { m_Color = value; } }

			public static implicit operator MinMaxGradient(Color color)
			{
				MinMaxGradient g = new MinMaxGradient();
				g.m_Mode = ParticleSystemGradientMode.Color;
				g.m_Color = color;
				return g;
			}
		}

		[Serializable]
		public struct Burst
		{
			float m_Time;
			MinMaxCurve m_Count;
			int m_CycleCount;
			float m_RepeatInterval;

			public Burst(float time, short minCount, short maxCount, int cycleCount, float repeatInterval)
			{
				m_Time = time;
				m_Count = minCount == maxCount ? new MinMaxCurve(minCount) : new MinMaxCurve(minCount, maxCount);
				m_CycleCount = cycleCount;
				m_RepeatInterval = repeatInterval;
			}
		}

		public struct Particle
		{
		}

		// ---------------------------------------------------------------- kept settings

		internal sealed class MainData
		{
			public float duration = 5f;
			public MinMaxCurve startRotationZ = 0f;
			public MinMaxGradient startColor = Color.white;
			public bool playOnAwake = true;
		}

		internal sealed class EmissionData
		{
			public MinMaxCurve rateOverTime = 10f;
			public MinMaxCurve rateOverDistance = 0f;
			public List<Burst> bursts = new List<Burst>();
		}

		internal sealed class ShapeData
		{
			public float radius = 1f;
			public Vector3 scale = Vector3.one;
		}

		internal sealed class VelocityData
		{
			public MinMaxCurve x = 0f;
		}

		enum PlayState { Stopped, Playing, Paused }

		MainData m_Main = new MainData();
		EmissionData m_Emission = new EmissionData();
		ShapeData m_Shape = new ShapeData();
		VelocityData m_Velocity = new VelocityData();
		PlayState m_State;

		// ---------------------------------------------------------------- modules (handles onto the settings)

		public struct MainModule
		{
			internal MainData d;
			internal MainModule(MainData d) { this.d = d; }

			public float duration { get { return d.duration; } set { d.duration = value; } }
			public MinMaxCurve startRotation { get { return d.startRotationZ; } set { d.startRotationZ = value; } }
			public MinMaxCurve startRotationZ { get { return d.startRotationZ; } set { d.startRotationZ = value; } }
			public MinMaxGradient startColor { get { return d.startColor; } set { d.startColor = value; } }
		}

		public struct EmissionModule
		{
			internal EmissionData d;
			internal EmissionModule(EmissionData d) { this.d = d; }

			public MinMaxCurve rateOverTime { get { return d.rateOverTime; } set { d.rateOverTime = value; } }
			public float rateOverTimeMultiplier { get { return d.rateOverTime.constant; } set { d.rateOverTime.constant = value; } }
			public MinMaxCurve rateOverDistance { get { return d.rateOverDistance; } set { d.rateOverDistance = value; } }
			public float rateOverDistanceMultiplier { get { return d.rateOverDistance.constant; } set { d.rateOverDistance.constant = value; } }

			public void SetBurst(int index, Burst burst)
			{
				if (index < 0) throw new IndexOutOfRangeException("index");
				while (d.bursts.Count <= index) d.bursts.Add(new Burst());
				d.bursts[index] = burst;
			}
		}

		public struct ShapeModule
		{
			internal ShapeData d;
			internal ShapeModule(ShapeData d) { this.d = d; }

			public float radius { get { return d.radius; } set { d.radius = value; } }
			public Vector3 scale { get { return d.scale; } set { d.scale = value; } }
		}

		public struct VelocityOverLifetimeModule
		{
			internal VelocityData d;
			internal VelocityOverLifetimeModule(VelocityData d) { this.d = d; }

			public MinMaxCurve x { get { return d.x; } set { d.x = value; } }
		}

		public MainModule main { get { return new MainModule(m_Main); } }
		public EmissionModule emission { get { return new EmissionModule(m_Emission); } }
		public ShapeModule shape { get { return new ShapeModule(m_Shape); } }
		public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(m_Velocity); } }

		// The engine's older shortcut to main.startColor (still used by the game).
		public Color startColor
		{
			get { return m_Main.startColor.color; }
			set { m_Main.startColor = value; }
		}

		// ---------------------------------------------------------------- play state

		public bool isPlaying { get { return m_State == PlayState.Playing; } }

		// A system set to play on awake starts when its GameObject becomes active.
		internal override void OnBecameActiveInHierarchy()
		{
			if (m_Main.playOnAwake && m_State == PlayState.Stopped) m_State = PlayState.Playing;
		}

		internal override void OnBecameInactiveInHierarchy()
		{
			m_State = PlayState.Stopped;
		}

		List<ParticleSystem> Targets(bool withChildren)
		{
			List<ParticleSystem> list = new List<ParticleSystem>();
			if (withChildren && gameObject != null) list.AddRange(gameObject.GetComponentsInChildren<ParticleSystem>(true));
			else list.Add(this);
			return list;
		}

		public void Play()
		{
			foreach (ParticleSystem ps in Targets(true)) ps.m_State = PlayState.Playing;
		}

		public void Stop()
		{
			foreach (ParticleSystem ps in Targets(true)) ps.m_State = PlayState.Stopped;
		}

		// No particle is ever emitted here, so there is none to clear.
		public void Clear(bool withChildren) { }

		public void Simulate(float t) { Simulate(t, true, true); }

		// Leaves the system paused, as the engine does (there is nothing to advance).
		public void Simulate(float t, bool withChildren, bool restart)
		{
			// The time and restart arguments are ignored; in Unity they decide how far the
			// simulation advances and whether it starts over.
			foreach (ParticleSystem ps in Targets(withChildren)) ps.m_State = PlayState.Paused;
		}

		// Trigger events need the simulation; no particle ever enters a trigger.
		public int GetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles)
		{
			if (particles == null) throw new ArgumentNullException("particles");
			particles.Clear();
			return 0;
		}

		/// <summary>
		/// Both arguments are ignored; Unity writes the listed particles back into the system.
		/// </summary>
		public void SetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles) { }
	}
}
