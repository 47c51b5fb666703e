/*
 * Abstract base for offers: it carries display data, IAP and free products, the configured start
 * date, duration and conditions, plus per-player state saved between sessions, such as the lock,
 * purchase flag, finish time and display count. Runtime values like Status, Type, StartDate,
 * EndDate and ConditionsSatisfied only have setters for other code to fill; this class doesn't
 * compute them.
 */
using System;
using AM.MetaSystem;
using AM.Utils;
using AM.LazySystem;
using AM.LocaleSystem;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using UnityEngine;
using UniRx;

namespace MetaModel
{
    public abstract class MetaOffer : MetaObject, ILockable
    {
        [SerializeField] private LocaleString m_displayName;
        [SerializeField] private LazySprite m_icon;
        [SerializeField] private LazySprite m_rewardIcon;

        [SerializeField] protected bool m_enable;
        [SerializeField] protected int m_priority;
        [SerializeField, CollectionNotNull] protected MetaIAPProduct[] m_products;
        [SerializeField] protected MetaProduct[] m_freeProducts;
        [SerializeField] protected AM.Utils.DateTimeSerialized m_startDate;
        [SerializeField] private AM.Utils.TimeSpanSerialized m_duration;
        [SerializeField] protected MetaCondition[] m_conditions;
        [SerializeField] private MetaRepeatableOfferGroup m_group;
        [SerializeField] private LocaleString m_additionalText;
        
        // Interface implementation
        [MetaData(initial: true)] protected bool m_locked;
        
        // Meta save
        [MetaData] private DateTime? m_lastDisplayTime;
        [MetaData] protected DateTime? m_finishTime;
        /// <summary>
        /// Saved purchase flag that starts as false; it is read and written only through Purchased.
        /// </summary>
        [MetaData(initial: false)] private bool m_purchased;
        /// <summary>
        /// Saved display count that starts at 0; through DisplayCount, only code in the same
        /// assembly can change it.
        /// </summary>
        [MetaData(initial: 0)] private int m_displayCount;


        /// <summary>
        /// Converts the serialized duration to and from TimeSpan in both directions.
        /// </summary>
        public TimeSpan Duration { get => (TimeSpan)m_duration; set => m_duration = value; }
        
        /// <summary>
        /// No instance is created here, so Status stays null until a derived class assigns one
        /// through the protected setter.
        /// </summary>
        public ReactiveProperty<OfferStatus> Status { get; protected set; }
        /// <summary>
        /// Starts as Invalid until code in the same assembly assigns a concrete type.
        /// </summary>
        public OfferType Type { get; internal set; } = OfferType.Invalid;
        public enum OfferStatus { Disabled, ConditionsNotMet, ReadyForActivation, Active, Purchased, Expired }
        public enum OfferType { Invalid, SpecialOffer, EventSpecialOffer, PiggyBank, ShopSpecialOffer, FeatureBasedSpecialOffer}
        
        // Property getters
        public string DisplayName => m_displayName; 
        public string AdditionalText => m_additionalText;
        public LazySprite Icon => m_icon;
        public LazySprite RewardIcon => m_rewardIcon;
        public bool Enable => m_enable;
        public int Priority => m_priority;
        public MetaIAPProduct[] IAPProducts => m_products;
        public MetaProduct[] FreeProducts => m_freeProducts;
        public MetaCondition[] Conditions => m_conditions;
        public MetaRepeatableOfferGroup Group => m_group;

        /// <summary>
        /// Start and end of the current run, kept apart from the fixed InitialStartDate read from
        /// m_startDate.
        /// </summary>
        public DateTime? StartDate { get; internal set; }
        public DateTime? EndDate { get; internal set; }
        public DateTime InitialStartDate => (DateTime) m_startDate;
        public bool ConditionsSatisfied { get; set; }
        public DateTime? LastDisplayTime { get => m_lastDisplayTime; set => m_lastDisplayTime = value; }
        public DateTime? FinishTime { get => m_finishTime; set => m_finishTime = value; }
        
        // ILockable
        public bool Locked
        {
            get => m_locked;
            set => PropertySetter(ref m_locked, value, MetaProperties.Locked);
        }
        public bool LockedSaved { set => Locked = value; }

        public bool Purchased { get => m_purchased; set => m_purchased = value; }
        public int DisplayCount { get => m_displayCount; internal set => m_displayCount = value; }
    }
}
