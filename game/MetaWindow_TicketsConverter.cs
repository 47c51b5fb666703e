/*
 * A window that shows a product's content in a container and a ticket count in a text field. Both
 * values come from a TicketsConverterContext passed as the window context, and they are filled in
 * before the window opens.
 */
using System.Collections;
using AM;
using AM.BundleSystem;
using AM.MetaSystem;
using MetaModel;
using TMPro;
using UnityEngine;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/MetaWindow_TicketsConverter.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Events/MetaWindow_TicketsConverter.unity")]
public class MetaWindow_TicketsConverter : LandaBexWindow
{
    #region General window settings

    [SerializeField] private MetaContainer m_container;
    [SerializeField] private TextMeshProUGUI m_ticketsCount;

    #endregion

    #region Public decalarations

    public override IEnumerator WindowBeforeOpen()
    {
        // The context is unboxed to the struct, so it must be a TicketsConverterContext.
        var ctx = (TicketsConverterContext) context;
        
        if (m_container != null)
        {
            // The product content is added only when a container is assigned, but the ticket count
            // text is set either way.
            m_container.Add(ctx.Product.Content);
        }

        Utils.Helpers.SetText(m_ticketsCount, ctx.TicketsCount.ToString());
        
        yield break;
    }

    /// <summary>
    /// Carries the product to display and the number of tickets shown next to it.
    /// </summary>
    public struct TicketsConverterContext
    {
        public MetaProduct Product { get; set; }
        public int TicketsCount { get; set; }
    }

    #endregion
}
