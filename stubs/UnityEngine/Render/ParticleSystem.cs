// Stand-in for Unity's particle system: play state, emitted count and module settings are kept; no particles are simulated.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Module structs read and write fields of the owning system, so changes made through main,
	/// emission, shape or velocityOverLifetime stick; play state is worked out from Time.time.
	/// </summary>
	public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
	public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, Edge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14, Rectangle = 18, Sprite = 19 }
	public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

	public class ParticleSystem : Component
	{
		bool m_Playing, m_Paused;
		float m_PlayTime;
		int m_Count;
		float m_Duration = 5f, m_SimulationSpeed = 1f;
		bool m_Loop = true, m_EmissionEnabled = true;
		MinMaxCurve m_StartSize = 1f, m_StartSizeX = 1f, m_StartSizeY = 1f, m_StartSizeZ = 1f, m_Rate = 10f, m_VelX, m_VelY, m_VelZ;
		List<Burst> m_Bursts = new();
		ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
		Vector3 m_ShapeScale = Vector3.one;
		MeshRenderer m_ShapeMeshRenderer;
		SkinnedMeshRenderer m_ShapeSkinnedMeshRenderer;

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		public ShapeModule shape => new ShapeModule(this);
		public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

		/// <summary>
		/// A non-looping system stops playing once its duration has passed in scaled time; Unity
		/// keeps it playing until its last particle dies.
		/// </summary>
		public bool isPlaying => m_Playing && !m_Paused && (m_Loop || (Time.time - m_PlayTime) * m_SimulationSpeed < m_Duration);
		public bool isEmitting => isPlaying && m_EmissionEnabled;
		public int particleCount => m_Count;
		public bool enableEmission { get => m_EmissionEnabled; set => m_EmissionEnabled = value; }

		ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
		public void Play(bool withChildren = true)
		{
			foreach (var p in Systems(withChildren))
			{
				if (!p.m_Playing || !p.isPlaying) p.m_PlayTime = Time.time;
				p.m_Playing = true; p.m_Paused = false;
			}
		}
		public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
		{
			foreach (var p in Systems(withChildren))
			{
				p.m_Playing = p.m_Paused = false;
				if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.m_Count = 0;
			}
		}
		public void Pause(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.m_Paused = p.m_Playing; }
		public void Clear(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.m_Count = 0; }
		/// <summary>
		/// The count only grows by Emit and falls only by Clear or a clearing Stop; particles never
		/// expire here, and there is no max-particles cap.
		/// </summary>
		public void Emit(int count) => m_Count += count;

		public struct MainModule
		{
			readonly ParticleSystem p;
			internal MainModule(ParticleSystem p) { this.p = p; }
			public float duration { get => p.m_Duration; set => p.m_Duration = value; }
			public bool loop { get => p.m_Loop; set => p.m_Loop = value; }
			public float simulationSpeed { get => p.m_SimulationSpeed; set => p.m_SimulationSpeed = value; }
			public MinMaxCurve startSize { get => p.m_StartSize; set => p.m_StartSize = value; }
			public MinMaxCurve startSizeX { get => p.m_StartSizeX; set => p.m_StartSizeX = value; }
			public MinMaxCurve startSizeY { get => p.m_StartSizeY; set => p.m_StartSizeY = value; }
			public MinMaxCurve startSizeZ { get => p.m_StartSizeZ; set => p.m_StartSizeZ = value; }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem p;
			internal EmissionModule(ParticleSystem p) { this.p = p; }
			public bool enabled { get => p.m_EmissionEnabled; set => p.m_EmissionEnabled = value; }
			public MinMaxCurve rateOverTime { get => p.m_Rate; set => p.m_Rate = value; }
			public float rateOverTimeMultiplier { get => p.m_Rate.constant; set => p.m_Rate.constant = value; }
			public int burstCount => p.m_Bursts.Count;
			public Burst GetBurst(int index) => p.m_Bursts[index];
			public void SetBurst(int index, Burst burst)
			{
				while (p.m_Bursts.Count <= index) p.m_Bursts.Add(default);
				p.m_Bursts[index] = burst;
			}
		}

		public struct ShapeModule
		{
			readonly ParticleSystem p;
			internal ShapeModule(ParticleSystem p) { this.p = p; }
			public ParticleSystemShapeType shapeType { get => p.m_ShapeType; set => p.m_ShapeType = value; }
			public Vector3 scale { get => p.m_ShapeScale; set => p.m_ShapeScale = value; }
			public MeshRenderer meshRenderer { get => p.m_ShapeMeshRenderer; set => p.m_ShapeMeshRenderer = value; }
			public SkinnedMeshRenderer skinnedMeshRenderer { get => p.m_ShapeSkinnedMeshRenderer; set => p.m_ShapeSkinnedMeshRenderer = value; }
		}

		public struct VelocityOverLifetimeModule
		{
			readonly ParticleSystem p;
			internal VelocityOverLifetimeModule(ParticleSystem p) { this.p = p; }
			public MinMaxCurve x { get => p.m_VelX; set => p.m_VelX = value; }
			public MinMaxCurve y { get => p.m_VelY; set => p.m_VelY = value; }
			public MinMaxCurve z { get => p.m_VelZ; set => p.m_VelZ = value; }
		}

		public struct Burst
		{
			public float time;
			public MinMaxCurve count;
			public Burst(float time, float count) { this.time = time; this.count = count; }
		}

		public struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode;
			public float constantMin, constantMax, curveMultiplier;
			public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = 0f; constantMax = constant; curveMultiplier = 0f; }
			public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 0f; }
			public float constant { get => constantMax; set => constantMax = value; }
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}
	}
}
