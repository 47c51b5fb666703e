/*
 * Registers UI elements with the tutorial helper manager at the world position of one match-3
 * board field, or clears them. Unlike the general external-element step, every added element gets
 * the same position, computed from m_fieldPosition through M3_Board. This step also has no
 * exposed-object list.
 */
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
    public class ActionStepTutorialExternalElementM3 : ActionStep
    {
        #region STEP PARAMETERS

        private enum ExternalElementActionType { Add, ClearAll }

        [SerializeField]
        [ShowIf("NA_IsAdd")]
        [BoxGroup("Action")]
        private List<RectTransform> m_externalElements = new List<RectTransform>();

        [SerializeField]
        [BoxGroup("Action")]
        private ExternalElementActionType m_operation;

        /// <summary>
        /// These are the board coordinates of the field whose world position all added elements
        /// share. The field is not grouped under Action in the inspector.
        /// </summary>
        [SerializeField]
        private Vector2Int m_fieldPosition;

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
                    foreach (RectTransform externalElement in m_externalElements)
                    {
                        if (externalElement == null)
                        {
                            // Null entries are logged and skipped.
                            Debug.LogError($"M3 | Null external element in step {name}, external elements count = {m_externalElements.Count}");
                            continue;
                        }

                        // M3_Board.Instance is read for each element without a null check, so the
                        // board must exist when Add runs. The position is recomputed for every
                        // element.
                        tutorialHelperManager.AddExternalElement(externalElement, M3_Board.Instance.GetFieldWorldPosition(m_fieldPosition), m_autoActivation, m_addType);
                    }
                }
            }
            else
            {
                tutorialHelperManager.ClearExternalElements();
            }

            yield return null;
        }
        #endregion
    }
}
