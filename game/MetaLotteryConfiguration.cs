/*
 * Holds the lottery settings from the Lottery workbook, such as prizes, timings and attempt
 * limits, plus the player's saved lottery state: the daily attempt count, the next refill time and
 * the next daily reset. At meta start it is locked only if it is configured as initially locked
 * and its unlock quest is not completed. While locked, it listens to the quest's state. When the
 * quest's state unlocks it, the lottery window is opened when possible in the meta scene or added
 * to the window queue otherwise. Each meta update resets the daily attempts once the daily renew
 * time has passed.
 */
using AM.MetaSystem;
using MetaModel;
using JetBrains.Annotations;
using UniRx;
using Sirenix.OdinInspector;
using UnityEngine;
using System;
using Debug = UnityEngine.Debug;
using Workbook = AM.Workbook;

[Workbook.WorkbookLoad("Lottery")]
[Workbook.WorkbookAssetPath("Lottery")]
public class MetaLotteryConfiguration : MetaObject, ILockable
{
    [SerializeField] private bool m_initiallyLocked;

    [SerializeField, CollectionNotNull] private MetaModel.MetaProduct[] m_basePrizes;
    [SerializeField, CollectionNotNull] private MetaModel.MetaProduct[] m_bonusPrizes;

    [SerializeField, ValidateCount(0, Operators.Greater, null, InfoMessageType.Error)] private int m_lotteryRenewTime;

    [SerializeField, Required] private MetaQuest m_unlockQuest;

    [SerializeField, ValidateCount(0, Operators.Greater, null, InfoMessageType.Error)] private int m_attemptsToGetBigReward;

    [SerializeField, ValidateCount(0, Operators.Greater, null, InfoMessageType.Error)] private int m_maximumDailyAttempts;

    private bool m_locked;

    /// <summary>
    /// <see cref="LockableMetaProvider"/> will not call this method of this component,
    /// because we don't want this lock to be owned by <see cref="Lockable"/> object
    /// </summary>
    public bool InitiallyLocked => m_initiallyLocked;

    public MetaModel.MetaProduct[] BasePrizes => m_basePrizes;
    public MetaModel.MetaProduct[] BonusPrizes => m_bonusPrizes;

    public int LotteryRenewTime => m_lotteryRenewTime;

    public int AttemptsToGetBigReward => m_attemptsToGetBigReward;

    /// <summary>
    /// After lottery is unlocked, you still may need to wait a bit until it can be used
    /// </summary>
    public bool Locked
    {
        get => m_locked;
        set => PropertySetter(ref m_locked, value, MetaProperties.Locked);
    }

    public bool LockedSaved
    {
        set => Locked = value;
    }

    [MetaData] private DateTime? m_nextRenewTime;

    public DateTime? NextRefillTime
    {
        get => m_nextRenewTime;
        set => PropertySetter(ref m_nextRenewTime, value, MetaProperties.NextRefillTime);
    }

    public bool WatchedAdvert { get; set; }

    public TimeSpan TimeLeft
    {
        get
        {
            // Once the daily attempts are used up, this counts down to the daily reset instead of
            // the next refill. For example, at 22:00 with the limit reached and the reset at
            // midnight, it returns 2 hours. A null or past time gives zero.
            var nextTimeToRefill = DailyAttempts >= m_maximumDailyAttempts ? NextDailyRenewTime : NextRefillTime;

            if (nextTimeToRefill == null || nextTimeToRefill < MetaTimeManager.Instance.localNow)
                return new TimeSpan();

            return nextTimeToRefill.Value - MetaTimeManager.Instance.localNow;
        }
    }

    [MetaData] private int m_dailyAttempts;

    public int DailyAttempts
    {
        get => m_dailyAttempts;
        set => PropertySetter(ref m_dailyAttempts, value, MetaProperties.DailyAttempts);
    }

    public bool AreDailyAttemptsUsed()
    {
        return DailyAttempts >= m_maximumDailyAttempts;
    }

    [MetaData] private DateTime m_nextDailyRenewTime;

    public DateTime NextDailyRenewTime
    {
        get => m_nextDailyRenewTime;
        set => PropertySetter(ref m_nextDailyRenewTime, value, MetaProperties.NextDailyRenewTime);
    }

    public static readonly Subject<Unit> OnSpin = new Subject<Unit>();

    private bool IsUnlockQuestCompleted()
    {
        // A missing quest counts as not completed, so a lottery that is initially locked stays
        // locked.
        if (m_unlockQuest == null)
            return false;

        return m_unlockQuest.IsFinished || m_unlockQuest.IsDone;
    }

    [UsedImplicitly]
    protected void MetaStart()
    {
        // If the lottery is not initially locked it starts unlocked whatever the quest state is.
        // The field is assigned directly, not through the Locked setter.
        m_locked = !IsUnlockQuestCompleted() && InitiallyLocked;

        if (m_locked && m_unlockQuest != null)
        {
            // The listener is added only when the lottery starts locked, but OnDestroy removes it
            // whenever a quest is set.
            MetaDispatcher.AddObjectPropertyDependency(m_unlockQuest, MetaProperties.QuestState, OnUnlockQuestStateChanged);
        }
    }

    private void OnDestroy()
    {
        if (m_unlockQuest != null)
        {
            MetaDispatcher.RemObjectPropertyDependency(m_unlockQuest, MetaProperties.QuestState, OnUnlockQuestStateChanged);
        }
    }

    private void OnUnlockQuestStateChanged()
    {
        bool isPreviousLocked = m_locked;
        // Unlike MetaStart, this ignores InitiallyLocked. The previous value is captured so the
        // window opens only on a locked-to-unlocked transition, not on later quest state changes.
        Locked = !IsUnlockQuestCompleted();

        if (isPreviousLocked && !Locked)
        {
            if (SceneLoader.EarlyInstance.InMeta)
            {
                AM.Singleton<WindowQueueManager>.EarlyInstance.OpenWhenPossible<MetaWindow_Lottery>(new LotteryWindowContext(this));
            }
            else
            {
                AM.Singleton<WindowQueueManager>.EarlyInstance.Add<MetaWindow_Lottery>(new LotteryWindowContext(this));
            }
        }
    }

    [UsedImplicitly]
    protected void MetaUpdate()
    {
        // A saved time that was never set is DateTime's default minimum, so the first update
        // always resets the count and sets a renew time.
        if (MetaTimeManager.Instance.localNow > NextDailyRenewTime)
        {
            // The field is written directly rather than through the DailyAttempts property.
            m_dailyAttempts = 0;

            var timeNow = MetaTimeManager.Instance.localNow;
            // The next reset is the coming local midnight. For example, at 15:30 on any day it
            // becomes 00:00 of the following day.
            NextDailyRenewTime = new DateTime(timeNow.Year, timeNow.Month, timeNow.Day).AddDays(1);
        }
    }
}
