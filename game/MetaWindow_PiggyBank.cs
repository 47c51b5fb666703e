/*
 * A purchase window for the piggy bank, whose products come from PiggyBankController. On open, it
 * notifies the controller and wires an info button that swaps this window for the dragonbank info
 * window. A successful purchase opens the shop prize window for that product, with a callback that
 * closes this window.
 */
using System.Collections.Generic;
using AM;
using AM.BundleSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using Unity.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utils;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Purchases/MetaWindow_PiggyBank.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Purchases/MetaWindow_PiggyBank.unity")]
public class MetaWindow_PiggyBank : LandaBexPurchaseWindow
{
    #region Inspector editor part

    [SerializeField] private Button m_infoButton;

    #endregion
    
    #region Public declarations

    protected override List<MetaProduct> GetProducts()
    {
        return PiggyBankController.Instance.GetIAPs();
    }

    public override void OnWindowOpened()
    {
        base.OnWindowOpened();

        // The controller is notified after the base window has finished its own open handling.
        PiggyBankController.Instance.OnWindowOpened();
        
        m_infoButton.AddListenerOnClick(ShowInfo);
    }

    #endregion

    #region Protected declarations

    private void ShowInfo()
    {
        if (!WindowManager.Initialized) return;

        // This window closes before the info window opens, so the two are not shown together.
        CloseWindow();
        WindowManager.Instance.OpenWindow<MetaWindow_DragonbankInfo>();
    }

    protected override void OnPurchaseSucceeded(MetaProduct product)
    {
        // Cancelling is allowed again before the initialization checks, so it is restored even
        // when the prize window cannot be opened.
        m_allowCancel = true;
        if (!WindowManager.Initialized || !MetaManager.Initialized ||
            !PiggyBankController.Initialized)
            return;

        WindowManager.Instance
            .OpenWindow<MetaWindow_ShopPrize>(new ShopPrizeWindowContext(product), (Window window, object o) =>
            {
                // This callback, passed to OpenWindow together with the prize window, closes the
                // piggy bank window.
                CloseWindow();
            });
    }


    #endregion
}
