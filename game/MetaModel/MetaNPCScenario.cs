/*
 * Holds an NPC scenario loaded from the workbook: a set of weighted variants plus the rules for
 * when it may run. MetaAwake turns the variant weights into a cumulative probability table, which
 * GetRandomVariant samples. MetaStart seeds the saved lock flag from the initial setting on the
 * first run only, and InitializeRuntime copies that saved flag into the live Locked value.
 * IsUsable combines the lock, the conditions, the one-time flag and a cooldown measured from the
 * time MarkAsUsed last recorded.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using AM;
using AM.Workbook;
using AM.Utils;
using AM.MetaSystem;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;

namespace MetaModel
{
    [WorkbookLoad("NPCScenarios")]
    [WorkbookAssetPath("NPCScenarios")]
    public class MetaNPCScenario : MetaObject, ILockable
    {
        [SerializeField] private int m_priority;
        [SerializeField] private NPCScenarioVariant[] m_scenarioVariants;
        [SerializeField] private TimeSpanSerialized m_minTimeOffset;
        [SerializeField] private bool m_useOneTimeOnly;
        [SerializeField] private MetaCondition[] m_conditions;
        [SerializeField] private bool m_initialLocked;
        [SerializeField] private bool m_runImmediatelyOnUnlock;

        [MetaData] private bool m_lockedSaved;
        /// <summary>
        /// Live lock state, not marked as meta data; InitializeRuntime fills it from m_lockedSaved.
        /// </summary>
        private bool m_locked;
        [MetaData] private DateTimeSerialized? m_lastUsedTime;
        [MetaData] private bool m_initialized;

        /// <summary>
        /// Cumulative thresholds built by BuildProbabilityTable: entry i is the running share of
        /// the weights up to and including variant i, so the last entry is about 1.
        /// </summary>
        private float[] m_probabilityTable;

        // Interface implementation
        public bool Locked
        {
            get => m_locked;
            set => PropertySetter(ref m_locked, value, MetaProperties.Locked);
        }

        public bool LockedSaved
        {
            // Writes only the persisted flag; the live Locked value stays as it is until
            // InitializeRuntime runs again.
            set => m_lockedSaved = value;
        }

        
        public int Priority => m_priority;
        public bool InitialLocked => m_initialLocked;
        public NPCScenarioVariant[] ScenarioVariants => m_scenarioVariants;
        public bool RunImmediatelyOnUnlock => m_runImmediatelyOnUnlock;


        #region Meta lifecycle
        public void MetaAwake()
        {
            BuildProbabilityTable();
        }
        
        public void MetaStart()
        {
            // m_initialized is saved, so the initial lock setting applies once and later loads
            // keep the stored lock state.
            if (!m_initialized)
            {
                m_lockedSaved = m_initialLocked;
                m_initialized = true;
            }
        }

        public void InitializeRuntime()
        {
            m_locked = m_lockedSaved;
        }
        #endregion


        public bool IsUsable()
        {
            if (Locked ||
                AnyConditionIsFalse() ||
                IsOneTimeOnlyAndWasUsed() ||
                TooEarlyToUseAgain() ||
                m_scenarioVariants == null ||
                m_scenarioVariants.Length == 0)
                return false;

            return true;
        }
        
        public void MarkAsUsed() => 
            m_lastUsedTime = DateTime.Now;

        public NPCScenarioVariant GetRandomVariant()
        {
            var probability = Rand.UniformRange(0, 1f);
            var i = 0;
            // Stops at the first threshold not below the draw, and the last index is the fallback,
            // so float rounding can't run past the end. With weights 1 and 3 the table is 0.25,
            // 1.0, and a draw of 0.4 selects index 1.
            for (; i < m_probabilityTable.Length - 1 && probability > m_probabilityTable[i]; i++) { }

            return m_scenarioVariants[i];
        }


        private bool AnyConditionIsFalse()
        {
            if (m_conditions == null || !m_conditions.Any())
                return false;

            // A condition that isn't initialized counts as false, so the scenario stays unusable
            // until every condition is initialized and true.
            return m_conditions.Any(x => !x.Initialized || !x.IsTrue.Value);
        }

        private bool IsOneTimeOnlyAndWasUsed() => 
            m_useOneTimeOnly && m_lastUsedTime.HasValue;

        private bool TooEarlyToUseAgain()
        {
            if (m_lastUsedTime.HasValue)
            {
                // Elapsed local clock time since the last MarkAsUsed; while it is below the
                // configured minimum offset, the scenario can't be used.
                var timePassed = DateTime.Now - (DateTime)m_lastUsedTime;
                var cooldown = (TimeSpan)m_minTimeOffset;
                return (timePassed < cooldown);
            }

            return false;
        }

        private void BuildProbabilityTable()
        {
            int variantCount = m_scenarioVariants.Length;
            m_probabilityTable = new float[variantCount];

            float total = 0;
            for (var i = 0; i < variantCount; i++)
            {
                total += m_scenarioVariants[i].Weight;
            }

            var sum = 0f;
            for (var i = 0; i < variantCount; i++)
            {
                // Each variant's weight divided by the total is added to the previous threshold,
                // so weights 2, 2 and 4 give 0.25, 0.5, 1.0.
                m_probabilityTable[i] = sum + m_scenarioVariants[i].Weight / total;
                sum = m_probabilityTable[i];
            }
        }
    }
}
