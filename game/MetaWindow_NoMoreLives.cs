/*
 * Offers a lives product when lives run out. The purchase button is disabled before opening and
 * enabled once the window is open. While open, the window closes when lives renew on their own. A
 * successful purchase of the shown product closes it and opens the lives-refilled window. AddTo
 * ties both subscriptions to this component's lifetime.
 */
using System.Collections;
using AM;
using AM.WindowSystem;
using MetaModel;
using UniRx;
using UnityEngine;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Purchases/MetaWindow_NoMoreLives.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Purchases/MetaWindow_NoMoreLives.unity")]
public class MetaWindow_NoMoreLives : LandaBexWindow
{
    [Header("No more lives properties")]

    [SerializeField]
    private MetaProductPurchaseView m_productView;

    public override IEnumerator WindowBeforeOpen()
    {
        if (m_productView)
        {
            // Keeps the button unclickable during the opening phase.
            m_productView.SetPurchaseButtonInteractable(false);
        }

        return base.WindowBeforeOpen();
    }

    public override void OnWindowOpened()
    {
        base.OnWindowOpened();

        // Closes without further action when lives renew while the window is open.
        Singleton<MetaControllers>.Instance.Lives.ResourceRenewedAsObservable().Subscribe(_ => CloseWindow()).AddTo(this);

        if (m_productView == null)
        {
            return;
        }

        m_productView.SetPurchaseButtonInteractable(true);
        MetaProduct product = m_productView.GetObject();


        ProductsController.Instance.OnPurchaseAsObservable()
            .Where(msg => msg.Product == product && msg.State == PurchaseMessage.PurchaseState.Succeeded)
            .Subscribe(_ =>
            {
                CloseWindow();
                WindowManager.Instance.OpenWindow<MetaWindow_LivesRefilled>(
                    new MetaWindow_LivesRefilled.RefillWindowContext(product, false));
            }).AddTo(this);
    }
}
