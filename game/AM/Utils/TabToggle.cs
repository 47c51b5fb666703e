/*
 * Binds a UI Toggle to a Tab and to object groups shown when selected or deselected. The toggle
 * raises ToggleActivated only when turned on, and SetToggleActive applies one state to the toggle,
 * both groups and the tab; Start and Setup apply the serialized initial state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AM.Utils
{
    [RequireComponent(typeof(Toggle))]
    public class TabToggle : MonoBehaviour
    {
        [SerializeField]
        private bool m_initiallyActive;
        [SerializeField]
        private Tab m_tab;
        [SerializeField]
        private GameObject[] m_selectedGroups;
        [SerializeField]
        private GameObject[] m_deselectedGroups;

        private Toggle m_toggle;

        public event System.Action ToggleActivated;

        private void Awake()
        {
            m_toggle = GetComponent<Toggle>();
            m_toggle.onValueChanged.AddListener((activated) =>
            {
                if (activated)
                {
                    ToggleActivated?.Invoke();
                }
            });
        }

        private void Start()
        {
            Setup();
        }

        internal void Setup()
        {
            SetToggleActive(m_initiallyActive);
        }

        internal void SetToggleActive(bool active)
        {
            // When this turns the toggle on, onValueChanged raises ToggleActivated and a TabGroup
            // listener calls back here with isOn already true, so the reentry stops.
            if (m_toggle.isOn != active)
                m_toggle.isOn = active;

            foreach (var group in m_selectedGroups)
            {
                group.SetActive(active);
            }
            foreach (var group in m_deselectedGroups)
            {
                group.SetActive(!active);
            }
            m_tab.SetTabActive(active);
        }
    }
}
