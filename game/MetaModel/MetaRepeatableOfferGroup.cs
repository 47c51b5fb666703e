/*
 * Runs one group of repeatable special offers. At meta awake it gathers every offer whose Group is
 * this one, sorted by MetaID. At meta start it subscribes to each offer's Status and routes
 * Active, Purchased and Expired changes to handlers. GetNextOfferToActivate returns nothing while
 * any group has a current active offer, while the group's conditions fail, or while a cooldown
 * stored in PlayerPrefs is pending. Otherwise it picks at random among activateable offers not yet
 * used in the current cycle. Activation records the offer and starts the cooldown, and expiry or
 * purchase restarts it. The static members and PlayerPrefs keys are shared by all groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AM.Extensions;
using AM.MetaSystem;
using AM.Utils;
using AM.Workbook;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using UnityEngine;
using UniRx;

namespace MetaModel
{
    [WorkbookLoad("SpecialOfferGroups"),
     WorkbookAssetPath("SpecialOfferGroups")]
    public class MetaRepeatableOfferGroup : MetaObject
    {
        /// <summary>
        /// Builds the purchase event's properties from the offer and player state. Any exception is
        /// logged with the offer's name and is not rethrown, so a bad offer cannot break the
        /// purchase flow.
        /// </summary>
        private static class Analytics
        {
            const string kPurchaseEventName = "RepeatableSpecialOfferPurchase";

            public static void OnPurchase(MetaSpecialOffer offer)
            {
                if (offer == null)
                {
                    return;
                }

                try
                {
                    var offerName = offer.name;
                    var isFirstMonetized = MetaPreferences.Instance.EverMonetized;
                    var prefab = offer.WindowPrefab != null ? offer.WindowPrefab.name : string.Empty;
                    var endTime = offer.FinishTime.Value;
                    // Hours as float. Example: start at hour 0 and finish at hour 24 gives
                    // Duration 24; with local now at hour 18, TimeLeft is 6. Both use local time,
                    // not UTC.
                    var duration = (float) (endTime - offer.StartDate.Value).TotalHours;
                    var timeLeft = (float) (endTime - MetaTimeManager.EarlyInstance.localNow).TotalHours;
                    var transactionId = offer.IAPProducts.FirstOrDefault()?.TransactionID;

                    var properties = new Dictionary<string, object>
                    {
                        { "Name", offerName },
                        { "IsFirstIAPPurchase", isFirstMonetized },
                        { "OfferPrefab", prefab },
                        { "Duration", duration },
                        { "TimeLeft", timeLeft },
                        { "TransactionId", transactionId }
                    };
                }
                catch (Exception ex)
                {
                    // The offer is non-null here because of the early return above.
                    Debug.LogError($"Exception while trying to send {nameof(MetaRepeatableOfferGroup)}.{nameof(Analytics)}.{nameof(OnPurchase)} event for offer {offer.name}. Exception: {StackTraceUtility.ExtractStringFromException(ex)}");
                }
            }
        }

        /// <summary>
        /// PlayerPrefs keys are device-wide and shared by every group. Values are stored as tick
        /// counts in strings.
        /// </summary>
        private const string kNextGroupOfferActivationTimeKey = "MetaRepeatableOfferGroup.NextGroupOfferActivationTime";

        private const string kLastGroupOfferSelectedDelayKey = "MetaRepeatableOfferGroup.LastGroupOfferSelectedDelay";

        #region Backing Fields

        /// <summary>
        /// Per-cycle record of activations. Each slot holds an index into m_offers in activation
        /// order, and -1 marks a free slot. Example: with 3 offers, activating offer 2 and then
        /// offer 0 gives [2, 0, -1].
        /// </summary>
        [MetaData]
        private int[] m_activatedOffers;

        [SerializeField]
        private MetaCondition[] m_conditions;

        /// <summary>
        /// Candidate offer durations in hours. The inspector check requires the same length as
        /// m_nextActivationTimes. Entries of 0 or less are never chosen.
        /// </summary>
        [SerializeField, CollectionNotNull, ValidateInput("@m_durations.Length == m_nextActivationTimes.Length", null, InfoMessageType.Error)]
        private int[] m_durations; // hours; exactly matches "Next Activation Time"

        /// <summary>
        /// Holds the duration picked by the latest selection. It is saved as meta data and cleared
        /// at the start of the next selection.
        /// </summary>
        [MetaData]
        private TimeSpan? m_lastSelectedDelay;

        /// <summary>
        /// Cooldown candidates in hours. SelectRandomRepeatableGroupOfferActivationDelay pools them
        /// across all groups, not just this one.
        /// </summary>
        [SerializeField, CollectionNotNull]
        private int[] m_nextActivationTimes; // hours; exactly matches "Duration"

        #endregion

        #region static properties

        /// <summary>
        /// UTC instant before which no group may pick a new offer. It reads null when the key is
        /// missing or empty. A stored value that is not a number makes long.Parse throw.
        /// </summary>
        public static DateTime? NextGroupOfferActivationTime // UTC time
        {
            get
            {
                var val = PlayerPrefs.GetString(kNextGroupOfferActivationTimeKey);
                return !string.IsNullOrEmpty(val) ? (DateTime?) new DateTime(long.Parse(val)) : null;
            }
            set
            {
                if (value.HasValue)
                {
                    PlayerPrefs.SetString(kNextGroupOfferActivationTimeKey, value.Value.Ticks.ToString());
                }
                else
                {
                    PlayerPrefs.DeleteKey(kNextGroupOfferActivationTimeKey);
                }
            }
        }

        /// <summary>
        /// Cooldown length last chosen, without the active offer's duration added.
        /// RestartNextActivationDelay reuses it to restart the cooldown from the current time.
        /// </summary>
        public static TimeSpan? LastGroupOfferSelectedDelay
        {
            get
            {
                var val = PlayerPrefs.GetString(kLastGroupOfferSelectedDelayKey);
                return !string.IsNullOrEmpty(val) ? (TimeSpan?) new TimeSpan(long.Parse(val)) : null;
            }
            set
            {
                if (value.HasValue)
                {
                    PlayerPrefs.SetString(kLastGroupOfferSelectedDelayKey, value.Value.Ticks.ToString());
                }
                else
                {
                    PlayerPrefs.DeleteKey(kLastGroupOfferSelectedDelayKey);
                }
            }
        }

        /// <summary>
        /// Filled once in MetaStaticAwake; the cooldown pool is drawn from it.
        /// </summary>
        public static IReadOnlyCollection<MetaRepeatableOfferGroup> All { get; private set; }

        /// <summary>
        /// Static and not saved, so it lasts only for the session. It is set only when the group's
        /// current active offer is purchased.
        /// </summary>
        public static MetaSpecialOffer LastPurchasedThisSession { get; private set; }

        #endregion

        #region members

        /// <summary>
        /// Sorted by MetaID. The saved indices in m_activatedOffers refer to this order, so
        /// changing the sort or the offer set changes what those indices mean.
        /// </summary>
        private MetaSpecialOffer[] m_offers;

        public ReadOnlyCollection<MetaSpecialOffer> Offers => Array.AsReadOnly(m_offers);

        public ReadOnlyCollection<MetaCondition> Conditions => Array.AsReadOnly(m_conditions);

        /// <summary>
        /// Static, so one active repeatable offer blocks selection in every group.
        /// </summary>
        public static MetaSpecialOffer CurrentActiveOffer { get; private set; }

        private MetaSpecialOffer m_nextOfferToActivate;

        /// <summary>
        /// Not marked MetaData, so it starts at zero again after a reload.
        /// SetNextGroupOfferActivationTime adds it to the cooldown.
        /// </summary>
        private TimeSpan m_nextOfferToActivateDuration;

        /// <summary>
        /// Never null, because the non-nullable field converts implicitly.
        /// </summary>
        public TimeSpan? NextOfferToActivateDuration => m_nextOfferToActivateDuration;

        /// <summary>
        /// A null array, an empty array, or a null entry all count as satisfied.
        /// </summary>
        public bool ConditionsSatisfied => m_conditions != null ? m_conditions.All(con => con == null || con.IsTrue.Value) : true;

        #endregion

        [UsedImplicitly]
        private void MetaAwake()
        {
            // The Group back-reference on each offer decides membership.
            m_offers = Meta.EarlyInstance.FindObjects<MetaSpecialOffer>().Where(o => o.Group == this).OrderBy(o => o.MetaID).ToArray();
        }

        [UsedImplicitly]
        private static void MetaStaticAwake()
        {
            // Snapshot of all groups, taken once; later cooldown selection depends on it.
            All = Meta.EarlyInstance.FindObjects<MetaRepeatableOfferGroup>().ToList().AsReadOnly();
        }

        [UsedImplicitly]
        private void MetaStart()
        {
            foreach (var offer in m_offers)
            {
                // A UniRx ReactiveProperty sends its current value on subscribe, so an offer that
                // is already Active at start runs OnOfferActivated at once.
                offer.Status.Subscribe(x => OnOfferStatusChanged(offer, x));
            }
        }

        /// <summary>
        /// This returns the next offer which can be activated from this offer group.
        /// </summary>
        /// <returns>Returns the next offer to activate; null if none available at the moment.</returns>
        public MetaSpecialOffer GetNextOfferToActivate()
        {
            // offers should always exist at this point
            if (m_offers == null || m_offers.Length == 0)
            {
                return null;
            }

            if (CurrentActiveOffer != null)
            {
                return null;
            }

            if (!ConditionsSatisfied)
            {
                return null;
            }

            // check if the time for the next group offer has come
            var nextGroupOfferActivationTime = NextGroupOfferActivationTime;

            if (nextGroupOfferActivationTime.HasValue)
            {
                // An elapsed cooldown is cleared so it cannot block again. A future one makes the
                // method return null until it passes.
                if (nextGroupOfferActivationTime <= MetaTimeManager.EarlyInstance.utcNow)
                {
                    NextGroupOfferActivationTime = null;
                }
                else
                {
                    return null;
                }
            }

            // Keeps the offer picked earlier while it stays activateable, so the random choice
            // holds across repeated calls until activation.
            if (m_nextOfferToActivate != null && m_nextOfferToActivate.IsActivateable())
            {
                return m_nextOfferToActivate;
            }

            return SelectNextOfferToActivate();
        }

        private MetaSpecialOffer SelectNextOfferToActivate()
        {
            // delay has elapsed already, so we can reset it
            if (m_lastSelectedDelay.HasValue)
            {
                // Reaching this point means the cooldown has passed, so the previously picked
                // duration is dropped.
                m_lastSelectedDelay = null;
            }
            // if there are no offers left to activate yet, reset the activated offers to allow repetition
            if (m_activatedOffers == null || m_activatedOffers.All(i => i >= 0))
            {
                // Starts a new cycle when there is no record or no free slot is left. Example: [2,
                // 0, 1] becomes [-1, -1, -1]. Offers that were skipped without activating block
                // the reset, so the method can return null until they are used.
                m_activatedOffers = Enumerable.Repeat(-1, m_offers.Length).ToArray();
            }

            // Excludes offers whose index is already recorded in this cycle. If nothing qualifies,
            // the shuffle's FirstOrDefault leaves the pick null.
            var activateableOffers = m_offers.Where(o => o.IsActivateable() && !m_activatedOffers.Contains(m_offers.IndexOf(o)));

            // select next offer, first available random suits.
            m_nextOfferToActivate = activateableOffers.RandomShuffle().FirstOrDefault();

            // select duration
            m_nextOfferToActivateDuration = TimeSpan.FromHours(m_durations
                                                                .Where(d => d > 0)
                                                                .RandomShuffle()
                                                                .FirstOrDefault());

            m_lastSelectedDelay = NextOfferToActivateDuration;

            return m_nextOfferToActivate;
        }

        private void OnOfferStatusChanged(MetaSpecialOffer offer, MetaOffer.OfferStatus status)
        {
            // Only Active, Purchased and Expired change group state. An undefined status value
            // throws.
            switch (status)
            {
                case MetaOffer.OfferStatus.Disabled:
                    // do nothing
                    break;
                case MetaOffer.OfferStatus.ConditionsNotMet:
                    // do nothing
                    break;
                case MetaOffer.OfferStatus.ReadyForActivation:
                    // do nothing
                    break;
                case MetaOffer.OfferStatus.Active:
                    OnOfferActivated(offer);
                    break;
                case MetaOffer.OfferStatus.Purchased:
                    OnOfferPurchased(offer);
                    break;
                case MetaOffer.OfferStatus.Expired:
                    OnOfferExpired(offer);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }

        private void OnOfferActivated(MetaSpecialOffer offer)
        {
            // check if this offer belongs to this group
            if (offer == null || !m_offers.Contains(offer))
            {
                return;
            }

            // Any offer of this group that becomes active is tracked as current, even one this
            // group did not pick. Only the picked offer goes on to be recorded and to start the
            // cooldown.
            CurrentActiveOffer = offer;

            if (offer != m_nextOfferToActivate)
            {
                return;
            }

            // add to the activated offers
            var offerIndex = m_offers.IndexOf(offer);

            if (offerIndex < 0)
            {
                Debug.LogError("Couldn't find offer index!");
                return;
            }

            // create new array if necessary
            if (m_activatedOffers == null)
            {
                m_activatedOffers = Enumerable.Repeat(-1, m_offers.Length).ToArray();
            }

            // A duplicate is logged but still recorded in the next free slot.
            if (m_activatedOffers.Contains(offerIndex))
            {
                Debug.LogError("This should not happen");
            }

            // Example: [2, -1, -1] with offer 0 activating becomes [2, 0, -1]. Throws when every
            // slot is used.
            var nextFreeIndex = m_activatedOffers.IndexOf(-1);
            if (nextFreeIndex < 0)
            {
                throw new InvalidOperationException("No free index");
            }

            m_activatedOffers[nextFreeIndex] = offerIndex;

            m_nextOfferToActivate = null;

            // CurrentActiveOffer is set above, so the cooldown includes this offer's duration on
            // top of the random delay.
            SetNextGroupOfferActivationTime();

            MetaManager.RequestSaveIfHasInstance();

            DevelopmentBase<Development>.Log(
                $"[SpecialOfferManager] [Repeatable] Offer activated! [Name={offer.name}] [Duration={m_nextOfferToActivateDuration}] [Prefab={offer.WindowPrefab.name}]");
        }

        private void OnOfferExpired(MetaSpecialOffer offer)
        {
            if (offer == null || !m_offers.Contains(offer))
            {
                return;
            }

            // Only the current offer clears group state and restarts the cooldown.
            // MakeAvailableAgain runs for any offer of the group.
            if (offer == CurrentActiveOffer)
            {
                CurrentActiveOffer = null;

                DevelopmentBase<Development>.Log(
                    $"[SpecialOfferManager] [Repeatable] Offer expired! [Name={offer.name}] [Duration={m_nextOfferToActivateDuration}] [Prefab={offer.WindowPrefab.name}]");

                // The cooldown is normally set at activation, so this usually restarts it from now
                // using the stored delay.
                SetOrRestartNextActivationDelay();
            }

            MetaSpecialOfferManager.EarlyInstance.MakeAvailableAgain(offer);
            MetaManager.RequestSaveIfHasInstance();
        }

        private void OnOfferPurchased(MetaSpecialOffer offer)
        {
            if (offer == null || !m_offers.Contains(offer))
            {
                return;
            }

            if (offer == CurrentActiveOffer)
            {
                CurrentActiveOffer = null;
                LastPurchasedThisSession = offer;

                DevelopmentBase<Development>.Log(
                    $"[SpecialOfferManager] [Repeatable] Offer purchased! [Name={offer.name}] [Duration={m_nextOfferToActivateDuration}] [Prefab={offer.WindowPrefab.name}]");

                // Analytics runs after CurrentActiveOffer is cleared, and before the cooldown
                // restarts.
                Analytics.OnPurchase(offer);

                SetOrRestartNextActivationDelay();
            }

            MetaSpecialOfferManager.EarlyInstance.MakeAvailableAgain(offer);
            MetaManager.RequestSaveIfHasInstance();
        }

        /// <summary>
        /// Returns false without changes when a cooldown is already pending. Otherwise it picks a
        /// delay and adds the current active offer's group duration. Example: a delay of 12h, a
        /// duration of 24h and now T give T+36h, and the stored delay becomes 12h. A pick of 0 or
        /// less logs an error and returns false.
        /// </summary>
        private static bool SetNextGroupOfferActivationTime()
        {
            if (NextGroupOfferActivationTime != null)
            {
                return false;
            }

            var minActivatedTimeHours = SelectRandomRepeatableGroupOfferActivationDelay();

            if (minActivatedTimeHours > 0)
            {
                var minDuration = TimeSpan.FromHours(minActivatedTimeHours);
                var finalDuration = minDuration + (CurrentActiveOffer != null ? CurrentActiveOffer.Group.m_nextOfferToActivateDuration : TimeSpan.Zero);
                var finalNextActivationTime = MetaTimeManager.EarlyInstance.utcNow + finalDuration;
                NextGroupOfferActivationTime = finalNextActivationTime;
                LastGroupOfferSelectedDelay = minDuration;

                DevelopmentBase<Development>.Log(
                    $"[SpecialOfferManager] [Repeatable] Set next activation time for group offers. Next group offer can activate in {finalDuration.TotalHours}h ({finalNextActivationTime:u})");

                MetaManager.RequestSaveIfHasInstance();

                return true;
            }

            Debug.LogError("No delays between group offer activations set!");

            return false;
        }

        private static int SelectRandomRepeatableGroupOfferActivationDelay()
        {
            // Draws from the distinct values of every group, so groups share one pool. With no
            // groups or no values, the result is 0.
            return All.SelectMany(g => g.m_nextActivationTimes).Distinct().RandomShuffle().FirstOrDefault();
        }

        /// <summary>
        /// Overwrites any pending time with now plus the stored delay. Example: a stored 12h at
        /// time T gives T+12h. Returns false when no delay was ever stored.
        /// </summary>
        public static bool RestartNextActivationDelay()
        {
            var lastGroupOfferSelectedDelay = LastGroupOfferSelectedDelay;

            if (lastGroupOfferSelectedDelay == null)
            {
                return false;
            }

            var currentTime = MetaTimeManager.EarlyInstance.utcNow;
            var newActivationTime = lastGroupOfferSelectedDelay == null ? (DateTime?) null : currentTime + lastGroupOfferSelectedDelay.Value;
            var oldActivationTime = NextGroupOfferActivationTime;
            NextGroupOfferActivationTime = newActivationTime;
            MetaManager.RequestSaveIfHasInstance();
            DevelopmentBase<Development>.Log($"[SpecialOfferManager] [Repeatable] Reset next offer activation delay ({lastGroupOfferSelectedDelay.Value.TotalHours}h) for repeatable offers, from {oldActivationTime:s} to {newActivationTime:s}");
            return true;
        }

        /// <summary>
        /// SetNextGroupOfferActivationTime returns false when a cooldown is already pending or no
        /// positive delay was drawn; either way the stored delay is restarted from now.
        /// </summary>
        private static void SetOrRestartNextActivationDelay()
        {
            if (!SetNextGroupOfferActivationTime())
            {
                RestartNextActivationDelay();
            }
        }
    }
}
