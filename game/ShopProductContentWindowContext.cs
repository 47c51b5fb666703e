/*
 * Holds product contents and an optional multiplier array, which is null when omitted, as
 * read-only window context.
 */
using MetaModel;

public class ShopProductContentWindowContext
{
    public readonly MetaProductContent[] ProductContent;
    public readonly int[] Multipliers;

    public ShopProductContentWindowContext(MetaProductContent[] pc, int[] rm = null)
    {
        ProductContent = pc;
        Multipliers = rm;
    }
}
