/*
 * Sets an orthographic camera's size so that a fixed design area stays fully visible. It
 * recomputes whenever the screen size changes, in edit mode as well as in play.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class OrthographicCameraVisibleArea : MonoBehaviour
{
    private Camera m_camera;
    private int m_lastScreenWidth;
    private int m_lastScreenheight;

    [SerializeField]
    private float m_visibleAreaWidth = 1366f;

    [SerializeField]
    private float m_visibleAreaHeight = 768f;

    private void Update()
    {
        if (m_lastScreenWidth != Screen.width || m_lastScreenheight != Screen.height)
        {
            m_lastScreenWidth = Screen.width;
            m_lastScreenheight = Screen.height;
            UpdateSize();
        }
    }

    public void UpdateSize()
    {
        if (m_camera == null)
        {
            m_camera = GetComponent<Camera>();
        }

        // Orthographic size is half the visible height. Example: a 1366x768 area on a 1024x768
        // screen (1.33) fits the width, giving 683 / 1.33 = 512.25, while a wider screen gets 384.
        float screenAspectRatio = (float)Screen.width / Screen.height;
        float initialAspectRatio = m_visibleAreaWidth / m_visibleAreaHeight;

        if (screenAspectRatio >= initialAspectRatio)
        {
            // We must fit the height
            m_camera.orthographicSize = 0.5f * m_visibleAreaHeight;
        }
        else
        {
            // We must fit the width
            m_camera.orthographicSize = 0.5f * m_visibleAreaWidth / screenAspectRatio;
        }
    }
}
