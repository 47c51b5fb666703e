/*
 * Caches a MetaObject behind a lazy asset reference: the first read of MetaObject acquires a
 * handle, takes its asset and releases the handle at once, keeping only the result.
 */
using AM.LazySystem;
using AM.MetaSystem;
using UnityEngine;

public class LazyMetaObject : LazyAsset<MetaObject>, ILazyListener
{
    MetaObject m_metaObject;

    public MetaObject MetaObject
    {
        get
        {
            if (m_metaObject == null)
                m_metaObject = LoadMetaObject();
            return m_metaObject;
        }
    }

    MetaObject LoadMetaObject()
    {
        Handle asset = null;
        Acquire(ref asset, this);
        var result = asset.Asset;
        Release(ref asset, this);
        return result;
    }

    void ILazyListener.OnLazyLoaded(LazyObject.Handle handle)
    {
    }
}
