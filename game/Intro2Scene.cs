/*
 * Drives the second intro scene, a view bound to a hatch quest, through two phases. In phase A a
 * timeline plays; SkipStep jumps it to its end and skips the listed action steps.
 * OpenHatchEggWindow opens the hatch window, subscribes to window-closed events and moves to phase
 * B, where SkipStep advances the initial flow to Level2. Closing a name-object window finishes the
 * quest and unsubscribes; destroying the scene finishes a still-unfinished quest and also
 * unsubscribes.
 */
using System.Collections.Generic;
using AM;
using AM.ActionSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using UnityEngine;
using UnityEngine.Playables;

public class Intro2Scene : MetaView<MetaHatchQuest>
{
    [SerializeField]
    List<ActionStep> m_actionsToSkip = new List<ActionStep>();

    private enum Intro2Step
    {
        IntroA,
        IntroB,
        Finished
    }

    public MetaHatchQuest HatchQuest => GetObject();

    Intro2Step m_introStep;

    [SerializeField]
    PlayableDirector m_initialPlayable;

    void Start()
    {
    }

    void OnDestroy()
    {
        var quest = HatchQuest;
        if (quest != null && !quest.IsFinished)
        {
            quest.Finish();
        }
        // Unsubscribing here covers a scene destroyed before any name-object window closed; the
        // Initialized check keeps teardown from touching a manager that no longer exists.
        if (Singleton<WindowManager>.Initialized)
        {
            Singleton<WindowManager>.Instance.WindowClosed -= OnWindowClosed;
        }
    }

    void SkipPhaseOne()
    {
        m_initialPlayable.time = m_initialPlayable.duration;
        m_actionsToSkip.ForEach(t => t.Skip());
    }
    
    public void SkipStep()
    {
        Debug.Log("Intro2Scene: SkipStep");
        if(m_introStep == Intro2Step.IntroA)
        {
            SkipPhaseOne();
            return;
        }
        if (m_introStep == Intro2Step.IntroB)
        {
            MetaInitialFlow.Instance.SetStep(MetaInitialFlowState.Level2);
            m_introStep = Intro2Step.Finished;
        }
    }

    public void OpenHatchEggWindow()
    {
        if (Singleton<WindowManager>.Initialized)
        {
            Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_HatchEgg>(HatchQuest);
            Singleton<WindowManager>.Instance.WindowClosed += OnWindowClosed;
        }
        // The step moves to IntroB even when no window manager exists, so SkipStep leaves phase A
        // either way.
        m_introStep = Intro2Step.IntroB;
    }

    void OnWindowClosed(Window obj)
    {
        if (obj is MetaWindow_NameObject)
        {
            var quest = HatchQuest;
            if (quest != null)
            {
                quest.Finish();
            }
            if (Singleton<WindowManager>.Initialized)
            {
                Singleton<WindowManager>.Instance.WindowClosed -= OnWindowClosed;
            }
        }
    }
}
