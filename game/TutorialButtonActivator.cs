/*
 * Disables the button while the tutorial fader is active and re-enables it when the fader turns
 * off, subscribing once the tutorial manager is initialized.
 */
using System.Collections;
using AM;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class TutorialButtonActivator : MonoBehaviour
{
	private Button m_button;

	private IEnumerator Start()
	{
		yield return Singleton<TutorialHelperManager>.WaitUntilInitialized();
		Singleton<TutorialHelperManager>.Instance.FaderActivityChanged += OnFaderActivityChanged;
		m_button = GetComponent<Button>();
	}

	private void OnFaderActivityChanged(bool active)
	{
		m_button.enabled = !active;
	}

	private void OnDestroy()
	{
		// The handler is removed only when the manager reports Initialized, so teardown never
		// reaches a manager that was never set up.
		if (Singleton<TutorialHelperManager>.Initialized)
		{
			Singleton<TutorialHelperManager>.Instance.FaderActivityChanged -= OnFaderActivityChanged;
		}
	}
}
