/*
 * The shared base for winter event list elements. It holds the selection subject, the scroll rect,
 * the tooltip and the highlight object that each subclass's Init fills in before subscribing its
 * VariantInteraction. ActivateTooltip moves the tooltip under m_tooltipParent while shown and back
 * under the element when hidden. IsVisible checks whether the element's world x lies inside the
 * scroll viewport, shrunk by the interaction offset.
 */
using AM.MetaSystem;
using AM.Utils;
using MetaModel;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public abstract class MetaTLEWinterEventListElementInteractView : MetaView<MetaDecorationVariant>
{
    [SerializeField]
    protected float m_interactionOffset = 70f;

    [Required]
    [SerializeField]
    protected Button m_interactButton;

    [SerializeField] 
    protected GameObject m_tooltip;
    
    [SerializeField]
    protected GameObject m_highlighted; 

    protected Transform m_tooltipParent;
    
    protected Subject<MetaWindow_TLEWinterEvent.SelectionCtx> m_onVariantInteraction;
    
    protected ScrollRect m_scrollRect;

    public abstract void Init(Subject<MetaWindow_TLEWinterEvent.SelectionCtx> onVariantInteraction, ScrollRect scrollRect);
    
    protected abstract void VariantInteraction(MetaWindow_TLEWinterEvent.SelectionCtx ctx);

    protected void ActivateTooltip(bool value)
    {
        if (m_tooltip == null)
            return;

        if (value)
            m_tooltip.transform.SetParent(m_tooltipParent);
        else
            m_tooltip.transform.SetParent(transform);

        Helpers.SetActive(m_tooltip, value);
    }
    
    /// <summary>
    /// This needs m_scrollRect, which is set in Init. For example, a scroll rect at x 500 with an
    /// 800-wide viewport and offset 70 accepts x strictly between 170 and 830.
    /// </summary>
    protected bool IsVisible()
    {
        float screenX = transform.position.x;
        float halfViewportWidth = m_scrollRect.viewport.rect.width/2f; 
        Vector3 scrollRectPosition = m_scrollRect.transform.position;
        
        float viewportLeft = scrollRectPosition.x - halfViewportWidth + m_interactionOffset;
        float viewportRight = scrollRectPosition.x + halfViewportWidth - m_interactionOffset;
        
        bool withinViewport = viewportLeft < screenX
                               && viewportRight > screenX;
        return withinViewport;
    }
}
