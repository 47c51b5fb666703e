/*
 * Runs as one bootstrap step that gets the listed asset bundles loaded before startup goes on.
 * Invoke first waits for BundleContainer and then polls BundleManager each frame until it has
 * either initialized or failed. If it failed and an update is needed, it shows the forced-update
 * objects, wires the store and exit buttons, and never finishes. Otherwise it acquires each named
 * bundle through the shared BundleContainer and finishes once no handle there is still loading.
 */
using System.Collections;
using AM;
using AM.BundleSystem;
using UnityEngine;
using UnityEngine.UI;

public class BundleBootstrap : BootstrapElement
{
	[SerializeField] private string[] m_bundlesToLoad;

	[Header("Forced Update")]
	[SerializeField] private GameObject[] m_activateOnForcedUpdate;
	[SerializeField] private Button m_openStore;
	[SerializeField] private Button m_exitApp;

	protected override void Initialize()
	{
	}

	protected override IEnumerator Invoke()
	{
		yield return BundleContainer.WaitUntilInitialized();
		
		// Polls once per frame, because the manager signals success or failure only through these
		// two flags.
		while (!BundleManager.Initialized && !BundleManager.InitializationFailed)
		{
			yield return null;
		}

		// A failed initialization that does not need an update falls through and still tries to
		// acquire bundles.
		if (BundleManager.InitializationFailed && BundleManager.EarlyInstance.UpdateNeeded == true)
		{
			// Waits for the locale system, presumably so the forced-update UI can show localized
			// text once it is activated.
			yield return AM.LocaleSystem.LocaleSystem.WaitUntilInitialized();
			if (m_openStore != null)
			{
				m_openStore.onClick.AddListener(OpenStore);
			}

			if (m_exitApp != null)
			{
				m_exitApp.onClick.AddListener(Application.Quit);
			}

			if (m_activateOnForcedUpdate != null && m_activateOnForcedUpdate.Length > 0)
			{
				foreach (var go in m_activateOnForcedUpdate)
				{
					if (go != null)
					{
						go.SetActive(true);
					}
				}
			}
			else
			{
				Debug.LogError("ForcedUpdate, but no objects to activate!");
			}

			// Yields forever, so this step never completes and bootstrap cannot go past the
			// forced-update screen; the user can only use the store or exit buttons.
			while (true)
			{
				yield return null;
			}
		}

		// A null list ends the step at once and skips the loading wait below.
		if (m_bundlesToLoad == null)
		{
			yield break;
		}

		foreach (var name in m_bundlesToLoad)
		{
			LazyBundle bundle = BundleManager.Instance.GetBundle(name);
			if (bundle == null)
			{
				Debug.LogError("Bundle not found - " + name);
				// A name with no matching bundle is logged and skipped, and the rest still load.
				continue;
			}
			
			BundleContainer.Instance.Acquire(bundle);
		}

		// IsLoading is true while any acquired handle is not Done, so this also waits for bundles
		// acquired elsewhere.
		while (BundleContainer.Instance.IsLoading)
		{
			yield return null;
		}
		Debug.Log($"{nameof(BundleBootstrap)} complete");
	}

	private void OpenStore()
	{
		// Opens the store page for this app's own package identifier.
		Application.OpenURL("market://details?id=" + Application.identifier);
	}
}
