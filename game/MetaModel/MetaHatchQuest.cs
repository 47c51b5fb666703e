/*
 * Runs a quest in which an egg is hatched into an NPC dragon. Work starts building the
 * decorations, sets Working and opens the hatch-egg window with this quest. HatchDragon then sets
 * Done and applies the save-state effects, which here also unlock the dragon. GetEggPrefab picks
 * the egg look from the State.
 */
using AM.LazySystem;
using AM.MetaSystem;
using AM.WindowSystem;
using AM.Workbook;
using Sirenix.OdinInspector;
using UnityEngine;

namespace MetaModel
{
	/// <summary>
	/// Quest which invovles hatching egg.
	/// </summary>
	[WorkbookLoad("Quests"), WorkbookAssetPath("Quests")]
	public class MetaHatchQuest : MetaQuest
	{
		[SerializeField]
		[Required]
		protected MetaNPCDragon m_hatchDragon;

		[SerializeField]
		protected LazyPrefab m_eggDefaultPrefab;

		[SerializeField]
		protected LazyPrefab m_eggReadyPrefab;

		public MetaNPCDragon HatchedDragon =>
			m_hatchDragon;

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

			if (State >= QuestState.Done && !m_stabilized)
			{
				StabilizeSaveState();
			}
		}

		public override void Work()
		{
			foreach (var decoration in m_decorations)
			{
				decoration.StartBuilding();
			}
			
			State = QuestState.Working;
			WindowManager.Instance.OpenWindow<MetaWindow_HatchEgg>(this);
		}

		public void HatchDragon()
		{
			State = QuestState.Done;
			StabilizeSaveState();
		}

		/// <summary>
		/// Sets both LockedSaved and Locked to false on the hatched dragon, after the base effects.
		/// </summary>
		protected override void StabilizeSaveState()
		{
			base.StabilizeSaveState();
			HatchedDragon.LockedSaved = false;
			HatchedDragon.Locked = false;
		}

		/// <summary>
		/// NotStarted or Pending give the default egg, Working gives the ready egg, and Done or
		/// Finished give null.
		/// </summary>
		public LazyPrefab GetEggPrefab()
		{
			if (!WasStarted)
			{
				return m_eggDefaultPrefab;
			}

			if (IsWorking)
			{
				return m_eggReadyPrefab;
			}

			return null;
		}

		protected override void CheatFinish()
		{
			HatchedDragon.Locked = false;
			base.CheatFinish();
		}
	}
}
