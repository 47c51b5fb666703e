// Stand-in for Unity's Playables (UnityEngine.Playables, with the director module's PlayableDirector): a playable is a
// plain node holding its behaviour (a copy of the template it was created from), its inputs, its local time and its
// play state; PlayableDirector holds its time and duration. Nothing evaluates graphs here.
using System;

namespace UnityEngine.Playables
{
	public enum PlayState { Paused, Playing }

	public struct FrameData
	{
		public enum EvaluationType { Evaluate, Playback }

		public float weight { get; internal set; }
		public EvaluationType evaluationType { get; internal set; }
	}

	public struct PlayableGraph
	{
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
	}

	public sealed class PlayableDirector : Behaviour
	{
		public double time { get; set; }
		public double duration { get; set; }
	}
}
