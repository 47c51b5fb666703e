/*
 * An action step that finishes on the next field tap. OnRun subscribes to
 * M3_EventSystem.OnFieldTapped and yields every frame until the handler clears the flag and
 * unsubscribes.
 */
using System.Collections;
using AM.ActionSystem;
using UnityEngine;

public class ActionStepWaitForFieldTap : ActionStep
{
    bool m_waitingForTap = true;

    protected override IEnumerator OnRun()
    {
        M3_EventSystem.OnFieldTapped += FieldTapped;

        while (m_waitingForTap)
        {
            yield return null;
        }
    }

    private void FieldTapped(M3_Field obj)
	{
        m_waitingForTap = false;
  
        M3_EventSystem.OnFieldTapped -= FieldTapped;
    }
}
