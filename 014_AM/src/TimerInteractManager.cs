using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each entry pairs a Timer with the button that starts or stops it.
/// </summary>
public class TimerInteractManager : MonoBehaviour
{
    [System.Serializable]
    private struct InteractTimer
    {
        public Timer Timer;
        public Button InteractButton;
    }

    [SerializeField]
    private InteractTimer[] m_interactTimers;
    [SerializeField]
    private bool m_onlyOneTimerAtTime = true;

    private void OnEnable()
    {
        if (m_interactTimers != null)
        {
            foreach (InteractTimer it in m_interactTimers)
            {
                // Each loop pass captures its own copy of the struct, so every listener acts on
                // its own timer.
                if (it.InteractButton != null)
                    it.InteractButton.onClick.AddListener(() => OnInteract(it));
            }
        }
    }

    private void OnInteract(InteractTimer it)
    {
        if (it.Timer == null)
            return;
        // A click on a running timer stops it; a click on an idle one starts it.
        if (it.Timer.TimerWorking)
            it.Timer.StopTimer();
        else
        {
            // This stops every timer before starting the clicked one, so at most one runs.
            if (m_onlyOneTimerAtTime)
            {
                foreach (InteractTimer item in m_interactTimers)
                {
                    if (item.Timer != null)
                        item.Timer.StopTimer();
                }
            }
            it.Timer.StartTimer();
        }
    }
}
