/*
 * Shows an animated marker just above the finger while a tap-and-hold gesture is in progress, and
 * locks the camera for that time. Start waits for the scene input manager, subscribes to its
 * gesture events, and then caches the canvas and UI camera used to place the marker. Begin shows
 * and places the marker and requests a camera lock. End and failure hide it and release the lock.
 * Reset only hides it.
 */
using System.Collections;
using AM.CameraSystem;
using AM.WindowSystem;
using DigitalRubyShared;
using UnityEngine;
using UnityEngine.Events;

public class LongTapIndicator : MonoBehaviour
{
	[SerializeField] private Animator m_indicatorAnimator;

	[SerializeField] private float m_yOffset = 30;

	private Canvas             m_canvas;
	private RectTransform      m_canvasRectTransform;
	private Camera             m_uiCamera;

	/// <summary>
	/// Runs as a coroutine so subscribing can wait until the scene input manager exists; the marker
	/// is hidden before that wait so it never shows early.
	/// </summary>
	private IEnumerator Start()
	{
		m_indicatorAnimator.gameObject.SetActive(false);

		yield return AM.SceneSingleton<MetaSceneInputManager>.WaitUntilInitialized();

		AM.SceneSingleton<MetaSceneInputManager>.Instance.TapAndHoldBegin.AddListener(OnTapAndHoldBegin);
		AM.SceneSingleton<MetaSceneInputManager>.Instance.TapAndHoldEnd.AddListener(OnTapAndHoldEnd);
		// A failed hold is handled like a finished one, so the marker is hidden and the camera
		// lock released in both cases.
		AM.SceneSingleton<MetaSceneInputManager>.Instance.TapAndHoldFailed.AddListener(OnTapAndHoldEnd);
		AM.SceneSingleton<MetaSceneInputManager>.Instance.TapAndHoldReset.AddListener(OnTapAndHoldReset);

		m_canvas              = GetComponentInParent<Canvas>();
		m_canvasRectTransform = m_canvas.GetComponent<RectTransform>();
		m_uiCamera            = AM.Singleton<CameraManager>.Instance.GetCamera(AMCameraType.UICamera).CameraObject;
	}

	private void OnTapAndHoldReset(GestureRecognizer arg0, MetaSceneInputCollider arg1)
	{
		m_indicatorAnimator.gameObject.SetActive(false);
	}

	private void OnTapAndHoldEnd(GestureRecognizer arg0, MetaSceneInputCollider arg1)
	{
		m_indicatorAnimator.gameObject.SetActive(false);
		AM.Singleton<EventsManager>.Instance.FireCameraSetLockRequest(false);
	}

	private void OnTapAndHoldBegin(GestureRecognizer arg0, MetaSceneInputCollider arg1)
	{
		m_indicatorAnimator.gameObject.SetActive(true);
		// State hash 0 restarts the current state on layer 0 from time 0, so every new hold
		// replays the animation from its start.
		m_indicatorAnimator.PlayInFixedTime(0, 0, 0);
		
		// Uses the first tracked touch and shifts it up by m_yOffset screen pixels: with the
		// default 30, a touch at (500, 200) becomes (500, 230), which keeps the marker visible
		// above the finger.
		var screenPoint = new Vector2(arg0.CurrentTrackedTouches[0].X, arg0.CurrentTrackedTouches[0].Y + m_yOffset);
		// Converts the screen point into the canvas rectangle's local space through the UI camera,
		// then assigns it as the marker's local position.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(m_canvasRectTransform, screenPoint, m_uiCamera, out var point);
		m_indicatorAnimator.transform.localPosition = point;

		AM.Singleton<EventsManager>.Instance.FireCameraSetLockRequest(true);
	}
}
