/*
 * Shows a decoration's prefab on the map and keeps it in step with the decoration's state, the
 * enclosing DCL object's load state, and lazy asset loading. Meta changes (OnObjectChanged,
 * OnChanged, OnObjectReset), DCL updates (SetState) and load completions (OnLazyLoaded) all go
 * through UpdateVisiblePrefab. That method acquires the prefab for the current state, keeps the
 * previous instance visible during a swap, and instantiates once the asset is done unless
 * IsWaiting holds back the start of building. A double tap or a 0.6-second hold opens variant
 * selection or passes the decoration to an open winter event window. Quest listeners can destroy
 * the view or refresh it when a quest starts.
 */
using AM.LazySystem;
using AM.MetaSystem;
using AM.WindowSystem;
using DigitalRubyShared;
using LazyUtils;
using MetaModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;

public class MetaDecorationWithVariantsMapView : MetaView<MetaDecorationWithVariants>, IMetaSceneInputReceiver, IDCLStateListener, ILazyListener
{
    /// <summary>
    /// What a tap on the map leads to: nothing, opening variant selection, or handing the
    /// decoration to the winter event window.
    /// </summary>
    private enum InteractionResult
    {
        None,
        DecorationSelection,
        Winter
    }

    /// <summary>
    /// Passed to the instance's DecorationInstanceMapController in InstantiatePrefab, together with
    /// m_waitForTriggerToFinishBuilding.
    /// </summary>
    [SerializeField] private float m_buildFinishDelay;
    /// <summary>
    /// While the state is Building, a false result makes IsWaiting return true. Nothing polls it,
    /// so it is only checked again on the next UpdateVisiblePrefab.
    /// </summary>
    [SerializeField] private ActionCondition m_buildStartCondition;
    /// <summary>
    /// Seconds to hold back the Building instance. A value of zero or less disables the wait, and
    /// it is skipped for Winter collection variants.
    /// </summary>
    [SerializeField] private float m_buildStartDelay;
    /// <summary>
    /// When set, TriggerBuildFinish is forwarded to the instance's map controller; otherwise
    /// TriggerBuildFinish does nothing.
    /// </summary>
    [SerializeField] private bool m_waitForTriggerToFinishBuilding;
    /// <summary>
    /// When set, the Building instance is not created until TriggerBuildStart has been called.
    /// </summary>
    [FormerlySerializedAs("m_waitForTrigger"), SerializeField] private bool m_waitForTriggerToStartBuilding;

    /// <summary>
    /// Handle for the prefab of the current state. OnLazyLoaded reacts only to completions for this
    /// handle.
    /// </summary>
    private LazyAsset<GameObject>.Handle m_currentHandle;

    private GameObject m_currentInstance;

    private MetaDecorationWithVariants m_decoration;

    private GameObject m_decorationInstance;

    private AutoLazyPrefabLoader m_decorationLoader;
    /// <summary>
    /// Starts as Unloaded, so nothing loads until SetState reports Buffer or Loaded, unless
    /// m_forcedVisibleState overrides it.
    /// </summary>
    private DCLObjectState m_dclState = DCLObjectState.Unloaded;

    /// <summary>
    /// True while the decoration is Building; UpdateVisiblePrefab then treats the DCL state as
    /// Loaded, so the build shows even when the area is unloaded.
    /// </summary>
    private bool m_forcedVisibleState;

    /// <summary>
    /// Last DecorationState that OnChanged acted on, used to skip notifications that do not change
    /// the state.
    /// </summary>
    private MetaDecoration.State m_lastState;

    private Coroutine m_loadCoroutine;

    private GameObject m_oldDecoration;

    /// <summary>
    /// During a swap, the previous handle and instance are kept here until InstantiatePrefab has
    /// created the replacement.
    /// </summary>
    private LazyAsset<GameObject>.Handle m_oldHandle;

    private GameObject m_oldInstance;

    private AutoLazyPrefabLoader m_oldLoader;
    private DCLStaticNotifyingObject m_parentDCLObject;

    private IDisposable m_startDelayWaitSub;

    /// <summary>
    /// One loader per variant's SwitchingPrefab, created when variant selection starts and released
    /// once the state leaves SwitchingPreview.
    /// </summary>
    private List<AutoLazyPrefabLoader> m_switchingDecorationLoaders;

    /// <summary>
    /// Set by TriggerBuildStart; the 0.2-second poll in IsWaiting watches it.
    /// </summary>
    private bool m_triggeredToStart;

    private IDisposable m_triggerStartWaitSub;

    /// <summary>
    /// Set when the m_buildStartDelay timer elapses, so the delay is waited out only once.
    /// </summary>
    private bool m_waitedToStartBuilding;

    private bool m_waiting;
    private DecorationInstanceMapController mapController;

    public void SetState(DCLObjectState state)
    {
        this.m_dclState = state;
        this.UpdateVisiblePrefab();
    }

    /// <summary>
    /// Completions for other handles, such as one dropped during a swap, are ignored.
    /// </summary>
    public void OnLazyLoaded(LazyObject.Handle handle)
    {
        if (handle == this.m_currentHandle)
        {
            this.UpdateVisiblePrefab();
        }
    }

    #region double tap

    private IDisposable m_holding;
    private GestureRecognizer m_gesture;

    /// <summary>
    /// The checks run in this order. Default state blocks everything. A winter event window on top
    /// wins before the open-window check, so it works even though that window is open. A decoration
    /// with nothing else to choose gets None, and any other open window also gives None.
    /// </summary>
    private InteractionResult MayVariantSelectionBeOpened()
    {
        if (m_decoration.DecorationState == MetaDecoration.State.Default)
            return InteractionResult.None;

        var topWindow = WindowManager.EarlyInstance.GetTopWindow();

        if (topWindow != null && topWindow is MetaWindow_TLEWinterEvent)
            return InteractionResult.Winter;

        // Example: one Default variant plus a Winter variant that was never purchased gives None;
        // once that Winter variant has been purchased, selection can open.
        if (m_decoration.Variants.Count(v => v.Collection == MetaCollection.CollectionType.Default) == 1 &&
            !m_decoration.Variants.Any(v => v.Collection != MetaCollection.CollectionType.Default && v.EverPurchased))
            return InteractionResult.None;

        if (WindowManager.EarlyInstance.GetWindows(true).Any())
            return InteractionResult.None;

        return InteractionResult.DecorationSelection;
    }

    public void OnDoubleTap()
    {
        var interaction = MayVariantSelectionBeOpened();
        switch (interaction)
        {
            case InteractionResult.None:
                return;
            case InteractionResult.DecorationSelection:
                StartVariantSelection();
                break;
            case InteractionResult.Winter:
                // The top window is read again at tap time. The cast gives null if it is no longer
                // the winter window, and ?. then skips the call.
                var topWindow = WindowManager.EarlyInstance.GetTopWindow();
                if (topWindow != null)
                {
                    var wWindow = topWindow as MetaWindow_TLEWinterEvent;
                    wWindow?.OnDecorationInteractFromMap(m_decoration, gameObject);
                }

                break;
        }
    }

    public void OnSingleTap()
    {
    }

    public bool OnHoldTapBegin(GestureRecognizer gesture)
    {
        m_gesture = gesture;

        // The mode is decided when the hold starts and reused when the timer fires.
        var mode = MayVariantSelectionBeOpened();
        if (mode != InteractionResult.None)
        {
            // Fires once after 0.6 seconds. OnHoldTapEnd disposes the subscription, so releasing
            // earlier cancels it, and AddTo ends it with this component. Returning true claims the
            // hold only when an interaction is possible.
            m_holding = Observable.Interval(TimeSpan.FromSeconds(0.6f)).Take(1).Subscribe(_ =>
            {
                switch (mode)
                {
                    case InteractionResult.DecorationSelection:
                        StartVariantSelection();
                        break;
                    case InteractionResult.Winter:
                        var topWindow = WindowManager.EarlyInstance.GetTopWindow();
                        if (topWindow != null)
                        {
                            var wWindow = topWindow as MetaWindow_TLEWinterEvent;
                            wWindow?.OnDecorationInteractFromMap(m_decoration, gameObject);
                        }

                        break;
                }

                m_holding = null;
            }).AddTo(this);
            return true;
        }

        return false;
    }

    public bool OnHoldTapEnd()
    {
        m_gesture = null;
        m_holding?.Dispose();
        return true;
    }

    #endregion double tap

    private void Start()
    {
        gameObject.AddComponent<RegisterDecorationView>();
        SetupDCL();
    }

    private void SetupDCL()
    {
        // Takes the first DCLStaticNotifyingObject found on this object or its ancestors.
        var ancestorsWithDCL = gameObject.AncestorsAndSelf().OfComponent<DCLStaticNotifyingObject>();
        var parentDCLObject = ancestorsWithDCL.FirstOrDefault();
        // When none is found, one is added here, but this method returns without registering this
        // view as its listener.
        if (parentDCLObject == null)
        {
            Debug.LogError(
                "No DCLStaticNotifyingObject component for this view. This is required for the DCL system to work. Adding one.",
                gameObject);
            gameObject.AddComponent<DCLStaticNotifyingObject>().SetBoundsBasedOnChildRenderers();
            return;
        }

        // A DCL component on this same object is not listened to either; only one on an ancestor
        // gets a listener.
        if (parentDCLObject.gameObject == gameObject)
            return;

        m_parentDCLObject = parentDCLObject;
        m_parentDCLObject.AddListener(this);

        // Applies the parent's current state at once, instead of waiting for its next
        // notification.
        SetState(m_parentDCLObject.State);
    }

    /// <summary>
    /// Moves the ActiveViewsCount and the quest listeners from the previous decoration to the new
    /// one. The old listeners must be cleared while m_decoration still points at the old object.
    /// </summary>
    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();

        if (m_decoration != null)
        {
            m_decoration.ActiveViewsCount--;
        }

        ClearQuestDependencies();

        m_decoration = GetObject();

        if (m_decoration != null)
            m_decoration.ActiveViewsCount++;

        ClearQuestDependencies();
        RegisterQuestDependencies();

        // Seeds m_lastState so that the next OnChanged reacts only to a real state change.
        m_lastState = m_decoration.DecorationState;
        m_forcedVisibleState = m_decoration.DecorationState == MetaDecoration.State.Building;

        UpdateVisiblePrefab();
    }

    protected override void OnChanged()
    {
        base.OnChanged();

        if (m_decoration == null)
            return;

        // A repeated SwitchingPreview is still processed, so changes during the preview refresh
        // the prefab even though the state is unchanged.
        if (m_decoration.DecorationState == m_lastState && m_lastState != MetaDecoration.State.SwitchingPreview)
            return;

        // Leaving SwitchingPreview frees the loaders that PrepareSwitchingPrefabs created.
        if (m_switchingDecorationLoaders != null && m_decoration.DecorationState != MetaDecoration.State.SwitchingPreview)
            CleanupSwitchingPrefabs();

        m_lastState = m_decoration.DecorationState;

        m_forcedVisibleState = m_decoration.DecorationState == MetaDecoration.State.Building;

        UpdateVisiblePrefab();
    }

    protected override void OnObjectReset()
    {
        base.OnObjectReset();

        ClearQuestDependencies();

        if (m_decoration != null)
        {
            m_decoration.ActiveViewsCount--;
        }

        m_decoration = null;
        m_forcedVisibleState = false;

        // With m_decoration null, UpdateVisiblePrefab releases every instance and handle.
        UpdateVisiblePrefab();
    }

    /// <summary>
    /// A destroy quest that has already started destroys the view at once; otherwise the view
    /// listens for its QuestState. The unlock quest is only listened to while it has not started.
    /// </summary>
    private void RegisterQuestDependencies()
    {
        if (m_decoration.DestroyAfterQuest != null)
        {
            if (m_decoration.DestroyAfterQuest.WasStarted)
            {
                Destroy(gameObject);
            }
            else
            {
                MetaDispatcher.AddObjectPropertyDependency(m_decoration.DestroyAfterQuest, MetaProperties.QuestState,
                    HandleDestroyAfterQuest);
            }
        }

        if (m_decoration.UnlockDefaultAfterQuest != null && 
            !m_decoration.UnlockDefaultAfterQuest.WasStarted)
        {
            MetaDispatcher.AddObjectPropertyDependency(
                m_decoration.UnlockDefaultAfterQuest, MetaProperties.QuestState,
                HandleUnlockAfterQuest);
        }
    }

    /// <summary>
    /// Works on the current m_decoration, so callers run it before replacing or clearing that
    /// field.
    /// </summary>
    private void ClearQuestDependencies()
    {
        if (m_decoration == null)
            return;

        if (m_decoration.DestroyAfterQuest != null)
        {
            MetaDispatcher.RemObjectPropertyDependency(m_decoration.DestroyAfterQuest,
                MetaProperties.QuestState,
                HandleDestroyAfterQuest);
        }

        if (m_decoration.UnlockDefaultAfterQuest != null)
        {
            MetaDispatcher.RemObjectPropertyDependency(
                m_decoration.UnlockDefaultAfterQuest, MetaProperties.QuestState,
                HandleUnlockAfterQuest);
        }
    }

    private void HandleDestroyAfterQuest()
    {
        if (m_decoration != null && m_decoration.DestroyAfterQuest.WasStarted)
        {
            Destroy(gameObject);
        }
    }
    
    private void HandleUnlockAfterQuest()
    {
        if (m_decoration != null && m_decoration.UnlockDefaultAfterQuest.WasStarted)
        {
            // Once the unlock quest starts, GetPrefabForCurrentState may return a different
            // prefab, so the view refreshes.
            m_lastState = m_decoration.DecorationState;
            UpdateVisiblePrefab();
        }
    }

    public void StartVariantSelection()
    {
        // The switching loaders are created before the decoration enters selection, so they exist
        // when the state becomes SwitchingPreview.
        PrepareSwitchingPrefabs();
        m_decoration.StartVariantSelection(true);
    }

    public void TriggerBuildStart()
    {
        m_triggeredToStart = true;
    }

    private void PrepareSwitchingPrefabs()
    {
        // Any earlier set of loaders is released first, so repeated selections do not pile up
        // loaders.
        CleanupSwitchingPrefabs();

        m_switchingDecorationLoaders = new List<AutoLazyPrefabLoader>();

        foreach (var variant in m_decoration.Variants)
            m_switchingDecorationLoaders.Add(new AutoLazyPrefabLoader(variant.SwitchingPrefab));
    }

    private void CleanupSwitchingPrefabs()
    {
        if (m_switchingDecorationLoaders != null)
        {
            foreach (var loader in m_switchingDecorationLoaders)
                loader?.Release();

            m_switchingDecorationLoaders = null;
        }
    }

    public void TriggerBuildFinish()
    {
        if (m_waitForTriggerToFinishBuilding)
        {
            mapController?.OnTriggerFinish();
        }
    }

    /// <summary>
    /// The new instance is parented to this transform. The old instance is destroyed only after the
    /// replacement exists, so the map never shows a gap between them. The old handle is released
    /// afterwards.
    /// </summary>
    private void InstantiatePrefab()
    {
        m_currentInstance = Instantiate(m_currentHandle.Asset, transform);

        mapController = m_currentInstance.GetComponent<DecorationInstanceMapController>();
        if (mapController != null)
        {
            mapController.Init(m_decoration, m_waitForTriggerToFinishBuilding, m_buildFinishDelay);
        }

        if (m_oldInstance != null)
        {
            Destroy(m_oldInstance);
            m_oldInstance = null;
        }

        m_oldHandle?.Lazy.Release(ref m_oldHandle, this);
        m_oldHandle = null;
    }

    #region cleanup

    private void OnDestroy()
    {
        if (m_decoration != null)
        {
            m_decoration.ActiveViewsCount--;
        }

        if (m_parentDCLObject != null)
        {
            m_parentDCLObject.RemoveListener(this);
        }

        ClearQuestDependencies();
        // Stops pending coroutines before Release frees the instances and handles.
        StopAllCoroutines();

        Release();
    }

    /// <summary>
    /// Destroys the current and old instances and releases their handles. The next
    /// UpdateVisiblePrefab then starts from no handle.
    /// </summary>
    private void Release()
    {
        if (m_currentInstance != null)
        {
            Destroy(m_currentInstance);
            m_currentInstance = null;
        }

        m_currentHandle?.Lazy.Release(ref m_currentHandle, this);
        m_currentHandle = null;

        if (m_oldInstance != null)
        {
            Destroy(m_oldInstance);
            m_oldInstance = null;
        }

        m_oldHandle?.Lazy.Release(ref m_oldHandle, this);
        m_oldHandle = null;

        if (m_waiting)
        {
            StopAllCoroutines();
            m_waiting = false;
        }
    }

    #endregion cleanup

    private void UpdateVisiblePrefab()
    {
        // Example: Building while the DCL state is Unloaded gives Loaded here, so loading goes
        // ahead.
        var dclState = m_forcedVisibleState ? DCLObjectState.Loaded : m_dclState;

        if (m_decoration == null)
        {
            Release();
            return;
        }

        var prefab = m_decoration.GetPrefabForCurrentState();

        if (prefab == null || dclState == DCLObjectState.Unloaded)
        {
            Release();
            return;
        }

        // Any other DCL state leaves whatever is already loaded or shown untouched.
        if (dclState != DCLObjectState.Buffer && dclState != DCLObjectState.Loaded)
            return;

        // If the handle is not done yet, instantiation waits for OnLazyLoaded to call this method
        // again.
        if (m_currentHandle == null)
            prefab.Acquire(ref m_currentHandle, this);
        else if (m_currentHandle.Lazy != prefab)
        {
            // A swap while the new asset is still loading, or before it was instantiated, drops
            // that handle. A swap after its instance exists keeps that instance as m_oldInstance,
            // so it stays visible until InstantiatePrefab replaces it.
            if (!m_currentHandle.Done || m_currentInstance == null)
            {
                //Release any unfinished loading
                m_currentHandle.Lazy.Release(ref m_currentHandle, this);
                m_currentHandle = null;
            }
            else
            {
                m_oldHandle = m_currentHandle;
                m_oldInstance = m_currentInstance;

                m_currentInstance = null;
                m_currentHandle = null;
            }

            prefab.Acquire(ref m_currentHandle, this);
        }

        // A non-null m_currentInstance means this handle already has its instance, so it is
        // created only once.
        if (m_currentHandle.Done && m_currentInstance == null)
        {
            // While waiting, an old instance from a swap stays visible.
            if (IsWaiting())
                return;

            InstantiatePrefab();
        }
    }

    /// <summary>
    /// Only a Building decoration can wait. The gates are checked in order: condition, trigger,
    /// delay. Each poll or timer callback calls UpdateVisiblePrefab again, which checks the
    /// remaining gates. Example: with both the trigger and a 2-second delay, the delay timer starts
    /// only after the trigger is seen.
    /// </summary>
    private bool IsWaiting()
    {
        if (m_decoration == null || m_decoration.DecorationState != MetaDecoration.State.Building)
            return false;

        if (m_buildStartCondition != null && !m_buildStartCondition.GetConditionResult())
            return true;

        if (m_waitForTriggerToStartBuilding && !m_triggeredToStart)
        {
            // The null check keeps repeated calls from starting more than one poll.
            if (m_triggerStartWaitSub == null)
            {
                m_triggerStartWaitSub = Observable.Interval(TimeSpan.FromSeconds(0.2f))
                    .Where(x => m_triggeredToStart)
                    .Take(1).Subscribe(_ =>
                    {
                        m_triggerStartWaitSub = null;
                        UpdateVisiblePrefab();
                    }).AddTo(this);
            }

            return true;
        }

        if (m_buildStartDelay > 0 && !m_waitedToStartBuilding &&
            m_decoration.SelectedVariant.Collection != MetaCollection.CollectionType.Winter)
        {
            // The null check keeps the timer from starting again while it is already running.
            if (m_startDelayWaitSub == null)
            {
                m_startDelayWaitSub = Observable.Timer(TimeSpan.FromSeconds(m_buildStartDelay)).Subscribe(_ =>
                {
                    m_waitedToStartBuilding = true;
                    m_startDelayWaitSub = null;
                    UpdateVisiblePrefab();
                }).AddTo(this);
            }

            return true;
        }

        return false;
    }
}
