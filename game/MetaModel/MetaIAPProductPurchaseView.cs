/*
 * Purchase button view for an in-app product: shows its price texts, and while a purchase is
 * running replaces them with an animated loading text. When the bound object changes, the view
 * subscribes to purchase messages from ProductsController. Every message disables or re-enables
 * the purchase button whatever the product, but only messages for this product toggle the loading
 * animation.
 */
using System;
using DG.Tweening;
using MetaModel;
using TMPro;
using UniRx;
using UnityEngine;
using UniRx.Async.Triggers;
using Utils;

namespace MetaModel {
public class MetaIAPProductPurchaseView : MetaProductPurchaseView
{
	public new MetaIAPProduct GetObject()
	{
		return base.GetObject() as MetaIAPProduct;
	}
	#region Inspector stuff
	[SerializeField] TextMeshProUGUI m_loadingText;
	[SerializeField] TextMeshProUGUI m_priceCurrencyText;
	[SerializeField] TextMeshProUGUI m_priceText;
	#endregion
	#region Pending animation
	[SerializeField] float m_pendingAnimInterval = 0.5f;
	DG.Tweening.Sequence m_pendingAnimation;
	#endregion
	protected override void OnObjectChanged()
	{
		base.OnObjectChanged();
		Helpers.SetActiveGameObject(m_loadingText, false);
        // No subscription happens without a product or before the controller is initialized. AddTo
        // ties the subscription's disposal to this component.
        if (GetObject() == null || !ProductsController.Initialized)
            return;
		ProductsController.Instance.OnPurchaseAsObservable().Subscribe(HandlePurchase).AddTo(this);
	}
	protected override void OnChanged()
	{
		base.OnChanged();
		MetaIAPProduct product = GetObject();
		if (product == null)
			return;
		Helpers.SetText(m_priceCurrencyText, product.PriceCurrencyText);
		Helpers.SetText(m_priceText, product.PriceText);
	}
	void HandlePurchase(PurchaseMessage msg)
	{
		MetaIAPProduct product = GetObject();
		if (product == null)
			return;
		switch (msg.State)
		{
			case PurchaseMessage.PurchaseState.Start:
				// Purchases of any product lock this button as well, so only one purchase can be
				// started at a time from these views.
				Helpers.SetInteractable(m_purchaseButton, false);
				if (msg.Product == product)
				{
					SetPendingAnimation(true);
				}
				break;
			case PurchaseMessage.PurchaseState.Success:
			case PurchaseMessage.PurchaseState.Failure:
				Helpers.SetInteractable(m_purchaseButton, true);
				if (msg.Product == product)
				{
					SetPendingAnimation(false);
				}
				break;
			default:
				// Any other state throws.
				throw new ArgumentOutOfRangeException();
		}
	}
	void SetPendingAnimation(bool value)
	{
		// If any referenced UI element is missing, nothing changes, including the running
		// animation.
		if (m_priceCurrencyText == null || m_priceText == null || m_purchaseButton == null || m_loadingText == null)
			return;
		// Killing the previous sequence first keeps repeated calls from stacking sequences.
		m_pendingAnimation?.Kill();
		if (value)
		{
			Helpers.SetActiveGameObject(m_priceCurrencyText, false);
			Helpers.SetActiveGameObject(m_priceText, false);
			Helpers.SetActiveGameObject(m_loadingText, true);
			// Loops forever, revealing one more character every interval. For a three-character
			// text and 0.5 s, 1, 2 and 3 characters appear at 0.5, 1.0 and 1.5 s, then the cycle
			// repeats.
			m_pendingAnimation = DOTween.Sequence().SetLoops(-1);
			int length = m_loadingText.text.Length;
			for (int j = 1; j <= length; j++)
			{
				// The for variable is shared across iterations, so each callback needs its own
				// copy to capture its count.
				var visibleCharacters = j;
				m_pendingAnimation.AppendInterval(m_pendingAnimInterval).AppendCallback(() => m_loadingText.maxVisibleCharacters = visibleCharacters);
			}
		}
		else
		{
			Helpers.SetActiveGameObject(m_priceCurrencyText, true);
			Helpers.SetActiveGameObject(m_priceText, true);
			Helpers.SetActiveGameObject(m_loadingText, false);
		}
	}
	protected override void OnFinalize()
	{
		m_pendingAnimation?.Kill();
		base.OnFinalize();
	}
}
}
