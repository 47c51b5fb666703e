/*
 * Turns touch gestures into match-3 board input. A single-touch swipe recognizer swaps the orb
 * under the swipe's start point in the swipe's direction. A tap recognizer drives a
 * select-then-swap flow and shows a highlight marker on the selected field. Both recognizers are
 * created in Start, but only once the camera manager is ready and the meta UI camera exists,
 * because hit-testing projects each field's world rectangle through that camera. The selected
 * field is shared by both paths, and a completed swipe clears it. While tutorial tap mode is on,
 * swipes are ignored and only a tap on the stored board position gets through, which also ends the
 * mode.
 */
using System.Collections;
using UnityEngine;
using DigitalRubyShared;
using AM;
using AM.CameraSystem;
using M3_Utils;

#pragma warning disable 0649
public class M3_Input : MonoBehaviour
{
    public static M3_Input Instance { get; private set; }

    private SwipeGestureRecognizer m_swipe;
    private bool m_swipesActive = true;

    private Camera m_camera;

    [Header("Tap gesture")]
    [SerializeField] private GameObject m_tapFieldSelectedPrefab;
    [SerializeField] private Transform m_tapFieldSelectedParent;
    private GameObject m_tapFieldSelected;

    private TapGestureRecognizer tapGesture;
    private M3_Field m_field;
    private bool m_tutorialTapMode = false;
    private Vector2Int m_tutorialFieldPos;

    public bool TutorialTapMode => m_tutorialTapMode;

    private void Awake()
    {
        // A second instance logs an error and destroys its own GameObject at once, leaving the
        // existing instance registered.
        if (Instance != null && Instance != this)
        {
            Debug.LogError("More than 1 instance of M3 Input");
            DestroyImmediate(gameObject);
            return;
        }
        Instance = this;
    }

    private void OnDestroy()
    {
        // Gestures are unregistered only while a FingersScript instance still exists.
        if (FingersScript.HasInstance)
        {
            FingersScript.Instance.RemoveGesture(tapGesture);
            FingersScript.Instance.RemoveGesture(m_swipe);
        }
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private IEnumerator Start()
    {
        yield return CameraManager.WaitUntilInitialized();

        if (CameraManager.Instance.GetCamera(AMCameraType.MetaUICamera) != null)
            m_camera = CameraManager.Instance.GetCamera(AMCameraType.MetaUICamera).CameraObject;
        // Without the camera, Start stops here and neither recognizer is ever created or
        // registered.
        if( m_camera == null)
        {
            Debug.LogError("M3_Swipes: UI Camera not found");
            yield break;
        }

        // This toggles the whole FingersScript component, so it turns off every gesture it hosts,
        // not just the two made here.
        SetInputActive(true);

        m_swipe = new SwipeGestureRecognizer();
        m_swipe.StateUpdated += Swipe_Updated;
        m_swipe.DirectionThreshold = 1.75f;
        m_swipe.MinimumDistanceUnits = 0.1f;
        m_swipe.EndMode = SwipeGestureRecognizerEndMode.EndImmediately;
        m_swipe.MinimumSpeedUnits = 0f;
        // Exactly one touch is tracked, so swipes made with two or more fingers are not
        // recognized.
        m_swipe.MinimumNumberOfTouchesToTrack = m_swipe.MaximumNumberOfTouchesToTrack = 1;
        FingersScript.Instance.AddGesture(m_swipe);

        tapGesture = new TapGestureRecognizer();
        tapGesture.StateUpdated += TapGesture_StateUpdated;
        FingersScript.Instance.AddGesture(tapGesture);
    }

    public void SetInputActive(bool active)
    {
        FingersScript.Instance.enabled = active;
    }

    public void SetSwipesActive(bool active)
    {
        m_swipesActive = active;
    }

    private void Swipe_Updated(GestureRecognizer gesture)
    {
        // Tutorial tap mode blocks swipes entirely, so only the tap path can complete the step.
        if (!m_swipesActive || m_tutorialTapMode)
            return;

        var swipe = gesture as SwipeGestureRecognizer;
        // Only Possible, Failed and Ended are handled; every other state returns without effect.
        if (swipe.State != GestureRecognizerState.Ended && swipe.State != GestureRecognizerState.Possible && swipe.State != GestureRecognizerState.Failed)
            return;

        // The start focus is used, so the orb moved is the one where the finger went down, not
        // where it lifted.
        M3_Field field = GetFieldUnderPosition( new Vector2(swipe.StartFocusX, swipe.StartFocusY) );
        if (field == null || field.Orb == null)
            return;

        // Possible with a valid touch count acts as press feedback, growing the orb to 1.15 over
        // 0.15 seconds. Failed shrinks it back to 1, and Ended falls through to the swap.
        if ( swipe.State == GestureRecognizerState.Possible && swipe.TrackedTouchCountIsWithinRange)
        {
            field.Orb.View.ScaleTo(1.15f, 0.15f);
        }
        else if ( swipe.State == GestureRecognizerState.Failed)
        {
            field.Orb.View.ScaleTo(1f, 0.15f);
        }
        else
        {
            // swipe
            if (M3_EventSystem.Instance != null)
                M3_EventSystem.Instance.InvokeOnSwipe();

            // An end direction outside these four swaps nothing, but the orb is still rescaled and
            // the selection is still cleared below.
            if (swipe.EndDirection == SwipeGestureRecognizerDirection.Right)
            {
                field.Orb.InputSwap(Direction.Right);
            }
            else if (swipe.EndDirection == SwipeGestureRecognizerDirection.Left)
            {
                field.Orb.InputSwap(Direction.Left);
            }
            else if (swipe.EndDirection == SwipeGestureRecognizerDirection.Up)
            {
                field.Orb.InputSwap(Direction.Up);
            }
            else if (swipe.EndDirection == SwipeGestureRecognizerDirection.Down)
            {
                field.Orb.InputSwap(Direction.Down);
            }
            field.Orb.View.ScaleTo(1f, 0.15f);
            // Clearing the tap selection stops an earlier tap selection from pairing with a later
            // tap after this swipe.
            SetCurrentField(null);
        }
    }

    /// <summary>
    /// Returns the first listed field whose on-screen rectangle contains the screen point, skipping
    /// fields whose orb is busy. The rectangle is centered on WorldPosition. For example, position
    /// (2,3) with size (1,1) gives corners (1.5,2.5) and (2.5,3.5), both projected to screen and
    /// tested inclusively.
    /// </summary>
    private M3_Field GetFieldUnderPosition(Vector2 pos)
    {
        foreach (M3_Field field in M3_Board.Instance.GetFieldList())
        {
            if (field.Orb == null || (field.Orb != null && !field.Orb.Busy))
            {
                Vector2 pivot = new Vector2(0.5f, 0.5f);
                Rect r = new Rect(field.WorldPosition - new Vector2(field.WorldSize.x * pivot.x, field.WorldSize.y * pivot.y), field.WorldSize);
                Vector2 r_pos_start = m_camera.WorldToScreenPoint(r.min);
                Vector2 r_pos_end = m_camera.WorldToScreenPoint(r.max);
                if (pos.x >= r_pos_start.x && pos.x <= r_pos_end.x && pos.y >= r_pos_start.y && pos.y <= r_pos_end.y)
                {
                    return field;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Deselects for a missing field, a repeat tap on the selected field, or a non-interactable
    /// orb. With nothing selected, it selects the field if it has an orb. A non-neighbour becomes
    /// the new selection if its orb is interactable, and a 4-neighbour triggers a swap toward the
    /// tapped field.
    /// </summary>
    private void OnFieldTapped(M3_Field field)
    {
        if (field == null || field == m_field || 
                (field.Orb != null && !field.Orb.Interactable)
            )
        {
            SetCurrentField(null);
            return;
        }

        if (m_field == null)
        {
            if(field.Orb == null)
            {
                SetCurrentField(null);
            } else
            {
                SetCurrentField(field);
            }
            return;
        }

        if (!M3_Helpers.Neighbours4(field).Contains(m_field)) // if not a neighbour of current field, then try to select new field
        {
            if (field.Orb != null && field.Orb.Interactable)
            {
                SetCurrentField(field);
            } else
            {
                SetCurrentField(null);
            }
            return;
        }

        // make sure selected field has an orb
        if(m_field.Orb == null)
        {
            SetCurrentField(null);
            return;
        }

        // do swap
        m_field.Orb.InputSwap(field);
        SetCurrentField(null);
    }

    public void DeselectCurrentField()
    {
        SetCurrentField(null);
    }

    /// <summary>
    /// Passing null, or the already selected field, hides the marker and clears the selection.
    /// Otherwise the marker is created once and then reused. Callers only pass fields with an orb,
    /// since the marker is placed at the orb's position.
    /// </summary>
    private void SetCurrentField(M3_Field field)
    {
        if(field == null || field == m_field)
        {
            if (m_tapFieldSelected != null)
            {
                m_tapFieldSelected.SetActive(false);
            }
            m_field = null;
            return;
        }

        m_field = field;
        if (m_tapFieldSelected == null)
        {
            m_tapFieldSelected = Instantiate(m_tapFieldSelectedPrefab, m_tapFieldSelectedParent);
        }
        m_tapFieldSelected.SetActive(true);
        m_tapFieldSelected.transform.position = field.Orb.Position;
    }

    private void TapGesture_StateUpdated(GestureRecognizer gesture)
    {

        // Any-input fires on every tap state change, including those that never reach Ended.
        if (M3_EventSystem.Instance != null)
            M3_EventSystem.Instance.InvokeOnAnyInput();

        if (gesture.State == GestureRecognizerState.Ended)
        {
            M3_Field field = GetFieldUnderPosition(new Vector2(gesture.FocusX, gesture.FocusY));
            // In tutorial mode, taps elsewhere are dropped completely. A tap on the expected
            // position ends the mode, reports the step, then falls through so the tap is also
            // processed normally.
            if(m_tutorialTapMode)
            {
                if( field != null && m_tutorialFieldPos == field.BoardPosition)
                {
                    m_tutorialTapMode = false;
                    if (M3_EventSystem.Initialized && M3_EventSystem.Instance != null)
                        M3_EventSystem.Instance.InvokeOnTutorialStepCompleted();
                } else
                {
                    return;
                }
            }
            if (field != null && M3_EventSystem.Instance != null)
                M3_EventSystem.Instance.InvokeOnFieldTapped(field);

            OnFieldTapped(field);
        }
    }

    public void SetTutorialTapMode(Vector2Int? pos)
    {
        // A null position logs an error and leaves tutorial mode unchanged.
        if(!pos.HasValue)
        {
            Debug.LogError("Wrong tutorial field position.");
            return;
        }
        m_tutorialFieldPos = pos.Value;
        m_tutorialTapMode = true;
    }
}
