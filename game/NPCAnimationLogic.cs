/*
 * Plays named NPC animations. Each name maps to a configured set of Spine clips and
 * PlayableDirector timelines, and one of them is picked at random on each play. A play stops
 * whatever is running, which fires AnimationEnd and clears the queue, then records
 * CurrentAnimation and hands off to the Spine or timeline backend, which sets the duration and the
 * active type. Completion comes from Spine's Complete callback or from polling the director each
 * frame in Update. Looped entries are replayed from scratch; non-looped ones fire AnimationLoop
 * then AnimationEnd and clear the state, after which Update starts any queued names in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Playables;

public class NPCAnimationLogic : MonoBehaviour
{
    public event Action<string> AnimationStart;
    public event Action<string> AnimationLoop;
    public event Action<string> AnimationEnd;
    public event Action<string, string> AnimationEvent;

    /// <summary>
    /// These names are matched case-insensitively against the AnimationName of the entries in
    /// m_animations; a constant with no matching entry makes PlayAnimation return false.
    /// </summary>
    public const string IdleAnimation = "idle";
    public const string HappyAnimation = "happy";
    public const string SadAnimation = "sad";
    public const string WalkAnimation = "walk";
    public const string AppearAnimation = "appear";
    public const string DisappearAnimation = "disappear";
    public const string ConversationAnimation = "conversation";
    public const string HatchAnimation = "hatch";
    public const string M3FearAnimation = "m3_fear";
    public const string M3SpecialOrbCreateAnimation = "m3_create";
    public const string CalmIdleAnimation = "idle_calm";
    public const string TapAnimation = "tap";
    public const string M3IntroAnimation = "m3_intro";
    public const string M3IdleAnimation = "m3_idle";
    public const string M3HappyAnimation = "m3_happy";
    public const string M3IntroFruitAnimation = "m3_intro_fruit";
    public const string M3IdleFruitAnimation = "m3_idle_fruit";
    public const string M3HappyFruitAnimation = "m3_happy_fruit";
    public const string M3ThrowAnimation = "m3_throw";

    /// <summary>
    /// Selects how Spine_UpdateFaceOrientation sets FlipX: follow the movement direction (Higher),
    /// or keep a fixed Left or Right facing.
    /// </summary>
    MetaModel.PossibleFaceOrientationType m_faceUpdateMode;

    [SerializeField]
    Direction DefaultFaceDirection;

    [Serializable]
    class NPCAnimation
    {
        /// <summary>
        /// Lookup key for every name-based method; it is compared ignoring case, and the first
        /// matching entry wins.
        /// </summary>
        public string AnimationName;
        [SpineAnimation]
        public List<string> SpineAnimations = new List<string>();
        public List<PlayableDirector> Timelines = new List<PlayableDirector>();
    }

    [SerializeField]
    List<NPCAnimation> m_animations = new List<NPCAnimation>();

    readonly Queue<NPCQueuedAnimation> m_animationQueue = new Queue<NPCQueuedAnimation>();

    SkeletonAnimation m_skeletonAnimation;
    PlayableDirector m_playableDirector;

    AnimationType m_currentAnimationType;
    NPCAnimation m_currentAnimation;

    /// <summary>
    /// Null when idle. It is created before the backend starts so the backend can write Duration
    /// into it; Duration is -1 for looped plays.
    /// </summary>
    public NPCAnimationDetails CurrentAnimation { get; private set; }

    public string Skin
    {
        get => m_skeletonAnimation.Skeleton.Skin.Name;
        set => m_skeletonAnimation.Skeleton.SetSkin(value);
    }

    public MetaModel.PossibleFaceOrientationType FaceUpdateMode
    {
        get => m_faceUpdateMode;
        set
        {
            if (m_faceUpdateMode == value) {
                return;
            }

            m_faceUpdateMode = value;
            // Applied at once with zero velocity, so in Higher mode the current facing is kept.
            Spine_UpdateFaceOrientation();
        }
    }

    public void HandleScenarioStepStart(MetaModel.NPCScenarioStep step)
    {
        // Only steps timed by animation length play non-looped, because a looped play reports
        // Duration -1 and the step timer reads Duration right after this call.
        PlayAnimation(step.AnimationName, step.DurationMode != MetaModel.NPCScenarioDurationMode.UseAnimationLength);
    }

    public bool PlayAnimation(string animationName, bool loop = true)
    {
        var animation = m_animations.FirstOrDefault(t => t.AnimationName.Equals(animationName, StringComparison.OrdinalIgnoreCase));

        if (animation == null) {
            Debug.Log("not found anim " + animationName); 
            return false;
        }

        return PlayAnimation(animation, loop);
    }


    struct NPCQueuedAnimation
    {
        public string AnimationName;
        public bool Looped;
    }

    /// <summary>
    /// With nothing playing this becomes an immediate play. Otherwise the name is checked now and
    /// resolved again when it is dequeued.
    /// </summary>
    public bool QueueAnimation(string animationName, bool loop = true)
    {
        if (CurrentAnimation == null) {
            return PlayAnimation(animationName, loop);
        }

        var animation = m_animations.FirstOrDefault(t => t.AnimationName.Equals(animationName, StringComparison.OrdinalIgnoreCase));
        if (animation == null) {
            return false;
        }

        m_animationQueue.Enqueue(new NPCQueuedAnimation
        {
            AnimationName = animationName,
            Looped = loop
        });
        
        // Queued entries run only once CurrentAnimation is null, which happens when a non-looped
        // play completes or a play fails; StopAnimation and every new PlayAnimation clear the
        // queue.
        return true;
    }

    public void StopAnimation()
    {
        switch (m_currentAnimationType) {
                case AnimationType.None:
                    return;
                case AnimationType.Spine:
                    Spine_StopAnimation();
                    break;
                case AnimationType.Timeline:
                    Timeline_StopAnimation();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

        ResetQueue();
    }

    public bool AnimationExists(string animationName)
    {
        var animation = m_animations.FirstOrDefault(t => t.AnimationName.Equals(animationName, StringComparison.OrdinalIgnoreCase));

        return (animation != null);
    }
    
    /// <summary>
    /// Affects only Spine plays: in Higher mode a positive or negative xVelocity chooses the
    /// facing, and zero keeps it.
    /// </summary>
    public void RefreshFaceOrientation(float xVelocity = 0)
    {
        if (m_currentAnimationType == AnimationType.Spine) {
            Spine_UpdateFaceOrientation(xVelocity);
        }
    }
    
    void Awake()
    {
        // Spine setup expects a SkeletonAnimation on this object and subscribes to its Complete
        // and Event callbacks.
        InitializeSpine();
        InitializeTimeline();
    }

    void Update()
    {
        if (CurrentAnimation != null && m_currentAnimationType == AnimationType.Spine) {
            Spine_Update();
        }
        if (CurrentAnimation != null && m_currentAnimationType == AnimationType.Timeline) {
            Timeline_Update();
        }
        if (CurrentAnimation == null && m_animationQueue.Count > 0) {
            // Dequeues until one entry plays or the queue runs empty; entries whose names no
            // longer resolve are dropped.
            while (!PlayNextAnimation() && m_animationQueue.Count > 0) { }
        }
    }

    void OnBecameVisible()
    {
        if (m_skeletonAnimation != null) {
            // The skeleton component runs only while a renderer on this object is visible to a
            // camera.
            m_skeletonAnimation.enabled = true;
        }
    }

    void OnBecameInvisible()
    {
        if (m_skeletonAnimation != null) {
            m_skeletonAnimation.enabled = false;
        }
    }

    private bool PlayNextAnimation()
    {
        var queuedAnimation = m_animationQueue.Dequeue();
        return PlayAnimation(queuedAnimation.AnimationName, queuedAnimation.Looped);
    }

    bool PlayAnimation(NPCAnimation animation, bool loop)
    {
        if (m_currentAnimationType != AnimationType.None) {
            // Stopping fires AnimationEnd for the old animation and clears the queue, so a caller
            // that wants to resume the old one must queue it after this call.
            StopAnimation();
        }

        CurrentAnimation = new NPCAnimationDetails
        {
            Name = animation.AnimationName,
            Looped = loop,
        };

        m_currentAnimation = animation;
        // The backend sets the type. If none starts, the type stays None and false is returned
        // without AnimationStart.
        PlayAnimation(animation);
        
        if (m_currentAnimationType != AnimationType.None) {
            OnAnimationStart();
        }

        return (m_currentAnimationType != AnimationType.None);
    }

    void PlayAnimation(NPCAnimation animation)
    {
        // The pick is weighted by count: with 2 Spine clips and 1 timeline, Range(0,3) gives 0 or
        // 1 for Spine and 2 for the timeline, so Spine wins two times in three. An entry with no
        // clips is cleared and nothing is played.
        if (animation.SpineAnimations.Count + animation.Timelines.Count == 0) {
            Reset();
            return;
        }
        switch (UnityEngine.Random.Range(0, animation.SpineAnimations.Count + animation.Timelines.Count) < animation.SpineAnimations.Count ? AnimationType.Spine : AnimationType.Timeline) {
            case AnimationType.Spine:
                Spine_PlayAnimation(animation);
                break;
            case AnimationType.Timeline:
                Timeline_PlayAnimation(animation);
                break;
            case AnimationType.None:
                throw new ArgumentException();
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    void OnAnimationStart()
    {
        AnimationStart?.Invoke(CurrentAnimation.Name);
    }

    void OnAnimationLoop()
    {
        AnimationLoop?.Invoke(CurrentAnimation.Name);
    }

    void OnAnimationEnd()
    {
        AnimationEnd?.Invoke(CurrentAnimation.Name);
    }

    /// <summary>
    /// Receives the logical animation name, not the Spine clip name.
    /// </summary>
    void OnAnimationEvent(string animationName, string eventName)
    {
        AnimationEvent?.Invoke(animationName, eventName);
    }

    /// <summary>
    /// Clears only the play state; the queue and the clip the backend is running are left as they
    /// are.
    /// </summary>
    void Reset()
    {
        CurrentAnimation = null;
        m_currentAnimationType = AnimationType.None;
        m_currentAnimation = null;
    }

    void ResetQueue()
    {
        m_animationQueue.Clear();
    }

    public class NPCAnimationDetails
    {
        public string Name { get; set; }
        /// <summary>
        /// Seconds for one play of a non-looped animation, or -1 when looped.
        /// </summary>
        public float Duration { get; set; }
        public bool Looped { get; set; }
    }

    enum AnimationType
    {
        None,
        Spine,
        Timeline
    }

    enum Direction
    {
        Left,
        Right
    }

    #region Spine

    void InitializeSpine()
    {
        m_skeletonAnimation = GetComponent<SkeletonAnimation>();
        // Both handlers check CurrentAnimation, so callbacks that arrive after Reset are ignored.
        m_skeletonAnimation.state.Complete += Spine_OnAnimationComplete;
        m_skeletonAnimation.state.Event += Spine_OnAnimationEvent;
    }

    void Spine_PlayAnimation(NPCAnimation animation)
    {
        Spine_PlayAnimation(animation.SpineAnimations[UnityEngine.Random.Range(0, animation.SpineAnimations.Count)]);
    }

    void Spine_PlayAnimation(string spineAnimationName)
    {
        try {
            // Set on track 0 with loop false even for looped plays. Looping is done by replaying
            // from the Complete handler, which picks a clip again each cycle.
            m_skeletonAnimation.AnimationState.SetAnimation(0, spineAnimationName, false);
            m_currentAnimationType = AnimationType.Spine;
            
            CurrentAnimation.Duration = CurrentAnimation.Looped ? -1 : m_skeletonAnimation.AnimationState.Tracks.First().Animation.Duration;
        }
        catch (Exception exception) {
            Debug.LogWarning(exception);
            Reset();
        }
    }

    void Spine_StopAnimation()
    {
        if (CurrentAnimation == null) {
            return;
        }

        // AnimationEnd fires while CurrentAnimation still holds the name. Reset runs before the
        // track is emptied, so callbacks raised by clearing it are ignored.
        OnAnimationEnd();
        Reset();
        m_skeletonAnimation.AnimationState.SetEmptyAnimations(0);
    }

    void Spine_OnAnimationComplete(Spine.TrackEntry trackentry)
    {
        if (CurrentAnimation == null) {
            return;
        }

        if (CurrentAnimation.Looped) {
            // A looped play raises AnimationLoop and restarts through the inner PlayAnimation,
            // which keeps CurrentAnimation and the queue and fires neither Start nor End.
            OnAnimationLoop();
            PlayAnimation(m_currentAnimation);
        }
        else {
            OnAnimationLoop();
            OnAnimationEnd();
            Reset();
        }
    }

    void Spine_OnAnimationEvent(Spine.TrackEntry trackentry, Spine.Event e)
    {
        if (CurrentAnimation == null) {
            return;
        }

        OnAnimationEvent(CurrentAnimation.Name, e.Data.Name);
    }


    void Spine_Update()
    {
        // Called every frame with zero velocity, so in Higher mode it never turns the NPC by
        // itself; only RefreshFaceOrientation with a nonzero velocity does.
        Spine_UpdateFaceOrientation();
    }

    void Spine_UpdateFaceOrientation(float xVelocity = 0)
    {
        if (m_skeletonAnimation == null) {
            return;
        }

        if (FaceUpdateMode == MetaModel.PossibleFaceOrientationType.Higher)
        {
            bool isLeft = false;

            // FlipX becomes true when moving against DefaultFaceDirection: with Left as the
            // default, xVelocity 2 sets FlipX true and -2 sets it false.
            if (xVelocity > 0f)
            {
                isLeft = (DefaultFaceDirection == Direction.Left);
            }
            else if (xVelocity < 0f)
            {
                isLeft = (DefaultFaceDirection == Direction.Right);
            }
            else
            {
                // Keep the current facing when standing still to avoid flipping on stop.
                isLeft = m_skeletonAnimation.Skeleton.FlipX;
            }

            if (isLeft != m_skeletonAnimation.Skeleton.FlipX)
            {
                m_skeletonAnimation.Skeleton.FlipX = isLeft;
            }
        }
        else if(FaceUpdateMode == MetaModel.PossibleFaceOrientationType.Left)
        {
            // Fixed facing: FlipX is true exactly when the unflipped art faces right.
            bool isLeft = (DefaultFaceDirection == Direction.Right);

            if (isLeft != m_skeletonAnimation.Skeleton.FlipX)
            {
                m_skeletonAnimation.Skeleton.FlipX = isLeft;
            }
        }
        else if (FaceUpdateMode == MetaModel.PossibleFaceOrientationType.Right)
        {
            // Mirror of the Left case: FlipX is true when the unflipped art faces left.
            bool isRight = (DefaultFaceDirection == Direction.Left);

            if (isRight != m_skeletonAnimation.Skeleton.FlipX)
            {
                m_skeletonAnimation.Skeleton.FlipX = isRight;
            }
        }
    }

    #endregion


    #region Timeline

    void InitializeTimeline()
    {
    }

    void Timeline_PlayAnimation(NPCAnimation animation)
    {
        Timeline_PlayAnimation(animation.Timelines[UnityEngine.Random.Range(0, animation.Timelines.Count)]);
    }

    void Timeline_PlayAnimation(PlayableDirector director)
    {
        CurrentAnimation.Duration = CurrentAnimation.Looped ? -1 : (float)director.duration;
        
        // With wrap mode None the director stops at its end, and Timeline_Update reads that as
        // completion.
        director.extrapolationMode = DirectorWrapMode.None;
        director.time = 0;
        // Evaluate applies frame zero at once, before Play starts advancing time.
        director.Evaluate();
        director.Play();
        
        m_playableDirector = director;
        m_currentAnimationType = AnimationType.Timeline;
    }

    void Timeline_StopAnimation()
    {
        if (CurrentAnimation == null) {
            return;
        }

        // The name is captured before Reset clears CurrentAnimation, so the warning below can use
        // it.
        string anim = CurrentAnimation.Name;
        OnAnimationEnd();
        Reset();

        if (m_playableDirector == null) {
            Debug.LogWarning("m_playableDirector is null! CurrAnim: " + anim + " GO: " + TDHelpers.FullPath(this.transform));
            return;
        }

        m_playableDirector.Stop();
        m_playableDirector = null;
    }

    void Timeline_Update()
    {
        if (m_playableDirector == null || CurrentAnimation == null) {
            return;
        }
        
        // Any state other than Playing, including having reached the end, counts as completion.
        if (m_playableDirector.state == PlayState.Playing) {
            return;
        }

        if (CurrentAnimation.Looped) {
            OnAnimationLoop();
            // The restart picks again among clips and timelines, so the next cycle may run on the
            // Spine backend instead.
            PlayAnimation(m_currentAnimation);
        }
        else {
            OnAnimationLoop();
            OnAnimationEnd();
            Reset();
        }
    }

    #endregion
}
