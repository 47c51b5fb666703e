/*
 * Runs a seven-day reward calendar whose reward groups rotate. After setup it subscribes to local
 * day changes. If the previous day was exactly yesterday, the streak advances; otherwise it
 * restarts in the next group. Either way the reward window is queued. Until its unlock conditions
 * hold, the feature stays locked. Claiming buys the current day's product through the products
 * controller, doubled when the player watches an ad, and then shows a prize window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using UniRx;
using UnityEngine;

public class DailyRewardController : MetaComponent<DailyRewardController>
{
    #region Constants

    private const int AdvertRewardMultiplier = 2;

    private const int RewardsPerGroup = 7;

    #endregion Constants

    #region Paramers

    private MetaDailyReward m_metaDailyReward;

    /// <summary>
    /// Set when the feature unlocks. The window is queued the next time the app resumes from pause.
    /// </summary>
    private bool m_isWindowPending;

    #endregion Parameters

    #region Meta Methods

    /// <summary>
    /// Waits for meta data, the window queue and time services in that order, because later steps
    /// use all three. If no daily reward object exists, setup stops and nothing is subscribed.
    /// </summary>
    protected override System.Collections.IEnumerator OnInitialize()
    {
        yield return Meta.WaitUntilInitialized();
        yield return WindowQueueManager.WaitUntilInitialized();
        yield return MetaTimeManager.WaitUntilInitialized();
        m_metaDailyReward = Meta.Instance.FindObjects<MetaDailyReward>().FirstOrDefault();

        if (m_metaDailyReward == null)
	        yield break;

        InitProductGroups();
        InitUnlockCondition();

        MetaTimeManager.Instance.LocalDayChanged().Subscribe(HandleDateChange).AddTo(this);

        // Shows the window right away for an unlocked feature that has never been claimed.
        if (!m_metaDailyReward.Locked && !m_metaDailyReward.ClaimedFirstTime)
	        AddWindowToQueue();

        yield return base.OnInitialize();
    }

    #endregion Meta Methods

    #region Methods

    private void HandleDateChange(DateTime prevDate)
    {
        if (m_metaDailyReward.Locked)
	        return;
        
        // Example: prevDate the 10th and now the 11th gives yesterday the 10th, so the streak
        // continues. If prevDate is the 9th, a day was missed and the rewards reset.
        var yesterday = MetaTimeManager.Instance.localNow.AddDays(-1);

        if (yesterday.Date == prevDate.Date)
	        UnlockNextReward();
        else
	        ResetRewards();

        AddWindowToQueue();
    }

    private void UnlockNextReward()
    {
        // Days only advance after the first claim, so a player who never claims keeps day 0.
        if (!m_metaDailyReward.ClaimedFirstTime)
	        return;
        
        m_metaDailyReward.CurrentDayIndex++;
        m_metaDailyReward.ClaimStreak++;
        
        // Example: with 14 products there are 2 groups. Moving from day 6 in group 1 gives day 7,
        // which wraps to day 0, and the group becomes 2, which wraps to 0.
        if (m_metaDailyReward.CurrentDayIndex >= RewardsPerGroup)
        {
	        m_metaDailyReward.CurrentDayIndex = 0;

	        m_metaDailyReward.CurrentRewardsGroupIndex++;
	        if (m_metaDailyReward.CurrentRewardsGroupIndex >= m_metaDailyReward.GroupedProducts.Count)
		        m_metaDailyReward.CurrentRewardsGroupIndex = 0;
        }
    }

    /// <summary>
    /// A reset still moves to the next group, wrapping to 0, and clears both the day and the
    /// streak.
    /// </summary>
    private void ResetRewards()
    {
	    m_metaDailyReward.CurrentDayIndex = 0;
        
        m_metaDailyReward.CurrentRewardsGroupIndex++;

        m_metaDailyReward.ClaimStreak = 0;

        if (m_metaDailyReward.CurrentRewardsGroupIndex >= m_metaDailyReward.GroupedProducts.Count)
	        m_metaDailyReward.CurrentRewardsGroupIndex = 0;
    }

    private void AddWindowToQueue()
    {
	    if (m_metaDailyReward.Locked)
		    return;
	    
	    WindowQueueManager.Instance.Add<MetaWindow_DailyReward>();
    }

    /// <summary>
    /// Does nothing for an already unlocked feature. Otherwise each unmet condition triggers
    /// UpdateStatus once it turns true, and UpdateStatus rechecks all of them.
    /// </summary>
    private void InitUnlockCondition()
    {
	    if (!m_metaDailyReward.Locked)
		    return;
	    
	    foreach (var condition in m_metaDailyReward.Conditions)
		    condition.Initialize();

	    var leftToInitializeConditions =
		    m_metaDailyReward.Conditions.Where(c => !c.IsTrue.Value)
			    .ToList();

	    m_metaDailyReward.ConditionsSatisfied = leftToInitializeConditions.Count == 0;

	    if (m_metaDailyReward.ConditionsSatisfied)
		    UpdateStatus();
	    else
		    foreach (var condition in leftToInitializeConditions)
			    condition.IsTrue.Where(x => x).Subscribe(_ => UpdateStatus()).AddTo(this);
    }

    private void InitProductGroups()
    {
        // The product count must be a multiple of seven. If it is not, or if there are no
        // products, GroupedProducts is left unchanged.
        if (m_metaDailyReward.Products == null || m_metaDailyReward.Products.Length % RewardsPerGroup != 0)
        {
	        Debug.LogError("Incorrect number of daily rewards products.");
	        return;
        }

        //update reward groups
        m_metaDailyReward.GroupedProducts =
	        m_metaDailyReward.Products.Select((item, index) => new {item, index})
		        .GroupBy(pair => pair.index / RewardsPerGroup, pair => pair.item).ToList();
    }

    private void UpdateStatus()
    {
	    // Unlocks only when every condition holds, then starts from a fresh group via
	    // ResetRewards.
	    if (m_metaDailyReward.Conditions.Count(c => !c.IsTrue.Value) == 0)
	    {
		    m_metaDailyReward.ConditionsSatisfied = true;

		    m_metaDailyReward.Locked = false;
		    m_isWindowPending = true;

		    ResetRewards();
	    }
    }

    public List<MetaProduct> GetCurrentRewards()
    {
	    return GetRewardGroup(m_metaDailyReward.CurrentRewardsGroupIndex);
    }

    public MetaProduct GetRewardToClaim()
    {
	    // Indexes the current group by the day, so CurrentDayIndex must stay below that group's
	    // size.
	    return GetCurrentRewards()[m_metaDailyReward.CurrentDayIndex];
    }

    private List<MetaProduct> GetRewardGroup(int index)
    {
	    return m_metaDailyReward.GroupedProducts.Where(group => group.Key == index).SelectMany(group => group).ToList();
    }

    /// <summary>
    /// Unity calls this on pause and resume. Only a resume with a pending unlock queues the window,
    /// and it does so once.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (!pause && m_isWindowPending)
        {
            m_isWindowPending = false;
            AddWindowToQueue();
        }
    }

    #endregion Methods

    public void Claim()
    {
	    HandleClaim();
    }

    public void ClaimWithAd()
    {
        // Nothing happens when no rewarded video is available. After the video, all windows close
        // before the doubled claim.
        if (AppicHub.IsRewardVideoAvailable())
        {
            AppicHub.ShowRewardVideo(() =>
            {
                WindowManager.Instance.CloseAllWindows(true);

                HandleClaim(AdvertRewardMultiplier);
            });
        }
    }

    /// <summary>
    /// ClaimedFirstTime is set before the purchase result is known. The prize window opens only on
    /// the first Succeeded message.
    /// </summary>
    private void HandleClaim(int rewardMultiplier = 1)
    {
	    if (!ProductsController.Initialized)
        {
            return;
        }

	    m_metaDailyReward.ClaimedFirstTime = true;
	    var currentReward = GetRewardToClaim();

	    ProductsController.Instance.PurchaseAsObservable(currentReward, rewardMultiplier)
		    .Where(msg => msg == PurchaseMessage.PurchaseState.Succeeded)
		    .Take(1)
		    .Subscribe(_ => OpenRewardWindow(currentReward, rewardMultiplier));
    }

    private void OpenRewardWindow(MetaProduct product, int rewardMultiplier = 1)
    {
	    if (!WindowManager.Initialized)
		    return;
	    
	    WindowManager.Instance.OpenWindow<MetaWindow_ShopPrize>(
	    	new ShopPrizeWindowContext(product, rewardMultiplier));
    }
}
