/*
 * One dialog step: played as a coroutine, skippable, and carrying its step data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public interface IDialogStep
{
    IEnumerator Play();
    void Skip();
    bool CanPlay{ get; }
    ConversationStep StepData{get;}
}
