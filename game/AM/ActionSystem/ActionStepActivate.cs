/*
 * An action step that shows or hides a set of UI objects, given either directly or as
 * exposed-object assets resolved through ActionManager. Without fade, each object is switched on
 * or off at once. With fade, objects need a CanvasGroup. Showing turns them on and fades alpha to
 * 1, while hiding fades alpha to 0 and turns them off when the tween ends. All tweens run
 * together, and the step waits m_fadingTime once before finishing.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
    public class ActionStepActivate : ActionStep
    {
        [BoxGroup("Action"), SerializeField] private ActivationType m_mode = ActivationType.Show;
        [BoxGroup("Action"), SerializeField] private bool m_useFade;

        [InfoBox("Use CanvasGroup for elements, when using fade!")]
        [BoxGroup("Action"), ShowIf("IsFade"), SerializeField]
        private float m_fadingTime = .5f;

        [BoxGroup("Action"), SerializeField] private List<ActionExposedObjectAsset> m_exposedElements = new List<ActionExposedObjectAsset>();
        [BoxGroup("Action"), SerializeField] private List<GameObject> m_elements = new List<GameObject>();

        private bool IsFade() => m_useFade;

        public enum ActivationType
        {
            Show, Hide
        }

        /// <summary>
        /// Waits for the manager because exposed elements are resolved through it during OnRun.
        /// </summary>
        protected override IEnumerator OnInitialize()
        {
            yield return ActionManager.WaitUntilInitialized();
        }

        protected override IEnumerator OnRun()
        {
            if (IsFade())
            {
                foreach (var element in m_elements)
                {
                    var canvasGroup = element.GetComponent<CanvasGroup>();
                    // In fade mode, an element without a CanvasGroup is skipped entirely and is
                    // neither activated nor deactivated.
                    if (canvasGroup == null)
                        continue;

                    if (m_mode == ActivationType.Show)
                    {
                        canvasGroup.gameObject.SetActive(true);
                    }

                    if (m_mode == ActivationType.Show)
                    {
                        canvasGroup.gameObject.SetActive(true);
                        canvasGroup.DOFade(1f, m_fadingTime);
                    }
                    else
                    {
                        canvasGroup.gameObject.SetActive(true);
                        // The object stays active while it fades out so the tween is visible; it
                        // is deactivated only in the completion callback.
                        canvasGroup.DOFade(0f, m_fadingTime).OnComplete(() => { canvasGroup.gameObject.SetActive(false); });
                    }
                }

                for (var i = 0; i < m_exposedElements.Count; i++)
                {
                    if (m_exposedElements[i] == null)
                        continue;
                    
                    // Assets that don't resolve, or whose object has no CanvasGroup, are skipped.
                    var canvasGroup = ActionManager.Instance.ResolveExposedObject<CanvasGroup>(m_exposedElements[i]);

                    if (canvasGroup == null)
                        continue;

                    if (m_mode == ActivationType.Show)
                    {
                        canvasGroup.gameObject.SetActive(true);
                        canvasGroup.DOFade(1f, m_fadingTime);
                    }
                    else
                    {
                        canvasGroup.gameObject.SetActive(true);
                        canvasGroup.DOFade(0f, m_fadingTime).OnComplete(() => { canvasGroup.gameObject.SetActive(false); });
                    }
                }

                // One wait covers all tweens because they started together with the same duration;
                // with 0.5 the step ends half a second after starting them.
                yield return new WaitForSeconds(m_fadingTime);
            }
            else
            {
                foreach (var element in m_elements)
                {
                    element.SetActive(m_mode == ActivationType.Show);
                }

                for (var i = 0; i < m_exposedElements.Count; i++)
                {
                    if (m_exposedElements[i] == null)
                        continue;
                    
                    var element =
                        ActionManager.Instance.ResolveExposedObject(m_exposedElements[i]);

                    // Assets with no registered resolver or no resolved object are passed over.
                    if (element == null)
                    {
                        continue;
                    }

                    element.SetActive(m_mode == ActivationType.Show);
                }
            }
        }
    }
}
