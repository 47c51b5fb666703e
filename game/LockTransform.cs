/*
 * Holds chosen axes of a transform's position, rotation or scale at the values they had when each
 * lock was turned on, and corrects them in every LateUpdate. A lock records its start value on the
 * first LateUpdate in which it is on and enforces it from the next one. When a lock is turned off,
 * or the component is disabled, the whole start value is written back and cleared. m_isLocal
 * selects local or world space for all three locks.
 */
using AM;
using UnityEngine;

public class LockTransform : MonoBehaviour
{
    /// <summary>
    /// The start values are captured in the space chosen at capture time, and they are restored in
    /// the space chosen at restore time.
    /// </summary>
    [SerializeField]
    private bool m_isLocal = true;

    [Space(10)] // --- Lock position
    [SerializeField]
    private bool m_lockPosition;
    /// <summary>
    /// Bit flags: each set axis is held, and the other axes follow the transform freely. X is the
    /// default.
    /// </summary>
    [SerializeField, EnumFlag((int)LockTransformMode.X)]
    private LockTransformMode m_lockPositionMode = LockTransformMode.X;

    [Space(10)] // --- Lock rotation
    [SerializeField]
    private bool m_lockRotation;
    [SerializeField, EnumFlag((int)LockTransformMode.X)]
    private LockTransformMode m_lockRotationMode = LockTransformMode.X;
    
    [Space(10)] // --- Lock scale
    [SerializeField]
    private bool m_lockScale;
    [SerializeField, EnumFlag((int)LockTransformMode.X)]
    private LockTransformMode m_lockScaleMode = LockTransformMode.X;
    
    /// <summary>
    /// Null means the lock is inactive or has not captured yet. A stored value is what gets
    /// restored on unlock or disable.
    /// </summary>
    private Vector3? m_startPosition;

    private Quaternion? m_startRotation;

    private Vector3? m_startScale;
    
    /// <summary>
    /// LateUpdate runs after Update and animation, so values written there in the same frame are
    /// overridden.
    /// </summary>
    private void LateUpdate() {
        if (m_lockPosition) {
            LockPosition();
        }
        else {
            // Turning a lock off restores every axis of the start value, not only the locked axes,
            // and then clears the value so the next lock captures afresh.
            if (m_startPosition.HasValue) {
                if (m_isLocal) {
                    transform.localPosition = m_startPosition.Value;
                }
                else {
                    transform.position = m_startPosition.Value;
                }
            }

            m_startPosition = null;
        }

        if (m_lockRotation) {
            LockRotation();
        }
        else {
            if (m_startRotation.HasValue) {
                if (m_isLocal) {
                    transform.localRotation = m_startRotation.Value;
                }
                else {
                    transform.rotation = m_startRotation.Value;
                }
            }

            m_startRotation = null;
        }

        if (m_lockScale) {
            LockScale();
        }
        else {
            if (m_startScale.HasValue) {
                if (m_isLocal) {
                    transform.localScale = m_startScale.Value;
                }
                else {
                    // --- We remove scale, change struct but keep real scale
                    Vector3 realScale = m_startScale.Value;
                    // Setting local scale to one first makes lossyScale reflect only the parents,
                    // so dividing by it gives the local scale needed. For example, a world scale
                    // of 2 under a parent scaled 4 gives a local scale of 0.5.
                    transform.localScale = Vector3.one;
                    transform.localScale = new Vector3(realScale.x / transform.lossyScale.x, realScale.y / transform.lossyScale.y, realScale.z / transform.lossyScale.z);
                }
            }

            m_startScale = null;
        }
    }

    /// <summary>
    /// Undoes every captured lock even if its flag is still on, then clears it, so enabling the
    /// component again captures new start values on the next LateUpdate.
    /// </summary>
    private void OnDisable() {
        if (m_startPosition.HasValue) {
            if (m_isLocal) {
                transform.localPosition = m_startPosition.Value;
            }
            else {
                transform.position = m_startPosition.Value;
            }

            m_startPosition = null;
        }

        if (m_startRotation.HasValue) {
            if (m_startRotation.HasValue) {
                if (m_isLocal) {
                    transform.localRotation = m_startRotation.Value;
                }
                else {
                    transform.rotation = m_startRotation.Value;
                }
            }

            m_startRotation = null;
        }

        if (m_startScale.HasValue) {
            if (m_isLocal) {
                transform.localScale = m_startScale.Value;
            }
            else {
                // --- We remove scale, change struct but keep real scale
                Vector3 realScale = m_startScale.Value;
                transform.localScale = Vector3.one;
                transform.localScale = new Vector3(realScale.x / transform.lossyScale.x, realScale.y / transform.lossyScale.y, realScale.z / transform.lossyScale.z);
            }

            m_startScale = null;
        }
    }

    /// <summary>
    /// The first call only captures the start value; enforcement begins on the next frame.
    /// </summary>
    private void LockScale() {
        if (m_startScale == null) {
            m_startScale = m_isLocal ? transform.localScale : transform.lossyScale;
            return;
        }

        // Unlocked axes keep their current local scale, even in world mode.
        Vector3 originalScale = transform.localScale;
        Vector3 newScale = m_startScale.Value;

        if (m_isLocal) {
            // --- By local scale value
            transform.localScale = new Vector3(((m_lockScaleMode & LockTransformMode.X) > 0) ? newScale.x : originalScale.x,
                                               ((m_lockScaleMode & LockTransformMode.Y) > 0) ? newScale.y : originalScale.y,
                                               ((m_lockScaleMode & LockTransformMode.Z) > 0) ? newScale.z : originalScale.z);
        }
        else {
            // Clears local scale so that the lossyScale read below comes from the parents alone;
            // locked world axes are divided by it, as in the restore path.
            transform.localScale = Vector3.one;

            // --- Global scale, here we have to try compute real value
            transform.localScale = new Vector3(((m_lockScaleMode & LockTransformMode.X) > 0) ? newScale.x / transform.lossyScale.x : originalScale.x,
                                               ((m_lockScaleMode & LockTransformMode.Y) > 0) ? newScale.y / transform.lossyScale.y : originalScale.y,
                                               ((m_lockScaleMode & LockTransformMode.Z) > 0) ? newScale.z / transform.lossyScale.z : originalScale.z);
        }
    }

    /// <summary>
    /// Mixes Euler angles: locked axes take the start angle and the others keep the current one.
    /// With a start of (0,90,0), a current rotation of (10,45,0) and only Y locked, the result is
    /// (10,90,0).
    /// </summary>
    private void LockRotation() {
        if (m_startRotation == null) {
            m_startRotation = m_isLocal ? transform.localRotation : transform.rotation;
            return;
        }

        Vector3 originalRotation = (m_isLocal ? transform.localRotation : transform.rotation).eulerAngles;
        Vector3 newRotation = m_startRotation.Value.eulerAngles;

        originalRotation = new Vector3(((m_lockRotationMode & LockTransformMode.X) > 0) ? newRotation.x : originalRotation.x,
                                    ((m_lockRotationMode & LockTransformMode.Y) > 0) ? newRotation.y : originalRotation.y,
                                    ((m_lockRotationMode & LockTransformMode.Z) > 0) ? newRotation.z : originalRotation.z);

        if (m_isLocal) {
            transform.localRotation = Quaternion.Euler(originalRotation);
        }
        else {
            transform.rotation = Quaternion.Euler(originalRotation);
        }
    }

    /// <summary>
    /// With a start of (1,2,3), a current position of (5,6,7) and X and Z locked, the position
    /// becomes (1,6,3).
    /// </summary>
    private void LockPosition() {
        if (m_startPosition == null) {
            m_startPosition = m_isLocal ? transform.localPosition : transform.position;
            return;
        }

        Vector3 originalPosition = m_isLocal ? transform.localPosition : transform.position;
        Vector3 newPosition = m_startPosition.Value;

        Vector3 targeting = new Vector3(((m_lockPositionMode & LockTransformMode.X) > 0) ? newPosition.x : originalPosition.x,
                                    ((m_lockPositionMode & LockTransformMode.Y) > 0) ? newPosition.y : originalPosition.y,
                                    ((m_lockPositionMode & LockTransformMode.Z) > 0) ? newPosition.z : originalPosition.z);

        if (m_isLocal) {
            transform.localPosition = targeting;
        }
        else {
            transform.position = targeting;
        }
    }
}
