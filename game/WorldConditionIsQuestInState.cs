/*
 * Condition that resolves a quest and holds while the quest's State equals the configured state,
 * which defaults to Finished.
 */
using LazyUtils;
using MetaModel;
using UnityEngine;

public class WorldConditionIsQuestInState : WorldConditionBase
{
	[SerializeField] private LazyMetaObject m_lazyMetaQuest;
	[SerializeField] private MetaQuest.QuestState m_questState = MetaQuest.QuestState.Finished;

	protected override bool IsTrue()
	{
		MetaQuest quest = LazyUtils.LazyUtils.GetMetaObject<MetaQuest>(m_lazyMetaQuest);
		// The quest is looked up again on every check, so a state change shows up on the next
		// poll.
		return quest.State == m_questState;
	}
}
