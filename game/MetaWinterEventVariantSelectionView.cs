/*
 * Works like its base entry, but accepts only Winter collection variants.
 */
using AM.MetaSystem;
using MetaModel;

public class MetaWinterEventVariantSelectionView : MetaVariantSelectionView
{
    public override bool AcceptsObject(MetaObject value)
    {
        return value is MetaDecorationVariant variant && variant.Collection == MetaCollection.CollectionType.Winter;
    }
}
