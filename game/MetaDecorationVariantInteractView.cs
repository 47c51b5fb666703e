/*
 * A list element for one decoration variant in the winter event window. When its object changes it
 * finds the decoration whose variants contain it, and through Init it joins a shared selection
 * subject. From every published selection it decides whether to light its highlight, open its
 * tooltip or cancel the decoration's variant selection. A tap publishes a selection of its own
 * variant. PlayAnimation publishes a selection for this variant with the extra flag set and plays
 * a short scale punch.
 */
using AM;
using AM.MetaSystem;
using AM.Utils;
using DG.Tweening;
using MetaModel;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class MetaDecorationVariantInteractView : MetaTLEWinterEventListElementInteractView
{
    private MetaDecorationVariant m_object;

    private MetaDecorationWithVariants m_decoration;

    private Sequence m_autoScrollAnimation;
    
    /// <summary>
    /// Joins the shared selection subject: every published selection reaches VariantInteraction,
    /// and a tap on this element publishes its variant and decoration.
    /// </summary>
    public override void Init(Subject<MetaWindow_TLEWinterEvent.SelectionCtx> onVariantInteraction, ScrollRect scrollRect)
    {
        m_onVariantInteraction = onVariantInteraction;
        m_scrollRect = scrollRect;
        m_tooltipParent = scrollRect != null ? scrollRect.transform : transform.parent;

        m_onVariantInteraction.Subscribe(VariantInteraction).AddTo(this);
        m_interactButton.onClick.AddListener(() =>
            m_onVariantInteraction.OnNext(new MetaWindow_TLEWinterEvent.SelectionCtx(m_object, m_decoration)));
    }

    protected override void OnObjectChanged()
    {
        m_object = GetObject<MetaDecorationVariant>();

        if (m_object == null) 
            return;

        var allDecorations =
            Singleton<MetaManager>.Instance.FindObjects<MetaDecorationWithVariants>();

        // With no owning decoration m_decoration stays null and VariantInteraction ignores every
        // selection; if several decorations hold the variant, the first one found wins.
        m_decoration = allDecorations.FirstOrDefault(d => d.Variants.Contains(m_object));
    }

    protected override void VariantInteraction(MetaWindow_TLEWinterEvent.SelectionCtx ctx)
    {
        if (m_decoration == null)
            return;

        // Highlight-only selections light every element of the named decoration; otherwise only
        // the element whose variant matches.
        if (ctx.Decoration == m_decoration && (ctx.HighlightOnly || ctx.Variant == m_object))
        {
            Helpers.SetActive(m_highlighted, true);
        }
        else
        {
            Helpers.SetActive(m_highlighted, false);
        }

        // The tooltip opens only for the selected variant while it has never been purchased, and
        // not for highlight-only selections.
        if (ctx.Variant != null && !ctx.Variant.EverPurchased && ctx.Variant == m_object)
        {
            if (ctx.HighlightOnly)
                return;
            ActivateTooltip(true);
        }
        else
        {
            ActivateTooltip(false);
            // Any other non-null selection closes this tooltip and, if this variant was never
            // bought, cancels the decoration's pending variant selection.
            if (ctx.Variant != null && !m_object.EverPurchased)
                m_decoration.CancelVariantSelection();
        }
    }

    public void PlayAnimation()
    {
        // Before Init the subject is null, so nothing is published, but the punch still plays.
        m_onVariantInteraction?.OnNext(new MetaWindow_TLEWinterEvent.SelectionCtx(m_object, m_decoration, true));
        
        // Completing the previous sequence first snaps the scale to its end state so repeated
        // calls don't stack punches.
        m_autoScrollAnimation?.Complete(true);
        m_autoScrollAnimation = DOTween.Sequence();
        m_autoScrollAnimation.Append(
            transform.DOPunchScale(Vector3.one * 0.2f, 0.4f, 11));
    }
    
    private void OnDestroy()
    {
        m_autoScrollAnimation?.Complete();
    }
}
