/*
 * Abstract event that counts wins on the listed level paths toward cumulative stage thresholds.
 * Each time a threshold is reached, UpdateProgress flags that stage and records its index as the
 * pending reward, which the subclass's ClaimRewards consumes. MetaAwake resets all progress, and
 * MetaStart builds the cumulative thresholds, re-subscribes to level results if the event is
 * already active, and hooks an app restart to unsubscribe. Losing a listed level can optionally
 * reset the win count to zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.MetaSystem;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using UnityEngine;

public abstract class MetaTLEWinLevels : MetaTLE
{
    protected abstract string EventName { get; }

    /// <summary>
    /// Wins needed per stage; MetaStart turns them into running totals.
    /// </summary>
    [SerializeField] private int[] m_winLvlCountStages;

    /// <summary>
    /// Must match m_winLvlCountStages in length, because m_rewardsClaimed is sized from this array
    /// but compared against the thresholds.
    /// </summary>
    [SerializeField, ValidateInput("@m_stageRewards.Length == m_winLvlCountStages.Length", null, InfoMessageType.Error)]
    protected MetaModel.MetaProduct[] m_stageRewards;

    [SerializeField] private bool m_resetProgressOnLostLevel;

    /// <summary>
    /// Only levels whose Path is in this list change progress.
    /// </summary>
    [SerializeField, CollectionNotNull] protected List<MetaLevelPath> m_path;
    
    [MetaData(0), ShowInInspector, BoxGroup("MetaData")] protected int m_progress;
    [MetaData, ShowInInspector, BoxGroup("MetaData")] protected bool[] m_rewardsClaimed;
    
    [MetaData, BoxGroup("MetaData")] private int? m_isRewardPending;
    
    /// <summary>
    /// Running totals: stages {3,5,2} give {3,8,10}.
    /// </summary>
    private int[] m_progressStageEndValues;

    protected bool m_isRegisteredToLevelEvents;

    public abstract void ClaimRewards();

    #region Properties

    /// <summary>
    /// Null until MetaStart builds the thresholds. For example, progress 4 against a last threshold
    /// of 10 gives 0.4.
    /// </summary>
    public float? ProgressNorm => (float) m_progress / m_progressStageEndValues?.Last();

    public int Progress => m_progress;
    public MetaModel.MetaProduct[] StageRewards => m_stageRewards;
    public bool[] RewardsClaimed => m_rewardsClaimed;
    public int[] ProgressStageEndValues => m_progressStageEndValues;
    public int[] WinLvlCountStages => m_winLvlCountStages;
    
    public int? IsRewardPending
    {
        get => m_isRewardPending;
        set => m_isRewardPending = value;
    }
    
    /// <summary>
    /// Not persisted. It counts wins since the last reset and is cleared on a loss and by
    /// ClearProgress.
    /// </summary>
    public int PendingProgress { get; set; }
    public List<MetaLevelPath> Path => m_path;

    #endregion

    [UsedImplicitly]
    protected void MetaAwake()
    {
        m_isRegisteredToLevelEvents = false;
        
        IsRewardPending = null;

        m_everActivated = false;
        ClearProgress();
    }
    
    [UsedImplicitly]
    protected new void MetaStart()
    {
        base.MetaStart();
        
        m_progressStageEndValues = new int[m_winLvlCountStages.Length];

        var end = 0;
        for (int i = 0; i < m_winLvlCountStages.Length; i++)
        {
            // Each entry adds its stage count to the previous total.
            m_progressStageEndValues[i] = end + m_winLvlCountStages[i];
            end = m_progressStageEndValues[i];
        }


        // Restores level subscriptions for an event already active after load.
        if (Active)
            RegisterToLevelEvents();
        
        App.OnWillRestart += HandleWillRestart;
    }
    
    protected void RegisterToLevelEvents()
    {
        // Prevents double subscription, which would count every win twice.
        if (m_isRegisteredToLevelEvents)
            return;
        
        m_isRegisteredToLevelEvents = true;
        MetaMatch3Level.LevelWon += OnLevelWon;

        if (m_resetProgressOnLostLevel)
            MetaMatch3Level.LevelLost += OnLevelLost;
    }
    
    protected void OnLevelLost(MetaMatch3Level obj)
    {
        if (Active)
        {
            if (!m_path.Contains(obj.Path))
                return;
            
            // Only the counters reset. Stage flags stay set, so stages already passed are not
            // awarded again.
            m_progress = 0;
            PendingProgress = 0;
            CurrentStatus = Status.ShowProgressWindow;
        }
        else
            Debug.Log($"TLEWinLevels: {name} is not active but is subscribed to WinLevel event");
    }
    
    protected virtual void OnLevelWon(MetaMatch3Level obj)
    {
        if (Active)
        {
            if (!m_path.Contains(obj.Path))
                return;
            
            ++m_progress;
            ++PendingProgress;
            UpdateProgress();
        }
        else
            Debug.Log($"TLEWinLevels: {name} is not active but is subscribed to WinLevel event");
    }

    private void UpdateProgress()
    {
        for (int i = 0; i < m_rewardsClaimed.Length; i++)
        {
            // Flags every reached stage not yet flagged. If several are reached at once,
            // IsRewardPending ends on the highest index.
            if (m_rewardsClaimed[i] == false && m_progress >= m_progressStageEndValues[i])
            {
                IsRewardPending = i;
                m_rewardsClaimed[i] = true;
            }
        }

        // Reaching the final threshold leaves the status unchanged here.
        if (m_progress < m_progressStageEndValues.Last())
            CurrentStatus = Status.OnUpToDate;
    }

    protected override void ActivationTimeout()
    {
        // Progress is cleared before the base timeout marks the event ended.
        ClearProgress();
        base.ActivationTimeout();
    }

    /// <summary>
    /// Waits for the meta window queue to go idle, then forces the cutscene to play.
    /// </summary>
    protected IEnumerator PlayCutSceneWhenPossible(MetaQueueableCutScene cutScene)
    {
        yield return WindowQueueManager.Instance.WaitForMetaIdle();
        
        CutSceneQueueManager.EarlyInstance.ForcePlay(cutScene);
    }
    
    /// <summary>
    /// First unflagged stage index, or 0 when all stages are flagged or there are none.
    /// </summary>
    public int GetRewardToClaimIndex()
    {
        var rewardIndexToClaim = 0;
        for (int i = 0; i < m_rewardsClaimed.Length; i++)
        {
            if (m_rewardsClaimed[i] == false)
            {
                rewardIndexToClaim = i;
                break;
            }
        }

        return rewardIndexToClaim;
    }
    
    protected virtual void ClearProgress()
    {
        m_progress = 0;
        IsRewardPending = null;
        PendingProgress = 0;
        
        // Reallocated to the reward count, so every stage starts unflagged.
        m_rewardsClaimed = new bool[m_stageRewards.Length];
            
        for (int i = 0; i < m_rewardsClaimed.Length; i++)
            m_rewardsClaimed[i] = false;
    }
    
    
    private void HandleWillRestart(RestartMode mode)
    {
        // One-shot: removes itself and the level handlers, but leaves m_isRegisteredToLevelEvents
        // unchanged.
        App.OnWillRestart -= HandleWillRestart;

        if (m_isRegisteredToLevelEvents)
        {
            MetaMatch3Level.LevelWon -= OnLevelWon;
            if (m_resetProgressOnLostLevel)
                MetaMatch3Level.LevelLost -= OnLevelLost;
        }
    }
}
