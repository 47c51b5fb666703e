/*
 * Condition that holds only while a daily-challenge meta object, looked up from a serialized lazy
 * reference and cached, exists and reports itself active.
 */
using UnityEngine;
using MetaModel;
using LazyUtils;

namespace AM.ActionSystem
{
    public class ActionConditionDailyChallengeActive :ActionCondition
    {

        [SerializeField] LazyMetaObject m_lazyMetaDailyChallenge;
        MetaDailyChallenge m_metaObject;
        MetaDailyChallenge metaObject
        {
            get{
                // A null lookup is not cached, so later checks repeat the lookup until it
                // succeeds.
                if(m_metaObject == null)
                    m_metaObject = m_lazyMetaDailyChallenge.GetMetaObject<MetaDailyChallenge>();
                return m_metaObject;
            }
        }

        protected override bool IsTrue () {

            MetaDailyChallenge meta = metaObject;
            return meta != null && meta.Active;
        }
    }


}
