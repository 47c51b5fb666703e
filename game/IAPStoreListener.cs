using System.Collections;
using System.Linq;
using AM;
using AM.MetaSystem;
using MetaModel;
using UnityEngine.Purchasing;

/// <summary>
/// Connects Unity IAP to the game's IAP products: initializes the store with every
/// MetaIAPProduct's ProductID once ProductsController is ready, hands each store product to its
/// MetaIAPProduct (InitProduct, which turns it on once it has a price), starts store purchases for
/// ProductsController.Purchase, and hands purchase results on (HandlePurchase,
/// HandlePurchaseFailed).
/// </summary>
public class IAPStoreListener : Singleton<IAPStoreListener>, IStoreListener
{
    [DevelopmentChannel("IAPStoreListener", Color = "green")]
    internal class Development : DevelopmentBase<Development> { }

    private IStoreController m_storeController;

    /// <summary>
    /// Waits for ProductsController, because the MetaIAPProducts hand the store's answers to it
    /// and drop them while it is not initialized.
    /// </summary>
    protected override IEnumerator OnInitialize()
    {
        yield return Meta.WaitUntilInitialized();
        yield return ProductsController.WaitUntilInitialized();

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (var metaProduct in Meta.Instance.FindObjects<MetaIAPProduct>())
        {
            builder.AddProduct(metaProduct.ProductID, ProductType.Consumable);
        }

        Development.Log("Initializing store.");
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Starts the store purchase of an IAP product. The result comes back through ProcessPurchase
    /// or OnPurchaseFailed.
    /// </summary>
    public void InitiatePurchase(MetaIAPProduct metaProduct)
    {
        Development.Log("Initiating purchase of " + metaProduct.ProductID);
        m_storeController.InitiatePurchase(metaProduct.ProductID);
    }

    #region IStoreListener

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        m_storeController = controller;
        Development.Log("Store initialized.");

        // Products the store does not offer are left as they are (inactive).
        foreach (var metaProduct in Meta.Instance.FindObjects<MetaIAPProduct>())
        {
            var product = controller.products.WithID(metaProduct.ProductID);
            if (product != null && product.availableToPurchase)
            {
                metaProduct.InitProduct(product);
            }
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Development.LogError("Store initialization failed: " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        var metaProduct = FindMetaProduct(e.purchasedProduct);
        if (metaProduct != null)
        {
            Development.Log("Purchase succeeded: " + e.purchasedProduct.definition.id);
            metaProduct.HandlePurchase(e.purchasedProduct);
        }
        else
        {
            Development.LogError("Purchase of a product the game does not know: " + e.purchasedProduct.definition.id);
        }

        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Development.LogWarning("Purchase failed: " + product.definition.id + ", reason: " + failureReason);
        var metaProduct = FindMetaProduct(product);
        if (metaProduct != null)
        {
            metaProduct.HandlePurchaseFailed(product, failureReason);
        }
    }

    #endregion

    private static MetaIAPProduct FindMetaProduct(Product product)
    {
        if (!Meta.Initialized)
        {
            return null;
        }

        return Meta.Instance.FindObjects<MetaIAPProduct>().FirstOrDefault(p => p.ProductID == product.definition.id);
    }
}
