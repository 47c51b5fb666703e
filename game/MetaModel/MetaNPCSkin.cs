/*
 * Describes a collectable NPC skin loaded from the workbook: its name, localized description,
 * icons for the locked and unlocked states, and the collection it belongs to. The lock state is
 * saved meta data that MetaStart seeds once from the initial setting, and Collected reports its
 * inverse.
 */
using Newtonsoft.Json;
using AM.Workbook;
using AM.MetaSystem;
using AM.LocaleSystem;
using AM.WindowSystem;
using AM.LazySystem;
using Sirenix.OdinInspector;
using UnityEngine;

namespace MetaModel
{
    [WorkbookLoad("NPCSkins")]
    [WorkbookAssetPath("NPCSkins")]
    public class MetaNPCSkin : MetaObject, ILockable, ICollectable
    {
        [SerializeField] [NotEmptyOrWhitespace] private string m_skinName;
        [SerializeField] private LocaleString m_description;

        [SerializeField] private LazySprite m_icon;
        [SerializeField] private LazySprite m_lockedIcon;
        [SerializeField] private LazySprite m_portraitIcon;
        [SerializeField] private LazySprite m_lockedPortraitIcon;

        [SerializeField] private bool m_initialLocked;
        [SerializeField] private MetaCollection.CollectionType m_collection;

        /// <summary>
        /// Saved lock flag declared with an initial meta-data value; MetaStart replaces it with
        /// m_initialLocked the first time it runs.
        /// </summary>
        [MetaData(initial: true)] private bool m_locked;
        [MetaData] private bool m_initialized;
        [MetaData] private CollectionState m_collectionState;

        public CollectionState MyCollectionState
        {
            get => m_collectionState;
            set => PropertySetter(ref m_collectionState, value, MetaProperties.MyCollectionState);
        }
        public LocaleString Description => m_description;

        protected void MetaStart()
        {
            // m_initialized is saved as well, so after the first start the stored lock state is
            // kept rather than reset.
            if (m_initialized)
                return;

            m_locked = m_initialLocked;
            m_initialized = true;
        }
        
        
        // ILockable
        public bool Locked
        {
            get => m_locked;
            set => PropertySetter(ref m_locked, value, MetaProperties.Locked);
        }
        /// <summary>
        /// Routes through the Locked setter, so here the saved value and the live value are the
        /// same field and go through PropertySetter.
        /// </summary>
        public bool LockedSaved { set => Locked = value; }


        // Property getters
        public string SkinName => m_skinName;
        public LazySprite Icon => m_icon;
        public LazySprite LockedIcon => m_lockedIcon;
        public LazySprite PortraitIcon => m_portraitIcon;
        public LazySprite LockedPortraitIcon => m_lockedPortraitIcon;
        public MetaCollection.CollectionType Collection => m_collection;
        /// <summary>
        /// Collected is the inverse of Locked: an unlocked skin reports Collected as true.
        /// </summary>
        public bool Collected => !Locked;
    }
}
