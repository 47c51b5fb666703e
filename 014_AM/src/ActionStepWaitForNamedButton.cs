using System.Collections;
using AM.ActionSystem;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Waits until a button found by its global name has been pressed. It can also register that button
/// with the tutorial helper.
/// </summary>
public class ActionStepWaitForNamedButton : ActionStep
{
    protected override IEnumerator OnInitialize()
    {
        return null;
    }

    [SerializeField] private bool m_addExternalElement  = true;
    [SerializeField] private string m_objGlobalName;
    [SerializeField] private TutorialHelperManager.ExternalElementAddType m_elementAddType;

    protected override IEnumerator OnRun()
    {
        // With no name set, the step finishes right away.
        if (m_objGlobalName != null)
        {
            var go = GlobalRef.Get(m_objGlobalName);
            var btn = go.GetComponent<Button>();

            if (m_addExternalElement)
                TutorialHelperManager.Instance.AddExternalElement(btn, m_elementAddType);

            // Checked once per frame until the button reports a press.
            while (!btn.wasWasPressedThisInteractable())
                yield return null;
        }
    }
}
