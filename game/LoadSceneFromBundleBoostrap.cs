/*
 * Bootstrap step that looks up a scene by name in the asset bundles once BundleManager is ready,
 * marks the FackLoading bar as complete and loads that scene by its path. An empty name or a scene
 * that cannot be resolved logs an error and ends the step without loading anything.
 */
using System.Collections;
using AM;
using AM.BundleSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using UnityEngine.UI;

public class LoadSceneFromBundleBoostrap : BootstrapElement
{
    [SerializeField] private string m_sceneName;
    protected override void Initialize()
    {
    }

    protected override IEnumerator Invoke()
    {
        if (string.IsNullOrEmpty(m_sceneName))
        {
            Debug.LogError("Empty scene name!", gameObject);
            yield break;
        }
        yield return BundleManager.WaitUntilInitialized();
        string scenePath = string.Empty;
        // The bundle that is returned is not used; only the scene path from the out parameter
        // matters here.
        BundleManager.Instance.GetBundleWithSceneName(m_sceneName, out scenePath);
        if (string.IsNullOrEmpty(scenePath))
        {
            Debug.LogError("Failed to get scene path for bundle scene " + m_sceneName);
            yield break;
        }
		
		// Sets the FackLoading success flag and fills its image completely just before the scene
		// load begins.
		FackLoading.m_IsLoadSucceed = true;
		FackLoading.ins.m_ThisImage.fillAmount = 1;
		// LoadScene in its default single mode replaces the scenes that are currently loaded.
		SceneManager.LoadScene(scenePath);
    }
}
