/*
 * Adds a "Cheat Screen" button as a child of this object. The button is built inside the callback
 * passed to the development check with the cheat-button flag. Clicking it starts a coroutine that
 * opens the cheats window.
 */
using AM;
using AM.WindowSystem;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;


public class OpenCheatScreenButton : MonoBehaviour
{
	private void Start()
	{
		DevelopmentBase.DoIfEnabled((ulong)LandaBexDevelopmentConfigEnum.ShowCheatButtons, () =>
		{
			var button = DefaultControls.CreateButton(new DefaultControls.Resources());
			button.transform.SetParent(transform, false);
			button.GetComponent<Button>().onClick.AddListener(() => StartCoroutine(OpenCheatWindow()));
			button.GetComponentInChildren<Text>().text = "Cheat Screen";
		});
	}

	private IEnumerator OpenCheatWindow()
	{
		yield return WindowManager.WaitUntilInitialized();

		// Checked again after the wait, so the window opens only if the manager reports itself
		// initialized.
		if (WindowManager.Initialized)
			WindowManager.Instance.OpenWindow<MetaWindow_Cheats>();
	}
}
