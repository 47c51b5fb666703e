/*
 * Moves the object to the origin when it is enabled or disabled, each only if its own flag is set,
 * and both flags default to false. m_space chooses whether that origin is the parent's (local
 * position) or the world's.
 */
using UnityEngine;

/// <summary>
/// Resets the object position to (0,0,0) when the object is enabled/disabled.
/// </summary>
public class ResetPosition : MonoBehaviour
{
    [SerializeField]
    private Space m_space = Space.Self;
    [SerializeField]
    private bool m_onDisable;
    [SerializeField]
    private bool m_onEnable;

    private void OnEnable()
    {
        if (!m_onEnable)
        {
            return;
        }

        if (m_space == Space.Self)
        {
            transform.localPosition = Vector3.zero;
        }
        else
        {
            // Any Space value other than Self is treated as world space.
            transform.position = Vector3.zero;
        }
    }

    private void OnDisable()
    {
        if (!m_onDisable)
        {
            return;
        }

        if (m_space == Space.Self)
        {
            transform.localPosition = Vector3.zero;
        }
        else
        {
            transform.position = Vector3.zero;
        }
    }
}
