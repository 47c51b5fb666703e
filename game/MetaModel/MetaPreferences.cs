/*
 * Holds player-wide meta state and tuning: inspector-set gold multipliers per difficulty, color
 * presets and suggestion thresholds, plus MetaData fields for streaks, purchases, launch times and
 * pending legacy conversions. MetaStaticAwake picks the single asset as Instance. MetaStaticStart
 * tracks the last completed quest from quest state changes. MetaStart subscribes to level wins and
 * losses and rotates the launch time. Streak and purchase counters go through PropertySetter with
 * a property id, so listeners such as the lost-in-series condition see each change; the other
 * fields are plain assignments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AM.LocaleSystem;
using AM.MetaSystem;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using Sirenix.OdinInspector;
using UniRx;

namespace MetaModel
{
    [CreateAssetMenu(fileName = "MetaPreferences", menuName = "Meta/MetaPreferences")]
    public class MetaPreferences : MetaObject, NameObject
    {
        [SerializeField] private int m_suggestionLivesCount = 1;
        [SerializeField] private int m_suggestionLossCount = 3;
        [SerializeField] private LocaleString m_defaultPlayerName;
        [SerializeField] private List<DifficultyParameters> m_difficultyParameters;
        [SerializeField] private Color m_colorPresetPlayer;
        [SerializeField] private Color m_colorPresetDragon;
        [SerializeField] private Color m_colorPresetFunctionality;

        
        [MetaData(true)] private bool m_enjoyGameWindowAllow = true;
        [MetaData] private string m_playerName = null;
        [MetaData] private MetaQuest m_lastFinishedQuest = default;
        [MetaData(0)] private int m_levelsLostInSeries = default;
        [MetaData(0)] private int m_levelsWonInSeries = default;
        [MetaData(false)] private bool m_everMonetized = default;
        [MetaData(0)] private int m_iapPurchaseCount = default;
        [MetaData] private DateTime m_launchTime = default;
        [MetaData] private DateTime? m_lastLoginDate = null;
        [MetaData] private int m_shopOpenCounter = 0;
        [MetaData(false)] private bool m_isUserEngaged = false;
        [MetaData("")] private string m_cameraWorldPosition = "";
        /// <summary>
        /// Parallel to m_legacyCountToHandle: the count for the key at index i sits at index i of
        /// the other list, so every add or removal must touch both.
        /// </summary>
        [MetaData] private List<string> m_legacyKeysToHandle;
        [MetaData] private List<int> m_legacyCountToHandle;
        /// <summary>
        /// Entries here when MetaStart runs are appended to the legacy lists and queue the
        /// conversion window.
        /// </summary>
        public Dictionary<string, int> LegacyObjectsRuntime;

        public static MetaPreferences Instance { get; private set; }
        public int SuggestionLossCount => m_suggestionLossCount;
        public int SuggestionLivesCount => m_suggestionLivesCount;
        public bool EverMonetized { get => m_everMonetized; internal set => m_everMonetized = value; }
        public DateTime LaunchTime => m_launchTime;
        public bool EnjoyGameWindowAllow { get => m_enjoyGameWindowAllow; set => m_enjoyGameWindowAllow = value; }



        /// <summary> Время между сессиями после которого игрок считается вернувшимся </summary>
        public static readonly TimeSpan MinimumTimeBetweenSessions = TimeSpan.FromMinutes(30);
        /// <summary>
        /// Returns the set name, or the default locale string when none was set (null). An empty
        /// set name is returned as is, though HasPlayerName treats it as absent.
        /// </summary>
        public string ObjectName
        {
            get => m_playerName ?? m_defaultPlayerName;
            set => m_playerName = value;
        }

        public MetaQuest LastFinishedQuest { get => m_lastFinishedQuest; set => m_lastFinishedQuest = value; }
        public int LevelsLostInSeries { get => m_levelsLostInSeries; set => PropertySetter(ref m_levelsLostInSeries, value, MetaProperties.LevelsLostInSeries); }
        public int LevelsWonInSeries { get => m_levelsWonInSeries; set => PropertySetter(ref m_levelsWonInSeries, value, MetaProperties.LevelsWonInSeries); }
        public int IAPPurchaseCount { get => m_iapPurchaseCount; set => PropertySetter(ref m_iapPurchaseCount, value, MetaProperties.IAPPurchaseCount); }
        public DateTime? LastLoginDate { get => m_lastLoginDate; set => m_lastLoginDate = value; }
        public bool IsUserEngaged { get => m_isUserEngaged; set => m_isUserEngaged = value; }
        public int ShopOpenCounter { get => m_shopOpenCounter; set => m_shopOpenCounter = value; }

        /// <summary>
        /// Hex strings without a leading '#', for example FF0000FF for opaque red.
        /// </summary>
        [UsedImplicitly]
        public string ColorPresetPlayer => ColorUtility.ToHtmlStringRGBA(m_colorPresetPlayer);
        [UsedImplicitly]
        public string ColorPresetDragon => ColorUtility.ToHtmlStringRGBA(m_colorPresetDragon);
        [UsedImplicitly]
        public string ColorPresetFunctionality => ColorUtility.ToHtmlStringRGBA(m_colorPresetFunctionality);
        [UsedImplicitly]
        public float RewardHardMultiplier => GetGoldMultiplier(MetaMatch3LevelDifficulty.Hard);
        [UsedImplicitly]
        public float RewardVeryHardMultiplier => GetGoldMultiplier(MetaMatch3LevelDifficulty.VeryHard);
        public bool HasPlayerName => !string.IsNullOrEmpty(m_playerName);
        public bool MonetizedInThisSession { get; internal set; }
        public DateTime? LastLaunchTime { get; private set; }
        [UsedImplicitly]
        protected static void MetaStaticAwake()
        {
            // Zero or one asset is allowed. More than one throws, and none leaves Instance null,
            // which the conditions poll for.
            var preferences = MetaManager.EarlyInstance.FindObjects<MetaPreferences>();
            if (preferences.Length > 1)
            {
                throw new ArgumentException($"Found {preferences.Length} MetaPreferences objects!");
            }

            Instance = preferences.FirstOrDefault();
        }

        [UsedImplicitly]
        protected void MetaStart()
        {
            MetaMatch3Level.LevelWon += OnLevelWon;
            MetaMatch3Level.LevelLost += OnLevelLost;
            // Zero Ticks means m_launchTime was never set, so the previous launch is taken as now.
            // The stored value must be read before it is overwritten below, because it is the
            // previous launch. MetaConditionPlayerReturned waits for LastLaunchTime to be set
            // here.
            if (m_launchTime.Ticks == 0)
            {
                //First launch
                LastLaunchTime = MetaTimeManager.Instance.utcNow;
            }
            else
            {
                LastLaunchTime = m_launchTime;
            }

            m_launchTime = MetaTimeManager.Instance.utcNow;
            QueueLegacyObjectHandlingWindowIfNecessary();
        }

        protected static void MetaStaticStart()
        {
            var instance = Instance;
            // Registration is by type, so a quest of any of these three types reaching Done or
            // Finished updates LastFinishedQuest.
            MetaDispatcher.AddTypePropertyDependency(typeof(MetaQuest), MetaProperties.QuestState, update);
            MetaDispatcher.AddTypePropertyDependency(typeof(MetaHatchQuest), MetaProperties.QuestState, update);
            MetaDispatcher.AddTypePropertyDependency(typeof(MetaDecorationQuest), MetaProperties.QuestState, update);

            void update()
            {
                if (MetaDispatcher.DependencyObject == null || Instance == null)
                {
                    return;
                }

                // DependencyObject and DependencyValueAfter describe the change being dispatched;
                // the value is the quest's new state.
                var quest = (MetaQuest)MetaDispatcher.DependencyObject;
                var state = (MetaQuest.QuestState)MetaDispatcher.DependencyValueAfter;

                // && binds tighter than ||, so this returns when the quest is already recorded or
                // the new state is neither Done nor Finished.
                if (quest == instance.LastFinishedQuest 
                    || state != MetaQuest.QuestState.Done && state != MetaQuest.QuestState.Finished)
                {
                    return;
                }

                instance.LastFinishedQuest = quest;
            }
        }


        /// <summary>
        /// Returns the pending count stored at the key's index, or -1 when the key is not pending.
        /// </summary>
        public int ReadLegacyKey(string key)
        {
            if (m_legacyKeysToHandle.Contains(key))
            {
                int index = m_legacyKeysToHandle.FindIndex(x => x == key);
                return m_legacyCountToHandle[index];
            }
            else
            {
                return -1;
            }
        }

        public void LegacyKeyHandled(string key)
        {
            if (m_legacyKeysToHandle.Contains(key))
            {
                Debug.Log(m_legacyKeysToHandle.Count);
                Debug.Log(m_legacyCountToHandle.Count);
                int index = m_legacyKeysToHandle.FindIndex(x => x == key);
                // Both lists drop the same index, so keys and counts stay paired.
                m_legacyKeysToHandle.RemoveAt(index);
                m_legacyCountToHandle.RemoveAt(index);
                Debug.Log(m_legacyKeysToHandle.Count);
                Debug.Log(m_legacyCountToHandle.Count);
            }
            else
            {
                Debug.LogError("marked not existing legacy key as handled");
            }
        }

        /// <summary>
        /// The first purchase ever sets EverMonetized, and every call marks this session. Only a
        /// non-null product increments IAPPurchaseCount, through its setter so the change is
        /// dispatched.
        /// </summary>
        public void SaveIAPInfo(MetaIAPProduct metaIapProduct)
        {
            if (!m_everMonetized)
            {
                OnFirstPayment();
            }
            MonetizedInThisSession = true;
            if (metaIapProduct != null)
            {
                IAPPurchaseCount++;
            }
        }
        

        public float GetGoldMultiplier(MetaMatch3LevelDifficulty difficulty)
        {
            // Find takes the first entry matching the difficulty; the lookup relies on OnValidate
            // having added one per difficulty.
            return m_difficultyParameters.Find(x => x.Difficulty == difficulty).GoldMultiplier;
        }

        private void OnFirstPayment()
        {
            m_everMonetized = true;
        }

        /// <summary>
        /// A win resets the loss streak and extends the win streak, and a loss does the opposite.
        /// For example, loss, loss, win takes lost to 2 and then to 0, leaving won at 1.
        /// </summary>
        void OnLevelWon(MetaMatch3Level level)
        {
            LevelsLostInSeries = 0;
            LevelsWonInSeries++;
        }
        void OnLevelLost(MetaMatch3Level level)
        {
            LevelsWonInSeries = 0;
            LevelsLostInSeries++;
        }

        private void OnDestroy()
        {
            // Unsubscribing from the static events stops them from referencing and calling into
            // this asset after it is destroyed.
            MetaMatch3Level.LevelWon -= OnLevelWon;
            MetaMatch3Level.LevelLost -= OnLevelLost;
        }

        /// <summary>
        /// Ensures each difficulty appears exactly once, then sorts the list by difficulty.
        /// </summary>
        private void OnValidate()
        {
            foreach (MetaMatch3LevelDifficulty diffLvl in Enum.GetValues(typeof(MetaMatch3LevelDifficulty)))
            {
                List<DifficultyParameters> parameters = m_difficultyParameters.FindAll(x => x.Difficulty == diffLvl);

                if (parameters == null || parameters.Count == 0)
                {
                    Debug.LogWarning($"MetaPreferences validator: Missing parameters for difficulty {diffLvl}, creating one with default values");
                    var newParam = new DifficultyParameters(diffLvl);
                    m_difficultyParameters.Add(newParam);
                }
                else if (parameters.Count > 1)
                {
                    Debug.LogWarning($"MetaPreferences validator: Difficulty parameters must be unique, removing duplicates for {diffLvl}");
                    // Removing the first match from the filtered list keeps that entry. For
                    // entries A, B, C of one difficulty, B and C remain in parameters and
                    // RemoveAll deletes them from the main list, keeping A.
                    parameters.RemoveAt(0);
                    m_difficultyParameters.RemoveAll(parameters.Contains);
                }
            }

            m_difficultyParameters = m_difficultyParameters.OrderBy(x => x.Difficulty).ToList();
        }

        //----- legacy objects conversion -----//
        
        private void QueueLegacyObjectHandlingWindowIfNecessary()
        {
            // Returns when neither the runtime dictionary nor the stored key list holds anything
            // pending.
            if ((LegacyObjectsRuntime == null || LegacyObjectsRuntime.Count <= 0) && (m_legacyKeysToHandle == null || m_legacyKeysToHandle.Count <= 0))
            {
                return;
            }

            if (m_legacyKeysToHandle == null)
            {
                m_legacyKeysToHandle = new List<string>();
                m_legacyCountToHandle = new List<int>();
            }

            if (LegacyObjectsRuntime != null)
            {
                // Dictionary Keys and Values enumerate in matching order, so each appended count
                // lines up with its key.
                m_legacyKeysToHandle.AddRange(LegacyObjectsRuntime.Keys);
                m_legacyCountToHandle.AddRange(LegacyObjectsRuntime.Values);
            }
            
            // The window is queued whenever anything is pending, including keys already in the
            // stored list.
            WindowQueueManager.EarlyInstance.Add<MetaWindow_LegacyObjectsConversion>();
        }
        
        [Serializable]
        private class DifficultyParameters
        {
            [SerializeField] private MetaMatch3LevelDifficulty m_difficulty;
            /// <summary>
            /// Entries that OnValidate creates keep this default of 1, the lower bound of the
            /// inspector range.
            /// </summary>
            [SerializeField, Range(1, 10)]  private float m_goldMultiplier = 1;

            public DifficultyParameters(MetaMatch3LevelDifficulty diff)
            {
                m_difficulty = diff;
            }
            public MetaMatch3LevelDifficulty Difficulty => m_difficulty;
            public float GoldMultiplier => m_goldMultiplier;
        }
    }
}
