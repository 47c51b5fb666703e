/*
 * Shows the restart window after a lost level, reusing the explore window so its explore button
 * starts the level again. The window pulses a heart while open. Any close button or a cancel input
 * marks the player as going back to the map, which happens once the window has closed. On winter
 * event paths, paying to replay first plays ticket fly-to animations and waits for them to end.
 */
using System.Collections;
using AM;
using AM.Utils;
using AM.WindowSystem;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Utils;
using Button = UnityEngine.UI.Button;

namespace LandaBex
{
	[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Level/MetaWindow_LevelRestart.prefab")]
    [StaticPrefabScene("Assets/_Scenes/MetaWindows/Level/MetaWindow_LevelRestart.unity")]
    public class MetaWindow_LevelRestart : MetaWindow_LevelExplore, IInputCancelPriorityHandler 
    {
        [Header("Level restart properties")]
        [SerializeField] private RectTransform m_heartAnimTarget;
        
        [Header("Tickets anim")] 
        [SerializeField] private FlyTo[] m_ticketsFlyTo;
        [SerializeField] private float m_delayAfterFlyTo = 1;
        [SerializeField] private MetaResourceFakeView m_resourceFakeView;
        
        /// <summary>
        /// Set by the close buttons or cancel. OnWindowClosed reads it to decide whether to switch
        /// to the map scene.
        /// </summary>
        private bool m_backToMap = false;

        /// <summary>
        /// Kept so OnWindowClosing can kill the endless heart loop.
        /// </summary>
        private Sequence m_heartSequence;

        public override void OnWindowOpened()
        {
            base.OnWindowOpened();
            
            foreach (var close in CloseButtons)
            {
                close.AddListenerOnClick(BackToMap);
            }
            
            if (m_heartAnimTarget)
            {
                m_heartSequence = DOTween.Sequence().SetEase(Ease.Linear).SetLoops(-1)
                    .Append(m_heartAnimTarget.DOScale(1.25f, 0.1f))
                    .Append(m_heartAnimTarget.DOScale(1f, 0.2f))
                    .Append(m_heartAnimTarget.DOScale(1.25f, 0.1f))
                    .Append(m_heartAnimTarget.DOScale(1f, 0.2f))
                    .Append(m_heartAnimTarget.DOScale(1f, 0.9f));
            }
        }

        public override void OnWindowOpening()
        {
            base.OnWindowOpening();
        }

        private void BackToMap()
        {
            m_backToMap = true;
        }

        /// <summary>
        /// Stops the heart loop and disables the close buttons, so no further presses reach
        /// BackToMap while closing.
        /// </summary>
        public override void OnWindowClosing()
        {
            m_heartSequence?.Kill();
            m_heartSequence = null;
            foreach (var close in CloseButtons)
            {
                close.interactable = false;
            }
        }

        public override void OnWindowClosed()
        {
            base.OnWindowClosed();
            // Closing through the explore button leaves the flag false, so the scene stays as it
            // is and the level restarts instead.
            if (m_backToMap)
            {
                Singleton<SceneLoader>.Instance.SwitchToMeta(SceneLoader.Priority.Default,
                    this.context as Match3LevelContext);
            }
        }

        /// <summary>
        /// Marks the back-to-map choice before the base cancel handling runs.
        /// </summary>
        public override bool OnCancel()
        {
            BackToMap();
            return base.OnCancel();
        }

        /// <summary>
        /// Cancel priority this window reports to the input system.
        /// </summary>
        public int GetCancelPriority() => 5;

        /// <summary>
        /// Plays only on WinterEvent paths, and Explore calls it only when the player can afford
        /// the cost. It shows the cost as a negative change on the fake resource view, then
        /// activates every fly-to and waits for the slowest one plus m_delayAfterFlyTo. For
        /// example, fly times of 0.6 and 0.8 with a delay of 1 give a 1.8 second wait.
        /// </summary>
        protected override IEnumerator PayAnimation()
        {
            if (m_levelView.GetObject().Path.PathType != MetaLevelPathType.WinterEvent)
            {
                yield break;
            }

            if (m_ticketsFlyTo == null) yield break;

            if (m_resourceFakeView != null && Level.Path.ExploreCost != null)
            {
                m_resourceFakeView.AddedValue = -Level.Path.ExploreCost.ClaimCost;
            }
            
            float timer = 0;
            foreach (var flyTo in m_ticketsFlyTo)
            {
                flyTo.SetActiveGameObject(true);
                if (timer < flyTo.GetFlyTime())
                    timer = flyTo.GetFlyTime();
            }
            
            WaitForSeconds forSeconds = new WaitForSeconds(timer+m_delayAfterFlyTo);
            yield return forSeconds;
        }
    }
}
