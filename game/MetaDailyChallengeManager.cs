/*
 * Finds the daily challenge meta object once time, meta data and resource controllers are ready,
 * and initializes it. Activation is tied to its unlock conditions. If all conditions already hold,
 * it activates at once. Otherwise each unmet condition re-runs ActivateChallenge when it turns
 * true. Changes to the cheat time offset re-initialize the object five frames later.
 */
using AM;
using MetaModel;
using System;
using System.Collections;
using System.Linq;
using UniRx;
using UnityEngine;
using AM.MetaSystem;

public class MetaDailyChallengeManager : Singleton<MetaDailyChallengeManager>
{
    public MetaDailyChallenge Object { get; private set; }

    protected override IEnumerator OnInitialize()
    {
        yield return MetaTimeManager.WaitUntilInitialized();
        yield return Meta.WaitUntilInitialized();
        yield return MetaControllers.WaitUntilInitialized();

        Object = Meta.EarlyInstance.FindObjects<MetaDailyChallenge>().FirstOrDefault();

        if (Object == null)
        {
            Debug.LogError("DailyChallenge could not be found.");

            yield break;
        }

        // Refresh timers when the time offset changes, then initialize the meta-object.
        MetaTimeManager.Instance.OnCheatOffsetChanged.DelayFrame(5).Subscribe(_ => RefreshTimers()).AddTo(this);

        Object.Initialize();

        InitializeUnlockCondition();
    }

    private void RefreshTimers()
    {
        Object.Initialize();
    }

    private void InitializeUnlockCondition()
    {
        foreach (var condition in Object.UnlockConditions)
        {
            if (!condition.Initialized)
                condition.Initialize();
        }

        if (Object.EverActivated)
            return;

        // Conditions are initialized before this point, so IsTrue reflects their current state.
        // Challenges that were activated before skip the subscriptions.
        var leftToInitializeConditions = Object.UnlockConditions.Where(c => !c.IsTrue.Value).ToList();

        if (leftToInitializeConditions.Count == 0)
        {
            ActivateChallenge();

            return;
        }

        foreach (var condition in leftToInitializeConditions)
            condition.IsTrue.Where(x => x).Subscribe(_ => ActivateChallenge()).AddTo(this);
    }

    /// <summary>
    /// Activates only when every condition holds, even though the call comes from a single
    /// condition. It passes true whenever the state is anything other than NeverActive.
    /// </summary>
    public void ActivateChallenge()
    {
        if (Object.UnlockConditions.All(c => c.IsTrue.Value))
            Object.Activate(Object.DailyChallengeState != MetaDailyChallenge.State.NeverActive);
    }
}
