/*
 * Shows a special offer in the HUD by lazily loading the offer's HUD prefab and instantiating it
 * into a container once it has loaded. On each object change the old instance is destroyed, the
 * previous handle is released and a new load starts; a reset hides the view and releases the
 * handle. The view registers with MetaSpecialOfferManager on Awake and unregisters on OnDestroy.
 * The slide panel is shown only while the offer is active.
 */
using System;
using System.Linq;
using AM.LazySystem;
using UnityEngine;
using UnityEngine.UI;
using AM.MetaSystem;
using DG.Tweening;
using MetaModel;
using TMPro;
using UniRx;
using Unity.Linq;
using Utils;

public class MetaSpecialOfferHUDView : MetaView<MetaSpecialOffer>, ILazyListener
{
    private LazyPrefab m_currentLazyPrefab;
    private MetaSpecialOfferHUDPrefab m_currentPrefab;
    [SerializeField] private SlidePanel m_panelWindow;
    [SerializeField] private GameObject m_prefabContainer;
    [SerializeField] private TextMeshProUGUI m_remainingTimeText;
    [SerializeField] private bool m_featureBasedOfferSlot;
    private IDisposable m_updateCountdownSub;

    public bool FeatureBasedOfferSlot => m_featureBasedOfferSlot;
    
    LazyAsset<GameObject>.Handle m_variantHandle;
    public void OnLazyLoaded(LazyObject.Handle handle)
    {
        // Only the load for the handle currently held is used.
        if (handle != m_variantHandle)
        {
            return;
        }
        // Nothing is instantiated while there is no offer or the offer manager has not finished
        // initializing.
        if (GetObject() == null || !MetaSpecialOfferManager.Initialized)
        {
            return;
        }

        // The offer's HUD variant goes into the container, its views show the offer and its button
        // opens the offer.
        var offer = GetObject();
        var instance = Instantiate(m_variantHandle.Asset, m_prefabContainer.transform);
        MetaWindow_SpecialOffer.BindViews(instance, offer);
        m_currentPrefab = instance.GetComponent<MetaSpecialOfferHUDPrefab>();
        // The click uses the offer captured at load time, not whatever object the view holds
        // later.
        m_currentPrefab.Button.AddListenerOnClick(() => MetaSpecialOfferManager.Instance.ShowOffer(offer, true));

        UpdateUI();
        RefreshLayout();
    }
    protected override void OnChanged()
    {
        base.OnChanged();

        // Each change reactivates the view, even after a reset or Start has deactivated it.
        gameObject.SetActive(true);
        UpdateUI();
    }

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();
      
        foreach (GameObject item in m_prefabContainer.Children())
        {
            Destroy(item);
        }

        if (m_variantHandle != null)
        {
            // The handle is released by ref and then nulled, so no later release sees the old
            // handle.
            m_variantHandle.Lazy.Release(ref m_variantHandle);
            m_variantHandle = null;
        }

        var specialOffer = GetObject();
        if (specialOffer == null)
        {
            return;
        }

        specialOffer.HUDPrefab.Acquire(ref m_variantHandle, this);
    }

    protected override void OnObjectReset()
    {
        base.OnObjectReset();
        
        UpdateUI();
        RefreshLayout();
        
        gameObject.SetActive(false);

        if (m_variantHandle != null)
        {
            m_variantHandle.Lazy.Release(ref m_variantHandle);
            m_variantHandle = null;
        }
    }

    private void RefreshLayout()
    {
        var layout = gameObject.AncestorsAndSelf().OfComponent<HorizontalOrVerticalLayoutGroup>().FirstOrDefault();
        if (layout != null)
        {
            // After the next frame plus two more, the layout group is toggled off and on to force
            // a relayout. The null check covers a group destroyed in the meantime.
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

    private void Awake()
    {
        // The view registers only if the manager already exists when this view awakes.
        if (MetaSpecialOfferManager.Instantiated)
        {
            MetaSpecialOfferManager.EarlyInstance.AddView(this);
        }
    }

    private void OnDestroy()
    {
        if (MetaSpecialOfferManager.Instantiated)
        {
            MetaSpecialOfferManager.EarlyInstance.RemoveView(this);
        }
    }

    protected void Start()
    {
        UpdateUI();

        if (GetObject() == null)
        {
            gameObject.SetActive(false);
        }
    }

    private void UpdateUI()
    {
        if (m_panelWindow != null)
        {
            var offer = GetObject();
            if (offer != null && offer.IsActive())
            {
                m_panelWindow.SetVisible(true, true);
            }
            else
            {
                m_panelWindow.SetVisible(false, false);
            }
        }
    }
}
