/*
 * Holds a store product's workbook data (priority, product ID, decorator, glow sprite) plus
 * runtime price and currency text, and passes Unity IAP callbacks on to ProductsController. Each
 * callback handler does nothing unless ProductsController reports it is initialized. A successful
 * purchase first records the transaction ID on this object, then hands the product to the
 * controller. Price and currency text go through PropertySetter with their own MetaProperties
 * keys.
 */
using System;
using AM.Extensions;
using AM.LazySystem;
using AM.MetaSystem;
using AM.Workbook;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Purchasing;
using UniRx;

namespace MetaModel
{
    /// <summary>
    /// Serializable so Unity stores this object group and decorator pair inside whatever component
    /// or asset declares a field of this type.
    /// </summary>
    [Serializable]
    public class IAPDecorator
    {
        public GameObject ActiveGroup;

        public MetaIAPProductDecorator Decorator;
    }

    /// <summary>
    /// 상품에 대한 메타 클래스. IAP DB에 보관된다.
    /// </summary>
    [WorkbookLoad("IAPProducts"),
     WorkbookAssetPath("IAPProducts")]
    public class MetaIAPProduct : MetaProduct
    {
        #region Backing Fields

        [SerializeField]
        private int m_priority;

        [SerializeField, NotEmptyOrWhitespace]
        private string m_productID;

        [SerializeField]
        private MetaIAPProductDecorator m_decoration;

        [SerializeField]
        private LazySprite m_glowIcon;

        private string m_priceText;

        private string m_currencyText;

        #endregion

        #region Properties

        public int Priority => m_priority;

        public MetaIAPProductDecorator Decoration => m_decoration;

        public LazySprite GlowIcon => m_glowIcon;

        public string PriceText
        {
            get { return m_priceText; }
            // PropertySetter is handed the backing field by ref together with the PriceText key;
            // CurrencyText below follows the same pattern with its own key.
            set { PropertySetter(ref m_priceText, value, MetaProperties.PriceText); }
        }

        public string PriceCurrencyText
        {
            get { return m_currencyText; }
            set { PropertySetter(ref m_currencyText, value, MetaProperties.CurrencyText); }
        }

        /// <summary>
        /// Filled only by HandlePurchase. MetaRepeatableOfferGroup's purchase analytics reads it
        /// from an offer's first IAP product.
        /// </summary>
        public string TransactionID { get; set; }

        public string ProductID => m_productID;

        #endregion

        #region Method

        public void InitProduct(Product product)
        {
            // When the controller is not initialized, the store product is dropped rather than
            // queued, and this product's state stays unchanged.
            if (ProductsController.Initialized)
            {
                ProductsController.Instance.InitIAPProduct(this, product);
            }
        }

        public void HandlePurchase(Product product)
        {
            if (ProductsController.Initialized)
            {
                // Set before the controller is notified, so the ID is already readable on this
                // product while the success handler runs.
                TransactionID = product.transactionID;
                ProductsController.Instance.HandleIAPPurchaseSucceeded(this, product);
            }
        }

        public void HandlePurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            if (ProductsController.Initialized)
            {
                ProductsController.Instance.HandlePurchaseFailed(this, reason);
            }
        }

        #endregion
    }
}
