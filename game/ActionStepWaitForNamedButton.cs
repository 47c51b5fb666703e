/*
 * An action step that waits until a button, found by its global name through NamedObjectsManager,
 * is clicked. When m_addExternalElement is set, the step listens on the Button returned by
 * TutorialHelperManager.AddExternalElement instead of the one it found.
 */
using System.Collections;
using AM.ActionSystem;
using UnityEngine;
using UnityEngine.UI;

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
        // An empty or null name makes the step finish at once without waiting.
        if (!string.IsNullOrEmpty(m_objGlobalName))
        {
            var go = AM.Utils.NamedObjectsManager.Instance.Find(m_objGlobalName);
            var btn = go.GetComponent<Button>();

            if (m_addExternalElement)
                btn = TutorialHelperManager.Instance.AddExternalElement((RectTransform)btn.transform, btn.transform.position, false, m_elementAddType).GetComponent<Button>();

            var pressed = false;
            UnityEngine.Events.UnityAction onPressed = () => pressed = true;
            btn.onClick.AddListener(onPressed);
            while (!pressed)
                yield return null;
            // The listener is removed after the click, so later clicks no longer reach this step's
            // local flag.
            btn.onClick.RemoveListener(onPressed);
        }
    }
}
