/*
 * Shows one product for purchase in a window. Before opening, the window's context, cast to
 * MetaProduct, is pushed into each product context while the purchase button stays disabled. Once
 * opened, the button is enabled and purchase messages for that product set the button state or
 * close the window. ShopWindowContext is a plain holder of a resource, a required count and two
 * flags.
 */
using System.Collections;
using AM;
using AM.WindowSystem;
using MetaModel;
using AM.MetaSystem;
using UniRx;
using UnityEngine;

public class ShopWindowContext
{
    public MetaResource Resource;
    public int RequiredCount;
    public bool FocusOnFreeLoot = false;
    public bool ExpandOffers = false;
}

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Purchases/MetaWindow_PowerUpPurchase.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Purchases/MetaWindow_PowerUpPurchase.unity")]
public class MetaWindow_PowerUpPurchase : LandaBexWindow
{
    [Header("Power up purchase properties")]

    [SerializeField]
    private MetaProductPurchaseView m_productView;

    [SerializeField]
    private MetaContext[] m_productContext;

    /// <summary>
    /// The window's context is expected to be the MetaProduct itself and is handed to every product
    /// view.
    /// </summary>
    public override IEnumerator WindowBeforeOpen()
    {
        // Base setup runs first; without a product view the context views are never filled.
        yield return base.WindowBeforeOpen();
        if (m_productView == null)
        {
            yield break;
        }

        m_productView.SetPurchaseButtonInteractable(false);
        foreach (MetaContext t in m_productContext)
        {
            // A context that is not a MetaProduct gives null to every view.
            t.SetObject(this.context as MetaProduct);
        }
    }

    public override void OnWindowOpened()
    {
        base.OnWindowOpened();

        var ctx = this.context as MetaProduct;

        // If any of these is missing, the button stays disabled from WindowBeforeOpen and no
        // purchase messages are handled.
        if (m_productView == null
            || ctx == null
            || !ProductsController.Initialized)
        {
            return;
        }

        m_productView.SetPurchaseButtonInteractable(true);
        // The button is disabled while purchasing and re-enabled on failure, preventing double
        // purchase; success closes the window.
        ProductsController.Instance.OnPurchaseAsObservable()
            .Where(msg => msg.Product == ctx)
            .Subscribe(msg =>
            {
                // States other than these three are ignored; AddTo(this) ends the subscription
                // when this component is destroyed.
                if (msg.State == PurchaseMessage.PurchaseState.Performed)
                {
                    m_productView.SetPurchaseButtonInteractable(false);
                }
                else if (msg.State == PurchaseMessage.PurchaseState.Failed)
                {
                    m_productView.SetPurchaseButtonInteractable(true);
                }
                else if (msg.State == PurchaseMessage.PurchaseState.Succeeded)
                {
                    CloseWindow();
                }
            }).AddTo(this);
    }
}
