/*
 * Adds to the container those product contents whose value is a resource with a type selected in
 * the m_resources flags. Contents that are not resources are always dropped.
 */
using UnityEngine;
using Sirenix.OdinInspector;

using Utils;

using System.Linq;
using AM.MetaSystem;

using MetaModel;

public class MetaProductContentFilterView : MetaView<MetaProduct>
{
    [SerializeField, EnumToggleButtons]
    MetaResourceFlags m_resources;
    [SerializeField] MetaContainer m_productContentContainer;

    protected override void OnObjectChanged()
    {
        var product = GetObject();
        if(product == null || m_productContentContainer == null || m_productContentContainer == null)
            return;

        var filteredContents = product.Content.Where(cont =>
                {
                    if(cont.ValueObject is MetaResource res)
                        return this.m_resources.HasFlag(ResourceTypeToFlag(res.Type));
                    return false;
                }).ToList();

        m_productContentContainer.Add(filteredContents);
    }

    /// <summary>
    /// Maps a resource type to the flag of the same name by parsing its ToString. Each
    /// MetaResourceType name must therefore exist in MetaResourceFlags, or Enum.Parse throws
    /// ArgumentException.
    /// </summary>
    public static MetaResourceFlags ResourceTypeToFlag(MetaResourceType type) => (MetaResourceFlags)System.Enum.Parse(typeof(MetaResourceFlags), type.ToString());
}
