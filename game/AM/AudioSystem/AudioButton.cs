/*
 * Plays the configured audio sample each time the Button on the same GameObject is clicked. The
 * listener is added on enable and removed on disable, so a disabled component stays silent and
 * re-enabling adds no second listener.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AM.AudioSystem
{
    [RequireComponent(typeof(Button))]
    public class AudioButton : MonoBehaviour
    {
        [SerializeField]
        private AudioSample m_Sample;
        private Button m_Target;

        protected virtual void OnEnable()
        {
            m_Target = GetComponent<Button>();
            if (m_Target)
            {
                m_Target.onClick.AddListener(OnClick);
            }
        }

        protected virtual void OnDisable()
        {
            if (m_Target)
            {
                m_Target.onClick.RemoveListener(OnClick);
            }
            m_Target = null;
        }

        protected virtual void OnClick()
        {
            AudioManager.PlayOnce(m_Sample);
        }
    }
}
