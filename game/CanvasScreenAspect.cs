/*
 * Keeps a RectTransform at its designed aspect ratio by stretching one side to match the screen.
 * Awake records the starting width and height, and Update resizes only when the screen size
 * changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Fit the canvas scene to the camera area.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class CanvasScreenAspect : MonoBehaviour
{
    private RectTransform m_rectTransform;
    
    private float m_initialWidth;

    private float m_initialHeight;

    private int m_lastScreenWidth;

    private int m_lastScreenheight;

    private void Awake()
    {
        m_rectTransform = GetComponent<RectTransform>();

        // These design sizes are read once, and every resize starts from them, so changes made to
        // the rect elsewhere are replaced at the next screen change.
        m_initialWidth = m_rectTransform.rect.width;
        m_initialHeight = m_rectTransform.rect.height;
        // Calling Update here sizes the rect before the first frame. The cached screen sizes start
        // at zero, so the first check passes for any nonzero screen.
        Update();
    }

    private void Update()
    {
        if (m_lastScreenWidth != Screen.width || m_lastScreenheight != Screen.height)
        {
            m_lastScreenWidth = Screen.width;
            m_lastScreenheight = Screen.height;
            UpdateSize();
        }
    }

    private void UpdateSize()
    {
        float screenAspectRatio = (float)Screen.width / Screen.height;
        // Example: a 1366x768 design (about 1.78) on a 1024x768 screen (1.33) takes the width
        // branch, giving a rect 1366 wide and 1366 / 1.33 = 1024.5 high.
        float initialAspectRatio = m_initialWidth / m_initialHeight;

        if (screenAspectRatio >= initialAspectRatio)
        {
            // We must fit the height
            m_rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, screenAspectRatio * m_initialHeight);
            m_rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_initialHeight);
        }
        else
        {
            // We must fit the width
            m_rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_initialWidth);
            m_rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_initialWidth / screenAspectRatio);
        }
    }
}
