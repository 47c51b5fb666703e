/*
 * Shows or hides a tab panel for TabToggle by setting its CanvasGroup alpha and active state
 * together.
 */
using UnityEngine;

namespace AM.Utils
{
    [RequireComponent(typeof(CanvasGroup))]
    public class Tab : MonoBehaviour
    {
        private CanvasGroup m_canvasGroup;

        private CanvasGroup CanvasGroup
        {
            get
            {
                if (!m_canvasGroup)
                    return m_canvasGroup = GetComponent<CanvasGroup>();
                else
                    return m_canvasGroup;
            }
        }

        internal void SetTabActive(bool active)
        {
            CanvasGroup.alpha = active ? 1 : 0;
            gameObject.SetActive(active);
        }
    }
}
