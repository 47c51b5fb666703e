/*
 * Places the bound event's map prefab in the scene according to the DCL state. Unloaded, or an
 * inactive event, releases the prefab. Buffer and Loaded acquire the prefab's lazy handle and
 * instantiate it under this transform once loading is done. SetState, OnLazyLoaded and the object
 * callbacks all lead into UpdateVisiblePrefab, which keeps at most one handle and one instance at
 * a time. A double tap on the map opens the event's window.
 */
using System.Linq;
using AM;
using AM.LazySystem;
using AM.MetaSystem;
using AM.WindowSystem;
using DigitalRubyShared;
using Unity.Linq;
using UnityEngine;

public class MetaTLEMapView : MetaView<MetaTLE>, IMetaSceneInputReceiver, IDCLStateListener, ILazyListener
{
    private LazyAsset<GameObject>.Handle m_currentHandle;
    private GameObject m_currentInstance;

    private DCLObjectState m_dclState = DCLObjectState.Unloaded;
    
    private MetaTLEInstanceMapController mapController;

    private MetaTLE m_tle;
    
    public void SetState(DCLObjectState state)
    {
        m_dclState = state;
        UpdateVisiblePrefab();
    }

    /// <summary>
    /// Loading completions for other handles are ignored; only the handle this view holds triggers
    /// a refresh.
    /// </summary>
    public void OnLazyLoaded(LazyObject.Handle handle)
    {
        if(ReferenceEquals(handle, m_currentHandle))
        {
            UpdateVisiblePrefab();
        }
    }

    private void Start()
    {
        SetupDCL();
    }

    private void SetupDCL()
    {
        // The DCL system needs a DCLStaticNotifyingObject on this object or an ancestor; when none
        // exists, one is added here with bounds taken from the child renderers.
        var notif = gameObject.AncestorsAndSelf().OfComponent<DCLStaticNotifyingObject>().FirstOrDefault();
        if (notif == null)
        {
            Debug.LogError("No DCLStaticNotifyingObject component for this view. This is required for the DCL system to work. Adding one.", gameObject);

            var newNotif = gameObject.AddComponent<DCLStaticNotifyingObject>();
            newNotif.SetBoundsBasedOnChildRenderers();
            return;
        }
    }

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();

        m_tle = GetObject();
        UpdateVisiblePrefab();
    }

    protected override void OnChanged()
    {
        base.OnChanged();

        if (m_tle == null)
        {
            return;
        }
        
        UpdateVisiblePrefab();
    }

    protected override void OnObjectReset()
    {
        m_tle = null;

        base.OnObjectReset();

        UpdateVisiblePrefab();
    }

    private void UpdateVisiblePrefab()
    {
        var dclState = m_dclState;

        // The bound object is read again on every call, so callers need not keep m_tle in sync.
        m_tle = GetObject();
        
        if (m_tle == null || !m_tle.Active)
        {
            Release();
        }
        else
        {
            var tle = m_tle.MapPrefab;

            if (tle == null
                || dclState == DCLObjectState.Unloaded)
            {
                Release();
            }
            else
            {
                if (dclState == DCLObjectState.Buffer || dclState == DCLObjectState.Loaded)
                {
                    if (m_currentHandle == null)
                    {
                        tle.Acquire(ref m_currentHandle, this);
                    }
                    else
                    {
                        // A lazy asset other than the one held means the event's map prefab
                        // changed, so the old one is dropped before the new one is acquired.
                        if (!ReferenceEquals(m_currentHandle.Lazy, tle))
                        {
                            // The old handle is released and the old instance is destroyed.
                            Release();

                            m_currentInstance = null;
                            m_currentHandle = null;

                            tle.Acquire(ref m_currentHandle, this);
                        }
                    }

                    // Instantiation waits until the handle is done; until then, OnLazyLoaded calls
                    // back here when loading finishes.
                    if (m_currentHandle.Done &&
                        m_currentInstance == null)
                    {
                        InstantiatePrefab();
                    }
                }
            }
        }
    }

    private void InstantiatePrefab()
    {
        m_currentInstance = Instantiate(m_currentHandle.Asset, transform);
        
        mapController = m_currentInstance.GetComponent<MetaTLEInstanceMapController>();

        if (mapController != null)
        {
            // If the prefab has a controller, it is initialised with the event held in m_tle.
            mapController.Init(m_tle);
        }
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
        Release();
    }

    private void Release()
    {
        // The instance is destroyed before its asset handle is released.
        if (m_currentInstance != null)
        {
            Destroy(m_currentInstance);
            m_currentInstance = null;
        }

        if (m_currentHandle != null)
        {
            m_currentHandle.Lazy.Release(ref m_currentHandle, this);
            m_currentHandle = null;
        }
    }

    public void OnDoubleTap()
    {
        var tle = GetObject();
        
        if (tle != null && tle.Active)
        {
            Singleton<WindowManager>.EarlyInstance.OpenWindow(tle.WindowType,
                new MetaWindow_TLECake.TLECakeContext(MetaWindow_TLECake.OpenFrom.Map));
        }
    }

    /// <summary>
    /// Single and hold taps are not handled, and the hold callbacks return false.
    /// </summary>
    public void OnSingleTap()
    {
    }

    public bool OnHoldTapBegin(GestureRecognizer gesture)
    {
        return false;
    }

    public bool OnHoldTapEnd() {
        return false;
    }
}
