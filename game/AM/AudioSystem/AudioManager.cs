using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AM.AudioSystem
{
    /// <summary>
    /// Plays AudioSamples on a fixed set of AudioSources, and the music of the enabled AudioScene with the
    /// highest priority on one more source. A source is taken by a sound until it is silent and no handle is
    /// attached to it; when none is free, a new sound takes the detached source that has played longest.
    /// Whether music and sounds are heard is kept in PlayerPrefs.
    /// </summary>
    public sealed class AudioManager : Singleton<AudioManager>
    {
        private const string MusicAllowedKey = "AM.AudioSystem.MusicAllowed";
        private const string SoundAllowedKey = "AM.AudioSystem.SoundAllowed";

        [SerializeField]
        private int m_SourceCount = 16;

        private AudioSource[] m_Sources;
        private AudioSample[] m_Samples;
        private AudioHandle[] m_Handles;
        private float[] m_StartTimes;
        private readonly Dictionary<AudioSample, float> m_LastPlayTimes = new Dictionary<AudioSample, float>();
        private readonly List<AudioScene> m_Scenes = new List<AudioScene>();
        private AudioSource m_MusicSource;
        private AudioSample m_Music;
        private static bool s_HoldMusic;

        public static bool MusicAllowed
        {
            get { return PlayerPrefs.GetInt(MusicAllowedKey, 1) != 0; }
            set
            {
                PlayerPrefs.SetInt(MusicAllowedKey, value ? 1 : 0);
                if (Initialized)
                    Instance.RefreshMute();
            }
        }

        public static bool SoundAllowed
        {
            get { return PlayerPrefs.GetInt(SoundAllowedKey, 1) != 0; }
            set
            {
                PlayerPrefs.SetInt(SoundAllowedKey, value ? 1 : 0);
                if (Initialized)
                    Instance.RefreshMute();
            }
        }

        /// <summary>
        /// While held, the music playing goes on and changes of the scenes do not switch it; on release the
        /// music of the scene with the highest priority is chosen.
        /// </summary>
        public static bool HoldMusic
        {
            get { return s_HoldMusic; }
            set
            {
                s_HoldMusic = value;
                if (!value && Initialized)
                    Instance.RefreshMusic();
            }
        }

        public static bool HasFreeAudioSource
        {
            get { return Instance.FindFreeSource() >= 0; }
        }

        /// <summary>
        /// Plays the sample once, not looped, with no handle to control it.
        /// </summary>
        public static void PlayOnce(AudioSample sample)
        {
            Instance.PlaySample(sample, false);
        }

        /// <summary>
        /// Null when nothing plays: no sample or clip, the sample is cooling down, or every source is attached.
        /// The handle must be detached (Stop or Detach) to give the source back.
        /// </summary>
        public static AudioHandle Play(AudioSample sample)
        {
            return Instance.PlaySample(sample, true);
        }

        public static void AddScene(AudioScene scene)
        {
            Instance.m_Scenes.Add(scene);
            Instance.RefreshMusic();
        }

        public static void RemScene(AudioScene scene)
        {
            // Scenes are also disabled while the manager is already gone (application quit, restart).
            if (!Initialized)
                return;
            Instance.m_Scenes.Remove(scene);
            Instance.RefreshMusic();
        }

        public void Detach(int index)
        {
            m_Handles[index] = null;
        }

        protected override IEnumerator OnInitialize()
        {
            m_Sources = new AudioSource[m_SourceCount];
            m_Samples = new AudioSample[m_SourceCount];
            m_Handles = new AudioHandle[m_SourceCount];
            m_StartTimes = new float[m_SourceCount];
            for (int i = 0; i < m_SourceCount; i++)
                m_Sources[i] = gameObject.AddComponent<AudioSource>();
            m_MusicSource = gameObject.AddComponent<AudioSource>();
            return base.OnInitialize();
        }

        protected override void OnFinalize()
        {
            // Handles still attached are invalidated, so they neither reach a finalized manager nor throw when
            // collected.
            for (int i = 0; i < m_Handles.Length; i++)
            {
                if (m_Handles[i] != null)
                    m_Handles[i].OnInvalidate();
                m_Handles[i] = null;
            }
            m_Scenes.Clear();
            base.OnFinalize();
        }

        private AudioHandle PlaySample(AudioSample sample, bool attach)
        {
            if (sample == null)
                return null;
            float lastTime;
            if (m_LastPlayTimes.TryGetValue(sample, out lastTime) && Time.unscaledTime - lastTime < sample.CooldownTime)
                return null;
            var clip = sample.PickClip();
            if (clip == null)
                return null;
            int index = FindFreeSource();
            if (index < 0)
                index = FindOldestDetachedSource();
            if (index < 0)
                return null;

            var source = m_Sources[index];
            float pitch = sample.PickPitch();
            source.Stop();
            source.clip = clip;
            source.loop = attach && sample.IsLooped;
            source.volume = sample.Volume;
            source.pitch = pitch;
            source.mute = sample.IsMuted || !SoundAllowed;
            source.Play();
            m_Samples[index] = sample;
            m_StartTimes[index] = Time.unscaledTime;
            m_LastPlayTimes[sample] = Time.unscaledTime;
            if (!attach)
                return null;
            return m_Handles[index] = new AudioHandle(index, sample, source, pitch);
        }

        private int FindFreeSource()
        {
            for (int i = 0; i < m_Sources.Length; i++)
            {
                if (m_Handles[i] == null && !m_Sources[i].isPlaying)
                    return i;
            }
            return -1;
        }

        private int FindOldestDetachedSource()
        {
            int oldest = -1;
            for (int i = 0; i < m_Sources.Length; i++)
            {
                if (m_Handles[i] == null && (oldest < 0 || m_StartTimes[i] < m_StartTimes[oldest]))
                    oldest = i;
            }
            return oldest;
        }

        private void RefreshMusic()
        {
            if (s_HoldMusic)
                return;
            // The highest priority wins; among equal priorities the scene added last.
            AudioScene top = null;
            foreach (var scene in m_Scenes)
            {
                if (top == null || scene.CompareTo(top) >= 0)
                    top = scene;
            }
            var music = top != null ? top.Music : null;
            if (music == m_Music)
                return;

            m_Music = music;
            m_MusicSource.Stop();
            var clip = music != null ? music.PickClip() : null;
            if (clip == null)
                return;
            m_MusicSource.clip = clip;
            m_MusicSource.loop = music.IsLooped;
            m_MusicSource.volume = music.Volume;
            m_MusicSource.pitch = music.PickPitch();
            m_MusicSource.mute = music.IsMuted || !MusicAllowed;
            m_MusicSource.Play();
        }

        private void RefreshMute()
        {
            for (int i = 0; i < m_Sources.Length; i++)
            {
                if (m_Samples[i] != null)
                    m_Sources[i].mute = m_Samples[i].IsMuted || !SoundAllowed;
            }
            if (m_Music != null)
                m_MusicSource.mute = m_Music.IsMuted || !MusicAllowed;
        }
    }
}
