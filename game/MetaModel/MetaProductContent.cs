/*
 * Describes one item in a product: the kind of grant, the object it applies to, a positive amount,
 * and the icons shown for it. The inspector check on the type requires an Unlimited entry to point
 * at a renewable resource.
 */
using AM.LazySystem;
using AM.MetaSystem;
using AM.Workbook;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using UnityEngine;

namespace MetaModel
{
    /// <summary>
    /// Data object class representing product content.
    /// </summary>
    [WorkbookLoad("ProductContent"), WorkbookAssetPath("ProductContent")]
    public class MetaProductContent : MetaObject
    {
        public enum ProductContentType
        {
            Resource,
            Unlimited,
            ExtraMoves,
            ResetChallenge
        }

        [SerializeField]
        private LazySprite m_icon;

        [SerializeField]
        private LazySprite m_rewardIcon;

        [SerializeField]
        private MetaObject m_valueObject;

        [SerializeField]
        [ValidateCount(0, Operators.Greater, null, InfoMessageType.Error)]
        private int m_value;

        [SerializeField]
        [ValidateInput(
            "@m_contentType != ProductContentType.Unlimited ||m_contentType == ProductContentType.Unlimited && m_valueObject is MetaRenewableResource",
            null,
            InfoMessageType.Error)]
        private ProductContentType m_contentType;

        [UsedImplicitly]
        public LazySprite Icon =>
            m_icon;

        [UsedImplicitly]
        public LazySprite RewardIcon =>
            m_rewardIcon;

        public MetaObject ValueObject =>
            m_valueObject;

        /// <summary>
        /// Count returns this same field under a second name.
        /// </summary>
        public int Value =>
            m_value;

        [UsedImplicitly]
        public int Count =>
            m_value;

        public ProductContentType ContentType =>
            m_contentType;
    }
}
