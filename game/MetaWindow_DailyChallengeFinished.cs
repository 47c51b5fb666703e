/*
 * Shows the result screen of a daily challenge and hands out its prize chests. WindowBeforeOpen
 * reads the challenge, switches the won and lost groups and disables the close buttons while the
 * challenge prize is unclaimed. OnWindowOpened enables purchasing and then gives a prize: the
 * challenge chest after the complete timeline stops, or the star chest. The chest window's
 * callback refreshes the view, which can then give the star chest too. A state listener registered
 * before opening closes this window and opens the next challenge level once the challenge becomes
 * active again, for example after a successful purchase.
 */
using System.Collections;
using System.Collections.Generic;
using AM.WindowSystem;
using DG.Tweening;
using TMPro;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Utils;

using Sirenix.Utilities;

using MetaModel;
using System;

using AM;
using AM.LazySystem;
using AM.MetaSystem;
using UniRx;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/MetaWindow_DailyChallengeFinished.prefab"), StaticPrefabScene("Assets/_Scenes/MetaWindows/Events/MetaWindow_DailyChallengeFinished.unity")]
public class MetaWindow_DailyChallengeFinished : LandaBexWindow
{
    [SerializeField] private GameObject[] m_wonFirstShowOnlyGroup;
    [SerializeField] private GameObject[] m_wonNotFirstShowOnlyGroup;
    [SerializeField] private GameObject[] m_wonGroup;
    [SerializeField] private GameObject[] m_lostGroup;
    [SerializeField] private GameObject[] m_wonFirstHideOnlyGroup;

    [SerializeField] private MetaProductPurchaseView m_productView = null;
    [SerializeField] private PlayableDirector m_completeTimeline;

    [Header("GetPrize")]
    [SerializeField] private RectTransform m_challengeChestPosition = null;
	[SerializeField] private RectTransform m_starChestPosition = null;

    private MetaDailyChallenge mdc;

    public override IEnumerator WindowBeforeOpen()
    {
        yield return Singleton<WindowManager>.WaitUntilInitialized();

        if (m_productView)
        {
            m_productView.SetPurchaseButtonInteractable(false);
        }

        mdc = MetaDailyChallengeManager.Instance.Object;

        // A first win with the challenge prize unclaimed shows m_wonFirstShowOnlyGroup and hides
        // m_wonFirstHideOnlyGroup; a later win shows m_wonNotFirstShowOnlyGroup instead.
        Helpers.SetActive(m_wonFirstShowOnlyGroup, mdc.HasChallengePrizeToClaim);
        Helpers.SetActive(m_wonFirstHideOnlyGroup, !mdc.HasChallengePrizeToClaim);

        Helpers.SetActive(m_wonNotFirstShowOnlyGroup, mdc.Won && !mdc.HasChallengePrizeToClaim);

        Helpers.SetActive(m_wonGroup, mdc.Won);
        Helpers.SetActive(m_lostGroup, !mdc.Won);

        // The window cannot be closed until a prize handler turns the close buttons back on.
        CloseButtons.ForEach(x => x.enabled = !mdc.HasChallengePrizeToClaim);

        // Removed again in both OnWindowClosed and OnDestroy.
        MetaDispatcher.AddObjectPropertyListener(mdc, MetaProperties.DailyChallengeState, OnDailyChallengeStateChange);
    }

    private void OnDailyChallengeStateChange()
    {
        if (mdc.Active)
        {
            CloseWindow();
            // Reopen daily challenge window with the challenge of the next level
            WindowManager.Instance.OpenWindow<MetaWindow_DailyChallenge>(mdc.GetNextChallengeLevel());
        }
    }

    public override void OnWindowClosed()
    {
        base.OnWindowClosed();
        if (m_completeTimeline != null)
        {
            // Unhooks the timeline callback added in OnWindowOpened so a later stop does not open
            // another chest.
            m_completeTimeline.stopped -= HandleMainPrize;
        }
        MetaDispatcher.RemObjectPropertyListener(mdc, MetaProperties.DailyChallengeState, OnDailyChallengeStateChange);
    }
    
    public void OnDestroy()
    {
        MetaDispatcher.RemObjectPropertyListener(mdc, MetaProperties.DailyChallengeState, OnDailyChallengeStateChange);
    }

    public override void OnWindowOpened()
    {
        if (m_productView)
        {
            m_productView.SetPurchaseButtonInteractable(true);

            MetaProduct product = m_productView.GetObject();

            // Reacts only to a successful purchase of this view's product; AddTo ends the
            // subscription when this component is destroyed.
            Singleton<ProductsController>.Instance.OnPurchaseAsObservable()
                                                  .Where(msg => msg.Product == product && msg.State == PurchaseMessage.PurchaseState.Succeeded)
                                                  .Subscribe(_ => HandlePurchase())
                                                  .AddTo(this);
        }

        // First decide which reward to give and which animation
        if (mdc.HasChallengePrizeToClaim) 
        {
            // Player won, first prize ball! Play special animation
            if (m_completeTimeline != null) 
            {
                m_completeTimeline.Play();
                m_completeTimeline.stopped += HandleMainPrize;
            } 
            else 
            {
                HandleMainPrize();
            }
        } 
        else if (mdc.HasStarPrizeToClaim) 
        {
            // Player won on second try, give him the star ball
            HandleStarPrize();
        } 

        // Marks the summary as shown so the state does not stay at Summary.
        if (mdc.DailyChallengeState == MetaDailyChallenge.State.Summary)
        {
            mdc.SetSummaryStateHandled();
        }
    }

    private void HandlePurchase()
    {
        m_productView.SetPurchaseButtonInteractable(false);
        // Activating the challenge is expected to raise the state listener, which then reopens the
        // challenge window.
        MetaDailyChallengeManager.Instance.ActivateChallenge();
    }

    /// <summary>
    /// Called after the challenge chest window reports back: the prize is claimed by then, so the
    /// first-win groups switch off, and any star prize is handed out next.
    /// </summary>
    private void RefreshFirstTimeWonView()
    {
        Helpers.SetActive(m_wonFirstShowOnlyGroup, mdc.HasChallengePrizeToClaim);
        Helpers.SetActive(m_wonFirstHideOnlyGroup, !mdc.HasChallengePrizeToClaim);
        Helpers.SetActive(m_wonNotFirstShowOnlyGroup, mdc.Won && !mdc.HasChallengePrizeToClaim);
        if (mdc.HasStarPrizeToClaim)
        {
            HandleStarPrize();
        }
    }

    private void HandleStarPrize() 
    {
        RandomContentChestPrizeWindowContext chestContext = new RandomContentChestPrizeWindowContext(mdc.StarChest, m_starChestPosition);

        WindowManager.Instance.OpenWindow<MetaWindow_RandomContentChestPrize>(chestContext);

        CloseButtons.ForEach(x => x.enabled = true);
    }

	/// <summary>
	/// The optional parameter matches the PlayableDirector stopped event, so this method serves
	/// both as that handler and as a direct call.
	/// </summary>
	private void HandleMainPrize(PlayableDirector timeline = null) 
    {
        RandomContentChestPrizeWindowContext chestContext = new RandomContentChestPrizeWindowContext(mdc.ChallengeChest, m_challengeChestPosition);

        WindowManager.Instance.OpenWindow<MetaWindow_RandomContentChestPrize>(chestContext, (_, __) => 
        {
            RefreshFirstTimeWonView();
        });

        CloseButtons.ForEach(x => x.enabled = true);
    }
}
