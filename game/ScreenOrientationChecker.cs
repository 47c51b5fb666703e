/*
 * Raises the static OnScreenRotated event with the current orientation each time Unity reports a
 * change in this object's RectTransform dimensions. In the editor the orientation comes from the
 * screen size, and a square screen counts as Portrait.
 */
using System;
using UnityEngine;

public class ScreenOrientationChecker : MonoBehaviour
{

    public static event Action<ScreenOrientation> OnScreenRotated;

    void Awake()
    {
        Debug.Log("Awake");
    }

    private void OnRectTransformDimensionsChange()
    {
        var orientation = GetScreenOrientation();
        Debug.Log("Current orientation: " + orientation);
        if (OnScreenRotated != null)
        {
            OnScreenRotated(orientation);
        }
    }

    private ScreenOrientation GetScreenOrientation()
    {
        if (Application.isEditor)
        {
            return Screen.width <= Screen.height ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft;
        }
        return Screen.orientation;
    }
}
