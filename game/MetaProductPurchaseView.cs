/*
 * Wires a purchase button for a product. A click plays the purchase sound and asks
 * ProductsController to purchase the product, but only when a product is set and
 * ProductsController is initialized.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using AM.AudioSystem;
using AM.MetaSystem;

using Utils;

using MetaModel;
using AM;

public class MetaProductPurchaseView : MetaView<MetaProduct>
{
    [Space(10)]
    [SerializeField] protected Button m_purchaseButton;
    [SerializeField] AudioSample m_purchaseSound;

    [SerializeField] bool m_disableIfAnyPurchasing;

    protected override void OnInitialize()
    {
        Helpers.AddListenerOnClick(m_purchaseButton, OnPurchaseClick);
    }


    /// <summary>
    /// The button becomes non-interactable only for the Performed state; every other purchase state
    /// re-enables it.
    /// </summary>
    void OnAnyPurchasing(PurchaseMessage msg)
    {
        if(msg.State == PurchaseMessage.PurchaseState.Performed)
        {
            SetPurchaseButtonInteractable(false);
        }
        else
        {
            SetPurchaseButtonInteractable(true);
        }
    }

    public void SetPurchaseButtonInteractable(bool value)
    {
        m_purchaseButton.SetInteractable(value);
    }

    void OnPurchaseClick()
    {
        var product = GetObject();
        if(product == null || !Singleton<ProductsController>.Initialized)
            return;

        // The sound plays before Purchase is called, so it is heard whatever the purchase's later
        // outcome.
        AudioManager.PlayOnce(m_purchaseSound);

        Singleton<ProductsController>.Instance.Purchase(product);
    }
}
