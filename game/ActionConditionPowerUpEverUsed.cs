/*
 * A condition that is true when the chosen power-up's EverUsed flag equals m_everUsed. One
 * component can therefore test either "used before" or "never used".
 */
using LazyUtils;
using MetaModel;
using Sirenix.OdinInspector;
using UnityEngine;

public class ActionConditionPowerUpEverUsed : ActionCondition {
    [BoxGroup("Condition")] [SerializeField]
    private LazyMetaObject m_lazyMetaPowerUp;

    [BoxGroup("Condition")] [SerializeField]
    private bool m_everUsed;

    protected override bool IsTrue() {
        return m_everUsed == m_lazyMetaPowerUp.GetMetaObject<MetaPowerUp>().EverUsed;
    }
}
