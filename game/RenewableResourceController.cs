/*
 * Keeps a resource that refills one unit per fixed interval up to its limit, and can also grant
 * timed unlimited use. Add and Take keep the NextRefillTime on the MetaRenewableResource in step
 * with Count: a value while below the limit, null once full. Each time they set it, they start a
 * refill coroutine on the main-thread dispatcher. That coroutine checks once a second how many
 * whole intervals have passed, adds them and signals ResourceRenewedAsObservable. SetUnlimited
 * pushes UnlimitedEnergyEndTime forward, and a second coroutine clears it once it has passed.
 * Initialize must run first; it starts both coroutines so pending times on loaded state resume.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;
using MetaModel;

public class RenewableResourceController : ResourceController
{
    public                 MetaRenewableResource GetObject()                               { return m_resource as MetaRenewableResource; }
    private         Subject<Unit>         m_resourceRenewed;
    /// <summary>
    /// The subject is created on first request, so renewals raised before anyone subscribes are not
    /// delivered.
    /// </summary>
    public IObservable<Unit> ResourceRenewedAsObservable() { return m_resourceRenewed ?? (m_resourceRenewed = new Subject<Unit>()); }

    /// <summary>
    /// RefillTime is in seconds and is rounded to whole seconds, so 90.4 gives a 90 second
    /// interval.
    /// </summary>
    private TimeSpan RefillTimeSpan { get { return new TimeSpan(0, 0, Mathf.RoundToInt(GetObject().RefillTime)); } }

    public override void Initialize(MetaResource resource)
    {
        base.Initialize(resource);

        RefreshTimers();
    }

    protected override bool HandleMissingResource(int count)
    {
        // For lives this only compares counts and opens no window. A missing resource object
        // counts as not enough.
        if(Type == MetaResourceType.Lives)
        {
            var lives = GetObject();

            if(lives == null)
                return true;

            return lives.Count < count;
        }

        return base.HandleMissingResource(count);
    }

    public DateTime? LastRefillTime()
    {
        var obj = GetObject();
        // Start of the current interval: with the next refill due at T and RefillTime 600, this
        // gives T minus 600 seconds. It is null when no refill is pending.
        return obj.NextRefillTime?.AddSeconds(- obj.RefillTime);
    }

    public float RefillProgress()
    {
        var obj = GetObject();
        // Fraction of the current interval already elapsed: RefillTime 600 with 150 seconds left
        // gives (600 - 150) / 600 = 0.75.
        return (obj.RefillTime - (float)obj.NextRefillTimeSpan.TotalSeconds) / obj.RefillTime;
    }

    public TimeSpan MaxRefillTimeSpan
    {
        get
        {
            var obj = GetObject();
            // Time until full is the rest of the current interval plus one full interval per
            // further missing unit. For Limit 5, Count 2, 100 s left and a 600 s interval: 100 +
            // 600 * 2 = 1300 s.
            return obj.NextRefillTimeSpan + TimeSpan.FromTicks(RefillTimeSpan.Ticks * Mathf.Max(0, obj.Limit.Value - obj.Count - 1));
        }
    }

    public bool MaxCapacityReached()
    {
        var obj = GetObject();
        return obj.Count >= obj.Limit;
    }

    public override bool Add(int value)
    {
        if(!base.Add(value))
            return false;

        var obj = GetObject();

        // A successful add that still leaves the count below the limit starts a timer if none
        // runs. With no Limit the comparison is false, so no timer starts.
        if(!obj.NextRefillTime.HasValue && obj.Count < obj.Limit)
        {
            obj.NextRefillTime = AM.Singleton<MetaTimeManager>.Instance.utcNow.AddSeconds(obj.RefillTime);
            RefreshRefillTimer();
        }

        if(obj.Count >= obj.Limit)
            obj.NextRefillTime = null;

        return true;
    }

    public override bool Take(int value)
    {
        if(!base.Take(value))
            return false;

        var obj = GetObject();

        // In unlimited mode the base Take succeeded without lowering Count, so no refill is
        // needed.
        if(obj.UnlimitedEnergy)
            return true;

        // A running timer keeps its schedule; spending more does not restart the interval.
        if(obj.NextRefillTime.HasValue)
            return true;

        obj.NextRefillTime = AM.Singleton<MetaTimeManager>.Instance.utcNow.AddSeconds(obj.RefillTime);
        RefreshRefillTimer();

        return true;
    }

    #region Coroutines

    /// <summary>
    /// The value is in minutes. Time still left is extended, so 10 minutes left plus 30 ends 40
    /// minutes from now; an expired end time restarts from now.
    /// </summary>
    public void SetUnlimited(int value)
    {
        var obj = GetObject();

        if(obj == null)
            return;

        if(obj.UnlimitedEnergyEndTime.HasValue)
        {
            if(obj.UnlimitedEnergyEndTime < AM.Singleton<MetaTimeManager>.Instance.utcNow)
                obj.UnlimitedEnergyEndTime = null;
        }

        var now = obj.UnlimitedEnergyEndTime ?? AM.Singleton<MetaTimeManager>.Instance.utcNow;
        obj.UnlimitedEnergyEndTime = now.AddMinutes(value);

        RefreshUnlimitedTimer();
    }

    protected override bool CanTakeForFree()
    {
        return GetObject().UnlimitedEnergy;
    }

    private void RefreshTimers()
    {
        RefreshRefillTimer();
        RefreshUnlimitedTimer();
    }

    private void RefreshRefillTimer()
    {
        MainThreadDispatcher.StartEndOfFrameMicroCoroutine(RefillCoroutine());
    }

    private void RefreshUnlimitedTimer()
    {
        MainThreadDispatcher.StartEndOfFrameMicroCoroutine(UnlimitedEnergyCoroutine());
    }

    private IEnumerator RefillCoroutine()
    {
        var obj = GetObject();

        if(obj == null)
            yield break;

        if(!obj.Limit.HasValue)
            yield break;

        // The loop runs while a refill is pending, about once a second.
        while(obj.NextRefillTime.HasValue)
        {
            int countMissing = obj.Limit.Value - obj.Count;

            if(countMissing <= 0)
            {
                obj.NextRefillTime = null;
                yield break;
            }
            
            // Whole intervals since the current one began: 1300 s passed with a 600 s interval
            // gives 2.
            var secPassed = (AM.Singleton<MetaTimeManager>.Instance.utcNow - LastRefillTime().Value).TotalSeconds;
            var avSec = RefillTimeSpan.TotalSeconds;
            var countRefilled = Mathf.FloorToInt((float)(secPassed / avSec));
            
            // Enough intervals have passed to fill up, so Count rises only to the limit and the
            // timer stops.
            if (countRefilled >= countMissing)
            {
                obj.Count += countMissing;
                obj.NextRefillTime = null;

                m_resourceRenewed?.OnNext(Unit.Default);
                
                yield break;
            }

            if(countRefilled > 0)
            {
                obj.Count += countRefilled;

                // NextRefillTime moves forward only by the whole intervals used, so partial
                // progress is kept. With 1300 s past it moves 1200 s, leaving 100 s into the new
                // interval.
                obj.NextRefillTime = obj.NextRefillTime + TimeSpan.FromSeconds(RefillTimeSpan.TotalSeconds * countRefilled);

                m_resourceRenewed?.OnNext(Unit.Default);
            }
            
            // Waits about one second on a UniRx timer, polled once per frame.
            var awaiter = Observable.Timer(TimeSpan.FromSeconds(1)).GetAwaiter();
            while(!awaiter.IsCompleted)
                yield return null;
        }
    }

    private IEnumerator UnlimitedEnergyCoroutine()
    {
        var obj = GetObject();

        if(obj == null)
            yield break;

        while(obj.UnlimitedEnergyEndTime.HasValue)
        {
            // Past the end time, the end time is cleared and the loop stops.
            if(AM.Singleton<MetaTimeManager>.Instance.utcNow > obj.UnlimitedEnergyEndTime)
            {
                obj.UnlimitedEnergyEndTime = null;
                yield break;
            }

            var awaiter = Observable.Timer(TimeSpan.FromSeconds(1)).GetAwaiter();
            while(!awaiter.IsCompleted)
                yield return null;
        }
    }

    #endregion

    #region Cheats

    public override void CheatAdd(int value)
    {
        base.CheatAdd(value);

        var obj = GetObject();

        // Same timer handling as Add, applied after the unchecked cheat add.
        if(!obj.NextRefillTime.HasValue && obj.Count < obj.Limit)
        {
            obj.NextRefillTime = AM.Singleton<MetaTimeManager>.Instance.utcNow.AddSeconds(obj.RefillTime);
            RefreshRefillTimer();
        }

        if(obj.Count >= obj.Limit)
            obj.NextRefillTime = null;
    }

    public override void CheatTake(int value)
    {
        base.CheatTake(value);

        var obj = GetObject();

        // Same timer handling as Take: none while unlimited or while a timer already runs.
        if(obj.UnlimitedEnergy)
            return;

        if(obj.NextRefillTime.HasValue)
            return;

        obj.NextRefillTime = AM.Singleton<MetaTimeManager>.Instance.utcNow.AddSeconds(obj.RefillTime);
        RefreshRefillTimer();
    }

    #endregion
}
