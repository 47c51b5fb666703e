/*
 * Keeps a reference count per lazy asset and turns counts into handle acquisitions and releases.
 * Acquire and Release only change counts. HandleQueue then acquires a handle for each entry whose
 * count rose above zero, and releases and drops each entry whose count fell to zero or below.
 * Between BeginBatch and EndBatch the queue is not run, so many changes settle in one pass. The
 * set is the listener for every handle it acquires and counts outstanding loads, so Loaded and
 * WaitUntilLoaded can report when they have all finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AM.LazySystem
{
    /// <summary>
    /// A container storing LazyAssets and handling both the bumping of request level
    /// and the loading of these assets
    /// </summary>
    public class LazyHandleSet<T> : IEnumerable<LazyAsset<T>.Handle>, ILazyListener where T : UnityEngine.Object
    {
        private class AssetData
        {
            public int References;
            public LazyAsset<T>.Handle Handle;
        }

        /// <summary>
        /// A single flag, not a depth counter: a nested EndBatch ends the outer batch too.
        /// </summary>
        private bool m_batch;
        /// <summary>
        /// Loads started but not yet reported; raised in HandleQueue, and lowered by OnLazyLoaded
        /// or when an unfinished handle is released.
        /// </summary>
        private int m_acquiring;
        private Dictionary<LazyAsset<T>, AssetData> m_assetsData;

        private List<LazyAsset<T>> m_toRelease = new List<LazyAsset<T>>();

        public LazyHandleSet()
        {
            m_batch = false;
            m_assetsData = new Dictionary<LazyAsset<T>, AssetData>();
        }

        /// <summary>
        /// Finalizer releases all held handles. It runs on the finalizer thread, so the release is
        /// handed to Unity's main thread.
        /// </summary>
        ~LazyHandleSet()
        {
            UniRx.MainThreadDispatcher.Post(_ =>
            {
                ReleaseAll();
                HandleQueue();
            }, null);
        }

        #region Public methods

        public void BeginBatch()
        {
            m_batch = true;
        }

        public void EndBatch()
        {
            m_batch = false;
            HandleQueue();
        }

        public void Acquire(LazyAsset<T> asset)
        {
            GetOrCreate(asset).References++;

            if (!m_batch)
            {
                HandleQueue();
            }
        }

        public void AcquireRange(IEnumerable<LazyAsset<T>> assets)
        {
            foreach (var p in assets)
            {
                GetOrCreate(p).References++;
            }

            if (!m_batch)
            {
                HandleQueue();
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an asset never acquired; extra releases push the count
        /// below zero, which HandleQueue treats as zero.
        /// </summary>
        public void Release(LazyAsset<T> asset)
        {
            m_assetsData[asset].References--;

            if (!m_batch)
            {
                HandleQueue();
            }
        }

        public void ReleaseRange(IEnumerable<LazyAsset<T>> assets)
        {
            foreach (var p in assets)
            {
                m_assetsData[p].References--;
            }

            if (!m_batch)
            {
                HandleQueue();
            }
        }

        public void ReleaseAll()
        {
            foreach (var p in m_assetsData)
            {
                p.Value.References = 0;
            }

            if (!m_batch)
            {
                HandleQueue();
            }
        }

        public bool Contains(LazyAsset<T> asset)
        {
            return m_assetsData.ContainsKey(asset);
        }

        #endregion Public methods

        #region Public properties

        /// <summary>
        /// Needs the handle created by HandleQueue; inside a batch a freshly acquired entry still
        /// has a null handle.
        /// </summary>
        public T this[LazyAsset<T> asset]
        {
            get
            {
                return m_assetsData[asset].Handle.Asset;
            }
        }

        public bool Loaded
        {
            get
            {
                return m_acquiring == 0;
            }
        }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Coroutine that checks once per frame; it ends only after every started load has called
        /// back or been released.
        /// </summary>
        public IEnumerator WaitUntilLoaded()
        {
            while (!Loaded)
                yield return null;
        }

        #endregion Public methods

        #region ILazyListener implementation

        public void OnLazyLoaded(LazyObject.Handle handle)
        {
            m_acquiring--;
        }

        #endregion ILazyListener implementation

        #region Private methods

        private AssetData GetOrCreate(LazyAsset<T> asset)
        {
            AssetData data = null;

            if (m_assetsData.TryGetValue(asset, out data))
            {
                return data;
            }

            data = new AssetData();

            m_assetsData.Add(asset, data);

            return data;
        }

        private void HandleQueue()
        {
            m_toRelease.Clear();

            foreach (var p in m_assetsData)
            {
                var data = p.Value;

                if (data.References > 0 && data.Handle == null)
                {
                    // If the asset is already loaded, OnLazyLoaded runs inside this call and drops
                    // the counter to -1, then the increment brings it back to 0, so Loaded stays
                    // true.
                    p.Key.Acquire(ref data.Handle, this);

                    m_acquiring++;
                }
                else if (data.References <= 0 && data.Handle != null)
                {
                    // A handle that never called back would never lower the counter, so it is
                    // lowered here instead.
                    if (data.Handle.Done == false)
                    {
                        m_acquiring--;
                    }

                    var key = p.Key;

                    key.Release(ref data.Handle, this);

                    m_toRelease.Add(key);
                }
            }

            // Entries are removed after the loop because changing the dictionary while enumerating
            // it throws.
            for (int i = 0; i < m_toRelease.Count; ++i)
            {
                m_assetsData.Remove(m_toRelease[i]);
            }

            m_toRelease.Clear();
        }

        #endregion Private methods

        #region IEnumerable implementation

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<LazyAsset<T>.Handle> GetEnumerator()
        {
            if (m_assetsData != null)
            {
                // Entries not yet processed by HandleQueue yield null handles.
                return m_assetsData.Values.Select(data => data.Handle).GetEnumerator();
            }
            return Enumerable.Empty<LazyAsset<T>.Handle>().GetEnumerator();
        }

        #endregion IEnumerable implementation
    }

}
