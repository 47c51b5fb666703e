/*
 * Action that resolves a configured decoration meta object when it runs.
 */
using MetaModel;
using UnityEngine;

public class WorldActionBuildDecoration : WorldActionBase
{
    [SerializeField] private LazyMetaObject m_lazyDecoration;
    protected override void ExecuteAction()
    {
        MetaDecoration decoration = LazyUtils.LazyUtils.GetMetaObject<MetaDecoration>(m_lazyDecoration);

        if (decoration != null)
        {
        }
    }
}
