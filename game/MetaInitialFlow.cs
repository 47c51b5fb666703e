/*
 * Drives the fixed opening sequence of the game: the first intro scene, the first level, the
 * second intro, the second level, then the meta scene. The current step is kept in a static field.
 * At static start it is set from how many main-path levels are already finished, so a restart
 * resumes at the intro before the first unfinished level. Resume performs the action for the
 * current step, and NextStep and SetStep only move forward before calling Resume. Later steps act
 * only if the level before them is finished or the cheat skip is on; otherwise they log an error.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using System.Linq;
using AM.MetaSystem;
using MetaModel;

[CreateAssetMenu(fileName = "MetaInitialFlow", menuName = "Meta/MetaInitialFlow")]
public class MetaInitialFlow : MetaObject
{
    [SerializeField] private MetaMatch3Level m_firstLevel;
    [SerializeField] private MetaHatchQuest m_firstQuest;
    [SerializeField] private MetaMatch3Level m_secondLevel;

    private static MetaInitialFlowState m_currentState;

    public static MetaInitialFlow Instance { get; private set; }

    public MetaInitialFlowState CurrentState => m_currentState;

    public void Resume()
    {
        Debug.Log($"{nameof(MetaInitialFlow)}: Switching to '{CurrentState}' state");

        bool success = true;
        switch (CurrentState)
        {
            case MetaInitialFlowState.Intro1:
                // switch to IntroScene
                SceneLoader.Instance.SwitchToIntro1(SceneLoader.Priority.Default);
                break;
            case MetaInitialFlowState.Level1:
                // start 1st level
                m_firstLevel.Explore(initialFlow: true);
                break;
            case MetaInitialFlowState.Intro2:
                // switch to IntroScene(2nd) if 1st level is finished
                if (m_firstLevel.Finished || IntroSceneCheats.UsingCheatSkip)
                    SceneLoader.Instance.SwitchToIntro2(SceneLoader.Priority.Default);
                else
                    success = false;
                break;
            case MetaInitialFlowState.Level2:
                // start 2nd level if 1st level is finished
                if (m_firstLevel.Finished || IntroSceneCheats.UsingCheatSkip)
                    m_secondLevel.Explore(initialFlow: true);
                else
                    success = false;
                break;
            case MetaInitialFlowState.Finished:
                // ends initial flow (switch to MetaScene) if 2nd level is finished
                if (m_secondLevel.Finished || IntroSceneCheats.UsingCheatSkip)
                {
                    // The loader's current context is passed on as a Match3LevelContext and
                    // becomes null if it is another type. The first quest is finished only after
                    // the switch to the meta scene has been requested.
                    SceneLoader.Instance.SwitchToMeta(SceneLoader.Priority.Default, SceneLoader.Instance.Context as Match3LevelContext);
                    m_firstQuest.Finish();
                }
                else
                    success = false;
                break;
        }

        if (!success)
        {
            Debug.LogError($"{nameof(MetaInitialFlow)}: Switch to state {CurrentState} failed");
        }
    }

    private void NextStep()
    {
        // This relies on the enum's order. The comparison and the += 1 use the underlying values,
        // so the states must be declared in flow order with Finished last.
        if (m_currentState < MetaInitialFlowState.Finished)
        {
            m_currentState += 1;
            Resume();
        }
        else
        {
            Debug.LogError($"{nameof(MetaInitialFlow)}: called NextStep while state is already {nameof(MetaInitialFlowState.Finished)}");
        }
    }

    public void SetStep(MetaInitialFlowState step)
    {
        Debug.Log($"{nameof(MetaInitialFlow)}, SetStep: {step}");

        // Moves back, or to the same step, only log a warning and leave the state and the scene
        // untouched.
        if (step <= m_currentState)
        {
            Debug.LogWarning($"{nameof(MetaInitialFlow)}, SetStep: given step({step}) is less or equal to current step({m_currentState})");
            return;
        }

        m_currentState = step;
        Resume();
    }

    protected static void MetaStaticAwake()
    {
        var instances = MetaManager.EarlyInstance.FindObjects<MetaInitialFlow>();
        // More than one flow object throws an exception. If there is none, Instance is null.
        if (instances.Count() > 1)
        {
            throw new ArgumentException($"Found {instances.Count()} {nameof(MetaInitialFlow)} objects!");
        }

        Instance = instances.FirstOrDefault();
    }

    protected static void MetaStaticStart()
    {
        InitializeCurrentState();
    }

    private static void InitializeCurrentState()
    {
        // Only Intro1, Intro2 or Finished can come from here. For example, if main level 1 is
        // finished and level 2 is not, the number is 2 and the flow starts at Intro2. The Level1
        // and Level2 states are reached only through NextStep or SetStep.
        switch (CalculateCurrentLevelNumber())
        {
            case 1:
                m_currentState = MetaInitialFlowState.Intro1;
                break;
            case 2:
                m_currentState = MetaInitialFlowState.Intro2;
                break;
            default:
                m_currentState = MetaInitialFlowState.Finished;
                break;
        }
    }

    private static int CalculateCurrentLevelNumber()
    {
        var mainPath = MetaManager.EarlyInstance.FindObjects<MetaLevelPath>().Where(t => t.PathType == MetaLevelPathType.Main).FirstOrDefault();
        var mainLevels = MetaManager.EarlyInstance.FindObjects<MetaMatch3Level>().Where(l => l.m_path == mainPath).OrderBy(l => l.m_number).ToList();

        // The result is one plus the number of finished levels before the first unfinished one. An
        // empty list gives 1.
        int levelNumber = 1;
        foreach (var level in mainLevels)
        {
            if (!level.Finished)
                break;
            levelNumber++;
        }

        return levelNumber;
    }
}
