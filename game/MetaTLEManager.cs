/*
 * A singleton that loads every MetaTLE once time and Meta are ready, initializes each one with its
 * activation conditions, and activates TLEs while fewer than maxActiveTLECount are active.
 * Activation is retried when a false condition turns true, when MetaDispatcher reports a
 * CurrentStatus change on any MetaTLE, and when a HUD view registers. Registered HUD views are
 * kept in a set and bound to active TLEs that lack one. A change of the cheat time offset re-runs
 * each TLE's Initialize five frames later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.Extensions;
using AM.MetaSystem;
using MetaModel;
using Sirenix.Utilities;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class MetaTLEManager : Singleton<MetaTLEManager>
{
    /// <summary>
    /// Null until OnInitialize fills it; ActivateTLEIfPossible, RefreshTimers and the HUD lookups
    /// enumerate it, so they need initialization to have run first.
    /// </summary>
    public static IReadOnlyCollection<MetaTLE> All;

    [SerializeField]
    private int maxActiveTLECount = 1;

    [SerializeField]
    private AM.Utils.TimeSpanSerialized minOffsetBetweenTLE;

    protected override System.Collections.IEnumerator OnInitialize()
    {
        yield return MetaTimeManager.WaitUntilInitialized();
        yield return Meta.WaitUntilInitialized();

        // The five-frame delay lets the new offset settle before timers are rebuilt; AddTo ties
        // the subscription's lifetime to this component.
        MetaTimeManager.Instance.OnCheatOffsetChanged.DelayFrame(5).Subscribe(_ =>
        {
            RefreshTimers();
        }).AddTo(this);

        All = Meta.EarlyInstance.FindObjects<MetaTLE>();
        foreach (var tle in All)
        {
            tle.Initialize();
            InitializeUnlockCondition(tle);
        }

        // Registered after all TLEs are initialized, so status changes raised during their own
        // Initialize do not reach the handler.
        MetaDispatcher.AddTypePropertyDependency(typeof(MetaTLE), MetaProperties.CurrentStatus, HandleTLEStatusChange);

        ActivateTLEIfPossible();
    }

    /// <summary>
    /// Conditions are initialized before IsTrue is read. TLEs that were ever activated stop here.
    /// If every condition is already true, the start cutscene is queued and activation is attempted
    /// at once. Otherwise each false condition gets a subscription that retries activation when it
    /// becomes true.
    /// </summary>
    private void InitializeUnlockCondition(MetaTLE tle)
    {
        foreach (var c in tle.ActivationConditions)
        {
            if (!c.Initialized)
            {
                c.Initialize();
            }
        }

        if (tle.EverActivated)
        {
            return;
        }

        // sat collects the conditions that are currently false.
        var sat = tle.ActivationConditions.Where(c => !c.IsTrue.Value).ToList();
        if (sat.Count == 0)
        {
            tle.QueueStartCutscene = true;
            ActivateTLEIfPossible();
            return;
        }

        foreach (var c in sat)
        {
            // Only true values pass the filter. The subscription stays for the manager's lifetime,
            // so it can fire again if the condition toggles.
            c.IsTrue.Where(x => x).Subscribe(_ =>
            {
                ActivateTLEIfPossible();
            }).AddTo(this);
        }
    }

    readonly HashSet<MetaTLEHudView> m_hudViews = new HashSet<MetaTLEHudView>();
    /// <summary>
    /// Returns false when the view is already registered. A new view is bound to an active TLE
    /// without a view only if it has no object or its object is inactive. An activation attempt
    /// follows in every accepted case.
    /// </summary>
    public bool AddHudView(MetaTLEHudView view)
    {
        if (!m_hudViews.Add(view))
        {
            return false;
        }

        var unboundTLE = GetActiveTLEWithNoHudView();
        if (unboundTLE != null && (view.GetObject() == null || !view.GetObject().Active))
        {
            view.SetObject(unboundTLE);
        }

        ActivateTLEIfPossible();
        return true;
    }

    public bool RemoveHudView(MetaTLEHudView view)
    {
        if (!m_hudViews.Remove(view))
        {
            return false;
        }

        return true;
    }

    private void RefreshTimers()
    {
        foreach (var tle in All)
        {
            tle.Initialize();
        }
    }

    /// <summary>
    /// MetaDispatcher.DependencyObject identifies which TLE changed. A newly active TLE without a
    /// view takes the first free view, and then another activation is tried because a slot may have
    /// opened.
    /// </summary>
    private void HandleTLEStatusChange()
    {
        var tle = MetaDispatcher.DependencyObject as MetaTLE;
        if (tle == null)
        {
            Debug.LogError("MetaTLEManager: tle dependency object is null!");
            return;
        }

        // Add HudView.
        if (tle.Active && !HasHudView(tle))
        {
            var freeView = GetFreeHudView();
            if (freeView != null)
            {
                freeView.SetObject(tle);
            }
        }

        ActivateTLEIfPossible();
    }

    /// <summary>
    /// At most one TLE is activated per call. For example, with a cap of 1 and one TLE active it
    /// returns at once; with none active and three candidates, a shuffled list picks one of them at
    /// random.
    /// </summary>
    private void ActivateTLEIfPossible()
    {
        if (All.Where(x => x.Active).Count() >= maxActiveTLECount)
        {
            return;
        }
        var tles = All.Where(x => x.CanBeActivated()).ToList();
        if (tles.Any())
        {
            tles = tles.RandomShuffle().ToList();
            tles.First().Activate();
        }
    }

    /// <summary>
    /// With no registered views, or no active TLEs, this falls back to the first active TLE or
    /// null.
    /// </summary>
    private MetaTLE GetActiveTLEWithNoHudView()
    {
        var active = All.Where(x => x.Active).ToList();
        if (m_hudViews.Any() && active.Any())
        {
            return active.Where(x => !HasHudView(x)).FirstOrDefault();
        }

        return active.FirstOrDefault();
    }

    /// <summary>
    /// A view counts as free when it is unbound or bound to a TLE that is no longer active.
    /// </summary>
    private MetaTLEHudView GetFreeHudView()
    {
        return m_hudViews?.FirstOrDefault(x => x.GetObject() == null || !x.GetObject().Active);
    }

    private bool HasHudView(MetaTLE tle)
    {
        if (m_hudViews == null)
        {
            return false;
        }

        return m_hudViews.Any(y => y.GetObject() == tle);
    }

}
