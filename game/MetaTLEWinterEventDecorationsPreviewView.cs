/*
 * Switches the island between normal view and a decoration preview behind a full-screen fade.
 * ToggleDecorationsPreview starts the fade and, on entering, blocks scene input, hides the HUD and
 * slides out panels. It waits until the fade covers the screen, switches decorations, then waits
 * out the rest of the fade. Under the black screen OnBlackScreen refocuses the camera, swaps the
 * preview and back buttons, sets the lock on the hide scenarios, restores panels and records the
 * new state. After a short pause the camera zooms out. Init must supply the camera helper and HUD
 * before any toggle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.MetaSystem;
using AM.Utils;
using UniRx.Async;
using MetaModel;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils;

public class MetaTLEWinterEventDecorationsPreviewView : MetaView<MetaTLEWinterEvent>
{
    [SerializeField]
    private Button m_decorationPreviewButton;

    [SerializeField]
    private Button m_decorationPreviewBackButton;

    [FormerlySerializedAs("m_slidePanels")]
    [SerializeField]
    private SlidePanel[] m_hideSlidePanels; //Those slide panels will hide when entering preview

    [SerializeField]
    private SlidePanel[] m_showSlidePanels; //Those slide panels will hide when exiting preview

    [SerializeField]
    private CanvasScreenHUDConfig m_hudConfig;

    [SerializeField]
    private MetaFullScreenFadeView m_fadeAnimation;

    public bool IsPreviewActive { get; private set; }

    private CanvasScreenHUD m_hud;
    private List<MetaNPCScenario> m_hideScenarios;
    private MetaTLEWinterEventCameraHelper m_camHelper;
    
    protected override void OnInitialize()
    {
        // The hide scenarios are those whose name contains "_Hide", collected once here.
        m_hideScenarios = Singleton<MetaManager>.EarlyInstance.FindObjects<MetaNPCScenario>()
            .Where(s => s.name.Contains("_Hide")).ToList();
        m_decorationPreviewButton.SetActiveGameObject(true);
        m_decorationPreviewBackButton.SetActiveGameObject(false);
    }

    public void Init(MetaTLEWinterEventCameraHelper cameraHelper, CanvasScreenHUD hud)
    {
        m_camHelper = cameraHelper;
        m_hud = hud;
    }

    public async UniTask ToggleDecorationsPreview(bool previewActive)
    {
        MetaTLEWinterEvent tle = GetObject<MetaTLEWinterEvent>();
        if (tle == null)
            return;

        m_fadeAnimation.PlayFadeAnimation();
        //Show Black screen
        MetaSceneInputManager.isBlocked = previewActive;

        if (previewActive)
        {
            m_hud.HideAll();
            foreach (var panel in m_hideSlidePanels) 
                panel.SetVisible(false, true);
        }
        else
        {
            foreach (var panel in m_showSlidePanels) 
                panel.SetVisible(false, true);
        }

        // Each wait is capped at 3 seconds. For example, BeforeFadeComplete 0.4 and FadeDuration 1
        // give waits of 0.4 and 0.6 seconds.
        await UniTask.Delay(TimeSpan.FromSeconds(m_fadeAnimation.BeforeFadeComplete)).TimeoutWithoutException(TimeSpan.FromSeconds(3), true);
        SwitchDecorations(tle, previewActive);
        await UniTask.Delay(TimeSpan.FromSeconds(m_fadeAnimation.FadeDuration - m_fadeAnimation.BeforeFadeComplete)).TimeoutWithoutException(TimeSpan.FromSeconds(3), true);

        OnBlackScreen(tle, previewActive);

        await UniTask.Delay(TimeSpan.FromSeconds(0.5));
        await m_camHelper.ZoomOutIsland();
    }

    private void SwitchDecorations(MetaTLEWinterEvent tle, bool previewActive)
    {
        if (previewActive)
        {
            tle.ActivateDecorationsPreview(false);
        }
        else
        {
            tle.DeactivateDecorationsPreview(true);
        }
    }

    private void OnBlackScreen(MetaTLEWinterEvent tle, bool previewActive)
    {
        m_camHelper.FocusOnIsland();

        m_decorationPreviewButton.SetActiveGameObject(!previewActive);
        m_decorationPreviewBackButton.SetActiveGameObject(previewActive);

        // The hide scenarios are unlocked during the preview and locked again when it ends.
        m_hideScenarios.ForEach((s) => { s.Locked = !previewActive; });

        if (previewActive)
        {
            foreach (var panel in m_showSlidePanels) 
                panel.SetVisible(true, true);
            
            tle.ActivateDecorationsPreview(false);
        }
        else
        {
            // Leaving the preview reapplies this view's HUD configuration, undoing the HideAll
            // from entry.
            m_hud.UpdateView(m_hudConfig);
            
            foreach (var panel in m_hideSlidePanels) 
                panel.SetVisible(true, true);
            
            tle.DeactivateDecorationsPreview(true);
        }

        // The flag changes only after the black-screen step, so during the first half of the fade
        // it still reports the old state.
        IsPreviewActive = previewActive;
    }

    private void OnDestroy()
    {
        // Clearing the block here keeps a view destroyed mid-preview from leaving scene input
        // blocked.
        MetaSceneInputManager.isBlocked = false;
    }
}
