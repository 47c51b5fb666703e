/*
 * Shows the HUD prefab of the bound event while the event is active. The prefab is instantiated
 * lazily under this transform and linked to the event through SetLink once loading completes. The
 * view registers itself with the MetaTLEManager singleton for as long as it exists.
 */
using AM;
using AM.MetaSystem;
using Unity.Linq;
using UniRx;
using UniRx.Async;
using UnityEngine.UI;

public class MetaTLEHudView : MetaTLELazyPrefabView
{
    protected override void OnChanged()
    {
        base.OnChanged();
        
        var obj = GetObject();

        if (obj != null && obj.Active)
        {
            // An instance is only created when none exists, so repeated change notifications reuse
            // the one already loading or loaded.
            if (m_prefabInstance == null)
            {
                m_prefabInstance = new LazyUtils.AutoLazyPrefabInstance(obj.HudPrefab, transform);
                m_prefabInstance.GetAwaiter().OnCompleted(SetLink);
            }

            SetChildrenActive(true);
        }
        else
        {
            SetChildrenActive(false);
        }
    }

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();

        // A new object removes everything left from the previous one before a fresh instance is
        // requested.
        CleanUp();
        
        var obj = GetObject();

        if (obj == null)
        {
            return;
        }
        
        RefreshLayout();
        
        SetChildrenActive(obj.Active);
        
        if (obj.Active)
        {
            m_prefabInstance = new LazyUtils.AutoLazyPrefabInstance(obj.HudPrefab, transform);
            m_prefabInstance.GetAwaiter().OnCompleted(SetLink);
        }
    }
    
    private void Awake()
    {
        if (Singleton<MetaTLEManager>.Instantiated)
        {
            Singleton<MetaTLEManager>.EarlyInstance.AddHudView(this);
        }
    }

    private void OnDestroy()
    {
        if (Singleton<MetaTLEManager>.Instantiated)
        {
            Singleton<MetaTLEManager>.EarlyInstance.RemoveHudView(this);
        }
    }
}
