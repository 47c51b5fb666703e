using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AM.MetaSystem
{
    /// <summary>
    /// <see cref="MetaDispatcher"/> class serves as dependency and event management for <see cref="MetaObject"/>.
    /// Object which depends on <see cref="MetaObject"/>, can be automatically invoked as objects changes.
    /// Use this to determine UI consistency, make serialization efficient and more.
    /// </summary>
    public static class MetaDispatcher
    {
        /// <summary>
        /// Hidded object used by event system to record changes in <see cref="MetaObject"/> properties.
        /// </summary>
        private struct ObjectKey : IComparable<ObjectKey>
        {
            /// <summary>
            /// Invoke listener in response to property change on an object.
            /// </summary>
            public ObjectKey(MetaObject metaObject)
            {
                m_object = metaObject;
                m_property = null;
            }

            /// <summary>
            /// Invoke listener in response to object and property change.
            /// </summary>
            public ObjectKey(MetaObject metaObject, MetaProperty metaProperty)
            {
                m_object = metaObject;
                m_property = metaProperty;
            }

            /// <summary>
            /// Hidden comparing method used by listeners system .
            /// </summary>
            public int CompareTo(ObjectKey rhs)
            {
                // Keys are ordered first by Unity instance ID, so the same MetaObject always lands
                // on the same key. A null m_object here throws, which means object keys need a
                // live object reference.
                int idCompare = Comparer<int>.Default.Compare(m_object.GetInstanceID(), rhs.m_object.GetInstanceID());
                if (idCompare == 0)
                {
                    // Within one object, the whole-object key (null property) is a separate entry
                    // from each property key. The default comparer puts null before any property.
                    return Comparer<MetaProperty>.Default.Compare(m_property, rhs.m_property);
                }
                return idCompare;
            }

            private MetaObject m_object;
            private MetaProperty m_property;
        }

        /// <summary>
        /// Hidded typeobject used by event system to record changes in <see cref="MetaObject"/> properties.
        /// </summary>
        private struct TypeKey : IComparable<TypeKey>
        {
            /// <summary>
            /// Invoke listener in response to creating or destroying.
            /// </summary>
            public TypeKey(Type metaType)
            {
                m_type = metaType;
                m_property = null;
            }

            /// <summary>
            /// Invoke listener in response to property change on the object.
            /// </summary>
            public TypeKey(Type metaType, MetaProperty metaProperty)
            {
                m_type = metaType;
                m_property = metaProperty;
            }

            /// <summary>
            /// Hidden comparing method used by listeners system .
            /// </summary>
            public int CompareTo(TypeKey rhs)
            {
                // Types are ordered by hash code rather than by name. Two distinct types with
                // equal hash codes would share a key and merge their action lists.
                int typesCompare = Comparer<int>.Default.Compare(m_type.GetHashCode(), rhs.m_type.GetHashCode());
                if (typesCompare == 0)
                {
                    // A null property stands for "any property of this type", and also for the
                    // created and destroyed keys.
                    return Comparer<MetaProperty>.Default.Compare(m_property, rhs.m_property);
                }
                return typesCompare;
            }

            private Type m_type;
            private MetaProperty m_property;
        }

        /// <summary>
        /// Hidded snapshot used by event system to record changes in <see cref="MetaObject"/> properties.
        /// </summary>
        private struct DependencySnapshot
        {
            public MetaObject Object;
            public MetaProperty Property;
            public object ValueBefore;
            public object ValueAfter;
        }

        /// <summary>
        /// Nesting level of Notify calls currently in progress. It picks which reusable list in
        /// s_cache the current call gathers into, so nested notifications do not overwrite the
        /// outer call's list.
        /// </summary>
        private static int s_depth = 0;
        /// <summary>
        /// Set only while InvokeListeners runs. The Notify methods throw while it is set, so queued
        /// listeners cannot start new changes, creations or destructions.
        /// </summary>
        private static bool s_invokingListeners = false;

        private static readonly SortedDictionary<ObjectKey, List<Action>> s_objectChangedListeners = new SortedDictionary<ObjectKey, List<Action>>();
        private static readonly SortedDictionary<TypeKey, List<Action>> s_typeChangedListeners = new SortedDictionary<TypeKey, List<Action>>();
        private static readonly SortedDictionary<ObjectKey, List<Action>> s_objectDependencies = new SortedDictionary<ObjectKey, List<Action>>();
        private static readonly SortedDictionary<TypeKey, List<Action>> s_typeDependencies = new SortedDictionary<TypeKey, List<Action>>();
        private static readonly SortedDictionary<ObjectKey, List<Action>> s_objectDestroyedListeners = new SortedDictionary<ObjectKey, List<Action>>();
        private static readonly SortedDictionary<TypeKey, List<Action>> s_typeCreatedListeners = new SortedDictionary<TypeKey, List<Action>>();
        private static readonly SortedDictionary<TypeKey, List<Action>> s_typeDestroyedListeners = new SortedDictionary<TypeKey, List<Action>>();
        /// <summary>
        /// Queued listeners are kept in a set, so one action registered under several matching
        /// keys, or hit by several changes before InvokeListeners, runs once per flush.
        /// </summary>
        private static readonly HashSet<Action> s_listenersToInvoke = new HashSet<Action>();
        /// <summary>
        /// One reusable gather list per nesting depth, grown on demand by GetCacheForDepth. This
        /// avoids a new allocation on every notification.
        /// </summary>
        private static readonly List<List<Action>> s_cache = new List<List<Action>>();
        /// <summary>
        /// One snapshot is pushed per Notify call and popped before it returns. The Dependency*
        /// properties read the top, so they only return something during a dependency or global
        /// event call. When the stack is empty, Peek throws.
        /// </summary>
        private static readonly Stack<DependencySnapshot> s_dependencySnapshots = new Stack<DependencySnapshot>();

        /// <summary>
        /// Meta object whose change caused the current dependency call.
        /// </summary>
        public static MetaObject DependencyObject { get { return s_dependencySnapshots.Peek().Object; } }

        /// <summary>
        /// Property whose change caused the current dependency call.
        /// </summary>
        public static MetaProperty DependencyProperty { get { return s_dependencySnapshots.Peek().Property; } }

        /// <summary>
        /// Check value which <see cref="MetaObject"/> which called the hook had before is changed.
        /// </summary>
        public static object DependencyValueBefore { get { return s_dependencySnapshots.Peek().ValueBefore; } }

        /// <summary>
        /// Check value after <see cref="MetaObject"/> which called the hook had was changed.
        /// </summary>
        public static object DependencyValueAfter { get { return s_dependencySnapshots.Peek().ValueAfter; } }

        /// <summary>
        /// Check if <see cref="MetaDispatcher"/> is enabled.
        /// </summary>
        public static bool Enabled { get; internal set; }

        /// <summary>
        /// Flag telling whether property changes are allowed while events are disabled.
        /// </summary>
        public static bool AllowPropertyChange { get; internal set; }

        /// <summary>
        /// Global event which gets called if any property change.
        /// It is useful for global dependencies.
        /// </summary>
        public static event Action OnPropertyChanged;

        /// <summary>
        /// Global event which gets called if new meta object is created.
        /// </summary>
        public static event Action OnObjectCreated;

        /// <summary>
        /// Global event which gets called if a meta object is destroyed.
        /// </summary>
        public static event Action OnObjectDestroyed;

        /// <summary>
        /// Check meta object which is being serialized from stream.
        /// </summary>
        public static MetaObject CurrentSerializingObject { get; internal set;  }

        /// <summary>
        /// Check meta type which is being serialized from stream.
        /// </summary>
        public static MetaReflection.Type CurrentSerializingType { get; internal set; }

        /// <summary>
        /// Override for default property setter. Can be used to implement custom streaming of changes.
        /// </summary>
        public static Action<MetaObject, MetaProperty, object, object> PropertySetterOverride;

        /// <summary>
        /// Add listener in response to property change on an object.
        /// </summary>
        public static void AddObjectListener(MetaObject metaObject, Action action)
        {
            AddChangedListener(new ObjectKey(metaObject), action);
        }

        /// <summary>
        /// Remove listener added with <see cref="AddObjectListener"/>.
        /// </summary>
        public static void RemObjectListener(MetaObject metaObject, Action action)
        {
            RemChangedListener(new ObjectKey(metaObject), action);
        }

        /// <summary>
        /// Add or remove listener in response to property change on an object.
        /// </summary>
        public static void SetObjectListener(bool add, MetaObject metaObject, Action action)
        {
            if (add)
            {
                AddChangedListener(new ObjectKey(metaObject), action);
            }
            else
            {
                RemChangedListener(new ObjectKey(metaObject), action);
            }
        }

        /// <summary>
        /// Add listener in response to object and property change.
        /// </summary>
        public static void AddObjectPropertyListener(MetaObject metaObject, MetaProperty metaProperty, Action action)
        {
            AddChangedListener(new ObjectKey(metaObject, metaProperty), action);
        }

        /// <summary>
        /// Remove listener added with <see cref="AddObjectPropertyListener"/>.
        /// </summary>
        public static void RemObjectPropertyListener(MetaObject metaObject, MetaProperty metaProperty, Action action)
        {
            RemChangedListener(new ObjectKey(metaObject, metaProperty), action);
        }

        /// <summary>
        /// Add or remove listener in response to object and property change.
        /// </summary>
        public static void SetObjectPropertyListener(bool add, MetaObject metaObject, MetaProperty metaProperty, Action action)
        {
            if (add)
            {
                AddChangedListener(new ObjectKey(metaObject, metaProperty), action);
            }
            else
            {
                RemChangedListener(new ObjectKey(metaObject, metaProperty), action);
            }
        }

        /// <summary>
        /// Add listener in response to property change on any object of the type.
        /// </summary>
        public static void AddTypeListener(Type metaType, Action action)
        {
            AddChangedListener(new TypeKey(metaType), action);
        }

        /// <summary>
        /// Remove listener added with <see cref="AddTypeListener"/>.
        /// </summary>
        public static void RemTypeListener(Type metaType, Action action)
        {
            RemChangedListener(new TypeKey(metaType), action);
        }

        /// <summary>
        /// Add or remove listener in response to property change on any object of the type.
        /// </summary>
        public static void SetTypeListener(bool add, Type metaType, Action action)
        {
            if (add)
            {
                AddChangedListener(new TypeKey(metaType), action);
            }
            else
            {
                RemChangedListener(new TypeKey(metaType), action);
            }
        }

        /// <summary>
        /// Add listener in response to property change on the object.
        /// </summary>
        public static void AddTypePropertyListener(Type metaType, MetaProperty metaProperty, Action action)
        {
            AddChangedListener(new TypeKey(metaType, metaProperty), action);
        }

        /// <summary>
        /// Remove listener added with <see cref="AddTypePropertyListener"/>.
        /// </summary>
        public static void RemTypePropertyListener(Type metaType, MetaProperty metaProperty, Action action)
        {
            RemChangedListener(new TypeKey(metaType, metaProperty), action);
        }

        /// <summary>
        /// Add or remove listener in response to property change on the object.
        /// </summary>
        public static void SetTypePropertyListener(bool add, Type metaType, MetaProperty metaProperty, Action action)
        {
            if (add)
            {
                AddChangedListener(new TypeKey(metaType, metaProperty), action);
            }
            else
            {
                RemChangedListener(new TypeKey(metaType, metaProperty), action);
            }
        }

        /// <summary>
        /// Add dependency action which instantiates in response to property change on an object.
        /// </summary>
        public static void AddObjectDependency(MetaObject metaObject, Action action)
        {
            AddDependency(new ObjectKey(metaObject), action);
        }

        /// <summary>
        /// Remove dependency added with <see cref="AddObjectDependency"/>.
        /// </summary>
        public static void RemObjectDependency(MetaObject metaObject, Action action)
        {
            RemDependency(new ObjectKey(metaObject), action);
        }

        /// <summary>
        /// Add or remove dependency in response to property change on an object.
        /// </summary>
        public static void SetObjectDependency(bool add, MetaObject metaObject, Action action)
        {
            if (add)
            {
                AddDependency(new ObjectKey(metaObject), action);
            }
            else
            {
                RemDependency(new ObjectKey(metaObject), action);
            }
        }

        /// <summary>
        /// Add dependency in response to object and property change.
        /// </summary>
        public static void AddObjectPropertyDependency(MetaObject metaObject, MetaProperty metaProperty, Action action)
        {
            AddDependency(new ObjectKey(metaObject, metaProperty), action);
        }

        /// <summary>
        /// Remove dependency added with <see cref="AddObjectPropertyDependency"/>.
        /// </summary>
        public static void RemObjectPropertyDependency(MetaObject metaObject, MetaProperty metaProperty, Action action)
        {
            RemDependency(new ObjectKey(metaObject, metaProperty), action);
        }

        /// <summary>
        /// Add or remove dependency in response to object and property change.
        /// </summary>
        public static void SetObjectPropertyDependency(bool add, MetaObject metaObject, MetaProperty metaProperty, Action action)
        {
            if (add)
            {
                AddDependency(new ObjectKey(metaObject, metaProperty), action);
            }
            else
            {
                RemDependency(new ObjectKey(metaObject, metaProperty), action);
            }
        }

        /// <summary>
        /// Add dependency in response to property change on any object of the type.
        /// </summary>
        public static void AddTypeDependency(Type metaType, Action action)
        {
            AddDependency(new TypeKey(metaType), action);
        }

        /// <summary>
        /// Remove dependency added with <see cref="AddTypeDependency"/>.
        /// </summary>
        public static void RemTypeDependency(Type metaType, Action action)
        {
            RemDependency(new TypeKey(metaType), action);
        }

        /// <summary>
        /// Add or remove dependency in response to property change on any object of the type.
        /// </summary>
        public static void SetTypeDependency(bool add, Type metaType, Action action)
        {
            if (add)
            {
                AddDependency(new TypeKey(metaType), action);
            }
            else
            {
                RemDependency(new TypeKey(metaType), action);
            }
        }

        /// <summary>
        /// Add dependency in response to property change on the object.
        /// </summary>
        public static void AddTypePropertyDependency(Type metaType, MetaProperty metaProperty, Action action)
        {
            AddDependency(new TypeKey(metaType, metaProperty), action);
        }

        /// <summary>
        /// Remove dependency added with <see cref="AddTypePropertyDependency"/>.
        /// </summary>
        public static void RemTypePropertyDependency(Type metaType, MetaProperty metaProperty, Action action)
        {
            RemDependency(new TypeKey(metaType, metaProperty), action);
        }

        /// <summary>
        /// Add or remove dependency in response to property change on the object.
        /// </summary>
        public static void SetTypePropertyDependency(bool add, Type metaType, MetaProperty metaProperty, Action action)
        {
            if (add)
            {
                AddDependency(new TypeKey(metaType, metaProperty), action);
            }
            else
            {
                RemDependency(new TypeKey(metaType, metaProperty), action);
            }
        }

        /// <summary>
        /// Add listener in response to creating.
        /// </summary>
        public static void AddTypeCreatedListener(Type metaType, Action action)
        {
            AddCreatedListener(new TypeKey(metaType), action);
        }

        /// <summary>
        /// Remove listener added with <see cref="AddTypeCreatedListener"/>.
        /// </summary>
        public static void RemTypeCreatedListener(Type metaType, Action action)
        {
            RemCreatedListener(new TypeKey(metaType), action);
        }

        /// <summary>
        /// Add or remove listener in response to creating.
        /// </summary>
        public static void SetTypeCreatedListener(bool add, Type metaType, Action action)
        {
            if (add)
            {
                AddCreatedListener(new TypeKey(metaType), action);
            }
            else
            {
                RemCreatedListener(new TypeKey(metaType), action);
            }
        }

        /// <summary>
        /// Add listener in response to destroying.
        /// </summary>
        public static void AddObjectDestroyedListener(MetaObject metaObject, Action action)
        {
            AddDestroyedListener(new ObjectKey(metaObject), action);
        }

        /// <summary>
        /// Remove listener added with <see cref="AddObjectDestroyedListener"/>.
        /// </summary>
        public static void RemObjectDestroyedListener(MetaObject metaObject, Action action)
        {
            RemDestroyedListener(new ObjectKey(metaObject), action);
        }

        /// <summary>
        /// Add or remove listener in response to destroying.
        /// </summary>
        public static void SetObjectDestroyedListener(bool add, MetaObject metaObject, Action action)
        {
            if (add)
            {
                AddDestroyedListener(new ObjectKey(metaObject), action);
            }
            else
            {
                RemDestroyedListener(new ObjectKey(metaObject), action);
            }
        }

        /// <summary>
        /// Add listener in response to destroying.
        /// </summary>
        public static void AddTypeDestroyedListener(Type metaType, Action action)
        {
            AddDestroyedListener(new TypeKey(metaType), action);
        }

        /// <summary>
        /// Remove listener added with <see cref="AddTypeDestroyedListener"/>.
        /// </summary>
        public static void RemTypeDestroyListener(Type metaType, Action action)
        {
            RemDestroyedListener(new TypeKey(metaType), action);
        }

        /// <summary>
        /// Add or remove listener in response to destroying.
        /// </summary>
        public static void SetTypeDestroyListener(bool add, Type metaType, Action action)
        {
            if (add)
            {
                AddDestroyedListener(new TypeKey(metaType), action);
            }
            else
            {
                RemDestroyedListener(new TypeKey(metaType), action);
            }
        }

        /// <summary>
        /// Temporary disable meta object events and changes.
        /// </summary>
        internal static IDisposable DisableEvents(bool allowPropertyChange)
        {
            bool enabledBefore = MetaDispatcher.Enabled;
            bool allowPropertyChangeBefore = MetaDispatcher.AllowPropertyChange;
            // Events stay off until the returned handle is disposed. Dispose restores the previous
            // values rather than setting true, so nested DisableEvents scopes unwind correctly.
            MetaDispatcher.Enabled = false;
            MetaDispatcher.AllowPropertyChange = allowPropertyChange;
            return new DisposableAction(delegate()
            {
                MetaDispatcher.Enabled = enabledBefore;
                MetaDispatcher.AllowPropertyChange = allowPropertyChangeBefore;
            });
        }

        /// <summary>
        /// Meta object should call this, when a property change happens.
        /// </summary>
        internal static void NotifyPropertyChanged(MetaObject metaObject, MetaProperty metaProperty, object before, object after)
        {
            // While disabled, nothing runs or gets queued, and the object's own
            // CallOnPropertyChanged is skipped too.
            if (!Enabled)
            {
                return;
            }
            if (s_invokingListeners)
            {
                throw new InvalidOperationException("You are trying to modify properties inside ObjectListener. This is not supported as logic will be delayed by one frame. Use ObjectDependency instead.");
            }
            // The cache must be taken before s_depth is raised. A dependency that triggers another
            // change then gathers into the next depth's list and leaves this one intact.
            var cached = GetCacheForDepth(s_depth);
            ++s_depth;
            if (metaObject != null)
            {
                // The object's own hook runs first, before any dependency sees the change.
                metaObject.CallOnPropertyChanged(metaProperty, before, after);
            }
            s_dependencySnapshots.Push(new DependencySnapshot { Object = metaObject, Property = metaProperty, ValueBefore = before, ValueAfter = after });
            // Dependencies run synchronously here, and they may change other properties, which
            // recurses at depth+1. The snapshot is pushed first so they can read DependencyObject
            // and the before and after values.
            GatherList(cached, s_objectDependencies, s_typeDependencies, metaObject, metaProperty).ForEach(a => a());
            if (OnPropertyChanged != null)
            {
                OnPropertyChanged();
            }
            // Pop happens before listeners are gathered, because listeners run later and must not
            // see this snapshot.
            s_dependencySnapshots.Pop();
            // Changed listeners are only queued here. They run on the next InvokeListeners, never
            // in this call.
            GatherList(cached, s_objectChangedListeners, s_typeChangedListeners, metaObject, metaProperty).ForEach(a => s_listenersToInvoke.Add(a));
            // The list is cleared so this depth's cache holds no delegate references until it is
            // reused.
            cached.Clear();
            --s_depth;
        }

        /// <summary>
        /// Meta object should call this, when it is created.
        /// </summary>
        internal static void NotifyObjectCreated(MetaObject metaObject)
        {
            if (!Enabled)
            {
                return;
            }
            if (s_invokingListeners)
            {
                throw new InvalidOperationException("You are trying to create object inside ObjectListener. This is not supported as logic will be delayed by one frame. Use ObjectDependency instead.");
            }
            var cached = GetCacheForDepth(s_depth);
            ++s_depth;
            s_dependencySnapshots.Push(new DependencySnapshot { Object = metaObject, Property = null, ValueBefore = null, ValueAfter = null });
            // Creation has no per-object key, since the object is new, so only type-created
            // listeners are searched. They run at once instead of being queued.
            GatherList(cached, null, s_typeCreatedListeners, metaObject, null).ForEach(a => a());
            if (OnObjectCreated != null)
            {
                OnObjectCreated();
            }
            s_dependencySnapshots.Pop();
            cached.Clear();
            --s_depth;
        }

        /// <summary>
        /// Meta object should call this, when it is destroyed.
        /// </summary>
        internal static void NotifyObjectDestroyed(MetaObject metaObject)
        {
            if (!Enabled)
            {
                return;
            }
            if (s_invokingListeners)
            {
                throw new InvalidOperationException("You are trying to destroy object inside ObjectListener. This is not supported as logic will be delayed by one frame. Use ObjectDependency instead.");
            }
            var cached = GetCacheForDepth(s_depth);
            ++s_depth;
            s_dependencySnapshots.Push(new DependencySnapshot { Object = metaObject, Property = null, ValueBefore = null, ValueAfter = null });
            // Destroyed listeners run immediately, while metaObject is still passed in, rather
            // than going into the deferred queue.
            GatherList(cached, s_objectDestroyedListeners, s_typeDestroyedListeners, metaObject, null).ForEach(a => a());
            if (OnObjectDestroyed != null)
            {
                OnObjectDestroyed();
            }
            s_dependencySnapshots.Pop();
            cached.Clear();
            --s_depth;
        }

        /// <summary>
        /// Invoke the listeners which has gathered.
        /// </summary>
        internal static void InvokeListeners()
        {
            if (s_listenersToInvoke.Count == 0)
            {
                return;
            }
            // While this flag is set, any Notify call from a listener throws. If a listener
            // throws, the flag is still reset and the set is still cleared.
            s_invokingListeners = true;
            try
            {
                foreach (var action in s_listenersToInvoke)
                {
                    action();
                }
            }
            finally
            {
                s_invokingListeners = false;
                // The set is cleared after the loop, not during it. Modifying a HashSet while
                // enumerating it would throw.
                s_listenersToInvoke.Clear();
            }
        }

        /// <summary>
        /// Internal method used to reset meta dispatcher.
        /// This will completely clear all listeners, dependencies and events.
        /// </summary>
        internal static void Reset()
        {
            MetaDispatcher.Enabled = false;
            MetaDispatcher.AllowPropertyChange = false;
            // Depth and the caches are reset together. Leftover depth with an empty s_cache would
            // index past its end in GetCacheForDepth.
            s_depth = 0;
            s_invokingListeners = false;
            s_objectChangedListeners.Clear();
            s_typeChangedListeners.Clear();
            s_objectDependencies.Clear();
            s_typeDependencies.Clear();
            s_objectDestroyedListeners.Clear();
            s_typeCreatedListeners.Clear();
            s_typeDestroyedListeners.Clear();
            s_listenersToInvoke.Clear();
            s_cache.Clear();
            s_dependencySnapshots.Clear();
            OnPropertyChanged = null;
            OnObjectCreated = null;
            OnObjectDestroyed = null;
            PropertySetterOverride = null;
            CurrentSerializingObject = null;
            CurrentSerializingType = null;
        }

        /// <summary>
        /// Internal method to add changed listener by key.
        /// </summary>
        private static void AddChangedListener(ObjectKey listener, Action action)
        {
            List<Action> list;
            if (!s_objectChangedListeners.TryGetValue(listener, out list))
            {
                list = new List<Action>();
                s_objectChangedListeners.Add(listener, list);
            }
            list.Add(action);
        }

        /// <summary>
        /// Internal method to remove a changed listener.
        /// </summary>
        private static void RemChangedListener(ObjectKey key, Action action)
        {
            List<Action> list;
            if (s_objectChangedListeners.TryGetValue(key, out list))
            {
                // An emptied list keeps its key in the dictionary, and only the first equal
                // delegate is removed. So an action added twice must be removed twice.
                list.Remove(action);
            }
        }

        /// <summary>
        /// Internal method to add changed listener by key.
        /// </summary>
        private static void AddChangedListener(TypeKey key, Action action)
        {
            List<Action> list;
            if (!s_typeChangedListeners.TryGetValue(key, out list))
            {
                list = new List<Action>();
                s_typeChangedListeners.Add(key, list);
            }
            list.Add(action);
        }

        /// <summary>
        /// Internal method to remove a changed listener.
        /// </summary>
        private static void RemChangedListener(TypeKey key, Action action)
        {
            List<Action> list;
            if (s_typeChangedListeners.TryGetValue(key, out list))
            {
                list.Remove(action);
            }
        }

        /// <summary>
        /// Internal method to add dependency by key.
        /// </summary>
        private static void AddDependency(ObjectKey key, Action action)
        {
            List<Action> list;
            if (!s_objectDependencies.TryGetValue(key, out list))
            {
                list = new List<Action>();
                s_objectDependencies.Add(key, list);
            }
            list.Add(action);
        }

        /// <summary>
        /// Internal method to remove a dependency.
        /// </summary>
        private static void RemDependency(ObjectKey key, Action action)
        {
            List<Action> list;
            if (s_objectDependencies.TryGetValue(key, out list))
            {
                list.Remove(action);
            }
        }

        /// <summary>
        /// Internal method to add dependency by key.
        /// </summary>
        private static void AddDependency(TypeKey key, Action action)
        {
            List<Action> list;
            if (!s_typeDependencies.TryGetValue(key, out list))
            {
                list = new List<Action>();
                s_typeDependencies.Add(key, list);
            }
            list.Add(action);
        }

        /// <summary>
        /// Internal method to remove a dependency.
        /// </summary>
        private static void RemDependency(TypeKey key, Action action)
        {
            List<Action> list;
            if (s_typeDependencies.TryGetValue(key, out list))
            {
                list.Remove(action);
            }
        }

        /// <summary>
        /// Internal method to add created listener by key.
        /// </summary>
        private static void AddCreatedListener(TypeKey key, Action action)
        {
            List<Action> list;
            if (!s_typeCreatedListeners.TryGetValue(key, out list))
            {
                list = new List<Action>();
                s_typeCreatedListeners.Add(key, list);
            }
            list.Add(action);
        }

        /// <summary>
        /// Internal method to remove a created listener.
        /// </summary>
        private static void RemCreatedListener(TypeKey key, Action action)
        {
            List<Action> list;
            if (s_typeCreatedListeners.TryGetValue(key, out list))
            {
                list.Remove(action);
            }
        }

        /// <summary>
        /// Internal method to add destroyed listener by key.
        /// </summary>
        private static void AddDestroyedListener(ObjectKey listener, Action action)
        {
            List<Action> list;
            if (!s_objectDestroyedListeners.TryGetValue(listener, out list))
            {
                list = new List<Action>();
                s_objectDestroyedListeners.Add(listener, list);
            }
            list.Add(action);
        }

        /// <summary>
        /// Internal method to remove a destroyed listener.
        /// </summary>
        private static void RemDestroyedListener(ObjectKey key, Action action)
        {
            List<Action> list;
            if (s_objectDestroyedListeners.TryGetValue(key, out list))
            {
                list.Remove(action);
            }
        }

        /// <summary>
        /// Internal method to add destroyed listener by key.
        /// </summary>
        private static void AddDestroyedListener(TypeKey key, Action action)
        {
            List<Action> list;
            if (!s_typeDestroyedListeners.TryGetValue(key, out list))
            {
                list = new List<Action>();
                s_typeDestroyedListeners.Add(key, list);
            }
            list.Add(action);
        }

        /// <summary>
        /// Internal method to remove a destroyed listener.
        /// </summary>
        private static void RemDestroyedListener(TypeKey key, Action action)
        {
            List<Action> list;
            if (s_typeDestroyedListeners.TryGetValue(key, out list))
            {
                list.Remove(action);
            }
        }

        /// <summary>
        /// Find listeners or dependencies by key.
        /// </summary>
        private static List<Action> GatherList(
            List<Action> cache,
            SortedDictionary<ObjectKey, List<Action>> objectsSource,
            SortedDictionary<TypeKey, List<Action>> typeSource,
            MetaObject metaObject,
            MetaProperty metaProperty)
        {
            // A null cache falls back to a fresh list. Otherwise the caller's per-depth list is
            // cleared and refilled.
            List<Action> gathered = cache ?? new List<Action>();
            gathered.Clear();
            List<Action> list = null;
            if (objectsSource != null)
            {
                // Collection order is property-specific object actions, then whole-object actions,
                // then type actions. The same action can appear more than once if it is registered
                // under several matching keys.
                if (metaProperty != null && objectsSource.TryGetValue(new ObjectKey(metaObject, metaProperty), out list))
                {
                    gathered.AddRange(list);
                }
                if (objectsSource.TryGetValue(new ObjectKey(metaObject), out list))
                {
                    gathered.AddRange(list);
                }
            }
            if (typeSource != null)
            {
                if (metaProperty != null)
                {
                    // The walk goes from the concrete type up through each base type, stopping
                    // before MetaObject itself. A key registered on MetaObject is never matched,
                    // and a type that does not derive from MetaObject would walk past object into
                    // null. Example: for C : B : MetaObject, keys for C and then B are checked.
                    for (Type metaType = metaObject.GetType(); metaType != typeof(MetaObject); metaType = metaType.BaseType)
                    {
                        if (typeSource.TryGetValue(new TypeKey(metaType, metaProperty), out list))
                        {
                            gathered.AddRange(list);
                        }
                    }
                }
                for (Type metaType = metaObject.GetType(); metaType != typeof(MetaObject); metaType = metaType.BaseType)
                {
                    if (typeSource.TryGetValue(new TypeKey(metaType), out list))
                    {
                        gathered.AddRange(list);
                    }
                }
            }
            return gathered;
        }

        /// <summary>
        /// Get temporary cached dependency/listener container.
        /// </summary>
        private static List<Action> GetCacheForDepth(int level)
        {
            // The list grows until index "level" exists. Example: with Count 1 and level 2, i runs
            // 0 and 1 and adds two lists, giving Count 3.
            for (int i = s_cache.Count - 1; i < level; ++i)
            {
                s_cache.Add(new List<Action>());
            }
            return s_cache[level];
        }
    }
}
