/*
 * The skin-bonus entry in the winter event list, sharing the same selection subject as the variant
 * elements. A tap publishes a selection with no variant or decoration and only the skin flag set.
 * The entry stays highlighted and shows its tooltip exactly while the latest selection has
 * SkinSelected.
 */
using AM.MetaSystem;
using AM.Utils;
using MetaModel;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class MetaSkinBonusInteractView : MetaTLEWinterEventListElementInteractView
{
    /// <summary>
    /// Joins the shared selection subject: every published selection reaches VariantInteraction,
    /// and a tap on this element publishes the skin selection.
    /// </summary>
    public override void Init(Subject<MetaWindow_TLEWinterEvent.SelectionCtx> onVariantInteraction, ScrollRect scrollRect)
    {
        m_onVariantInteraction = onVariantInteraction;
        m_scrollRect = scrollRect;
        m_tooltipParent = scrollRect != null ? scrollRect.transform : transform.parent;

        m_onVariantInteraction.Subscribe(VariantInteraction).AddTo(this);
        m_interactButton.onClick.AddListener(() =>
            m_onVariantInteraction.OnNext(new MetaWindow_TLEWinterEvent.SelectionCtx(null, null, false, true)));
    }

    protected override void VariantInteraction(MetaWindow_TLEWinterEvent.SelectionCtx ctx)
    {
        // Any other selection, including the reset sent on drag start, clears the highlight and
        // closes the tooltip.
        Helpers.SetActive(m_highlighted, ctx.SkinSelected);
        if (ctx.SkinSelected)
            ActivateTooltip(true);
        else
            ActivateTooltip(false);
    }
}
