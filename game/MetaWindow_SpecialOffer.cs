/*
 * Opens a special offer window whose look comes from a variant prefab that is loaded lazily from
 * the offer and placed under m_container. Before opening, the variant's views are bound to the
 * offer, its animation lists are merged into the window's, and its purchase button is wired to
 * lock the buttons while a purchase runs. m_isPurchasing is set from purchase messages and keeps
 * the timed auto-close from firing mid-purchase. A successful purchase closes the window, and
 * closing releases the variant handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.LazySystem;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using Sirenix.Utilities;
using Unity.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Utils;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Purchases/MetaWindow_SpecialOffer.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Purchases/MetaWindow_SpecialOffer.unity")]
public class MetaWindow_SpecialOffer : LandaBexPurchaseWindow
{
	private const string kDefaultSpecialOfferVariantName = "Default";

	[SerializeField]
	private GameObject m_container;
	
	private MetaSpecialOfferWindowPrefab m_current;
	private MetaSpecialOfferWindowAnimationPrefab m_currentAnimation;

	private LazyAsset<GameObject>.Handle m_windowVariantHandle;

	private bool m_isPurchasing;
	[SerializeField]
	private Button[] m_purchaseDisableButtons;

	public override IEnumerator WindowBeforeOpen()
	{
		yield return base.WindowBeforeOpen();

		var offer = context as MetaSpecialOffer;
		if (offer == null || offer.WindowPrefab == null || m_container == null)
		{
			yield break;
		}

		// The handle is polled each frame until loading is done, then the loaded asset is
		// instantiated under the container.
		offer.WindowPrefab.Acquire(ref m_windowVariantHandle);

		while (!m_windowVariantHandle.Done)
		{
			yield return null;
		}

		m_current = Instantiate(m_windowVariantHandle.Asset, m_container.transform).GetComponent<MetaSpecialOfferWindowPrefab>();

		OverrideWindowAnimations();

		BindViews(m_current.gameObject, offer);
		
		if (m_current == null)
		{
			yield break;
		}

		m_current.CloseButton.AddListenerOnClick(CloseWindow);

		var purchaseButton = m_current.PurchaseButton;
		if (purchaseButton == null)
		{
			yield break;
		}
        
		var iapView = m_current.gameObject.DescendantsAndSelf().OfComponent<MetaIAPProductPurchaseView>()
			.FirstOrDefault();
		if (iapView == null)
		{
			yield break;
		}

		IDisposable sub = null;
        
		// Each click disables the buttons and starts a 4-second timer that enables them again, so
		// the buttons come back even if no purchase message arrives.
		purchaseButton.onClick.AddListener(() => 
		{
			SetButtonsInteractable(false, m_current);
            
			sub = Observable.Timer(TimeSpan.FromSeconds(4)).Subscribe(a =>
			{
				SetButtonsInteractable(true, m_current);
			});
            
			if (iapView == null)
			{
				return;
			}

			var obj = iapView.GetObject();

			// Only messages for the product shown by the IAP view are handled; the subscription is
			// disposed together with this component.
			AM.Singleton<ProductsController>.Instance.OnPurchaseAsObservable()
				.Where(msg => msg.Product == obj)
				.Subscribe(msg =>
				{
					switch (msg.State)
					{
						// Performed restarts the 4-second lock, and this time the IAP view's own
						// purchase button is re-enabled when it ends; Failed unlocks at once;
						// Succeeded only clears the flag and leaves closing to
						// OnPurchaseSucceeded.
						case PurchaseMessage.PurchaseState.Performed:
							m_isPurchasing = true;
							SetButtonsInteractable(false, m_current);
							iapView.SetPurchaseButtonInteractable(false);
                            
							if (sub != null)
							{
								sub.Dispose();
							}

							sub = Observable.Timer(TimeSpan.FromSeconds(4)).Subscribe(a =>
							{
								SetButtonsInteractable(true, m_current);
								iapView.SetPurchaseButtonInteractable(true);
							});
							break;
						case PurchaseMessage.PurchaseState.Failed:
							m_isPurchasing = false;
							SetButtonsInteractable(true, m_current);
							iapView.SetPurchaseButtonInteractable(true);
							break;
						case PurchaseMessage.PurchaseState.Succeeded:
							m_isPurchasing = false;
							break;
					}
				}).AddTo(this);
		});

		m_current.AdditionalText.SetText(offer.AdditionalText);
	}

	/// <summary>Binds the offer variant's views (a window's or the HUD's) to the offer.</summary>
	public static void BindViews(GameObject variant, MetaSpecialOffer offer)
	{
		var views = variant.GetComponentsInChildren<MetaView>(true);
        
		foreach (var view in views)
		{
			var lazyObjectProvider = view.gameObject.GetComponent<LazyMetaObjectProvider>();

			// Views whose provider has its own initial object keep it; every other view, including
			// one with no provider, is given the offer.
			if (!lazyObjectProvider || !lazyObjectProvider.InitialObject)
			{
				view.SetObject(offer);
			}
		}
	}

	protected override void OnPurchaseSucceeded(MetaProduct product)
	{
		base.OnPurchaseSucceeded(product);

		var context = this.context as MetaSpecialOffer;
		if (context == null)
		{
			return;
		}

		var gradualContext = context as MetaGradualSpecialOffer;
		// A gradual offer closes the window only once it is fully purchased; earlier steps leave
		// it open.
		if (gradualContext != null && !gradualContext.Purchased)
		{
			return;
		}

		CloseWindow();
	}

	public override void OnWindowClosed()
	{
		if (m_windowVariantHandle != null)
		{
			m_windowVariantHandle.Lazy.Release(ref m_windowVariantHandle);
			m_windowVariantHandle = null;
		}

		base.OnWindowClosed();
	}

	protected override List<MetaProduct> GetProducts()
	{
		return gameObject.Descendants()
			.OfComponent<MetaProductPurchaseView>()
			.Select(view => view.GetObject())
			.ToList();
	}

	public override void OnWindowOpened()
	{
		base.OnWindowOpened();

		var context = this.context as MetaSpecialOffer;
		if (context == null)
		{
			return;
		}

		var remainingTime = context.RemainingTime;
		if (remainingTime == null)
		{
			return;
		}

		// Once RemainingTime has passed, ignoring time scale, the window closes on the first late
		// update where no purchase is running and it is still open; a null RemainingTime turns
		// this off.
		Observable.EveryLateUpdate().Where(x => !m_isPurchasing && state == Window.State.Opened).Take(1).DelaySubscription(remainingTime.Value, Scheduler.MainThreadIgnoreTimeScale).Subscribe(_ => CloseWindow()).AddTo(this);
	}

	private void SetButtonsInteractable(bool interactable, MetaSpecialOfferWindowPrefab window)
	{		
		window.PurchaseButton.SetInteractable(interactable, false);
		// The close button always comes from m_current, whatever window is passed in.
		m_current.CloseButton.SetInteractable(interactable, false);
		foreach (var button in m_purchaseDisableButtons)
		{
			button.SetInteractable(interactable, false);
		}
	}

	private void OverrideWindowAnimations()
	{
		m_currentAnimation = m_current.GetComponent<MetaSpecialOfferWindowAnimationPrefab>();
		if (m_currentAnimation == null)
		{
			return;
		}

		// Fade objects from the variant are added to the window's own list, while the scale, slide
		// and tween lists are replaced outright.
		if (FadeAnimationObjects != null)
		{
			FadeAnimationObjects.AddRange(m_currentAnimation.FadeAnimationObjects);
		}
		else
		{
			FadeAnimationObjects = m_currentAnimation.FadeAnimationObjects;
		}

		ScaleAnimationObjects = m_currentAnimation.ScaleAnimationObjects;
		SlideAnimationObjects = m_currentAnimation.SlideAnimationObjects;
		TweenAnimationObjects = m_currentAnimation.TweenAnimationObjects;
	}
}
