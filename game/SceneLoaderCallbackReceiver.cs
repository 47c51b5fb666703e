/*
 * Toggles configured GameObjects when the scene system reports its scene loaded or unloading. For
 * each event one list is deactivated first and then another is activated, so an object in both
 * lists ends active.
 */
using AM.SceneSystem;
using UnityEngine;

public class SceneLoaderCallbackReceiver : MonoBehaviour, ISceneUnloadingHandler, ISceneLoadedHandler
{
	[SerializeField, Header("On loaded")]
	private GameObject[] m_activateOnLoaded;

	[SerializeField, Header("On unloading")]
	private GameObject[] m_activateOnUnloading;

	[SerializeField]
	private GameObject[] m_deactivateOnLoaded;

	[SerializeField]
	private GameObject[] m_deactivateOnUnloading;

	public void OnSceneLoaded()
	{
		SetActive(m_deactivateOnLoaded, false);
		SetActive(m_activateOnLoaded, true);
	}

	public void OnSceneUnloading()
	{
		SetActive(m_deactivateOnUnloading, false);
		SetActive(m_activateOnUnloading, true);
	}

	/// <summary>
	/// Null arrays and null or destroyed entries are skipped.
	/// </summary>
	private static void SetActive(System.Collections.Generic.IEnumerable<GameObject> gameObjects, bool active)
	{
		if (gameObjects == null)
		{
			return;
		}

		foreach (GameObject target in gameObjects)
		{
			if (target != null)
			{
				target.SetActive(active);
			}
		}
	}
}
