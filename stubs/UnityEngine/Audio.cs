// Stand-in for Unity's audio module (AudioClip, AudioSource). Sound itself goes nowhere: a source plays its clip for
// the clip's length in frame-loop time (Time.unscaledTime, faster or slower with its pitch), then stops unless it loops.
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; private set; }
		public int frequency { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			var clip = new AudioClip { name = name, frequency = frequency, length = (float)lengthSamples / frequency };
			EngineLoop.Register(clip);
			return clip;
		}
	}

	public sealed class AudioSource : Behaviour
	{
		float m_pitch = 1f;
		[NonSerialized] bool m_playing, m_paused;
		[NonSerialized] float m_position, m_mark;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool mute { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get { return m_pitch; } set { Advance(); m_pitch = value; } }
		public bool isPlaying { get { Advance(); return m_playing && !m_paused; } }
		public float time { get { Advance(); return m_position; } set { Advance(); m_position = value; } }

		public void Play()
		{
			m_playing = clip != null;
			m_paused = false;
			m_position = 0f;
			m_mark = Time.unscaledTime;
		}
		public void Stop() { m_playing = m_paused = false; m_position = 0f; }
		public void Pause() { Advance(); if (m_playing) m_paused = true; }
		public void UnPause() { if (!m_paused) return; m_paused = false; m_mark = Time.unscaledTime; }

		/// <summary>Moves the play position on by the frame-loop time since it was last moved; at the clip's end it wraps or stops.</summary>
		void Advance()
		{
			if (!m_playing || m_paused) return;
			m_position += (Time.unscaledTime - m_mark) * m_pitch;
			m_mark = Time.unscaledTime;
			float length = clip != null ? clip.length : 0f;
			if (m_position < length) return;
			if (loop && length > 0f) m_position %= length;
			else Stop();
		}
	}
}
