/*
 * Trigger that runs its action when the configured daily challenge's state equals the trigger
 * state, FirstActivation by default. Start validates the reference, can test the current state
 * once, and registers a dependency on the challenge's state property with the meta dispatcher.
 * OnDestroy removes that dependency.
 */
using System;
using AM.MetaSystem;
using LazyUtils;
using UnityEngine;

public class OnMetaDailyChallengeStateChangedTrigger : WorldTrigger
{
    [SerializeField] private MetaModel.MetaDailyChallenge.State m_triggerState = MetaModel.MetaDailyChallenge.State.FirstActivation;
    [SerializeField] private LazyMetaObject m_lazyMetaDailyChallenge;
    /// <summary>
    /// When true, a challenge that is already in the trigger state fires the action in Start, not
    /// only on a later change.
    /// </summary>
    [SerializeField] private bool checkForMatchingStateOnStart = true;

    private MetaModel.MetaDailyChallenge m_dailyChallenge;

    private MetaModel.MetaDailyChallenge DailyChallenge
    {
        get
        {
            if (m_dailyChallenge == null)
            {
                // The lookup result is cached only when it is non-null; a null result is looked up
                // again on the next access.
                m_dailyChallenge = LazyUtils.LazyUtils.GetMetaObject<MetaModel.MetaDailyChallenge>(m_lazyMetaDailyChallenge);
            }

            return m_dailyChallenge;
        }
    }

    protected void Start()
    {
        // An unset reference is a setup error and throws, naming the object's full transform path.
        if (null == m_lazyMetaDailyChallenge)
        {
            throw new NullReferenceException("OnMetaDailyChallengeStateChangedTrigger: daily challenge not set, " +
                                             TDHelpers.FullPath(transform));
        }
        
        // If the challenge does not resolve, nothing is registered and the trigger stays inert.
        if (DailyChallenge != null)
        {
            if (checkForMatchingStateOnStart)
            {
                OnSelectedDailyChallengeStateChanged();
            }

            MetaDispatcher.AddObjectPropertyDependency(DailyChallenge, MetaProperties.DailyChallengeState, OnSelectedDailyChallengeStateChanged);
        }
    }

    private void OnSelectedDailyChallengeStateChanged()
    {
        // The action fires on each notification that arrives while the state matches.
        if (DailyChallenge.DailyChallengeState != m_triggerState)
        {
            return;
        }
        InvokeAction();
    }

    private void OnDestroy()
    {
        // The backing field is tested instead of the property, so teardown never starts a new
        // lookup.
        if (m_dailyChallenge != null)
        {
            MetaDispatcher.RemObjectPropertyDependency(DailyChallenge, MetaProperties.DailyChallengeState, OnSelectedDailyChallengeStateChanged);
        }
    }
}
