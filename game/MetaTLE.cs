/*
 * Abstract base for a timed meta event with an active period followed by a cooldown before it can
 * run again. Activation needs every configured condition to be true and, after the first run, the
 * cooldown since the last end to have passed. Persisted MetaData fields keep the active flag,
 * status and timestamps across sessions, and Initialize rebuilds the matching UniRx timer from
 * them after load. MetaStart must run first to resolve the window type and listen for triggered
 * cutscenes. Subclasses implement Activate and Deactivate and set the activation time and the
 * cooldown length.
 */
using System;
using System.Linq;
using AM;
using AM.LazySystem;
using AM.MetaSystem;
using AM.Utils;
using AM.Workbook;
using MetaModel;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;


[WorkbookLoad("TLE")]
[WorkbookAssetPath("TLE")]
public abstract class MetaTLE : MetaObject
{
    /// <summary>
    /// CanBeActivated requires all of these to be true; an empty array passes, because All on no
    /// elements returns true.
    /// </summary>
    [SerializeField] protected MetaCondition[] m_activationConditions;
    /// <summary>
    /// m_minTimeOffset and m_maxTimeOffset bound the cooldown a subclass draws into
    /// m_currentTimeOffset.
    /// </summary>
    [SerializeField] protected TimeSpanSerialized m_minTimeOffset;
    [SerializeField] protected TimeSpanSerialized m_maxTimeOffset;
    /// <summary>
    /// Length of the active period, measured from m_lastActivationTime.
    /// </summary>
    [SerializeField] protected TimeSpanSerialized m_duration;

    [SerializeField, Required] protected LazyPrefab m_hudPrefab;
    [SerializeField] protected LazyPrefab m_startLevelPrefab;
    [SerializeField] protected LazyPrefab m_mapPrefab;

    /// <summary>
    /// Resolved to a Type by name in MetaStart; WindowType stays null until then.
    /// </summary>
    [SerializeField, NotEmptyOrWhitespace] private string m_windowType;

    [SerializeField] protected MetaQueueableCutScene m_startCutScene;
    [SerializeField] protected MetaQueueableCutScene m_endCompleteCutScene;

    [MetaData] protected bool m_everActivated;
    [MetaData] protected DateTime? m_lastActivationTime;
    [MetaData] protected DateTime? m_lastEndTime;
    /// <summary>
    /// Cooldown that must pass after m_lastEndTime before CanBeActivated allows another run.
    /// </summary>
    [MetaData] protected TimeSpanSerialized m_currentTimeOffset;

    [MetaData] private bool m_active;
    [MetaData] private Status m_currentStatus;

    /// <summary>
    /// Timer subscriptions are disposed before they are replaced or once the period they track has
    /// ended.
    /// </summary>
    protected IDisposable activeTimer;
    protected IDisposable offsetTimer;

    public LazyPrefab MapPrefab => m_mapPrefab;
    public LazyPrefab StartLevelPrefab => m_startLevelPrefab;
    public Type WindowType { get; private set; }
    public LazyPrefab HudPrefab => m_hudPrefab;
    public MetaCondition[] ActivationConditions => m_activationConditions;
    public bool EverActivated => m_everActivated;
    public bool QueueStartCutscene { get; set; }

    #region Explanation Methods

    #pragma warning disable 649
    
    /// <summary>
    /// Active
    /// </summary>
    public bool Active
    {
        // An event in WaitingForActivation counts as inactive even with m_active set, so it only
        // reports active once CutSceneTriggered moves the status on.
        get => m_active && m_currentStatus != Status.WaitingForActivation;
        set => PropertySetter(ref m_active, value, MetaProperties.Active);
    }

    public Status CurrentStatus
    {
        get => m_currentStatus;
        protected set => PropertySetter(ref m_currentStatus, value, MetaProperties.CurrentStatus);
    }

    public TimeSpan ActiveTimeLeft
    {
        get
        {
            if (!Active)
                return TimeSpan.Zero;

            // Assumes m_lastActivationTime is set whenever Active is true; Nullable.Value throws
            // otherwise.
            var timespan = MetaTimeManager.Instance.utcNow - m_lastActivationTime.Value;

            // For example, a 24h duration activated 20h ago leaves 4h. The result goes negative if
            // read after the period ends but before the timeout runs.
            return m_duration - timespan;
        }
    }

    public string ActiveTimeLeftString => DaysTimeSpanFormatter.Format(ActiveTimeLeft);
    public DateTime? LastActivationTime => m_lastActivationTime;

    #pragma warning restore 649
    

    #endregion

    public void MetaStart()
    {
        WindowType =  Reflection.GetType(m_windowType);
        
        // Only cutscenes entering the Triggered state are forwarded, and the subscription lives as
        // long as the queue manager object.
        CutSceneQueueManager.EarlyInstance.CutScenes.Where(c => c.State == MetaQueueableCutScene.CutSceneState.Triggered)
            .Subscribe(CutSceneTriggered)
            .AddTo(CutSceneQueueManager.EarlyInstance);
    }

    public void Initialize()
    {
        // Called after load to resume the right timer: the rest of the active period, or the rest
        // of the cooldown.
        if (Active)
            PrepareActiveTimer();
        else
            PrepareOffsetTimer();
    }

    protected virtual void CutSceneTriggered(MetaQueueableCutScene cutScene)
    {
        // The start cutscene leaves WaitingForActivation and makes Active true; the end-complete
        // cutscene ends the event.
        if (cutScene == m_startCutScene)
            CurrentStatus = Status.OnUpToDate;
        else if (cutScene == m_endCompleteCutScene)
            Deactivate();
    }

    public virtual bool CanBeActivated()
    {
        if (Active)
            return false;
        
        // After the first run, a missing end time means the run has not ended yet. A cooldown
        // still running also blocks reactivation: an end at 10:00 with a 3h offset checked at
        // 12:00 gives 2h < 3h, so false.
        if (m_everActivated)
        {
            if (m_lastEndTime == null)
                return false;

            var timespan = MetaTimeManager.EarlyInstance.utcNow - m_lastEndTime.Value;
            if (timespan < m_currentTimeOffset)
                return false;
        }
        
        return m_activationConditions.All(condition => condition.IsTrue.Value);
    }

    protected virtual void ActivationTimeout()
    {
        // Guard because both the timer and PrepareActiveTimer can call this after the event has
        // already ended.
        if (!Active)
            return;

        CurrentStatus = Status.OffWaitingTimeOffset;
        // The end time recorded here is the reference point for CanBeActivated and
        // PrepareOffsetTimer.
        m_lastEndTime = MetaTimeManager.Instance.utcNow;
        
        activeTimer?.Dispose();
        Active = false;
    }
    
    private void TimeOffsetEnded()
    {
        // Cooldown finished: the event is ready again and neither timer is needed.
        CurrentStatus = Status.OffReady;
        offsetTimer?.Dispose();
        activeTimer?.Dispose();
    }

    private void PrepareActiveTimer()
    {
        // Without an activation time the remaining period cannot be computed, so no timer is
        // scheduled.
        if (m_lastActivationTime == null)
        {
            Debug.LogError("LastActivationTime is null");
            return;
        }

        // Remaining = duration − elapsed. For example, 24h activated 30h ago gives −6h, so the
        // timeout runs at once instead of scheduling a timer.
        var timeSpan = m_duration - (MetaTimeManager.EarlyInstance.utcNow - m_lastActivationTime.Value);
        if (timeSpan > TimeSpan.Zero)
            activeTimer =
                Observable
                    .Timer(timeSpan)
                    .Subscribe(_ => ActivationTimeout());
        else
            ActivationTimeout();
    }
    
    protected void PrepareOffsetTimer()
    {
        // With no recorded end (the event never ended), there is no cooldown to wait for and the
        // status goes straight to OffReady.
        if (m_currentTimeOffset != null && m_lastEndTime != null)
        {
            // For example, a 3h offset with the end 1h ago schedules a 2h timer; once the offset
            // has fully passed, the status falls through to OffReady.
            var timeSpan = m_currentTimeOffset - (MetaTimeManager.EarlyInstance.utcNow - m_lastEndTime.Value);
            
            if (timeSpan > TimeSpan.Zero)
            {
                CurrentStatus = Status.OffWaitingTimeOffset;
                
                offsetTimer =
                    Observable
                        .Timer(timeSpan)
                        .Subscribe(_ => TimeOffsetEnded());

                return;
            }
        }

        CurrentStatus = Status.OffReady;
    }

    public abstract void Activate();
    public abstract void Deactivate();

    /// <summary>
    /// The Off values mean the event is inactive, WaitingForActivation hides Active, and the
    /// remaining values mark which screen the active event should show.
    /// </summary>
    public enum Status
    {
        OffReady,
        OffWaitingTimeOffset,
        WaitingForActivation,
        ShowBeginningWindow,
        OnUpToDate,
        ShowProgressWindow,
        ShowEndWindow,
    }
}
