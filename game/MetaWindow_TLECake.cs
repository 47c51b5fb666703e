/*
 * A window for the cake time-limited event. Before opening, it finds the first MetaTLECake and
 * listens for changes to its Active property. It then picks which groups of objects to show from
 * where the window was opened and whether the main path is finished. If a reward is pending,
 * opening starts a coroutine that plays the cake stages, opens the prize window and claims the
 * rewards, blocking close requests until the claim is done. Closing removes the listener and, when
 * opened from the match-3 summary, switches to the meta scene with the stored match-3 context.
 */
using System;
using System.Collections;
using System.Linq;
using AM;
using AM.BundleSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using Sirenix.OdinInspector;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;

[StaticPrefab("Assets/_Bundles/TLE/Cake/Prefabs/MetaWindow_TLECake.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Events/MetaWindow_TLECake.unity")]
public class MetaWindow_TLECake : LandaBexWindow
{
    #region Public declarations

    public override IEnumerator WindowBeforeOpen()
    {
        m_tle = MetaManager.Instance.FindObjects<MetaTLECake>().First();
        if (m_tle != null)
        {
            // The reward sequence is prepared here and played later in OnWindowOpened, so the
            // stages are set up before the window becomes visible.
            if (m_tle.IsRewardPending != null)
            {
                if (m_cakeStages != null)
                    m_cakeStages.PrepareRewardSequence();
            }

            MetaDispatcher.AddObjectPropertyListener(m_tle, MetaProperties.Active, OnTLEActiveChanged);
        }

        // With no context, the window behaves as if opened from the map, and m_context keeps its
        // default value.
        OpenFrom from = OpenFrom.Map;
        if (context != null)
        {
            m_context = (TLECakeContext) context;
            from = m_context.OpenedFrom;
        }

        bool finished = MetaLevelPath.MainPath.IsFinished;
        // The summary group ignores whether the path is finished. For example, a finished path
        // opened from the map shows only the last-level-finished group.
        m_openedFromMap.SetActive(from == OpenFrom.Map && !finished);
        m_openedFromWindow.SetActive(from == OpenFrom.Window && !finished);
        m_openedFromM3Summary.SetActive(from == OpenFrom.M3Summary);
        m_lastLevelFinished.SetActive(finished && from != OpenFrom.M3Summary);

        if (m_dragonSlidePanel != null)
        {
            m_dragonSlidePanel.SetVisible(false, false);
        }

        yield break;
    }

    public override void OnWindowOpened()
    {
        if (!WindowManager.Initialized || !MetaManager.Initialized) return;

        if (m_tle != null)
        {
            if (m_tle.IsRewardPending != null)
            {
                StartCoroutine(RewardSequence(m_tle));
            }
        }
    }

    public override void OnWindowClosed()
    {
        base.OnWindowClosed();

        MetaDispatcher.RemObjectListener(m_tle, OnTLEActiveChanged);

        // Without a context, m_context is the struct default, whose OpenedFrom is Map, so no scene
        // switch happens.
        if (m_context.OpenedFrom == OpenFrom.M3Summary)
        {
            SceneLoader.Instance.SwitchToMeta(SceneLoader.Priority.Default, context: m_context.Match3Context);
        }
    }

    private void OnTLEActiveChanged()
    {
        if (m_tle != null)
        {
            // The window closes on deactivation only in the meta scene and only when no reward is
            // pending, so a pending reward can still be shown.
            if (!m_tle.Active && SceneLoader.Instance.InMeta)
            {
                if (m_tle.IsRewardPending == null)
                {
                    CloseWindow();
                }
            }
        }
    }

    private IEnumerator RewardSequence(MetaTLEWinLevels tle)
    {
        // Closing is blocked for the whole sequence, including close requests from
        // OnTLEActiveChanged.
        m_allowCloseWindow = false;
        yield return new WaitForSeconds(m_delay);
        if (m_progressBar != null)
        {
            // Waits frame by frame until the progress bar has finished animating, so the stages do
            // not play over it.
            while (m_progressBar.IsAnimating)
            {
                yield return null;
            }
        }

        // PlayRewardSequence returns its duration, and the coroutine waits that long before
        // showing the prize.
        float length = m_cakeStages.PlayRewardSequence();
        yield return new WaitForSeconds(length);
        // The prize window is opened before ClaimRewards is called, so it receives the event in
        // its unclaimed state.
        WindowManager.Instance.OpenWindow<MetaWindow_TLECakePrize>(tle);
        tle.ClaimRewards();
        m_allowCloseWindow = true;
    }

    protected override void CloseWindow(object returnValue, bool animate)
    {
        // Close requests made while closing is blocked are dropped, not deferred.
        if (m_allowCloseWindow)
        {
            base.CloseWindow(returnValue, animate);
        }
    }

    #endregion

    #region Inspector editor part

    private bool m_allowCloseWindow = true;

    [SerializeField] private GameObject[] m_openedFromMap;
    [SerializeField] private GameObject[] m_openedFromWindow;
    [SerializeField] private GameObject[] m_openedFromM3Summary;
    [SerializeField] private GameObject[] m_lastLevelFinished;
    [SerializeField] private SlidePanel m_dragonSlidePanel;

    [BoxGroup("Reward sequence"), SerializeField]
    private float m_delay = 1f;

    [BoxGroup("Reward sequence"), SerializeField]
    private SimpleProgressBar m_progressBar;

    [BoxGroup("Reward sequence"), SerializeField]
    private MetaTLEAnimateStagesView m_cakeStages;

    #endregion

    #region Private declarations


    public void OpenContentFinishedWindow()
    {
        // A challenge that was never activated leads to the content-finished information.
        // Otherwise, an active challenge opens its next level and an inactive one opens the
        // challenge-finished window.
        if (!MetaDailyChallengeManager.EarlyInstance.Object.EverActivated)
        {
            WindowManager.EarlyInstance.OpenWindow<MetaWindow_ContentFinishedInformation>();
            return;
        }
        
        if (MetaDailyChallengeManager.EarlyInstance.Object.Active)
        {
            WindowManager.EarlyInstance.OpenWindow<MetaWindow_DailyChallenge>(
                MetaDailyChallengeManager.EarlyInstance.Object.GetNextChallengeLevel());
        }
        else
        {
            WindowManager.EarlyInstance.OpenWindow<MetaWindow_DailyChallengeFinished>();
        }
    }

    private TLECakeContext m_context;
    private MetaTLEWinLevels m_tle;

    public enum OpenFrom
    {
        Map,
        Window,
        M3Summary
    }
    
    public struct TLECakeContext
    {
        public readonly OpenFrom OpenedFrom;
        public readonly Match3LevelContext Match3Context;

        public TLECakeContext(OpenFrom openedFrom, Match3LevelContext match3Context)
        {
            OpenedFrom = openedFrom;
            Match3Context = match3Context;
        }

        /// <summary>
        /// Used when there is no match-3 session to return to, so Match3Context stays null.
        /// </summary>
        public TLECakeContext(OpenFrom openedFrom)
        {
            OpenedFrom = openedFrom;
            Match3Context = null;
        }
    }

    #endregion
}
