/*
 * Ties a LazyObject to a path and to a shared LazyLoader asset, which does the actual loading.
 * Availability and request-level changes go to the loader, and the nested Handle passes Load and
 * Unload to it. The loader reports back through the handle's OnComplete or OnError, which reach
 * the protected notify methods of the base handle. The path is the ReferencedObjectCode, so two
 * enabled assets with the same path, ignoring case, are reported as duplicates.
 */
using System;
using UnityEngine;

namespace AM.LazySystem
{
    public abstract class LazyAsset : LazyObject
    {
        #region Fields

        [SerializeField]
        private LazyLoader m_loader = null;

        [SerializeField]
        private string m_path = null;

        #endregion Fields

        #region Properties

        public LazyLoader Loader
        {
            get
            {
                return m_loader;
            }
        }

        public string Path
        {
            get
            {
                return m_path;
            }
        }

        public override LazyAvailability Availability
        {
            get
            {
                return Loader.Availability;
            }
        }

        public override string ReferencedObjectCode
        {
            get
            {
                return m_path;
            }
        }

        #endregion Properties

        #region Abstract properties

        public abstract System.Type AssetType { get; }

        #endregion Abstract properties

        #region LazyObject overrides

        /// <summary>
        /// Several assets can share one loader, and its level only rises: if one asset asks for
        /// RequiredSoon and another for RequiredNow, the loader ends at RequiredNow and stays
        /// there.
        /// </summary>
        protected override void OnRequestLevelChanged()
        {
            Loader.BumpRequestLevel(RequestLevel);
        }

        #endregion LazyObject overrides

        #region Nested classes

        public abstract class Handle : LazyObject.Handle
        {
            new public LazyAsset Lazy
            {
                get
                {
                    // The cast holds because the constructor only accepts a LazyAsset; after
                    // unload base.Lazy is null, so Path and AssetType then throw.
                    return (LazyAsset)base.Lazy;
                }
            }

            public UnityEngine.Object Asset
            {
                get
                {
                    // Null until the loader completes, and null again after the handle unloads.
                    return (UnityEngine.Object)LoadedObject;
                }
            }

            public string Path
            {
                get
                {
                    return Lazy.Path;
                }
            }

            public System.Type AssetType
            {
                get
                {
                    return Lazy.AssetType;
                }
            }

            public Handle(LazyAsset lazy)
                : base(lazy)
            {
            }

            #region LazyObject.Handle overrides

            protected override void Load()
            {
                Lazy.Loader.LoadAsset(this);
            }

            protected override void Unload()
            {
                Lazy.Loader.UnloadAsset(this);
            }

            internal void OnComplete(UnityEngine.Object asset)
            {
                base.NotifyComplete(asset);
            }

            internal void OnError(string message)
            {
                base.NotifyError(message);
            }

            #endregion LazyObject.Handle overrides
        }

        #endregion Nested classes
    }
}
