/*
 * Adds dragon-specific data to the NPC model: three required prefabs (preview, match-3 and egg),
 * an order in the collection, a description and two flags that gate use in the dragon selector and
 * as a helper. Collection state is the only persisted addition, and it is written through
 * PropertySetter so it takes the same change path as the other meta properties.
 */
using AM.LazySystem;
using AM.LocaleSystem;
using AM.MetaSystem;
using Sirenix.OdinInspector;
using UnityEngine;

namespace MetaModel
{
    public class MetaNPCDragon : MetaNPC
    {
		#region Inspector Variables
		[SerializeField, Required] private LazyPrefab m_previewPrefab;
		[SerializeField, Required] private LazyPrefab m_match3Prefab;
		[SerializeField, Required] private LazyPrefab m_eggPrefab;
		/// <summary>
		/// Exposed as-is, and nothing here sorts by it.
		/// </summary>
		[SerializeField] private int m_orderInCollection;
		#endregion Inspector Variables


		#region Runtime variables
		/// <summary>
		/// Persisted collection progress for this dragon.
		/// </summary>
		[MetaData] private CollectionState m_collectionState;
		#endregion Runtime variables
		
		#region Properties
		public LazyPrefab PreviewPrefab => m_previewPrefab;
		public LazyPrefab Match3Prefab => m_match3Prefab;
		public LazyPrefab EggPrefab => m_eggPrefab;
		public int OrderInCollection => m_orderInCollection;
		#endregion Properties

		[SerializeField] private LocaleString m_description;
		/// <summary>
		/// Unlike the helper flag, this defaults to false, so a dragon stays out of the selector
		/// unless it is marked.
		/// </summary>
		[SerializeField] private bool m_allowedInDragonSelector;
		/// <summary>
		/// Defaults to true, so dragons can act as helpers unless a dragon is marked otherwise.
		/// </summary>
		[SerializeField] private bool m_allowedAsHelperDragon = true;
		public bool AllowedInDragonSelector => m_allowedInDragonSelector;
		public bool AllowedAsHelperDragon => m_allowedAsHelperDragon;

		public CollectionState MyCollectionState
		{
			get => m_collectionState;
			set => PropertySetter(ref m_collectionState, value);
		}
		
		public LocaleString Description => m_description;
	}
}
