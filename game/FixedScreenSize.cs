/*
 * Each frame rescales the RectTransform so its height covers a fixed fraction of the UI camera's
 * orthographic view height, whatever the scales of its parents.
 */
using AM;
using AM.CameraSystem;
using System;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class FixedScreenSize : MonoBehaviour 
{
    [SerializeField, Range(0, 1)]
    float m_heightScreenSize = 0.5f;

    Vector3 GetAdjustedLocalScale()
    {
        var cameraObject = Singleton<CameraManager>.Instance.GetCamera(AMCameraType.UI)?.CameraObject;
        if (cameraObject == null)
            return Vector3.one;

        // Dividing local by lossy scale cancels the parents' scale. For example, fraction 0.5 and
        // orthographic size 5 give a target height of 5 units, so a rect 100 high gets scale 0.05.
        Vector3 newLocalScale = new Vector3(transform.localScale.x / transform.lossyScale.x, transform.localScale.y / transform.lossyScale.y, transform.localScale.z / transform.lossyScale.z);
        var pixelHeight = m_heightScreenSize * 2f * cameraObject.orthographicSize;

        return newLocalScale * (pixelHeight / GetComponent<RectTransform>().rect.height);
    }

    void Update()
    {
        if (!Singleton<CameraManager>.Initialized)
            return;

        transform.localScale = GetAdjustedLocalScale();
	}
}
