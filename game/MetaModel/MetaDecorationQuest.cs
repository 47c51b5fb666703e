/*
 * Completes a quest by a variant choice on one selectable decoration, then builds the quest's
 * other decorations. Work registers for the choice. The choice sets Done and swaps to a listener
 * on the selectable decoration's build state. Once that state reports Built, the save-state
 * effects run and the other decorations start building. MetaStart and OnDestroy use the saved
 * State to re-register or remove the listener for that stage.
 */
using AM.MetaSystem;
using AM.Workbook;
using Sirenix.OdinInspector;
using UnityEngine;

namespace MetaModel
{
	/// <summary>
	/// For quests that create decorations.
	/// </summary>
	[WorkbookLoad("Quests"), WorkbookAssetPath("Quests")]
	public class MetaDecorationQuest : MetaQuest
	{
		[SerializeField]
		[Required]
		private MetaDecorationWithVariants m_selectableDecoration;

		public MetaDecorationWithVariants SelectableDecoration =>
			m_selectableDecoration;

		/// <summary>
		/// Restores the quest from its saved State on load. The checks are sequential ifs, so an
		/// Activate here only reaches Pending and none of the later branches fire.
		/// </summary>
		protected override void MetaStart()
		{
			if (State == QuestState.NotStarted)
			{
				if (UnlockingQuestsAreFinished())
				{
					Activate();
				}
				else
				{
					RegisterUnlockingQuestStateChange();
				}
			}
			
			if (State == QuestState.Working)
			{
				RegisterVariantSelection();
			}

			// A quest loaded as Done gets no build-state listener; instead the selectable
			// decoration and the other decorations are completed immediately.
			if (State == QuestState.Done)
			{
				m_selectableDecoration.FinishBuilding();

				foreach (var decoration in m_decorations)
				{
					decoration.FinishBuilding();
				}
			}

			if (State >= QuestState.Done && !m_stabilized)
			{
				StabilizeSaveState();
			}
		}

		/// <summary>
		/// Replaces the base Work entirely, so the base decoration tracking and its
		/// StabilizeSaveState call do not run here. Done comes only from the variant choice.
		/// </summary>
		public override void Work()
		{
			m_selectableDecoration.StartVariantSelection(false);
			RegisterVariantSelection();
		}

		protected override void CheatFinish()
		{
			m_selectableDecoration.CheatBuild();

			base.CheatFinish();
		}

		private void RegisterVariantSelection()
		{
			MetaDispatcher.AddObjectPropertyDependency(SelectableDecoration, MetaProperties.SelectedVariant,
			                                           HandleVariantSelection);
		}

		/// <summary>
		/// Done is set before the selectable decoration is built, so OnDestroy in the Done state
		/// removes the build-state listener rather than the variant one.
		/// </summary>
		private void HandleVariantSelection()
		{
			State = QuestState.Done;

			MetaDispatcher.RemObjectPropertyDependency(SelectableDecoration, MetaProperties.SelectedVariant,
			                                           HandleVariantSelection);
			MetaDispatcher.AddObjectPropertyDependency(SelectableDecoration, MetaProperties.DecorationState,
			                                           HandleMainDecorationReady);
		}

		/// <summary>
		/// The listener stays registered until the decoration reports Built. State changes
		/// before that are ignored.
		/// </summary>
		private void HandleMainDecorationReady()
		{
			if (SelectableDecoration.DecorationState != MetaDecoration.State.Built)
			{
				return;
			}

			MetaDispatcher.RemObjectPropertyDependency(SelectableDecoration, MetaProperties.DecorationState,
			                                           HandleMainDecorationReady);

			StabilizeSaveState();

			foreach (var decoration in m_decorations)
			{
				decoration.StartBuilding();
			}
		}

		private void OnDestroy()
		{
			if (State == QuestState.Working)
			{
				MetaDispatcher.RemObjectPropertyDependency(SelectableDecoration, MetaProperties.SelectedVariant,
				                                           HandleVariantSelection);
			}
			else if (State == QuestState.Done)
			{
				MetaDispatcher.RemObjectPropertyDependency(SelectableDecoration, MetaProperties.DecorationState,
				                                           HandleMainDecorationReady);
			}
			else if (State == QuestState.NotStarted)
			{
				foreach (var parentQuest in UnlockingQuests)
				{
					MetaDispatcher.RemObjectPropertyDependency(parentQuest, MetaProperties.QuestState, 
					                                           HandleUnlockingQuestStateChange);
				}
			}
		}
	}
}
