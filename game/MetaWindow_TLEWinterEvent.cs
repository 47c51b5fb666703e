/*
 * Winter event window that drives the island camera, the decoration previews, the HUD right panel,
 * the sky and reward claims for the first MetaTLEWinterEvent in the MetaManager. WindowBeforeOpen
 * builds the camera helper, initializes the preview and variant views, and subscribes to variant
 * interactions and to the event's cut scenes. WindowOpeningAnim waits for any scene-loader
 * projection, switches into winter mode either through a timed fade or at once, scrolls to the
 * first locked variant, and then plays a pending reward. Closing fades back to the day sky with
 * previews off, and OnWindowClosed lifts the camera restriction and resets the HUD. Most waits
 * stop after five seconds, so the sequence moves on even if an animation never finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.Utils;
using AM.WindowSystem;
using DG.Tweening;
using JetBrains.Annotations;
using MetaModel;
using Sirenix.OdinInspector;
using UniRx;
using UniRx.Async;
using Unity.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/MetaWindow_TLEWinterEvent.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Events/MetaWindow_TLEWinterEvent.unity")]
public sealed class MetaWindow_TLEWinterEvent : LandaBexWindow
{
    #region Fields
    
    [SerializeField] private MetaScrollAnimationView m_scrollAnimationView;
    [SerializeField] private MetaFullScreenFadeView m_fadeAnimation;
    [SerializeField] private MetaTLEWinterEventDecorationsPreviewView m_decorationsPreviewView;
    [SerializeField, FormerlySerializedAs("m_listView")] private MetaTLEVariantsView m_view;
    /// <summary>
    /// Shared HUD config that ShowRightPanel changes in place before passing it to the HUD.
    /// </summary>
    [SerializeField, Required] private CanvasScreenHUDConfig m_hudConfig;
    [SerializeField] private GameObject m_background;
    [SerializeField, Required, InlineEditor(InlineEditorObjectFieldModes.Boxed), Header("Camera settings")]
    private MetaCameraProfile m_islandCameraProfile;
    [SerializeField, Required, InlineEditor(InlineEditorObjectFieldModes.Boxed)]
    private MetaCameraProfile m_islandZoomOutCameraProfile;
    [SerializeField, Required, InlineEditor(InlineEditorObjectFieldModes.Boxed)]
    private MetaCameraProfile m_decorationCameraProfile;
    
    #pragma warning restore 0649
    
    /// <summary>
    /// Subject handed to m_view in WindowBeforeOpen; the variant interactions pushed into it are
    /// handled by HandleDecorationInteraction.
    /// </summary>
    private readonly Subject<SelectionCtx> m_onVariantInteraction = new Subject<SelectionCtx>();
    
    private MetaTLEWinterEvent m_tle;
    private CanvasScreenHUD m_hud;
    /// <summary>
    /// Built in WindowBeforeOpen; the other methods use it without creating it, so they depend on
    /// that step having run.
    /// </summary>
    private MetaTLEWinterEventCameraHelper m_camHelper;
    
    #endregion


    #region Window implementation

    public override IEnumerator WindowBeforeOpen()
    {
        // The zoom-out profile passes only its ZoomProfile, while the decoration and island
        // profiles are passed whole.
        m_camHelper = new MetaTLEWinterEventCameraHelper
        (
            decorationCameraProfile: m_decorationCameraProfile,
            islandCameraProfile: m_islandCameraProfile,
            islandZoomOutCameraProfile: m_islandZoomOutCameraProfile.ZoomProfile
        );
        
        // The cast gives null when the manager's HUD is another type; ShowRightPanel checks for
        // that case.
        m_hud = CanvasScreenManager.Instance.HUD as CanvasScreenHUD;
        
        m_decorationsPreviewView.Init(m_camHelper, m_hud);
        
        m_view.Init(m_onVariantInteraction);
        
        // First throws if no MetaTLEWinterEvent exists, unlike the FirstOrDefault lookup in the
        // popup window.
        m_tle = MetaManager.EarlyInstance.FindObjects<MetaTLEWinterEvent>().First();
        
        // AddTo(this) disposes the subscription together with this window component.
        m_onVariantInteraction
            .Subscribe(HandleDecorationInteraction)
            .AddTo(this);

        // Without the queue manager or the event's cut scene list, no cut scene subscription is
        // made, so cut scenes never toggle the slide panels.
        if (!CutSceneQueueManager.Initialized || m_tle.AllCutScenes == null)
        {
            yield break;
        }
        
        // Only cut scenes that belong to this event and are Triggered or Finished reach
        // HandleCutScenes.
        CutSceneQueueManager.EarlyInstance
            .CutScenes
            .Where(c => c.State == MetaQueueableCutScene.CutSceneState.Triggered
                     || c.State == MetaQueueableCutScene.CutSceneState.Finished)
            .Where(c => m_tle.AllCutScenes.Contains(c))
            .Subscribe(HandleCutScenes)
            .AddTo(this);
    }

    public override IEnumerator WindowOpeningAnim()
    {
        // Runs the async body as a coroutine so the window system can yield on the opening
        // animation.
        return UniTask.ToCoroutine
        (
            async () =>
            {
                #region Waiting for projection to be active if any
                
                // if a projection was just launched
                if (SceneLoader.Instance.IsVisible)
                {
                    // Try to setup initial camera position
                    m_camHelper.FocusOnIsland();
                    
                    // then waiting for projection
                    await UniTask
                        .WaitWhile(() => SceneLoader.Instance.IsVisible)
                        .TimeoutWithoutException(TimeSpan.FromSeconds(5));
                }
                
                // Slide panels start hidden with no animation; HandleCutScenes can show them again
                // when one of this event's cut scenes finishes.
                SetSlidePanelsVisible(false, false);
                
                #endregion
                
                #region General

                // The base opening animation starts here and is awaited later together with any
                // fade timer.
                var mainWindowOpenTask = base.WindowOpeningAnim().ToUniTask();

                var toWaitTasks = new List<UniTask>
                {
                    mainWindowOpenTask
                };
                
                #endregion
                
                
                #region Fade sequence
                
                // Stays null unless the fade path runs; the last wait of the method checks it.
                Sequence fadeAnimation = null;
                
                // The fade path runs only when a fade view is set and the window context is the
                // boolean true; a null, false or non-bool context switches to winter mode at once.
                if (m_fadeAnimation != null && base.context is bool closeHud && closeHud)
                {
                    fadeAnimation = m_fadeAnimation.PlayFadeAnimation();
                    
                    // All three timers count from now: decorations switch on at
                    // BeforeFadeComplete, OnBlackScreen runs at FadeDuration, and the zoom-out
                    // starts at AfterFadeComplete. With 0.4, 0.5 and 0.8 seconds, the order is
                    // decorations, black screen, then zoom.
                    Observable
                        .Timer(TimeSpan.FromSeconds(m_fadeAnimation.BeforeFadeComplete))
                        .Subscribe(_ =>
                        {
                            SwitchDecorations(true);
                        })
                        .AddTo(this);
                    
                    var fadeAwaiter = Observable
                        .Timer(TimeSpan.FromSeconds(m_fadeAnimation.FadeDuration))
                        .ToUniTask();
                    
                    // Only the FadeDuration timer joins the awaited tasks; the other two timers
                    // run on their own.
                    toWaitTasks.Add(fadeAwaiter);

                    fadeAwaiter
                        .GetAwaiter()
                        .OnCompleted(() => OnBlackScreen(true));
                    
                    Observable
                        .Timer(TimeSpan.FromSeconds(m_fadeAnimation.AfterFadeComplete))
                        .Subscribe(_ =>
                        {
                            m_camHelper.ZoomOutIsland().Forget();
                        })
                        .AddTo(this);
                }
                else
                {
                    // With no fade, winter mode applies at once: previews turn on, the camera is
                    // restricted with no decoration, the zoom-out starts and the right panel is
                    // shown.
                    m_tle.ActivateDecorationsPreview(true);
                    
                    m_camHelper.SetRestrictMovement(true, null);
                 
                    m_camHelper.ZoomOutIsland().Forget();
                    
                    ShowRightPanel();
                }
                
                #endregion
                
                
                #region Scroll to the locked decoration anim

                // Scrolls the list container toward the position that FindFirstLockedDecoration
                // returns.
                if (m_scrollAnimationView != null)
                {
                    m_scrollAnimationView.PlayAnimation(FindFirstLockedDecoration, 1f);
                }

                #endregion

                
                #region Awaiting animations

                // Waits for the base animation and, on the fade path, the FadeDuration timer,
                // stopping after five seconds.
                await UniTask
                    .WhenAll(toWaitTasks)
                    .TimeoutWithoutException(TimeSpan.FromSeconds(5));

                #endregion
                

                #region Post-opening logic

                // If any of these managers is no longer initialized, the post-opening steps are
                // skipped and the background stays visible.
                if
                (
                    !WindowManager.Initialized
                    || !MetaManager.Initialized
                    || !WindowQueueManager.Initialized
                )
                {
                    return;
                }

                Utils.Helpers.SetActive(m_background, false);
                
                if (m_tle == null)
                {
                    return;
                }
                
                // A value in IsRewardPending is an index into Variants and Decorations. After a
                // one-second pause, the reward sequence is awaited for at most five seconds. The
                // restriction is then reapplied with no decoration, replacing the
                // decoration-specific one that RewardSequence set.
                if (m_tle.IsRewardPending.HasValue)
                {
                    await UniTask.Delay(TimeSpan.FromSeconds(1));
                    
                    await RewardSequence(m_tle, m_tle.IsRewardPending.Value)
                        .TimeoutWithoutException(TimeSpan.FromSeconds(5));
                    
                    m_camHelper.SetRestrictMovement(true, null);
                }
                else if (m_tle.IsTutorialFinished)
                {
                    IgnoreByQueueDelay();
                }

                // On the fade path, also waits up to five seconds for the DOTween fade sequence to
                // stop playing.
                if (fadeAnimation != null)
                {
                    await UniTask
                        .WaitUntil(() => fadeAnimation == null || !fadeAnimation.IsPlaying())
                        .TimeoutWithoutException(TimeSpan.FromSeconds(5));
                }
                
                #endregion
            }
        );
    }

    /// <summary>
    /// Claims and builds the reward at rewardIndex, which must be valid for both Variants and
    /// Decorations. The camera is restricted to the decoration and focused on it before
    /// ClaimRewards. The reward variant is then highlighted, selected and built, and the method
    /// waits until the decoration leaves the Building state.
    /// </summary>
    private async UniTask RewardSequence(MetaTLEWinterEvent tle, int rewardIndex)
    {
        var reward = tle.Variants[rewardIndex];
        var decoration = tle.Decorations[rewardIndex];
        m_camHelper.SetRestrictMovement(true, decoration);
        
        await m_camHelper.FocusOnDecoration(decoration);
        tle.ClaimRewards();
        
        decoration.HighlightVariant(reward);
        
        decoration.SelectVariant();
        
        decoration.StartBuilding();
        
        // This wait has no timeout of its own; the caller stops waiting after five seconds.
        await UniTask.WaitUntil(() => decoration.DecorationState != MetaDecoration.State.Building);
        
        // Index 0 plays the decoration cut scene and sets ignoredByQueue one second after the
        // queue first reports a Finished cut scene. Any other index tries the completion cut scene
        // and starts the one-second delay at once.
        if (rewardIndex == 0)
        {
            tle.PlayDecorationCutScene();
            
            CutSceneQueueManager.Instance.CutScenes
                .Where(c => c.State == MetaQueueableCutScene.CutSceneState.Finished)
                .Take(1)
                .Subscribe(_ => IgnoreByQueueDelay());
            
            return;
        }
        
        tle.PlayCompleteCutSceneIfPossible();
        IgnoreByQueueDelay();
    }
    #region On Start Helpers

    /// <summary>
    /// Turns the event's decoration previews on for winter mode and off otherwise; it runs from the
    /// fade timers, the closing fade and OnWindowClosed.
    /// </summary>
    private void SwitchDecorations(bool winterModeActive)
    {
        if (winterModeActive)
        {
            m_tle.ActivateDecorationsPreview(true);
        }
        else
        {
            m_tle.DeactivateDecorationsPreview(false);
        }
    }

    /// <summary>
    /// Applies the mode change while the fade covers the screen. For winter mode it shows the right
    /// panel, restricts the camera and focuses the island; for false it only lifts the restriction.
    /// In both cases the sky switches, night for winter and day otherwise, if the background
    /// controller exists.
    /// </summary>
    private void OnBlackScreen(bool winterModeActive)
    {
        if (winterModeActive)
        {
            ShowRightPanel();
        }
        
        m_camHelper?.SetRestrictMovement(winterModeActive);

        if (winterModeActive)
        {
            m_camHelper?.FocusOnIsland();
        }

        if (MetaBackgroundController.Instantiated)
        {
            MetaBackgroundController.EarlyInstance
                .SwitchTo(winterModeActive ? MetaBackgroundController.Skies.Night : MetaBackgroundController.Skies.Day);
        }
    }

    /// <summary>
    /// Does nothing if the HUD is not a CanvasScreenHUD or the config is unset.
    /// </summary>
    private void ShowRightPanel()
    {
        if (m_hud == null || m_hudConfig == null)
        {
            return;
        }
        
        m_hudConfig.RightPanelMode = CanvasScreenHUD.RightPanelMode.Default;
        m_hud.UpdateView(m_hudConfig);
    }

    #endregion

    /// <summary>
    /// While the event tutorial is unfinished, cancel returns true without acting. An open
    /// decorations preview is closed instead of the window. Only otherwise does the base decide.
    /// </summary>
    public override bool OnCancel()
    {
        if (m_tle != null && !m_tle.IsTutorialFinished)
        {
            return true;
        }
        
        if (m_decorationsPreviewView != null && m_decorationsPreviewView.IsPreviewActive)
        {
            m_decorationsPreviewView.ToggleDecorationsPreview(false).Forget();
            return true;
        }
        
        return base.OnCancel();
    }

    public override IEnumerator WindowClosingAnim()
    {
        return UniTask.ToCoroutine
        (
            async () =>
            {
                #region Fade sequence
                
                Sequence fadeAnimation = null;
                
                // With a fade view, the black-screen and decoration switches back to day mode run
                // at FadeDuration seconds; without one, previews turn off at once.
                if (m_fadeAnimation != null)
                {
                    fadeAnimation = m_fadeAnimation.PlayFadeAnimation();
                                        
                    Observable
                        .Timer(TimeSpan.FromSeconds(m_fadeAnimation.FadeDuration))
                        .Subscribe(_ =>
                        {
                            OnBlackScreen(false);
                            SwitchDecorations(false);
                        })
                        .AddTo(this);
                }
                else
                {
                    m_tle.DeactivateDecorationsPreview(false);
                }
                
                #endregion
            
                #region Awaiting animations

                // Waits for both the fade sequence and the base closing animation, stopping after
                // five seconds.
                await UniTask.WhenAll
                (
                    UniTask.WaitUntil(() => fadeAnimation == null || !fadeAnimation.IsPlaying()),
                    base.WindowClosingAnim().ToUniTask()
                )
                .TimeoutWithoutException(TimeSpan.FromSeconds(5));

                #endregion
            }
        );
    }

    /// <summary>
    /// Restores free camera movement and the default HUD, and turns previews off again even if the
    /// closing fade already did, before the base close handling runs.
    /// </summary>
    public override void OnWindowClosed()
    {
        m_camHelper.SetRestrictMovement(false);
        
        m_hud.ResetToDefault();
        
        SwitchDecorations(false);
        
        base.OnWindowClosed();
    }

    /// <summary>
    /// Sets the inherited ignoredByQueue flag one second after the call, through a timer.
    /// </summary>
    private void IgnoreByQueueDelay()
    {
        Observable
            .Timer(TimeSpan.FromSeconds(1))
            .Subscribe(_ => ignoredByQueue = true);
    }

    #endregion
    
    
    /// <summary>
    /// Looks only at direct children of the container. Returns the position of the first child
    /// whose MetaContext holds a never-purchased variant, or Vector3.zero when none is found.
    /// </summary>
    private Vector3 FindFirstLockedDecoration(GameObject container)
    {
        var first = container
            .Children()
            .OfComponent<MetaContext>()
            .Where(ctx => ctx.GetObject() is MetaDecorationVariant)
            .FirstOrDefault(ctx => !((MetaDecorationVariant) ctx.GetObject()).EverPurchased);

        return first == null ? Vector3.zero : first.transform.position;
    }

    /// <summary>
    /// Ignores the call for a null decoration, a missing scroll view or an open preview. Otherwise
    /// the camera focuses on the decoration and the list scrolls to the first child whose variant
    /// belongs to it. When the scroll completes, that child's interact view plays its animation.
    /// </summary>
    public void OnDecorationInteractFromMap(MetaDecorationWithVariants decoration, GameObject view)
    {
        if (decoration == null || m_scrollAnimationView == null || m_decorationsPreviewView.IsPreviewActive)
        {
            return;
        }
        // Set inside the scroll-target lambda so the completion callback can reach the matching
        // child's view.
        MetaDecorationVariantInteractView animView = null;
        
        m_camHelper.FocusOnDecoration(decoration).Forget();

        m_scrollAnimationView.PlayAnimation
        (
            container =>
            {
                var first = container
                    .Children()
                    .OfComponent<MetaContext>()
                    .Where(ctx => ctx.GetObject() is MetaDecorationVariant)
                    .FirstOrDefault(ctx => decoration.Variants.Contains((MetaDecorationVariant) ctx.GetObject()));

                // With no matching child, the scroll targets the origin and animView stays null,
                // so nothing plays on completion.
                if (first == null)
                {
                    return Vector3.zero;
                }

                animView = first.GetComponent<MetaDecorationVariantInteractView>();
                return first == null ? Vector3.zero : first.transform.position;
            }
        )
        .OnComplete(() =>
        {
            if (animView != null)
            {
                animView.PlayAnimation();
            }
        });
    }
    
    /// <summary>
    /// Focuses the camera on any selected decoration. The variant is highlighted only when it is
    /// set, has never been purchased and the selection is not highlight-only.
    /// </summary>
    private void HandleDecorationInteraction(SelectionCtx ctx)
    {
        if (ctx.Decoration == null)
        {
            return;
        }
        
        m_camHelper.FocusOnDecoration(ctx.Decoration).Forget();
        
        if (ctx.Variant == null || ctx.Variant.EverPurchased || ctx.HighlightOnly)
        {
            return;
        }
        
        ctx.Decoration.HighlightVariant(ctx.Variant);
    }

    /// <summary>
    /// Hides the slide panels with animation when one of this event's cut scenes triggers, and
    /// shows them again when it finishes.
    /// </summary>
    private void HandleCutScenes(MetaQueueableCutScene cutScene)
    {
        if (cutScene.State == MetaQueueableCutScene.CutSceneState.Triggered)
        {
            SetSlidePanelsVisible(false, true);
        }
        else if (cutScene.State == MetaQueueableCutScene.CutSceneState.Finished)
        {
            SetSlidePanelsVisible(true, true);
        }
    }
    
    /// <summary>
    /// SlideAnimationObjects comes from the base window; each element gets the same visibility and
    /// animation flag.
    /// </summary>
    private void SetSlidePanelsVisible(bool value, bool animate)
    {
        foreach (var element in SlideAnimationObjects)
        {
            element.SetVisible(value, animate);
        }
    }
    
    /// <summary>
    /// Payload of m_onVariantInteraction. Decoration and Variant may be null, and a null Decoration
    /// makes HandleDecorationInteraction ignore the event. SkinSelected is not read in this window.
    /// </summary>
    public struct SelectionCtx
    {
        [CanBeNull]
        public readonly MetaDecorationWithVariants Decoration;
        [CanBeNull]
        public readonly MetaDecorationVariant Variant;

        public readonly bool HighlightOnly;
        public readonly bool SkinSelected;

        public SelectionCtx(MetaDecorationVariant variant, MetaDecorationWithVariants decoration, bool highlightOnly = false, bool skinSelected = false)
        {
            Variant = variant;
            Decoration = decoration;
            HighlightOnly = highlightOnly;
            SkinSelected = skinSelected;
        }
    }
}
