// Stand-in for Unity's ParticleSystem and its renderer. No particle is simulated or drawn, but a system's timeline is
// kept on the frame loop: Play starts it (after its start delay), a non-looping system emits for its duration and its
// last particles live on for their start lifetime, Stop ends emitting (StopEmittingAndClear at once); when a system
// has stopped, its stop action runs (Callback sends OnParticleSystemStopped to the object's scripts, Disable
// deactivates the object, Destroy destroys it). Play, Stop, Pause and Clear reach the child systems unless told not to.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }
	public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
	public enum ParticleSystemSimulationSpace { Local, World, Custom }
	public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
	public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
	public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }


	public sealed class ParticleSystem : Component
	{
		[Serializable]
		public struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode { get; set; }
			public float constant { get { return constantMax; } set { constantMax = value; } }
			public float constantMin { get; set; }
			public float constantMax { get; set; }
			public float curveMultiplier { get; set; }
			public MinMaxCurve(float constant) : this() { constantMax = constant; constantMin = constant; }
			public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
			/// <summary>
			/// Time is ignored in this stub, and Curve and TwoCurves modes return constantMax. In
			/// Unity, curve modes evaluate the curve at the given time, scaled by curveMultiplier.
			/// </summary>
			public float Evaluate(float time) { return mode == ParticleSystemCurveMode.TwoConstants ? (constantMin + constantMax) * 0.5f : constantMax; }
			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		[Serializable]
		public struct MinMaxGradient
		{
			public ParticleSystemGradientMode mode { get; set; }
			public Color color { get { return colorMax; } set { colorMax = value; } }
			public Color colorMin { get; set; }
			public Color colorMax { get; set; }
			public MinMaxGradient(Color color) : this() { colorMax = color; colorMin = color; }
			public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
		}

		/// <summary>The main settings; a view on the system, so setting through a copy changes the system.</summary>
		public struct MainModule
		{
			readonly ParticleSystem m_ps;
			internal MainModule(ParticleSystem ps) { m_ps = ps; }
			public float duration { get { return m_ps.m_duration; } set { m_ps.m_duration = value; } }
			public bool loop { get { return m_ps.m_loop; } set { m_ps.m_loop = value; } }
			/// <summary>
			/// A new MainModule is made on each read of main, so a value set here is lost with that
			/// copy. In Unity, setting it through any copy changes the system.
			/// </summary>
			public bool prewarm { get; set; }
			public bool playOnAwake { get { return m_ps.m_playOnAwake; } set { m_ps.m_playOnAwake = value; } }
			public ParticleSystemStopAction stopAction { get { return m_ps.m_stopAction; } set { m_ps.m_stopAction = value; } }
			public MinMaxCurve startDelay { get { return m_ps.m_startDelay; } set { m_ps.m_startDelay = value; } }
			public MinMaxCurve startLifetime { get { return m_ps.m_startLifetime; } set { m_ps.m_startLifetime = value; } }
			public MinMaxCurve startSpeed { get { return m_ps.m_startSpeed; } set { m_ps.m_startSpeed = value; } }
			public MinMaxCurve startSize { get { return m_ps.m_startSize; } set { m_ps.m_startSize = value; } }
			public MinMaxCurve startRotation { get { return m_ps.m_startRotation; } set { m_ps.m_startRotation = value; } }
			public MinMaxGradient startColor { get { return m_ps.m_startColor; } set { m_ps.m_startColor = value; } }
			public MinMaxCurve gravityModifier { get { return m_ps.m_gravity; } set { m_ps.m_gravity = value; } }
			public float simulationSpeed { get { return m_ps.m_simulationSpeed; } set { m_ps.m_simulationSpeed = value; } }
			public bool useUnscaledTime { get { return m_ps.m_unscaledTime; } set { m_ps.m_unscaledTime = value; } }
			public int maxParticles { get { return m_ps.m_maxParticles; } set { m_ps.m_maxParticles = value; } }
			public ParticleSystemSimulationSpace simulationSpace { get { return m_ps.m_simulationSpace; } set { m_ps.m_simulationSpace = value; } }
			public ParticleSystemScalingMode scalingMode { get { return m_ps.m_scalingMode; } set { m_ps.m_scalingMode = value; } }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_ps;
			internal EmissionModule(ParticleSystem ps) { m_ps = ps; }
			public bool enabled { get { return m_ps.m_emissionEnabled; } set { m_ps.m_emissionEnabled = value; } }
			public MinMaxCurve rateOverTime { get { return m_ps.m_rateOverTime; } set { m_ps.m_rateOverTime = value; } }
			/// <summary>
			/// As with prewarm, a new EmissionModule is made on each read, so this value does not
			/// survive past the copy it was set on.
			/// </summary>
			public MinMaxCurve rateOverDistance { get; set; }
		}

		enum State { Stopped, Delayed, Playing, Stopping, Paused }

		[SerializeField] internal float m_duration = 5f;
		[SerializeField] internal bool m_loop = true, m_playOnAwake = true, m_emissionEnabled = true, m_unscaledTime;
		[SerializeField] internal ParticleSystemStopAction m_stopAction;
		[SerializeField] internal MinMaxCurve m_startDelay, m_startLifetime = 5f, m_startSpeed = 5f, m_startSize = 1f, m_startRotation, m_gravity, m_rateOverTime = 10f;
		[SerializeField] internal MinMaxGradient m_startColor = Color.white;
		[SerializeField] internal float m_simulationSpeed = 1f;
		[SerializeField] internal int m_maxParticles = 1000;
		[SerializeField] internal ParticleSystemSimulationSpace m_simulationSpace;
		[SerializeField] internal ParticleSystemScalingMode m_scalingMode = ParticleSystemScalingMode.Local;
		[NonSerialized] State m_state, m_pausedFrom;
		[NonSerialized] float m_time, m_end;

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public bool isPlaying { get { return m_state == State.Playing || m_state == State.Delayed; } }
		public bool isEmitting { get { return m_state == State.Playing && m_emissionEnabled && (m_loop || m_time < m_duration); } }
		public bool isStopped { get { return m_state == State.Stopped; } }
		public bool isPaused { get { return m_state == State.Paused; } }
		/// <summary>Seconds played in the current loop.</summary>
		public float time { get { return m_loop && m_duration > 0 ? m_time % m_duration : Math.Min(m_time, m_duration); } set { m_time = Math.Max(0f, value); } }
		/// <summary>
		/// This count is 1 while the system is in any state other than Stopped, and 0 when it is
		/// stopped. It is not a real particle count.
		/// </summary>
		public int particleCount { get { return IsAlive(false) ? 1 : 0; } }
		public float totalTime { get { return m_time; } }

		IEnumerable<ParticleSystem> Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }

		public void Play() { Play(true); }
		public void Play(bool withChildren) { foreach (var ps in Systems(withChildren)) ps.PlaySelf(); }
		public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
		public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { foreach (var ps in Systems(withChildren)) ps.StopSelf(stopBehavior); }
		public void Pause() { Pause(true); }
		public void Pause(bool withChildren) { foreach (var ps in Systems(withChildren)) if (ps.m_state != State.Stopped && ps.m_state != State.Paused) { ps.m_pausedFrom = ps.m_state; ps.m_state = State.Paused; } }
		public void Clear() { Clear(true); }
		public void Clear(bool withChildren) { foreach (var ps in Systems(withChildren)) if (ps.m_state == State.Stopping) ps.Finish(); }
		public bool IsAlive() { return IsAlive(true); }
		public bool IsAlive(bool withChildren) { return Systems(withChildren).Any(ps => ps.m_state != State.Stopped); }
		/// <summary>
		/// No particles exist in this stub, so this does nothing and leaves the timeline as it is.
		/// </summary>
		public void Emit(int count) { }
		public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
		{
			// fixedTimeStep is ignored here, and the system keeps its state after the jump. In
			// Unity, Simulate leaves the system paused.
			foreach (var ps in Systems(withChildren)) { if (restart) ps.m_time = 0; ps.Advance(t); }
		}

		void PlaySelf()
		{
			if (m_state == State.Paused) { m_state = m_pausedFrom; return; }
			if (m_state == State.Playing || m_state == State.Delayed) return;
			m_time = -Math.Max(0f, m_startDelay.Evaluate(0f));
			m_state = m_time < 0 ? State.Delayed : State.Playing;
			ParticleSystemDriver.Add(this);
		}

		void StopSelf(ParticleSystemStopBehavior behavior)
		{
			if (m_state == State.Stopped) return;
			if (behavior == ParticleSystemStopBehavior.StopEmittingAndClear || m_state == State.Delayed) { Finish(); return; }
			if (m_state == State.Stopping) return;
			m_state = State.Stopping;
			m_end = Math.Max(0f, m_time) + m_startLifetime.Evaluate(1f);
		}

		/// <summary>One frame of the system's timeline.</summary>
		internal void Advance(float deltaTime)
		{
			if (m_state == State.Stopped || m_state == State.Paused) return;
			m_time += deltaTime * m_simulationSpeed;
			if (m_state == State.Delayed && m_time >= 0) m_state = State.Playing;
			if (m_state == State.Playing && !m_loop && m_time >= m_duration) { m_state = State.Stopping; m_end = m_duration + m_startLifetime.Evaluate(1f); }
			if (m_state == State.Stopping && m_time >= m_end) Finish();
		}
		internal bool UnscaledTime { get { return m_unscaledTime; } }
		internal bool Running { get { return m_state != State.Stopped; } }

		void Finish()
		{
			m_state = State.Stopped;
			m_time = 0;
			if (!this || !gameObject) return;
			switch (m_stopAction)
			{
				case ParticleSystemStopAction.Callback: gameObject.SendMessage("OnParticleSystemStopped", SendMessageOptions.DontRequireReceiver); break;
				case ParticleSystemStopAction.Disable: gameObject.SetActive(false); break;
				case ParticleSystemStopAction.Destroy: Destroy(gameObject); break;
			}
		}
	}

	/// <summary>The hidden object that moves the playing particle systems along each frame.</summary>
	internal sealed class ParticleSystemDriver : MonoBehaviour
	{
		static ParticleSystemDriver s_driver;
		static readonly List<ParticleSystem> s_systems = new List<ParticleSystem>();

		internal static void Add(ParticleSystem ps)
		{
			if (!s_driver)
			{
				s_systems.Clear();
				var go = new GameObject("[ParticleSystems]");
				DontDestroyOnLoad(go);
				s_driver = go.AddComponent<ParticleSystemDriver>();
			}
			if (!s_systems.Contains(ps)) s_systems.Add(ps);
		}

		private void Update()
		{
			foreach (var ps in s_systems.ToArray())
			{
				if (!ps || !ps.gameObject.activeInHierarchy) continue;
				ps.Advance(ps.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
			}
			s_systems.RemoveAll(ps => !ps || !ps.Running);
		}
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
	}
}
