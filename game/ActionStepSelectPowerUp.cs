/*
 * Action step that sets a power-up's Selected flag to the configured value, so the same step type
 * can both select and deselect. It ends quietly when the reference does not resolve to a power-up.
 */
using System.Collections;
using JetBrains.Annotations;
using LazyUtils;
using MetaModel;
using Sirenix.OdinInspector;
using UnityEngine;

public class ActionStepSelectPowerUp : AM.ActionSystem.ActionStep
{
    [SerializeField, ValidateInput(nameof(IsPowerUp))]
    private LazyMetaObject m_powerUp;
    [SerializeField] private bool m_selected;

    protected override IEnumerator OnRun()
    {
        MetaPowerUp powerUp = m_powerUp.GetMetaObject<MetaPowerUp>();
        if (powerUp == null)
        {
            yield break;
        }

        // The value is assigned, not toggled, so repeated runs leave the same result.
        powerUp.Selected = m_selected;
    }

    [UsedImplicitly]
    private bool IsPowerUp(LazyMetaObject obj) =>
        obj != null && obj.GetMetaObject<MetaPowerUp>() != null;
}
