/*
 * Turns mouse input on the editor board into field events. A press over a field raises
 * OnFieldMouseDown, and dragging onto a different field raises OnFieldDrag. A right-button press
 * raises OnRMBDown in the frame it happens. OnMouseDown and OnMouseDrag are Unity's mouse
 * callbacks for this object's collider. Hit testing projects each field's world rectangle through
 * the Strategy camera, which Start fetches once CameraManager has initialised.
 */
using System.Collections;
using System.Collections.Generic;
using AM;
using AM.CameraSystem;
using UnityEngine;
using UnityEngine.Events;

namespace M3_LevelEditor
{
    [System.Serializable]
    public class EditorFieldUnityEvent : UnityEvent<M3_EditorField> { }

    public class M3_EditorInput : MonoBehaviour
    {
        private Camera m_camera;
        public EditorFieldUnityEvent OnFieldMouseDown;
        public UnityEvent OnRMBDown;
        public EditorFieldUnityEvent OnFieldDrag;
        /// <summary>
        /// The field last reported, so that a drag fires only when the cursor enters a new field. A
        /// mouse-down over a field resets it.
        /// </summary>
        private M3_EditorField m_lastTouchedField;

        private IEnumerator Start()
        {
            yield return Singleton<CameraManager>.WaitUntilInitialized();
            if (CameraManager.Instance.GetCamera(AMCameraType.Strategy) != null)
            {
                m_camera = CameraManager.Instance.GetCamera(AMCameraType.Strategy).CameraObject;
            }
            if (m_camera == null)
            {
                Debug.LogError("EditorInput: UI Camera not found");
            }
        }

        public void OnMouseDown()
        {
            M3_EditorField field = GetFieldUnderPosition(Input.mousePosition);
            if (field != null)
            {
                m_lastTouchedField = field;
                OnFieldMouseDown.Invoke(field);
            }
        }

        public void OnMouseDrag()
        {
            M3_EditorField field = GetFieldUnderPosition(Input.mousePosition);
            if (field != null && field != m_lastTouchedField)
            {
                m_lastTouchedField = field;
                OnFieldDrag.Invoke(field);
            }
        }

        public void Update()
        {
            if (Input.GetMouseButtonDown(1))
            {
                OnRMBDown.Invoke();
            }
        }
        private M3_EditorField GetFieldUnderPosition(Vector3 pos)
        {
            return GetFieldUnderPosition(new Vector2(pos.x, pos.y));
        }

        /// <summary>
        /// Scans the board's fields in list order and returns the first one whose screen rectangle
        /// contains the point, or null. The rectangle is centred on WorldPosition: a field at (2,3)
        /// with size (1,1) spans (1.5,2.5) to (2.5,3.5). Its corners are converted to screen space,
        /// and the bounds are inclusive, so a point on a shared edge goes to the earlier field in
        /// the list.
        /// </summary>
        private M3_EditorField GetFieldUnderPosition(Vector2 pos)
        {
            // The M3_EditorBoard must be on the same GameObject as this component.
            M3_EditorBoard board = GetComponent<M3_EditorBoard>();
            List<M3_EditorField> fields = board.GetFieldList();
            foreach (M3_EditorField field in fields)
            {
                Vector2 pivot = new Vector2(0.5f, 0.5f);
                Rect allSquare = new Rect(field.WorldPosition - new Vector2(field.WorldSize.x * pivot.x, field.WorldSize.y * pivot.y), field.WorldSize);
                Vector2 allMin = m_camera.WorldToScreenPoint(allSquare.min);
                Vector2 allMax = m_camera.WorldToScreenPoint(allSquare.max);
                if (pos.x >= allMin.x && pos.x <= allMax.x && pos.y >= allMin.y && pos.y <= allMax.y)
                {
                    return field;
                }
            }

            return null;
        }
    }
}
