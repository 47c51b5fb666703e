/*
 * Trigger that runs its action when a configured decoration's state matches the chosen trigger
 * state. Start resolves the decoration and registers with the meta dispatcher for changes to its
 * state. Each change is tested for an exact match, where BuildingOrBuilt accepts either state.
 * With ignoreDecorationRebuilding on, the trigger fires once only: it destroys itself in Start if
 * the decoration has already reached the trigger state, and again after its first firing.
 * OnDestroy unregisters the dependency. Reset builds a default editor setup.
 */
using System;
using AM.MetaSystem;
using LazyUtils;
using UnityEngine;

public class OnMetaDecorationStateChangedTrigger : WorldTrigger
{
    /// <summary>
    /// Trigger states are mapped to decoration states by name in the switches below, not by numeric
    /// value; BuildingOrBuilt has no single counterpart.
    /// </summary>
    public enum TriggerState
    {
        Default,
        Building,
        SwitchingPreview,
        Built,
        BuildingOrBuilt
    }
    
    [SerializeField] private TriggerState m_triggerState = TriggerState.Building;
    [SerializeField] private LazyMetaObject m_lazyMetaDecoration;
    [SerializeField] private bool ignoreDecorationRebuilding = true;

    private MetaModel.MetaDecoration m_decoration;

    private MetaModel.MetaDecoration Decoration
    {
        get
        {
            if (m_decoration == null)
            {
                m_decoration = LazyUtils.LazyUtils.GetMetaObject<MetaModel.MetaDecoration>(m_lazyMetaDecoration);
            }

            return m_decoration;
        }
    }

    protected void Start()
    {
        // An unset reference is a setup error and throws, naming the object's full transform path.
        if (null == m_lazyMetaDecoration)
        {
            throw new NullReferenceException("OnMetaDecorationStateChangedTrigger: meta decor not set, " +
                                             TDHelpers.FullPath(transform));
        }
        
        if (Decoration != null)
        {
            // This relies on the numeric order of the decoration State enum. For example, with
            // trigger Built, any current state whose value is at least Built's counts as already
            // reached, and the component removes itself without registering.
            if (ignoreDecorationRebuilding && IsDecorationStateMatchingOrHigher(Decoration.DecorationState, m_triggerState))
            {
                // Destroy(this) removes only this component; the GameObject and its action remain.
                Destroy(this);
                return;
            }

            // If the decoration does not resolve, nothing is registered and the trigger stays
            // inert.
            MetaDispatcher.AddObjectPropertyDependency(Decoration, MetaProperties.DecorationState, OnDecorationStateChanged);
        }
    }

    private void OnDecorationStateChanged()
    {
        if (!IsDecorationStateMatching(Decoration.DecorationState, m_triggerState))
        {
            return;
        }
        InvokeAction();
        // In one-shot mode the component removes itself after firing; Unity defers the destruction
        // to the end of the frame, and OnDestroy then unregisters.
        if (ignoreDecorationRebuilding)
        {
            Destroy(this);
        }
    }

    /// <summary>
    /// Exact match used on change notifications. BuildingOrBuilt accepts either Building or Built,
    /// and an unlisted enum value throws.
    /// </summary>
    private bool IsDecorationStateMatching(MetaModel.MetaDecoration.State decorationState,
        OnMetaDecorationStateChangedTrigger.TriggerState triggerState)
    {
        switch (triggerState)
        {
            case OnMetaDecorationStateChangedTrigger.TriggerState.Default:
                return decorationState == MetaModel.MetaDecoration.State.Default;
            case OnMetaDecorationStateChangedTrigger.TriggerState.Building:
                return decorationState == MetaModel.MetaDecoration.State.Building;
            case OnMetaDecorationStateChangedTrigger.TriggerState.SwitchingPreview:
                return decorationState == MetaModel.MetaDecoration.State.SwitchingPreview;
            case OnMetaDecorationStateChangedTrigger.TriggerState.Built:
                return decorationState == MetaModel.MetaDecoration.State.Built;
            case OnMetaDecorationStateChangedTrigger.TriggerState.BuildingOrBuilt:
                return decorationState == MetaModel.MetaDecoration.State.Building || decorationState == MetaModel.MetaDecoration.State.Built;
        }

        throw new ArgumentOutOfRangeException(nameof(triggerState), triggerState, null);
    }
    
    /// <summary>
    /// Ordered comparison used only in Start. BuildingOrBuilt uses the Building threshold, so with
    /// it any state at or past Building counts as reached.
    /// </summary>
    private bool IsDecorationStateMatchingOrHigher(MetaModel.MetaDecoration.State decorationState,
        OnMetaDecorationStateChangedTrigger.TriggerState triggerState)
    {
        switch (triggerState)
        {
            case OnMetaDecorationStateChangedTrigger.TriggerState.Default:
                return decorationState >= MetaModel.MetaDecoration.State.Default;
            case OnMetaDecorationStateChangedTrigger.TriggerState.Building:
                return decorationState >= MetaModel.MetaDecoration.State.Building;
            case OnMetaDecorationStateChangedTrigger.TriggerState.SwitchingPreview:
                return decorationState >= MetaModel.MetaDecoration.State.SwitchingPreview;
            case OnMetaDecorationStateChangedTrigger.TriggerState.Built:
                return decorationState >= MetaModel.MetaDecoration.State.Built;
            case OnMetaDecorationStateChangedTrigger.TriggerState.BuildingOrBuilt:
                return decorationState >= MetaModel.MetaDecoration.State.Building;
        }

        throw new ArgumentOutOfRangeException(nameof(triggerState), triggerState, null);
    }

    private void OnDestroy()
    {
        // The backing field is checked instead of the property, so teardown never starts a new
        // lookup.
        if (m_decoration != null)
        {
            MetaDispatcher.RemObjectPropertyDependency(m_decoration, MetaProperties.DecorationState, OnDecorationStateChanged);
        }
    }
    
    // ReSharper disable once UnusedMember.Local
    private void Reset()
    {
        // Creates a child that holds an action sequence and uses it as the action. It takes the
        // decoration from a LazyMetaObjectProvider and makes the sequence's only action a
        // WorldActionInvokeConversation, both found by searching the parent and its children, so
        // this object must have a parent.
        var goToSetup = new GameObject("DecorationBuildingActions", typeof(WorldActionsSequence));
        goToSetup.transform.SetParent(gameObject.transform);
        WorldActionsSequence pathActionSequence = goToSetup.GetComponent<WorldActionsSequence>();
        m_actionToPerform = goToSetup.GetComponent<WorldActionBase>();
        m_lazyMetaDecoration = transform.parent.GetComponentInChildren<LazyMetaObjectProvider>().InitialObject;
        pathActionSequence.Actions = new WorldActionBase[1];
        pathActionSequence.Actions[0] = transform.parent.GetComponentInChildren<WorldActionInvokeConversation>();
    }
}
