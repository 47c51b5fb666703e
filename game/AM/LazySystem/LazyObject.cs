/*
 * Reference-counted lazy loading shared by one object and its single Handle. Acquire creates the
 * handle on first use and hands it out through a ref variable. The first reference raises the
 * request level to RequiredNow, sets Loading and calls the subclass Load. The loader's result
 * arrives through NotifyComplete or NotifyError, which set Done, the state, and the loaded object
 * or error, then call each waiting listener. The last Release unloads and detaches the handle, so
 * the next Acquire builds a new one. A static set keyed case-insensitively by ReferencedObjectCode
 * flags enabled objects that would load the same thing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AM.LazySystem
{
    public abstract class LazyObject : ScriptableObject
    {
        /// <summary>
        /// Uses the nested EqualityComparer, so distinct objects with the same code, ignoring case,
        /// count as the same entry.
        /// </summary>
        static readonly HashSet<LazyObject> s_activeObjects = new HashSet<LazyObject>(new EqualityComparer());

        /// <summary>
        /// Not serialized with the asset; null while nothing holds a reference.
        /// </summary>
        [NonSerialized]
        protected Handle m_handle = null;

        #region Properties

        public LazyRequestLevel RequestLevel
        {
            get;
            private set;
        }

        public LazyState State
        {
            get;
            private set;
        }

        #endregion Properties

        #region Abstract properties

        public abstract LazyAvailability Availability { get; }

        public abstract string ReferencedObjectCode { get; }

        #endregion Abstract properties

        #region Methodsss

        /// <summary>
        /// Only raises the level, as in LazyLoader; no member here lowers it.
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

        #endregion Methodsss

        #region Protected methods

        /// <summary>
        /// The caller's variable must be null, so the same field cannot acquire twice. It is
        /// assigned before handle.Acquire runs, so a listener that is called back at once can
        /// compare against it. The cast throws if CreateHandle made another type.
        /// </summary>
        protected void Acquire<T>(ref T handle, ILazyListener listener) where T : Handle
        {
            if (handle != null)
            {
                throw new InvalidOperationException("Provided handle is not null");
            }

            if (m_handle == null)
            {
                m_handle = CreateHandle();
            }

            handle = (T)m_handle;

            handle.Acquire(listener);
        }

        protected void Release<T>(ref T handle, ILazyListener listener) where T : Handle
        {
            // The handle must be non-null; afterwards the caller's variable is cleared.
            handle.Release(listener);

            handle = default(T);
        }

        protected virtual void OnUnload()
        {
        }

        protected virtual void OnLoading()
        {
        }

        protected virtual void OnLoaded()
        {
        }

        protected virtual void OnError()
        {
        }

        #endregion Protected methods

        #region Unity messages

        private void OnEnable()
        {
            // A second object with an equal code is logged and not registered.
            if (s_activeObjects.Contains(this))
            {
                DevelopmentBase<Development>.LogError(string.Format("LazyObject '{0}' ({1}) with same ReferencedObjectCode '{2}' already exists! This will result in possibility to multiple load same asset!", name, GetType(), ReferencedObjectCode));
                return;
            }

            s_activeObjects.Add(this);
        }

        private void OnDisable()
        {
            s_activeObjects.Remove(this);
        }

        #endregion Unity messages

        #region Abstract methods

        protected abstract Handle CreateHandle();

        protected abstract void OnRequestLevelChanged();

        #endregion Abstract methods

        #region Nested classes 

        public abstract class Handle
        {
            /// <summary>
            /// Listeners waiting for the result; created on demand and dropped after notifying.
            /// </summary>
            List<ILazyListener> m_pending;

            int m_refCount;

            #region Public properties

            public bool Done
            {
                get;
                private set;
            }

            public string Error
            {
                get;
                private set;
            }

            public LazyObject Lazy
            {
                get;
                private set;
            }

            protected object LoadedObject
            {
                get;
                private set;
            }

            #endregion Public properties

            #region Protected methods

            public Handle(LazyObject lazy)
            {
                Lazy = lazy;
            }

            /// <summary>
            /// If Lazy is null the handle was already unloaded, so a late result is ignored.
            /// </summary>
            protected void NotifyComplete(System.Object obj)
            {
                if (obj == null)
                {
                    throw new ArgumentNullException("obj");
                }

                if (Lazy == null)
                {
                    return;
                }

                LoadedObject = obj;
                Error = null;
                Done = true;

                Lazy.State = LazyState.Loaded;
                Lazy.OnLoaded();

                NotifyPending();
            }

            protected void NotifyError(string error)
            {
                if (error == null)
                {
                    throw new ArgumentNullException("error");
                }

                if (Lazy == null)
                {
                    return;
                }

                LoadedObject = null;
                Error = error;
                Done = true;

                Lazy.State = LazyState.Error;
                Lazy.OnError();

                NotifyPending();
            }

            #endregion Protected methods

            #region Private methods

            private void LoadLazy()
            {
                // Level and state are set before Load, so the loader sees RequiredNow even if it
                // completes synchronously.
                Lazy.BumpRequestLevel(LazyRequestLevel.RequiredNow);
                Lazy.State = LazyState.Loading;
                Lazy.OnLoading();

                Load();
            }

            private void UnloadLazy()
            {
                // Unload runs first while Lazy is still set, since subclasses reach their loader
                // through it; clearing m_handle makes the next Acquire create a fresh handle.
                Unload();

                Lazy.State = LazyState.Unloaded;
                Lazy.OnUnload();
                Lazy.m_handle = null;
                Lazy = null;
                LoadedObject = null;
            }

            #endregion Private methods

            #region Internal methods

            internal void Acquire(ILazyListener listener)
            {
                ++m_refCount;

                if (listener != null)
                {
                    // A finished handle, whether it succeeded or failed, calls the listener right
                    // away; otherwise the listener waits. It is queued before LoadLazy, so a load
                    // that finishes within Load still reaches it.
                    if (Done || Error != null)
                    {
                        listener.OnLazyLoaded(this);
                    }
                    else
                    {
                        AddPending(listener);
                    }
                }

                if (m_refCount == 1)
                {
                    LoadLazy();
                }
            }

            internal void Release(ILazyListener listener)
            {
                // Extra releases are logged and ignored rather than driving the count negative.
                if (m_refCount <= 0)
                {
                    Debug.LogError("LazyObject has allready been fully released");
                    return;
                }

                if (listener != null)
                {
                    // Removing the listener keeps it from being called after it let go.
                    m_pending?.Remove(listener);
                }

                --m_refCount;

                if (m_refCount == 0)
                {
                    UnloadLazy();
                }
            }

            #endregion Internal methods
           
            #region Abstract methods

            protected abstract void Load();

            protected abstract void Unload();

            #endregion Abstract methods

            #region Utils

            private void AddPending(ILazyListener listener)
            {
                if (m_pending == null)
                {
                    m_pending = new List<ILazyListener>();
                }

                m_pending.Add(listener);
            }

            private void NotifyPending()
            {
                if (m_pending != null)
                {
                    int nullPendingListener = 0;
                    // Callbacks may release handles and change m_pending, so the loop walks a copy
                    // and skips listeners removed by an earlier callback.
                    var pending = new List<ILazyListener>(m_pending);
                    for (int i = 0; i < pending.Count; ++i)
                    {
                        var p = pending[i];
                        if (p != null)
                        {
                            if (m_pending != null && m_pending.Contains(p))
                            {
                                p.OnLazyLoaded(this);
                            }
                        }
                        else
                        {
                            ++nullPendingListener;
                        }
                    }

                    m_pending.Clear();
                    m_pending = null;

                    // If true all listener was destroyed before loading has done
                    if (m_refCount > 0 && nullPendingListener == m_refCount)
                    {
                        Debug.Log("All listeners have died before the LazyObject has been loaded. Unloading");
                        UnloadLazy();
                    }
                }
            }

            #endregion Utils
        }

        /// <summary>
        /// Objects match if they are the same instance or share a code, ignoring case under the
        /// invariant culture; a null argument never matches. A null code cannot be hashed, so
        /// StringComparer throws when such an object is added.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<LazyObject>
        {
            public bool Equals(LazyObject x, LazyObject y)
            {
                if (x == null || y == null)
                {
                    return false;
                }

                if (x == y)
                {
                    return true;
                }

                return StringComparer.InvariantCultureIgnoreCase.Equals(x.ReferencedObjectCode, y.ReferencedObjectCode);
            }

            public int GetHashCode(LazyObject obj)
            {
                return StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.ReferencedObjectCode);
            }
        }

        #endregion Nested classes 
    }
}
