/*
 * Binds each configured button to toggling its paired Timer. A click stops a running timer or
 * starts a stopped one. With m_onlyOneTimerAtTime set, starting a timer first stops every
 * configured timer. Listeners are added in OnEnable and recorded, so OnDisable removes exactly
 * those delegates.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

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

    /// <summary>
    /// Keeps the exact delegate instances, because RemoveListener only removes the same delegate
    /// object that was added.
    /// </summary>
    private readonly List<KeyValuePair<Button, UnityAction>> m_listeners = new List<KeyValuePair<Button, UnityAction>>();

    private void OnEnable()
    {
        if (m_interactTimers != null)
        {
            foreach (InteractTimer it in m_interactTimers)
            {
                if (it.InteractButton != null)
                {
                    // Each foreach iteration captures its own copy of the struct, so every button
                    // toggles its own pair.
                    UnityAction action = () => OnInteract(it);
                    it.InteractButton.onClick.AddListener(action);
                    m_listeners.Add(new KeyValuePair<Button, UnityAction>(it.InteractButton, action));
                }
            }
        }
    }

    private void OnDisable()
    {
        foreach (KeyValuePair<Button, UnityAction> pair in m_listeners)
        {
            if (pair.Key != null)
                pair.Key.onClick.RemoveListener(pair.Value);
        }
        m_listeners.Clear();
    }

    private void OnInteract(InteractTimer it)
    {
        if (it.Timer == null)
            return;
        if (it.Timer.TimerWorking)
            it.Timer.StopTimer();
        else
        {
            if (m_onlyOneTimerAtTime)
            {
                // This also stops the clicked timer, which is not running here, before it is
                // started below.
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
