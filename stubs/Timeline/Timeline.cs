// Stand-in for Unity's Timeline package (UnityEngine.Timeline): a track holds its clips, and its playable is its mixer
// with one input per clip (the clip asset's playable); the attributes and flags tracks and clips declare are markers.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class NotKeyableAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class TrackColorAttribute : Attribute
	{
		public readonly Color color;
		public TrackColorAttribute(float r, float g, float b) { color = new Color(r, g, b); }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class TrackClipTypeAttribute : Attribute
	{
		public readonly Type inspectedType;
		public TrackClipTypeAttribute(Type clipClass) { inspectedType = clipClass; }
	}

	[Flags]
	public enum ClipCaps { None = 0, Looping = 1, Blending = 2 }

	public interface ITimelineClipAsset
	{
		ClipCaps clipCaps { get; }
	}

	[Serializable]
	public class TimelineClip
	{
		public double start { get; set; }
		public double duration { get; set; }
		public Object asset { get; set; }
		public string displayName { get; set; }
	}

	public abstract class TrackAsset : PlayableAsset
	{
		[SerializeField] protected List<TimelineClip> m_Clips = new List<TimelineClip>();

		public IEnumerable<TimelineClip> GetClips() { return m_Clips; }

		public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
		{
			return Playable.Create(graph, inputCount, null);
		}

		public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
		{
			var mixer = CreateTrackMixer(graph, go, m_Clips.Count);
			for (int i = 0; i < m_Clips.Count; i++)
				if (m_Clips[i] != null && m_Clips[i].asset is PlayableAsset asset) mixer.SetInput(i, asset.CreatePlayable(graph, go));
			return mixer;
		}
	}
}
