/*
 * A workbook-loaded special offer built on MetaOffer. It holds HUD and window prefab lists,
 * display pacing settings, and per-player saved state such as expiry, activation and display
 * counts, next show time and the chosen prefab index. MetaAwake sets the initial Status from
 * Enable, flags chain offers, derives StartDate and EndDate, classifies Type, and copies the
 * product list. RemainingTime and its text depend on that Type. The prefab getters pick one random
 * index on first use and share it between the HUD and window lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AM.LazySystem;
using AM.MetaSystem;
using AM.Utils;
using AM.Workbook;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;
using UniRx;

namespace MetaModel
{
    [WorkbookLoad("SpecialOffers"),
     WorkbookAssetPath("SpecialOffers")]
    public class MetaSpecialOffer : MetaOffer
    {
        #region Consts

        public const int MaxActiveOffers = 1;

        /// <summary>
        /// Shown by RemainingTimeText whenever the offer is not active.
        /// </summary>
        public const string kNoRemainingTime = "--:--";

        #endregion

        #region Backing Fields

        [SerializeField, CollectionNotNull]
        private List<LazyPrefab> m_HUDPrefabs;

        [SerializeField, CollectionNotNull]
        private List<LazyPrefab> m_windowPrefabs;

        [SerializeField]
        private int m_extraDisplayCount;

        [SerializeField]
        private TimeSpanSerialized m_timeBetweenDisplays;

        [SerializeField]
        private bool m_ignoresActivationTimeLimit;

        #endregion

        #region Index Properties

        [MetaData]
        private DateTime? m_expireTime;

        [MetaData(0)]
        private int m_activationCount;

        [MetaData]
        private DateTime? m_nextShowTime;

        [MetaData(0)]
        private int m_userDisplayCount;

        [MetaData]
        private DateTime? m_firstDisplayTime;

        /// <summary>
        /// -1 means no prefab has been chosen yet. The getters choose one on first use, and saving
        /// it as meta data keeps the same prefab pair across sessions.
        /// </summary>
        [MetaData(-1)]
        private int m_currentPrefabIndex; //this will be randomly set

        public LazyPrefab HUDPrefab => GetCurrentHUDPrefab();

        public LazyPrefab WindowPrefab => GetCurrentWindowPrefab();

        public bool IsChainOffer { get; internal set; }

        public int ActivationCount
        {
            get => m_activationCount;
            internal set => m_activationCount = value;
        }

        public DateTime? NextShowTime
        {
            get => m_nextShowTime;
            internal set => m_nextShowTime = value;
        }

        public int ExtraDisplayCount => m_extraDisplayCount;

        public DateTime? ExpireTime
        {
            get => m_expireTime;
            internal set => m_expireTime = value;
        }

        public DateTime? FirstDisplayTime
        {
            get => m_firstDisplayTime;
            set => m_firstDisplayTime = value;
        }

        public int UserDisplayCount
        {
            get => m_userDisplayCount;
            set => m_userDisplayCount = value;
        }

        public Guid ExpireCoroutineId { get; set; }

        public TimeSpanSerialized TimeBetweenDisplays => m_timeBetweenDisplays;

        /// <summary>
        /// SpecialOffer counts down to m_finishTime and is null without one. Event and
        /// feature-based offers count down to EndDate and give zero without one. Example: EndDate
        /// 18:00 with local now 12:00 gives 6h. A time in the past gives a negative span.
        /// </summary>
        public TimeSpan? RemainingTime
        {
            get
            {
                switch (Type)
                {
                    case OfferType.SpecialOffer:
                        return m_finishTime == null ? null : (TimeSpan?) (m_finishTime.Value - MetaTimeManager.EarlyInstance.localNow);
                    case OfferType.EventSpecialOffer:
                    case OfferType.FeatureBasedSpecialOffer:
                        return EndDate == null ? TimeSpan.Zero : (TimeSpan?) (EndDate.Value - MetaTimeManager.EarlyInstance.localNow);
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Inactive offers show the placeholder. Active offers show "INVALID" until the special
        /// offer manager is initialized, then the formatted remaining time.
        /// </summary>
        public string RemainingTimeText =>
            this.IsActive() ? (MetaSpecialOfferManager.Initialized ? DaysTimeSpanFormatter.Format(RemainingTime) : "INVALID") : kNoRemainingTime;

        #endregion

        #region products

        /// <summary>
        /// All products of specialoffer.
        /// </summary>
        public List<MetaProduct> AllProducts { get; protected set; }

        #endregion

        public bool IgnoresActivationTimeLimit => m_ignoresActivationTimeLimit;

        [UsedImplicitly]
        protected virtual void MetaAwake()
        {
            // Every offer starts here as either ReadyForActivation or Disabled, depending on
            // Enable.
            Status = new ReactiveProperty<OfferStatus>(Enable ? OfferStatus.ReadyForActivation : OfferStatus.Disabled);

            // Matches the exact condition type only, so subclasses of the chain condition do not
            // count.
            IsChainOffer = m_conditions.Any(c => c != null && c.GetType() == typeof(MetaSpecialOfferConditionChain));

            var startDate = (DateTime) m_startDate;

            // The configured start date is adopted only when its year reaches this threshold;
            // otherwise StartDate keeps its prior value.
            if (startDate.Year >= 2019)
            {
                StartDate = startDate;
            }

            var duration = Duration;

            // EndDate is derived only when there is a start date and a positive duration.
            if (StartDate.HasValue && duration.TotalSeconds > 0)
            {
                EndDate = StartDate + duration;
            }

            // A nonzero duration or a start date makes it EventSpecialOffer when it has no group
            // and has an EndDate, and SpecialOffer otherwise. Having neither makes it
            // FeatureBasedSpecialOffer. Example: 48h duration, no start date and no group leaves
            // EndDate null, so it is SpecialOffer.
            Type = Duration != TimeSpan.Zero || StartDate.HasValue
                ? Group == null && EndDate != null ? OfferType.EventSpecialOffer : OfferType.SpecialOffer
                : OfferType.FeatureBasedSpecialOffer;

            // A new list, so later changes to AllProducts do not alter m_products.
            AllProducts = new List<MetaProduct>(m_products);
        }

        /// <summary>
        /// The index is bounded by the shorter prefab list. Example: with 3 window and 2 HUD
        /// prefabs the bound is 2, so stepping from index 1 wraps to 0. Without increaseByOne, a
        /// fresh random index in that range is chosen.
        /// </summary>
        public void SelectCurrentPrefabs(bool increaseByOne = false)
        {
            if (increaseByOne)
            {
                m_currentPrefabIndex++;
                m_currentPrefabIndex %= Mathf.Min(m_windowPrefabs.Count, m_HUDPrefabs.Count);
            }
            else
            {
                m_currentPrefabIndex = UnityEngine.Random.Range(0, Mathf.Min(m_windowPrefabs.Count, m_HUDPrefabs.Count));
            }
        }

        private LazyPrefab GetCurrentHUDPrefab()
        {
            if (m_currentPrefabIndex < 0)
            {
                SelectCurrentPrefabs(false);
            }
            // The same index is used for both lists, so HUD and window prefabs stay paired.
            return m_HUDPrefabs[m_currentPrefabIndex];
        }

        private LazyPrefab GetCurrentWindowPrefab()
        {
            if (m_currentPrefabIndex < 0)
            {
                SelectCurrentPrefabs(false);
            }
            return m_windowPrefabs[m_currentPrefabIndex];
        }
    }
}
