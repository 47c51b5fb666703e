/*
 * Shows a quit-level confirmation with a pulsing heart and a quit button. Quitting during normal
 * play records the moves used and loses the level. The game then returns to the map (for a
 * challenge path that has run out of lives) or opens the restart window. If the initial meta flow
 * has not finished, quitting opens the quit-game window instead. The window closes itself after
 * either path, but not when one of its null checks fails.
 */
using System;
using AM;
using AM.WindowSystem;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using MetaModel;
using UnityEngine.Serialization;

namespace LandaBex
{
    [StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Level/MetaWindow_LevelQuit.prefab")]
    [StaticPrefabScene("Assets/_Scenes/MetaWindows/Level/MetaWindow_LevelQuit.unity")]
    public class MetaWindow_LevelQuit : LandaBexWindow
    {
        [Header("Level quit properties")]
        [SerializeField] private UnityEngine.UI.Button m_quitButton;
        [SerializeField] private RectTransform m_heartAnimTarget;
        public override void OnWindowOpened()
        {
            base.OnWindowOpened();
            
            if (m_quitButton)
                m_quitButton.onClick.AddListener(() => QuitLevel());
            
            if (m_heartAnimTarget)
            {
                // One loop lasts 1.5 seconds: two quick beats of 0.1s up to scale 1.25 and 0.2s
                // back, then 0.9s held at scale 1. SetLoops(-1) repeats it without end.
                DOTween.Sequence().SetEase(Ease.Linear).SetLoops(-1)
                    .Append(m_heartAnimTarget.DOScale(1.25f, 0.1f))
                    .Append(m_heartAnimTarget.DOScale(1f, 0.2f))
                    .Append(m_heartAnimTarget.DOScale(1.25f, 0.1f))
                    .Append(m_heartAnimTarget.DOScale(1f, 0.2f))
                    .Append(m_heartAnimTarget.DOScale(1f, 0.9f));
            }
        }

        /// <summary>
        /// Any missing singleton or context logs an error and returns before CloseWindow, leaving
        /// the window open.
        /// </summary>
        private void QuitLevel()
        {
            if(MetaInitialFlow.Instance==null)
            {
                Debug.LogError("MetaWindow_LevelQuit: MetaInitialFlow.Instance is null");
                return;
            }
            if(Singleton<WindowManager>.Instance==null)
            {
                Debug.LogError("MetaWindow_LevelQuit: WindowManager.Instance is null");
                return;
            }
            
            if (MetaInitialFlow.Instance.CurrentState == MetaInitialFlowState.Finished)
            {
                if(Singleton<SceneLoader>.Instance==null)
                {
                    Debug.LogError("MetaWindow_LevelQuit: SceneLoader.Instance is null");
                    return;
                }
                
                // The level context comes from the scene loader, not from this window's own
                // context.
                Match3LevelContext levelContext = Singleton<SceneLoader>.Instance.Context as Match3LevelContext;
                if (levelContext==null)
                {
                    Debug.LogError("MetaWindow_LevelQuit: context is null");
                    return;
                }
                
                if (levelContext.metaLevel==null)
                {
                    Debug.LogError("MetaWindow_LevelQuit: context.metaLevel is null");
                    return;
                }
                
                // Moves used are derived from what is left. For example, MovesCount 30 and
                // MovesLeft 12 record 18 before the loss is reported.
                levelContext.movesUsed = levelContext.metaLevel.MovesCount - levelContext.metaLevel.MovesLeft;
                levelContext.metaLevel.Lose(levelContext);
            
                // A challenge path whose daily challenge has no lives left goes straight back to
                // the map with the context. Other paths get the restart window with the same
                // context.
                if (levelContext.metaLevel.Path.PathType == MetaLevelPathType.Challenge &&
                    Singleton<MetaDailyChallengeManager>.Instance.Object.NoMoreLives)
                {
                    Singleton<SceneLoader>.Instance.SwitchToMeta(SceneLoader.Priority.Default, levelContext);
                }
                else
                {
                    Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_LevelRestart>(levelContext);
                }
            }
            else
            {
                // Opens the quit-game window only if one is not already open, so repeated presses
                // do not stack copies.
                if (Singleton<WindowManager>.Instance.GetOpenWindow<MetaWindow_QuitGame>() == null)
                {
                    Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_QuitGame>();
                }
            }
            
           CloseWindow();
        }
    }
}
