using AM;
using AM.LocaleSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DialogStepSequence
{
    /// <summary>
    /// Each NPC appears once, in the order of its first appearance across the steps, and null
    /// characters or NPCs are left out.
    /// </summary>
    private List<MetaModel.MetaNPC> m_characters = new List<MetaModel.MetaNPC>();
    /// <summary>
    /// Starts at -1 so the first NextStep moves it to 0, the first step.
    /// </summary>
    private int                     m_currentStepIndex = -1;
    private DialogWindowConversation m_conversation;
    private IDialogStep              m_currentStep;

    public static event Action<List<MetaModel.MetaNPC>> ConversationStart;
    public static event Action<List<MetaModel.MetaNPC>> ConversationStop;
    public event Action<IDialogStep>                    StepStartPlaying;
    public event Action                                 PlayFinished;

    /// <summary>
    /// Class cotaining logic of dialog steps play order.
    /// Includes next and previous step logic.
    /// Contains bubbles and characters steps.
    /// </summary>
    /// <param name="conversation"></param>
    public DialogStepSequence(DialogWindowConversation conversation)
    {
        m_conversation = conversation;
    }
    
    /// <summary>
    /// Rebuilt on every Play so the start and stop events report only the NPCs of this
    /// conversation.
    /// </summary>
    private void BuildCharactersList()
    {
        m_characters.Clear();
        if (m_conversation == null) return;
        if (m_conversation.Steps == null) return;
        foreach (var step in m_conversation.Steps)
        {
            if (step.m_characters != null)
            {
                foreach (var character in step.m_characters)
                {
                    if (character == null) continue;
                    if (character.NPC == null) continue;
                    if(m_characters.Contains(character.NPC)) continue;
                    m_characters.Add(character.NPC);
                }
            }
        }
    }

    private void InvokeConversationStartEvent   ()  => ConversationStart?.Invoke(m_characters);
    private void InvokeConversationStopEvent    ()  => ConversationStop?.Invoke(m_characters);
    
    /// <summary>
    /// Playing current dialog sequence. Iterting through all steps and playing them with sequence.  
    /// </summary>
    /// <returns></returns>
    public IEnumerator Play()
    {
        BuildCharactersList();
        
        InvokeConversationStartEvent();

        // NextStep both advances and tells when to stop, so a step that cannot play never reaches
        // StepStartPlaying.
        while (NextStep())
        {
            StepStartPlaying?.Invoke(m_currentStep);

            // The step's own coroutine decides how long it lasts; Skip on the step ends this wait
            // early.
            yield return m_currentStep.Play();
            if (EventsManager.Initialized && m_currentStepIndex < m_conversation.Steps.Count)
                EventsManager.Instance.FireDialogStepEnd(m_conversation, m_conversation.Steps[m_currentStepIndex]);
        }

        PlayFinished?.Invoke();
        
        InvokeConversationStopEvent();
    }

    /// <summary>
    /// Increment step. Define type of next step: bubble or character (slot). Create new step.
    /// If there is no steps left it returns false and so ends the Play loop, when all dialog steps played. 
    /// </summary>
    /// <returns></returns>
    private bool NextStep()
    {
        // Steps whose CanPlay is false are passed over without events; when none remain the index
        // stays past the end.
        do
        {
            m_currentStepIndex++;
            if (m_currentStepIndex >= m_conversation.Steps.Count)
                return false;
            m_currentStep = CreateStep();
        }
        while (!m_currentStep.CanPlay);
        if (EventsManager.Initialized)
            EventsManager.Instance.FireDialogStepStart(m_conversation, m_conversation.Steps[m_currentStepIndex]);
        return true;
    }

    /// <summary>
    /// Skips current dialog step.
    /// </summary>
    public void SkipStep()
    {
        m_currentStep?.Skip();
    }

    /// <summary>
    /// Setting window into state when all steps played immiditly. 
    /// </summary>
    public void SkipAllSteps(MonoBehaviour monoBehaviour)
    {
        m_currentStep?.Skip();
        // Each remaining step is started and skipped at once, so it lands in its final state
        // without waiting; its step-start event still fires inside NextStep.
        while (NextStep())
        {
            monoBehaviour.StartCoroutine(m_currentStep.Play());
            m_currentStep.Skip();
        }

        // PlayFinished is not raised on this path, so listeners on it see nothing after a
        // skip-all.
        InvokeConversationStopEvent();
    }

    /// <summary>
    /// Create step according to type and returns it.
    /// </summary>
    private IDialogStep CreateStep()
    {
        ConversationStep stepData = m_conversation.Steps[m_currentStepIndex];
        // A step with a timeline is played as a cutscene, and any other step as a plain
        // conversation step.
        if (stepData.m_timeline != null)
            return new DialogStepTimeline(stepData);
        return new DialogStepConversation(stepData);
    }
}
