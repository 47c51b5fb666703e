/*
 * Builds a MetaLink for one object holding a single property value.
 */
using AM.MetaSystem;

public static class MetaLinkHelpers
{
	public static MetaLink CreateSingleMetaLink<T>(MetaObject obj, MetaProperty<T> property, T field)
	{
		MetaLink link = new MetaLink(obj);
		link.Add(property, field);
		return link;
	}
}
