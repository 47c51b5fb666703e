// Stand-in for the Spine runtime's AnimationState and TrackEntry (namespace Spine): animations played on numbered tracks.
// Update(delta) (called each frame by SkeletonAnimation) advances every current entry; an entry completes when its
// track time reaches the animation's duration (again after every loop), and ends when it leaves its track: replaced,
// cleared, followed by a queued entry, or (an empty animation) past its TrackEnd. Events are raised on the entry, then on
// the state. No mixing between animations, no skeleton pose.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class TrackEntry
	{
		internal bool m_applied;

		internal TrackEntry(int trackIndex, Animation animation, bool loop)
		{
			TrackIndex = trackIndex;
			Animation = animation;
			Loop = loop;
			AnimationStart = 0f;
			AnimationEnd = animation.Duration;
		}

		public int TrackIndex { get; }
		public Animation Animation { get; }
		public bool Loop { get; set; }
		/// <summary>While current: seconds before the track time starts to advance. While queued: the previous entry's track time at which this one takes over.</summary>
		public float Delay { get; set; }
		/// <summary>Seconds this entry has played (scaled by TimeScale).</summary>
		public float TrackTime { get; set; }
		/// <summary>Track time at which the entry leaves its track when nothing is queued after it.</summary>
		public float TrackEnd { get; set; } = float.MaxValue;
		public float AnimationStart { get; set; }
		public float AnimationEnd { get; set; }
		public float TimeScale { get; set; } = 1f;
		public float MixDuration { get; set; }
		/// <summary>The entry queued to play after this one, or null.</summary>
		public TrackEntry Next { get; internal set; }
		/// <summary>True once the track time has reached the animation's length (for a loop: after its first play).</summary>
		public bool IsComplete { get { return TrackTime >= AnimationEnd - AnimationStart; } }

		public event AnimationState.TrackEntryDelegate Start, End, Complete;

		internal void OnStart() { Start?.Invoke(this); }
		internal void OnEnd() { End?.Invoke(this); }
		internal void OnComplete() { Complete?.Invoke(this); }

		public override string ToString() { return Animation == null ? "<none>" : Animation.Name; }
	}

	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);
		public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Spine.Event e);

		static readonly Animation s_emptyAnimation = new Animation("<empty>", 0f);

		readonly List<TrackEntry> m_tracks = new List<TrackEntry>();

		public AnimationState(SkeletonData data)
		{
			if (data == null) throw new ArgumentNullException(nameof(data), "data cannot be null.");
			Data = data;
		}

		public SkeletonData Data { get; }
		public float TimeScale { get; set; } = 1f;
		/// <summary>The current entry of each track by index (null for an empty track).</summary>
		public List<TrackEntry> Tracks { get { return m_tracks; } }

		public event TrackEntryDelegate Start, End, Complete;
		/// <summary>Keyed animation events; the stand-in's animations have none, so this is never raised.</summary>
		public event TrackEntryEventDelegate Event;

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex >= 0 && trackIndex < m_tracks.Count ? m_tracks[trackIndex] : null;
		}

		/// <summary>Plays the animation on the track now, ending the current entry and dropping what was queued there.</summary>
		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			if (animationName == null) throw new ArgumentNullException(nameof(animationName), "animationName cannot be null.");
			return SetAnimation(trackIndex, Data.GetOrAddAnimation(animationName), loop);
		}

		/// <summary>
		/// Queues the animation after the last entry of the track. A delay above 0 counts from the start of that entry;
		/// 0 or less counts from its end (the end of its current play, for a loop). On an empty track it plays now.
		/// </summary>
		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			if (animationName == null) throw new ArgumentNullException(nameof(animationName), "animationName cannot be null.");
			return AddAnimation(trackIndex, Data.GetOrAddAnimation(animationName), loop, delay);
		}

		/// <summary>Replaces each track's entry with an empty animation, which leaves the track after mixDuration seconds.</summary>
		public void SetEmptyAnimations(float mixDuration)
		{
			for (int i = 0; i < m_tracks.Count; i++)
				if (m_tracks[i] != null)
				{
					var entry = SetAnimation(i, s_emptyAnimation, false);
					entry.MixDuration = mixDuration;
					entry.TrackEnd = mixDuration;
				}
		}

		/// <summary>Empties every track; their entries end.</summary>
		public void ClearTracks()
		{
			for (int i = 0; i < m_tracks.Count; i++)
			{
				var entry = m_tracks[i];
				if (entry == null) continue;
				m_tracks[i] = null;
				entry.Next = null;
				RaiseEnd(entry);
			}
		}

		/// <summary>Advances every track by delta seconds (scaled by TimeScale and each entry's TimeScale).</summary>
		public void Update(float delta)
		{
			delta *= TimeScale;
			for (int i = 0; i < m_tracks.Count; i++)
			{
				var entry = m_tracks[i];
				if (entry == null) continue;
				float d = delta * entry.TimeScale;
				if (entry.Delay > 0f)
				{
					entry.Delay -= d;
					if (entry.Delay > 0f) continue;
					d = -entry.Delay;
					entry.Delay = 0f;
				}

				float before = entry.m_applied ? entry.TrackTime : -1f;
				entry.m_applied = true;
				entry.TrackTime += d;
				float duration = entry.AnimationEnd - entry.AnimationStart;
				bool complete;
				if (entry.Loop)
					complete = duration <= 0f || Math.Floor(entry.TrackTime / duration) > Math.Floor(Math.Max(before, 0f) / duration);
				else
					complete = entry.TrackTime >= duration && before < duration;
				if (complete) RaiseComplete(entry);
				if (GetCurrent(i) != entry) continue; // a handler has changed the track

				var next = entry.Next;
				if (next != null)
				{
					if (entry.TrackTime < next.Delay) continue;
					float carry = entry.TrackTime - next.Delay;
					entry.Next = null;
					next.Delay = 0f;
					next.TrackTime = carry * next.TimeScale / (entry.TimeScale == 0f ? 1f : entry.TimeScale);
					m_tracks[i] = next;
					RaiseEnd(entry);
					if (GetCurrent(i) == next) RaiseStart(next);
				}
				else if (entry.TrackTime >= entry.TrackEnd)
				{
					m_tracks[i] = null;
					RaiseEnd(entry);
				}
			}
		}

		TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
		{
			if (trackIndex < 0) throw new ArgumentOutOfRangeException(nameof(trackIndex), "trackIndex must be >= 0.");
			var entry = new TrackEntry(trackIndex, animation, loop);
			var current = GetCurrent(trackIndex);
			while (m_tracks.Count <= trackIndex) m_tracks.Add(null);
			m_tracks[trackIndex] = entry;
			if (current != null)
			{
				current.Next = null;
				RaiseEnd(current);
			}
			if (GetCurrent(trackIndex) == entry) RaiseStart(entry);
			return entry;
		}

		TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
		{
			if (trackIndex < 0) throw new ArgumentOutOfRangeException(nameof(trackIndex), "trackIndex must be >= 0.");
			var last = GetCurrent(trackIndex);
			if (last == null)
			{
				var first = SetAnimation(trackIndex, animation, loop);
				if (delay > 0f) first.Delay = delay;
				return first;
			}
			while (last.Next != null) last = last.Next;
			var entry = new TrackEntry(trackIndex, animation, loop);
			if (delay <= 0f)
			{
				float duration = last.AnimationEnd - last.AnimationStart;
				if (duration <= 0f) delay += last.TrackTime;
				else if (last.Loop) delay += duration * (1 + (float)Math.Floor(last.TrackTime / duration));
				else delay += Math.Max(duration, last.TrackTime);
				if (delay < 0f) delay = 0f;
			}
			entry.Delay = delay;
			last.Next = entry;
			return entry;
		}

		void RaiseStart(TrackEntry entry) { entry.OnStart(); Start?.Invoke(entry); }
		void RaiseEnd(TrackEntry entry) { entry.OnEnd(); End?.Invoke(entry); }
		void RaiseComplete(TrackEntry entry) { entry.OnComplete(); Complete?.Invoke(entry); }
	}
}
