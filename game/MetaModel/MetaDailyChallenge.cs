/*
 * Runs a timed daily challenge: a fixed number of challenge-path levels, played from their own
 * life pool. The challenge ends when every level is won, the lives run out or the deadline passes.
 * Initialize restores a saved challenge at startup and Activate starts a new one; both arm a UniRx
 * timer and subscribe to the static MetaMatch3Level begin, won and lost events, and
 * CleanUpAfterChallenge undoes both. The state moves from NeverActive through Tutorial and
 * FirstActivation to On, then to Summary when a challenge ends, and to Off once the summary is
 * handled; later challenges pass through Activation instead. When a challenge times out with its
 * prize unopened, the next one starts only after the challenge chest reports Opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.Extensions;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.Utils;
using AM.Workbook;
using JetBrains.Annotations;
using Sirenix.Utilities;
using UniRx;
using UnityEngine;

namespace MetaModel
{
    [WorkbookLoad("DailyChallenge")]
    [WorkbookAssetPath("DailyChallenge")]
    public class MetaDailyChallenge : MetaObject
    {
        /// <summary>
        /// Life pool used only by challenge levels; each new challenge adds a full Limit's worth of
        /// lives, and the reminders compare the count against that Limit.
        /// </summary>
        [SerializeField]
        private MetaResource m_challengeLives;

        [SerializeField]
        private int m_levelCount;

        [SerializeField]
        private MetaRandomContentChest m_challengeChest;

        [SerializeField]
        private MetaRandomContentChest m_starChest;

        /// <summary>
        /// Read by the variants when they pick random templates: only main-path levels numbered
        /// above this value are eligible.
        /// </summary>
        [SerializeField]
        private int m_mainPathIncludeFrom;

        /// <summary>
        /// Main-path levels must also lie more than this many levels below the player's current
        /// main-path level to be eligible as templates.
        /// </summary>
        [SerializeField]
        private int m_mainPathMinOffsetFromCurrent;

        /// <summary>
        /// Indexed by m_currentChallengeNumber before it is incremented, so with two entries
        /// challenges 0 and 1 use them in order, and random selection starts from the third
        /// challenge.
        /// </summary>
        [SerializeField]
        private MetaDailyChallengeVariant[] m_predefinedFirstChallenges;

        /// <summary>
        /// Added to the date part of the deadline, so every challenge ends at the same time of day
        /// whatever time it started.
        /// </summary>
        [SerializeField]
        private TimeSpanSerialized m_restartTime;

        [SerializeField]
        private TimeSpanSerialized m_duration;

        [SerializeField]
        [CollectionNotNull]
        private List<MetaDailyChallengeVariant> m_variants;

        [SerializeField]
        private MetaCondition[] m_unlockConditions;

        [SerializeField]
        private MetaQueueableCutScene m_tutorialCutScene;

        /// <summary>
        /// Zero-based index of the next level to play; it equals m_levelCount once the challenge is
        /// won.
        /// </summary>
        [MetaData]
        private int m_currentLevelNumber;

        [MetaData]
        private int m_currentChallengeNumber;

        [MetaData]
        private MetaDailyChallengeVariant m_currentVariant;

        [MetaData]
        private State m_state;

        [MetaData]
        private DateTimeSerialized m_currentChallengeTimeUp;

        /// <summary>
        /// Counts challenge-level starts in the current challenge; a value of zero when the next
        /// challenge begins resets the day streak.
        /// </summary>
        [MetaData]
        private int m_tries;

        /// <summary>
        /// When set, the first try of the challenge adds nothing to the streak counters.
        /// </summary>
        [MetaData]
        private bool m_startedByManualReset;

        [MetaData]
        private DateTimeSerialized m_unlockTime;

        [MetaData]
        private int m_daysStreak;

        [MetaData]
        private int m_daysWithMinOneTry;

        [MetaData]
        private bool m_showedNoTriesReminder;

        [MetaData]
        private bool m_showedNoMainPathLivesReminder;

        /// <summary>
        /// Set when a timeout finds the prize unopened; the chest-state handler clears it and
        /// starts the next challenge.
        /// </summary>
        [MetaData]
        private bool m_nextChallengeImmediate;

        /// <summary>
        /// Keeps the level-event subscriptions from being added or removed twice.
        /// </summary>
        private bool m_registered;

        /// <summary>
        /// True from a challenge level's begin until it finishes; a timeout that fires during this
        /// time is deferred until the level ends.
        /// </summary>
        private bool m_duringChallengeLevel;

        protected IDisposable m_activeTimer;

        /// <summary>
        /// True in FirstActivation, Activation and On; false in every other state.
        /// </summary>
        public bool Active
        {
            get
            {
                if (DailyChallengeState != State.FirstActivation && DailyChallengeState != State.Activation)
                {
                    return DailyChallengeState == State.On;
                }
                return true;
            }
        }

        public bool EverActivated => DailyChallengeState != State.NeverActive && DailyChallengeState != State.Tutorial;

        public MetaCondition[] UnlockConditions => m_unlockConditions;

        public bool Won => m_currentLevelNumber >= m_levelCount;

        public bool NoMoreLives => m_challengeLives.Count <= 0;

        public bool HasChallengePrizeToClaim
        {
            get
            {
                if (Won)
                {
                    return m_challengeChest.ChestState != MetaRandomContentChest.State.Opened;
                }
                return false;
            }
        }

        public bool HasStarPrizeToClaim
        {
            get
            {
                if (m_starChest != null)
                {
                    return m_starChest.ChestState == MetaRandomContentChest.State.ReadyToBeOpened;
                }
                return false;
            }
        }

        public State DailyChallengeState
        {
            get
            {
                return m_state;
            }
            protected set
            {
                // Entering FirstActivation records the unlock time and resets the star chest, so
                // star progress starts fresh on first use.
                PropertySetter(ref m_state, value, MetaProperties.DailyChallengeState, "DailyChallengeState");
                if (value == State.FirstActivation)
                {
                    m_unlockTime = Singleton<MetaTimeManager>.EarlyInstance.localNow;
                    m_starChest.ResetState();
                }
            }
        }

        public bool AnimateProgress { get; private set; }

        public int MainPathIncludeFrom => m_mainPathIncludeFrom;

        public int MainPathOffsetFromCurrent => m_mainPathMinOffsetFromCurrent;

        public int LevelCount => m_levelCount;

        public MetaDailyChallengeVariant CurrentVariant => m_currentVariant;

        /// <summary>
        /// Shown 1-based and clamped, so a won challenge with 5 levels and an index of 5 displays
        /// "5" rather than "6".
        /// </summary>
        public string NextLevelNumberString => Mathf.Clamp(m_currentLevelNumber + 1, 1, m_levelCount).ToString();

        public string ActiveTimeLeftString
        {
            get
            {
                // Once the deadline has passed, the display shows zero instead of a negative time.
                TimeSpan timeSpan = (DateTime)m_currentChallengeTimeUp - Singleton<MetaTimeManager>.EarlyInstance.localNow;
                if (timeSpan < TimeSpan.Zero)
                {
                    timeSpan = TimeSpan.Zero;
                }
                return DaysTimeSpanFormatter.Format(timeSpan);
            }
        }

        public MetaRandomContentChest ChallengeChest => m_challengeChest;

        public MetaRandomContentChest StarChest => m_starChest;

        public int CurrentLevelNumber => m_currentLevelNumber;

        [UsedImplicitly]
        protected void MetaStart()
        {
            // These runtime flags are not saved, so they are reset on every start before any level
            // events arrive.
            m_registered = false;
            m_duringChallengeLevel = false;
            App.OnWillRestart += OnAppWillRestart;
            // Watches the challenge chest so that opening a pending prize can start the next
            // challenge.
            MetaDispatcher.AddObjectPropertyDependency(m_challengeChest, MetaProperties.ChestState, OnChallengeChestStateChange);
        }

        private void OnChallengeChestStateChange()
        {
            // Starts the next challenge only when a timeout deferred it while the prize was
            // unopened.
            if (m_challengeChest.ChestState == MetaRandomContentChest.State.Opened && m_nextChallengeImmediate)
            {
                m_nextChallengeImmediate = false;
                Activate(false);
            }
        }

        private void OnDestroy()
        {
            MetaDispatcher.RemObjectPropertyDependency(m_challengeChest, MetaProperties.ChestState, OnChallengeChestStateChange);
        }

        private void OnAppWillRestart(RestartMode obj)
        {
            // Unsubscribes itself first, so a restart runs the cleanup only once.
            App.OnWillRestart -= OnAppWillRestart;
            CleanUpAfterChallenge();
        }

        public void Initialize()
        {
            // A challenge that was never activated does nothing here and waits for Activate.
            if (EverActivated)
            {
                // Tutorial at startup means the cutscene had not moved the state on to
                // FirstActivation, so it is queued again.
                if (DailyChallengeState == State.Tutorial)
                {
                    PlayCutscene();
                }
                // A true result means the deadline had already passed and ChallengeTimeout has
                // ended the challenge and possibly started a new one. Inactive states do not
                // listen for level events.
                if (InitializeChallengeTimer() || !Active)
                {
                    return;
                }
                RegisterToMatch3LevelEvents();
                // Ends a restored challenge whose life pool is already empty.
                if (NoMoreLives)
                {
                    OnNoMoreChallengeLives();
                }
            }
        }

        public void Activate(bool manualReset)
        {
            if (Active)
            {
                Debug.LogError("MetaDailyChallenge - challenge is already active");
            }
            // The first activation goes through the cutscene, which sets Tutorial and later
            // FirstActivation; the new challenge is set up straight away either way.
            if (DailyChallengeState == State.NeverActive)
            {
                PlayCutscene();
            }
            else
            {
                DailyChallengeState = State.Activation;
            }
            InitializeNewChallenge(manualReset);
        }

        public void SetSummaryStateHandled()
        {
            if (DailyChallengeState != State.Summary)
            {
                Debug.LogError("DCh - tried to set state to off from incorrect state");
            }
            // The state stays at Summary while a won challenge's chest is still unopened.
            if (!HasChallengePrizeToClaim)
            {
                DailyChallengeState = State.Off;
            }
        }

        public MetaMatch3Level GetNextChallengeLevel()
        {
            if (!Active || m_currentVariant == null)
            {
                Debug.LogError("daily challenge not active - could not get challenge level");
                return null;
            }
            // The zero-based progress index selects the matching template of the current variant.
            return m_currentVariant.GetLevel(m_currentLevelNumber);
        }

        private void InitializeNewChallenge(bool manualReset)
        {
            // Reads the previous challenge's tries before they are reset below; a challenge with
            // no tries breaks the streak.
            if (m_tries <= 0)
            {
                m_daysStreak = 0;
            }
            m_currentVariant = SelectVariant();
            // With no variant available, the previous challenge's data stays as it is and no timer
            // or events are set up.
            if (!(m_currentVariant == null))
            {
                m_currentVariant.Use();
                m_showedNoTriesReminder = false;
                m_showedNoMainPathLivesReminder = false;
                m_tries = 0;
                m_startedByManualReset = manualReset;
                m_currentLevelNumber = 0;
                m_currentChallengeNumber++;
                // For example, now at day D 22:00 plus a one-day duration gives D+1 22:00; the
                // next line cuts this to D+1 00:00 and adds a 6-hour restart time, giving D+1
                // 06:00.
                m_currentChallengeTimeUp = Singleton<MetaTimeManager>.Instance.localNow + m_duration;
                m_currentChallengeTimeUp = ((DateTime)m_currentChallengeTimeUp).Date + m_restartTime;
                m_challengeChest.ResetState();
                // The star chest is reset only once it has been opened, so stars gathered toward
                // an unopened chest carry over.
                if (m_starChest.ChestState == MetaRandomContentChest.State.Opened)
                {
                    m_starChest.ResetState();
                }
                m_challengeLives.GetController().Add((int)m_challengeLives.Limit);
                InitializeChallengeTimer();
                RegisterToMatch3LevelEvents();
            }
        }

        private bool InitializeChallengeTimer()
        {
            // Returns true when the deadline is already reached. Any earlier timer is disposed
            // first, so only one timeout is ever pending.
            TimeSpan timeSpan = (DateTime)m_currentChallengeTimeUp - Singleton<MetaTimeManager>.EarlyInstance.localNow;
            if (timeSpan > TimeSpan.Zero)
            {
                m_activeTimer?.Dispose();
                m_activeTimer = UniRx.Observable.Timer(timeSpan).Subscribe(delegate
                {
                    ChallengeTimeout();
                });
                return false;
            }
            ChallengeTimeout();
            return true;
        }

        protected virtual void ChallengeTimeout()
        {
            // A timeout during a challenge level is skipped; OnLevelFinished checks the deadline
            // again when the level ends.
            if (m_duringChallengeLevel)
            {
                return;
            }
            // Being a full day or more past the deadline means a whole challenge was missed. For
            // example, a deadline of D 06:00 checked at D+1 07:00 is 25 hours late, so the streak
            // resets.
            if (Singleton<MetaTimeManager>.EarlyInstance.localNow - (DateTime)m_currentChallengeTimeUp >= TimeSpan.FromDays(1.0))
            {
                m_daysStreak = 0;
            }
            EndMetaDailyChallenge();
            // With the prize still unopened, the next challenge waits for the chest to open
            // instead of starting now.
            if (!HasChallengePrizeToClaim)
            {
                Activate(false);
            }
            else
            {
                m_nextChallengeImmediate = true;
            }
        }

        private MetaDailyChallengeVariant SelectVariant()
        {
            if (m_predefinedFirstChallenges != null && m_predefinedFirstChallenges.Length > m_currentChallengeNumber)
            {
                return m_predefinedFirstChallenges[m_currentChallengeNumber];
            }
            List<MetaDailyChallengeVariant> list = m_variants.FindAll((MetaDailyChallengeVariant x) => x.IsUnlocked() && !x.UsedUp);
            // Once every unlocked variant has been used, all used-up flags are cleared so the
            // variants cycle again.
            if (list.IsNullOrEmpty())
            {
                m_variants.ForEach(delegate(MetaDailyChallengeVariant x)
                {
                    x.ClearUsedUpStatus();
                });
                list = m_variants.FindAll((MetaDailyChallengeVariant x) => x.IsUnlocked() && !x.UsedUp);
            }
            if (list.IsNullOrEmpty())
            {
                Debug.LogError(base.name + " - no available variants!");
                return null;
            }
            return list.RandomShuffle().First();
        }

        private void EndMetaDailyChallenge()
        {
            CleanUpAfterChallenge();
            // Cleanup comes first, so no timer or level event can reach the challenge once it is
            // in Summary.
            DailyChallengeState = State.Summary;
        }

        private void RegisterToMatch3LevelEvents()
        {
            if (!m_registered)
            {
                m_registered = true;
                MetaMatch3Level.LevelBegin += OnChallengeLevelBegin;
                MetaMatch3Level.LevelWon += OnChallengeLevelWon;
                MetaMatch3Level.LevelLost += OnChallengeLevelLost;
            }
        }

        private void UnregisterFromMatch3LevelEvents()
        {
            if (m_registered)
            {
                m_registered = false;
                MetaMatch3Level.LevelBegin -= OnChallengeLevelBegin;
                MetaMatch3Level.LevelWon -= OnChallengeLevelWon;
                MetaMatch3Level.LevelLost -= OnChallengeLevelLost;
            }
        }

        private void OnChallengeLevelBegin(MetaMatch3Level obj)
        {
            // Only levels on the challenge path count as tries.
            if (obj.Path.PathType == MetaLevelPathType.Challenge)
            {
                m_duringChallengeLevel = true;
                // The first try of a challenge that was not started by a manual reset adds a day
                // to both streak counters.
                if (m_tries == 0 && !m_startedByManualReset)
                {
                    m_daysWithMinOneTry++;
                    m_daysStreak++;
                }
                m_tries++;
            }
        }

        private void OnChallengeLevelWon(MetaMatch3Level obj)
        {
            if (obj.Path.PathType == MetaLevelPathType.Challenge)
            {
                // Each won challenge level advances progress and adds one unit to the star chest's
                // cost resource, which can make that chest ready on its own.
                m_currentLevelNumber++;
                m_starChest.CostResource.GetController().Add(1);
                if (m_currentLevelNumber == m_levelCount)
                {
                    WinChallenge();
                }
                else
                {
                    AnimateProgress = true;
                }
            }
            OnLevelFinished(obj);
        }

        private void OnChallengeLevelLost(MetaMatch3Level obj)
        {
            // A lost challenge level ends the challenge only once the life pool is empty.
            if (obj.Path.PathType == MetaLevelPathType.Challenge && m_challengeLives.Count <= 0)
            {
                OnNoMoreChallengeLives();
            }
            OnLevelFinished(obj);
        }

        private void OnLevelFinished(MetaMatch3Level obj)
        {
            if (obj.Path.PathType == MetaLevelPathType.Challenge)
            {
                m_duringChallengeLevel = false;
                // If the deadline passed while the level was played, the deferred timeout runs
                // now.
                if ((DateTime)m_currentChallengeTimeUp - Singleton<MetaTimeManager>.EarlyInstance.localNow <= TimeSpan.Zero)
                {
                    ChallengeTimeout();
                }
            }
            // After main-path levels, a reminder is queued at most once per challenge for each
            // case: the challenge is still untouched (full lives, no progress), or the main-path
            // lives are at zero.
            if (obj.Path.PathType == MetaLevelPathType.Main && Active)
            {
                if (!m_showedNoTriesReminder && m_challengeLives.Count == m_challengeLives.Limit && m_currentLevelNumber == 0)
                {
                    Singleton<WindowQueueManager>.Instance.Add<MetaWindow_DailyChallengeReminder>();
                    m_showedNoTriesReminder = true;
                }
                else if (!m_showedNoMainPathLivesReminder && Singleton<MetaControllers>.Instance.Lives.Count() == 0)
                {
                    Singleton<WindowQueueManager>.Instance.Add<MetaWindow_DailyChallengeReminder>();
                    m_showedNoMainPathLivesReminder = true;
                }
            }
        }

        private void WinChallenge()
        {
            // Makes the prize chest openable, then ends the challenge.
            m_challengeChest.SetReady();
            EndMetaDailyChallenge();
        }

        private void OnNoMoreChallengeLives()
        {
            EndMetaDailyChallenge();
        }

        private void CleanUpAfterChallenge()
        {
            m_activeTimer?.Dispose();
            UnregisterFromMatch3LevelEvents();
        }

        public void OnChallengeWindowOpened()
        {
            // Opening the challenge window finishes an activation; the progress animation flag is
            // cleared once the window has shown it.
            if (DailyChallengeState == State.Activation || DailyChallengeState == State.FirstActivation)
            {
                DailyChallengeState = State.On;
            }
            AnimateProgress = false;
        }

        private void PlayCutscene()
        {
            // Without a cutscene manager the state is left unchanged; Initialize tries again later
            // while the state is Tutorial.
            if (!Singleton<CutSceneQueueManager>.Initialized)
            {
                return;
            }
            // Only the first state reported for the queued cutscene is checked, and the state
            // moves to FirstActivation only if that state is Triggered.
            if (DailyChallengeState == State.Tutorial)
            {
                Singleton<CutSceneQueueManager>.Instance.AddAsObservable(m_tutorialCutScene).Take(1).Where(
                    (MetaQueueableCutScene.CutSceneState s) => s == MetaQueueableCutScene.CutSceneState.Triggered).Subscribe(
                    delegate
                    {
                        DailyChallengeState = State.FirstActivation;
                    });
            }
            else
            {
                // On first use the state becomes Tutorial, then the coroutine waits until the meta
                // UI is idle before forcing the cutscene.
                DailyChallengeState = State.Tutorial;
                Singleton<CutSceneQueueManager>.Instance.StartCoroutine(PlayCutSceneWhenPossible());
            }
        }

        private System.Collections.IEnumerator PlayCutSceneWhenPossible()
        {
            yield return Singleton<WindowQueueManager>.Instance.WaitForMetaIdle();
            Singleton<CutSceneQueueManager>.Instance.ForcePlay(m_tutorialCutScene);
            DailyChallengeState = State.FirstActivation;
        }

        public enum State
        {
            NeverActive,
            Tutorial,
            FirstActivation,
            Activation,
            On,
            Summary,
            Off
        }
    }
}
