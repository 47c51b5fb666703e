/*
 * Base for loader assets shared by LazyAssets: subclasses load and unload per handle and report
 * results through OnComplete or OnError, which forward to the handle's internal callbacks.
 */
using UnityEngine;

namespace AM.LazySystem
{
    public abstract class LazyLoader : ScriptableObject
    {
        public LazyRequestLevel RequestLevel
        {
            get;
            private set;
        }

        public abstract LazyState State { get; }

        public abstract LazyAvailability Availability { get; }

        public abstract void LoadAsset(LazyAsset.Handle handle);

        public abstract void UnloadAsset(LazyAsset.Handle handle);

        /// <summary>
        /// Only raises the level: from RequiredSoon, a bump to NotRequired returns early, while one
        /// to RequiredNow stores it and calls the hook.
        /// </summary>
        public void BumpRequestLevel(LazyRequestLevel requestLevel)
        {
            if (RequestLevel >= requestLevel)
            {
                return;
            }

            RequestLevel = requestLevel;

            OnRequestLevelChanged();
        }

        protected void OnComplete(LazyAsset.Handle handle, UnityEngine.Object asset)
        {
            handle.OnComplete(asset);
        }

        protected void OnError(LazyAsset.Handle handle, string message)
        {
            handle.OnError(message);
        }

        protected abstract void OnRequestLevelChanged();
    }
}
