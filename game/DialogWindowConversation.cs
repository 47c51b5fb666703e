/*
 * Gathers the ConversationStep components on this object and its active children at Awake, in
 * hierarchy order. DialogStepSequence plays the steps in this order.
 */
using System.Collections.Generic;
using UnityEngine;

public class DialogWindowConversation : MonoBehaviour
{
    /// <summary>
    /// Object containing all conversation steps.
    /// </summary>

    public List<ConversationStep> Steps => m_steps;
        
    private List<ConversationStep> m_steps = new List<ConversationStep>();

    private void Awake()
    {
        var allSteps = GetComponentsInChildren<Transform>();
        foreach (var step in allSteps)
            if (step.GetComponent<ConversationStep>())
                m_steps.Add(step.GetComponent<ConversationStep>());
    }
}
