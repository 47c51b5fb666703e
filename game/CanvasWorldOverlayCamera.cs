/*
 * Rescales this camera once, in Start, to match CanvasWorldOverlay's development aspect. For
 * example, a 16:9 development aspect on a 4:3 screen multiplies the orthographic size or field of
 * view by about 1.33. The orthographic size is rounded to an integer.
 */
using UnityEngine;

[RequireComponent(typeof (Camera))]
public class CanvasWorldOverlayCamera : MonoBehaviour
{
    private void Start() {
        Camera cam = GetComponent<Camera>();

        float currentAspect = Mathf.CeilToInt(Screen.width) / (float)Screen.height;
        float developmentAspect = CanvasWorldOverlay.DevelopmentWidth / (float)CanvasWorldOverlay.DevelopmentHeight;
        
        if (cam.orthographic) {
            cam.orthographicSize = Mathf.RoundToInt(cam.orthographicSize * (developmentAspect / currentAspect));
        }
        else {
            cam.fieldOfView = cam.fieldOfView * (developmentAspect / currentAspect);
        }
    }
}
