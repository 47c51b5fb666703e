using AM.WindowSystem;
using AM.LocaleSystem;
using MetaModel;

using System;
using System.Collections.Generic;
using System.Linq;

using UniRx;

using UnityEngine.Purchasing;
using UnityEngine;

/// <summary>
/// Window that handles purchases for one, or more, MetaProducts.
/// </summary>
public abstract class LandaBexPurchaseWindow : LandaBexWindow
{
    [Header("Purchase Failed Window")]
    [SerializeField] private LocaleString m_purchaseFailedMessage = null;
    [SerializeField] private LocaleString m_purchaseFailedButtonText = null;

    [Header("Purchase Failed No Internet Window")]
    [SerializeField] private LocaleString m_purchaseFailedNoInternetMessage = null;
    [SerializeField] private LocaleString m_purchaseFailedNoInternetButtonText = null;

    /// <summary>
    /// Holds only the purchase subscription of this window; it stays null when there are no
    /// products.
    /// </summary>
    private CompositeDisposable m_purchaseDisposable = null;

    /// <summary>
    /// Cleared while a purchase is in progress so the cancel action cannot close the window mid
    /// transaction.
    /// </summary>
    protected bool m_allowCancel = true;

    protected abstract List<MetaProduct> GetProducts();

    #region SETUP

    /// <inheritdoc />
    public override void OnWindowOpened()
    {
        base.OnWindowOpened();

        ConnectPurchaseEvents();
    }

    protected virtual void OnDestroy()
    {
        DisconnectPurchaseEvents();
    }

    #endregion

    #region TRANSACTIONS

    /// <summary>
    /// Subscribes to purchase events in ProductsController. As events are static, they remain after windows are closed, so we need to disconnect them.
    /// </summary>
    private void ConnectPurchaseEvents()
    {
        if (!ProductsController.Initialized)
            return;

        var products = GetProducts();
        // With no products nothing is subscribed, so this window never reacts to purchase results.
        if (products == null || !products.Any())
        {
            return;
        }

        m_purchaseDisposable = new CompositeDisposable();
        // Filters the shared purchase stream down to products owned by this window.
        ProductsController.Instance.OnPurchaseAsObservable()
            .Where(msg => products.Contains(msg.Product))
            .Subscribe(HandlePurchaseFinished)
            .AddTo(m_purchaseDisposable);
    }

    /// <summary>
    /// Disponses of the onPurchase observable events on window closed.
    /// </summary>
    private void DisconnectPurchaseEvents()
    {
        // Disposal happens on destroy, not on close, so a closed but still existing window keeps
        // receiving results.
        m_purchaseDisposable?.Dispose();
    }

    /// <summary>
    /// Handles outcome of purchase.
    /// </summary>
    /// <param name="result">Purchase params.</param>
    private void HandlePurchaseFinished(PurchaseMessage result)
    {
        if (result.State == PurchaseMessage.PurchaseState.Succeeded)
        {
            OnPurchaseSucceeded(result.Product);
        }
        else if (result.State == PurchaseMessage.PurchaseState.Failed)
        {
            OnPurchaseFailed(result);
        }
        else if (result.State == PurchaseMessage.PurchaseState.Performed)
        {
            OnPurchasePerformed(result.Product);
        }
    }

    /// <summary>
    /// Callback for purchase start.
    /// Uses event from PurchaseController.
    /// </summary>
    /// <param name="product">Succesfully purchased product.</param>
    protected virtual void OnPurchasePerformed(MetaProduct product)
    {
        // Blocks cancel until a Succeeded or Failed message arrives; if neither arrives, cancel
        // stays blocked.
        m_allowCancel = false;
    }

    /// <summary>
    /// Callback for succesfull purchase.
    /// Uses event from PurchaseController.
    /// </summary>
    /// <param name="product">Succesfully purchased product.</param>
    protected virtual void OnPurchaseSucceeded(MetaProduct product)
    {
        m_allowCancel = true;
        
        if (WindowManager.Initialized)
        {
            // The prize window always shows a quantity of 1.
            WindowManager.Instance.OpenWindow<MetaWindow_ShopPrize>(new ShopPrizeWindowContext(product, 1));
        }
    }

    /// <summary>
    /// Callback for failed purchase.
    /// Uses event from PurchaseController.
    /// </summary>
    /// <param name="result">Failed purchase message.</param>
    protected virtual void OnPurchaseFailed(PurchaseMessage result)
    {
        m_allowCancel = true;
        
        // Display the appropriate window for missing internet.
        if (result.FailureReason != null && result.FailureReason == PurchaseFailureReason.ProductUnavailable)
        {
            // Reaching this branch does not require the window manager to be initialized.
            ShowNoInternetConnectionWindow();
        }
        else
        {
            // When the internet manager is not ready, the connection is assumed to be up and the
            // generic failure message is shown.
            bool internetConnected = !InternetManager.Initialized || InternetManager.Instance.IsConnected();

            if (WindowManager.Initialized)
            {
                if (internetConnected)
                {
                    WindowManager.Instance.OpenWindow<MetaWindow_SimpleInformation>(new SimpleInformationWindowContext(m_purchaseFailedMessage, m_purchaseFailedButtonText));
                }
                else
                {
                    ShowNoInternetConnectionWindow();
                }
            }
        }
    }

    /// <summary>
    /// Opens the window that informs user about missing internet connection.
    /// </summary>
    private void ShowNoInternetConnectionWindow()
    {
        WindowManager.Instance.OpenWindow<MetaWindow_SimpleInformation>(new SimpleInformationWindowContext(m_purchaseFailedNoInternetMessage, m_purchaseFailedNoInternetButtonText));
    }

    #endregion

    #region CANCEL

    /// <inheritdoc />
    public override bool OnCancel()
    {
        // Returns true even when closing is blocked, so the cancel is reported as handled and not
        // passed on.
        if (m_allowCancel)
        {
            CloseWindow();
        }

        return true;
    }

    #endregion
}
