/*
 * Gives cloud objects a parallax effect under the world orthographic camera, as if they floated
 * m_objectsHeight above the map. Each cloud's local X/Y is shifted in proportion to its distance
 * from the screen centre. The camera is fetched after the camera manager has initialized, and
 * until then Update does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using AM.CameraSystem;

public class WorldCloud : MonoBehaviour
{
    [FormerlySerializedAs("m_height")]
    [SerializeField] private float m_objectsHeight = 200;
    [SerializeField] private float m_cameraFov = 30;
    private Camera m_mapCamera = null;

    [FormerlySerializedAs("m_children")]
    [SerializeField] private List<Transform> m_cloudObjects = new List<Transform>();
    private float CameraFovRadian => m_cameraFov * Mathf.PI / 180;

    private IEnumerator Start()
    {
        yield return CameraManager.WaitUntilInitialized();
        m_mapCamera = CameraManager.Instance.GetCamera(AMCameraType.World)?.CameraObject;
    }

    public void Update()
    {
        if (m_mapCamera == null)
        {
            return;
        }

        foreach (Transform cloud in m_cloudObjects)
        {
            // The offset is reset first so the screen distance is measured from the cloud's
            // unshifted position, not last frame's.
            cloud.localPosition = new Vector3(0, 0, cloud.localPosition.z);
            cloud.localPosition = CalculateCloudOffset(cloud);
        }
    }

    private Vector3 CalculateCloudOffset(Transform cloud)
    {
        Vector2 distance = DistanceFromScreenCenter(m_mapCamera, cloud);

        float a = m_mapCamera.orthographicSize;
        float b = 0;

        if (m_objectsHeight >= 0)
        {
            // b acts as a camera distance: orthographic half-height times cot(FOV/2). With size
            // 100 and FOV 30, b ≈ 100 × 3.73 ≈ 373.
            b = a * (1 / Mathf.Tan(CameraFovRadian / 2));
        }
        else
        {
            b = Screen.height / 2f;
        }

        // The factor is h/(b−h). With h 200 and b 373 it is about 1.15, so a cloud 10 units right
        // of centre shifts about 11.5 units.
        Vector2 offsetVector = distance * (m_objectsHeight / (b - m_objectsHeight));

        // Dividing by lossyScale and multiplying by localScale divides by the parent's scale,
        // turning world units into local ones.
        return new Vector3(offsetVector.x / cloud.lossyScale.x * cloud.localScale.x, offsetVector.y / cloud.lossyScale.y * cloud.localScale.y, cloud.localPosition.z);
    }

    private Vector2 DistanceFromScreenCenter(Camera camera, Transform cloud)
    {
        Vector2 distance = camera.WorldToViewportPoint(cloud.position) - new Vector3(0.5f, 0.5f);

        // Viewport fractions become world units: the view is 2·orthographicSize tall and that
        // times aspect wide.
        return new Vector2(distance.x * camera.orthographicSize * camera.aspect * 2, distance.y * camera.orthographicSize * 2);
    }
}
