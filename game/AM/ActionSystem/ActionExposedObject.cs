/*
 * Keeps a per-scene table that maps property names to Unity objects and serves it as an
 * IExposedPropertyTable, so exposed references in an ActionExposedObjectAsset can be resolved to
 * real scene objects. When enabled, the component waits until the ActionManager is initialized and
 * then registers itself as a resolver. The manager later finds this component by its asset and
 * resolves references through it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AM.ActionSystem
{
    public class ActionExposedObject : MonoBehaviour, IExposedPropertyTable
    {
        [SerializeField] private ActionExposedObjectAsset m_exposedObject;
        /// <summary>
        /// m_propertyNames and m_references are parallel lists: the name at index i owns the
        /// reference at index i, so every add and remove must touch both lists at the same index.
        /// </summary>
        [HideInInspector, SerializeField] private List<PropertyName> m_propertyNames = new List<PropertyName>();
        [HideInInspector, SerializeField] private List<UnityEngine.Object> m_references = new List<UnityEngine.Object>();

        private bool m_isInitialized;

        public ActionExposedObjectAsset Element => m_exposedObject;

        /// <summary>
        /// Overwrites the stored reference when the id already exists, otherwise appends a new pair
        /// to both lists.
        /// </summary>
        public void SetReferenceValue(PropertyName id, UnityEngine.Object value)
        {
            var index = m_propertyNames.IndexOf(id);

            if (index != -1)
            {
                m_references[index] = value;
            }
            else
            {
                m_propertyNames.Add(id);
                m_references.Add(value);
            }
        }

        public UnityEngine.Object GetReferenceValue(PropertyName id, out bool idValid)
        {
            var index = m_propertyNames.IndexOf(id);

            if (index != -1)
            {
                idValid = true;
                return m_references[index];
            }

            // An unknown id reports idValid false and yields null.
            idValid = false;
            return null;
        }

        public void ClearReferenceValue(PropertyName id)
        {
            var index = m_propertyNames.IndexOf(id);

            if (index != -1)
            {
                m_references.RemoveAt(index);
                m_propertyNames.RemoveAt(index);
            }
        }

        private void OnEnable()
        {
            if (m_isInitialized)
            {
                return;
            }

            // Registration runs in a coroutine because the manager may not be ready yet when this
            // enables; once it has run, the flag stops later re-enables from starting it again.
            StartCoroutine(WaitForActionManager());
        }

        private IEnumerator WaitForActionManager()
        {
            yield return ActionManager.WaitUntilInitialized();

            ActionManager.Instance.RegisterResolver(this);
            m_isInitialized = true;
        }

        private void OnDestroy()
        {
            if (ActionManager.Initialized)
            {
                ActionManager.Instance.UnregisterResolver(this);
            }
        }
    }
}
