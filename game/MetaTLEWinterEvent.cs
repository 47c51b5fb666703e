/*
 * Runs a time-limited winter event on top of MetaTLEWinLevels. Activation starts a duration timer,
 * unlocks the winter collection, starts the start cut scene and subscribes to level results and
 * local day changes. Deactivation reverses these steps, grants the end-of-event prizes, expires
 * the special offer and resets tickets. While the event is active, each won level grants a bonus
 * product chosen by path type and difficulty, and OnStateChange tells IProductsModifier listeners
 * about activation and deactivation. The event can end through the not-complete cut scene, which
 * deactivates when triggered, or through PlayCompleteCutSceneIfPossible, which deactivates only
 * after its cut scene finishes and the queued prize windows clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using DigitalRubyShared;
using JetBrains.Annotations;
using MetaModel;
using Sirenix.OdinInspector;
using UniRx;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Purchasing;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

public class MetaTLEWinterEvent : MetaTLEWinLevels, IProductsModifier
{
    /// <summary>
    /// This type name is resolved by reflection in MetaStart into WindowPopUpType, which is the
    /// window queued on each local day change while the event is active.
    /// </summary>
    [SerializeField, NotEmptyOrWhitespace] private string m_windowPopUpType;
    [SerializeField, Required] private MetaQueueableCutScene m_decorationCutScene;
    [SerializeField, Required] private MetaQueueableCutScene m_endNotCompleteCutScene;

    /// <summary>
    /// Index 0, 1 and 2 hold the Normal, Hard and VeryHard main-path bonuses, and the inspector
    /// check requires exactly three entries.
    /// </summary>
    [SerializeField, ValidateInput("@m_mainPathBonuses.Length == 3")]
    private MetaProduct[] m_mainPathBonuses;

    [SerializeField, Required] private MetaProduct m_dailyChallengeBonus;
    [SerializeField, Required] private MetaProduct m_dragonPathBonus;
    [SerializeField, Required] private MetaProduct m_eventLevelReward;
    [SerializeField, Required] private MetaSpecialOffer m_specialOffer;

    [MetaData] private bool m_isTutorialFinished;

    /// <summary>
    /// When the event times out, the top window is closed if its type is in this list.
    /// </summary>
    private readonly Type[] m_windowsToClose =
    {
        typeof(MetaWindow_Shop), typeof(MetaWindow_TLEWinterEvent), typeof(MetaWindow_WinterEventLevelExplore)
    };

    private List<MetaDecorationWithVariants> m_decorations;
    private List<MetaDecorationVariant> m_variants;
    private IDisposable m_dayChangeDisposable;

    /// <summary>
    /// Created lazily by OnStateChange. Until something reads that property, the null-conditional
    /// OnNext calls send nothing.
    /// </summary>
    private Subject<ProductsModifierState> m_onStateChange;

    public IObservable<ProductsModifierState> OnStateChange =>
        m_onStateChange ?? (m_onStateChange = new Subject<ProductsModifierState>());

    protected override string EventName => "TLEWinter";

    public List<MetaDecorationWithVariants> Decorations => m_decorations;

    public List<MetaDecorationVariant> Variants => m_variants;
    public List<MetaQueueableCutScene> AllCutScenes { get; private set; }

    public bool IsTutorialFinished
    {
        get => m_isTutorialFinished;
        // PropertySetter stores the value and reports the change under
        // MetaProperties.IsTutorialFinished.
        set => PropertySetter(ref m_isTutorialFinished, value, MetaProperties.IsTutorialFinished);
    }

    private Type WindowPopUpType { get; set; }

    [UsedImplicitly]
    protected void MetaStart()
    {
        // Resolved first so that DayChanged, which is subscribed below, can queue this type.
        WindowPopUpType = AM.Reflection.GetType(m_windowPopUpType);
        base.MetaStart();

        // The null check means at most one day-change subscription is made here, and Activate
        // makes the same check.
        if (Active && m_dayChangeDisposable == null)
        {
            m_dayChangeDisposable = Singleton<MetaTimeManager>.EarlyInstance.LocalDayChanged()
                .Subscribe(_ => { DayChanged(); });
        }

        m_decorations = new List<MetaDecorationWithVariants>();
        // Each stage reward is cast to a decoration variant. Rewards of another type become null
        // entries, which keeps the indices aligned with m_stageRewards.
        m_variants = m_stageRewards.Select(r => r as MetaDecorationVariant).ToList();
        var foundDecorations = Singleton<MetaManager>.EarlyInstance.FindObjects<MetaDecorationWithVariants>();
        // m_decorations[i] is the first decoration whose variants include variant i, or null if
        // none does. The preview methods rely on this index pairing.
        for (int i = 0; i < Mathf.Min(m_stageRewards.Length, m_variants.Count); i++)
        {
            m_decorations.Add(
                foundDecorations.FirstOrDefault(deco => deco.Variants.Contains(m_variants[i]))
            );
        }

        if (Active)
        {
            // Restores the offer end date from the saved activation time. For example, a 72-hour
            // duration ends the offer 72 hours after m_lastActivationTime.
            m_specialOffer.EndDate = m_lastActivationTime + (TimeSpan)m_duration;

            AllCutScenes = new List<MetaQueueableCutScene>()
            {
                m_startCutScene, m_decorationCutScene, m_endNotCompleteCutScene, m_endCompleteCutScene
            };

            MetaProduct stagesPrize = m_path.FirstOrDefault()?.Prize;
            // If the last stage is claimed and the path prize is already owned, the event is
            // finished, so it shuts down on load.
            if (m_rewardsClaimed.Last() && stagesPrize != null && stagesPrize.EverPurchased)
            {
                Deactivate();
            }
        }

        Debug.Log($"TLE: {Active}; {CurrentStatus}");

        // Operator precedence reads this as WaitingForActivation || (Active && OnUpToDate). Either
        // case requeues the start cut scene and hooks the level events after a reload.
        if (CurrentStatus == Status.WaitingForActivation || Active && CurrentStatus == Status.OnUpToDate)
        {
            QueueStartCutScene();
            RegisterToLevelEvents();
        }
    }

    /// <summary>
    /// A second call while the event is active does nothing.
    /// </summary>
    public override void Activate()
    {
        if (Active)
        {
            return;
        }

        // When the cheat time offset changes, this waits 5 frames and then computes the remaining
        // time as the duration minus the time elapsed since activation. It deactivates when that
        // is zero or less, for example a 48 h duration with 50 h elapsed gives -2 h. The
        // subscription lives as long as the TLE manager component.
        Singleton<MetaTimeManager>.Instance.OnCheatOffsetChanged.DelayFrame(5).Where(_ =>
                (TimeSpan)m_duration - (Singleton<MetaTimeManager>.EarlyInstance.utcNow - m_lastActivationTime.Value) <=
                TimeSpan.Zero)
            .Subscribe(_ => { Deactivate(); }).AddTo(Singleton<MetaTLEManager>.EarlyInstance);

        if (m_dayChangeDisposable == null)
        {
            m_dayChangeDisposable = Singleton<MetaTimeManager>.EarlyInstance.LocalDayChanged()
                .Subscribe(_ => { DayChanged(); });
        }

        // The offer end date set at the end of this method is derived from this timestamp.
        m_lastActivationTime = Singleton<MetaTimeManager>.Instance.utcNow;
        Active = true;

        m_onStateChange?.OnNext(ProductsModifierState.Activated);

        // unlock winter collection
        MetaManager manager = Singleton<MetaManager>.EarlyInstance;
        MetaCollection winterCollection = manager.FindObjects<MetaCollection>()
            .FirstOrDefault(c => c.Type == MetaCollection.CollectionType.Winter);
        if (winterCollection != null)
        {
            winterCollection.Locked = false;
        }

        CurrentStatus = Status.OnUpToDate;
        // Earlier timers are disposed so that only the new duration timer can fire
        // ActivationTimeout.
        offsetTimer?.Dispose();
        activeTimer?.Dispose();
        activeTimer = Observable
            .Timer((TimeSpan)m_duration)
            .Subscribe(_ => { ActivationTimeout(); });

        RegisterToLevelEvents();

        // Active is already true at this point, so a pending reward makes the ClearProgress
        // override below keep the progress.
        ClearProgress();
        // The flag chooses between waiting in the cut scene queue and starting a coroutine that
        // plays the start cut scene as soon as possible.
        if (QueueStartCutscene)
        {
            QueueStartCutScene();
        }
        else
        {
            Singleton<CutSceneQueueManager>.Instance.StartCoroutine(
                PlayCutSceneWhenPossible(m_startCutScene)
            );
        }

        m_everActivated = true;
        m_specialOffer.EndDate = m_lastActivationTime + (TimeSpan)m_duration;
    }

    protected override void CutSceneTriggered(MetaQueueableCutScene cutScene)
    {
        // The start cut scene confirms activation to listeners. The not-complete ending cut scene
        // is what actually deactivates the event.
        if (cutScene == m_startCutScene)
        {
            CurrentStatus = Status.OnUpToDate;
            m_onStateChange?.OnNext(ProductsModifierState.Activated);
        }
        else if (cutScene == m_endNotCompleteCutScene)
        {
            Deactivate();
        }
    }

    public override void Deactivate()
    {
        // Calling this while already inactive only logs a message and then repeats every step
        // below.
        if (!Active)
        {
            Debug.Log(name + " - trying to deactivate not active TLE");
        }

        Active = false;
        m_onStateChange?.OnNext(ProductsModifierState.Deactivated);

        // lock winter collection
        if (Singleton<MetaManager>.Initialized)
        {
            MetaManager manager = Singleton<MetaManager>.EarlyInstance;
            MetaCollection winterCollection = manager.FindObjects<MetaCollection>()
                .FirstOrDefault(c => c.Type == MetaCollection.CollectionType.Winter);
            if (winterCollection != null)
            {
                winterCollection.Locked = true;
            }
        }

        // Runs before the ticket reset at the end of this method, while the ticket count is still
        // available for conversion.
        PurchaseEventCompleteRewardsIfPossible();
        // Stops the daily pop-up once the event ends.
        m_dayChangeDisposable?.Dispose();

        CurrentStatus = Status.OffReady;
        m_lastEndTime = Singleton<MetaTimeManager>.Instance.utcNow;

        ClaimRewards();
        ClearProgress();

        // Only an active offer is expired, and any other status is left unchanged.
        if (m_specialOffer.Status.Value == MetaOffer.OfferStatus.Active)
        {
            m_specialOffer.Status.Value = MetaOffer.OfferStatus.Expired;
        }

        // Unhooks the level handlers and clears the registration flag to match.
        MetaMatch3Level.LevelWon -= OnLevelWon;
        MetaMatch3Level.LevelLost -= OnLevelLost;
        m_isRegisteredToLevelEvents = false;

        if (Singleton<MetaControllers>.Initialized)
        {
            Singleton<MetaControllers>.EarlyInstance.Tickets.Reset();
        }
    }

    /// <summary>
    /// Returns true if anything was granted. Nothing happens when the path has no prize or the
    /// prize was already purchased.
    /// </summary>
    private bool PurchaseEventCompleteRewardsIfPossible()
    {
        MetaProduct stagesPrize = m_path.FirstOrDefault()?.Prize;

        if (stagesPrize == null || stagesPrize.EverPurchased)
        {
            return false;
        }

        bool purchased = false;
        // The non-short-circuit |= ensures ticket conversion is still tried after the path prize
        // has been granted.
        purchased |= TryPurchasePathPrize();
        purchased |= TryConvertTickets();

        if (purchased)
        {
            // After one second the window queue is asked to activate, so the queued prize windows
            // can appear.
            Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ =>
            {
                Singleton<WindowQueueManager>.Instance.RequestActivation();
            });
        }

        return purchased;
    }

    private bool TryPurchasePathPrize()
    {
        MetaProduct stagesPrize = m_path.FirstOrDefault()?.Prize;
        // The prize is granted only when the last stage is claimed and the prize is not owned yet.
        // Its window is then queued at priority int.MaxValue.
        if (m_rewardsClaimed.Last() && stagesPrize != null && !stagesPrize.EverPurchased)
        {
            //Purchase first of prizes
            Singleton<ProductsController>.Instance.Purchase(stagesPrize);

            //If the prize contains an NPC skin then find the dragon owning it and select that specific skin
            MetaNPCSkin skin = stagesPrize.Content.Select(ctn => ctn.ValueObject as MetaNPCSkin).FirstOrDefault();
            // The skin comes from the first content entry only. If that entry is not a skin, the
            // skin is null and the check below skips selection.
            MetaNPCDragon dragon = Singleton<MetaManager>.Instance.FindObjects<MetaNPCDragon>()
                .FirstOrDefault(npc => npc.Skins.Contains(skin));
            if (skin != null && dragon != null)
            {
                dragon.SelectedSkin = skin;
            }

            //Finally create add reward window
            Singleton<WindowQueueManager>.Instance.Add<MetaWindow_AlternativePathPrize>(
                new MetaWindow_AlternativePathPrize.SingleSkinContext(stagesPrize, false),
                true,
                int.MaxValue
            );

            return true;
        }

        return false;
    }

    private bool TryConvertTickets()
    {
        // Returns false when the ticket balance has no equivalent product.
        MetaProduct convertedProduct =
            MetaResourceConversion.GetEquivalentTo(Singleton<MetaControllers>.Instance.Tickets);

        if (convertedProduct == null)
        {
            return false;
        }

        // The ticket count is captured before the purchase, and the window is queued at
        // int.MaxValue - 1, just below the path prize window.
        MetaWindow_TicketsConverter.TicketsConverterContext ctx =
            new MetaWindow_TicketsConverter.TicketsConverterContext
            {
                Product = convertedProduct, TicketsCount = Singleton<MetaControllers>.EarlyInstance.Tickets.Count()
            };

        Singleton<ProductsController>.Instance.Purchase(convertedProduct);

        Singleton<WindowQueueManager>.Instance.Add<MetaWindow_TicketsConverter>(ctx, true,
            Int32.MaxValue - 1);

        return true;
    }

    protected override void OnLevelWon(MetaMatch3Level level)
    {
        // The base handling always runs, and bonuses are granted only while the event is active.
        // Path types not listed here grant nothing.
        base.OnLevelWon(level);
        if (!Active)
        {
            return;
        }

        MetaProduct product;
        switch (level.Path.PathType)
        {
            case MetaLevelPathType.Main:
                product = GetMainPathBonusBaseOnDifficulty(level.Difficulty);
                break;
            case MetaLevelPathType.WinterEvent:
                product = GetEventLevelReward();
                break;
            case MetaLevelPathType.Challenge:
                product = m_dailyChallengeBonus;
                break;
            case MetaLevelPathType.Dragon:
                product = m_dragonPathBonus;
                break;
            default:
                return;
        }

        Singleton<ProductsController>.Instance.Purchase(product);
    }

    protected override void ActivationTimeout()
    {
        base.ActivationTimeout();
        Debug.Log($"WinterFest activation timeout");

        // Both the cut scene queue and the scene loader must exist before an ending is chosen.
        if (!Singleton<CutSceneQueueManager>.Initialized || !Singleton<SceneLoader>.Initialized)
        {
            return;
        }

        if (Singleton<WindowManager>.Initialized)
        {
            Window window = Singleton<WindowManager>.Instance.GetTopWindow();
            if (window != null && m_windowsToClose.Contains(window.GetType()))
            {
                window.CloseWindow();
            }
        }

        // The complete cut scene is chosen only when a reward index is pending and the last stage
        // is claimed. Every other case takes the not-complete ending.
        if (IsRewardPending.HasValue && m_rewardsClaimed.Last())
        {
            Singleton<CutSceneQueueManager>.Instance.Add(m_endCompleteCutScene);
        }
        else
        {
            // In the meta scene the not-complete cut scene plays as soon as possible, and
            // elsewhere it waits in the queue.
            if (Singleton<SceneLoader>.Instance.InMeta)
            {
                Singleton<CutSceneQueueManager>.Instance.StartCoroutine(
                    PlayCutSceneWhenPossible(m_endNotCompleteCutScene)
                );
            }
            else
            {
                Singleton<CutSceneQueueManager>.Instance.Add(m_endNotCompleteCutScene);
            }
        }
    }

    public override bool CanBeActivated()
    {
        // Returns true only for an inactive event whose conditions all hold and which has never
        // been activated, so it starts at most once while m_everActivated stays set.
        if (!Active && m_activationConditions.All(condition => condition.IsTrue.Value))
        {
            return !m_everActivated;
        }

        return false;
    }


    public override void ClaimRewards()
    {
        // IsRewardPending holds the index of the stage reward to grant, so a value of 2 purchases
        // m_stageRewards[2]. Clearing it afterwards makes a second call grant nothing.
        if (IsRewardPending == null)
        {
            return;
        }

        int idx = IsRewardPending.Value;
        Singleton<ProductsController>.EarlyInstance.Purchase(m_stageRewards[idx]);
        IsRewardPending = null;
    }

    public void PlayCompleteCutSceneIfPossible()
    {
        // Force-plays the complete cut scene, grants the end prizes, and then starts the delayed
        // deactivation on the first Finished report for that cut scene.
        if (m_rewardsClaimed.Last() && Singleton<CutSceneQueueManager>.Initialized)
        {
            Singleton<CutSceneQueueManager>.Instance.ForcePlay(m_endCompleteCutScene);
            PurchaseEventCompleteRewardsIfPossible();
            Singleton<CutSceneQueueManager>.Instance.CutScenes
                .Where(c => c == m_endCompleteCutScene && c.State == MetaQueueableCutScene.CutSceneState.Finished)
                .Take(1)
                .Subscribe(_ => { TryDeactivateWithDelay(); });
        }
    }

    private void TryDeactivateWithDelay()
    {
        // Applies a two-minute timeout to the delayed deactivation. The catch falls back to
        // closing all windows and deactivating at once.
        try
        {
            DeactivateWithDelay().Timeout(TimeSpan.FromMinutes(2));
        }
        catch (Exception e)
        {
            Debug.Log(e);
            Singleton<WindowManager>.EarlyInstance.CloseAllWindows();
            Deactivate();
        }
    }

    private async UniTask DeactivateWithDelay()
    {
        // This throws when either window manager is missing, and the caller's catch handles that
        // by deactivating directly.
        if (!Singleton<WindowManager>.Initialized || !Singleton<WindowQueueManager>.Initialized)
        {
            throw new InvalidOperationException($"WindowManager is not initialized.");
        }

        WindowManager wm = Singleton<WindowManager>.Instance;
        WindowQueueManager wqm = Singleton<WindowQueueManager>.Instance;

        // Waits in order: first until no path-prize window is queued, then until no
        // ticket-converter window is queued.
        await UniTask.WaitWhile(() => wqm.IsQueueContains<MetaWindow_AlternativePathPrize>(),
            PlayerLoopTiming.Update, new CancellationToken());
        await UniTask.WaitWhile(() => wqm.IsQueueContains<MetaWindow_TicketsConverter>(), PlayerLoopTiming.Update,
            new CancellationToken());

        await UniTask.DelayFrame(2, PlayerLoopTiming.Update, new CancellationToken());

        // After two more frames, waits until there is no top window or the top window is the
        // winter event window. It then closes everything and deactivates.
        await UniTask.WaitUntil(() => wm.GetTopWindow() == null || wm.GetTopWindow() is MetaWindow_TLEWinterEvent,
            PlayerLoopTiming.Update, new CancellationToken());
        wm.CloseAllWindows();
        Deactivate();
    }

    public void PlayDecorationCutScene()
    {
        Singleton<CutSceneQueueManager>.Instance.ForcePlay(m_decorationCutScene);
    }

    private void QueueStartCutScene()
    {
        // Clears the flag and marks the status as waiting. CutSceneTriggered moves the status to
        // OnUpToDate when the start cut scene plays.
        QueueStartCutscene = false;
        CurrentStatus = Status.WaitingForActivation;
        Singleton<CutSceneQueueManager>.EarlyInstance.Add(m_startCutScene);
    }

    private void DayChanged()
    {
        // Day changes are ignored while the event is inactive.
        if (!Active)
        {
            return;
        }

        Singleton<WindowQueueManager>.EarlyInstance.Add(WindowPopUpType);
    }

    protected override void ClearProgress()
    {
        // Progress is kept only while the event is active and a reward is still pending, and in
        // every other case the base clears it.
        if (IsRewardPending.HasValue && Active)
        {
            return;
        }

        base.ClearProgress();
    }

    /// <summary>
    /// Walks the stages in order and skips any variant that is already selected. With unlockedOnly
    /// set, the loop stops at the first unpurchased variant, so purchases [yes, no, yes] highlight
    /// only stage 0.
    /// </summary>
    public void ActivateDecorationsPreview(bool unlockedOnly)
    {
        for (int i = 0; i < m_decorations.Count; i++)
        {
            if (!m_variants[i].EverPurchased && unlockedOnly)
            {
                break;
            }

            if (m_decorations[i].SelectedVariant == m_variants[i])
            {
                continue;
            }

            m_decorations[i].HighlightVariant(m_variants[i]);
        }
    }

    public void DeactivateDecorationsPreview(bool lockedOnly)
    {
        for (int i = 0; i < m_decorations.Count; i++)
        {
            // Unlike the highlight loop, this does not stop early: lockedOnly cancels every
            // unpurchased variant, and without it every decoration is reset.
            if (lockedOnly)
            {
                if (!m_variants[i].EverPurchased)
                {
                    m_decorations[i].CancelVariantSelection();
                }
            }
            else
            {
                m_decorations[i].CancelVariantSelection();
            }
        }
    }


    [CanBeNull]
    public MetaProduct GetMainPathNormalBonus()
    {
        // Like the getters below, this returns null while the event is inactive.
        if (!Active)
        {
            return null;
        }

        return m_mainPathBonuses[0];
    }

    [CanBeNull]
    public MetaProduct GetMainPathHardBonus()
    {
        if (!Active)
        {
            return null;
        }

        return m_mainPathBonuses[1];
    }

    [CanBeNull]
    public MetaProduct GetMainPathVeryHardBonus()
    {
        if (!Active)
        {
            return null;
        }

        return m_mainPathBonuses[2];
    }

    [CanBeNull]
    public MetaProduct GetDailyChallengeBonus()
    {
        if (!Active)
        {
            return null;
        }

        return m_dailyChallengeBonus;
    }

    [CanBeNull]
    public MetaProduct GetEventLevelReward()
    {
        if (!Active)
        {
            return null;
        }

        return m_eventLevelReward;
    }

    [CanBeNull]
    public MetaProduct GetDragonPathReward()
    {
        if (!Active)
        {
            return null;
        }

        return m_dragonPathBonus;
    }

    [CanBeNull]
    public MetaProduct GetMainPathBonusBaseOnDifficulty(MetaMatch3LevelDifficulty difficulty)
    {
        // Unknown difficulties return null, as does an inactive event through the getters.
        return difficulty switch
        {
            MetaMatch3LevelDifficulty.Normal => GetMainPathNormalBonus(),
            MetaMatch3LevelDifficulty.Hard => GetMainPathHardBonus(),
            MetaMatch3LevelDifficulty.VeryHard => GetMainPathVeryHardBonus(),
            _ => null
        };
    }

    public bool IsModificationActive()
    {
        // Requires both the Active flag and the duration timer created in Activate.
        return Active && activeTimer != null;
    }
}
