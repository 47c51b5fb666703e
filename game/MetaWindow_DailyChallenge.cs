/*
 * Daily challenge level window. Before opening, it caches the current daily challenge and its
 * variant and listens for changes to the challenge's state. If the variant changes, it closes and
 * queues a new window for the next challenge level. If the challenge becomes inactive, it closes
 * and queues the finished window. On opening it runs the inactive check immediately. Otherwise it
 * shows the star chest prize window when a prize is claimable, then notifies the challenge.
 */
using System.Collections;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using LandaBex;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using AM.ScreenSystem;
using MetaModel;
using static Utils.Helpers;
using Random = UnityEngine.Random;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/MetaWindow_DailyChallenge.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Events/MetaWindow_DailyChallenge.unity")]
public class MetaWindow_DailyChallenge : MetaWindow_LevelExplore
{
    [Header("GetPrize")]
    [SerializeField]
    private RectTransform m_starChestPosition;

    private MetaDailyChallenge mdc;
    /// <summary>
    /// Captured when the window opens and compared with CurrentVariant on every state change to
    /// detect a switch.
    /// </summary>
    private MetaDailyChallengeVariant variant;

    public override IEnumerator WindowBeforeOpen()
    {
        yield return base.WindowBeforeOpen();
        // The challenge is read only after the base preparation and window manager initialization
        // have completed.
        yield return WindowManager.WaitUntilInitialized();

        mdc = MetaDailyChallengeManager.Instance.Object;
        variant = mdc.CurrentVariant;

        MetaDispatcher.AddObjectPropertyListener(mdc, MetaProperties.DailyChallengeState, OnDailyChallengeStateChange);
    }

    private void OnDailyChallengeStateChange()
    {
        // A variant change is checked before activity, so a switch reopens the window rather than
        // showing the finished window.
        if (mdc.CurrentVariant != variant)
        {
            CloseWindow();

            WindowQueueManager.Instance.Add<MetaWindow_DailyChallenge>(mdc.GetNextChallengeLevel());
        }
        else if(!mdc.Active)
        {
            CloseWindow();

            WindowQueueManager.Instance.Add<MetaWindow_DailyChallengeFinished>();
        }
    }

    public void OnDestroy()
    {
        // The listener is also removed here, so a window destroyed without closing does not keep
        // it registered.
        MetaDispatcher.RemObjectPropertyListener(mdc, MetaProperties.DailyChallengeState, OnDailyChallengeStateChange);
    }

    public override void OnWindowClosed()
    {
        base.OnWindowClosed();

        MetaDispatcher.RemObjectPropertyListener(mdc, MetaProperties.DailyChallengeState, OnDailyChallengeStateChange);
    }

    public override void OnWindowOpened()
    {
        base.OnWindowOpened();

        if (!mdc.Active)
        {
            // Closes instantly and opens the finished window directly, rather than queueing it as
            // the state-change path does.
            CloseWindowInstant();

            WindowManager.Instance.OpenWindow<MetaWindow_DailyChallengeFinished>();
        }
        else
        {
            if (mdc.HasStarPrizeToClaim)
            {
                // The chest window receives the challenge's star chest and m_starChestPosition as
                // its anchor.
                WindowManager.Instance.OpenWindow<MetaWindow_RandomContentChestPrize>(new RandomContentChestPrizeWindowContext(mdc.StarChest, m_starChestPosition));
            }

            mdc.OnChallengeWindowOpened();
        }
    }
}
