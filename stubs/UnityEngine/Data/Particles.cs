// Stand-in for the Unity engine (UnityEngine.ParticleSystem with its modules, MinMaxCurve,
// MinMaxGradient, Burst, Particle; ParticleSystemRenderer and the particle enums): a particle system
// keeps its settings and its play state (Play/Pause/Stop, with children), and the particles it was
// told to Emit or given by SetParticles; nothing is simulated or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemCurveMode
	{
		Constant = 0,
		Curve = 1,
		TwoCurves = 2,
		TwoConstants = 3
	}

	public enum ParticleSystemGradientMode
	{
		Color = 0,
		Gradient = 1,
		TwoColors = 2,
		TwoGradients = 3,
		RandomColor = 4
	}

	public enum ParticleSystemTriggerEventType
	{
		Inside = 0,
		Outside = 1,
		Enter = 2,
		Exit = 3
	}

	public enum ParticleSystemOverlapAction
	{
		Ignore = 0,
		Kill = 1,
		Callback = 2
	}

	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear = 0,
		StopEmitting = 1
	}

	public enum ParticleSystemSimulationSpace
	{
		Local = 0,
		World = 1,
		Custom = 2
	}

	public enum ParticleSystemScalingMode
	{
		Hierarchy = 0,
		Local = 1,
		Shape = 2
	}

	public enum ParticleSystemShapeType
	{
		Sphere = 0,
		Hemisphere = 2,
		Cone = 4,
		Box = 5,
		Mesh = 6,
		ConeVolume = 8,
		Circle = 10,
		SingleSidedEdge = 12,
		MeshRenderer = 13,
		SkinnedMeshRenderer = 14,
		BoxShell = 15,
		BoxEdge = 16,
		Donut = 17,
		Rectangle = 18,
		Sprite = 19,
		SpriteRenderer = 20
	}

	public enum ParticleSystemRenderMode
	{
		Billboard = 0,
		Stretch = 1,
		HorizontalBillboard = 2,
		VerticalBillboard = 3,
		Mesh = 4,
		None = 5
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
		public ParticleSystemRenderer() { SetDefaultMaterial(); }

		internal override string DefaultShaderName { get { return "Particles/Standard Unlit"; } }

		public ParticleSystemRenderMode renderMode { get; set; }
		public float sortingFudge { get; set; }
		public float minParticleSize { get; set; }
		public float maxParticleSize { get; set; } = 0.5f;
		public Material trailMaterial { get; set; }
	}

	public sealed class ParticleSystem : Component
	{
		// ---------------------------------------------------------------- value types

		[Serializable]
		public struct MinMaxCurve
		{
			ParticleSystemCurveMode m_Mode;
			float m_CurveMultiplier;
			AnimationCurve m_CurveMin;
			AnimationCurve m_CurveMax;
			float m_ConstantMin;
			float m_ConstantMax;

			public MinMaxCurve(float constant)
			{
				m_Mode = ParticleSystemCurveMode.Constant;
				m_CurveMultiplier = 0f;
				m_CurveMin = null;
				m_CurveMax = null;
				m_ConstantMin = 0f;
				m_ConstantMax = constant;
			}

			public MinMaxCurve(float min, float max)
			{
				m_Mode = ParticleSystemCurveMode.TwoConstants;
				m_CurveMultiplier = 0f;
				m_CurveMin = null;
				m_CurveMax = null;
				m_ConstantMin = min;
				m_ConstantMax = max;
			}

			public MinMaxCurve(float multiplier, AnimationCurve curve)
			{
				m_Mode = ParticleSystemCurveMode.Curve;
				m_CurveMultiplier = multiplier;
				m_CurveMin = null;
				m_CurveMax = curve;
				m_ConstantMin = 0f;
				m_ConstantMax = 0f;
			}

			public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max)
			{
				m_Mode = ParticleSystemCurveMode.TwoCurves;
				m_CurveMultiplier = multiplier;
				m_CurveMin = min;
				m_CurveMax = max;
				m_ConstantMin = 0f;
				m_ConstantMax = 0f;
			}

			public ParticleSystemCurveMode mode { get { return m_Mode; } set { m_Mode = value; } }
			public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
			public float constantMin { get { return m_ConstantMin; } set { m_ConstantMin = value; } }
			public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
			public float curveMultiplier { get { return m_CurveMultiplier; } set { m_CurveMultiplier = value; } }
			public AnimationCurve curve { get { return m_CurveMax; } set { m_CurveMax = value; } }
			public AnimationCurve curveMin { get { return m_CurveMin; } set { m_CurveMin = value; } }
			public AnimationCurve curveMax { get { return m_CurveMax; } set { m_CurveMax = value; } }

			public float Evaluate(float time) { return Evaluate(time, 1f); }

			public float Evaluate(float time, float lerpFactor)
			{
				switch (m_Mode)
				{
					case ParticleSystemCurveMode.Constant:
						return m_ConstantMax;
					case ParticleSystemCurveMode.TwoConstants:
						return Mathf.Lerp(m_ConstantMin, m_ConstantMax, lerpFactor);
					case ParticleSystemCurveMode.Curve:
						return m_CurveMax != null ? m_CurveMax.Evaluate(time) * m_CurveMultiplier : 0f;
					default:
						float lo = m_CurveMin != null ? m_CurveMin.Evaluate(time) : 0f;
						float hi = m_CurveMax != null ? m_CurveMax.Evaluate(time) : 0f;
						return Mathf.Lerp(lo, hi, lerpFactor) * m_CurveMultiplier;
				}
			}

			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		[Serializable]
		public struct MinMaxGradient
		{
			ParticleSystemGradientMode m_Mode;
			Gradient m_GradientMin;
			Gradient m_GradientMax;
			Color m_ColorMin;
			Color m_ColorMax;

			public MinMaxGradient(Color color)
			{
				m_Mode = ParticleSystemGradientMode.Color;
				m_GradientMin = null;
				m_GradientMax = null;
				m_ColorMin = Color.black;
				m_ColorMax = color;
			}

			public MinMaxGradient(Gradient gradient)
			{
				m_Mode = ParticleSystemGradientMode.Gradient;
				m_GradientMin = null;
				m_GradientMax = gradient;
				m_ColorMin = Color.black;
				m_ColorMax = Color.black;
			}

			public MinMaxGradient(Color min, Color max)
			{
				m_Mode = ParticleSystemGradientMode.TwoColors;
				m_GradientMin = null;
				m_GradientMax = null;
				m_ColorMin = min;
				m_ColorMax = max;
			}

			public MinMaxGradient(Gradient min, Gradient max)
			{
				m_Mode = ParticleSystemGradientMode.TwoGradients;
				m_GradientMin = min;
				m_GradientMax = max;
				m_ColorMin = Color.black;
				m_ColorMax = Color.black;
			}

			public ParticleSystemGradientMode mode { get { return m_Mode; } set { m_Mode = value; } }
			public Color color { get { return m_ColorMax; } set { m_ColorMax = value; } }
			public Color colorMin { get { return m_ColorMin; } set { m_ColorMin = value; } }
			public Color colorMax { get { return m_ColorMax; } set { m_ColorMax = value; } }
			public Gradient gradient { get { return m_GradientMax; } set { m_GradientMax = value; } }
			public Gradient gradientMin { get { return m_GradientMin; } set { m_GradientMin = value; } }
			public Gradient gradientMax { get { return m_GradientMax; } set { m_GradientMax = value; } }

			public Color Evaluate(float time) { return Evaluate(time, 1f); }

			public Color Evaluate(float time, float lerpFactor)
			{
				switch (m_Mode)
				{
					case ParticleSystemGradientMode.Color:
						return m_ColorMax;
					case ParticleSystemGradientMode.TwoColors:
						return Color.Lerp(m_ColorMin, m_ColorMax, lerpFactor);
					case ParticleSystemGradientMode.TwoGradients:
						Color lo = m_GradientMin != null ? m_GradientMin.Evaluate(time) : Color.black;
						Color hi = m_GradientMax != null ? m_GradientMax.Evaluate(time) : Color.black;
						return Color.Lerp(lo, hi, lerpFactor);
					default:
						return m_GradientMax != null ? m_GradientMax.Evaluate(time) : Color.black;
				}
			}

			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
			public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
		}

		[Serializable]
		public struct Burst
		{
			public Burst(float time, short count) : this(time, count, count, 0, 0.01f) { }
			public Burst(float time, short minCount, short maxCount) : this(time, minCount, maxCount, 0, 0.01f) { }

			public Burst(float time, short minCount, short maxCount, int cycleCount, float repeatInterval)
			{
				this.time = time;
				count = new MinMaxCurve(minCount, maxCount);
				if (minCount == maxCount) count = new MinMaxCurve(minCount);
				this.cycleCount = cycleCount;
				this.repeatInterval = repeatInterval;
				probability = 1f;
			}

			public Burst(float time, MinMaxCurve count) : this(time, count, 0, 0.01f) { }

			public Burst(float time, MinMaxCurve count, int cycleCount, float repeatInterval)
			{
				this.time = time;
				this.count = count;
				this.cycleCount = cycleCount;
				this.repeatInterval = repeatInterval;
				probability = 1f;
			}

			public float time { get; set; }
			public MinMaxCurve count { get; set; }
			public short minCount { get { return (short)count.constantMin; } set { MinMaxCurve c = count; c.constantMin = value; count = c; } }
			public short maxCount { get { return (short)count.constantMax; } set { MinMaxCurve c = count; c.constantMax = value; count = c; } }
			public int cycleCount { get; set; }
			public float repeatInterval { get; set; }
			public float probability { get; set; }
		}

		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public Vector3 animatedVelocity { get { return Vector3.zero; } }
			public Vector3 totalVelocity { get { return velocity; } }
			public float startLifetime { get; set; }
			public float remainingLifetime { get; set; }
			public float startSize { get; set; }
			public Vector3 startSize3D { get; set; }
			public float rotation { get; set; }
			public Vector3 rotation3D { get; set; }
			public float angularVelocity { get; set; }
			public Color32 startColor { get; set; }
			public uint randomSeed { get; set; }

			public Color32 GetCurrentColor(ParticleSystem system) { return startColor; }
			public float GetCurrentSize(ParticleSystem system) { return startSize; }
		}

		// ---------------------------------------------------------------- kept settings

		internal sealed class MainData
		{
			public float duration = 5f;
			public bool loop = true;
			public bool prewarm;
			public MinMaxCurve startDelay = 0f;
			public MinMaxCurve startLifetime = 5f;
			public MinMaxCurve startSpeed = 5f;
			public bool startSize3D;
			public MinMaxCurve startSize = 1f;
			public MinMaxCurve startSizeX = 1f;
			public MinMaxCurve startSizeY = 1f;
			public MinMaxCurve startSizeZ = 1f;
			public bool startRotation3D;
			public MinMaxCurve startRotationX = 0f;
			public MinMaxCurve startRotationY = 0f;
			public MinMaxCurve startRotationZ = 0f;
			public MinMaxGradient startColor = Color.white;
			public MinMaxCurve gravityModifier = 0f;
			public ParticleSystemSimulationSpace simulationSpace;
			public Transform customSimulationSpace;
			public float simulationSpeed = 1f;
			public bool useUnscaledTime;
			public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
			public bool playOnAwake = true;
			public int maxParticles = 1000;
			public ParticleSystemStopBehavior stopAction;
		}

		internal sealed class EmissionData
		{
			public bool enabled = true;
			public MinMaxCurve rateOverTime = 10f;
			public MinMaxCurve rateOverDistance = 0f;
			public List<Burst> bursts = new List<Burst>();
		}

		internal sealed class ShapeData
		{
			public bool enabled = true;
			public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
			public float radius = 1f;
			public float radiusThickness = 1f;
			public float angle = 25f;
			public float arc = 360f;
			public float length = 5f;
			public Vector3 position;
			public Vector3 rotation;
			public Vector3 scale = Vector3.one;
			public Sprite sprite;
			public SpriteRenderer spriteRenderer;
			public bool alignToDirection;
			public float randomDirectionAmount;
		}

		internal sealed class VelocityData
		{
			public bool enabled;
			public MinMaxCurve x = 0f;
			public MinMaxCurve y = 0f;
			public MinMaxCurve z = 0f;
			public MinMaxCurve speedModifier = 1f;
			public ParticleSystemSimulationSpace space;
		}

		internal sealed class ColorData
		{
			public bool enabled;
			public MinMaxGradient color = Color.white;
		}

		internal sealed class SizeData
		{
			public bool enabled;
			public MinMaxCurve size = 1f;
		}

		internal sealed class RotationData
		{
			public bool enabled;
			public MinMaxCurve z = 0f;
		}

		internal sealed class TriggerData
		{
			public bool enabled;
			public List<Component> colliders = new List<Component>();
			public ParticleSystemOverlapAction inside = ParticleSystemOverlapAction.Kill;
			public ParticleSystemOverlapAction outside = ParticleSystemOverlapAction.Ignore;
			public ParticleSystemOverlapAction enter = ParticleSystemOverlapAction.Ignore;
			public ParticleSystemOverlapAction exit = ParticleSystemOverlapAction.Ignore;
			public float radiusScale = 1f;
		}

		internal sealed class TextureSheetData
		{
			public bool enabled;
			public int numTilesX = 1;
			public int numTilesY = 1;
			public List<Sprite> sprites = new List<Sprite>();
		}

		enum PlayState { Stopped, Playing, Paused }

		MainData m_Main = new MainData();
		EmissionData m_Emission = new EmissionData();
		ShapeData m_Shape = new ShapeData();
		VelocityData m_Velocity = new VelocityData();
		ColorData m_Color = new ColorData();
		SizeData m_Size = new SizeData();
		RotationData m_Rotation = new RotationData();
		TriggerData m_Trigger = new TriggerData();
		TextureSheetData m_TextureSheet = new TextureSheetData();
		List<Particle> m_Particles = new List<Particle>();
		List<Particle> m_TriggerParticles = new List<Particle>();
		PlayState m_State;
		float m_Time;
		uint m_RandomSeed;

		// ---------------------------------------------------------------- modules (handles onto the settings)

		public struct MainModule
		{
			internal MainData d;
			internal MainModule(MainData d) { this.d = d; }

			public float duration { get { return d.duration; } set { d.duration = value; } }
			public bool loop { get { return d.loop; } set { d.loop = value; } }
			public bool prewarm { get { return d.prewarm; } set { d.prewarm = value; } }
			public MinMaxCurve startDelay { get { return d.startDelay; } set { d.startDelay = value; } }
			public float startDelayMultiplier { get { return d.startDelay.constant; } set { d.startDelay.constant = value; } }
			public MinMaxCurve startLifetime { get { return d.startLifetime; } set { d.startLifetime = value; } }
			public float startLifetimeMultiplier { get { return d.startLifetime.constant; } set { d.startLifetime.constant = value; } }
			public MinMaxCurve startSpeed { get { return d.startSpeed; } set { d.startSpeed = value; } }
			public float startSpeedMultiplier { get { return d.startSpeed.constant; } set { d.startSpeed.constant = value; } }
			public bool startSize3D { get { return d.startSize3D; } set { d.startSize3D = value; } }
			public MinMaxCurve startSize { get { return d.startSize; } set { d.startSize = value; } }
			public float startSizeMultiplier { get { return d.startSize.constant; } set { d.startSize.constant = value; } }
			public MinMaxCurve startSizeX { get { return d.startSizeX; } set { d.startSizeX = value; } }
			public MinMaxCurve startSizeY { get { return d.startSizeY; } set { d.startSizeY = value; } }
			public MinMaxCurve startSizeZ { get { return d.startSizeZ; } set { d.startSizeZ = value; } }
			public bool startRotation3D { get { return d.startRotation3D; } set { d.startRotation3D = value; } }
			public MinMaxCurve startRotation { get { return d.startRotationZ; } set { d.startRotationZ = value; } }
			public float startRotationMultiplier { get { return d.startRotationZ.constant; } set { d.startRotationZ.constant = value; } }
			public MinMaxCurve startRotationX { get { return d.startRotationX; } set { d.startRotationX = value; } }
			public MinMaxCurve startRotationY { get { return d.startRotationY; } set { d.startRotationY = value; } }
			public MinMaxCurve startRotationZ { get { return d.startRotationZ; } set { d.startRotationZ = value; } }
			public MinMaxGradient startColor { get { return d.startColor; } set { d.startColor = value; } }
			public MinMaxCurve gravityModifier { get { return d.gravityModifier; } set { d.gravityModifier = value; } }
			public float gravityModifierMultiplier { get { return d.gravityModifier.constant; } set { d.gravityModifier.constant = value; } }
			public ParticleSystemSimulationSpace simulationSpace { get { return d.simulationSpace; } set { d.simulationSpace = value; } }
			public Transform customSimulationSpace { get { return d.customSimulationSpace; } set { d.customSimulationSpace = value; } }
			public float simulationSpeed { get { return d.simulationSpeed; } set { d.simulationSpeed = value; } }
			public bool useUnscaledTime { get { return d.useUnscaledTime; } set { d.useUnscaledTime = value; } }
			public ParticleSystemScalingMode scalingMode { get { return d.scalingMode; } set { d.scalingMode = value; } }
			public bool playOnAwake { get { return d.playOnAwake; } set { d.playOnAwake = value; } }
			public int maxParticles { get { return d.maxParticles; } set { d.maxParticles = value; } }
			public ParticleSystemStopBehavior stopAction { get { return d.stopAction; } set { d.stopAction = value; } }
		}

		public struct EmissionModule
		{
			internal EmissionData d;
			internal EmissionModule(EmissionData d) { this.d = d; }

			public bool enabled { get { return d.enabled; } set { d.enabled = value; } }
			public MinMaxCurve rateOverTime { get { return d.rateOverTime; } set { d.rateOverTime = value; } }
			public float rateOverTimeMultiplier { get { return d.rateOverTime.constant; } set { d.rateOverTime.constant = value; } }
			public MinMaxCurve rateOverDistance { get { return d.rateOverDistance; } set { d.rateOverDistance = value; } }
			public float rateOverDistanceMultiplier { get { return d.rateOverDistance.constant; } set { d.rateOverDistance.constant = value; } }
			public int burstCount
			{
				get { return d.bursts.Count; }
				set
				{
					while (d.bursts.Count < value) d.bursts.Add(new Burst(0f, 30));
					if (value >= 0 && d.bursts.Count > value) d.bursts.RemoveRange(value, d.bursts.Count - value);
				}
			}

			public void SetBursts(Burst[] bursts) { SetBursts(bursts, bursts == null ? 0 : bursts.Length); }
			public void SetBursts(Burst[] bursts, int size)
			{
				d.bursts.Clear();
				for (int i = 0; i < size && bursts != null && i < bursts.Length; i++) d.bursts.Add(bursts[i]);
			}
			public int GetBursts(Burst[] bursts)
			{
				int n = Math.Min(bursts.Length, d.bursts.Count);
				for (int i = 0; i < n; i++) bursts[i] = d.bursts[i];
				return n;
			}
			public void SetBurst(int index, Burst burst)
			{
				if (index < 0) throw new IndexOutOfRangeException("index");
				if (index >= d.bursts.Count) burstCount = index + 1;
				d.bursts[index] = burst;
			}
			public Burst GetBurst(int index) { return d.bursts[index]; }
		}

		public struct ShapeModule
		{
			internal ShapeData d;
			internal ShapeModule(ShapeData d) { this.d = d; }

			public bool enabled { get { return d.enabled; } set { d.enabled = value; } }
			public ParticleSystemShapeType shapeType { get { return d.shapeType; } set { d.shapeType = value; } }
			public float radius { get { return d.radius; } set { d.radius = value; } }
			public float radiusThickness { get { return d.radiusThickness; } set { d.radiusThickness = value; } }
			public float angle { get { return d.angle; } set { d.angle = value; } }
			public float arc { get { return d.arc; } set { d.arc = value; } }
			public float length { get { return d.length; } set { d.length = value; } }
			public Vector3 position { get { return d.position; } set { d.position = value; } }
			public Vector3 rotation { get { return d.rotation; } set { d.rotation = value; } }
			public Vector3 scale { get { return d.scale; } set { d.scale = value; } }
			public Sprite sprite { get { return d.sprite; } set { d.sprite = value; } }
			public SpriteRenderer spriteRenderer { get { return d.spriteRenderer; } set { d.spriteRenderer = value; } }
			public bool alignToDirection { get { return d.alignToDirection; } set { d.alignToDirection = value; } }
			public float randomDirectionAmount { get { return d.randomDirectionAmount; } set { d.randomDirectionAmount = value; } }
		}

		public struct VelocityOverLifetimeModule
		{
			internal VelocityData d;
			internal VelocityOverLifetimeModule(VelocityData d) { this.d = d; }

			public bool enabled { get { return d.enabled; } set { d.enabled = value; } }
			public MinMaxCurve x { get { return d.x; } set { d.x = value; } }
			public MinMaxCurve y { get { return d.y; } set { d.y = value; } }
			public MinMaxCurve z { get { return d.z; } set { d.z = value; } }
			public float xMultiplier { get { return d.x.constant; } set { d.x.constant = value; } }
			public float yMultiplier { get { return d.y.constant; } set { d.y.constant = value; } }
			public float zMultiplier { get { return d.z.constant; } set { d.z.constant = value; } }
			public MinMaxCurve speedModifier { get { return d.speedModifier; } set { d.speedModifier = value; } }
			public ParticleSystemSimulationSpace space { get { return d.space; } set { d.space = value; } }
		}

		public struct ColorOverLifetimeModule
		{
			internal ColorData d;
			internal ColorOverLifetimeModule(ColorData d) { this.d = d; }

			public bool enabled { get { return d.enabled; } set { d.enabled = value; } }
			public MinMaxGradient color { get { return d.color; } set { d.color = value; } }
		}

		public struct SizeOverLifetimeModule
		{
			internal SizeData d;
			internal SizeOverLifetimeModule(SizeData d) { this.d = d; }

			public bool enabled { get { return d.enabled; } set { d.enabled = value; } }
			public MinMaxCurve size { get { return d.size; } set { d.size = value; } }
			public float sizeMultiplier { get { return d.size.constant; } set { d.size.constant = value; } }
		}

		public struct RotationOverLifetimeModule
		{
			internal RotationData d;
			internal RotationOverLifetimeModule(RotationData d) { this.d = d; }

			public bool enabled { get { return d.enabled; } set { d.enabled = value; } }
			public MinMaxCurve z { get { return d.z; } set { d.z = value; } }
			public float zMultiplier { get { return d.z.constant; } set { d.z.constant = value; } }
		}

		public struct TriggerModule
		{
			internal TriggerData d;
			internal TriggerModule(TriggerData d) { this.d = d; }

			public bool enabled { get { return d.enabled; } set { d.enabled = value; } }
			public ParticleSystemOverlapAction inside { get { return d.inside; } set { d.inside = value; } }
			public ParticleSystemOverlapAction outside { get { return d.outside; } set { d.outside = value; } }
			public ParticleSystemOverlapAction enter { get { return d.enter; } set { d.enter = value; } }
			public ParticleSystemOverlapAction exit { get { return d.exit; } set { d.exit = value; } }
			public float radiusScale { get { return d.radiusScale; } set { d.radiusScale = value; } }
			public int maxColliderCount { get { return d.colliders.Count; } }

			public void SetCollider(int index, Component collider)
			{
				while (d.colliders.Count <= index) d.colliders.Add(null);
				d.colliders[index] = collider;
			}
			public Component GetCollider(int index) { return index >= 0 && index < d.colliders.Count ? d.colliders[index] : null; }
		}

		public struct TextureSheetAnimationModule
		{
			internal TextureSheetData d;
			internal TextureSheetAnimationModule(TextureSheetData d) { this.d = d; }

			public bool enabled { get { return d.enabled; } set { d.enabled = value; } }
			public int numTilesX { get { return d.numTilesX; } set { d.numTilesX = value; } }
			public int numTilesY { get { return d.numTilesY; } set { d.numTilesY = value; } }
			public int spriteCount { get { return d.sprites.Count; } }
			public void AddSprite(Sprite sprite) { d.sprites.Add(sprite); }
			public void SetSprite(int index, Sprite sprite) { d.sprites[index] = sprite; }
			public Sprite GetSprite(int index) { return d.sprites[index]; }
			public void RemoveSprite(int index) { d.sprites.RemoveAt(index); }
		}

		public MainModule main { get { return new MainModule(m_Main); } }
		public EmissionModule emission { get { return new EmissionModule(m_Emission); } }
		public ShapeModule shape { get { return new ShapeModule(m_Shape); } }
		public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(m_Velocity); } }
		public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(m_Color); } }
		public SizeOverLifetimeModule sizeOverLifetime { get { return new SizeOverLifetimeModule(m_Size); } }
		public RotationOverLifetimeModule rotationOverLifetime { get { return new RotationOverLifetimeModule(m_Rotation); } }
		public TriggerModule trigger { get { return new TriggerModule(m_Trigger); } }
		public TextureSheetAnimationModule textureSheetAnimation { get { return new TextureSheetAnimationModule(m_TextureSheet); } }

		// ---------------------------------------------------------------- play state

		public bool isPlaying { get { return m_State == PlayState.Playing; } }
		public bool isPaused { get { return m_State == PlayState.Paused; } }
		public bool isStopped { get { return m_State == PlayState.Stopped; } }
		public bool isEmitting { get { return m_State == PlayState.Playing && m_Emission.enabled; } }
		public int particleCount { get { return m_Particles.Count; } }
		public float time { get { return m_Time; } set { m_Time = value; } }
		public uint randomSeed { get { return m_RandomSeed; } set { m_RandomSeed = value; } }
		public bool useAutoRandomSeed { get; set; } = true;

		// The engine's older shortcut to main.startColor (still used by the game).
		public Color startColor
		{
			get { return m_Main.startColor.color; }
			set { m_Main.startColor = value; }
		}

		// A system set to play on awake starts when its GameObject becomes active.
		internal override void OnBecameActiveInHierarchy()
		{
			if (m_Main.playOnAwake && m_State == PlayState.Stopped) m_State = PlayState.Playing;
		}

		internal override void OnBecameInactiveInHierarchy()
		{
			m_State = PlayState.Stopped;
			m_Particles.Clear();
			m_Time = 0f;
		}

		List<ParticleSystem> Targets(bool withChildren)
		{
			List<ParticleSystem> list = new List<ParticleSystem>();
			if (withChildren && gameObject != null) list.AddRange(gameObject.GetComponentsInChildren<ParticleSystem>(true));
			else list.Add(this);
			return list;
		}

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Targets(withChildren))
			{
				if (ps.m_State == PlayState.Stopped) ps.m_Time = 0f;
				ps.m_State = PlayState.Playing;
			}
		}

		public void Pause() { Pause(true); }
		public void Pause(bool withChildren)
		{
			foreach (ParticleSystem ps in Targets(withChildren))
				if (ps.m_State == PlayState.Playing) ps.m_State = PlayState.Paused;
		}

		public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
		public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
		// With no simulation the emitted particles have no lifetime to run out, so they go at once.
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			foreach (ParticleSystem ps in Targets(withChildren))
			{
				ps.m_State = PlayState.Stopped;
				ps.m_Particles.Clear();
				ps.m_Time = 0f;
			}
		}

		public void Clear() { Clear(true); }
		public void Clear(bool withChildren)
		{
			foreach (ParticleSystem ps in Targets(withChildren)) ps.m_Particles.Clear();
		}

		public bool IsAlive() { return IsAlive(true); }
		public bool IsAlive(bool withChildren)
		{
			foreach (ParticleSystem ps in Targets(withChildren))
				if (ps.m_State != PlayState.Stopped || ps.m_Particles.Count > 0) return true;
			return false;
		}

		public void Simulate(float t) { Simulate(t, true, true, true); }
		public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true, true); }
		public void Simulate(float t, bool withChildren, bool restart) { Simulate(t, withChildren, restart, true); }
		// Moves the playback time and leaves the system paused, as the engine does.
		public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
		{
			foreach (ParticleSystem ps in Targets(withChildren))
			{
				ps.m_Time = restart ? t : ps.m_Time + t;
				ps.m_State = PlayState.Paused;
			}
		}

		public void Emit(int count)
		{
			Vector3 origin = transform != null ? transform.position : Vector3.zero;
			for (int i = 0; i < count && m_Particles.Count < m_Main.maxParticles; i++)
			{
				Particle p = new Particle();
				p.position = m_Main.simulationSpace == ParticleSystemSimulationSpace.World ? origin : Vector3.zero;
				p.startLifetime = m_Main.startLifetime.Evaluate(0f);
				p.remainingLifetime = p.startLifetime;
				p.startSize = m_Main.startSize.Evaluate(0f);
				p.startColor = m_Main.startColor.Evaluate(0f);
				m_Particles.Add(p);
			}
		}

		public int GetParticles(Particle[] particles) { return GetParticles(particles, particles.Length); }
		public int GetParticles(Particle[] particles, int size)
		{
			int n = Math.Min(Math.Min(size, particles.Length), m_Particles.Count);
			for (int i = 0; i < n; i++) particles[i] = m_Particles[i];
			return n;
		}

		public void SetParticles(Particle[] particles) { SetParticles(particles, particles.Length); }
		public void SetParticles(Particle[] particles, int size)
		{
			m_Particles.Clear();
			for (int i = 0; i < size && i < particles.Length; i++)
				if (particles[i].remainingLifetime > 0f) m_Particles.Add(particles[i]);
		}

		// Trigger events need the simulation; no particle is ever inside, outside, entering or leaving.
		public int GetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles)
		{
			if (particles == null) throw new ArgumentNullException("particles");
			particles.Clear();
			return 0;
		}

		public void SetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles) { }
	}
}
