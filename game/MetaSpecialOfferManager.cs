using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;
using AM;
using AM.MetaSystem;
using AM.Utils;
using UniRx;
using AM.WindowSystem;
using MetaModel;
using Utils;
using Object = UnityEngine.Object;

// ReSharper disable once CheckNamespace
public class MetaSpecialOfferManager : AM.Singleton<MetaSpecialOfferManager>
{
	private const string kTicksKey = "MetaSpecialOfferManager.LastofferActivationTime";

	[SerializeField] private TimeSpanSerialized m_minTimeBetweenOfferActivations;

	public static IReadOnlyCollection<MetaModel.MetaSpecialOffer> All;
	public static IReadOnlyCollection<MetaSpecialOffer> AllPurchaseable;

	private bool m_setActiveOffers = false;
	private readonly Queue<MetaSpecialOffer> m_offersToShow = new Queue<MetaSpecialOffer>();
	private readonly HashSet<MetaSpecialOfferHUDView> m_views = new HashSet<MetaSpecialOfferHUDView>();
	private static int m_lastExpireRefreshFrame = -1;

	//**things for shop offers
	void HandleShopSpecialOffers()
	{
		MetaShopSpecialOffer[] objs = MetaManager.Instance.FindObjects<MetaShopSpecialOffer>();

		for (int i = 0; i < objs.Length; i++)
		{
			MetaShopSpecialOffer offer = objs[i];
			if (offer.Status.Value != MetaOffer.OfferStatus.Active)
				continue;

			// Finish time is always rebuilt from the initial start date plus duration, so a
			// restart keeps the same deadline instead of extending it.
			offer.FinishTime = offer.InitialStartDate + offer.Duration;

			DateTime now = MetaTimeManager.EarlyInstance.localNow;

			offer.Timer = new RepeatableTimer
			{
				CycleDuration = offer.FinishTime.Value - now,
				Interval = 5,
				Repeatable = false,
				StartTime = now,
				FinishTime = offer.FinishTime.Value,
			};

			// Take(1) makes the expiry fire at most once even though the timer ticks every
			// interval.
			offer.Timer.OnCycleCompleted().Take(1).Subscribe(_ =>
			{
				offer.Status.Value = MetaOffer.OfferStatus.Expired;
			});

			offer.Timer.Start();

			// IAP for shop offers become ConditionsNotMet when offer is redeemed => we
			// don't need to subscribe to IAP status.

			ProductsController.EarlyInstance.OnPurchaseAsObservable()
				.Where(msg => msg.State == PurchaseMessage.PurchaseState.Succeeded)
				.Where(msg => offer.IAPProducts.Contains(msg.Product))
				.Subscribe(msg => HandleShopSpecialOfferPurchase(offer, msg.Product))
				.AddTo(this);
		}
	}

	void HandleShopSpecialOfferPurchase(MetaShopSpecialOffer offer, MetaProduct product)
	{
		offer.Status.Value = MetaOffer.OfferStatus.Purchased;
		offer.Purchased = true;
		offer.Locked = true;
	}

	private int ActiveOfferCount => All.Count(o => o.IsActive());
	private bool CanActivateOffers { get; set; }
	public bool OpenedByUser { get; set; }

	public DateTime? LastOfferActivationTime
	{
		get
		{
			// Ticks are stored as a string because PlayerPrefs has no 64-bit integer type. A
			// missing or empty value means no offer was ever activated.
			var ticks = PlayerPrefs.GetString(kTicksKey, null);
			if (string.IsNullOrEmpty(ticks))
				return null;
			return new DateTime(long.Parse(ticks));
		}
		set
		{
			// Assigning null leaves the stored time untouched; the value can never be cleared this
			// way.
			if (!value.HasValue)
				return;
			PlayerPrefs.SetString(kTicksKey, value.Value.Ticks.ToString());
		}
	}

	private bool CanActivateOfferNow()
	{
		// With no minimum gap configured, activations are never throttled.
		if (m_minTimeBetweenOfferActivations == null)
			return true;

		DateTime? lastActivation = LastOfferActivationTime;

		// no activations == we can activate now.
		if (lastActivation == null)
			return true;

		DateTime now = MetaTimeManager.EarlyInstance.localNow;
		// With a 2 hour gap and a last activation at 10:00, this is true from 12:00 onward.
		return now - lastActivation.Value >= m_minTimeBetweenOfferActivations;
	}

	//**initialization
	protected override IEnumerator OnInitialize()
	{
		// Cheat offsets shift localNow, so running expiry coroutines and activation checks must be
		// refreshed when the offset changes.
		yield return MetaTimeManager.WaitUntilInitialized();
		MetaTimeManager.Instance.OnCheatOffsetChanged.Subscribe(_ =>
		{
			// To refresh expiration coroutines as they are DateTime based inside them.
			RefreshExpireCoroutines();

			// To recheck active offers.
			m_setActiveOffers = true;
		});

		yield return MetaManager.WaitUntilInitialized();

		// Ordered by descending priority once; later LINQ in this class relies on this list but
		// still re-sorts where order matters.
		All = Meta.EarlyInstance.FindObjects<MetaSpecialOffer>().OrderByDescending(o => o.Priority).ToList().AsReadOnly();
		// All initial statuses are set before any condition is subscribed, so condition callbacks
		// never see an offer still in its default status.
		foreach (MetaModel.MetaSpecialOffer offer in All)
			SetInitialStatus(offer);

		foreach (MetaModel.MetaSpecialOffer offer in All)
		{
			if (offer.Type != MetaOffer.OfferType.Invalid)
				CheckConditionsAndSubscribe(offer);

			UpdateOfferStatus(offer);
		}

		// Snapshot taken once at startup: offers that become purchasable later are not in this
		// list and get no status or purchase subscriptions.
		AllPurchaseable = All.Where(o => o.Enable && !o.Purchased && !o.IsExpired()).ToList().AsReadOnly();

		SubscribeToOffers();
		m_setActiveOffers = true;
		CanActivateOffers = true;

		// All activation and HUD work is deferred to LateUpdate and batched through
		// m_setActiveOffers, so many status changes in one frame cause one pass.
		MainThreadDispatcher.LateUpdateAsObservable().Subscribe(_ => OnLateUpdate());

		//**shop-special offer stuff
		HandleShopSpecialOffers();

		ProductsController.EarlyInstance.OnPurchaseAsObservable()
			.Where(p => p.Product != null && p.Product is MetaIAPProduct && p.State == PurchaseMessage.PurchaseState.Succeeded)
			.Subscribe(x => OnIAPPurchase(x.Product as MetaIAPProduct));
	}

	/// <summary>
	/// Purchases of any IAP product reset the repeatable-offer delay and trigger a re-evaluation of
	/// which offers to show.
	/// </summary>
	void OnIAPPurchase(MetaIAPProduct iapProduct)
	{
		// If we are showing a repeatable offer then we don't want to switch to another repeatable offer while this one is still visible.
		if (MetaRepeatableOfferGroup.CurrentActiveOffer != null)
			return;

		var last = MetaRepeatableOfferGroup.LastPurchasedThisSession;
		// Buying a product of the repeatable offer just purchased this session does not restart
		// the delay again.
		if (last != null && last.IAPProducts.Contains(iapProduct))
			return;

		MetaRepeatableOfferGroup.RestartNextActivationDelay();

		m_setActiveOffers = true;
	}

	private void SubscribeToOffers()
	{
		foreach (MetaSpecialOffer offer in AllPurchaseable)
		{
			// Status is a reactive property; the subscription also fires immediately with the
			// current value.
			offer.Status.Subscribe(x => OnOfferStatusChange(offer));

			ProductsController.EarlyInstance.OnPurchaseAsObservable()
				.Where(msg => msg.State == PurchaseMessage.PurchaseState.Succeeded)
				.Where(msg => offer.AllProducts.Contains(msg.Product))
				.Subscribe(msg => HandlePurchase(offer, msg.Product))
				.AddTo(this);
		}
	}

	private void HandlePurchase(MetaSpecialOffer offer, MetaProduct product)
	{
		// If we are in a gradual offer, we want to open the gradual step window and not mark the offer as "Purchased".
		var gradual = offer as MetaGradualSpecialOffer;
		// Gradual offers only become Purchased after every free product, every IAP product and the
		// bonus product have been bought.
		if (gradual != null)
		{
			// Check we are in the gradual skin step window. We should receive the iap and free products only from there.
			if (gradual.FreeProducts.All(p => p.EverPurchased))
			{
				// All gradual products have been purchased. Open the prize window unless the bonus product was also purchased.
				if (gradual.IAPProducts.All(p => p.EverPurchased))
				{
					// The bonus is granted by a purchase call on the bonus product, which should
					// raise a Succeeded message and re-enter this method, this time taking the
					// Purchased branch.
					if (gradual.BonusProduct.EverPurchased)
					{
						gradual.Purchased = true;
						UpdateOfferStatus(offer);
					}
					else
					{
						// Produce bonus.
						ProductsController.EarlyInstance.Purchase(gradual.BonusProduct);
						MetaWindow_AlternativePathPrize.SingleSkinContext context = new MetaWindow_AlternativePathPrize.SingleSkinContext(gradual.BonusProduct, false);
						WindowQueueManager.Instance.OpenWhenPossible<MetaWindow_AlternativePathPrize>(context);
					}
				}
			}

			return;
		}

		offer.Purchased = true;
		UpdateOfferStatus(offer);
	}

	private void OnOfferStatusChange(MetaSpecialOffer offer)
	{
		switch (offer.Status.Value)
		{
			case MetaOffer.OfferStatus.Active:
				m_offersToShow.Enqueue(offer);
				break;
			case MetaOffer.OfferStatus.ReadyForActivation:
				// Only request activation if no offer is currently active, so a newly ready offer
				// does not bump the visible one.
				if (ActiveOfferCount < 1)
				{
					m_setActiveOffers = true;
					CanActivateOffers = true;
				}

				break;
			case MetaOffer.OfferStatus.ConditionsNotMet:
				m_setActiveOffers = true;
				CanActivateOffers = true;
				break;
			case MetaOffer.OfferStatus.Purchased:
			case MetaOffer.OfferStatus.Expired:

				// key part for better offer functionality, whenever an offer
				// expires, instead of rechecking, blindly set all offers again
				m_setActiveOffers = true;
				// Activation is blocked after a purchase or expiry; the pass only reassigns HUD
				// views until something else sets CanActivateOffers again.
				CanActivateOffers = false;
				break;
		}
	}

	private void OnLateUpdate()
	{
		SetActiveOffers();
		SetActiveFeatureBasedOffer();
		ShowActiveOffers();
	}

	private void SetActiveOffers()
	{
		if (!m_setActiveOffers)
			return;

		m_setActiveOffers = false;

		// At most one regular offer slot is ever filled, regardless of how many views are
		// registered.
		int viewsCount = Mathf.Min(1, m_views.Count);
		if (viewsCount <= 0)
			return;

		var regularOffers = All.Where(o => o.Type != MetaModel.MetaOffer.OfferType.FeatureBasedSpecialOffer).ToList();
		// Ties in priority go to the offer ending sooner; offers with no end date sort last.
		var activeOffers = regularOffers.Where(o => o.IsActive())
			.OrderByDescending(o => o.Priority).ThenBy(o => o.EndDate?.Ticks ?? long.MaxValue)
			.Take(viewsCount).ToList();

		if (activeOffers.Count < viewsCount && CanActivateOffers)
		{
			// List has:
			// * Group offers that are ready for activation.
			// * Non group offers.
			var offersReadyForActivation = regularOffers.Where(o => o.IsActivateable()).OrderBy(o => o.EndDate?.Ticks ?? long.MaxValue).ThenBy(o => o.StartDate?.Ticks ?? long.MinValue).ToList();

			// valid offers for activation ordered by priority
			// group offers will be replaced by the next offer of the group, so more than one offer of the same group can be activated
			var validOffers = offersReadyForActivation.Where(o => o.IsGroupOffer()).Select(o => o.Group).Distinct().Select(o => o.GetNextOfferToActivate())
				.Concat(offersReadyForActivation.Where(o => o.Group == null)).Where(o => o != null).OrderByDescending(o => o.Priority)
				.ToList();

			foreach (MetaSpecialOffer offer in validOffers)
			{
				// Offers flagged IgnoresActivationTimeLimit skip the minimum gap. Every activation
				// restamps the time, so after the first one later offers in the same pass are
				// usually held back.
				if (!CanActivateOfferNow() && offer.IgnoresActivationTimeLimit == false)
					continue;

				Activate(offer);

				// for normal offers, that update the activation time, set it up to here
				// for group-offers, the updating of the activation time is already taken care of when the group-offer is active
				LastOfferActivationTime = MetaTimeManager.EarlyInstance.localNow;
			}

			// first active + activated offers, ordered by more urgent, then order by less time left from the regular offers
			activeOffers = activeOffers.Concat(offersReadyForActivation.Where(o => o.IsActive()))
			.OrderBy(o => o.RemainingTime?.Ticks ?? long.MaxValue).ToList();
		}

		// All views are cleared first, including the feature-based slot;
		// SetActiveFeatureBasedOffer runs right after in the same LateUpdate and refills that
		// slot.
		foreach (MetaSpecialOfferHUDView view in m_views)
			view.SetObject(null);
		// Regular offers only go to views that are not the feature-based slot.
		var enumerator = m_views.Where(v => v.FeatureBasedOfferSlot == false).GetEnumerator();
		foreach (MetaSpecialOffer offer in activeOffers)
		{
			if (!enumerator.MoveNext())
				break;
			enumerator.Current.SetObject(offer);
			Helpers.SetActiveGameObject(enumerator.Current, true);
		}
	}

	private void SetActiveFeatureBasedOffer()
	{
		// Unlike SetActiveOffers, this runs every frame and ignores CanActivateOffers, so a ready
		// feature-based offer is activated as soon as the gap allows.
		var featureBasedOffers = All.Where(o => o.Type == MetaModel.MetaOffer.OfferType.FeatureBasedSpecialOffer).ToList();
		var activeOffer = featureBasedOffers.Where(o => o.IsActive()).OrderByDescending(o => o.Priority).ThenBy(o => o.EndDate?.Ticks ?? long.MaxValue).FirstOrDefault();

		if (activeOffer == null)
		{
			// List has:
			// * Group offers that are ready for activation.
			// * Non group offers.
			var offersReadyForActivation = featureBasedOffers.Where(o => o.IsActivateable()).OrderByDescending(o => o.Priority).FirstOrDefault();

			if (offersReadyForActivation == null)
			{
				return;
			}

			if (!CanActivateOfferNow() && offersReadyForActivation.IgnoresActivationTimeLimit == false)
			{
				return;
			}

			Activate(offersReadyForActivation);

			// or normal offers, that update the activation time, set it up to here
			// or group-offers, the updating of the activation time is already taken care of when the group-offer is active
			LastOfferActivationTime = MetaTimeManager.EarlyInstance.localNow;

			activeOffer = offersReadyForActivation;
		}

		MetaSpecialOfferHUDView viewForFeatureBasedOffer = m_views.FirstOrDefault(v => v.FeatureBasedOfferSlot == true);

		if (viewForFeatureBasedOffer != null && activeOffer != null)
		{
			viewForFeatureBasedOffer.SetObject(activeOffer);
			Helpers.SetActiveGameObject(viewForFeatureBasedOffer, true);
		}
	}

	private void ShowActiveOffers()
	{
		while (m_offersToShow.Count > 0)
		{
			ShowForFirstTimeToday(m_offersToShow.Dequeue(), false);
		}
	}

	public bool AddView(MetaSpecialOfferHUDView view)
	{
		// Duplicate adds return false and do not trigger a re-evaluation.
		if (!m_views.Add(view))
			return false;

		m_setActiveOffers = true;
		CanActivateOffers = true;

		return true;
	}

	public bool RemoveView(MetaSpecialOfferHUDView view)
	{
		if (!m_views.Remove(view))
			return false;

		m_setActiveOffers = true;

		return true;
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		// Only on resume; coroutines measure unscaled frame time, so time spent paused must be
		// recomputed from the clock.
		if (pauseStatus) return;
		RefreshExpireCoroutines();
	}

	private void OnApplicationFocus(bool hasFocus)
	{
		if (!hasFocus)
			return;
		RefreshExpireCoroutines();
	}

	/// <summary>
	/// Restarts expire coroutines of all active offers and makes the ones which is passed
	/// already to expire and becomes no more active.
	/// </summary>
	private void RefreshExpireCoroutines()
	{
		// If the instance isn't initialized yet, just skip, it will be called when initialized.
		if (!Initialized)
			return;

		// It is triggered multiple times by the callbacks in MetaTimeManagement,
		// so only updating at frame level.
		if (m_lastExpireRefreshFrame >= Time.frameCount)
			return;

		m_lastExpireRefreshFrame = Time.frameCount;

		var offers = All.Where(o => o.IsActive()).ToArray();
		foreach (MetaSpecialOffer offer in offers)
		{
			// Each restart assigns a new id, which makes the previous coroutine for that offer
			// stop at its next check.
			StartExpireCoroutine(offer);
		}
	}

	//**offer management
	private void SetInitialStatus(MetaSpecialOffer offer)
	{
		if (offer.Type == MetaOffer.OfferType.Invalid)
		{
			Debug.LogWarning("Invalid special offer " + this.name);
			offer.Status.Value = MetaOffer.OfferStatus.Disabled;
			return;
		}

		if (offer.Enable == false)
		{
			offer.Status.Value = MetaOffer.OfferStatus.Disabled;
			return;
		}

		if (offer.Purchased)
		{
			offer.Status.Value = MetaOffer.OfferStatus.Purchased;
			return;
		}

		// A stored ExpireTime means the offer expired in an earlier session.
		if (offer.ExpireTime is DateTime)
		{
			offer.Status.Value = MetaOffer.OfferStatus.Expired;
			return;
		}

		bool passedEndDate = false;
		DateTime now = MetaTimeManager.EarlyInstance.localNow;
		switch (offer.Type)
		{
			case MetaOffer.OfferType.ShopSpecialOffer:
				if (offer.FinishTime is DateTime finishTime)
				{
					// A shop offer without a FinishTime stays in its current status and is not
					// expired.
					passedEndDate = finishTime < now ? true : false;
					if (!passedEndDate)
					{
						offer.Status.Value = MetaOffer.OfferStatus.Active;
						StartExpireCoroutine(offer);
					}
				}

				break;
			// A feature-based offer with no EndDate skips this block and keeps its current status.
			case MetaOffer.OfferType.FeatureBasedSpecialOffer when offer.EndDate != null:
			case MetaOffer.OfferType.SpecialOffer:
				// Comparing with a null EndDate is false, so an offer without an end date never
				// expires here.
				passedEndDate = now > offer.EndDate;

				// If it is not time and not expired, set it to Active state and start expiration coroutine.
				if (!passedEndDate && offer.FinishTime is DateTime)
				{
					offer.Status.Value = MetaOffer.OfferStatus.Active;
					StartExpireCoroutine(offer);
				}
				break;
		}

		// If passed end date, set status to Expired.
		if (passedEndDate)
		{
			// We need to set FinishTime to the end date so the correct time left value,
			// which is 0 when it is equal to or passed the end date, can be obtained
			// from the offer subcomponents (e.g. label components). The time left is
			// 0 because the end is not reached yet but when the user enters the game
			// it is already passed but the expiration coroutine is just not started yet,
			// but the offer time showing components should reflect the correct state as
			// fast as possible (without waiting a frame).
			if (offer.FinishTime is DateTime)
				offer.EndDate = (DateTime)offer.FinishTime;

			offer.Status.Value = MetaOffer.OfferStatus.Expired;
		}
	}

	private void UpdateOfferStatus(MetaOffer offer, TimeSpan? delay = null)
	{
		if (offer.Status == null)
			return;

		if (delay != null)
		{
			// Will be differently handled if time req starts coroutine for each offer.
			Observable.Timer((TimeSpan) delay).Subscribe(_ => UpdateOfferStatus(offer));
			return;
		}

		// If the respective offer is part of a group, the group's conditions also needs to be met in addition to the offer's condiitons

		var cond = offer.Conditions ?? Enumerable.Empty<MetaCondition>();
		// Group conditions are added to the offer's own conditions, and Distinct removes
		// conditions shared by both.
		if (offer.IsGroupOffer())
			cond = cond.Concat(offer.Group.Conditions).Distinct();

		// An empty condition list counts as satisfied.
		offer.ConditionsSatisfied = cond.Count(c => !c.IsTrue.Value) == 0;

		MetaOffer.OfferStatus status = offer.Status.Value;

		switch (status)
		{
			case MetaOffer.OfferStatus.ConditionsNotMet:
			{
				if (offer.ConditionsSatisfied)
				{
					// Cast throws if a non-special offer reaches this branch.
					var specialOffer = (MetaSpecialOffer) offer;
					if (offer.Type == MetaOffer.OfferType.EventSpecialOffer || offer.Type == MetaOffer.OfferType.FeatureBasedSpecialOffer)
					{
						var now = MetaTimeManager.EarlyInstance.localNow;
						if (offer.EndDate is DateTime endDate && now >= endDate)
						{
							// Expire it.
							specialOffer.ExpireTime = MetaTimeManager.EarlyInstance.localNow;
							offer.Status.Value = MetaOffer.OfferStatus.Expired;
							
							// Save it.
							MetaManager.RequestSaveIfHasInstance();
							return;
						}

						if (offer.StartDate is DateTime startDate && now < startDate)
						{
							// not available so far
							UpdateOfferStatus(offer, offer.StartDate - now);
							return;
						}
					}
					else if (specialOffer.IsChainOffer)
					{
						if (!specialOffer.NextShowTime.HasValue)
						{
							// First time.
							var prevOffer = specialOffer.Conditions.Where(c => c.GetType() == typeof(MetaSpecialOfferConditionChain))
								.Cast<MetaSpecialOfferConditionChain>()
								.Select(q => q.PreviousOffer).OrderByDescending(o => o.ExpireTime ?? o.FinishTime.Value).FirstOrDefault();

							// With no previous chained offer the gap counts as infinite, so the
							// offer is ready at once.
							var timeSincePrevOfferExpired = prevOffer == null ? TimeSpan.MaxValue : MetaTimeManager.EarlyInstance.localNow - (prevOffer.ExpireTime ?? prevOffer.FinishTime.Value);

							if (timeSincePrevOfferExpired < specialOffer.TimeBetweenDisplays)
							{
								specialOffer.NextShowTime = MetaTimeManager.Instance.localNow + specialOffer.TimeBetweenDisplays;
								MetaManager.RequestSaveIfHasInstance();
								UpdateOfferStatus(offer, specialOffer.TimeBetweenDisplays);
								return;
							}
						}
						else
						{
							// Check if it have to be shown or not
							// If the first time not enought #TimeBetweenDisplays has passed or if the offer has extra displays left
							// repeat to expire
							if (specialOffer.NextShowTime.Value > MetaTimeManager.Instance.localNow)
							{
								UpdateOfferStatus(offer, specialOffer.NextShowTime.Value - MetaTimeManager.Instance.localNow);
								return;
							}

							// Chain offers stop becoming ready once their activations exceed the
							// extra display count.
							if (specialOffer.ActivationCount > specialOffer.ExtraDisplayCount)
								return;
						}
					}

					offer.Status.Value = MetaOffer.OfferStatus.ReadyForActivation;
				}

				break;
			}

			case MetaOffer.OfferStatus.ReadyForActivation:
			{
				if (!offer.ConditionsSatisfied)
					offer.Status.Value = MetaOffer.OfferStatus.ConditionsNotMet;

				break;
			}

			case MetaOffer.OfferStatus.Active:
			{
				if (offer.Purchased)
					offer.Status.Value = MetaOffer.OfferStatus.Purchased;
				break;
			}

			case MetaOffer.OfferStatus.Disabled:
			case MetaOffer.OfferStatus.Purchased:
			case MetaOffer.OfferStatus.Expired:
				break;

			default:
				// Any status not handled above is treated as a programming error.
				throw new ArgumentOutOfRangeException();
		}
	}

	private void CheckConditionsAndSubscribe(MetaOffer offer)
	{
		// Offers with neither own nor group conditions keep ConditionsSatisfied unchanged and are
		// never re-checked by conditions.
		if (offer.Conditions == null && offer.Group == null)
			return;

		// If the respective offer is part of a group, the group's conditions also needs to be met in addition to the offer's condiitons

		var cond = offer.Conditions ?? Enumerable.Empty<MetaCondition>();
		if (offer.IsGroupOffer())
			cond = cond.Concat(offer.Group.Conditions).ToArray();

		foreach (MetaCondition c in cond)
			c.Initialize();

		offer.ConditionsSatisfied = cond.All(c => c.IsTrue.Value == true);

		foreach (MetaCondition c in cond)
			c.IsTrue.Where(x => x == true).Subscribe(_ => UpdateOfferStatus(offer));
	}

	private void Activate(MetaSpecialOffer offer)
	{
		if (offer.Status.Value != MetaOffer.OfferStatus.ReadyForActivation)
			throw new InvalidOperationException("Error activating offer " + this.name + ". Can only activate offers that have status ReadyForActivation.");

		if (offer.IsGroupOffer())
		{
			offer.StartDate = MetaTimeManager.EarlyInstance.localNow;
			offer.FinishTime = offer.StartDate.Value + offer.Group.NextOfferToActivateDuration.Value;
		}
		else if (offer.Type == MetaOffer.OfferType.SpecialOffer)
		{
			if (offer.FinishTime == null)
			{
				offer.StartDate = MetaTimeManager.EarlyInstance.localNow;
				offer.FinishTime = offer.StartDate + offer.Duration;
			}
			else
				offer.StartDate = offer.FinishTime - offer.Duration;

			offer.EndDate = offer.FinishTime;
		}
		else if (offer.Type == MetaOffer.OfferType.EventSpecialOffer ||
				offer.Type == MetaOffer.OfferType.FeatureBasedSpecialOffer)
		{
			if(offer.EndDate != null)
				offer.FinishTime = offer.EndDate;
		}

		MetaManager.RequestSaveIfHasInstance();

		offer.SelectCurrentPrefabs(false);
		// Becoming Active enqueues the offer through OnOfferStatusChange, and the count must rise
		// before the expiry coroutine reads it.
		offer.Status.Value = MetaOffer.OfferStatus.Active;
		offer.ActivationCount++;

		StartExpireCoroutine(offer);
	}

	private bool ShowForFirstTimeToday(MetaSpecialOffer offer, bool openedByUser)
	{
		if (offer.DisplayedToday())
			return false;

		ShowOffer(offer, openedByUser);
		return true;
	}

	public void ShowOffer(MetaSpecialOffer offer, bool openedByUser)
	{
		// Don't show while loading. It is called when loading from OnSceneLoaded.which also fires when creating a new game.
		if (openedByUser && SceneLoader.EarlyInstance.IsLoading)
			return;

		OpenedByUser = openedByUser;
		offer.DisplayCount++;

		if (openedByUser)
		{
			offer.UserDisplayCount++;
			WindowManager.Instance.OpenWindow<MetaWindow_SpecialOffer>(offer);
		}
		else if (offer.FirstDisplayTime == null)
			WindowQueueManager.EarlyInstance.OpenWhenPossible<MetaWindow_SpecialOffer>(offer);
		else
			WindowQueueManager.EarlyInstance.Add<MetaWindow_SpecialOffer>(offer);

		offer.LastDisplayTime = MetaTimeManager.EarlyInstance.localNow;

		// FirstDisplayTime is set only on the first display, and DisplayCount is saved with it.
		if (offer.DisplayCount == 1)
			offer.FirstDisplayTime = offer.LastDisplayTime;

		MetaManager.RequestSaveIfHasInstance();
	}

	private void StartExpireCoroutine(MetaSpecialOffer offer)
	{
		offer.ExpireCoroutineId = Guid.NewGuid();
		MainThreadDispatcher.StartUpdateMicroCoroutine(ExpireCoroutine(offer));
	}

	/// <summary>
	/// Coroutine that runs until an offer expires. When the offer time ends, finds out if it is a chained one and sets the new state 
	/// or just expires. The respective UI elements will close as it listen if the time becomes 0 (status becomes Expired).
	/// </summary>
	private IEnumerator ExpireCoroutine(MetaSpecialOffer offer)
	{
		if (!offer.IsActive())
			yield break;

		// We need to store the current id because the offer object might be
		// deserialized again (e.g. when importing from Cloud), so we can't
		// use reference comparison to break the coroutine loop.
		var id = offer.ExpireCoroutineId;

		// Waits one frame before reading the time, so a restart earlier in the same frame can
		// replace this coroutine first.
		yield return null;
		TimeSpan time = TimeSpan.Zero;
		// Finish time was the initial end date, then end date can change for segmented offers in case due to in cases when price updates to a new one.
		// so give preference to FinishTime if not null.
		if (offer.FinishTime is DateTime finishTime)
			time = finishTime - MetaTimeManager.EarlyInstance.localNow;
		else if (offer.EndDate is DateTime endTime)
			time = endTime - MetaTimeManager.EarlyInstance.localNow;

		// time is a struct so the reference comparison doesn't work here
		while (time.Ticks > 0 && offer.IsActive() && id == offer.ExpireCoroutineId)
		{
			yield return null;
			// Counts down by real frame time rather than re-reading the clock, which is why resume
			// and focus restart it.
			time -= TimeSpan.FromSeconds(Time.unscaledDeltaTime);
		}

		if (id != offer.ExpireCoroutineId)
			yield break;

		if (!offer.IsActive())
		{
			yield break;
		}

		// Chain show offer
		if (offer.IsChainOffer && offer.ActivationCount < offer.ExtraDisplayCount + 1)
		{
			// Added delay time, we will show the next one after "delayTime" when this is expired
			offer.NextShowTime = MetaTimeManager.Instance.localNow + offer.TimeBetweenDisplays;
			offer.Status.Value = MetaOffer.OfferStatus.ConditionsNotMet;

			Observable.Timer(offer.TimeBetweenDisplays).Subscribe(_ => UpdateOfferStatus(offer));
		}
		else
		{
			// If it is "chained" offer (which means it is secuence), we have to show the next chained offer if it exists.
			// when the current one expires, and we have to wait until time "delay"
			offer.ExpireTime = MetaTimeManager.EarlyInstance.localNow;
			offer.Status.Value = MetaOffer.OfferStatus.Expired;
			MetaManager.RequestSaveIfHasInstance();
		}
	}

	/// <summary>
	/// Expire time should have been set to null at the Meta level
	/// </summary>
	/// <param name="offer"></param>
	public void MakeAvailableAgain(MetaSpecialOffer offer)
	{
		if (offer == null)
			return;

		// Status is reset before the dates are cleared, so status listeners run while the old
		// dates are still set.
		offer.Status.Value = MetaOffer.OfferStatus.ConditionsNotMet;
		offer.EndDate = null;
		offer.FinishTime = null;
		offer.Purchased = false;

		UpdateOfferStatus(offer);
	}

	public void Refresh()
	{
		m_setActiveOffers = true;
	}
}
