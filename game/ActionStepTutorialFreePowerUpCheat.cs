/*
 * An action step that marks the configured tool as free by setting IsFree on its MetaTool. If the
 * reference does not resolve to a tool, the step ends without changes. The inspector validator
 * accepts only tool references.
 */
using System.Collections;
using AM.ActionSystem;
using JetBrains.Annotations;
using LazyUtils;
using MetaModel;
using Sirenix.OdinInspector;
using UnityEngine;

public class ActionStepTutorialFreePowerUpCheat : ActionStep {
    [SerializeField] [ValidateInput(nameof(IsTool))]
    private LazyMetaObject m_toolLazy;

    protected override IEnumerator OnRun() {
        var tool = m_toolLazy.GetMetaObject<MetaTool>();

        if (tool == null) {
            yield break;
        }

        tool.IsFree = true;
    }

    [UsedImplicitly]
    private bool IsTool(LazyMetaObject tool) {
        return tool != null && tool.GetMetaObject<MetaTool>() != null;
    }
}
