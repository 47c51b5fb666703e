/*
 * Condition comparing a power-up meta object's Selected flag with the configured value, which is
 * true by default. The power-up is looked up again on every check.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using MetaModel;
using LazyUtils;

namespace AM.ActionSystem
{
	public class ActionConditionPowerUpSelected : ActionCondition
    {
        [SerializeField, BoxGroup("Condition")]
        LazyMetaObject m_lazyMetaPowerUp;
        [SerializeField, BoxGroup("Condition")]
        bool m_selected = true;
        protected override bool IsTrue()
        {
            return m_selected == m_lazyMetaPowerUp.GetMetaObject<MetaPowerUp>().Selected;
        }
    }
}
