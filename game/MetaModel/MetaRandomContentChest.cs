/*
 * A reward chest that moves from Closed to ReadyToBeOpened to Opened, and publishes each change
 * through ChestState so other meta objects can watch it. It becomes ready when SetReady is called.
 * A chest with a cost also becomes ready on its own once its cost resource reaches m_costValue,
 * through a dependency registered in MetaStart. OpenChest spends the cost and hands out a random
 * product, preferring ones never purchased, and can reset the chest straight back to Closed.
 */
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.Extensions;
using UnityEngine;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.LazySystem;
using AM.Utils;
using AM.Workbook;
using JetBrains.Annotations;
using Sirenix.Utilities;

namespace MetaModel
{
    [WorkbookLoad("RandomContentChest")]
    [WorkbookAssetPath("RandomContentChest")]
    public class MetaRandomContentChest : MetaObject
    {
        [SerializeField]
        private LocaleString m_chestName;

        [SerializeField]
        private LazySprite m_chestIcon;

        [SerializeField]
        private LazySprite m_chestOpenedIcon;

        [SerializeField]
        private LazyPrefab m_chestPrefab;

        [SerializeField]
        [CollectionNotNull]
        private List<MetaProduct> m_contentVariants;

        [SerializeField]
        private LocaleString m_unlockDescription;

        [SerializeField]
        private LocaleString m_chestDescription1;

        [SerializeField]
        private LocaleString m_chestDescription2;

        /// <summary>
        /// With a cost resource set and a positive m_costValue, the chest watches the resource's
        /// count; otherwise only SetReady makes it ready.
        /// </summary>
        [SerializeField]
        private MetaResource m_costResource;

        [SerializeField]
        private int m_costValue;

        /// <summary>
        /// When set, opening resets the chest straight away, so it can fill up again for another
        /// opening.
        /// </summary>
        [SerializeField]
        private bool m_autoresetAfterOpen;

        [MetaData]
        private State m_state;

        [MetaData]
        private DateTimeSerialized m_creationTime;

        public LocaleString ChestName => m_chestName;

        public LazySprite ChestIcon => m_chestIcon;

        public LazySprite ChestOpenedIcon => m_chestOpenedIcon;

        public LazyPrefab ChestPrefab => m_chestPrefab;

        [UsedImplicitly]
        public LocaleString UnlockDescription => m_unlockDescription;

        [UsedImplicitly]
        public LocaleString ChestDescription1 => m_chestDescription1;

        [UsedImplicitly]
        public LocaleString ChestDescription2 => m_chestDescription2;

        public MetaResource CostResource => m_costResource;

        public int CostValue => m_costValue;

        public State ChestState
        {
            get
            {
                return m_state;
            }
            protected set
            {
                // PropertySetter publishes the change under ChestState, which is what the daily
                // challenge listens to.
                PropertySetter(ref m_state, value, MetaProperties.ChestState, "ChestState");
            }
        }

        [UsedImplicitly]
        private void MetaStart()
        {
            RegisterToResourceChanges();
        }

        public void ResetState()
        {
            // The readiness check right after the reset sends a chest whose resource already
            // covers the cost straight to ReadyToBeOpened; for example, 12 stars against a cost of
            // 10.
            m_creationTime = Singleton<MetaTimeManager>.Instance.localNow;
            ChestState = State.Closed;
            CheckIfReady();
        }

        public void SetReady()
        {
            ChestState = State.ReadyToBeOpened;
        }

        public MetaProduct OpenChest()
        {
            MetaProduct metaProduct = null;
            if (m_costResource != null)
            {
                // Spends m_costValue of the cost resource when one is set.
                m_costResource.GetController().Take(m_costValue);
            }
            // Never-purchased products are preferred; once all have been purchased, their flags
            // are cleared and any product can be drawn.
            List<MetaProduct> list = m_contentVariants.FindAll((MetaProduct x) => !x.EverPurchased);
            if (list.IsNullOrEmpty())
            {
                ResetContentVariants();
                metaProduct = m_contentVariants.RandomShuffle().First();
            }
            else
            {
                metaProduct = list.RandomShuffle().First();
            }
            if (metaProduct != null)
            {
                // Opened is published before the automatic reset, so watchers see the opening even
                // though the chest returns to Closed, or to Ready, right after.
                ChestState = State.Opened;
                if (m_autoresetAfterOpen)
                {
                    ResetState();
                }
            }
            return metaProduct;
        }

        private void ResetContentVariants()
        {
            m_contentVariants.ForEach(delegate(MetaProduct x)
            {
                x.EverPurchased = false;
            });
        }

        private void RegisterToResourceChanges()
        {
            if (m_costResource != null && m_costValue > 0)
            {
                MetaDispatcher.AddObjectPropertyDependency(m_costResource, MetaProperties.Count, CheckIfReady);
            }
        }

        private void OnDestroy()
        {
            if (m_costResource != null && m_costValue > 0)
            {
                MetaDispatcher.RemObjectPropertyDependency(m_costResource, MetaProperties.Count, CheckIfReady);
            }
        }

        private void CheckIfReady()
        {
            // Only a Closed chest can become ready here; an opened chest stays Opened until
            // ResetState is called.
            if (ChestState == State.Closed && m_costResource != null && m_costValue > 0 && m_costResource.Count >= m_costValue)
            {
                ChestState = State.ReadyToBeOpened;
            }
        }

        public enum State
        {
            Closed,
            ReadyToBeOpened,
            Opened
        }
    }
}
