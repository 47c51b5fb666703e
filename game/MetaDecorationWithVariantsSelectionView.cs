/*
 * Lists a decoration's variants as selectable views and keeps the decoration's highlighted variant
 * in step with them. The container holds the variants, with Winter ones shown only if ever
 * purchased. Each active MetaVariantSelectionView's OnSelected leads to VariantHighlighted, which
 * informs the decoration and updates every view. The first highlight waits until the top window
 * has opened. A decoration matching m_lazyDecoration with nothing selected gets its selection
 * cancelled and no highlight.
 */
using System.Collections.Generic;
using System.Linq;
using AM.MetaSystem;
using AM.WindowSystem;
using LazyUtils;
using MetaModel;
using Sirenix.OdinInspector;
using Unity.Linq;
using UnityEngine;
using UnityEngine.Events;

public class MetaDecorationWithVariantsSelectionView : MetaView<MetaDecorationWithVariants>
{
    [SerializeField] private MetaContainer m_variantsContainer;

    [SerializeField]
    [InfoBox("Skip default highlight for decoration:")] 
    private LazyMetaObject m_lazyDecoration;

    public UnityEvent OnVariantHighlighted;

    private MetaDecorationWithVariants m_metaDecoration;

    /// <summary>
    /// Resolved from the lazy reference on each access.
    /// </summary>
    private MetaDecorationWithVariants SkippedDecoration => LazyUtils.LazyUtils.GetMetaObject<MetaDecorationWithVariants>(m_lazyDecoration);

    private List<MetaVariantSelectionView> m_variantsViews;
    private Window myWindow;

    protected override void OnInitialize()
    {
        base.OnInitialize();

        m_metaDecoration = GetObject();

        if (m_metaDecoration != null)
            AcquireVariants();

        // For the skipped decoration with no variant bought, selection is cancelled right away and
        // every view is unhighlighted.
        if (m_metaDecoration != null && m_metaDecoration == SkippedDecoration && !m_metaDecoration.AnyVariantBought)
        {
            m_metaDecoration.CancelVariantSelection();
            VariantHighlighted(null);
        }

        // Uses whichever window is on top at initialization. If that window is not yet Opened,
        // highlighting waits for its onOpened event.
        myWindow = WindowManager.Instance.GetTopWindow();
        if (myWindow.state == Window.State.Opened)
        {
            SetInitialHighlight();
        }
        else
        {
            myWindow.onOpened += (x) => SetInitialHighlight();
        }
        
    }

    private void SetInitialHighlight()
    {
        //highlight only the variant the player is purcasing right now, or the first one (default)
        if (m_metaDecoration.SelectedVariant != null)
            VariantHighlighted(m_metaDecoration.SelectedVariant);
        else
        {
            if (m_metaDecoration == SkippedDecoration)
            {
                m_metaDecoration.CancelVariantSelection();
                VariantHighlighted(null);
            }
            else
                VariantHighlighted(m_metaDecoration.Variants[0]);
        }
    }

    private void AcquireVariants()
    {
        if (m_variantsContainer != null && GetObject() != null)
        {
            // Example: a Winter variant never purchased is left out, while a purchased one is
            // included.
            m_variantsContainer.Add(m_metaDecoration.Variants.Where(v => v.Collection != MetaCollection.CollectionType.Winter || v.EverPurchased).ToList());
            // Only views that are active and enabled after the Add are collected, so views that
            // did not activate get no listener and no highlight.
            m_variantsViews =
                m_variantsContainer.gameObject.DescendantsAndSelf().OfComponent<MetaVariantSelectionView>().Where(x => x.isActiveAndEnabled).ToList();
            m_variantsViews.ForEach(t => t.OnSelected.AddListener(VariantHighlighted));
        }
    }

    private void ReleaseVariants()
    {
        m_variantsViews?.Clear();
        m_variantsContainer.Clear();
    }

    private void VariantHighlighted(MetaDecorationVariant variant)
    {
        m_metaDecoration.HighlightVariant(variant);
        foreach (var view in m_variantsViews)
            view.SetHighlight(variant == view.GetObject(), !m_metaDecoration.AnyVariantBought);

        OnVariantHighlighted?.Invoke();
    }

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();

        // Rebuilds the list only when the object is really different, so a repeated notification
        // keeps the current views.
        if (m_metaDecoration != GetObject())
        {
            m_metaDecoration = GetObject();

            ReleaseVariants();
            AcquireVariants();

            OnVariantHighlighted?.Invoke();
        }
    }
}
