/*
 * Condition that is true when a quest group meta object is in the configured state, Finished by
 * default. The object is looked up lazily from a serialized reference and cached once found.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using MetaModel;
using LazyUtils;

namespace AM.ActionSystem
{
    public class ActionConditionQuestGroupInState : ActionCondition
    {
        [SerializeField, BoxGroup("Condition")]
        LazyMetaObject m_lazyMetaQuestGroup;
        [SerializeField, BoxGroup("Condition")]
        MetaQuestGroup.QuestGroupState m_questGroupState = MetaQuestGroup.QuestGroupState.Finished;

        MetaQuestGroup _metaQuestGroup;

        MetaQuestGroup metaQuestGroup
        {
            get{
                if(null == _metaQuestGroup)
                {
                    _metaQuestGroup = m_lazyMetaQuestGroup.GetMetaObject<MetaQuestGroup>();
                }
                return _metaQuestGroup;
            }
        }

        protected override bool IsTrue()
        {
            // An unresolved quest group makes the condition false, and the lookup is retried on
            // the next check.
            if(null == metaQuestGroup)
                return false;
            return metaQuestGroup.State == m_questGroupState;
        }
    }
}
