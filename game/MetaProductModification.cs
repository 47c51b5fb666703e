/*
 * Pairs a set of products with bonus product contents, a prefab and a modifier object. The
 * modifier is stored as a plain MetaObject and cast to IProductsModifier on awake. The inspector
 * check requires it to be non-null and to implement that interface.
 */
using AM;
using AM.LazySystem;
using AM.MetaSystem;
using AM.Workbook;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;

[WorkbookLoad("ProductModification")]
[WorkbookAssetPath("ProductModification")]
public class MetaProductModification : MetaObject
{
	[SerializeField, ValidateInput("ValidateModifier")]
	private MetaObject m_productsModifier;
	[SerializeField, CollectionNotNull]
	private MetaModel.MetaProduct[] m_products;
	[SerializeField, CollectionNotNull]
	private MetaModel.MetaProductContent[] m_bonusProductContents;
	[SerializeField]
	private LazyPrefab m_lazyPrefab;

	public IProductsModifier ProductsModifier { get; private set; }

	public MetaModel.MetaProduct[] Products => m_products;
	public MetaModel.MetaProductContent[] BonusProductContents => m_bonusProductContents;
	public LazyPrefab LazyPrefab => m_lazyPrefab;

	[UsedImplicitly]
	protected void MetaAwake()
	{
		// If the object does not implement the interface, the as cast leaves ProductsModifier
		// null.
		ProductsModifier = m_productsModifier as IProductsModifier;
		
	}
	[UsedImplicitly]
	private bool ValidateModifier(MetaObject obj)
	{
		return obj != null && obj is IProductsModifier;
	}
}
