// Stand-in for Unity's Playables (UnityEngine.Playables, with the director module's PlayableDirector): a playable is a
// plain node holding its behaviour (a copy of the template it was created from), its inputs, its local time and its
// play state. PlayableDirector keeps its time on the frame loop: once played it advances (game time, unscaled time, or
// only when evaluated by hand in Manual mode) up to its duration, then holds, loops, or stops (wrap mode None: time
// back to its initial time, stopped fires). Nothing evaluates graphs of tracks here.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
	public enum PlayState { Paused, Playing, Delayed }
	public enum DirectorWrapMode { Hold, Loop, None }
	public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }

	public struct FrameData
	{
		public enum EvaluationType { Evaluate, Playback }

		public float weight { get; internal set; }
		public EvaluationType evaluationType { get; internal set; }
	}

	/// <summary>A director's graph (or an empty one): valid while its director lives; evaluating it moves the director's time.</summary>
	public struct PlayableGraph
	{
		internal PlayableDirector m_director;
		internal PlayableGraph(PlayableDirector director) { m_director = director; }
		public bool IsValid() { return m_director != null; }
		public bool IsPlaying() { return m_director != null && m_director.state == PlayState.Playing; }
		public bool IsDone() { return m_director == null || m_director.state != PlayState.Playing; }
		public void Evaluate() { Evaluate(0f); }
		public void Evaluate(float deltaTime) { if (m_director != null) m_director.Advance(deltaTime); }
		public void Play() { m_director?.Play(); }
		public void Stop() { m_director?.Stop(); }
		public void Destroy() { }
		public int GetPlayableCount() { return 0; }
		public int GetRootPlayableCount() { return 0; }
		public static PlayableGraph Create() { return new PlayableGraph(); }
		public static PlayableGraph Create(string name) { return new PlayableGraph(); }
	}

	internal sealed class PlayableNode
	{
		public PlayableBehaviour behaviour;
		public Playable[] inputs;
		public double time;
		public PlayState state;
	}

	public struct Playable
	{
		internal readonly PlayableNode m_node;
		internal Playable(PlayableNode node) { m_node = node; }

		public static Playable Null { get { return default(Playable); } }

		internal static Playable Create(PlayableGraph graph, int inputCount, PlayableBehaviour behaviour)
		{
			return new Playable(new PlayableNode { behaviour = behaviour, inputs = new Playable[Math.Max(0, inputCount)] });
		}
		internal void SetInput(int inputPort, Playable input) { m_node.inputs[inputPort] = input; }

		public Playable GetInput(int inputPort)
		{
			return m_node != null && inputPort >= 0 && inputPort < m_node.inputs.Length ? m_node.inputs[inputPort] : Null;
		}
		public double GetTime() { return m_node != null ? m_node.time : 0d; }
		public PlayState GetPlayState() { return m_node != null ? m_node.state : PlayState.Paused; }
	}

	public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
	{
		readonly PlayableNode m_node;
		ScriptPlayable(PlayableNode node) { m_node = node; }

		public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
		{
			return new ScriptPlayable<T>(Playable.Create(graph, inputCount, new T()).m_node);
		}
		/// <summary>The playable's behaviour is a copy of the template (its fields copied), as Unity clones it.</summary>
		public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
		{
			return new ScriptPlayable<T>(Playable.Create(graph, inputCount, template != null ? template.Copy() : new T()).m_node);
		}

		public T GetBehaviour() { return m_node != null ? (T)m_node.behaviour : null; }

		public static implicit operator Playable(ScriptPlayable<T> playable) { return new Playable(playable.m_node); }
		public static explicit operator ScriptPlayable<T>(Playable playable)
		{
			if (playable.m_node != null && !(playable.m_node.behaviour is T)) throw new InvalidCastException("Incompatible playable cast to ScriptPlayable<" + typeof(T).Name + ">.");
			return new ScriptPlayable<T>(playable.m_node);
		}
	}

	public abstract class PlayableBehaviour
	{
		internal PlayableBehaviour Copy() { return (PlayableBehaviour)MemberwiseClone(); }

		public virtual void OnGraphStart(Playable playable) { }
		public virtual void OnGraphStop(Playable playable) { }
		public virtual void OnPlayableDestroy(Playable playable) { }
		public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
		public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
		public virtual void PrepareFrame(Playable playable, FrameData info) { }
		public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
	}

	public abstract class PlayableAsset : ScriptableObject
	{
		public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
		/// <summary>How long the asset plays (none unless the asset says).</summary>
		public virtual double duration { get { return 0d; } }
	}

	public sealed class PlayableDirector : Behaviour, IExposedPropertyTable
	{
		[NonSerialized] double? m_duration;
		[NonSerialized] readonly Dictionary<Object, Object> m_bindings = new Dictionary<Object, Object>();
		[NonSerialized] readonly Dictionary<PropertyName, Object> m_references = new Dictionary<PropertyName, Object>();

		public double time { get; set; }
		public double initialTime { get; set; }
		/// <summary>The playable asset's duration, unless one was set.</summary>
		public double duration { get { return m_duration ?? (playableAsset != null ? playableAsset.duration : 0d); } set { m_duration = value; } }
		public PlayableAsset playableAsset { get; set; }
		public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.Hold;
		public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
		public bool playOnAwake { get; set; } = true;
		public PlayState state { get; private set; }
		public PlayableGraph playableGraph { get { return new PlayableGraph(this); } }
		public event Action<PlayableDirector> played, paused, stopped;

		public void Play()
		{
			if (state == PlayState.Playing) return;
			state = PlayState.Playing;
			PlayableDirectorDriver.Add(this);
			played?.Invoke(this);
		}
		public void Play(PlayableAsset asset) { playableAsset = asset; Play(); }
		public void Play(PlayableAsset asset, DirectorWrapMode mode) { extrapolationMode = mode; Play(asset); }
		public void Pause()
		{
			if (state != PlayState.Playing) return;
			state = PlayState.Paused;
			paused?.Invoke(this);
		}
		public void Resume() { Play(); }
		/// <summary>Back to the initial time, not playing; stopped fires.</summary>
		public void Stop()
		{
			bool was = state == PlayState.Playing;
			state = PlayState.Paused;
			time = initialTime;
			if (was) stopped?.Invoke(this);
		}
		/// <summary>Applies the current time (nothing to show here).</summary>
		public void Evaluate() { }
		public void DeferredEvaluate() { }
		public void RebuildGraph() { }

		/// <summary>Moves the time on, then holds, loops or stops at the end as the wrap mode says.</summary>
		internal void Advance(float deltaTime)
		{
			if (state != PlayState.Playing) return;
			time += deltaTime;
			double d = duration;
			if (time < d) return;
			switch (extrapolationMode)
			{
				case DirectorWrapMode.Loop: time = d > 0 ? time % d : 0d; break;
				case DirectorWrapMode.Hold: time = d; break;
				default: Stop(); break;
			}
		}

		public void SetGenericBinding(Object key, Object value) { if (key != null) m_bindings[key] = value; }
		public Object GetGenericBinding(Object key) { return key != null && m_bindings.TryGetValue(key, out var v) ? v : null; }
		public void ClearGenericBinding(Object key) { if (key != null) m_bindings.Remove(key); }
		public void SetReferenceValue(PropertyName id, Object value) { m_references[id] = value; }
		public Object GetReferenceValue(PropertyName id, out bool idValid) { idValid = m_references.TryGetValue(id, out var v); return v; }
		public void ClearReferenceValue(PropertyName id) { m_references.Remove(id); }
	}

	/// <summary>The hidden object that moves the playing directors' time each frame (those not in Manual mode).</summary>
	internal sealed class PlayableDirectorDriver : MonoBehaviour
	{
		static PlayableDirectorDriver s_driver;
		static readonly List<PlayableDirector> s_directors = new List<PlayableDirector>();

		internal static void Add(PlayableDirector director)
		{
			if (!s_driver)
			{
				s_directors.Clear();
				var go = new GameObject("[PlayableDirectors]");
				DontDestroyOnLoad(go);
				s_driver = go.AddComponent<PlayableDirectorDriver>();
			}
			if (!s_directors.Contains(director)) s_directors.Add(director);
		}

		private void Update()
		{
			foreach (var d in s_directors.ToArray())
			{
				if (!d || !d.isActiveAndEnabled || d.timeUpdateMode == DirectorUpdateMode.Manual) continue;
				d.Advance(d.timeUpdateMode == DirectorUpdateMode.GameTime ? Time.deltaTime : Time.unscaledDeltaTime);
			}
			s_directors.RemoveAll(d => !d || d.state != PlayState.Playing);
		}
	}
}
