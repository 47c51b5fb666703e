/*
 * Step that waits until a decoration's selected or highlighted variant reaches a wanted state: any
 * variant, no variant, or one specific variant. The decoration and variant are resolved from lazy
 * meta references on every read, and the checked variant is polled once per frame.
 */
using System.Collections;
using AM.ActionSystem;
using LazyUtils;
using MetaModel;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
	public class ActionStepWaitForDecorationVariant : ActionStep

	{
		private enum VariantCheckType
		{
			Selected,
			Highlighted
		}

		private enum VariantReferenceType
		{
			Any,
			Empty,
			Specific
		}

		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		private VariantCheckType m_checkType = VariantCheckType.Highlighted;
		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		private VariantReferenceType m_referenceType = VariantReferenceType.Specific;
		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		private LazyMetaObject m_lazyDecoration;
		/// <summary>
		/// Shown in the inspector and used only in Specific mode.
		/// </summary>
		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		[ShowIf( "IsSpecificVariant" )]
		private LazyMetaObject m_lazyVariant;

		/// <summary>
		/// Resolved on each access rather than cached.
		/// </summary>
		private MetaDecorationWithVariants Decoration
		{
			get { return m_lazyDecoration.GetMetaObject<MetaDecorationWithVariants>(); }
		}

		private MetaDecorationVariant Variant
		{
			get { return m_lazyVariant.GetMetaObject<MetaDecorationVariant>(); }
		}

		private MetaDecorationVariant CheckedVariant
		{
			get
			{
				return m_checkType == VariantCheckType.Selected ? Decoration.SelectedVariant : Decoration.HighlightedVariant;
			}
		}

		private bool IsSpecificVariant()
		{
			return m_referenceType == VariantReferenceType.Specific;
		}

		protected override IEnumerator OnRun()
		{
			// With no decoration resolved, the step ends immediately instead of waiting.
			if ( Decoration == null )
			{
				yield break;
			}

			switch( m_referenceType )
			{
				case VariantReferenceType.Any:
				{
					while ( CheckedVariant == null )
					{
						yield return null;
					}
					yield break;
				}
				case VariantReferenceType.Empty:
				{
					while ( CheckedVariant != null )
					{
						yield return null;
					}
					yield break;
				}
				case VariantReferenceType.Specific:
				{
					// Compared by reference; if the variant reference resolves to null, this waits
					// for the checked variant to become empty, just like Empty mode.
					while ( CheckedVariant != Variant )
					{
						yield return null;
					}
					yield break;
				}
			}
		}
	}
}
