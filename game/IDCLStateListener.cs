/*
 * Receives a new DCL object state from whatever sets it.
 */
using UnityEngine;

public interface IDCLStateListener
{
    void SetState(DCLObjectState state);
}
