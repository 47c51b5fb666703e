/*
 * Piggy bank offer: a MetaOffer whose product list is read as a list of stages, with a special-orb
 * pay table and runtime counters for collected, overflowing and lost power gold. MetaAwake
 * rebuilds the stage list, resets the lock and clears the runtime values.
 */
using System.Collections.Generic;
using System.Linq;
using AM.MetaSystem;
using AM.Workbook;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using UnityEngine;
using UniRx;
using System;

namespace MetaModel
{
    [WorkbookLoad("PiggyBanks")]
    [WorkbookAssetPath("PB")]
    public class MetaPiggyBank : MetaOffer
    {
        public Dictionary<M3_SpecialOrbType, int> PayTableDictionary { get; } = new Dictionary<M3_SpecialOrbType, int>();
        public ReactiveProperty<int> CollectedPowerGold { get; } = new ReactiveProperty<int>();

        public bool IsFull
        {
            get
            {

                // Full when the player's current power gold reaches the last stage's capacity.
                // With no stages the capacity is null and IsFull is false; a capacity of 500 with
                // 520 power gold gives true.
                int? maxCapacity = Stages.LastOrDefault()?.PowerGoldCapacity;
                int powergold = MetaControllers.Instance.PowerGold.Count();
                return maxCapacity <= powergold && maxCapacity != null;
            }
        }
        

        [SerializeField, CollectionNotNull] private MetaSpecialOrb[] m_payTable;
        [SerializeField, CollectionNotNull] private List<MetaPiggyBankStage> m_stages;
        
        [MetaData] private DateTime? m_startTime;

        public MetaSpecialOrb[] PayTable => m_payTable;
        public List<MetaPiggyBankStage> Stages { get => m_stages; set => m_stages = value; }
        public DateTime? StartTime { get => m_startTime; set => m_startTime = value; }

        public int MaxCapacity { get; set; }
        public int Overflow { get; set; }
        public int LostPowerGold { get; set; }
        [SerializeField] private bool m_initiallyLocked = true;

        public bool AnimateProgressBar { get; set; }
        
        public int LastClaimedPowerGold { get; set; }


        [UsedImplicitly]
        protected void MetaAwake()
        {
            PayTableDictionary.Clear();

            // Each product is cast with as, so a product that isn't a MetaPiggyBankStage becomes a
            // null entry rather than throwing.
            m_stages = m_products.Select(p => p as MetaPiggyBankStage).ToList();
            // Overwrites m_locked with the configured initial lock every time MetaAwake runs.
            m_locked = m_initiallyLocked;
            
            CollectedPowerGold.Value = 0;
            AnimateProgressBar = false;
        }
    }
}
