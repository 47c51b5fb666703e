/*
 * Binds one record, plus optional property overrides, to every MetaView on its GameObject and
 * tells those views when to refresh. Changing the record moves the dispatcher listeners from the
 * old record to the new one and marks a pending refresh level; LateUpdate then calls the views'
 * hooks once, so several changes in one frame produce a single refresh. Property reads check the
 * local overrides first and fall back to the record. A context can be made the slave of a master:
 * its views read the master context, and the master forwards its change and reset hooks to them.
 * Start waits for MetaManager, initialises the views once, and then takes a record from a provider
 * if nothing set one earlier.
 */
namespace AM.MetaSystem
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Serialization;

    /// <summary>
    /// Only one context per GameObject; GetViews collects every MetaView on that object, so all of
    /// them are driven by this context.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class MetaContext : MonoBehaviour
    {
        /*************************************************************************/
        /*  Serialized Properties                                                */
        /*************************************************************************/
        [SerializeField]
        [FormerlySerializedAs("m_MasterView")]
        private bool m_masterView = false;

        /*************************************************************************/
        /*  Private Members                                                      */
        /*************************************************************************/
        private bool m_initialized = false;
        /// <summary>
        /// The current record; null means empty, though GetObject may still return a provider's
        /// record until Initialize has run.
        /// </summary>
        private MetaObject m_metaObject = null;
        /// <summary>
        /// Overrides that win over the record's own values in HasProperty, GetProperty and
        /// ResolveKey; they are cleared on every record change.
        /// </summary>
        private MetaPropertyDictionary m_properties = new MetaPropertyDictionary();

        /// <summary>
        /// Not serialized, so the cache is rebuilt at runtime by GetViews.
        /// </summary>
        [System.NonSerialized]
        private MetaView[] m_views = null;

        /// <summary>
        /// Pending refresh level; raised by edits and listener callbacks, and consumed and reset to
        /// None by CallLateEvents.
        /// </summary>
        private LateUpdateDirty m_lateUpdateDirty = LateUpdateDirty.None;

        private MetaContext m_masterContext;
        /// <summary>
        /// Null while there are no slaves; AddSlave creates it and RemSlave sets it back to null
        /// when the last slave leaves.
        /// </summary>
        private List<MetaContext> m_slaveContexts;

        /*************************************************************************/
        /*  Enums                                                                */
        /*************************************************************************/
        private enum LateUpdateDirty
        {
            /// <summary>
            /// Order matters: ties use "&lt;" to escalate, and ObjectChanged also fires Changed in
            /// CallLateEvents.
            /// </summary>
            None = 0,
            /// <summary>
            /// Set by property edits and by the record's change listener; only OnChanged runs.
            /// </summary>
            Changed = 1,
            /// <summary>
            /// Set when the record is replaced, by AddSlave and by ForceRefresh; OnObjectChanged
            /// and then OnChanged run.
            /// </summary>
            ObjectChanged = 2,
        }

        /*************************************************************************/
        /*  Getters                                                              */
        /*************************************************************************/
        public bool InitialChange { get; internal set; }

        /// <summary>
        /// Example: moving slave A from master M1 to M2 makes M1 reset A's views, M2 clear A's
        /// record and flag ObjectChanged, rebinds A's views to M2, and then fires OnObjectChanged
        /// and OnChanged on A at once.
        /// </summary>
        public MetaContext MasterContext
        {
            get { return m_masterContext; }
            set
            {
                // Early exit avoids adding a slave twice to the same master.
                if (m_masterContext == value)
                    return;

                if (m_masterContext != null)
                {
                    // Leaving the old master first resets this context's views through RemSlave.
                    m_masterContext.RemSlave(this);
                }

                m_masterContext = value;

                if (m_masterContext != null)
                {
                    m_masterContext.AddSlave(this);
                }

                MetaView[] views = GetViews();
                // Views of a slave read from the master context; with no master they read from
                // this one.
                MetaContext context = m_masterContext == null ? this : m_masterContext;

                for (int i = 0; i < views.Length; i++)
                    views[i].Context = context;

                // Runs the pending hooks now rather than at LateUpdate; views were rebound just
                // above, so the hooks already see the new context.
                CallLateEvents();
            }
        }

        internal void AddSlave(MetaContext context)
        {
            // The list is created only when the first slave arrives.
            if (m_slaveContexts == null)
                m_slaveContexts = new List<MetaContext>();
            m_slaveContexts.Add(context);
            
            // A slave drops its own record; its views follow the master's record from now on.
            context.SetObject(null);

            // Flags ObjectChanged so the slave's views fully refresh at the next late update.
            if (context.m_lateUpdateDirty < LateUpdateDirty.ObjectChanged)
                context.m_lateUpdateDirty = LateUpdateDirty.ObjectChanged;
        }

        /// <summary>
        /// With no slave list this does nothing, not even a reset; otherwise the given context is
        /// reset even if it was not in the list.
        /// </summary>
        internal void RemSlave(MetaContext context)
        {
            if (m_slaveContexts == null)
                return;
            m_slaveContexts.Remove(context);
            // Dropping the empty list lets DoOnSlaveViews return early.
            if (m_slaveContexts.Count == 0)
                m_slaveContexts = null;

            // The removed slave's views reset, since they no longer have the master's record.
            context.CallOnObjectReset();
        }

        /*************************************************************************/
        /*  Setters                                                              */
        /*************************************************************************/
        public bool SetLink(MetaLink value, bool initialChange = false)
        {
            // Returns false when a view refuses the record or nothing would change; InitialChange
            // is then left untouched.
            if (!SetObjectWithProperties(value.MetaObject, value.GetProperties()))
                return false;

            InitialChange = initialChange;
            return true;
        }

        /// <summary>
        /// Passes no properties, so existing overrides are dropped: with record R and one override,
        /// SetObject(R) sees the same record, zero new properties and Count 1, and so counts as a
        /// change.
        /// </summary>
        public bool SetObject(MetaObject value, bool initialChange = false)
        {
            if (!SetObjectWithProperties(value, null))
                return false;

            InitialChange = initialChange;
            return true;
        }
        
        /*************************************************************************/
        /*  Getters                                                              */
        /*************************************************************************/
        public MetaObject GetObject()
        {
            // Before Initialize, the object comes from a provider on the same GameObject, so
            // lookups work before Start has run.
            if (m_metaObject == null && !m_initialized)
                return FindInitialObject();
            return m_metaObject;
        }

        public bool HasObject()
        {
            return GetObject() != null;
        }

        public MetaCompareResult Compare(MetaObject value)
        {
            // Reads the stored m_metaObject, not GetObject, so a context that only has a
            // provider's record before Initialize compares as having none.
            return MetaComparer.Compare(m_metaObject, m_properties, value, null);
        }

        public MetaCompareResult Compare(MetaLink value)
        {
            // A null link returns early without reaching MetaComparer.
            if (value == null)
                return MetaCompareResult.DifferentOrNull;
            return MetaComparer.Compare(m_metaObject, m_properties, value.MetaObject, value.GetProperties());
        }

        public MetaCompareResult Compare(MetaContext value)
        {
            if (value == null)
                return MetaCompareResult.DifferentOrNull;
            return MetaComparer.Compare(m_metaObject, m_properties, value.m_metaObject, value.m_properties);
        }

        public bool AcceptsObject(MetaObject value)
        {
            // All is true for an empty sequence, so a context with no views accepts any record.
            return GetViews().All(v => v.AcceptsObject(value));
        }

        /// <summary>
        /// Unlike the Set methods, this needs no record and always flags Changed.
        /// </summary>
        public void AddProperty<T>(MetaProperty<T> metaProperty, T value)
        {
            m_properties.Add(metaProperty, value);
            if (m_lateUpdateDirty < LateUpdateDirty.Changed)
                m_lateUpdateDirty = LateUpdateDirty.Changed;
        }

        public void RemoveProperty(MetaProperty metaProperty)
        {
            m_properties.Remove(metaProperty);
            if (m_lateUpdateDirty < LateUpdateDirty.Changed)
                m_lateUpdateDirty = LateUpdateDirty.Changed;
        }

        public bool HasProperty(MetaProperty metaProperty)
        {
            MetaObject metaObject = GetObject();
            // Without a record this is false, even when an override exists under that property.
            if (null == metaObject)
                return false;

            if (m_properties.Contains(metaProperty))
                return true;

            return metaObject.HasProperty(metaProperty);
        }

        public T GetProperty<T>(MetaProperty<T> metaProperty)
        {
            MetaObject metaObject = GetObject();
            if (null == metaObject)
                return default(T);

            object value = null;
            // An override stored under the property wins over the record's value.
            if (m_properties.TryGetValue(metaProperty, out value))
                return (T)value;

            return metaObject.GetProperty(metaProperty);
        }

        public bool SetProperty<T>(MetaProperty<T> metaProperty, T value)
        {
            MetaObject metaObject = GetObject();
            if (null == metaObject)
                return false;

            // When the dictionary's Set returns false, nothing is flagged and the call reports
            // false.
            if (!m_properties.Set(metaProperty, value))
                return false;

            if (m_lateUpdateDirty < LateUpdateDirty.Changed)
                m_lateUpdateDirty = LateUpdateDirty.Changed;

            return true;
        }

        public bool SetOrAddProperty<T>(MetaProperty<T> metaProperty, T value)
        {
            MetaObject metaObject = GetObject();
            if (null == metaObject)
                return false;

            // Same as SetProperty, but the dictionary may add the entry instead of only updating
            // it.
            if (!m_properties.SetOrAdd(metaProperty, value))
                return false;

            if (m_lateUpdateDirty < LateUpdateDirty.Changed)
                m_lateUpdateDirty = LateUpdateDirty.Changed;

            return true;
        }

        public T GetView<T>() where T : MetaView
        {
            // Returns the first view assignable to T, in component order, or null when none is.
            foreach (var view in GetViews())
            {
                var target = view as T;
                if(target != null)
                    return target;
            }

            return null;
        }

        public object ResolveKey(string key)
        {
            MetaObject metaObject = GetObject();
            if (null == metaObject)
                return null;

            // Overrides are scanned by property name, and the first match wins over the record's
            // own key.
            foreach (var pair in m_properties)
            {
                if (pair.Key.Name == key)
                    return pair.Value;
            }

            return metaObject.ResolveKey(key);
        }

        public static T FindMasterView<T>(MetaObject metaObject) where T : MetaView
        {
            // Searches every loaded object of type T, and only contexts marked as master views
            // match; GetObject lets a provider's record match before initialisation.
            return FindObjectsOfType<T>()
                .Where(r => r.Context.m_masterView && r.Context.GetObject() == metaObject)
                .FirstOrDefault();
        }

        internal MetaPropertyDictionary GetProperties()
        {
            // Returns the live dictionary, so callers see later edits.
            return m_properties;
        }

        /*************************************************************************/
        /*  Private Methods                                                      */
        /*************************************************************************/
        private bool SetObjectWithProperties(MetaObject metaObject, MetaPropertyDictionary properties)
        {
            // A null record is always accepted; it clears the view.
            if (metaObject != null && !AcceptsObject(metaObject))
                return false;

            if (!ShouldChangeObject(metaObject, properties))
                return false;

            // Must run before m_metaObject is replaced, because it reads the current record to
            // remove its listeners.
            OnObjectWillChange();

            m_metaObject = metaObject;
            // Properties are always dropped, and copied only when both a record and properties are
            // given, so a null record leaves none.
            m_properties.Clear();
            if (null != metaObject && properties != null)
            {
                m_properties = new MetaPropertyDictionary(properties);
            }

            // Registers listeners on the new record and sets the refresh level, or resets the
            // views when the record is null.
            OnObjectDidChanged();
            return true;
        }

        private bool ShouldChangeObject(MetaObject metaObject, MetaPropertyDictionary properties)
        {
            // Records are compared by reference.
            if (metaObject != m_metaObject)
                return true;

            // Same record with no new properties: change only if old ones must be cleared.
            if (properties == null || properties.Count == 0)
                return m_properties.Count > 0;

            return !properties.Equals(m_properties);
        }

        private MetaObject FindInitialObject()
        {
            // A provider is optional; without one, an uninitialised empty context reports no
            // record.
            var provider = GetComponent<MetaContextObjectProvider>();

            if (provider == null)
                return null;

            return provider.MetaObject;
        }

        private IEnumerator Start()
        {
            // Views must not initialise before MetaManager is ready, so Start waits as a
            // coroutine.
            if (!MetaManager.Initialized)
            {
                yield return MetaManager.WaitUntilInitialized();
            }

            // Initialize runs before the provider lookup; once m_initialized is set, GetObject
            // stops consulting the provider.
            Initialize();

            // A record set by a container before Start is kept; the provider only fills an empty
            // context.
            if (m_metaObject == null)
            {
                MetaObject metaObject = FindInitialObject();
                if (metaObject != null)
                {
                    SetObject(metaObject, true);
                }
            }
        }

        /// <summary>
        /// Called on every pooled get: InitialChange is set again each time, but the views'
        /// OnInitialize hook runs only once per instance.
        /// </summary>
        internal void Initialize()
        {
            InitialChange = true;

            if (!m_initialized)
            {
                CallOnInitialize();
                m_initialized = true;
            }
        }

        internal void ForceRefresh()
        {
            // Assigns rather than escalates; ObjectChanged is already the highest level.
            m_lateUpdateDirty = LateUpdateDirty.ObjectChanged;
        }

        private void OnDestroy()
        {
            // Detaching from the master first removes this context from its slave list.
            MasterContext = null;

            // Clearing the record removes the dispatcher listeners and resets the views before
            // they are finalised.
            if (m_metaObject != null)
                SetObject(null);

            // Finalize runs only when Initialize ran, so the two hooks stay paired.
            if (m_initialized)
            {
                CallOnFinalize();
            }
        }

        private void LateUpdate()
        {
            // Runs once per frame: two SetProperty calls in one frame give a single OnChanged.
            CallLateEvents();
        }

        private void OnObjectWillChange()
        {
            // Reads the record before it is replaced, so listeners come off the old record.
            MetaObject metaObject = GetObject();
            if (metaObject != null)
            {
                // The destroyed listener exists only for dynamic records, so it is removed only
                // for them.
                if (metaObject.IsDynamic)
                {
                    MetaDispatcher.RemObjectDestroyedListener(metaObject, OnObjectDestroyListener);
                }
                MetaDispatcher.RemObjectListener(metaObject, OnObjectListener);
            }
        }

        private void OnObjectDidChanged()
        {
            MetaObject metaObject = GetObject();
            if (metaObject != null)
            {
                MetaDispatcher.AddObjectListener(metaObject, OnObjectListener);
                if (metaObject.IsDynamic)
                {
                    MetaDispatcher.AddObjectDestroyedListener(metaObject, OnObjectDestroyListener);
                }
                // Always a full refresh after a new record, overriding any lesser pending flag.
                m_lateUpdateDirty = LateUpdateDirty.ObjectChanged;
            }
            else
            {
                // A cleared record resets the views immediately instead of waiting for LateUpdate.
                CallOnObjectReset();
                // Reset already ran now, so no late refresh is left pending.
                m_lateUpdateDirty = LateUpdateDirty.None;
            }
        }

        private void CallLateEvents()
        {
            // ObjectChanged calls both hooks: OnObjectChanged first, then OnChanged.
            if (m_lateUpdateDirty >= LateUpdateDirty.ObjectChanged)
            {
                CallOnObjectChanged();
            }
            if (m_lateUpdateDirty >= LateUpdateDirty.Changed)
            {
                CallOnChanged();
            }
            m_lateUpdateDirty = LateUpdateDirty.None;
            // InitialChange holds for one refresh only and is cleared after it.
            InitialChange = false;
        }

        private void OnObjectListener()
        {
            // A change on the record itself asks only for OnChanged, never for a full object
            // refresh.
            if (m_lateUpdateDirty < LateUpdateDirty.Changed)
                m_lateUpdateDirty = LateUpdateDirty.Changed;
        }

        private void OnObjectDestroyListener()
        {
            // When a dynamic record is destroyed the context empties itself, which resets its
            // views at once.
            SetObject(null);
        }

        private MetaView[] GetViews()
        {
            // An empty array is fetched again, so views added later are found while none were
            // present.
            if (m_views == null || m_views.Length == 0)
                m_views = GetComponents<MetaView>();

            return m_views;
        }

        private void DoOnSlaveViews(System.Action<MetaView> func)
        {
            // Slave views receive the same hooks, after this context's own views.
            if (m_slaveContexts == null)
                return;

            for (int i = 0; i < m_slaveContexts.Count; i++)
            {
                var subViews = m_slaveContexts[i].GetViews();
                for (int j = 0; j < subViews.Length; j++)
                    func(subViews[j]);
            }
        }

        private void CallOnObjectChanged()
        {
            foreach (var modelView in GetViews())
            {
                modelView.CallOnObjectChanged();
            }

            DoOnSlaveViews(v => v.CallOnObjectChanged());
        }

        private void CallOnObjectReset()
        {
            foreach (var modelView in GetViews())
            {
                modelView.CallOnObjectReset();
            }

            DoOnSlaveViews(v => v.CallOnObjectReset());
        }

        private void CallOnChanged()
        {
            foreach (var modelView in GetViews())
            {
                modelView.CallOnChanged();
            }

            DoOnSlaveViews(v => v.CallOnChanged());
        }

        private void CallOnInitialize()
        {
            // Initialise and finalise hooks reach only this context's views; unlike the change
            // hooks, they are not forwarded to slaves.
            foreach (var s in GetViews())
            {
                s.CallOnInitialize();
            }
        }

        private void CallOnFinalize()
        {
            foreach (var s in GetViews())
            {
                s.CallOnFinalize();
            }
        }
    }
}
