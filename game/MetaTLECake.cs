/*
 * Concrete win-levels event. Activate picks a random cooldown, stamps the activation time, starts
 * the duration timer, subscribes to level results and resets progress. It then shows an intro in
 * one of three ways: the event window on a repeat run, a queued start cutscene when
 * QueueStartCutscene is set, or a cutscene forced once the meta screen is idle. Deactivate records
 * the end, starts the cooldown and unsubscribes. ClaimRewards grants the pending stage product
 * through a purchase and ends the event after the final stage.
 */
using System;
using System.Linq;
using AM;
using AM.Utils;
using AM.WindowSystem;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;


public class MetaTLECake : MetaTLEWinLevels
{
    protected override string EventName => "TLECake";
    
    public override void Activate()
    {
        if (Active)
            return;

        var timeSpanMin = (TimeSpan) m_minTimeOffset;
        var timeSpanMax = (TimeSpan) m_maxTimeOffset;
        
            var rand = Rand.uniform;
            // Linear pick between the bounds in ticks. For example, min 1h, max 3h and a 0.5
            // factor from Rand.uniform give 2h.
            var tickValue = (long) ((timeSpanMax - timeSpanMin).Ticks * rand) + timeSpanMin.Ticks;
            m_currentTimeOffset = new TimeSpan(tickValue);

        m_lastActivationTime = MetaTimeManager.Instance.utcNow;

        Active = true;
        
        // Old timers are dropped so a leftover cooldown callback cannot set OffReady during the
        // new active period.
        offsetTimer?.Dispose();
        activeTimer?.Dispose();
        
       
        
        activeTimer =
            Observable
                .Timer(m_duration)
                .Subscribe(_ => ActivationTimeout());

        RegisterToLevelEvents();
        
        ClearProgress();

        // Repeat runs open the event window from the map context and switch to OnUpToDate the
        // first time it closes.
        if (m_everActivated)
        {
            CurrentStatus = Status.ShowBeginningWindow;
            
            WindowQueueManager.EarlyInstance
                .AddAsObservable<MetaWindow_TLECake>(new MetaWindow_TLECake.TLECakeContext(MetaWindow_TLECake.OpenFrom.Map), true)
                .Where(ctx => ctx.State == Window.State.Closed)
                .Take(1)
                .Subscribe(_ => CurrentStatus = Status.OnUpToDate);
        }
        else if (QueueStartCutscene)
        {
            QueueStartCutscene = false;
            // Active stays false until the start cutscene triggers. If the queue manager is not
            // initialized, the cutscene is not queued.
            CurrentStatus = Status.WaitingForActivation;
            if (CutSceneQueueManager.Initialized)
                CutSceneQueueManager.Instance.Add(m_startCutScene);
        }
        else
        {
            CutSceneQueueManager.Instance.StartCoroutine(PlayCutSceneWhenPossible(m_startCutScene));
        }

        // Set only after the branch above, so a first run still takes the cutscene path.
        m_everActivated = true;
    }

    public override void Deactivate()
    {
        // Only logs; deactivation still proceeds.
        if (!Active)
            Debug.Log(name + " - trying to deactivate not active TLE");
        
        Active = false;
        
        m_lastEndTime = MetaTimeManager.Instance.utcNow;
        
        PrepareOffsetTimer();
        
        ClearProgress();

        // Removing a handler that was never added, such as LevelLost when reset-on-loss is off,
        // leaves the event unchanged.
        MetaMatch3Level.LevelWon -= OnLevelWon;
        MetaMatch3Level.LevelLost -= OnLevelLost;
        m_isRegisteredToLevelEvents = false;
    }

    protected override void ActivationTimeout()
    {
        base.ActivationTimeout();
    }
    
    public override void ClaimRewards()
    {
        if (IsRewardPending == null)
            return;

        // IsRewardPending holds the stage index set by UpdateProgress; the stage product is
        // granted through the products purchase flow.
        var rewardToClaimIndex = (int) IsRewardPending;
        
        ProductsController.EarlyInstance.Purchase(m_stageRewards[rewardToClaimIndex]);

        IsRewardPending = null;

        // The last flag is set once the final threshold is reached, so claiming that stage ends
        // the event. Inside the meta scene the cutscene waits for idle; otherwise it is queued.
        if (m_rewardsClaimed.Last() && CutSceneQueueManager.Initialized)
        {
            if (SceneLoader.Instance.InMeta)
                CutSceneQueueManager.Instance.StartCoroutine(PlayCutSceneWhenPossible(m_endCompleteCutScene));
            else 
                CutSceneQueueManager.Instance.Add(m_endCompleteCutScene);

            Deactivate();
        }
    }

}
