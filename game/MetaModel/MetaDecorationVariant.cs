/*
 * A purchasable variant of a decoration that carries its own prefabs for the switching preview,
 * building and built looks, plus the collection it belongs to. As an ICollectable it reports
 * itself collected once it has ever been purchased.
 */
using AM.LazySystem;
using AM.Workbook;
using Sirenix.OdinInspector;
using UnityEngine;

namespace MetaModel
{
	[WorkbookLoad("DecorationVariants")]
	[WorkbookAssetPath("DecorationVariants")]
    public class MetaDecorationVariant : MetaProduct, ICollectable
    {
	    #region Inspector
	    [SerializeField, Required]
		private LazyPrefab m_switchingPrefab;
		[SerializeField, Required]
		private LazyPrefab m_buildingPrefab;
		[SerializeField, Required]
		private LazyPrefab m_builtPrefab;
		[SerializeField]
		private MetaCollection.CollectionType m_collection;
		#endregion Inspector
		
		public LazyPrefab SwitchingPrefab => m_switchingPrefab;
	    public LazyPrefab BuildingPrefab => m_buildingPrefab;
	    public LazyPrefab BuiltPrefab => m_builtPrefab;
		public MetaCollection.CollectionType Collection => m_collection;

		/// <summary>
		/// Buying a variant once is enough to mark it collected.
		/// </summary>
		public bool Collected => EverPurchased;
    }
}
