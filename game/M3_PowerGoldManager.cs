/*
 * Tracks power gold earned from special orbs during a level and hands it to the piggy bank
 * controller. Start waits for the meta manager and event system, then clears any earlier
 * collection and subscribes to special-orb collections and end-of-game events. Selected boosters
 * count as collected up front. ApplyCollectedPowerGold runs at most once and freezes further
 * collection. OnDestroy discards the collection if the level was not won.
 */
using System.Collections;
using System.Linq;
using AM;
using AM.MetaSystem;
using MetaModel;
using UnityEngine;
using UniRx;

public class M3_PowerGoldManager : MonoBehaviour
{
    bool m_won;
    
    bool m_freezeValue;
    
    IEnumerator Start()
    {
        yield return MetaManager.WaitUntilInitialized();
        while (!M3_EventSystem.Initialized)
        { yield return null; }
        if (PiggyBankController.Initialized)
        { PiggyBankController.Instance.ResetCollectedPowerGold(); }
        M3_EventSystem.Instance.OnCollectPowerGold().Subscribe(CollectPowerGold).AddTo(this);
        M3_EventSystem.OnGameFinished += HandleGameFinish;
        M3_EventSystem.OnFinalCrushEnd += HandleFinalCrush;
        M3_EventSystem.OnCheatEndGame += HandleCheatEndGame;
        M3_EventSystem.OnFinalCascadeSkip += HandleFinalCrush;
        // Boosters selected before the level count as power gold at once.
        foreach (var powerUp in Singleton<MetaManager>.Instance.FindObjects<MetaPowerUp>().Where(p => p.Selected))
        { InvokePowerGoldCollect(powerUp); }
    }

    void InvokePowerGoldCollect(MetaPowerUp powerUp)
    {
        if (!M3_EventSystem.Initialized) return;
        // A chameleon booster counts as one ColorBomb. A bomb-and-line booster counts as one Bomb
        // plus one Line_Vertical.
        if (powerUp is MetaCameleonBooster) CollectPowerGold(M3_SpecialOrbType.ColorBomb);
        if (powerUp is MetaBombAndLineBooster)
        {
            CollectPowerGold(M3_SpecialOrbType.Bomb);
            CollectPowerGold(M3_SpecialOrbType.Line_Vertical);
        }
    }

    void CollectPowerGold(M3_SpecialOrb orb) => CollectPowerGold(orb.Type);
    void CollectPowerGold(M3_SpecialOrbType orbType)
    {
        // After applying, m_freezeValue blocks further collection, such as orbs exploding in the
        // final cascade.
        if (PiggyBankController.Initialized && !m_freezeValue)
            PiggyBankController.Instance.Collect(orbType);
    }

    void HandleGameFinish(bool win, bool finalCascade)
    {
        m_won = win;
        // A win with a final cascade waits for final crush end or skip before applying.
        if (win && !finalCascade)
        { ApplyCollectedPowerGold(); }
    }

    void HandleCheatEndGame(bool win)
    {
        m_won = win;
        if (win)
        { ApplyCollectedPowerGold(); }
    }

    void HandleFinalCrush()
    {
        ApplyCollectedPowerGold();
    }

    void ApplyCollectedPowerGold()
    {
        // Applying happens once even if several end events fire.
        if (m_freezeValue)
        { return; }
        m_freezeValue = true;
        if (PiggyBankController.Initialized)
        { PiggyBankController.Instance.ApplyCollectedPowerGold(); }

        if (!M3_EventSystem.Initialized) { return; }
        M3_EventSystem.OnFinalCrushEnd -= HandleFinalCrush;
        M3_EventSystem.OnCheatEndGame -= HandleCheatEndGame;
        M3_EventSystem.OnGameFinished -= HandleGameFinish;
    }

    void OnDestroy()
    {
        // Without a recorded win, the collected gold is discarded.
        if (!m_won && PiggyBankController.Initialized)
        { PiggyBankController.Instance.ResetCollectedPowerGold(); }
        if (M3_EventSystem.Initialized)
        {
            M3_EventSystem.OnGameFinished -= HandleGameFinish;
            M3_EventSystem.OnFinalCrushEnd -= HandleFinalCrush;
            M3_EventSystem.OnCheatEndGame -= HandleCheatEndGame;
            M3_EventSystem.OnFinalCascadeSkip -= HandleFinalCrush;
        }
    }
}
