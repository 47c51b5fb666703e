/*
 * Told when an action chain finishes, and whether it succeeded.
 */
using UnityEngine;

internal interface ISMActionPerformerListener
{
    void OnSMActionChainFinished(bool success);
}
