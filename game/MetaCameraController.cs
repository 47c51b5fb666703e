/*
 * Drives an orthographic map camera that moves over a horizontal plane at a fixed height. Touch
 * pans and pinches from the gesture library move and zoom it directly, with rubber-band resistance
 * past the edges and eased tweens that settle it back inside. Scripted requests (scroll, shake,
 * lock), the async MoveTo, ZoomTo and Follow calls, and the per-frame follow step share the tween
 * fields and the follow target. While a move tween runs or a target is followed, touch input is
 * ignored. The destination and the camera position at level start are written to the MetaCamera
 * model, and OnObjectChanged restores them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AM.MetaSystem;
using DG.Tweening;
using MetaModel;
using Sirenix.OdinInspector;
using UniRx.Async;
using UnityEngine;

public class MetaCameraController : MetaView<MetaCamera>
{
	/// <summary>
	/// Set in OnEnable and cleared in OnDisable, so it is null while no controller is enabled.
	/// </summary>
	public static MetaCameraController Instance { get; private set; }

	public static bool HasInstance => Instance != null;

	public bool IsFollowing => m_followTarget != null;

	public bool IsRestrictingMovement => m_movementRestrictionRange.HasValue || m_movementRestrictionBounds.HasValue;

	[Header("Settings")]
	[SerializeField]
	private float m_springSoftness = 0.15f;

	[SerializeField]
	private float m_comeBackTime = 0.15f;

	[SerializeField]
	private float m_cameraMinSize = 150f;

	[SerializeField]
	private float m_cameraMaxSize = 400f;

	[SerializeField]
	private float m_cameraDefaultFlySpeed = 750f;

	[SerializeField]
	private float m_cameraDefaultMoveToSpeed = 2250f;

	[SerializeField]
	private float m_cameraDefaultZoomSpeed = 250f;

	[SerializeField]
	private float m_slideGestureSpeedModifier = 1f;

	[SerializeField]
	private float m_slideMaxSpeed = 750f;

	[SerializeField]
	private float m_slideTime = 2f;

	[SerializeField]
	private BoxCollider m_backgroundInput;

	[SerializeField]
	private BoxCollider m_movementBounds;

	private Camera m_orthoCamera;

	private DigitalRubyShared.PanGestureRecognizer m_panGestureRecognizer;

	private DigitalRubyShared.ScaleGestureRecognizer m_scaleGestureRecognizer;

	/// <summary>
	/// Horizontal plane through the camera's starting position, used to turn screen touches into
	/// world points.
	/// </summary>
	private Plane m_cameraMovementPlane;

	/// <summary>
	/// World point under the finger or pinch centre when a gesture began; CalculateCameraPosition
	/// keeps the camera placed relative to it.
	/// </summary>
	private Vector3 m_gestureStartWorldPos;

	private float m_pinchStartCameraSize;

	/// <summary>
	/// Pinch factor accumulated across updates since OnScaleStart; the camera size becomes the
	/// start size divided by it.
	/// </summary>
	private float m_scale = 1f;

	private bool m_lock;

	/// <summary>
	/// Latest destination from panning, pinching, MoveTo or ScrollScene; SaveCameraPosition stores
	/// it in the model.
	/// </summary>
	private Vector3 m_targetPosition;

	private Vector2? m_movementRestrictionRange;

	private Bounds? m_movementRestrictionBounds;

	/// <summary>
	/// Holds either the tween that eases back inside bounds or the free slide after a fling;
	/// starting a pan kills it.
	/// </summary>
	private Tween m_slideBackTween;

	private Tween m_moveTween;

	private Tween m_zoomTween;

	/// <summary>
	/// Move and size tweens from ScrollScene and the random shake, all killed together by the next
	/// ScrollScene.
	/// </summary>
	private List<Tweener> m_cameraScrollTweens = new List<Tweener>();

	private MetaNPC m_followTarget;

	private Transform m_followTransform;

	/// <summary>
	/// Zoom percent between min and max size used by Update while following; 0 or -1 leave the zoom
	/// unchanged.
	/// </summary>
	private float m_followZoomPercent;

	/// <summary>
	/// Bounds from RestrictMovement take priority over the collider's bounds; null when neither
	/// exists, which switches off all clamping.
	/// </summary>
	private Bounds? MovementBounds
	{
		get
		{
			if (!m_movementRestrictionBounds.HasValue)
			{
				if (!(m_movementBounds != null))
				{
					return null;
				}
				return m_movementBounds.bounds;
			}
			return m_movementRestrictionBounds.Value;
		}
	}

	/// <summary>
	/// Allows one enabled controller at a time; enabling a second while the first is enabled
	/// throws.
	/// </summary>
	private void OnEnable()
	{
		if (Instance == null)
		{
			Instance = this;
			return;
		}
		throw new InvalidOperationException("Duplicate instance of MetaCameraController!");
	}

	private void OnDisable()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Event subscriptions here are undone in OnDestroy. The gesture callbacks route each state
	/// change to the matching Start, Update or End handler.
	/// </summary>
	private void Start()
	{
		if (AM.Singleton<EventsManager>.Initialized)
		{
			AM.Singleton<EventsManager>.Instance.CameraSetLockRequest += SetLock;
			AM.Singleton<EventsManager>.Instance.ScrollSceneRequest += ScrollScene;
			AM.Singleton<EventsManager>.Instance.ShakeSceneRequest += ShakeScene;
		}
		MetaMatch3Level.LevelBegin += SaveCameraPositionForLevel;
		if (m_backgroundInput != null)
		{
			m_panGestureRecognizer = new DigitalRubyShared.PanGestureRecognizer();
			m_panGestureRecognizer.PlatformSpecificView = m_backgroundInput;
			m_panGestureRecognizer.StateUpdated += delegate (DigitalRubyShared.GestureRecognizer g)
			{
				if (g.State == DigitalRubyShared.GestureRecognizerState.Began)
				{
					OnPanStart(g);
				}
				else if (g.State == DigitalRubyShared.GestureRecognizerState.Executing)
				{
					OnPanUpdate(g);
				}
				else if (g.State == DigitalRubyShared.GestureRecognizerState.Ended)
				{
					OnPanEnd(g);
				}
			};
			DigitalRubyShared.FingersScript.Instance.AddGesture(m_panGestureRecognizer);
			m_scaleGestureRecognizer = new DigitalRubyShared.ScaleGestureRecognizer();
			m_scaleGestureRecognizer.PlatformSpecificView = m_backgroundInput;
			// Exactly two touches, so a one-finger drag goes only to the pan recognizer.
			m_scaleGestureRecognizer.MinimumNumberOfTouchesToTrack = 2;
			m_scaleGestureRecognizer.MaximumNumberOfTouchesToTrack = 2;
			m_scaleGestureRecognizer.StateUpdated += delegate (DigitalRubyShared.GestureRecognizer g)
			{
				if (g.State == DigitalRubyShared.GestureRecognizerState.Began)
				{
					OnScaleStart(g);
				}
				else if (g.State == DigitalRubyShared.GestureRecognizerState.Executing)
				{
					OnScaleUpdate(g);
				}
				else if (g.State == DigitalRubyShared.GestureRecognizerState.Ended)
				{
					OnScaleEnd(g);
				}
			};
			DigitalRubyShared.FingersScript.Instance.AddGesture(m_scaleGestureRecognizer);
		}
		m_orthoCamera = GetComponent<Camera>();
		m_cameraMovementPlane = new Plane(new Vector3(0f, 1f, 0f), base.transform.position);
	}

	private void SetLock(bool isLocked)
	{
		m_lock = isLocked;
	}

	/// <summary>
	/// Flies the camera so the target is centred and its x scale fills the view width. It first
	/// kills every tween that could also write the position or size.
	/// </summary>
	private void ScrollScene(Transform target, float animationSpeed, Ease accelerationCurve)
	{
		m_cameraScrollTweens.ForEach(delegate (Tweener t)
		{
			if (t.IsActive())
			{
				t.Kill();
			}
		});
		m_cameraScrollTweens.Clear();
		m_moveTween?.Kill();
		m_moveTween = null;
		m_zoomTween?.Kill();
		m_zoomTween = null;
		m_slideBackTween?.Kill();
		m_slideBackTween = null;
		// A speed of zero selects the default fly speed, so the divisions below are never by zero.
		animationSpeed = ((animationSpeed == 0f) ? m_cameraDefaultFlySpeed : animationSpeed);
		m_targetPosition = new Vector3(target.position.x, base.transform.position.y, target.position.z);
		float aspect = (float)Screen.width / (float)Screen.height;
		// Orthographic size is half the view height, and view width is 2 × size × aspect, so this
		// size makes the view width equal the target's x scale. Example: scale 1000 at 16:9 gives
		// 0.5 × 1000 / 1.778 ≈ 281.25.
		float targetSize = 0.5f * target.lossyScale.x / aspect;
		float moveDuration = Vector3.Distance(base.transform.position, m_targetPosition) / animationSpeed;
		float zoomDuration = Mathf.Abs(m_orthoCamera.orthographicSize - targetSize) / animationSpeed;
		// Move and zoom share the longer of the two durations so they end together. Example: 750
		// units at speed 750 takes 1 s, and zooming 400 → 281.25 takes 0.16 s, so both run for 1
		// s.
		float duration = Mathf.Max(moveDuration, zoomDuration);
		m_cameraScrollTweens.Add(base.transform.DOMove(m_targetPosition, duration).SetEase(accelerationCurve));
		m_cameraScrollTweens.Add(m_orthoCamera.DOOrthoSize(targetSize, duration).SetEase(accelerationCurve));
		SaveCameraPosition();
	}

	/// <summary>
	/// Index 0 plays a fixed sequence of relative moves with growing amplitude and shrinking step
	/// times. Any other index runs a 4.1 s random shake that the next ScrollScene can kill.
	/// </summary>
	private void ShakeScene(int shakeIndex)
	{
		float shakeDuration = 4.1f;
		Sequence sequence = DOTween.Sequence();
		if (shakeIndex == 0)
		{
			// Blendable relative moves add to whatever else is moving the transform instead of
			// overriding it.
			sequence.Append(base.transform.DOBlendableLocalMoveBy(new Vector3(1f, 0f, 1f), 0.5f));
			sequence.Append(base.transform.DOBlendableLocalMoveBy(new Vector3(-1f, 0f, -1f), 0.45f));
			sequence.Append(base.transform.DOBlendableLocalMoveBy(new Vector3(2f, 0f, -2f), 0.4f));
			sequence.Append(base.transform.DOBlendableLocalMoveBy(new Vector3(-2f, 0f, -2f), 0.35f));
			sequence.Append(base.transform.DOBlendableLocalMoveBy(new Vector3(3f, 0f, 3f), 0.35f));
			sequence.Append(base.transform.DOBlendableLocalMoveBy(new Vector3(-3f, 0f, 3f), 0.3f));
			sequence.Append(base.transform.DOBlendableLocalMoveBy(new Vector3(4f, 0f, -4f), 0.25f));
			sequence.Append(base.transform.DOBlendableLocalMoveBy(new Vector3(-4f, 0f, -4f), 0.2f));
			sequence.Append(base.transform.DOBlendableLocalMoveBy(new Vector3(5f, 0f, 5f), 0.15f));
			sequence.Append(base.transform.DOBlendableLocalMoveBy(new Vector3(-5f, 0f, 5f), 0.15f));
			sequence.Append(base.transform.DOBlendableLocalMoveBy(new Vector3(5f, 0f, -5f), 0.15f));
			sequence.Append(base.transform.DOBlendableLocalMoveBy(new Vector3(-5f, 0f, -5f), 0.1f));
			sequence.Append(base.transform.DOBlendableLocalMoveBy(new Vector3(5f, 0f, 5f), 0.1f));
			sequence.Append(base.transform.DOBlendableLocalMoveBy(new Vector3(-5f, 0f, 5f), 0.1f));
			sequence.Append(base.transform.DOBlendableLocalMoveBy(new Vector3(5f, 0f, -5f), 0.1f));
			sequence.Append(base.transform.DOBlendableLocalMoveBy(new Vector3(-5f, 0f, -5f), 0.1f));
			sequence.Append(base.transform.DOBlendableLocalMoveBy(new Vector3(5f, 0f, 5f), 0.1f));
			sequence.Append(base.transform.DOBlendableLocalMoveBy(new Vector3(-5f, 0f, 5f), 0.1f));
			sequence.Append(base.transform.DOBlendableLocalMoveBy(new Vector3(0f, 0f, 0f), 0.15f));
			sequence.Play();
		}
		else
		{
			m_cameraScrollTweens.Add(base.transform.DOShakePosition(shakeDuration, 5f, 10, 90f));
		}
	}

	/// <summary>
	/// Clears the level-start position first, so OnObjectChanged will restore this destination
	/// instead.
	/// </summary>
	private void SaveCameraPosition()
	{
		MetaCamera @object = GetObject();
		@object.SetLevelStartedCameraWorldPosition(null);
		@object.SetCameraWorldPosition(m_targetPosition);
	}

	/// <summary>
	/// Records where the camera was when a level began; OnObjectChanged prefers this over the saved
	/// destination.
	/// </summary>
	private void SaveCameraPositionForLevel(MetaMatch3Level level)
	{
		MetaCamera @object = GetObject();
		@object.SetLevelStartedCameraWorldPosition(base.transform.position);
	}

	private void OnDestroy()
	{
		if (AM.Singleton<EventsManager>.Initialized)
		{
			AM.Singleton<EventsManager>.Instance.CameraSetLockRequest -= SetLock;
			AM.Singleton<EventsManager>.Instance.ScrollSceneRequest -= ScrollScene;
			AM.Singleton<EventsManager>.Instance.ShakeSceneRequest -= ShakeScene;
		}
		MetaMatch3Level.LevelBegin -= SaveCameraPositionForLevel;
		// Recognizers are removed only if the gesture singleton still exists, since it may be
		// destroyed first during teardown.
		if (DigitalRubyShared.FingersScript.HasInstance)
		{
			if (m_panGestureRecognizer != null)
			{
				DigitalRubyShared.FingersScript.Instance.RemoveGesture(m_panGestureRecognizer);
			}
			if (m_scaleGestureRecognizer != null)
			{
				DigitalRubyShared.FingersScript.Instance.RemoveGesture(m_scaleGestureRecognizer);
			}
		}
	}

	/// <summary>
	/// While following, steps the camera toward the target in x/z at the fly speed per second,
	/// keeping its height. The same per-frame step is used for the size change. Example: 750 at 60
	/// fps allows 12.5 units of movement and 12.5 units of size per frame.
	/// </summary>
	private void Update()
	{
		if (m_followTarget != null && m_followTransform != null)
		{
			Vector3 position = m_followTransform.position;
			Vector3 cameraPosition = base.transform.position;
			position = new Vector3(position.x, cameraPosition.y, position.z);
			float maxDistanceDelta = Time.deltaTime * m_cameraDefaultFlySpeed;
			base.transform.position = Vector3.MoveTowards(cameraPosition, position, maxDistanceDelta);
			float orthographicSize = m_orthoCamera.orthographicSize;
			float followSize = Mathf.Lerp(m_cameraMinSize, m_cameraMaxSize, m_followZoomPercent);
			// A zoom percent of 0 or less leaves the current zoom untouched, so Follow with 0 or
			// -1 only moves the camera.
			if (m_followZoomPercent > 0f && !Mathf.Approximately(orthographicSize, followSize))
			{
				m_orthoCamera.orthographicSize = Mathf.MoveTowards(orthographicSize, followSize, maxDistanceDelta);
			}
		}
	}

	protected override void OnObjectChanged()
	{
		base.OnObjectChanged();
		// The level-start position wins; the saved destination is used only when none was
		// recorded.
		Vector3? levelStartedCameraWorldPosition = GetObject()?.GetLevelStartedCameraWorldPosition();
		if (levelStartedCameraWorldPosition.HasValue)
		{
			base.transform.position = levelStartedCameraWorldPosition.Value;
		}
		else
		{
			Vector3? savedCameraWorldPosition = GetObject()?.GetSavedCameraWorldPosition();
			if (savedCameraWorldPosition.HasValue)
			{
				base.transform.position = savedCameraWorldPosition.Value;
			}
		}
	}

	/// <summary>
	/// Ignored while locked, following or running a MoveTo tween. Otherwise it cancels any slide
	/// and records the world point under the finger.
	/// </summary>
	private void OnPanStart(DigitalRubyShared.GestureRecognizer gesture)
	{
		if (!m_lock && !(m_followTarget != null) && m_moveTween == null)
		{
			if (m_slideBackTween != null)
			{
				m_slideBackTween.Kill();
				m_slideBackTween = null;
			}
			Ray ray = m_orthoCamera.ScreenPointToRay(new Vector2(gesture.FocusX, gesture.FocusY));
			m_cameraMovementPlane.Raycast(ray, out var enter);
			m_gestureStartWorldPos = ray.GetPoint(enter);
		}
	}

	private void OnPanUpdate(DigitalRubyShared.GestureRecognizer gesture)
	{
		if (!m_lock && !(m_followTarget != null) && m_moveTween == null)
		{
			base.transform.position = LimitCameraPosWithBounds(CalculateCameraPosition(new Vector2(gesture.FocusX, gesture.FocusY)));
			m_targetPosition = base.transform.position;
		}
	}

	/// <summary>
	/// If the camera ended outside bounds, SlideBack eases it in and the fling is dropped;
	/// otherwise a moving release starts a free slide.
	/// </summary>
	private void OnPanEnd(DigitalRubyShared.GestureRecognizer gesture)
	{
		if (!m_lock && !(m_followTarget != null) && m_moveTween == null && !SlideBack() && gesture.Speed > 0f)
		{
			Vector2 screenDir = new Vector2(gesture.VelocityX, gesture.VelocityY).normalized;
			SlideFree(screenDir, gesture.Speed);
		}
	}

	private void OnScaleStart(DigitalRubyShared.GestureRecognizer gesture)
	{
		// Unlike panning, a pinch is not blocked by the lock flag.
		if (!(m_followTarget != null) && m_moveTween == null)
		{
			m_pinchStartCameraSize = m_orthoCamera.orthographicSize;
			m_scale = 1f;
			Ray ray = m_orthoCamera.ScreenPointToRay(new Vector2(gesture.FocusX, gesture.FocusY));
			m_cameraMovementPlane.Raycast(ray, out var enter);
			m_gestureStartWorldPos = ray.GetPoint(enter);
		}
	}

	private void OnScaleUpdate(DigitalRubyShared.GestureRecognizer gesture)
	{
		if (m_followTarget == null)
		{
			m_scale *= (gesture as DigitalRubyShared.ScaleGestureRecognizer).ScaleMultiplier;
			// Keeps the factor positive so the division below cannot produce infinity.
			if (m_scale < float.Epsilon)
			{
				m_scale = 3e-45f;
			}
			// Size is the pinch start size over the accumulated factor, then rubber-banded.
			// Example: start 300 and factor 0.5 give 600, which LimitCameraSizeWithBounds softens
			// to about 420.
			m_orthoCamera.orthographicSize = LimitCameraSizeWithBounds(m_pinchStartCameraSize / m_scale);
			base.transform.position = LimitCameraPosWithBounds(CalculateCameraPosition(new Vector2(gesture.FocusX, gesture.FocusY)));
			m_targetPosition = base.transform.position;
		}
	}

	private void OnScaleEnd(DigitalRubyShared.GestureRecognizer gesture)
	{
		if (m_followTarget == null)
		{
			// When SlideBack starts a position tween, ZoomBack is told not to move the camera, so
			// the two do not both write the position.
			bool canSlide = SlideBack();
			ZoomBack(!canSlide, new Vector2(gesture.FocusX, gesture.FocusY));
		}
	}

	/// <summary>
	/// Places the camera so the world point grabbed at gesture start sits at the focus point's
	/// fraction of the current view. Example: focus at screen centre gives fraction 0.5 and no
	/// offset; focus at the left edge puts the camera half a view width to +x of that point.
	/// </summary>
	private Vector3 CalculateCameraPosition(Vector2 screenZoomingCenterPos)
	{
		float focusX = screenZoomingCenterPos.x / (float)Screen.width;
		float focusY = screenZoomingCenterPos.y / (float)Screen.height;
		float viewHeight = m_orthoCamera.orthographicSize * 2f;
		float viewWidth = viewHeight * m_orthoCamera.aspect;
		return new Vector3(m_gestureStartWorldPos.x + viewWidth * (1f - 2f * focusX) * 0.5f, m_gestureStartWorldPos.y, m_gestureStartWorldPos.z + viewHeight * (1f - 2f * focusY) * 0.5f);
	}

	/// <summary>
	/// Inside bounds the position is unchanged. Outside, it is pulled to the nearest bounds point
	/// plus a damped overshoot, with the smaller horizontal bounds size as the damping scale.
	/// </summary>
	private Vector3 LimitCameraPosWithBounds(Vector3 position)
	{
		if (!MovementBounds.HasValue)
		{
			return position;
		}
		Bounds bounds = MovementBounds.Value;
		if (bounds.Contains(position))
		{
			return position;
		}
		Vector3 closestPoint = bounds.ClosestPoint(position);
		Vector3 overshoot = position - closestPoint;
		position = closestPoint + overshoot.normalized * RubberBandResponse(overshoot.magnitude, Math.Min(bounds.size.x, bounds.size.z), m_springSoftness);
		return position;
	}

	/// <summary>
	/// Same rubber band for zoom, using the min–max span of 250 as the scale. Example: 500
	/// overshoots by 100, so the result is 400 + 14.15 = 414.15.
	/// </summary>
	private float LimitCameraSizeWithBounds(float cameraSize)
	{
		if (cameraSize > m_cameraMaxSize)
		{
			return m_cameraMaxSize + RubberBandResponse(cameraSize - m_cameraMaxSize, m_cameraMaxSize - m_cameraMinSize, m_springSoftness);
		}
		if (cameraSize < m_cameraMinSize)
		{
			return m_cameraMinSize - RubberBandResponse(m_cameraMinSize - cameraSize, m_cameraMaxSize - m_cameraMinSize, m_springSoftness);
		}
		return cameraSize;
	}

	/// <summary>
	/// Returns true only if the camera was outside bounds and a correction was started or applied
	/// at once; with no bounds it does nothing.
	/// </summary>
	private bool SlideBack(bool instant = false)
	{
		if (!MovementBounds.HasValue)
		{
			return false;
		}
		Bounds bounds = MovementBounds.Value;
		Vector3 position = base.transform.position;
		if (bounds.Contains(position))
		{
			return false;
		}
		Vector3 endValue = bounds.ClosestPoint(base.transform.position);
		if (!instant)
		{
			m_slideBackTween = base.transform.DOMove(endValue, m_comeBackTime).SetEase(Ease.OutExpo);
		}
		else
		{
			base.transform.position = endValue;
		}
		return true;
	}

	/// <summary>
	/// Slides opposite to the swipe direction, mapped to x/z. The distance is the speed capped at
	/// the max slide speed and scaled by the modifier, and the end point is clipped to bounds with
	/// no rubber band. Example: speed 1200 and direction (1,0) give a destination 750 units toward
	/// -x.
	/// </summary>
	private void SlideFree(Vector2 screenDir, float speed)
	{
		if (!(m_followTarget != null))
		{
			speed = Mathf.Clamp(speed, 0f, m_slideMaxSpeed);
			Vector3 position = base.transform.position;
			Vector3 destination = new Vector3(position.x - screenDir.x * speed * m_slideGestureSpeedModifier, position.y, position.z - screenDir.y * speed * m_slideGestureSpeedModifier);
			if (MovementBounds.HasValue)
			{
				Bounds bounds = MovementBounds.Value;
				if (!bounds.Contains(destination))
				{
					destination = bounds.ClosestPoint(destination);
				}
			}
			// Stored as the slide-back tween so the next pan start cancels the fling.
			m_slideBackTween = base.transform.DOMove(destination, m_slideTime).SetEase(Ease.OutExpo);
		}
	}

	/// <summary>
	/// Runs only if the size left the min–max range. It tweens back, and if allowed re-places the
	/// camera on each step so the pinch focus stays put.
	/// </summary>
	private void ZoomBack(bool canSlide, Vector2 screenZoomingCenterPos)
	{
		float orthographicSize = m_orthoCamera.orthographicSize;
		float clampedSize = Mathf.Clamp(m_orthoCamera.orthographicSize, m_cameraMinSize, m_cameraMaxSize);
		if (orthographicSize != clampedSize)
		{
			DOTween.To(() => m_orthoCamera.orthographicSize, delegate (float x)
			{
				m_orthoCamera.orthographicSize = x;
				if (canSlide)
				{
					base.transform.position = LimitCameraPosWithBounds(CalculateCameraPosition(screenZoomingCenterPos));
				}
			}, clampedSize, m_comeBackTime).SetEase(Ease.OutExpo);
		}
	}

	/// <summary>
	/// Soft limit: about x·c for small overshoots, never reaching d however large x is. Example: x
	/// 100, d 250, c 0.15 give (1 − 1/1.06) × 250 ≈ 14.15.
	/// </summary>
	private float RubberBandResponse(float x, float d, float c = 0.55f)
	{
		return (1f - 1f / (x * c / d + 1f)) * d;
	}

	public async UniTask<bool> MoveTo(Vector3 position, float speed = 1f, bool animate = true, Ease ease = Ease.Linear)
	{
		// Speed is a 0–1 fraction of the default move speed, so values above 1 act as 1 and values
		// at or below 0 throw.
		speed = Mathf.Clamp01(speed);
		if (Mathf.Approximately(speed, 0f))
		{
			throw new ArgumentException("Speed needs to be higher than 0!");
		}
		m_targetPosition = new Vector3(position.x, base.transform.position.y, position.z);
		m_moveTween?.Kill();
		m_moveTween = null;
		m_slideBackTween?.Kill();
		// Any follow ends here, and since the pan handlers check for a move tween, touch panning
		// stays blocked until this move ends.
		m_followTarget = null;
		if (!animate)
		{
			base.transform.position = m_targetPosition;
			// A jump outside the bounds is corrected at once instead of by a tween.
			SlideBack(instant: true);
		}
		else
		{
			float moveSpeed = speed * m_cameraDefaultMoveToSpeed;
			float duration = Vector3.Distance(base.transform.position, position) / moveSpeed;
			m_moveTween = base.transform.DOMove(m_targetPosition, duration).SetEase(ease).OnComplete(delegate
			{
				m_moveTween = null;
			});
			// Resumes when the tween completes or another MoveTo or Follow kills it and clears the
			// field.
			await UniTask.WaitUntil(() => m_moveTween == null || m_moveTween.IsComplete());
		}
		return true;
	}

	public async UniTask<bool> MoveTo(Vector3 position, MetaCameraProfile.CameraMoveProfile profile)
	{
		// The profile's 2D offset shifts x and z; the y offset axis maps to world z.
		position = new Vector3(position.x + profile.Offset.x, position.y, position.z + profile.Offset.y);
		await MoveTo(position, profile.Speed, profile.Animate, profile.Ease);
		return true;
	}

	/// <summary>
	/// Percent 0 is the minimum size (closest zoom) and 1 the maximum. The duration is the size
	/// change over the scaled zoom speed, for example 150 → 400 at speed 1 takes 1 s.
	/// </summary>
	public async UniTask<bool> ZoomTo(float percent, float speed = 1f, bool animate = true, Ease ease = Ease.Linear)
	{
		speed = Mathf.Clamp01(speed);
		if (Mathf.Approximately(speed, 0f))
		{
			throw new ArgumentException("Speed needs to be higher than 0!");
		}
		percent = Mathf.Clamp01(percent);
		m_zoomTween?.Kill();
		m_zoomTween = null;
		m_slideBackTween?.Kill();
		m_followTarget = null;
		float targetSize = Mathf.Lerp(m_cameraMinSize, m_cameraMaxSize, percent);
		if (!animate)
		{
			m_orthoCamera.orthographicSize = targetSize;
		}
		else
		{
			float zoomSpeed = speed * m_cameraDefaultZoomSpeed;
			float duration = Mathf.Abs(m_orthoCamera.orthographicSize - targetSize) / zoomSpeed;
			m_zoomTween = m_orthoCamera.DOOrthoSize(targetSize, duration).SetEase(ease).OnComplete(delegate
			{
				m_zoomTween = null;
			});
			await UniTask.WaitUntil(() => m_zoomTween == null || m_zoomTween.IsComplete());
		}
		return true;
	}

	public async UniTask<bool> ZoomTo(MetaCameraProfile.CameraZoomProfile profile)
	{
		await ZoomTo(profile.Percent, profile.Speed, profile.Animate, profile.Ease);
		return true;
	}

	/// <summary>
	/// Starts following an NPC's map controller. With instantJump the camera snaps; otherwise this
	/// waits until the camera is within 2 units in x/z, or until the follow target changes or its
	/// transform is gone. Returns false if no active controller shows that NPC.
	/// </summary>
	public async UniTask<bool> Follow(MetaNPC npc, float zoomPercent = 0f, bool instantJump = false)
	{
		if (npc == null)
		{
			throw new ArgumentNullException("npc");
		}
		// A percent of -1 is kept as is, which makes Update leave the zoom alone.
		if (!Mathf.Approximately(zoomPercent, -1f))
		{
			zoomPercent = Mathf.Clamp01(zoomPercent);
		}
		NpcOnMapController npcOnMapController = NpcOnMapController.ActiveControllers.FirstOrDefault((NpcOnMapController c) => c.NPC == npc);
		if (npcOnMapController == null)
		{
			Debug.LogError("Unable to find NPC " + npc.name + " on metamap!");
			return false;
		}
		m_moveTween?.Kill();
		m_moveTween = null;
		m_zoomTween?.Kill();
		m_zoomTween = null;
		m_slideBackTween?.Kill();
		m_slideBackTween = null;
		m_followTarget = npc;
		m_followTransform = npcOnMapController.transform;
		m_followZoomPercent = zoomPercent;
		if (instantJump)
		{
			Transform obj = base.transform;
			obj.position = new Vector3(m_followTransform.position.x, obj.position.y, m_followTransform.position.z);
			// Mathf.Lerp clamps its factor, so a percent of -1 here gives the minimum size.
			m_orthoCamera.orthographicSize = Mathf.Lerp(m_cameraMinSize, m_cameraMaxSize, zoomPercent);
		}
		else
		{
			await UniTask.WaitUntil(delegate
			{
				if (!(m_followTarget != npc) && !(m_followTransform == null))
				{
					return Vector2.Distance(new Vector2(base.transform.position.x, base.transform.position.z), new Vector2(m_followTransform.position.x, m_followTransform.position.z)) < 2f;
				}
				return true;
			});
		}
		return true;
	}

	public bool StopFollowing()
	{
		if (m_followTarget != null)
		{
			m_followTarget = null;
			m_followTransform = null;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only x/z matter: the box is re-centred at camera height with a huge vertical extent, so
	/// Contains and ClosestPoint never act on y.
	/// </summary>
	public void RestrictMovement(Bounds bounds)
	{
		bounds.center = new Vector3(bounds.center.x, base.transform.position.y, bounds.center.z);
		bounds.extents = new Vector3(bounds.extents.x, 1.7014117e+38f, bounds.extents.z);
		m_movementRestrictionBounds = bounds;
	}

	/// <summary>
	/// Clearing the restriction falls back to the collider bounds, if one is assigned.
	/// </summary>
	public bool StopRestrictingMovement()
	{
		if (m_movementRestrictionRange.HasValue || m_movementRestrictionBounds.HasValue)
		{
			m_movementRestrictionRange = null;
			m_movementRestrictionBounds = null;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Inspector buttons that call the public API with fire-and-forget tasks.
	/// </summary>
	[Button]
	private void FollowTest(MetaNPC npc)
	{
		Follow(npc).Forget();
	}

	[Button]
	private void FollowStopTest()
	{
		StopFollowing();
	}

	[Button]
	private void MoveToTest(Vector3 pos)
	{
		MoveTo(pos).Forget();
	}

	[Button]
	private void ZoomToTest(float percent)
	{
		ZoomTo(percent).Forget();
	}

	[Button]
	private void RestrictTest(Collider col)
	{
		Bounds bounds = col.bounds;
		bounds.center = new Vector3(bounds.center.x, base.transform.position.y, bounds.center.z);
		// RestrictMovement replaces this vertical extent with its own.
		bounds.extents = new Vector3(bounds.extents.x, 1000000f, bounds.extents.z);
		RestrictMovement(bounds);
	}
}
