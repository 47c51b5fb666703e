/*
 * Converts a world position seen by one camera into the world point on a canvas that lies at the
 * same screen position, by going through screen space and then canvas-local space.
 */
using UnityEngine;

namespace AM.Extensions
{
    public static class CanvasExtensions
    {
        public static Vector3 WorldToCanvasPosition(this Canvas canvas, Camera sourceCamera, Camera targetCamera, Vector3 position)
        {
            RectTransform canvasRect = canvas.GetComponent<RectTransform>();
            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(sourceCamera, position);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screenPoint,
                canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : targetCamera, out Vector2 localPoint);
            return canvas.transform.TransformPoint(localPoint);
        }
    }
}
