/*
 * Shows a level's explore window with an explore button, an assisting-dragon display and a dragon
 * path view. Before opening, the window prepares the level's runtime state, its explore tutorial
 * and the UI skin. Pressing explore disables the button, optionally runs a pay animation, and asks
 * the level to explore with the path's explore cost. On success the window closes. On failure it
 * reopens the button and sends the player to a tickets or no-lives window. PayAnimation is an
 * empty virtual hook that subclasses override.
 */
using System;
using System.Collections;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using DG.Tweening;
using MetaModel;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Single = System.Single;

namespace LandaBex
{
    [StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Level/MetaWindow_LevelExplore.prefab")]
    [StaticPrefabScene("Assets/_Scenes/MetaWindows/Level/MetaWindow_LevelExplore.unity")]
    public class MetaWindow_LevelExplore : MetaWindow_LevelBase
    {
        [Header("Level explore properties")]
        [SerializeField] protected Button m_exploreButton;
        [SerializeField] private WindowChangingSkin changingSkin;
        [SerializeField] private Button m_assistingDragonInfoButton;
        [SerializeField] private Timer m_assistingDragonInfoTimer;
        [SerializeField] private MetaDragonExploreView m_dragonView;
        [SerializeField] protected MetaDragonPathView m_dragonPathView;

        public MetaMatch3Level LevelToExplore => Level;
        

        protected override void Start()
        {
            base.Start();
            SetDragonView();
        }
        
        /// <summary>
        /// Returns null, so the window system has nothing to wait on before opening.
        /// </summary>
        public override IEnumerator WindowBeforeOpen()
        {
            if (Level != null)
            {
                Level.PrepareRuntimeState();
                Level.ConnectExploreWindowTutorial();

                if (changingSkin)
                {
                    changingSkin.Change(Level.UiSkinName);
                }
            }

            return null;
        }
        
        public override void OnWindowOpened()
        {
            // Explore runs as a coroutine on this window, so its frame wait and pay animation can
            // finish before the cost is spent.
            if (m_exploreButton)
                m_exploreButton.onClick.AddListener(() => StartCoroutine(Explore()));
            if(m_assistingDragonInfoButton)
                m_assistingDragonInfoButton.onClick.AddListener(() => AssistingDragonInfo());
        }
        
        private void SetDragonView()
        {
            // The cast is null when the selected dragon is not a MetaNPCDragon. In that case
            // UpdateAssistingDragon receives null, because the check uses the uncast value.
            var dragon = DragonSelector.Instance.SelectedDragon(Level) as MetaNPCDragon;
            if (DragonSelector.Instance.SelectedDragon(Level) != null && m_dragonView != null)   
                m_dragonView.UpdateAssistingDragon(dragon);
        }

        public override void OnWindowOpening()
        {
            base.OnWindowOpening();
            var dragon = DragonSelector.Instance.SelectedDragon(Level) as MetaNPCDragon;
            if(DragonSelector.Instance.SelectedDragon(Level)!=null && m_dragonPathView!=null)
                m_dragonPathView.SetObject(dragon, true);
        }

        private void SetExploreButtonInteractable(bool active)
        {
            m_exploreButton.interactable = active;
        }

        /// <summary>
        /// Exits at once when no level resolves from the context. Otherwise the button stays
        /// disabled until the explore attempt fails.
        /// </summary>
        private IEnumerator Explore()
        {
            if (Level == null) yield break;

            SetExploreButtonInteractable(false);
            
            // Booster tutorial levels and challenge paths wait one frame before paying or
            // exploring.
            if (Level.IsBoosterTutorialLevel || Level.Path.PathType == MetaLevelPathType.Challenge)
            {
                yield return Observable.NextFrame().ToYieldInstruction();
            }

            // The pay animation plays only when a cost resource exists and the player holds at
            // least ClaimCost of it. Level.Explore still decides whether exploring succeeds.
            if (Level.Path.ExploreCost != null && Level.Path.ExploreCost.CostResource != null &&
                Level.Path.ExploreCost.CostResource.GetController().Count() >= Level.Path.ExploreCost.ClaimCost)
            {
                yield return PayAnimation();
            }
            
            if (Level.Explore(Level.Path.ExploreCost))
            {
                CloseWindow();
            }
            else
            {
                SetExploreButtonInteractable(true);
                // A failed explore opens the tickets window only for a ticket-priced path. Every
                // other failure, including a path without an explore cost, opens the no-lives
                // window.
                if (Level.Path.ExploreCost != null &&
                    Level.Path.ExploreCost.CostResource.Type == MetaResourceType.Tickets)
                {
                    Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_GetTickets>();
                }
                else
                {
                    Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_NoMoreLives>();
                }
            }
        }
        
         /// <summary>
         /// Each press toggles the info timer: it stops a running timer and starts a stopped one.
         /// </summary>
         private void AssistingDragonInfo()
        {
            if (m_assistingDragonInfoTimer != null)
            {
                if (m_assistingDragonInfoTimer.TimerWorking)
                {
                    m_assistingDragonInfoTimer.StopTimer();
                }
                else
                {
                    m_assistingDragonInfoTimer.StartTimer();
                }
            }
        }
         
         public override void OnWindowClosing()
         {
             base.OnWindowClosing();
             if (m_dragonPathView!=null)
             {
                 m_dragonPathView.CleanUp();
             }
         }
         
         /// <summary>
         /// Empty hook that Explore waits on before spending the cost. Subclasses override it to
         /// animate the payment.
         /// </summary>
         protected virtual IEnumerator PayAnimation()
         {
             yield break;
         }
         
    }
}
