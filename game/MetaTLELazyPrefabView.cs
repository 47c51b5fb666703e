/*
 * Base for views that host a lazily loaded prefab for a MetaTLE as child objects. Subclasses store
 * the instance in m_prefabInstance, and SetLink pushes a link to the bound object into the
 * instance's MetaContext. CleanUp, RefreshLayout and SetChildrenActive reset the children, lay
 * them out again, and show or hide them.
 */
using System.Linq;
using AM.MetaSystem;
using Unity.Linq;
using UniRx;
using UnityEngine.UI;
using Utils;

public abstract class MetaTLELazyPrefabView : MetaView<MetaTLE>
{
    protected LazyUtils.AutoLazyPrefabInstance m_prefabInstance;
    
    protected void SetLink()
    {
        var obj = GetObject();

        if (obj == null)
        {
            return;
        }
        
        // The instance may still be loading or already released, so the link is only set once it
        // exists.
        if (m_prefabInstance?.Instance != null)
        {
            m_prefabInstance.Instance
                .GetComponent<MetaContext>()
                .SetLink(new MetaLink(obj));
        }
    }


    protected override void OnObjectReset()
    {
        base.OnObjectReset();
        
        CleanUp();
        RefreshLayout();
        SetChildrenActive(false);
    }

    protected void RefreshLayout()
    {
        var layout = gameObject.AncestorsAndSelf().OfComponent<HorizontalOrVerticalLayoutGroup>().FirstOrDefault();
        if (layout != null)
        {
            // Waits for the next frame plus two more, then toggles the enclosing layout group off
            // and on so it rebuilds after the children changed. The layout may be destroyed by
            // then, hence the check.
            Observable.NextFrame().DelayFrame(2).Subscribe(_ =>
            {
                if (layout == null)
                {
                    return;    
                }
                layout.enabled = !layout.enabled;
                layout.enabled = !layout.enabled;
            });
        }
    }

    protected void Start()
    {
        if (GetObject() == null)
        {
            SetChildrenActive(false);
        }
    }

    protected void SetChildrenActive(bool active)
    {
        foreach (var child in gameObject.Children())
        {
            Helpers.SetActive(child, active);
        }
    }

    protected void CleanUp()
    {
        if (m_prefabInstance != null)
        {
            m_prefabInstance.Release();
            m_prefabInstance = null;
        }
        
        foreach (var child in gameObject.Children())
        {
            UnityEngine.Object.Destroy(child);
        }
    }
}
