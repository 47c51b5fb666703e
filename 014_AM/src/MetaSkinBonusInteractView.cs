using AM.MetaSystem;
using AM.Utils;
using MetaModel;
using UniRx;
using UnityEngine;
using Utils;

public class MetaSkinBonusInteractView : MetaTLEWinterEventListElementInteractView
{
    protected override void VariantInteraction(MetaWindow_TLEWinterEvent.SelectionCtx ctx)
    {
        // Shows the highlight and tooltip only while the skin entry is selected in the shared
        // context.
        Helpers.SetActive(m_highlighted, ctx.SkinSelected);
        if (ctx.SkinSelected)
            ActivateTooltip(true);
        else
            ActivateTooltip(false);
    }
}
