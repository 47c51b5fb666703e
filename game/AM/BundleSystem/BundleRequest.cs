/*
 * Abstract bundle request that a coroutine can yield on. It keeps waiting until a subclass calls
 * Complete, which releases any held bundle handle and fires OnComplete.
 */
using System;
using System.Collections;
using AM.LazySystem;
using UnityEngine;

namespace AM.BundleSystem {
    public abstract class BundleRequest : IEnumerator, ILazyListener {
        // IEnumerator
        public object Current => null;

        public bool IsDone { get; private set; }

        /// <summary>
        /// This returns true until Complete runs, so a coroutine yielding the request resumes only
        /// after it finishes.
        /// </summary>
        public bool MoveNext() {
            return !IsDone;
        }

        public void Reset() { }

        // Shared state
        public Action<BundleRequest> OnComplete;

        // Internal logic
        internal LazyBundle.Handle m_lazyHandle;

        internal void Acquire(LazyBundle bundle) {
            bundle.Acquire(ref m_lazyHandle, this);
        }

        /// <summary>
        /// The IsDone guard makes repeat calls no-ops, so the release and the callback each happen
        /// once.
        /// </summary>
        protected void Complete() {
            if (IsDone) {
                return;
            }

            IsDone = true;
            m_lazyHandle?.Lazy.Release(ref m_lazyHandle, this);
            OnComplete?.Invoke(this);
        }

        void ILazyListener.OnLazyLoaded(LazyObject.Handle handle) {
            // NOTE: Bundle should never be loaded using request
        }
    }
}
