/*
 * A singleton that runs product purchases and publishes each stage (Performed, Succeeded, Failed)
 * on a single subject. Purchase rejects one-time products already bought and inactive products. It
 * grants non-IAP products directly after taking their cost resource, and hands IAP products to
 * IAPStoreListener; a paid store purchase comes back through HandleIAPPurchaseSucceeded. Granting
 * adds content resources scaled by a multiplier plus bonus contents from active modifiers, unlocks
 * NPC skins, marks the product purchased and requests a save. The last IAP product and its UTC
 * time are kept in PlayerPrefs for HasPurchasedIAP.
 */
using AM;
using AM.MetaSystem;
using MetaModel;
using System;
using System.Collections;
using System.Linq;
using LandaBex;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;

public class ProductsController : Singleton<ProductsController>
{ 
    /// <summary>
    /// Created lazily by OnPurchaseAsObservable. Until then it is null and the ?.OnNext calls drop
    /// their messages.
    /// </summary>
    private Subject<PurchaseMessage> m_purchaseSubject;

    public IObservable<PurchaseMessage> OnPurchaseAsObservable()
    {
        return m_purchaseSubject ?? (m_purchaseSubject = new Subject<PurchaseMessage>());
    }

    protected override IEnumerator OnInitialize()
    {
        yield return Meta.WaitUntilInitialized();

        // IAP products start inactive; InitIAPProduct activates each one once the store supplies a
        // non-blank price.
        foreach (var iapProduct in Meta.Instance.FindObjects<MetaIAPProduct>())
        {
            iapProduct.Active = false;
        }

        // Accessing the store listener creates it; it initializes the store once this controller is
        // ready.
        _ = IAPStoreListener.EarlyInstance;
    }

    /// <summary>
    /// Performed is emitted before any check, so each call produces Performed followed by Failed
    /// or, for non-IAP products, Succeeded. The one-time check comes before the active check, so a
    /// consumed one-time product reports DuplicateTransaction rather than ProductUnavailable. For
    /// IAP products the outcome arrives later through the store listener.
    /// </summary>
    public void Purchase(MetaProduct metaProduct, int multiplier = 1, MetaObject owner = null)
    {
        m_purchaseSubject?.OnNext(new PurchaseMessage(PurchaseMessage.PurchaseState.Performed, metaProduct));

        if (metaProduct.AvailableOnlyOnce && metaProduct.EverPurchased)
        {
            Debug.LogError($"Product {metaProduct.name} already purchased.");
            HandlePurchaseFailed(metaProduct, PurchaseFailureReason.DuplicateTransaction);
            return;
        }

        if (!metaProduct.Active)
        {
            Debug.LogWarning($"Product {metaProduct.name} is not active.");
            HandlePurchaseFailed(metaProduct, PurchaseFailureReason.ProductUnavailable);
            return;
        }

        if (!(metaProduct is MetaIAPProduct))
        {
            HandlePurchaseSucceeded(metaProduct, multiplier, owner);
        }
        else
        {
            IAPStoreListener.Instance.InitiatePurchase((MetaIAPProduct)metaProduct);
        }
    }

    /// <summary>
    /// The purchase is deferred to the end of the next frame so the caller can subscribe to the
    /// returned stream before Performed is emitted. The stream carries the states of every purchase
    /// of this same product, not just this call.
    /// </summary>
    public IObservable<PurchaseMessage.PurchaseState> PurchaseAsObservable(MetaProduct metaProduct, int multiplier = 1, MetaObject owner = null)
    {
        Observable.NextFrame(FrameCountType.EndOfFrame).Subscribe(_ =>
        {
                Purchase(metaProduct, multiplier, owner);
        });

        return OnPurchaseAsObservable()
               .Where(status => status.Product == metaProduct)
               .Select(status =>
               {
                   return status.State;
               });
    }

    /// <summary>
    /// Payment is taken first. If it is declined nothing is granted and PaymentDeclined is sent.
    /// After granting, one-time products are deactivated, EverPurchased is set and a save is
    /// requested before Succeeded is published.
    /// </summary>
    private void HandlePurchaseSucceeded(MetaProduct metaProduct, int multiplier = 1, MetaObject owner = null)
    {
        if (HandleResourcePayment(metaProduct))
        {
            ClaimProduct(metaProduct, multiplier, owner);

            if (metaProduct.AvailableOnlyOnce)
            {
                metaProduct.Active = false;
            }

            metaProduct.EverPurchased = true;
            MetaManager.RequestSaveIfHasInstance();

            m_purchaseSubject?.OnNext(new PurchaseMessage(PurchaseMessage.PurchaseState.Succeeded, metaProduct));
        }
        else
        {
            HandlePurchaseFailed(metaProduct, PurchaseFailureReason.PaymentDeclined);
        }
    }

    /// <summary>
    /// Records the product's MetaID and the current UTC time in PlayerPrefs, saves IAP info in
    /// MetaPreferences, then grants the product with multiplier 1 and no owner. It still goes
    /// through HandleResourcePayment, which charges nothing when CostResource is null.
    /// </summary>
    public void HandleIAPPurchaseSucceeded(MetaIAPProduct metaIAPProduct, UnityEngine.Purchasing.Product product)
    {
        if (metaIAPProduct != null)
        {
            LastPurchasedIapProduct = metaIAPProduct;
            LastPurchasedIapProductDate = MetaTimeManager.EarlyInstance.utcNow;
        }
        SendIAPTransactionEvent(product, metaIAPProduct);
        MetaPreferences.Instance.SaveIAPInfo(metaIAPProduct);
        SeedController.RememberMonetizationInSession();

        // The store has been paid: the product's content is granted and Succeeded is sent as for
        // any other product.
        if (metaIAPProduct != null)
        {
            HandlePurchaseSucceeded(metaIAPProduct);
        }
    }

    internal void HandlePurchaseFailed(MetaProduct metaProduct, PurchaseFailureReason reason = PurchaseFailureReason.Unknown)
    {
        m_purchaseSubject?.OnNext(new PurchaseMessage(PurchaseMessage.PurchaseState.Failed, metaProduct, reason));
    }

    /// <summary>
    /// A product with no CostResource counts as paid. Otherwise the resource's controller must
    /// agree to Take ClaimCost.
    /// </summary>
    private bool HandleResourcePayment(MetaProduct metaProduct)
    {
        var take = true;
        if (metaProduct.CostResource != null)
        {
            take = metaProduct.CostResource.GetController().Take(metaProduct.ClaimCost);
        }

        return take;
    }

    /// <summary>
    /// Base content is scaled by the multiplier, while each modifier's bonus content is added once.
    /// For example, 10 coins with a multiplier of 3 plus a bonus of 5 coins gives 35. The result is
    /// true only if every resource addition succeeded.
    /// </summary>
    private bool ClaimProduct(MetaProduct metaProduct, int multiplier = 1, MetaObject owner = null)
    {
        var result = ClaimProductContent(metaProduct.Content, multiplier);
        if (metaProduct.Modifiers == null)
        {
            return result;
        }

        foreach (var modification in metaProduct.Modifiers)
            result &= ClaimProductContent(modification.BonusProductContents, 1);

        return result;
    }

    /// <summary>
    /// ResetChallenge entries and ExtraMoves entries without a value object are skipped. Resources
    /// are added and NPC skins are unlocked. Any other value type is passed over without changing
    /// the result.
    /// </summary>
    private bool ClaimProductContent(MetaProductContent[] contents, int multiplier)
    {
        bool result = true;
        foreach (var content in contents)
        {
            var valueObject = content.ValueObject;
            if (valueObject == null && content.ContentType == MetaProductContent.ProductContentType.ExtraMoves)
            {
                continue;
            }

            if (content.ContentType == MetaProductContent.ProductContentType.ResetChallenge)
            {
                continue;
            }

            if (valueObject is MetaResource metaResource)
            {
                result &= ClaimResource(content, metaResource, multiplier);
                continue;
            }

            if (valueObject is MetaNPCSkin skin)
            {
                skin.Locked = false;
                if (Meta.Initialized)
                {
                    var npc = Meta.Instance.FindObjects<MetaNPC>().FirstOrDefault(n => n.Skins.Contains(skin));
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Unlimited content uses Value unscaled, as passed to SetUnlimited on the renewable resource
    /// controller. Other content adds Value times the multiplier, for example 5 × 2 = 10.
    /// </summary>
    private bool ClaimResource(MetaProductContent content, MetaResource resource, int multiplier = 1)
    {
        switch (content.ContentType)
        {
            case MetaProductContent.ProductContentType.Unlimited:
                resource.GetController<RenewableResourceController>().SetUnlimited(content.Value);
                return true;
            default:
                return resource.GetController().Add(content.Value * multiplier);
        }
    }

    private void SendIAPTransactionEvent(UnityEngine.Purchasing.Product product, MetaIAPProduct metaProduct)
    {
    }

    /// <summary>
    /// The localized price is formatted with two decimals and the ISO currency code is stored. The
    /// product is active only when the formatted price text is not blank.
    /// </summary>
    public void InitIAPProduct(MetaIAPProduct metaIapProduct, UnityEngine.Purchasing.Product product)
    {
        metaIapProduct.PriceText = product.metadata.localizedPrice.ToString("0.00");

        metaIapProduct.PriceCurrencyText = product.metadata.isoCurrencyCode;
        if (string.IsNullOrWhiteSpace(metaIapProduct.PriceText))
        {
            metaIapProduct.Active = false;
            return;
        }

        metaIapProduct.Active = true;
    }

    /// <summary>
    /// PlayerPrefs keys for the last purchased IAP product's MetaID and its purchase time.
    /// </summary>
    private const string kLastPurchasedIAPProduct = "ProductsController.LastPurchasedIAPProduct";
    private const string kLastPurchasedIAPProductDateTime = "ProductsController.LastPurchasedIAPProductDateTime";
    /// <summary>
    /// Looks the stored MetaID up among the MetaIAPProduct objects. Returns null when nothing is
    /// stored or no product matches. The setter reads value.MetaID, so it needs a non-null product.
    /// </summary>
    public MetaIAPProduct LastPurchasedIapProduct
    {
        get
        {
            string iapAsText = PlayerPrefs.GetString(kLastPurchasedIAPProduct, null);
            if (!string.IsNullOrEmpty(iapAsText))
            {
                return Meta.EarlyInstance.FindObjects<MetaIAPProduct>().FirstOrDefault(m => m.MetaID == iapAsText);
            }
            return null;
        }
        set
        {
            PlayerPrefs.SetString(kLastPurchasedIAPProduct, value.MetaID);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Stored as the string form of DateTime.ToBinary, which keeps the DateTime's Kind. Assigning
    /// null deletes the key instead of storing a value.
    /// </summary>
    public DateTime? LastPurchasedIapProductDate
    {
        get
        {
            string tickAsText = PlayerPrefs.GetString(kLastPurchasedIAPProductDateTime, null);
            if (string.IsNullOrEmpty(tickAsText))
            {
                return null;
            }
            return DateTime.FromBinary(Convert.ToInt64(tickAsText));
        }
        set
        {
            if (value == null)
            {
                PlayerPrefs.DeleteKey(kLastPurchasedIAPProductDateTime);
            }
            else
            {
                var dateAsTxt = value.Value.ToBinary();
                PlayerPrefs.SetString(kLastPurchasedIAPProductDateTime, dateAsTxt.ToString());
                PlayerPrefs.Save();
            }
        }
    }

    /// <summary>
    /// True only for a positive window that contains a recorded purchase. For example, a purchase 2
    /// hours ago with a 24-hour span gives true; a zero or negative span always gives false.
    /// </summary>
    public bool HasPurchasedIAP(TimeSpan timeSpan)
    {
        if (TimeSpan.Zero >= timeSpan)
        {
            return false;
        }
        var lastPurchasedIapProductDate = LastPurchasedIapProductDate;
        if (lastPurchasedIapProductDate == null)
        {
            return false;
        }
        return MetaTimeManager.EarlyInstance.utcNow - lastPurchasedIapProductDate.Value < timeSpan;
    }
}
