/*
 * Hides this camera while the scene loader is visible, when m_hideDuringLoading is set. The camera
 * reference is taken only after the loader singleton initializes, so Update does nothing before
 * that.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class SceneLoaderCamera : MonoBehaviour
{
    private Camera m_camera;
    [SerializeField]
    private bool m_hideDuringLoading = false;

    private IEnumerator Start()
    {
        while (!AM.Singleton<SceneLoader>.Initialized)
        {
            yield return null;
        }
        m_camera = GetComponent<Camera>();
    }

    private void Update()
    {
        if (m_hideDuringLoading && m_camera != null && AM.Singleton<SceneLoader>.Initialized)
        {
            m_camera.enabled = !AM.Singleton<SceneLoader>.Instance.IsVisible;
        }
    }
}
