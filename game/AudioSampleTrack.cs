/*
 * Timeline track that plays AudioSample assets. Outside play mode it previews them by calling the
 * editor's AudioUtil methods through reflection. In play mode it uses AudioHandle objects returned
 * by AudioManager.Play. The track builds one mixer whose ProcessFrame walks the track's clips,
 * pairing each with the mixer input at the same position. When the director time enters a window
 * that opens PreloadTime before a clip, the mixer prepares that clip's audio, and it releases the
 * audio once playback has stopped. Each clip's behaviour starts, pauses, stops and re-seeks its
 * audio from the Timeline callbacks, wrapping playable time by the clip duration.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

using TimeSpan=System.TimeSpan;
using System;
using Sirenix.OdinInspector;
using UnityEngine.Scripting;
using AM;
using AM.AudioSystem;

/// <summary>
/// Holds one preview clip and its loop flag. Each call looks up the editor AudioUtil method again
/// by name and parameter types.
/// </summary>
internal class EditorClipPlayer
{
    public AudioClip Clip { get; private set; }

    public float Duration
    {
        get
        {
            // The reflected duration is treated as milliseconds. For example, 2500 becomes 2.5
            // seconds, and a null clip gives 0.
            return (float)GetClipDuration(Clip) / 1000f;
        }
    }
    public bool IsPlaying
    {
        get
        {
            return IsClipPlaying(Clip);
        }
    }
    public bool IsLooped { get; private set; }
    public float Position
    {
        get
        {
            return GetClipPosition(Clip);
        }
        set
        {
            SetClipPosition(Clip, value);
        }
    }

    /// <summary>
    /// Stops the clip held before, so this player drives a single preview. The clip starts from
    /// sample 0 with the loop flag, and then seeks separately to startTime.
    /// </summary>
    public void PlayClip(AudioClip clip, bool loop = false, float startTime = 0f)
    {
        if (Clip != null)
        {
            StopClip(Clip);
        }

        Type.GetType("UnityEditor.AudioUtil,UnityEditor").GetMethod ("PlayClip",new Type[]{typeof(AudioClip),typeof(int) ,typeof(bool)}).Invoke (null,new object[]{clip,0 ,loop});
        SetClipPosition( clip,startTime);

        m_played = true;
        Clip = clip;
        IsLooped = loop;
        m_lastUpdateTime = startTime;
    }
    public void PauseClip()
    {
        PauseClip(Clip);
    }
    public void StopClip()
    {
        StopClip(Clip);
    }
    /// <summary>
    /// Drops the reference only when the clip has stopped, so a clip that is still playing stays
    /// reachable for StopClip.
    /// </summary>
    public void ReleaseClip()
    {
        if (null == Clip || IsPlaying)
            return;

        Clip = null;
    }
    public void StopAllClips()
    {
        // Stops every editor preview clip, not only the one held here.
        Type.GetType("UnityEditor.AudioUtil,UnityEditor").GetMethod ("StopAllClips",System.Reflection.BindingFlags.Static |System.Reflection.BindingFlags.Public ).Invoke (null, null);
        if(!m_played)
            return;
        m_played = false;
    }

    /// <summary>
    /// Receives the wrapped playable time each frame from AudioSampleBehaviour.ProcessFrame.
    /// </summary>
    public void UpdateTime(float time)
    {
        m_lastUpdateTime = time;
    }

    /// <summary>
    /// Allowed drift between the expected time and the actual preview position: 1/15 s, about 0.067
    /// s.
    /// </summary>
    private const float MAX_GAP = 1f / 15f;
    float m_lastUpdateTime;
    private bool m_played;
    double GetClipDuration(AudioClip clip)
    {
        if (clip == null)
            return 0.0;
        return (double)Type.GetType("UnityEditor.AudioUtil,UnityEditor").GetMethod ("GetDuration",new Type[]{typeof(AudioClip)}).Invoke (null,new object[]{clip});
    }
    bool IsClipPlaying(AudioClip clip)
    {
        if (clip == null)
            return false;

        return (bool)Type.GetType("UnityEditor.AudioUtil,UnityEditor").GetMethod ("IsClipPlaying",new Type[]{typeof(AudioClip)}).Invoke (null,new object[]{clip});
    }

    float GetClipPosition(AudioClip clip)
    {
        if (clip == null)
            return 0f;

        return (float)Type.GetType("UnityEditor.AudioUtil,UnityEditor").GetMethod ("GetClipPosition",new Type[]{typeof(AudioClip)}).Invoke (null,new object[]{clip});
    }
    void SetClipPosition(AudioClip clip, float time)
    {
        if (clip == null)
            return;

        // Converts seconds to a sample index as time * frequency + 1. For example, 0.5 s at 44100
        // Hz becomes sample 22051.
        Type.GetType("UnityEditor.AudioUtil,UnityEditor").GetMethod ("SetClipSamplePosition",new Type[]{typeof(AudioClip),typeof(int)}).Invoke (null,new object[]{clip, (int)(time * clip.frequency + 1.0f)});

        m_lastUpdateTime = time;
    }
    void OnCheckPosition()
    {
        // For looped clips, first wraps the expected time into the clip length. For example, 5.2
        // on a 2 s clip becomes 1.2. The preview is then stopped if it has drifted more than
        // MAX_GAP from that time.
        if (IsLooped)
            m_lastUpdateTime %= (float)Duration;


        if (Mathf.Abs(GetClipPosition(Clip) - m_lastUpdateTime) > MAX_GAP)
        {
            StopClip(Clip);
        }
    }

    void StopClip(AudioClip clip)
    {
        if (clip == null)
            return;
        Type.GetType("UnityEditor.AudioUtil,UnityEditor").GetMethod ("StopClip",new Type[]{typeof(AudioClip)}).Invoke (null,new object[]{clip});
        if(!m_played)
            return;
        m_played = false;
    }
    void PauseClip(AudioClip clip)
    {
        if (clip == null)
            return;
        Type.GetType("UnityEditor.AudioUtil,UnityEditor").GetMethod ("PauseClip",new Type[]{typeof(AudioClip)}).Invoke (null,new object[]{clip});
        if(!m_played)
            return;
        m_played = false;
    }
}

[Serializable]
public class AudioSampleBehaviour : PlayableBehaviour
{
    /// <summary>
    /// m_durationAudioSample remembers which sample the clip length was last sized for.
    /// AudioSampleTrack compares it to decide when to resize.
    /// </summary>
    [NotKeyable]
    [SerializeField]
    AudioSample m_audioSample = null;
    [NotKeyable]
    [HideInInspector]
    [SerializeField]
    AudioSample m_durationAudioSample = null;

    /// <summary>
    /// Seconds before the clip start at which the mixer prepares audio. A negative value is treated
    /// as 0 there.
    /// </summary>
    [NotKeyable]
    [SerializeField]
    private float m_preloadTime = 0.3f;

    EditorClipPlayer m_editorClip;
    AudioHandle m_audioSampleHandle;
    /// <summary>
    /// Set by PrepareAudio and cleared by play, pause and stop. While it is set, IsPlaying reports
    /// true at runtime, so the mixer does not release a handle that was prepared but not yet
    /// started.
    /// </summary>
    bool m_preparing;

    internal EditorClipPlayer EditorClip
    {
        get { return m_editorClip ?? (m_editorClip = new EditorClipPlayer()); }
    }

    /// <summary>
    /// Edit-mode preview is chosen whenever the application is not in play mode.
    /// </summary>
    public static bool IsInEditor
    {
        get
        {
            return !Application.isPlaying;
        }
    }

    public AudioSample DurationAudioSample
    {
        get { return m_durationAudioSample; }
        set { m_durationAudioSample = value; }
    }

    public float PreloadTime{ get { return m_preloadTime;}}

    /// <summary>
    /// Reads and writes the volume through the handle, relative to the sample volume. It reads 0
    /// when there is no handle.
    /// </summary>
    public float Volume
    {
        get
        {
            if (m_audioSampleHandle != null)
            {
                return m_audioSampleHandle.Volume;
            }
            return 0;
        }
        set
        {
            if (m_audioSampleHandle != null)
            {
                m_audioSampleHandle.Volume = value;
            }
        }
    }

    public AudioSample AudioSample { get { return m_audioSample; } }

    public AudioHandle AudioHandle { get { return m_audioSampleHandle; } }

    /// <summary>
    /// Length of the longest non-null clip. For example, clips of 1.2 s and 3.4 s give 3.4. It
    /// falls back to 1 second when there is no sample or every clip is missing or of zero length.
    /// </summary>
    public float Duration
    {
        get
        {
            if (m_audioSample == null)
                return 1.0f;

            float _duration = 0f;
            foreach (var clip in m_audioSample.Clips)
            {
                if (clip != null)
                {
                    if (clip.length > _duration) _duration = clip.length;
                }
            }

            if (Mathf.Approximately(_duration, 0))
                return 1f;

            return _duration;
        }
    }
    public bool IsPlaying
    {
        get
        {
            if (IsInEditor)
            {
                return EditorClip.IsPlaying;
            }
            if (m_preparing)
                return true;
            return m_audioSampleHandle != null && m_audioSampleHandle.Source != null && m_audioSampleHandle.Source.isPlaying;
        }
    }

    public void StopAllAudioClips()
    {
        EditorClip.StopAllClips();
    }


    #region PlayableBehaviour Methods

    public override void PrepareFrame(Playable playable, FrameData info)
    {
        if (m_audioSample == null)
            return;

        // In the editor, a preview that has stopped while the timeline plays is restarted and
        // re-seeked. A non-looped clip is not restarted past its end: with a 2 s clip at time 2.5,
        // it stays silent.
        if (IsInEditor && playable.GetPlayState() == PlayState.Playing)
        {
            var state = playable.GetPlayState();
            if (state == PlayState.Playing && EditorClip.Clip != null && !EditorClip.IsPlaying)
            {
                if (EditorClip.IsLooped || (!EditorClip.IsLooped && playable.GetTime() < EditorClip.Duration))
                {
                    PlayAudio();
                    SyncAudioToPlayable(playable);
                }
            }
            else if (state != PlayState.Playing && EditorClip.Clip != null && EditorClip.IsPlaying)
            {
                PauseAudio();
            }
        }

        // At runtime, during real playback, a prepared handle whose source is not playing is
        // started here. It is then seeked to the playable time, and the preparing flag is cleared.
        if (!IsInEditor &&
            info.evaluationType == FrameData.EvaluationType.Playback && Singleton<AudioManager>.Initialized)
        {
            if (m_audioSampleHandle != null && 
                m_audioSampleHandle.Source != null && !m_audioSampleHandle.Source.isPlaying)
            {
                m_audioSampleHandle.Source.Play();
                SyncAudioToPlayable(playable);
                m_preparing = false;
            }
        }
    }
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        if (m_audioSample == null)
            return;
        // The clip's blend weight becomes the handle volume, so crossfading clips scale each other
        // relative to their sample volumes.
        var volume = info.weight;
        Volume = volume;

        if (IsInEditor)
        {
            // Passes the clip-relative time to the editor player, wrapped by the clip duration.
            EditorClip.UpdateTime((float)(playable.GetTime() % EditorClip.Duration));
        }
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        if (m_audioSample == null)
            return;
        
        if (!IsInEditor && m_audioSampleHandle == null)
            return;
        
        if (IsInEditor && EditorClip.Clip == null)
            return;

        // At runtime the handle is paused and kept, so a later play can reuse it. In the editor
        // the preview is stopped instead.
        if(!IsInEditor)
        {
            PauseAudio ();
        }
        else
       {
            StopAudio();
        }
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        if (m_audioSample == null)
            return;

        // At runtime audio starts only during playback evaluation, not when the graph is evaluated
        // for scrubbing. In both modes the audio is then seeked to the playable time.
        if (!IsInEditor && info.evaluationType == FrameData.EvaluationType.Playback)
        {
            PlayAudio();
        }
        else if (IsInEditor)
        {
            PlayAudio();
        }

        SyncAudioToPlayable(playable);
    }
    public override void OnGraphStart(Playable playable)
    {
    }
    /// <summary>
    /// Only the editor preview is stopped here. Runtime handles are stopped in OnPlayableDestroy.
    /// </summary>
    public override void OnGraphStop(Playable playable)
    {
        if (IsInEditor)
        {
            StopAudio();
        }
    }

    public override void OnPlayableDestroy(Playable playable)
    {
        StopAudio();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Readies audio ahead of the clip start. In the editor it picks a random clip (Random.Range
    /// with an int upper bound excludes it), starts it, pauses it and rewinds it to 0, so the
    /// editor player already holds it. At runtime it gets a handle from AudioManager.Play and stops
    /// its source at once, leaving PrepareFrame to start it.
    /// </summary>
    public void PrepareAudio()
    {
        if (m_audioSample == null)
            return;

        if (IsInEditor)
        {
            if(EditorClip.Clip == null && m_audioSample.Clips.Length > 0)
            {

                EditorClip.PlayClip(m_audioSample.Clips[UnityEngine.Random.Range(0 , m_audioSample.Clips.Length)], m_audioSample.IsLooped);
                EditorClip.PauseClip();
                EditorClip.Position = 0f;
            }
        }
        else
        {
            if (m_audioSampleHandle == null || m_audioSampleHandle.Source == null)
            {

                m_audioSampleHandle = AudioManager.Play(m_audioSample);
                if (m_audioSampleHandle != null)
                    m_audioSampleHandle.Source.Stop();
            }
        }


        m_preparing = true;
    }
    public void PlayAudio()
    {
        if (m_audioSample == null)
            return;

        if (IsInEditor)
        {
            // Reuses the clip and loop flag already held by the editor player. Otherwise it picks
            // a random clip from the sample with the sample's loop flag, and does nothing if the
            // sample has no clips.
            AudioClip clip = EditorClip.Clip == null ? (m_audioSample.Clips.Length > 0 ? m_audioSample.Clips[UnityEngine.Random.Range(0 , m_audioSample.Clips.Length)] : null) : EditorClip.Clip;
            bool looped = EditorClip.Clip == null ? m_audioSample.IsLooped : EditorClip.IsLooped;
            if (clip != null)
                EditorClip.PlayClip(clip, looped);
        }
        else
        {
            // A missing handle, or one whose source is gone, is replaced by a fresh
            // AudioManager.Play. Otherwise the existing source is played again.
            if (m_audioSampleHandle == null || m_audioSampleHandle.Source == null)
                m_audioSampleHandle = AudioManager.Play(m_audioSample);
            else
                m_audioSampleHandle.Source.Play();
        }
        m_preparing = false;
    }
    public void PauseAudio()
    {
        if (m_audioSample == null)
            return;

        if (IsInEditor)
        {
            if (EditorClip.Clip == null)
                return;

            EditorClip.PauseClip();
        }
        else
        {
            if (m_audioSampleHandle == null || m_audioSampleHandle.Source == null)
                return;

            m_audioSampleHandle.Source.Pause();
        }
        m_preparing = false;
    }
    public void StopAudio()
    {
        if (m_audioSample == null)
            return;
        if (IsInEditor)
        {
            if (EditorClip.Clip != null)
            {
                EditorClip.StopClip();
            }
        }
        else
        {
            if (m_audioSampleHandle != null)
            {
                // Stop detaches only when the source still exists. The Detach after it covers a
                // handle whose source is already null, and it returns early if Stop already
                // detached.
                m_audioSampleHandle.Stop();
                m_audioSampleHandle.Detach();
                m_audioSampleHandle = null;
            }
        }
        m_preparing = false;
    }

    public void ReleaseAudioIfNotPlaying()
    {
        if (IsInEditor)
        {
            EditorClip.ReleaseClip();
        }
        else
        {
            // Releases a runtime handle whose source is gone or no longer playing. An editor clip
            // is released only when it has stopped.
            if (m_audioSampleHandle != null && (m_audioSampleHandle.Source == null || !m_audioSampleHandle.Source.isPlaying))
            {
                m_audioSampleHandle.Detach();
                m_audioSampleHandle = null;
            }
        }
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Seeks the audio to the playable time modulo the clip duration, so time past the end maps
    /// back into the clip. For example, 7.5 s on a 3 s clip seeks to 1.5 s.
    /// </summary>
    void SyncAudioToPlayable(Playable playable)
    {
        if (m_audioSample == null)
            return;
        if (IsInEditor)
        {
            if (EditorClip.Clip != null)
                EditorClip.Position = (float)(playable.GetTime() % EditorClip.Duration);
        }
        else
        {
            if (m_audioSampleHandle != null)
            {
                m_audioSampleHandle.Time = (float)(playable.GetTime() % m_audioSampleHandle.Duration);
            }
        }
    }

    #endregion
}

[Serializable]
public class AudioSampleClip : PlayableAsset, ITimelineClipAsset
{
    public AudioSampleBehaviour template = new AudioSampleBehaviour();

    /// <summary>
    /// Behaviour of the last playable created from this asset, used by the inspector button to stop
    /// editor previews.
    /// </summary>
    AudioSampleBehaviour m_playable;

    [Button]
    public void StopAllAudioClips()
    {
        if (m_playable != null)
            m_playable.StopAllAudioClips();
    }

    /// <summary>
    /// Clips on this track may blend with neighbours and may loop past their source length.
    /// </summary>
    public ClipCaps clipCaps
    {
        get { return ClipCaps.Blending | ClipCaps.Looping; }
    }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<AudioSampleBehaviour>.Create(graph, template);
        m_playable = playable.GetBehaviour();
        return playable;
    }
}

public class AudioSampleMixerBehaviour : PlayableBehaviour
{
    #region Public Properties

    PlayableDirector m_director;
    internal PlayableDirector Director { get { return m_director; } set { m_director = value; } }

    #endregion

    #region PlayableBehaviour Methods

    /// <summary>
    /// Clips are paired with mixer inputs by position, so input index i drives the i-th clip in
    /// this sequence.
    /// </summary>
    IEnumerable<TimelineClip> m_clips;
    internal IEnumerable<TimelineClip> Clips { get { return m_clips; } set { m_clips = value; } }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        if (m_clips == null)
            return;

        int index = 0;
        foreach(var timelineclip in m_clips)
        {
            ScriptPlayable<AudioSampleBehaviour> inputPlayable = (ScriptPlayable<AudioSampleBehaviour>)playable.GetInput(index);
            AudioSampleBehaviour input = inputPlayable.GetBehaviour();

            if (input != null && input.AudioSample != null)
            {
                double preloadTime = Math.Max(0d, input.PreloadTime);

                // A clip counts as loaded when the editor player holds a clip in edit mode, or
                // when a handle exists at runtime.
                var hasAudioHandle = AudioSampleBehaviour.IsInEditor ?
                    input.EditorClip.Clip != null : input.AudioHandle != null;

                // Nothing is prepared or released once the director time reaches its duration.
                if (m_director.time < m_director.duration)
                {
                    // Prepares when start - preload < time < end and nothing is loaded yet. For
                    // example, a clip at 10 s lasting 2 s with a 0.3 s preload is prepared between
                    // 9.7 s and 12 s.
                    if (m_director.time > timelineclip.start - preloadTime &&
                        m_director.time < timelineclip.start + timelineclip.duration && !hasAudioHandle)
                    {
                        input.PrepareAudio();
                    }
                    else if (hasAudioHandle && !input.IsPlaying)
                    {
                        // Loaded audio that is not playing is released, including audio left over
                        // after the clip has ended.
                        input.ReleaseAudioIfNotPlaying();
                    }
                }
            }

            index++;
        }
    }

    #endregion
}

[TrackColor(0.9f, 0.7f, 0.17f)]
[TrackClipType(typeof(AudioSampleClip))]
public class AudioSampleTrack : TrackAsset
{
    #region TrackAsset Methods

    /// <summary>
    /// Before building the mixer, checks every clip. Each clip is renamed after its sample, or
    /// named "empty", and resized in edit mode. Null clips or non-AudioSampleClip assets are logged
    /// and skipped.
    /// </summary>
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        foreach (var clip in m_Clips)
        {
            if (clip == null)
            {
                Debug.LogError("Null TimelineClip!", go);
                continue;
            }
            var asset = clip.asset as AudioSampleClip;
            if (asset == null)
            {
                Debug.LogError("Null AudioSampleClip!", go);
                // Builds the owner's hierarchy path from the root down. For example, a GameObject
                // "Door" under "Level" logs "^ Level->Door".
                List<string> parents = new List<string>();
                parents.Add(go.name);
                for (var trans = go.transform.parent; trans != null; trans = trans.gameObject.transform.parent)
                {
                    parents.Add(trans.gameObject.name);
                }
                parents.Reverse();
                Debug.LogError("^ " + string.Join("->", parents));
                continue;
            }
            var sample = asset.template;
            if (sample.AudioSample != null)
            {
                clip.displayName = sample.AudioSample.name;

                // Only in edit mode, and only when the sample differs from the one last sized for,
                // the clip length is set to the longest sample clip. The sample is then recorded,
                // so the resize happens once per sample change.
                if (sample.DurationAudioSample != sample.AudioSample && !Application.isPlaying)
                {
                    // Update clip's duration according to record's AudioSample.
                    clip.duration = sample.Duration;
                    sample.DurationAudioSample = sample.AudioSample;
                }
            }
            else
            {
                clip.displayName = "empty";
            }
        }

        var playable = ScriptPlayable<AudioSampleMixerBehaviour>.Create(graph, inputCount);
        // Uses the PlayableDirector on the same GameObject. GetComponent gives null when there is
        // none.
        PlayableDirector director = go.GetComponent<PlayableDirector>();
        AudioSampleMixerBehaviour mixer = playable.GetBehaviour();
        if (mixer != null)
        {
            mixer.Director = director;
            mixer.Clips = GetClips();
        }
        return playable;
    }

    #endregion
}
