/*
 * Wraps one AudioSource playback, identified by an index, and forwards pause, resume, pitch,
 * volume and seek calls to that source. Volume is exposed relative to the sample's own volume, so
 * 1 means the sample's configured level. Stop and Detach pass the index to AudioManager.Detach and
 * then clear the handle. After that, every property returns a neutral default and every command
 * does nothing.
 */
using System;
using UnityEngine;

namespace AM.AudioSystem
{
    public class AudioHandle
    {
        private AudioSample m_Sample;
        private AudioSource m_Source;
        private bool m_Paused;
        /// <summary>
        /// A negative index marks a handle that was never attached or was already detached.
        /// </summary>
        public bool IsValid { get { return m_Index >= 0; } }
        public bool IsPlaying { get { return (m_Source != null) ? m_Source.isPlaying : false; } }
        public bool IsLooped { get { return (m_Sample != null) ? m_Sample.IsLooped : false; } }
        public bool IsPaused { get { return m_Paused; } }
        public float Pitch
        {
            get
            {
                return (m_Source != null) ? m_Source.pitch : 1f;
            }
            set
            {
                if (m_Source != null)
                    m_Source.pitch = value;
            }
        }
        public float Volume
        {
            get
            {
                // Divides out the sample volume. For example, a source at 0.25 for a sample whose
                // volume is 0.5 reads as 0.5.
                return (m_Source != null && m_Sample != null) ? m_Source.volume / m_Sample.Volume : 0f;
            }
            set
            {
                if (m_Source != null)
                    m_Source.volume = value * m_Sample.Volume;
            }
        }
        public float Time
        {
            get
            {
                return (m_Source != null) ? m_Source.time : 0f;
            }
            set
            {
                if (m_Source != null && m_Source.clip != null)
                    m_Source.time = Mathf.Min(value, m_Source.clip.length - 0.001f);
            }
        }
        public float Duration
        {
            get
            {
                return (m_Source != null) ? m_Source.clip.length : 0f;
            }
        }

        public AudioSample Sample { get { return m_Sample; } }
        public AudioSource Source { get { return m_Source; } }

        private int m_Index = -1;

        private float m_startPitch = 1f;
        public float StartPitch { get { return m_startPitch; } }

        internal AudioHandle(int index, AudioSample sample, AudioSource source, float startPitch = 1f)
        {
            m_Index = index;
            m_Sample = sample;
            m_Source = source;
            m_startPitch = startPitch;
        }

        internal void OnInvalidate()
        {
            m_Index = -1;
            m_Sample = null;
            m_Source = null;
        }

        /// <summary>
        /// Throws if the handle is collected while its index is still valid, so every handle must
        /// be detached before it becomes unreachable.
        /// </summary>
        ~AudioHandle()
        {
            if (m_Index >= 0)
                throw new System.InvalidOperationException("AudioHandle not Detached!");
        }

        public void Pause()
        {
            if (m_Source == null)
                return;
            // The flag keeps repeated Pause calls from pausing twice, and it lets Resume act only
            // after a Pause.
            if (m_Paused)
                return;
            m_Paused = true;
            m_Source.Pause();
        }
        public void Resume()
        {
            if (m_Source == null)
                return;
            if (!m_Paused)
                return;
            m_Paused = false;
            m_Source.UnPause();
        }
        public void Stop()
        {
            if (m_Source == null)
                return;
            m_Source.Stop();
            Detach();
        }
        public void Detach()
        {
            if (!IsValid)
                return;
            // Skips the manager call when the singleton is not initialized, but still invalidates
            // the handle locally.
            if (Singleton<AudioManager>.Initialized)
                Singleton<AudioManager>.Instance.Detach(m_Index);
            OnInvalidate();
        }
    }
}
