/*
 * Shows the start-level prefab of a MetaTLE. The prefab is loaded lazily and only while the event
 * is active. OnObjectChanged clears the previous instance and rebuilds it for the new object.
 * OnChanged creates the instance if it is still missing, for example when the event has become
 * active since then. SetLink runs once the lazy load completes.
 */
using AM.MetaSystem;
using UnityEngine;
using UniRx.Async;

public class MetaTLEStartLevelView : MetaTLELazyPrefabView
{
    protected override void OnChanged()
    {
        base.OnChanged();
        var metaTLE = GetObject<MetaTLE>();

        if (metaTLE == null || !metaTLE.Active)
        {
            SetChildrenActive(false);
            return;
        }

        // The null check stops every change notification from creating another instance.
        if (m_prefabInstance == null && metaTLE.StartLevelPrefab  != null)
        {
            m_prefabInstance = new LazyUtils.AutoLazyPrefabInstance(metaTLE.StartLevelPrefab, transform);
            m_prefabInstance.GetAwaiter().OnCompleted(SetLink);
        }

        SetChildrenActive(true);
    }

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();

        CleanUp();

        var metaTLE = GetObject<MetaTLE>();

        if (metaTLE == null)
            return;

        RefreshLayout();
        SetChildrenActive(metaTLE.Active);

        if (metaTLE.Active && metaTLE.StartLevelPrefab  != null)
        {
            m_prefabInstance = new LazyUtils.AutoLazyPrefabInstance(metaTLE.StartLevelPrefab, transform);
            m_prefabInstance.GetAwaiter().OnCompleted(SetLink);
        }
    }
}
