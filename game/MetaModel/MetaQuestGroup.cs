/*
 * Tracks a set of quests as a group, deriving a group state and a progress fraction from their
 * states. It listens for any change on each quest, and every change recomputes the state and
 * raises progress. Finish marks the group Finished and buys the prize once through
 * ProductsController. On load, a group whose quests are all Finished goes straight to Finished
 * instead of AllQuestsFinished.
 */
using System.Linq;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.Workbook;
using Sirenix.OdinInspector;
using UnityEngine;

namespace MetaModel
{
	[WorkbookLoad("QuestGroups"), WorkbookAssetPath("QuestGroups")]
	public class MetaQuestGroup : MetaObject
	{
		public enum QuestGroupState
		{
			NotStarted,
			QuestsActive,
			AllQuestsFinished,
			Finished
		}

		private QuestGroupState m_state;
		
		[SerializeField]
		private LocaleString m_description;

		[SerializeField]
		private MetaQuest[] m_questList;

		[SerializeField]
		[Required]
		private MetaProduct m_prize;

		private float m_progress;

		public LocaleString Description =>
			m_description;

		public MetaQuest[] QuestsList =>
			m_questList;

		public MetaProduct Prize =>
			m_prize;

		public QuestGroupState State
		{
			get => m_state;
			private set => PropertySetter(ref m_state, value, MetaProperties.QuestGroupState);
		}

		public float Progress
		{
			get => m_progress;
			private set => PropertySetter(ref m_progress, value, MetaProperties.QuestProgress);
		}
		// it is better to use this than state, as it may change with different reward control etc
		public bool IsActive =>
			m_state != QuestGroupState.NotStarted && m_state != QuestGroupState.Finished;

		private int FinishedQuestsCount => m_questList.Count(q => q.IsFinished);

		private void MetaStart()
		{
			// Reset before the first UpdateProgress so the maximum starts from zero.
			m_progress = 0f;
			
			RegisterToQuestStateChanges();
			UpdateState(QuestGroupState.Finished);
		}

		public void QuestStateChanged()
		{
			UpdateState(QuestGroupState.AllQuestsFinished);
		}

		/// <summary>
		/// All quests Finished gives finalState, all NotStarted gives NotStarted, and any mix gives
		/// QuestsActive. An empty list counts as all Finished.
		/// </summary>
		private void UpdateState(QuestGroupState finalState)
		{
			if (FinishedQuestsCount == m_questList.Length)
			{
				m_state = finalState;
			}
			else if (m_questList.All(q => q.State == MetaQuest.QuestState.NotStarted))
			{
				m_state = QuestGroupState.NotStarted;
			}
			else
			{
				m_state = QuestGroupState.QuestsActive;
			}

			UpdateProgress();
		}

		private void UpdateProgress()
		{
			// Progress only rises: with 2 of 4 quests finished it becomes the larger of the old
			// value and 0.5.
			Progress = Mathf.Max(Progress, FinishedQuestsCount / (float)m_questList.Length);
		}

		public void Finish()
		{
			State = QuestGroupState.Finished;

			if (m_prize != null && ProductsController.Initialized)
			{
				ProductsController.Instance.Purchase(m_prize, 1);
			}
		}

		private void RegisterToQuestStateChanges()
		{
			for (int i = 0; i < QuestsList.Length; ++i)
			{
				MetaDispatcher.AddObjectDependency(QuestsList[i], QuestStateChanged);
			}
		}

		private void OnDestroy()
		{
			for (int i = 0; i < QuestsList.Length; ++i)
			{
				MetaDispatcher.RemObjectDependency(QuestsList[i], QuestStateChanged);
			}
		}
	}
}
