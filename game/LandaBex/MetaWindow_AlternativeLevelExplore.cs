/*
 * Shows the explore window for a level on a multi-level path, adding a progress bar, path-complete
 * and path-incomplete groups, a prize preview and the one-time path prize on top of the base
 * explore window. On opening, the window records whether the path is finished but unclaimed, then
 * sets the progress bar. The prize is granted either at once or when the bar's animation
 * completes. If the prize was still pending when the window opened, a final effect plays, the
 * prize window opens, and only then may this window close. The two cheat entry points close the
 * window, win one or all remaining levels on later frames, and reopen it without animation.
 */
using System;
using System.Collections;
using System.Linq;
using AM;
using AM.AudioSystem;
using AM.MetaSystem;
using AM.Utils;
using AM.WindowSystem;
using MetaModel;
using UniRx;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LandaBex
{
    [StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Level/MetaWindow_AlternativeLevelExplore.prefab")]
    [StaticPrefabScene("Assets/_Scenes/MetaWindows/Level/MetaWindow_AlternativeLevelExplore.unity")]
    public class MetaWindow_AlternativeLevelExplore : MetaWindow_LevelExplore
    {
        [Header("Alternative level explore properties")]
        [SerializeField] private SimpleProgressBar m_progressBar;
        [SerializeField] private float m_finalEffectDuration = 1.0f;
        [SerializeField] private GameObject m_finalEffect;
        [SerializeField] private AudioSample m_finalEffectSound;
        [SerializeField] private GameObject[] m_pathCompleteGroup;
        [SerializeField] private GameObject[] m_pathIncompleteGroup;
        [SerializeField] private GameObject m_FinishedHeader;
        [SerializeField] private MetaContainer m_skinPrizeContainer;
        [SerializeField] private MetaContainer m_coinPrizeContainer;
        [SerializeField] private MetaContainer m_otherPrizeContainer;
        
        /// <summary>
        /// Set at opening only when the path is finished and its prize unclaimed. While it is true,
        /// the CloseWindow override refuses to close, so the final effect can run first.
        /// </summary>
        private bool m_needClaimPrize = false;
        
        public override void OnWindowOpening()
        {
            base.OnWindowOpening();
            var path = Level.Path;
            // Must be decided before SetProgress, because SetProgress can call CheckForPrize
            // synchronously, and CheckForPrize reads this flag to choose whether to play the final
            // effect.
            if (path.IsFinished && !path.PrizeClaimed)
            {
                m_needClaimPrize = true;
            }
            if (context is MetaAlternativeLevelExploreContext context1)
            {
                SetProgress(context1.AnimateProgressBar);
            }
            else
            {
                SetProgress(false);
            }

            foreach (var g in m_pathCompleteGroup)
            {
                // Reads the path state after SetProgress, so a prize claimed just above does not
                // change which group is shown.
                g.SetActive(Level.Path.IsFinished);
            }
            
            foreach (var g in m_pathIncompleteGroup)
            {
                g.SetActive(!Level.Path.IsFinished);
            }
            
            // Runs after base.OnWindowOpening, so the dragon set here from Path.PredefinedDragon
            // replaces the selected dragon that the base class put into m_dragonPathView.
            SetPrizePreview();
            
            if (m_dragonPathView != null)
            {
                m_dragonPathView.SetObject(Level.Path.PredefinedDragon, true);
            }

            // When the prize was claimed synchronously in SetProgress, PrizeClaimed is already
            // true here. This block therefore runs only while the claim waits on the progress bar
            // animation, showing the finished header in place of the complete group.
            if (Level.Path.IsFinished && !Level.Path.PrizeClaimed)
            {
                foreach (var g in m_pathCompleteGroup)
                {
                    g.SetActive(false);
                }

                m_FinishedHeader.SetActive(true);
            }
        }

        public override void OnWindowClosed()
        {
            base.OnWindowClosed();
            if (m_progressBar != null)
            {
                // Detaches the handler that SetProgress attached for animated opens, so a later
                // animation on a reused bar does not claim the prize.
                m_progressBar.AnimationCompleted -= CheckForPrize;
            }
        }

        /// <summary>
        /// Without a bar, and in the non-animated case, the prize check runs immediately. When
        /// animating, it is deferred to the bar's AnimationCompleted event.
        /// </summary>
        private void SetProgress(bool animate)
        {
            if (m_progressBar == null)
            {
                CheckForPrize();
                return;
            }
            
            // Total levels on this path, counted as all MetaMatch3Level objects whose Path is this
            // level's path.
            int levelsCount = AM.Singleton<MetaManager>.Instance.FindObjects<MetaMatch3Level>()
                .Where((p) => p.Path == Level.Path).ToList().Count;
            
            if (!animate)
            {
                CheckForPrize();
            }
            else
            {
                m_progressBar.AnimationCompleted += CheckForPrize;
            }
            
            // Example: with 10 levels and CurrLevelNumber 4, the bar first snaps to 2/10 = 0.2,
            // then moves to 3/10 = 0.3, animated when requested. At CurrLevelNumber 1 or 2 the
            // snap is skipped and only 0 or 0.1 is set.
            if (Level.Path.CurrLevelNumber - 2 > 0)
            {
                m_progressBar.SetProgress((Level.Path.CurrLevelNumber - 2) / (float)levelsCount, false);
            }
            
            m_progressBar.SetProgress((Level.Path.CurrLevelNumber - 1) / (float)levelsCount, animate);
        }

        /// <summary>
        /// Sorts each prize content item into one of three preview containers. NPC skins go first,
        /// coin resources go to the coin container (as the resource itself), and everything else
        /// goes to the other container. A null prize leaves all three untouched.
        /// </summary>
        private void SetPrizePreview()
        {
            var prize = Level.Path.Prize;
            if (prize == null) return;

            foreach (MetaProductContent productContent in prize.Content)
            {
                var res = productContent.ValueObject as MetaResource;
                if (productContent.ValueObject is MetaNPCSkin)
                {
                    m_skinPrizeContainer.Add(productContent);
                }
                else if (res != null && res.Type == MetaResourceType.Coins)
                {
                    m_coinPrizeContainer.Add(res);
                }
                else
                {
                    m_otherPrizeContainer.Add(productContent);
                }
            }
        }

        /// <summary>
        /// Marks the prize claimed before purchasing it, so a second call, for example from both
        /// the immediate and the animation path, finds PrizeClaimed true and grants nothing more.
        /// </summary>
        private void CheckForPrize()
        {
            var path = Level.Path;
            
            if (path.IsFinished && !path.PrizeClaimed)
            {
                path.PrizeClaimed = true;
                Singleton<ProductsController>.Instance.Purchase(path.Prize, 1);
                // The prize is granted whether or not the flag is set. The flag only decides
                // whether the final effect and prize window follow.
                if (m_needClaimPrize)
                    MainThreadDispatcher.StartCoroutine(FinalEffect());
            }
        }

        /// <summary>
        /// Plays the sound, shows the effect object, and waits m_finalEffectDuration seconds. It
        /// then opens the prize window for the path read before the wait, and closes this window.
        /// </summary>
        private IEnumerator FinalEffect()
        {
            MetaLevelPath path = Level.Path;
            AudioManager.PlayOnce(m_finalEffectSound);
            if (m_finalEffect != null)
            {
                m_finalEffect.SetActive(true);
            }
            yield return new WaitForSeconds(m_finalEffectDuration);
            
            Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_AlternativePathPrize>(path);
            
            // Cleared before CloseWindow, because the override of CloseWindow(object, bool)
            // returns early while the flag is set.
            m_needClaimPrize = false;
            CloseWindow();
        }

        protected override void CloseWindow(object returnValue, bool animate)
        {
            if (m_needClaimPrize) return;
            base.CloseWindow(returnValue, animate);
        }

        /// <summary>
        /// Debug action that closes the window and, on later frames, wins the current level and
        /// reopens the window. It does nothing without an alternative explore context or on an
        /// already finished path.
        /// </summary>
        public void CheatSkip()
        {
            if (context is not MetaAlternativeLevelExploreContext metaAlternativeLevelExploreContext) return;
            
            if (metaAlternativeLevelExploreContext.Path.IsFinished)
            {
                Debug.LogWarning("Path already finished!");
                return;
            }
            
            CloseWindow();
            
            MainThreadDispatcher.StartUpdateMicroCoroutine(
                    SkipOneAndShow(metaAlternativeLevelExploreContext.Level, metaAlternativeLevelExploreContext.Path));
        }
        
        private IEnumerator SkipOneAndShow(MetaMatch3Level level, MetaLevelPath path)
        {
            if (!Singleton<WindowManager>.Initialized)
            {
                yield break;
            }

            var wm = Singleton<WindowManager>.Instance;
            // Waits one frame at a time until the closed explore window is no longer reported
            // open, so the reopened window is a fresh instance.
            while (wm.GetOpenWindow<MetaWindow_AlternativeLevelExplore>() != null)
            {
                yield return null;
            }
            
            if (level != null && !level.Finished)
            {
                level.Win(new Match3LevelContext
                {
                    metaLevel = level,
                    movesUsed = 0,
                    seed = SeedController.GetSeed(level),
                });
                yield return null;
            }
            
            // Opening without animation makes the new window claim any prize at once. When
            // CurrLevel evaluates false, as on a path with no current level left, the window shows
            // the path's last level instead.
            wm.OpenWindow<MetaWindow_AlternativeLevelExplore>(new MetaAlternativeLevelExploreContext
            {
                Path = path,
                Level = path.CurrLevel ? path.CurrLevel : path.LastPathLevel,
                AnimateProgressBar = false,
            });
        }
        
        public void CheatComplete()
        {
            if (context is not MetaAlternativeLevelExploreContext metaAlternativeLevelExploreContext) return;
            
            if (metaAlternativeLevelExploreContext.Path.IsFinished)
            {
                Debug.LogWarning("Path already finished!");
                return;
            }
            
            CloseWindow();

            MainThreadDispatcher.StartUpdateMicroCoroutine(Complete(metaAlternativeLevelExploreContext.Path));
        }
        
        /// <summary>
        /// Wins the current level on each pass, one frame apart, until the path is finished, the
        /// current level is missing or already finished, or 100 passes have run.
        /// </summary>
        private IEnumerator Complete(MetaLevelPath path)
        {
            if (!Singleton<WindowManager>.Initialized)
            {
                yield break;
            }

            var wm = Singleton<WindowManager>.Instance;
            while (wm.GetOpenWindow<MetaWindow_AlternativeLevelExplore>() != null)
            {
                yield return null;
            }

            int tryCount = 100;
            while (!path.IsFinished && tryCount > 0)
            {
                var level = path.CurrLevel;
                if (level == null || level.Finished)
                {
                    break;
                }

                level.Win(new Match3LevelContext
                {
                    metaLevel = level,
                    movesUsed = 0,
                    seed = SeedController.GetSeed(level),
                });
                tryCount--;
                yield return null;
            }

            // Reopens on the last level without animation, so a now finished path has its prize
            // claimed and the final effect started during opening.
            wm.OpenWindow<MetaWindow_AlternativeLevelExplore>(new MetaAlternativeLevelExploreContext
            {
                Path = path,
                Level = path.LastPathLevel,
                AnimateProgressBar = false,
            });
        }
    }
}
