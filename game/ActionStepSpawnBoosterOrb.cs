/*
 * An action step that places a tutorial booster on the match-3 board. It resolves the configured
 * power-up and, by its runtime type, asks the board's special mode to create either a chameleon
 * power-up or a bomb-and-line pair at cells set in the inspector, after m_delay. With
 * m_onlyAtBoosterTutorialLevel set, it does nothing unless the current level is flagged as a
 * booster tutorial level and its Tries value is 1. The ShowIf and ValidateInput helpers show only
 * the position fields that fit the chosen booster type.
 */
using System.Collections;
using AM.ActionSystem;
using JetBrains.Annotations;
using LazyUtils;
using MetaModel;
using Sirenix.OdinInspector;
using UnityEngine;

public class ActionStepSpawnBoosterOrb : ActionStep {
    [SerializeField] private bool m_onlyAtBoosterTutorialLevel = true;
    [SerializeField] [ValidateInput(nameof(IsTypeValid))] private LazyMetaObject m_powerUpLazy;
    [SerializeField] [ShowIf(nameof(IsChameleon))] private Vector2Int m_chameleonPosition = Vector2Int.zero;
    [SerializeField] [ShowIf(nameof(IsBombAndLine))] private Vector2Int m_bombPosition = Vector2Int.zero;
    [SerializeField] [ShowIf(nameof(IsBombAndLine))] private Vector2Int m_linePosition = Vector2Int.zero;
    [SerializeField] [ShowIf(nameof(IsBombAndLine))] private bool m_horizontalLine;
    [SerializeField] private float m_delay;

    protected override IEnumerator OnRun() {
        var level = MetaMatch3Level.CurrentLevel;
        if (m_onlyAtBoosterTutorialLevel && !level.m_levelData.m_isBoosterTutorialLevel) {
            yield break;
        }

        // Only a Tries value of exactly 1 passes, so with the flag on, any later count skips the
        // spawn.
        if (m_onlyAtBoosterTutorialLevel && level.Tries != 1) {
            yield break;
        }

        var powerUp = m_powerUpLazy.GetMetaObject<MetaPowerUp>();
        // Power-ups of any other type, or a null lookup, match no case, and nothing is spawned.
        switch (powerUp) {
            case MetaCameleonBooster _:
                M3_Board.Instance.SpecialMode.CreateCameleonPowerUp(m_chameleonPosition, m_delay);
                break;
            case MetaBombAndLineBooster _:
                M3_Board.Instance.SpecialMode.CreateBombAndLinePowerUp(m_bombPosition, m_linePosition,
                    m_horizontalLine ? M3_SpecialOrbType.Line_Horizontal : M3_SpecialOrbType.Line_Vertical, m_delay);
                break;
        }

        yield break;
    }

    [UsedImplicitly]
    private bool IsTypeValid(LazyMetaObject powerUp) {
        return powerUp != null && (IsChameleon() || IsBombAndLine());
    }

    private bool IsChameleon() {
        var powerUp = m_powerUpLazy.GetMetaObject<MetaPowerUp>();
        return powerUp != null && powerUp is MetaCameleonBooster;
    }

    private bool IsBombAndLine() {
        var powerUp = m_powerUpLazy.GetMetaObject<MetaPowerUp>();
        return powerUp != null && powerUp is MetaBombAndLineBooster;
    }
}
