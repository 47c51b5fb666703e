/*
 * Wraps a ConversationStep's scene data as a dialog step played as a coroutine. CanPlay gates the
 * step on its optional condition. Play waits waitTime seconds, or, when waitTime is not positive,
 * only until Skip is called.
 */
using System.Collections;
using UnityEngine.Playables;
using MetaModel;
using UnityEngine;
using AM;
using System;
using AM.LocaleSystem;

[Serializable]
public class Character
{
    public DialogWindowEnums.Slot slot;
    public LazyMetaObject lazyNpc;
    public DialogWindowEnums.Emotions emotion;
    public bool front = true;
    public MetaNPC NPC => lazyNpc != null ? lazyNpc.MetaObject as MetaNPC : null;
}

public class ConversationStep : MonoBehaviour
{
    public bool isSkippable = true;
    public Character[] m_characters;
    public float waitTime;
    public LocaleString text;
    public bool hideDialog;

    public PlayableDirector m_timeline;
    public WorldConditionBase condition;
}

public class DialogStepConversation : IDialogStep
{
    public ConversationStep StepData => m_stepData;
    public bool CanPlay => m_stepData.condition == null || m_stepData.condition.GetConditionResult();

    protected ConversationStep m_stepData;

    public DialogStepConversation(ConversationStep stepData)
    {
        m_stepData = stepData;
    }

    public virtual IEnumerator Play()
    {
        // float.MaxValue stands for "no timeout", so a step with waitTime of zero or less ends
        // only through Skip.
        yield return WaitForSecondsOrSkip(m_stepData.waitTime > 0 ? m_stepData.waitTime : float.MaxValue);
    }

    private bool m_stopWaiting = false;
    public virtual void Skip()
    {
        m_stopWaiting = true;
    }

    protected IEnumerator WaitForSecondsOrSkip(float time)
    {
        // Because the test is time >= 0, a time of exactly 0 still yields one frame before ending.
        while (!m_stopWaiting && time >= 0f)
        {
            time -= Time.deltaTime;
            yield return null;
        }
        // Resets the flag so that a Skip consumed by this wait cannot cut the next wait short.
        m_stopWaiting = false;
    }
}
