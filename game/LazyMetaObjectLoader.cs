/*
 * Resolves lazy MetaObject requests through the MetaManager singleton instead of loading files.
 * The loader reports its state from the manager's instantiated and initialized flags, and
 * LoadAsset looks the object up by the request path's file name.
 */
using AM;
using AM.LazySystem;
using AM.MetaSystem;
using System.IO;
using UnityEngine;

public class LazyMetaObjectLoader : LazyLoader
{
    public override LazyState State
    {
        get
        {
            if (!Singleton<MetaManager>.Instantiated)  return LazyState.Idle;
            if (!Singleton<MetaManager>.Initialized)   return LazyState.Pending;
            return LazyState.Ready;
        }
    }

    public override LazyAvailability Availability
    {
        get
        {
            if (!Singleton<MetaManager>.Instantiated)  return LazyAvailability.None;
            if (!Singleton<MetaManager>.Initialized)   return LazyAvailability.Pending;
            return LazyAvailability.Available;
        }
    }

    public override void LoadAsset(LazyAsset.Handle handle)
    {
        // A request made before initialization fails through OnError rather than waiting out the
        // Pending state.
        if (!Singleton<MetaManager>.Initialized)
        {
            OnError(handle, "Unable to load MetaObject before MetaManager is Initialized!");
            return;
        }

        // Only the bare name is used, so a path like "Meta/Hero.asset" looks up "Hero"; folders
        // and extension are ignored.
        string name = Path.GetFileNameWithoutExtension(handle.Path);
        var prefab = Singleton<MetaManager>.Instance.FindObject(name);

        if (prefab == null)
        {
            OnError(handle, $"Unable to find MetaObject '{name}'!");
            return;
        }

        OnComplete(handle, prefab);
    }

    public override void UnloadAsset(LazyAsset.Handle handle)
    {
        // MetaObject's are loaded with MetaManager and will not release anything
    }

    protected override void OnRequestLevelChanged()
    {
    }
}
