/*
 * Loads a lazily referenced GameObject prefab and instantiates it under the configured parent once
 * it arrives. It then destroys its own GameObject, so it acts as a one-shot spawner.
 */
using System.Collections;
using AM;
using AM.LazySystem;
using AM.SceneSystem;
using SRF;
using UnityEngine;


#pragma warning disable 

///  (!) For now, works only for GameObject prefabs.
public class LazyPrefabSpawner : MonoBehaviour, ISceneLoadingElement
{
    [SerializeField] private LazyPrefab m_prefab;
    [SerializeField] private Transform m_parent;
    [SerializeField] private bool m_blockLoading;

    /// <summary>
    /// Waits for the handle to finish before instantiating; the handle is released one frame after
    /// the instance is created.
    /// </summary>
    private IEnumerator Start()
    {
        if (m_prefab == null)
        {
            Destroy(gameObject);
            yield break;
        }

        LazyAsset<GameObject>.Handle prefabHandle = null;
        m_prefab.Acquire(ref prefabHandle);
        while (!prefabHandle.Done)
            yield return null;

        if (prefabHandle.Asset == null)
        {
            Debug.LogError("Failed to load lazy prefab: " + m_prefab.name);
        }
        else
        {
            Instantiate(prefabHandle.Asset, m_parent);
            yield return null;
            m_prefab.Release(ref prefabHandle);
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Returns the inspector flag unchanged, whether or not the prefab has finished loading.
    /// </summary>
    public bool IsLoading()
    {
        return m_blockLoading;
    }
}
