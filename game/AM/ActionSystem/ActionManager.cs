/*
 * A singleton that runs action sequences as coroutines and finds scene objects for exposed-object
 * assets. Sequences register themselves once the manager is ready. Those set to autostart and not
 * yet completed start at once, and their coroutine is stored so unregistering can stop it.
 * Resolvers (ActionExposedObject components) register in the same way, and ResolveExposedObject
 * picks the resolver whose asset matches to turn the asset's exposed reference into a GameObject.
 * PlayingSequence tracks which typed sequence (tutorial or cut-scene) is currently running.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AM.ActionSystem
{
    [StaticPrefab("Assets/Bundles/Sync/Prefabs/Singletons/(Singleton)ActionManager.prefab")]
    public class ActionManager : Singleton<ActionManager>
    {
        public ActionSequence PlayingSequence;

        public event Action<ActionExposedObject> ExposedObjectResolverAdded;
        public event Action<ActionExposedObject> ExposedObjectResolverRemoved;

        private readonly List<ActionSequence> m_actionSequences = new List<ActionSequence>();
        private readonly List<ActionSequenceJob> m_actionSequenceJobs = new List<ActionSequenceJob>();
        private readonly Dictionary<ActionSequence, Coroutine> m_actionSequenceJobCoroutines = new Dictionary<ActionSequence, Coroutine>();

        /// <summary>
        /// Wraps the sequence in a new job and runs that job's coroutine on this manager, returning
        /// the coroutine handle to the caller.
        /// </summary>
        public Coroutine CallAction(ActionSequence actionSequence)
        {
            var actionSequenceJob = new ActionSequenceJob(actionSequence);
            m_actionSequenceJobs.Add(actionSequenceJob);

            return StartCoroutine(actionSequenceJob.ActionCoroutine());
        }

        private readonly List<ActionExposedObject> m_resolvers = new List<ActionExposedObject>();

        /// <summary>
        /// Returns null when no registered resolver holds this asset; otherwise the asset's exposed
        /// reference is resolved against the first matching resolver's table.
        /// </summary>
        public GameObject ResolveExposedObject(ActionExposedObjectAsset obj)
        {
            var resolver = FindResolver(obj);

            if (resolver == null)
            {
                return null;
            }

            var resolved = obj.ExposedObject.Resolve(resolver);

            return resolved;
        }

        /// <summary>
        /// Returns null if the object can't be resolved, else the component of type T on it.
        /// </summary>
        public T ResolveExposedObject<T>(ActionExposedObjectAsset obj) where T : class
        {
            var resolved = ResolveExposedObject(obj);

            return resolved == null ? null : resolved.GetComponent<T>();
        }

        internal void RegisterActionSequence(ActionSequence actionSequence)
        {
            if (actionSequence == null)
            {
                return;
            }

            // Duplicate registrations are ignored, which also keeps the dictionary Add below from
            // hitting an existing key.
            if (m_actionSequences.Contains(actionSequence))
            {
                return;
            }

            m_actionSequences.Add(actionSequence);

            // The returned coroutine is stored under the sequence so UnregisterActionSequence can
            // stop it.
            if (actionSequence.Autostart && !actionSequence.IsCompleted)
            {
                m_actionSequenceJobCoroutines.Add(actionSequence, CallAction(actionSequence));
            }
        }

        internal void UnregisterActionSequence(ActionSequence actionSequence)
        {
            m_actionSequences.Remove(actionSequence);

            // A sequence that never autostarted has no stored coroutine and is only removed from
            // the list.
            if (!m_actionSequenceJobCoroutines.ContainsKey(actionSequence))
                return;

            StopCoroutine(m_actionSequenceJobCoroutines[actionSequence]);
            m_actionSequenceJobCoroutines.Remove(actionSequence);
        }

        internal void RegisterResolver(ActionExposedObject resolver)
        {
            if (m_resolvers.Contains(resolver))
            {
                return;
            }

            m_resolvers.Add(resolver);
            // Listeners hear about a resolver only on its first registration.
            ExposedObjectResolverAdded?.Invoke(resolver);
        }

        internal void UnregisterResolver(ActionExposedObject resolver)
        {
            // The removed event fires only if the resolver was actually in the list.
            if (m_resolvers.Remove(resolver))
            {
                ExposedObjectResolverRemoved?.Invoke(resolver);
            }
        }

        private ActionExposedObject FindResolver(ActionExposedObjectAsset obj)
        {
            foreach (var resolver in m_resolvers)
            {
                if (resolver.Element == obj)
                {
                    return resolver;
                }
            }
            return null;
        }

        public void NotifySequenceStarted(ActionSequence actionSequence)
        {
            // Untyped sequences never touch PlayingSequence. If a typed one starts while another
            // is playing, the warning is logged and the new one replaces it.
            if (actionSequence.SequenceType == ActionSequence.Type.Unspecified)
                return;
            if (PlayingSequence != null)
                Debug.LogWarning($"{PlayingSequence.name} already started.");
            PlayingSequence = actionSequence;
        }

        public void NotifySequenceFinished(ActionSequence actionSequence)
        {
            if (actionSequence.SequenceType == ActionSequence.Type.Unspecified)
                return;
            // Clears the slot for any typed sequence, without checking that it is the one stored.
            PlayingSequence = null;
        }
    }
}
