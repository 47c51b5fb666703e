/*
 * Drives three rewarded-ad offers from meta data: extra moves, an extra life and a crystal ball
 * with staged daily rewards. Once MetaManager and MetaTimeManager are ready, OnInitialize takes
 * the first meta object of each ad type, which stays null if none exists. It then sets up extra
 * moves and the crystal ball. Locked ads wait on their unlock conditions, and once an ad is
 * unlocked a single subscription to local day changes resets the daily counters. The claim and
 * watch methods show a reward video and apply the reward only in its reward callback.
 */
using System;
using System.Collections;
using System.Linq;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using UniRx;
using UniRx.Async;
using UnityEngine;


public class MetaRewardedAdsController : Singleton<MetaRewardedAdsController>
{
    private MetaExtraMovesAd m_extraMovesAd;
    private MetaExtraLiveAd m_extraLiveAd;
    private MetaCrystalBallAd m_crystalBallAd;
    /// <summary>
    /// Set together with the single LocalDayChanged subscription, so the four places that can start
    /// it never subscribe twice.
    /// </summary>
    private bool m_isDateChangeObserve;

    protected override IEnumerator OnInitialize()
    {
        yield return MetaManager.WaitUntilInitialized();
        yield return MetaTimeManager.WaitUntilInitialized();

        m_extraMovesAd = MetaManager.Instance.FindObjects<MetaExtraMovesAd>().FirstOrDefault();
        m_extraLiveAd = MetaManager.Instance.FindObjects<MetaExtraLiveAd>().FirstOrDefault();
        m_crystalBallAd = MetaManager.Instance.FindObjects<MetaCrystalBallAd>().FirstOrDefault();

        InitExtraMoves();
        InitCrystalBall();
    }

    #region Unlockable with objects

    /// <summary>
    /// The ad counts as satisfied only when every condition is true after Initialize. With
    /// subscribe set, each condition that is still false gets a subscription that calls
    /// UpdateStatus when it turns true. AddTo ties those subscriptions to this object's lifetime.
    /// </summary>
    private void InitUnlockCondition(MetaDayLimitedRewardedAd metaObject, bool subscribe)
    {
        foreach (var condition in metaObject.Conditions)
        {
            condition.Initialize();
        }
        
        var notReadyConditions = metaObject.Conditions.Where(c => !c.IsTrue.Value).ToList();
        metaObject.ConditionsSatisfied = notReadyConditions.Count == 0;
        
        if (metaObject.ConditionsSatisfied)
        {
            return;
        }
        
        if (subscribe)
        {
            foreach (var condition in notReadyConditions)
            {
                condition.IsTrue.Where(x => x).Subscribe(_ => { UpdateStatus(metaObject); }).AddTo(this);
            }
        }
    }

    /// <summary>
    /// Runs for any unlocked ad, so both ads are reset together even if only one is unlocked; an
    /// ad object missing from the meta data is skipped.
    /// </summary>
    private void HandleDateChange(DateTime prevDate)
    {
        if (m_extraMovesAd != null)
        {
            // Clears an unconsumed extra-moves bonus as well as the day's count.
            m_extraMovesAd.BonusActivated = false;
            m_extraMovesAd.TodayUsage = 0;
        }

        if (m_crystalBallAd != null)
        {
            m_crystalBallAd.CrystalBallState = MetaCrystalBallAd.State.ReadyToWatch;
            m_crystalBallAd.TodayUsage = 0;
        }
    }

    private void UpdateStatus(MetaDayLimitedRewardedAd metaObject)
    {
        // Rechecks every condition, not just the one that fired, so the ad unlocks only when the
        // last false condition turns true.
        metaObject.ConditionsSatisfied = metaObject.Conditions.Where(c =>!c.IsTrue.Value).ToList().Count == 0;
        
        if (metaObject.ConditionsSatisfied)
        {
            if (!m_isDateChangeObserve)
            {
                MetaTimeManager.Instance.LocalDayChanged().Subscribe(HandleDateChange).AddTo(this);
                m_isDateChangeObserve = true;
            }

            metaObject.Locked = false;
        }
    }

    #endregion
    
    #region Extra moves

    private void InitExtraMoves()
    {
        if (m_extraMovesAd != null && m_extraMovesAd.Enable)
        {
            if (!m_extraMovesAd.Locked)
            {
                if (!m_isDateChangeObserve)
                {
                    MetaTimeManager.Instance.LocalDayChanged().Subscribe(HandleDateChange).AddTo(this);
                    m_isDateChangeObserve = true;
                }
            }
            else
            {
                // A locked ad whose conditions already hold is unlocked at once through
                // UpdateStatus. Otherwise the subscriptions made here unlock it later.
                InitUnlockCondition(m_extraMovesAd, true);
                if (!m_extraMovesAd.ConditionsSatisfied)
                {
                    return;
                }

                UpdateStatus(m_extraMovesAd);
            }
        }
    }
    
    public void ClaimMovesWithAd()
    {
        if (m_extraMovesAd == null || !m_extraMovesAd.Enable || m_extraMovesAd.Locked || !m_extraMovesAd.IsAdAvailable)
        {
            return;
        }
        
        if (AppicHub.IsRewardVideoAvailable())
        {
            // Only the first callback, the reward, is given. The bonus is stored until
            // UseExtraMovesIfAvailable consumes it.
            AppicHub.ShowRewardVideo(
            () =>
            {
                m_extraMovesAd.BonusActivated = true;
                m_extraMovesAd.TodayUsage++;
            }, null, null);
        }
    }

    /// <summary>
    /// Consumes the bonus once. With a bonus active and a first product content of 5, the first
    /// call returns 5, and later calls return 0 until another ad is watched.
    /// </summary>
    public int UseExtraMovesIfAvailable()
    {
        if (m_extraMovesAd == null || !m_extraMovesAd.Enable || !m_extraMovesAd.BonusActivated || m_extraMovesAd.Locked)
        {
            return 0;
        }
        
        m_extraMovesAd.BonusActivated = false;
        return GetExtraMovesCount();
    }

    private int GetExtraMovesCount()
    {
        MetaProduct product = m_extraMovesAd.Products.FirstOrDefault();
        if (product == null)
        {
            return 0;
        }
        
        MetaProductContent content = product.Content.FirstOrDefault();
        if (content == null)
        {
            return 0;
        }

        return content.Value;
    }

    #endregion

    #region Extra lives

    /// <summary>
    /// Unlike the other offers, this checks no Locked flag or usage count.
    /// </summary>
    public void ClaimLiveWithAd()
    {
        if (m_extraLiveAd == null || !m_extraLiveAd.Enable)
        {
            return;
        }

        if (AppicHub.IsRewardVideoAvailable())
        {
            AppicHub.ShowRewardVideo(() =>
            {
                // Runs only once the reward is granted. An open no-more-lives window is closed
                // first, then the time is stamped and the first product bought before the refill
                // window opens.
                var noMoreLivesWindow = WindowManager.Instance.GetOpenWindow<MetaWindow_NoMoreLives>();
                if (noMoreLivesWindow != null)
                {
                    WindowManager.Instance.CloseWindow(noMoreLivesWindow);
                }

                m_extraLiveAd.LastUsedTimeStamp = MetaTimeManager.Instance.localNow;

                MetaProduct product = m_extraLiveAd.Products.FirstOrDefault();
                ProductsController.Instance.Purchase(product);
                WindowManager.Instance.OpenWindow<MetaWindow_LivesRefilled>(
                    new MetaWindow_LivesRefilled.RefillWindowContext(product, true));
            }, null, null);
        }
    }

    #endregion

    #region Crystal ball

    /// <summary>
    /// Registered on the ad's Locked property, it ignores changes that leave the ad locked. On
    /// unlocking, it sets the ad ready to watch and removes itself, so it runs only once.
    /// </summary>
    private void OnCrystalBallUnlock()
    {
        if (m_crystalBallAd.Locked)
        {
            return;
        }

        if (!m_isDateChangeObserve)
        {
            MetaTimeManager.Instance.LocalDayChanged().Subscribe(HandleDateChange).AddTo(this);
            m_isDateChangeObserve = true;
        }
            
        m_crystalBallAd.CrystalBallState = MetaCrystalBallAd.State.ReadyToWatch;
        MetaDispatcher.RemObjectPropertyDependency(m_crystalBallAd, MetaProperties.Locked, OnCrystalBallUnlock);
    }
        
    private void InitCrystalBall()
    {
        if (m_crystalBallAd != null && m_crystalBallAd.Enable)
        {
            if (m_crystalBallAd.Locked)
            {
                MetaDispatcher.AddObjectPropertyDependency(m_crystalBallAd, MetaProperties.Locked, OnCrystalBallUnlock);

                // No condition subscriptions are made here, because unlocking is observed through
                // the Locked dependency. If the conditions already hold, the ad's cutscene is
                // queued.
                InitUnlockCondition(m_crystalBallAd, false);
                if (m_crystalBallAd.ConditionsSatisfied)
                {
                    PlayCutscene(m_crystalBallAd.CutScene);
                }
            }
            else
            {
                if (!m_isDateChangeObserve)
                {
                    MetaTimeManager.Instance.LocalDayChanged().Subscribe(HandleDateChange).AddTo(this);
                    m_isDateChangeObserve = true;
                }
            }
        }
    }

    private void PlayCutscene(MetaQueueableCutScene cutScene)
    {
        // Without the cutscene queue manager the cutscene is not queued, and it is not retried.
        if (!CutSceneQueueManager.Initialized)
        {
            return;
        }

        CutSceneQueueManager.Instance.Add(cutScene);
    }
    
    public void OpenCrystalBallWindow(MetaCrystalBallAd.OpenFrom openFrom)
    {
        if (!AM.Singleton<WindowManager>.Initialized)
        {
            return;
        }
        
        AM.Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_CrystalBall>();
    }

    
    public void WatchCrystalBallAd()
    {
        // && binds tighter than ||, so this returns when the ad is missing, disabled or locked, or
        // when its state is neither ReadyToWatch nor ReadyToWatchSecondStage.
        if (m_crystalBallAd == null || !m_crystalBallAd.Enable || m_crystalBallAd.Locked ||
            m_crystalBallAd.CrystalBallState != MetaCrystalBallAd.State.ReadyToWatch &&
            m_crystalBallAd.CrystalBallState != MetaCrystalBallAd.State.ReadyToWatchSecondStage)
        {
            return;
        }

        if (AppicHub.IsRewardVideoAvailable())
        {
            AppicHub.ShowRewardVideo(
            () =>
            {
                // Usage is raised before the claim because the claim reads the product at
                // TodayUsage - 1.
                m_crystalBallAd.TodayUsage++;
                ClaimCrystalBallReward();
            }, null, null);
        }
    }
    
    
    private void ClaimCrystalBallReward()
    {
        if (m_crystalBallAd == null || !m_crystalBallAd.Enable)
        {
            return;
        }
        
        // With LimitPerDay 2 and two products, the first watch buys Products[0] and moves to
        // ReadyToWatchSecondStage. The second buys Products[1] and sets LimitReached. An index
        // past the array logs an error and leaves the state unchanged.
        int index = m_crystalBallAd.TodayUsage - 1;
        if (index >= m_crystalBallAd.Products.Length)
        {
            Debug.LogError("Crystal ball ad: invalid product index.");
            return;
        }

        MetaProduct product = m_crystalBallAd.Products[index];
        ProductsController.Instance.Purchase(product);
        
        if (m_crystalBallAd.TodayUsage >= m_crystalBallAd.LimitPerDay)
        {
            m_crystalBallAd.CrystalBallState = MetaCrystalBallAd.State.LimitReached;
        }
        else
        {
            m_crystalBallAd.CrystalBallState = MetaCrystalBallAd.State.ReadyToWatchSecondStage;
        }

        // The purchase has already happened by this point; only the prize window depends on
        // WindowManager being initialized.
        if (!AM.Singleton<WindowManager>.Initialized)
        {
            return;
        }
        
        AM.Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_ShopPrize>(new ShopPrizeWindowContext(product));
    }
    
    #endregion
}
