/*
 * Removes all points from the TrailRenderer on the same GameObject when the component is enabled
 * (the default) or disabled. Without this, a re-enabled or moved object would draw a trail from
 * its old position. The renderer is looked up once and then cached. If there is none, an error is
 * logged and nothing is cleared.
 */
using UnityEngine;

/// <summary>
/// Clears the trail renderer when the object is enabled/disabled.
/// </summary>
public class ResetTrail : MonoBehaviour
{
    [SerializeField]
    private bool m_onDisable;
    [SerializeField]
    private bool m_onEnable = true;
    private TrailRenderer m_trailRenderer;

    private void OnDisable()
    {
        if (m_onDisable)
        {
            TryToResetTrail();
        }
    }

    private void OnEnable()
    {
        if (m_onEnable)
        {
            TryToResetTrail();
        }
    }

    private void TryToResetTrail()
    {
        if (!m_trailRenderer)
        {
            m_trailRenderer = GetComponent<TrailRenderer>();
        }

        if (!m_trailRenderer)
        {
            Debug.LogError($"No TrailRenderer to reset. Please check if this script is on a GameObject with a TrailRenderer component. GameObject: {gameObject.name}", gameObject);
            return;
        }

        m_trailRenderer.Clear();

    }
}
