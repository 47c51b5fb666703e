/*
 * A decoration whose building and built looks come from one selected variant out of a list.
 * StartVariantSelection opens the selection window, deferring it while another window is closing,
 * and enters SwitchingPreview. HighlightVariant previews a candidate, SelectVariant commits it and
 * starts building, and CancelVariantSelection falls back to the committed variant or to Default.
 * The selected variant is tagged for the meta system, the highlighted one is kept only at runtime,
 * and MetaStart turns a leftover preview state back into Built or Default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AM.LazySystem;
using AM.MetaSystem;
using AM.WindowSystem;
using AM.Workbook;
using UnityEngine;

namespace MetaModel
{
    [WorkbookLoad("DecorationsWithVariants")]
	[WorkbookAssetPath("DecorationsWithVariants")]
    public class MetaDecorationWithVariants : MetaDecoration
    {
		#region Inspector Variables
		[SerializeField, CollectionNotNull]
		private List<MetaDecorationVariant> m_variants;
		#endregion Inspector Variables

		#region Runtime Variables
		/// <summary>
		/// Tagged for the meta system, unlike m_highlighted, which only holds the current preview
		/// choice.
		/// </summary>
		[MetaData]
		private MetaDecorationVariant m_selected;

		private MetaDecorationVariant m_highlighted; 
		#endregion Runtime Variables
		
		#region Properties
		public MetaDecorationVariant SelectedVariant
		{
			get => m_selected;
			private set => PropertySetter(ref m_selected, value);
		}
		public MetaDecorationVariant HighlightedVariant
		{
			get => m_highlighted;
			private set => PropertySetter(ref m_highlighted, value);
		}

		public List<MetaDecorationVariant> Variants => m_variants;
		
		public bool AnyVariantBought => Variants.Any(x => x.EverPurchased);
		#endregion Properties
		
		/// <summary>
		/// SwitchingPreview is only a preview, so on start it becomes Built when a variant has been
		/// selected and Default otherwise. Other states are left as they are.
		/// </summary>
		protected virtual void MetaStart()
		{
			if (DecorationState == State.SwitchingPreview)
			{
				if(SelectedVariant != null)
					DecorationState = State.Built;
				else
					DecorationState = State.Default;
			}
		}

		public override LazyPrefab GetPrefabForCurrentState()
		{
			if (UnlockDefaultAfterQuest != null && !UnlockDefaultAfterQuest.WasStarted) return null;
			
			if (DestroyAfterQuest != null && DestroyAfterQuest.WasStarted) return null;

			// In Built or Building, a missing selection is first filled by
			// TrySetDefaultSelectedVariant; if none can be chosen, an error is logged and control
			// falls through to the later checks, ending at DefaultPrefab.
			if (DecorationState == State.Built)
			{
				TrySetDefaultSelectedVariant();
				if (SelectedVariant != null) return SelectedVariant.BuiltPrefab;
				else Debug.LogError("DecorationWithVariant: state is built, but no variant is selected ");
			}
			
			if (DecorationState == State.Building)
			{
				TrySetDefaultSelectedVariant();
				if (SelectedVariant != null) return SelectedVariant.BuildingPrefab;
				else Debug.LogError("DecorationWithVariant: state is building, but no variant is selected ");
			}

			// During preview with no highlighted variant, the default prefab is returned instead.
			if (DecorationState == State.SwitchingPreview && HighlightedVariant != null)
				return HighlightedVariant.SwitchingPrefab;
			
			return DefaultPrefab;
		}

		/// <summary>
		/// Returns false at once if a variant is already selected. Otherwise it auto-selects only
		/// when exactly one variant is in the Default collection: with two such variants, or none,
		/// nothing is chosen and it returns false. The chosen variant is also marked EverPurchased,
		/// so it counts as collected.
		/// </summary>
		public bool TrySetDefaultSelectedVariant()
		{
			if (SelectedVariant != null) return false;
			List<MetaDecorationVariant> collection = Variants.Where(v => v.Collection == MetaCollection.CollectionType.Default).ToList();
			if (collection.Count == 1)
			{
				SelectedVariant = collection.First();
				SelectedVariant.EverPurchased = true;
				return true;
			}

			return false;
		}
		
		public override LazyPrefab GetAnyNotNullPrefab()
		{
			if (DefaultPrefab != null) return DefaultPrefab;
			// Find returns null when no variant has a built prefab, so the result can be null.
			var first = Variants.Find(x => x.BuiltPrefab != null);
			return first?.BuiltPrefab;
		}
		
		
		public override IEnumerable<LazyPrefab> GetAllLazyPrefabs()
		{
			// The default prefab is yielded even when unset; null variants are skipped, and each
			// variant contributes only its built prefab.
			yield return m_defaultPrefab;
			if (m_variants == null) yield break;
			foreach (MetaDecorationVariant variant in m_variants)
			{
				if (variant == null) continue;
				yield return variant.BuiltPrefab;
			}
		}

		#region UpgradePanel, MetaMap
		
		/// <summary>
		/// The flag is stored before anything else, so it reaches the window context even when
		/// opening is deferred. If WindowManager is not initialized, the method returns early and
		/// the state stays unchanged. Otherwise SwitchingPreview is set, whether the window opened
		/// now or is waiting on WindowClosing.
		/// </summary>
		public void StartVariantSelection(bool directlyFromMetaMap=false)
		{
			m_changeFromMetamap = directlyFromMetaMap;
			if (!WindowManager.Initialized)
			{
				Debug.LogError($"MetaDecorationWithVariants: need to open variant selection, but window manager is not initialized");
				return;
			}
			else
			{
				// True means no listed window is currently in the Closing state.
				bool allWindowsClosed = WindowManager.Instance.GetWindows(true).All(x => x.state != Window.State.Closing);
				if (allWindowsClosed)
					OpenSelectionWindow();
				else
					WindowManager.Instance.WindowClosing += OpenSelectionWindow;
			}
			DecorationState = State.SwitchingPreview;
		}
		
		/// <summary>
		/// Commits the highlighted variant and moves to Building; the built prefab appears only
		/// after FinishBuilding sets Built.
		/// </summary>
		public void SelectVariant()
		{
			if (HighlightedVariant == null)
			{
				Debug.LogError(name + ": cannot select variant - no variant highlighted");
				return;
			}
			
			SelectedVariant = HighlightedVariant;
			StartBuilding();
		}
		/// <summary>
		/// A null highlight is accepted; preview then shows DefaultPrefab, as
		/// GetPrefabForCurrentState does for SwitchingPreview with nothing highlighted.
		/// </summary>
		public void HighlightVariant(MetaDecorationVariant variant)
		{
			if(variant != null)
				variant.Active = true;
			HighlightedVariant = variant;
			DecorationState = State.SwitchingPreview;
		}
		/// <summary>
		/// Restores the committed look: with a selection, the highlight is reset to it and the
		/// state becomes Built; without one, both go back to nothing and Default.
		/// </summary>
		public void CancelVariantSelection()
		{
			if (SelectedVariant != null)
			{
				HighlightedVariant = SelectedVariant;
				DecorationState = State.Built;
			}
			else
			{
				HighlightedVariant = null;
				DecorationState = State.Default;
			}
		}
		#endregion UpgradePanel, MetaMap
		
		#region Cheats
		/// <summary>
		/// Always takes the first variant; an empty Variants list makes the indexer throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void CheatBuild()
		{
			MetaDecorationVariant variant = Variants[0];
			variant.Active = true;
			variant.EverPurchased = true;
			SelectedVariant = variant;
			DecorationState = State.Built;
		}
		#endregion Cheats
		
		/// <summary>
		/// Each WindowClosing event is checked; the window opens once at most one window remains
		/// listed, and the handler then unsubscribes so it opens only once.
		/// </summary>
		private void OpenSelectionWindow(Window window)
		{
			if(WindowManager.Instance.GetWindows(true).Count() <= 1)
			{
				OpenSelectionWindow();
				WindowManager.Instance.WindowClosing -= OpenSelectionWindow;
			}
		}
		/// <summary>
		/// Written by StartVariantSelection and read when the window opens, so a deferred open uses
		/// the value from the latest call.
		/// </summary>
		bool m_changeFromMetamap;
		private void OpenSelectionWindow()
		{
			WindowManager.Instance?.OpenWindow<MetaWindow_DecorationSelection>(new DecorationSelectionContext(this, m_changeFromMetamap));
		}

		/// <summary>
		/// Removes a pending deferred-open handler so the window manager does not call back into a
		/// destroyed object.
		/// </summary>
		private void OnDestroy()
		{
			if (WindowManager.Initialized)
			{
				WindowManager.Instance.WindowClosing -= OpenSelectionWindow;
			}
		}
    }
}
