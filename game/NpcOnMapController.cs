/*
 * Drives one NPC on the map by alternating scripted scenarios with navigation. Initialize wires
 * the animation and navigation components and starts a scenario. Each step raises
 * OnScenarioStepStart, which plays its animation and comment, and then a DOTween delayed call ends
 * the step after a duration derived from the step. After the last step the controller switches to
 * navigation, and when that ends it picks the usable scenario with the highest priority. Scenarios
 * flagged to run on unlock interrupt whatever is running when their Locked property changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AM.MetaSystem;
using MetaModel;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using Utils;

public class NpcOnMapController : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances: controllers join while enabled and leave when disabled.
    /// ActiveControllers returns a read-only wrapper over this list, not a copy.
    /// </summary>
    private static readonly List<NpcOnMapController> m_activeControllers = new List<NpcOnMapController>();
    public static IReadOnlyCollection<NpcOnMapController> ActiveControllers => m_activeControllers.AsReadOnly();

    public enum NpcControllerState
    {
        Initializing,
        ScenarioBehaviour,
        Navigating
    }

    public bool Initialized { get; private set; }
    public MetaModel.MetaNPC NPC => m_npc;

    [ReadOnly, SerializeField] private NpcControllerState m_state;

    public ScenarioStepUnityEvent OnScenarioStepStart;
    public UnityEvent OnScenarioStepEnd;
    public UnityEvent OnScenarioEnd;

    public Transform CommentCloudHook;

    NPCAnimationLogic m_animationLogic;
    NPCNavigationLogic m_navigationLogic;

    MetaModel.MetaNPCMapView m_onMapView;
    MetaModel.MetaNPC m_npc;
    List<MetaModel.MetaNPCScenario> m_scenarios;

    MetaModel.SpecialScenarioBehaviour m_currentSpecialBehaviour;

    #region Lifecycle
    void OnEnable()
    {
        m_activeControllers.Add(this);
    }

    void OnDisable()
    {
        m_activeControllers.Remove(this);
    }
    #endregion

    [Serializable]
    public class ScenarioStepUnityEvent : UnityEvent<MetaModel.NPCScenarioStep> {}
    
    #region Public Interface

    static NpcOnMapController Instantiate(NpcOnMapController prefab, Transform parent = null, Vector3? position = null, Quaternion? rotation = null)
    {
        if (prefab == null) {
            return null;
        }

        // The prefab is deactivated so the clone is created inactive; the clone's Awake and
        // OnEnable run only after position and rotation are set and it is activated.
        prefab.gameObject.SetActive(false);
        var instance = UnityEngine.Object.Instantiate(prefab, parent);
        if (instance != null) {
            if (position.HasValue) {
                instance.transform.position = position.Value;
            }
            if (rotation.HasValue) {
                instance.transform.rotation = rotation.Value;
            }
        }
        prefab.gameObject.SetActive(true);
        instance.gameObject.SetActive(true);
        return instance;
    }

    public NpcOnMapController Instantiate(Transform parent = null, NPCPoiData poi = null, Quaternion? rotation = null)
    {
        // poi is read without a check, so a position must be supplied despite the default.
        return Instantiate(this, parent, poi.Position, rotation);
    }

    public void Initialize(MetaModel.MetaNPC npc, MetaModel.MetaNPCMapView view)
    {
        m_onMapView = view;
        m_npc = npc;
        m_scenarios = npc.Scenarios;

        m_animationLogic = GetComponentInChildren<NPCAnimationLogic>();
        // Expects an NPCAnimationLogic and an NPCNavigationLogic subclass among the children.
        m_navigationLogic = GetComponentInChildren<NPCNavigationLogic>();

        m_navigationLogic.Initialize(npc, npc.StartPoi);

        OnScenarioStepStart.AddListener(m_onMapView.HandleScenarioStepStart);
        // The view is subscribed before the animation logic, and both run before
        // RegisterScenarioStepFinish reads the animation's duration.
        OnScenarioStepStart.AddListener(m_animationLogic.HandleScenarioStepStart);

        m_npc.OnSwitchToNavigation.AddListener(SwitchToNavigationImmediate);

        foreach (var scenario in npc.Scenarios) {
            scenario.InitializeRuntime();

            if (scenario.RunImmediatelyOnUnlock) {
                MetaDispatcher.AddObjectPropertyDependency(scenario, MetaProperties.Locked, HandleImmediateScenarioChange);
            }
        }

        // Initialized is set only after the first scenario has started.
        SelectDefaultScenario();

        Initialized = true;
    }

    public void SwitchToNavigationImmediate()
    {
        if (m_state == NpcControllerState.ScenarioBehaviour)
        {
            // Killing the step timer keeps a pending HandleScenarioStepFinish from advancing the
            // scenario that just ended.
            tween?.Kill();
            OnScenarioEnd.Invoke();
            StartNavigation();
        }
    }

    #endregion

    #region Behaviour

    void SelectDefaultScenario()
    {
        if (m_npc.DefaultScenario != null) {
            SelectAndStartScenario(m_npc.DefaultScenario);
        }
        else {
            SelectBestScenario();
        }
    }

    void SelectBestScenario()
    {
        // Takes the highest Priority among usable scenarios; ties keep list order because
        // OrderByDescending is stable. First throws when no scenario is usable.
        var bestScenario = m_scenarios.FindAll(x => x.IsUsable()).OrderByDescending(x => x.Priority).First();
        SelectAndStartScenario(bestScenario);
    }

    void SelectAndStartScenario(MetaModel.MetaNPCScenario scenario)
    {
        m_state = NpcControllerState.ScenarioBehaviour;

        // The scenario is marked as used before a variant is picked, and the step index restarts
        // at 0.
        scenario.MarkAsUsed();

        var variant = scenario.GetRandomVariant();
        m_npc.CurrentScenario = variant;
        m_npc.CurrentScenarioStepId = 0;

        ExecuteScenarioStep();
    }

    void ExecuteScenarioStep()
    {
        var curStep = m_npc.CurrentScenarioStep;
        // Order matters: effects are applied first, then the listeners start the animation and
        // comment, then the timer reads their results.
        HandleSpecialBehaviour(curStep);
        OnScenarioStepStart.Invoke(curStep);
        RegisterScenarioStepFinish(curStep);
        
    }

    #endregion

    #region Special Behaviours

    void HandleSpecialBehaviour(NPCScenarioStep step)
    {
        // Effects change only when the step's behaviour differs, and the old one is reverted
        // before the new one applies. For example, going from InvisibleNPC to None re-enables the
        // comment hook and the animation object.
        if (m_currentSpecialBehaviour == step.SpecialBehaviour)
        {
            return;
        }

        if (m_currentSpecialBehaviour != SpecialScenarioBehaviour.None)
        {
            RevertCurrentSpecialBehaviourEffect();
        }

        m_currentSpecialBehaviour = step.SpecialBehaviour;
        if (m_currentSpecialBehaviour != SpecialScenarioBehaviour.None)
        {
            ApplyCurrentSpecialBehaviourEffect();
        }
    }

    void RevertCurrentSpecialBehaviourEffect()
    {
        if (m_currentSpecialBehaviour == SpecialScenarioBehaviour.InvisibleNPC)
        {
            Helpers.SetActiveGameObject(CommentCloudHook, true);
            Helpers.SetActiveGameObject(m_animationLogic, true);
        }
    }

    void ApplyCurrentSpecialBehaviourEffect()
    {
        if (m_currentSpecialBehaviour == SpecialScenarioBehaviour.InvisibleNPC)
        {
            Helpers.SetActiveGameObject(CommentCloudHook, false);
            Helpers.SetActiveGameObject(m_animationLogic, false);
        }
    }

    #endregion

    #region NavigationBehaviour

    void HandleScenarioStepFinish()
    {
        OnScenarioStepEnd.Invoke();

        // With three steps, ids 0 and 1 advance; finishing id 2 ends the scenario.
        if (m_npc.CurrentScenarioStepId < m_npc.CurrentScenario.Steps.Length - 1) {
            m_npc.CurrentScenarioStepId++;
            ExecuteScenarioStep();
        }
        else {
            OnScenarioEnd.Invoke();
            StartNavigation();
        }
    }

    void StartNavigation()
    {
        m_state = NpcControllerState.Navigating;
        // Added on each start and removed in HandleNavigationFinish, so one listener is active per
        // navigation.
        m_navigationLogic.OnNavigationEnd.AddListener(HandleNavigationFinish);
        executingNavigation = m_navigationLogic.StartNavigation();
        if (executingNavigation)
        {
            // The comment stays visible if StartNavigation returns false.
            m_onMapView.HideComment();
        }
    }

    void HandleNavigationFinish()
    {
        m_navigationLogic.OnNavigationEnd.RemoveListener(HandleNavigationFinish);
        SelectBestScenario();
    }

    void HandleImmediateScenarioChange()
    {
        // DependencyObject is the scenario whose Locked property changed. The lock state is not
        // checked here; SelectBestScenario picks among usable scenarios.
        var scenario = MetaDispatcher.DependencyObject as MetaNPCScenario;

        if (scenario == null || scenario.RunImmediatelyOnUnlock == false) {
            return;
        }

        tween?.Kill();
        OnScenarioEnd.Invoke();
        SelectBestScenario();
    }

    Tween tween = null;
    bool executingNavigation = false;
    void RegisterScenarioStepFinish(NPCScenarioStep step)
    {
        float duration = 0;
        switch (step.DurationMode) {
            case NPCScenarioDurationMode.UseAnimationLength:
                // Steps in this mode play non-looped (see HandleScenarioStepStart), so this is the
                // clip or timeline length in seconds.
                duration = m_animationLogic.CurrentAnimation.Duration;
                break;
            case NPCScenarioDurationMode.UseCustomDuration:
                duration = (float) ((TimeSpan) step.CustomDuration).TotalSeconds;
                break;
            case NPCScenarioDurationMode.CalculateFromCommentLength:
                duration = m_onMapView.GetCurrentCommentLength();
                break;
            default:
                // An unsupported mode leaves the duration at 0, so the step ends on the next tween
                // update.
                Debug.LogError("NPCController - not supported scenario step duration mode");
                break;
        }


        tween?.Kill();
        // Only one step timer exists at a time; the true argument makes the delay ignore
        // Time.timeScale.
        tween = DOVirtual.DelayedCall(duration, HandleScenarioStepFinish, true).SetAutoKill(true);
    }

    #endregion
    
    public void RefreshSkin()
    {
        m_animationLogic.Skin = m_npc.SelectedSkin.SkinName;
    }

    private void OnDestroy()
    {
        // NPC is null when Initialize never ran, so there is nothing to remove.
        if (NPC == null) {
            return;
        }

        foreach(var scenario in NPC.Scenarios)
        {
			if (scenario != null && scenario.RunImmediatelyOnUnlock) 
            {
                // Removes the same dependencies that Initialize added.
                MetaDispatcher.RemObjectPropertyDependency(scenario, MetaProperties.Locked, HandleImmediateScenarioChange);
            }
        }
    }
}
