/*
 * Gives LazyAsset a typed form for one asset type T: AssetType reports T, Acquire and Release pass
 * the nested Handle type to the base generic calls, and CreateHandle builds that Handle, whose
 * Asset and Lazy cast the base values to the typed ones.
 */
using System;
using UnityEngine;

namespace AM.LazySystem
{
    public abstract class LazyAsset<T> : LazyAsset where T : UnityEngine.Object
    {
        public override Type AssetType
        {
            get
            {
                return typeof(T);
            }
        }

        public void Acquire(ref Handle handle, ILazyListener listener = null)
        {
            base.Acquire<Handle>(ref handle, listener);
        }

        public void Release(ref Handle handle, ILazyListener listener = null)
        {
            base.Release<Handle>(ref handle, listener);
        }

        protected override LazyObject.Handle CreateHandle()
        {
            return new Handle(this);
        }

        public sealed class Handle : LazyAsset.Handle
        {
            new public LazyAsset<T> Lazy
            {
                get
                {
                    return (LazyAsset<T>)base.Lazy;
                }
            }

            new public T Asset
            {
                get
                {
                    // A null LoadedObject gives null, while an object of another type makes this
                    // cast throw.
                    return (T)LoadedObject;
                }
            }

            public Handle(LazyAsset<T> lazy)
                : base(lazy)
            {
            }
        }
    }
}
