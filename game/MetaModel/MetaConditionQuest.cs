/*
 * IsTrue latches on once the assigned quest is finished or done. With no quest the condition warns
 * and stays false. A quest already complete at initialization sets true at once. Otherwise it
 * depends on the quest's state property, and the first change that finds the quest complete sets
 * true and removes that dependency.
 */
using AM.MetaSystem;
using UniRx;
using UnityEngine;

namespace MetaModel
{
    public class MetaConditionQuest : MetaCondition
    {
        [SerializeField] private MetaQuest m_quest = default;

        public bool IsQuestFinished => m_quest != null && (m_quest.IsFinished || m_quest.IsDone);

        protected override void OnInitialize()
        {
            if (m_quest == null)
            {
                Debug.LogWarning("No quest assigned, condition " + name + " will always be false.", this);
                IsTrue.Value = false;
                return;
            }

            if (IsQuestFinished)
            {
                if (IsTrue == null)
                {
                    IsTrue = new ReactiveProperty<bool>();
                }

                IsTrue.Value = true;
                return;
            }

            MetaDispatcher.AddObjectPropertyDependency(m_quest, MetaProperties.QuestState, OnQuestStateChanged);
        }

        private void OnQuestStateChanged()
        {
            if (IsTrue == null)
            {
                IsTrue = new ReactiveProperty<bool>();
            }

            if (IsQuestFinished)
            {
                IsTrue.Value = true;
                MetaDispatcher.RemObjectPropertyDependency(m_quest, MetaProperties.QuestState, OnQuestStateChanged);
            }
        }
    }
}
