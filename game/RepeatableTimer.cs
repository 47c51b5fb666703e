/*
 * Counts down to FinishTime on a fixed tick, measured against MetaTimeManager's local clock, and
 * publishes the time left on each tick. Start subscribes to pause events and calls Reset, which
 * begins a new cycle of CycleDuration if the previous one has run out and then starts the tick
 * interval. When a tick finds no time left, it publishes zero, starts a new cycle and signals
 * OnCycleCompleted, then stops unless Repeatable is set. Stop disposes the tick and pause
 * subscriptions, and an app restart also disposes both subjects.
 */
using System;
using AM;
using UniRx;

public class RepeatableTimer
{
    /// <summary>
    /// The first placeholder uses three format sections: a positive hour count is printed followed
    /// by a colon, while zero or negative prints nothing. So (1, 5, 9) formats as "1:05:09" and (0,
    /// 5, 9) as "05:09".
    /// </summary>
    public const string Format = "{0:#:;;}{1:00}:{2:00}";

    public enum Accuracy
    {
        Milliseconds,
        Seconds,
        Minutes,
        Hours
    }

    public int Interval { get; set; } = 1;
    public Accuracy TimerAccuracy { get; set; } = Accuracy.Seconds;

    private readonly Subject<TimeSpan> m_timer;
    private Subject<Unit> m_onCycleCompleted;
    private IDisposable m_disposableTimer;
    private CompositeDisposable m_disposables;

    /// <summary>
    /// Repeat timer
    /// </summary>
    public TimeSpan CycleDuration { get; set; }

    public DateTime StartTime { get; set; }
    public DateTime FinishTime { get; set; }
    public TimeSpan TimeLeft { get; private set; }

    /// <summary>
    /// Repeat timer
    /// </summary>
    public bool Repeatable { get; set; }

    public IObservable<TimeSpan> AsObservable()
    {
        return m_timer;
    }

    /// <summary>
    /// Repeat timer
    /// </summary>
    public IObservable<Unit> OnCycleCompleted()
    {
        // The subject is created on first request; cycle completions before that are not reported.
        return m_onCycleCompleted ?? (m_onCycleCompleted = new Subject<Unit>());
    }

    public RepeatableTimer()
    {
        m_timer = new Subject<TimeSpan>();
        App.OnWillRestart += OnWillRestart;
    }

    public void Start()
    {
        // A second Start without Stop throws; Stop clears m_disposables, so the timer can be
        // started again afterwards.
        if (m_disposables != null)
            throw new Exception("Timer already started");

        m_disposables = new CompositeDisposable();

        MainThreadDispatcher.OnApplicationPauseAsObservable()
            .Subscribe(ApplicationPause)
            .AddTo(m_disposables);
        Reset();
    }

    public void Stop()
    {
        m_disposableTimer?.Dispose();
        m_disposableTimer = null;
        m_disposables?.Dispose();
        m_disposables = null;
    }

    private void ApplicationPause(bool pauseStatus)
    {
        // On resume, the deadline is checked at once, so a cycle that ran out in the background
        // completes and the tick restarts.
        if (!pauseStatus)
            Reset();
    }
    
    private void Reset()
    {
        // FinishTime defaults to DateTime.MinValue, so unless it has been set, the first Reset
        // starts a cycle and raises OnCycleCompleted.
        if (IsRunOut())
        {
            ResetTimeStamps();
            m_onCycleCompleted?.OnNext(Unit.Default);
        }

        SetTimer();
    }

    private void SetTimer()
    {
        m_disposableTimer?.Dispose();
        var interval = GetInterval();
        // Observable.Interval waits one full interval before its first tick; ticks run on the main
        // thread and ignore time scale.
        m_disposableTimer = Observable.Interval(interval, Scheduler.MainThreadIgnoreTimeScale)
            .Subscribe(t => Tick());
    }

    private void Tick()
    {
        // Ticks that arrive before MetaTimeManager is ready are skipped.
        if (!Singleton<MetaTimeManager>.Initialized)
            return;
        
        TimeLeft = FinishTime - Singleton<MetaTimeManager>.Instance.localNow;
        
        // With a CycleDuration of 10 s started at t = 0, a tick at t = 4 publishes 6 s. The first
        // tick at or after t = 10 publishes zero and starts the next cycle from that moment.
        if (TimeLeft <= TimeSpan.Zero)
        {
            m_timer.OnNext(TimeSpan.Zero);
            ResetTimeStamps();
            m_onCycleCompleted?.OnNext(Unit.Default);
            
            if (!Repeatable)
                Stop();
        }
        else
        {
            m_timer.OnNext(TimeLeft);
        }
    }

    private void ResetTimeStamps()
    {
        TimeLeft = CycleDuration;
        // New cycles start from the current time, not from the old FinishTime, so a late tick
        // shifts the schedule.
        StartTime = Singleton<MetaTimeManager>.EarlyInstance.localNow;
        FinishTime = StartTime.Add(TimeLeft);
    }

    private bool IsRunOut()
    {
        return FinishTime <= Singleton<MetaTimeManager>.EarlyInstance.localNow;
    }

    /// <summary>
    /// Interval is counted in units of TimerAccuracy; for example, 1 with Seconds ticks every
    /// second, and 250 with Milliseconds ticks four times a second.
    /// </summary>
    private TimeSpan GetInterval()
    {
        switch (TimerAccuracy)
        {
            case Accuracy.Milliseconds:
                return TimeSpan.FromMilliseconds(Interval);
            case Accuracy.Seconds:
                return TimeSpan.FromSeconds(Interval);
            case Accuracy.Minutes:
                return TimeSpan.FromMinutes(Interval);
            case Accuracy.Hours:
                return TimeSpan.FromHours(Interval);
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public void ForceReset()
    {
        // Clearing FinishTime makes IsRunOut true, so a full new cycle starts and OnCycleCompleted
        // fires.
        FinishTime = default;
        Reset();
    }

    /// <summary>
    /// After a restart the subjects are disposed, so the timer publishes nothing more.
    /// </summary>
    private void OnWillRestart(RestartMode restartMode)
    {
        Stop();
        m_timer?.Dispose();
        m_onCycleCompleted?.Dispose();
        App.OnWillRestart -= OnWillRestart;
    }

    ~RepeatableTimer()
    {
        Stop();
    }
}
