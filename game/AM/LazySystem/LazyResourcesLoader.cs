/*
 * Loads assets from Resources asynchronously, converting each handle's path first, and always
 * reports itself as Loaded and Ready. Unloading and request-level changes do nothing here.
 */
using UnityEngine;

namespace AM.LazySystem
{
    public class LazyResourcesLoader : LazyLoader
    {
        #region Fields

        /// <summary>
        /// The most recent UnloadUnusedAssets pass, kept so passes do not overlap.
        /// </summary>
        private AsyncOperation m_unloadUnusedOperation = null;

        #endregion Fields

        #region LazyLoader overrides

        public override LazyState State
        {
            get
            {
                return LazyState.Loaded;
            }
        }

        public override LazyAvailability Availability
        {
            get
            {
                return LazyAvailability.Ready;
            }
        }

        public override void LoadAsset(LazyAsset.Handle handle)
        {
            var assetPath = ResourcesHelper.ToResourcePath(handle.Path);

            var assetType = handle.AssetType;

            var request = Resources.LoadAsync(assetPath, assetType);

            // A null request is failed at once, so the handle finishes inside LoadAsset.
            if (ReferenceEquals(request, null))
            {
                OnError(handle, "Request failed");
                return;
            }

            // Runs on a later frame; if the handle was released meanwhile, its Lazy is null and
            // the notify call ignores the result.
            request.completed += delegate (AsyncOperation op)
              {
                  // request.asset is null when nothing exists at the path.
                  if (request.asset == null)
                  {
                      base.OnError(handle, "Asset not found");
                      return;
                  }

                  base.OnComplete(handle, request.asset);
              };
        }

        public override void UnloadAsset(LazyAsset.Handle handle)
        {
            // nothing to do
        }

        protected override void OnRequestLevelChanged()
        {
            // nothing to do
        }

        protected void UnloadUnusedIfPossible()
        {
            // Starts a new pass only when none is running, so calls made during a pass do nothing.
            if (m_unloadUnusedOperation == null || m_unloadUnusedOperation.isDone)
            {
                m_unloadUnusedOperation = Resources.UnloadUnusedAssets();
            }
        }

        #endregion LazyLoader overrides
    }
}
