/*
 * Makes its toggles exclusive: when any toggle reports activation, each toggle in the list is set
 * active only if it is that one.
 */
using UnityEngine;

namespace AM.Utils
{
    public class TabGroup : MonoBehaviour
    {
        [SerializeField]
        private TabToggle[] m_toggles;

        public void Setup()
        {
            foreach (var toggle in m_toggles)
            {
                toggle.Setup();
            }
        }

        private void Start()
        {
            foreach (var toggle in m_toggles)
            {
                toggle.ToggleActivated += () =>
                {
                    foreach (var t in m_toggles)
                    {
                        t.SetToggleActive(t == toggle);
                    }
                };
            }
            // Subscribing first means an initially active toggle turning on during Setup already
            // deactivates the others.
            Setup();
        }
    }
}
