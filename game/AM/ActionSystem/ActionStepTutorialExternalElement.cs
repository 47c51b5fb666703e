/*
 * Registers UI elements with the tutorial helper manager, or clears all registered ones. Add
 * gathers elements from two lists: direct RectTransform references, and exposed-object assets that
 * the action manager resolves at run time. Each element is added at its current transform position
 * with the shared auto-activation and add-type settings. Initialization waits for the tutorial
 * helper manager, so OnRun can use its instance.
 */
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
    public class ActionStepTutorialExternalElement : ActionStep
    {
        #region STEP PARAMETERS

        private enum ExternalElementActionType { Add, ClearAll }

        /// <summary>
        /// The inspector shows this list only for Add, and ClearAll ignores both lists.
        /// </summary>
        [SerializeField]
        [ShowIf("NA_IsAdd")]
        [BoxGroup("Action")]
        private List<RectTransform> m_externalElements = new List<RectTransform>();

        [SerializeField]
        [ShowIf("NA_IsAdd")]
        [BoxGroup("Action")]
        private List<ActionExposedObjectAsset> m_exposedExternalElements = new List<ActionExposedObjectAsset>();

        [SerializeField]
        [BoxGroup("Action")]
        private ExternalElementActionType m_operation;

        [SerializeField]
        [BoxGroup("Action")]
        private bool m_autoActivation = true;

        [SerializeField]
        [BoxGroup("Action")]
        private TutorialHelperManager.ExternalElementAddType m_addType;
        #endregion

        #region STEP METHODS

        private bool NA_IsAdd()
        {
            return m_operation == ExternalElementActionType.Add;
        }

        protected override IEnumerator OnInitialize()
        {
            yield return TutorialHelperManager.WaitUntilInitialized();
        }

        protected override IEnumerator OnRun()
        {
            TutorialHelperManager tutorialHelperManager = TutorialHelperManager.Instance;

            if (m_operation == ExternalElementActionType.Add)
            {
                if (m_externalElements.Count > 0)
                {
                    // A null entry is logged as an error and skipped, so the rest of the list is
                    // still added.
                    foreach (RectTransform externalElement in m_externalElements)
                    {
                        if (externalElement == null)
                        {
                            Debug.LogError($"M3 | Null external element in step {name}, external elements count = {m_externalElements.Count}");
                            continue;
                        }

                        // The position passed is the element's own current world position, read at
                        // the moment it is added.
                        tutorialHelperManager.AddExternalElement(externalElement, externalElement.transform.position, m_autoActivation, m_addType);
                    }
                }

                if (m_exposedExternalElements.Count > 0)
                {
                    foreach (ActionExposedObjectAsset exposedElement in m_exposedExternalElements)
                    {
                        // Resolution happens at run time. An entry that does not resolve to a
                        // RectTransform is logged as a warning rather than an error, and skipped.
                        RectTransform externalElement = ActionManager.Instance.ResolveExposedObject<RectTransform>(exposedElement);
                        
                        if (externalElement == null)
                        {
                            Debug.LogWarning($"M3 | Null external element in step {name}, exposed external elements count = {m_exposedExternalElements.Count}");
                            continue;
                        }

                        tutorialHelperManager.AddExternalElement(externalElement, externalElement.transform.position, m_autoActivation, m_addType);
                    }
                }
            }
            else
            {
                // ClearAll calls ClearExternalElements and does not use either list.
                tutorialHelperManager.ClearExternalElements();
            }

            yield return null;
        }
        #endregion
    }
}
