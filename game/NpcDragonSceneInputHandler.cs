/*
 * Turns taps on the dragon NPC into animation and navigation actions. A single tap plays the tap
 * animation once, queues the animation it interrupted and pauses walking, then resumes walking
 * when AnimationEnd reports the tap animation. A double tap opens the dragon presentation window.
 * A hold that is still executing after HOLD_DURATION seconds counts as a double tap.
 */
using System;
using System.Linq;
using AM.WindowSystem;
using DigitalRubyShared;
using UniRx;
using UnityEngine;

public class NpcDragonSceneInputHandler : MonoBehaviour, IMetaSceneInputReceiver
{
    const float HOLD_DURATION = 0.6f;

    NpcWalkingNavigation m_navigationLogic;
    NPCAnimationLogic m_animationLogic;
    NpcOnMapController m_controller;
    IDisposable m_holding;
    GestureRecognizer m_gesture;

    public void Awake()
    {
        m_animationLogic = GetComponentInChildren<NPCAnimationLogic>();
        m_navigationLogic = GetComponentInChildren<NpcWalkingNavigation>();
        m_controller = GetComponent<NpcOnMapController>();
    }

    public void OnDoubleTap()
    {
        // prevent double tap invocation while the winter event window is open
        if (WindowManager.EarlyInstance.GetWindows(true).FirstOrDefault(w => w is MetaWindow_TLEWinterEvent) != null) {
            return;
        }

        // Both the window system and the controller must be ready; the controller sets Initialized
        // at the end of its Initialize.
        if (WindowManager.Initialized && m_controller.Initialized) {
            WindowManager.Instance.OpenWindow<MetaWindow_DragonPresentation>(new NPCSkinSelectionContext(m_controller.NPC as MetaModel.MetaNPCDragon, true));
        }
    }

    public void OnSingleTap()
    {
        if (m_animationLogic == null || m_navigationLogic == null) {
            return;
        }

        if (m_animationLogic.CurrentAnimation != null) {
            var currAnimName = m_animationLogic.CurrentAnimation.Name;
            var currAnimLoop = m_animationLogic.CurrentAnimation.Looped;

            // The play must come before the queue call, because PlayAnimation stops the current
            // animation and clears the queue.
            m_animationLogic.PlayAnimation(NPCAnimationLogic.TapAnimation, false);
            m_animationLogic.QueueAnimation(currAnimName, currAnimLoop);
        }
        else {
            // If there is no animation, just play this one.
            m_animationLogic.PlayAnimation(NPCAnimationLogic.TapAnimation, false);
        }

        m_navigationLogic.PauseNavigation();
        // The handler removes itself on the first AnimationEnd that carries the tap name, whether
        // the tap completes or is cut off by another play.
        m_animationLogic.AnimationEnd += OnTapAnimationComplete;
    }

    public bool OnHoldTapBegin(GestureRecognizer gesture)
    {
        OnSingleTap();
        m_gesture = gesture;
        // Take(1) makes the interval fire once, 0.6 s after the press; releasing earlier disposes
        // it and cancels the check.
        m_holding = Observable.Interval(TimeSpan.FromSeconds(HOLD_DURATION)).Take(1).Subscribe(_ =>
        {
            if (m_gesture?.State == GestureRecognizerState.Executing)
            {
                OnDoubleTap();
            }

            m_holding = null;
        }).AddTo(this);
        return true;
    }

    public bool OnHoldTapEnd()
    {
        m_holding?.Dispose();
        return false;
    }

    void OnTapAnimationComplete(string animationName)
    {
        if (animationName != NPCAnimationLogic.TapAnimation) {
            return;
        }

        m_animationLogic.AnimationEnd -= OnTapAnimationComplete;
        m_navigationLogic.ResumeNavigation();
    }
}
