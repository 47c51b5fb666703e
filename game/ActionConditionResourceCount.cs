/*
 * A condition that compares the current count of a configured resource with a fixed number, using
 * the chosen operator. For example, a Count of 3 with GreaterOrEqual and m_count 5 gives false.
 */
using JetBrains.Annotations;
using LazyUtils;
using MetaModel;
using Sirenix.OdinInspector;
using UnityEngine;

public class ActionConditionResourceCount : ActionCondition {
    [SerializeField] [ValidateInput(nameof(IsResource))]
    private LazyMetaObject m_resourceLazy;

    [SerializeField] private Operators m_operator;
    [SerializeField] private int m_count;

    protected override bool IsTrue() {
        var metaResource = m_resourceLazy.GetMetaObject<MetaResource>();
        // A reference that does not resolve to a MetaResource makes the condition false instead of
        // throwing.
        if (metaResource == null) {
            return false;
        }

        switch (m_operator) {
            case Operators.Less:
                return metaResource.Count < m_count;
            case Operators.LessOrEqual:
                return metaResource.Count <= m_count;
            case Operators.Equal:
                return metaResource.Count == m_count;
            case Operators.Greater:
                return metaResource.Count > m_count;
            case Operators.GreaterOrEqual:
                return metaResource.Count >= m_count;
            // Any other operator value makes the condition false.
            default:
                return false;
        }
    }

    /// <summary>
    /// Inspector check that accepts only a reference that resolves to a MetaResource.
    /// </summary>
    [UsedImplicitly]
    private bool IsResource(LazyMetaObject obj) {
        return obj != null && obj.GetMetaObject<MetaResource>() != null;
    }
}
