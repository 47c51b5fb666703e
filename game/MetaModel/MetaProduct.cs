using System.Collections.Generic;
using AM.LazySystem;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.Workbook;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using UnityEngine;

namespace MetaModel
{
    /// <summary>
    /// Data object class representing a product.
    /// </summary>
    /// <remarks>
    /// <para>Invariant: Must have an icon and a name</para>
    /// </remarks>
    [WorkbookLoad("Products"), WorkbookAssetPath("Products")]
    public class MetaProduct : MetaObject, ILockable
    {
        /// <summary>
        /// Player-facing name, resolved through the locale system each time DisplayName is read.
        /// </summary>
        [SerializeField]
        private LocaleString m_displayName;

        [SerializeField]
        private LazySprite m_icon;

        [SerializeField]
        private LazySprite m_rewardIcon;

        [SerializeField]
        private int m_order;

        /// <summary>
        /// Content may be empty only when a cost resource and a positive claim cost are set. Null
        /// entries are never allowed. Decoration variants skip this check entirely.
        /// </summary>
        [SerializeField]
        [ValidateInput(nameof(ValidateContent), null, InfoMessageType.Error)]
        private MetaProductContent[] m_content;

        [SerializeField]
        [ValidateCount(0, Operators.GreaterOrEqual, null, InfoMessageType.Error)]
        private int m_claimCost;

        /// <summary>
        /// Must be set whenever m_claimCost is above zero, otherwise there is nothing to pay with.
        /// </summary>
        [SerializeField]
        [RequiredIf("@m_claimCost > 0", null, InfoMessageType.Error)]
        private MetaResource m_costResource;

        [SerializeField]
        private bool m_availableOnlyOnce;

        [MetaData(false)]
        private bool m_everPurchased;

        /// <summary>
        /// Not inspector data; MetaAwake sets it back to true.
        /// </summary>
        private bool m_active = true;

        public string DisplayName =>
            m_displayName.Resolve();

        public LazySprite Icon =>
            m_icon;

        public LazySprite RewardIcon =>
            m_rewardIcon;

        public MetaProductContent[] Content =>
            m_content;

        public int ClaimCost =>
            m_claimCost;

        public MetaResource CostResource =>
            m_costResource;

        public int Order =>
            m_order;

        public bool AvailableOnlyOnce =>
            m_availableOnlyOnce;

        public bool EverPurchased
        {
            get => m_everPurchased;
            set =>
                PropertySetter(
                    ref m_everPurchased,
                    value,
                    MetaProperties.EverPurchased);
        }

        public bool Active
        {
            get => m_active;
            set => PropertySetter(ref m_active, value, MetaProperties.Active);
        }

        #region ILockable
        
        public bool Locked { get; set; }

        /// <summary>
        /// Setting this only assigns Locked, so quests that write LockedSaved change the lock state
        /// at runtime too.
        /// </summary>
        public bool LockedSaved
        {
            set { Locked = value; }
        }
        
        #endregion
        
        public HashSet<MetaProductModification> Modifiers { get; set; }

        [UsedImplicitly]
        protected void MetaAwake()
        {
            m_active = true;
        }

        /// <summary>
        /// Inspector validation for m_content. Decoration variants always pass. An empty or null
        /// list passes only if CostResource is set and ClaimCost is above 0. Any null element
        /// fails.
        /// </summary>
        [UsedImplicitly]
        private bool ValidateContent(MetaProductContent[] productContents)
        {
            // this is a hack that allows empty MetaProductContents for MetaDecorationVariants
            // that you can buy by clicking on them directly
            // should be required for all other products!
            if (this is MetaDecorationVariant)
            {
                return true;
            }
            
            // if there are no contents, we must check for the cost + resource instead
            if (productContents == null || productContents.Length == 0)
            {
                // if those are invalid too, there's nothing we can do
                if (CostResource == null || ClaimCost <= 0)
                {
                    // No content and no valid cost means the product grants and costs nothing.
                    return false;
                }
            }
            
            // make sure there are no nulls in the array either
            foreach (var c in productContents)
            {
                if (c == null)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
