/*
 * Condition that is true when a quest meta object is in the configured state, Finished by default.
 * The object is looked up lazily from a serialized reference and cached once found.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using MetaModel;
using LazyUtils;

namespace AM.ActionSystem
{
    public class ActionConditionQuestInState : ActionCondition
    {
        [SerializeField, BoxGroup("Condition")]
        LazyMetaObject m_lazyMetaQuest;
        [SerializeField, BoxGroup("Condition")]
        MetaQuest.QuestState m_questState = MetaQuest.QuestState.Finished;

        MetaQuest _metaQuest;

        MetaQuest metaQuest
        {
            get{
                if(_metaQuest == null)
                {
                    _metaQuest = m_lazyMetaQuest.GetMetaObject<MetaQuest>();
                }
                return _metaQuest;
            }
        }

        protected override bool IsTrue()
        {
            // Only the lookup is cached, and the quest's state is read fresh on every check.
            return metaQuest.State == m_questState;
        }
    }
}
