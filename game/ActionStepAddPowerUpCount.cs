/*
 * Action step that adds the configured count, 1 by default, to a power-up's Count. It ends quietly
 * when the reference is empty or does not resolve to a power-up.
 */
using System.Collections;
using JetBrains.Annotations;
using LazyUtils;
using MetaModel;
using Sirenix.OdinInspector;
using UnityEngine;

public class ActionStepAddPowerUpCount : AM.ActionSystem.ActionStep
{
    [SerializeField] private int m_count = 1;
    [SerializeField, ValidateInput(nameof(IsPowerUp))]
    private LazyMetaObject m_powerUpLazy;

    protected override IEnumerator OnRun()
    {
        if (m_powerUpLazy == null)
        {
            yield break;
        }

        MetaPowerUp powerUp = m_powerUpLazy.GetMetaObject<MetaPowerUp>();
        if (powerUp == null)
        {
            yield break;
        }

        // The count is added, not assigned: two runs with 1 add 2, and a negative value lowers the
        // count.
        powerUp.Count += m_count;
    }

    [UsedImplicitly]
    private bool IsPowerUp(LazyMetaObject obj) =>
        obj != null && obj.GetMetaObject<MetaPowerUp>() != null;
}
