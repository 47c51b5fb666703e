/*
 * Shows the prefab for a decoration's current state as a child of this object, loading it lazily
 * and creating it only while the enclosing DCLStaticNotifyingObject is in Buffer or Loaded state,
 * or whenever the decoration is Building. Changes from the meta object, the DCL listener, lazy
 * load callbacks, quest state callbacks and UniRx timers all end in UpdateVisiblePrefab. When the
 * prefab changes, the previous instance and handle are kept as old ones until the new instance
 * exists, so the swap does not blank out. While Building, creation can be held back by a
 * condition, a start trigger and a start delay.
 */
using System;
using System.Linq;
using AM.LazySystem;
using AM.MetaSystem;
using MetaModel;
using UniRx;
using Unity.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;
using Object = UnityEngine.Object;

public class MetaDecorationStandardMapView : MetaView<MetaDecorationStandard>, IDCLStateListener, ILazyListener
{
    /// <summary>
    /// Passed to the instance's DecorationInstanceMapController along with the finish-trigger flag.
    /// </summary>
    [SerializeField] float m_buildFinishDelay;

    [SerializeField] private ActionCondition m_buildStartCondition;
    [SerializeField] float m_buildStartDelay;

    [FormerlySerializedAs("m_waitForTrigger")] [SerializeField]
    bool m_waitForTriggerToStartBuilding;

    [SerializeField] bool m_waitForTriggerToFinishBuilding;


    /// <summary>
    /// Handle for the current state's prefab; m_currentInstance is created from it only once it is
    /// Done.
    /// </summary>
    LazyAsset<GameObject>.Handle m_currentHandle;
    GameObject m_currentInstance;

    private MetaDecorationStandard m_decoration;

    private DCLObjectState m_dclState = DCLObjectState.Unloaded;

    /// <summary>
    /// True while the decoration is Building, which makes UpdateVisiblePrefab treat the DCL state
    /// as Loaded.
    /// </summary>
    private bool m_forcedVisibleState;
    MetaDecoration.State m_lastState;

    /// <summary>
    /// Previous handle and instance, kept visible during a prefab swap and released in
    /// InstantiatePrefab or Release.
    /// </summary>
    LazyAsset<GameObject>.Handle m_oldHandle;
    GameObject m_oldInstance;
    private DCLStaticNotifyingObject m_parentDCLObject;

    private IDisposable m_startDelayWaitSub;

    DecorationInstanceMapController mapController;

    private bool m_triggeredToStart;
    private IDisposable m_triggerStartWaitSub;
    private bool m_waitedToStartBuilding;


    /// <summary>
    /// Listener callback: stores the DCL state and reevaluates what should be shown.
    /// </summary>
    public void SetState(DCLObjectState state)
    {
        m_dclState = state;
        UpdateVisiblePrefab();
    }

    /// <summary>
    /// Ignores handles other than the current one, such as the old handle kept during a swap.
    /// </summary>
    public void OnLazyLoaded(LazyObject.Handle handle)
    {
        if (handle == m_currentHandle)
            UpdateVisiblePrefab();
    }

    void Start()
    {
        SetupDCL();
    }


    /// <summary>
    /// Takes the nearest DCLStaticNotifyingObject on this object or its ancestors. If one has to be
    /// added, or it sits on this same object, no listener is registered here and m_dclState stays
    /// Unloaded unless SetState is called.
    /// </summary>
    void SetupDCL()
    {
        var parentDCLObject = gameObject.AncestorsAndSelf().OfComponent<DCLStaticNotifyingObject>().FirstOrDefault();
        if (parentDCLObject == null)
        {
            Debug.LogError(
                "No DCLStaticNotifyingObject component for this view. This is required for the DCL system to work. Adding one.",
                gameObject);
            gameObject.AddComponent<DCLStaticNotifyingObject>().SetBoundsBasedOnChildRenderers();
            return;
        }

        if (parentDCLObject.gameObject == gameObject)
            return;

        m_parentDCLObject = parentDCLObject;
        m_parentDCLObject.AddListener(this);

        SetState(m_parentDCLObject.State);
    }

    /// <summary>
    /// Moves the ActiveViewsCount reference and the quest subscriptions from the previous
    /// decoration to the new one before resyncing state.
    /// </summary>
    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();
        if (m_decoration != null)
            m_decoration.ActiveViewsCount--;
        ClearQuestDependencies();
        m_decoration = (MetaDecorationStandard) GetObject();
        if (m_decoration != null)
            m_decoration.ActiveViewsCount++;

        RegisterQuestDependencies();

        m_lastState = m_decoration.DecorationState;
        m_forcedVisibleState = m_decoration.DecorationState == MetaDecoration.State.Building;
        UpdateVisiblePrefab();
    }

    /// <summary>
    /// Reacts only when DecorationState differs from the last seen one; leaving Building drops
    /// forced visibility so the DCL state governs again.
    /// </summary>
    protected override void OnChanged()
    {
        base.OnChanged();
        if (m_decoration == null)
            return;
        if (m_decoration.DecorationState == m_lastState)
            return;

        m_lastState = m_decoration.DecorationState;
        m_forcedVisibleState = m_decoration.DecorationState == MetaDecoration.State.Building;
        UpdateVisiblePrefab();
    }

    /// <summary>
    /// With m_decoration null, the closing UpdateVisiblePrefab releases every instance, handle and
    /// pending wait.
    /// </summary>
    protected override void OnObjectReset()
    {
        if (m_decoration != null)
            m_decoration.ActiveViewsCount--;
        ClearQuestDependencies();
        m_decoration = null;

        base.OnObjectReset();

        m_decoration = null;
        m_forcedVisibleState = false;
        UpdateVisiblePrefab();
    }

    /// <summary>
    /// Only sets the flag; the interval subscription made in IsWaiting notices it on its next tick.
    /// </summary>
    public void TriggerBuildStart()
    {
        m_triggeredToStart = true;
    }

    public void TriggerBuildFinish()
    {
        // mapController is null when the instance lacks that component, so the call is skipped.
        if (m_waitForTriggerToFinishBuilding)
            mapController?.OnTriggerFinish();
    }

    #region Quest dependencies

    /// <summary>
    /// A destroy quest that has already started destroys this view at once; otherwise both quests
    /// are watched through their QuestState property.
    /// </summary>
    void RegisterQuestDependencies()
    {
        if (m_decoration.DestroyAfterQuest != null)
        {
            if (m_decoration.DestroyAfterQuest.WasStarted)
            {
                Destroy(gameObject);
            }
            else
            {
                MetaDispatcher.AddObjectPropertyDependency(m_decoration.DestroyAfterQuest,
                    MetaProperties.QuestState, HandleDestroyAfterQuest);
            }
        }

        if (m_decoration.UnlockDefaultAfterQuest != null)
        {
            if (!m_decoration.UnlockDefaultAfterQuest.WasStarted)
            {
                MetaDispatcher.AddObjectPropertyDependency(m_decoration.UnlockDefaultAfterQuest,
                    MetaProperties.QuestState, HandleUnlockAfterQuest);
            }
        }
    }

    /// <summary>
    /// Mirrors RegisterQuestDependencies for whichever decoration is bound at the time of the call.
    /// </summary>
    void ClearQuestDependencies()
    {
        if (m_decoration?.DestroyAfterQuest != null)
            MetaDispatcher.RemObjectPropertyDependency(m_decoration.DestroyAfterQuest, MetaProperties.QuestState,
                HandleDestroyAfterQuest);

        if (m_decoration?.UnlockDefaultAfterQuest != null)
            MetaDispatcher.RemObjectPropertyDependency(m_decoration.UnlockDefaultAfterQuest, MetaProperties.QuestState,
                HandleUnlockAfterQuest);
    }

    void HandleDestroyAfterQuest()
    {
        // The dependency fires on any quest state change, so WasStarted is checked again.
        if (m_decoration != null)
            if (m_decoration.DestroyAfterQuest.WasStarted)
                Destroy(gameObject);
    }

    void HandleUnlockAfterQuest()
    {
        if (m_decoration != null)
            if (m_decoration.UnlockDefaultAfterQuest.WasStarted)
            {
                m_lastState = m_decoration.DecorationState;
                UpdateVisiblePrefab();
            }
    }

    /// <summary>
    /// Completes a swap begun in UpdateVisiblePrefab: the old instance is destroyed and its handle
    /// released only after the new instance exists.
    /// </summary>
    void InstantiatePrefab()
    {
        m_currentInstance = Object.Instantiate(m_currentHandle.Asset, transform);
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

        if (m_oldHandle != null)
            m_oldHandle.Lazy.Release(ref m_oldHandle, this);

        m_oldHandle = null;
    }

    #endregion

    #region Common

    /// <summary>
    /// Balances the ActiveViewsCount increment and drops every subscription before releasing
    /// assets.
    /// </summary>
    void OnDestroy()
    {
        if (m_decoration != null)
            m_decoration.ActiveViewsCount--;

        if (m_parentDCLObject != null)
            m_parentDCLObject.RemoveListener(this);

        ClearQuestDependencies();

        StopAllCoroutines();

        Release();
    }

    /// <summary>
    /// After this, the next UpdateVisiblePrefab starts again from Acquire, and any pending wait can
    /// be recreated.
    /// </summary>
    void Release()
    {
        if (m_currentInstance != null)
        {
            Destroy(m_currentInstance);
            m_currentInstance = null;
        }

        if (m_currentHandle != null)
            m_currentHandle.Lazy.Release(ref m_currentHandle, this);
        m_currentHandle = null;

        if (m_oldInstance != null)
        {
            Destroy(m_oldInstance);
            m_oldInstance = null;
        }

        if (m_oldHandle != null)
            m_oldHandle.Lazy.Release(ref m_oldHandle, this);

        m_oldHandle = null;

        m_startDelayWaitSub?.Dispose();
        m_startDelayWaitSub = null;
        m_triggerStartWaitSub?.Dispose();
        m_triggerStartWaitSub = null;
    }

    void UpdateVisiblePrefab()
    {
        // Forced visibility makes a Building decoration show even when its DCL object is Unloaded.
        var state = m_forcedVisibleState ? DCLObjectState.Loaded : m_dclState;

        if (m_decoration == null)
        {
            Release();
            return;
        }

        var prefab = m_decoration.GetPrefabForCurrentState();
        if (prefab == null || state == DCLObjectState.Unloaded)
        {
            Release();
            return;
        }

        // A state other than Unloaded, Buffer or Loaded leaves the current handle and instance as
        // they are.
        if (state == DCLObjectState.Buffer || state == DCLObjectState.Loaded)
        {
            if (m_currentHandle == null)
            {
                prefab.Acquire(ref m_currentHandle, this);
            }
            else if (m_currentHandle.Lazy != prefab)
            {
                // A handle that has not finished or has no instance yet is dropped outright,
                // because there is no instance of it to keep showing.
                if (!m_currentHandle.Done || m_currentInstance == null)
                {
                    m_currentHandle.Lazy.Release(ref m_currentHandle, this);
                    m_currentHandle = null;
                }
                else
                {
                    // The loaded instance stays on screen as the old one while the new prefab
                    // loads.
                    m_oldHandle = m_currentHandle;
                    m_oldInstance = m_currentInstance;
                    m_currentInstance = null;
                    m_currentHandle = null;
                }

                prefab.Acquire(ref m_currentHandle, this);
            }

            // If IsWaiting holds, the handle stays loaded but uninstantiated; a wait subscription
            // or a later update calls back here.
            if (m_currentHandle.Done && m_currentInstance == null)
            {
                if (IsWaiting())
                    return;
                InstantiatePrefab();
            }
        }
    }

    /// <summary>
    /// Holds creation back only while Building, checking in order the condition, the start trigger,
    /// then the start delay. A failing condition sets up no callback, so it is checked again only
    /// on the next update.
    /// </summary>
    bool IsWaiting()
    {
        if (m_decoration == null || m_decoration.DecorationState != MetaDecoration.State.Building)
            return false;

        if (m_buildStartCondition != null)
        {
            bool result = m_buildStartCondition.GetConditionResult();
            if(!result) return true;
        }

        if (m_waitForTriggerToStartBuilding && !m_triggeredToStart)
        {
            // The null check keeps repeated updates from stacking subscriptions. Polling every 0.2
            // s, a trigger at 0.5 s is noticed at the 0.6 s tick.
            if (m_triggerStartWaitSub == null)
                m_triggerStartWaitSub =
                    Observable.Interval(TimeSpan.FromSeconds(0.2f))
                        .Where(x => m_triggeredToStart)
                        .Take(1)
                        .Subscribe(_ =>
                        {
                            m_triggerStartWaitSub = null;
                            UpdateVisiblePrefab();
                        })
                        .AddTo(this);

            return true;
        }

        // The delay runs only after the trigger has passed, because the trigger branch returns
        // first; with a 2 s delay, creation follows at least 2 s after the trigger is noticed.
        if (m_buildStartDelay > 0f && !m_waitedToStartBuilding)
        {
            if (m_startDelayWaitSub == null)
                m_startDelayWaitSub =
                    Observable.Timer(TimeSpan.FromSeconds(m_buildStartDelay))
                        .Subscribe(_ =>
                        {
                            // Set once, so later updates skip the delay.
                            m_waitedToStartBuilding = true;
                            m_startDelayWaitSub = null;
                            UpdateVisiblePrefab();
                        })
                        .AddTo(this);

            return true;
        }


        return false;
    }

    #endregion
}
