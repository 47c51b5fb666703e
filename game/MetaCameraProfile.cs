/*
 * Asset holding camera move and zoom settings as two serializable structs. Speed and Percent are 0
 * to 1 inspector sliders, and Odin flags an Unset Ease as an error.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(fileName = "MetaCameraProfile", menuName = "MetaCameraProfile")]
public class MetaCameraProfile : ScriptableObject
{
    public CameraMoveProfile MoveProfile;
    public CameraZoomProfile ZoomProfile;

    [System.Serializable]
    public struct CameraMoveProfile
    {
        [Range(0f, 1f)]
        public float Speed;

        public bool Animate;

        /// <summary>
        /// The expression validator compares the chosen Ease with Ease.Unset and shows the error
        /// when they match.
        /// </summary>
        [ValidateInput("@Ease != DG.Tweening.Ease.Unset", null, InfoMessageType.Error)]
        public Ease Ease;

        [Tooltip("Offsets the camera center by world units.")]
        public Vector2 Offset;
    }

    [System.Serializable]
    public struct CameraZoomProfile
    {
        [Range(0f, 1f)]
        public float Speed;

        [Range(0f, 1f)]
        public float Percent;

        public bool Animate;

        [ValidateInput("@Ease != DG.Tweening.Ease.Unset", null, InfoMessageType.Error)]
        public Ease Ease;
    }
}
