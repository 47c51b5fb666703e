/*
 * Action trigger that fires its action whenever the Button on the same GameObject is clicked. It
 * subscribes in Start and unsubscribes in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AM.ActionSystem
{
    [RequireComponent(typeof(UnityEngine.UI.Button))]
    public class ActionTriggerButton : ActionTrigger
    {
        UnityEngine.UI.Button m_button;
        // Start is called before the first frame update
        void Start()
        {
            m_button = GetComponent<UnityEngine.UI.Button>();
            m_button.onClick.AddListener(OnClick);
        }

        void OnClick()
        {
            InvokeAction();
        }

        void OnDestroy()
        {
            // Depends on Start having run, because Start is where m_button is assigned.
            m_button.onClick.RemoveListener(OnClick);
        }
    }
}
