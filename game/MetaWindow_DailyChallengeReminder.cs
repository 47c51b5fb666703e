/*
 * Shows a daily challenge reminder whose button swaps this window for the daily challenge window
 * at the next level.
 */
using AM.WindowSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

using AM;
using AM.LazySystem;
using AM.MetaSystem;
using UniRx;
using MetaModel;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/MetaWindow_DChReminder.prefab"), StaticPrefabScene("Assets/_Scenes/MetaWindows/Events/MetaWindow_DChReminder.unity")]
public class MetaWindow_DailyChallengeReminder : LandaBexWindow
{

    [SerializeField] Button m_challengeButton = null;
    [SerializeField] MetaDailyChallengeChestListView m_challengeView = null;

    public override void OnWindowOpened()
    {
        if (m_challengeButton)
        {
            // The listener is added each time the window opens, not once.
            m_challengeButton.onClick.AddListener(OnChallengeButtonClick);
        }
    }

    private void OnChallengeButtonClick()
    {
        if (m_challengeView != null)
        {
            var dc = m_challengeView.GetObject();

            // Does nothing when the view or its challenge object is missing; otherwise this window
            // closes before the challenge window opens with the level.
            if (dc != null)
            {
                var level = dc.GetNextChallengeLevel();
                WindowManager.Instance.CloseWindow(this);
                WindowManager.Instance.OpenWindow<MetaWindow_DailyChallenge>(level);
            }
        }
    }
}
