/*
 * Routes touch gestures to scene objects that carry a MetaSceneInputCollider. OnSceneLoaded
 * registers a double-tap, a single-tap and a long-press recognizer with the shared FingersScript
 * instance, and OnFinalize removes them again. Each tap, hold-begin and hold-end handler first
 * drops the gesture while the static isBlocked flag is set or a scene load is in progress. It then
 * raycasts through the current EventSystem at the gesture's focus point and notifies the nearest
 * matching collider. The long-press handlers also raise the public UnityEvents so other components
 * can react to holds.
 */
using AM;
using DigitalRubyShared;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class MetaSceneInputManager : SceneSingleton<MetaSceneInputManager>, AM.SceneSystem.ISceneLoadedHandler
{
    #region INTERNAL TYPES

    #endregion

    #region FIELDS
    /// <summary>
    /// Begin fires only when a collider accepted the hold. End passes whatever the raycast found,
    /// possibly null, and Failed and Reset always pass a null collider.
    /// </summary>
    public GestureUnityEvent TapAndHoldBegin, TapAndHoldEnd, TapAndHoldFailed, TapAndHoldReset;
    /// <summary>
    /// Static, so any code can suppress dispatch. The Failed and Reset paths do not check it and
    /// still raise their events.
    /// </summary>
    public static bool isBlocked;

    private TapGestureRecognizer m_doubleTapGestureRecognizer;
    private TapGestureRecognizer m_singleTapGestureRecognizer;
    private LongPressGestureRecognizer m_tapAndHoldGestureRecognizer;
    #endregion

    #region BUILT-IN STATES

    #endregion

    #region INTERFACES
    public void OnSceneLoaded()
    {
        InitializeInput();
    }
    #endregion

    #region PROPERTIES



    #endregion

    #region RESOURCE METHODS

    #endregion

    #region INITIALIZE & FINALIZE
    protected override void OnFinalize()
    {
        FinalizeInput();
    }

    #endregion

    #region PUBLIC METHODS

    private static void OnDoubleTap(GestureRecognizer gesture)
    {
        // Instantiated is tested first, and the || and && short-circuit, so EarlyInstance is read
        // only once a loader exists.
        if (isBlocked || (Singleton<SceneLoader>.Instantiated && Singleton<SceneLoader>.EarlyInstance.IsLoading))
        {
            return;
        }

        MetaSceneInputCollider result = RaycastResult(gesture);

        // Unity's bool conversion is false both for null and for a destroyed component.
        if (result)
        {
            result.SendOnDoubleTap();
        }
    }

    private static void OnSingleTap(GestureRecognizer gesture)
    {
        if (isBlocked || (Singleton<SceneLoader>.Instantiated && Singleton<SceneLoader>.EarlyInstance.IsLoading))
        {
            return;
        }

        MetaSceneInputCollider result = RaycastResult(gesture);

        if (result)
        {
            result.SendOnSingleTap();
        }
    }

    /// <summary>
    /// Builds pointer data at the gesture focus and runs RaycastAll over every registered
    /// raycaster. It keeps the hits whose GameObject has a MetaSceneInputCollider and returns the
    /// one with the smallest distance, or null. Example: hits at distance 2 without a collider and
    /// at 5 with one return the one at 5.
    /// </summary>
    private static MetaSceneInputCollider RaycastResult(GestureRecognizer gesture) {

        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.Reset();
        eventData.position = new Vector2(gesture.FocusX, gesture.FocusY);
        eventData.clickCount = 1;

        List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, m_RaycastResultCache);

        List<MetaSceneInputCollider> colliderList = m_RaycastResultCache
            .Where((t) => t.gameObject.GetComponent<MetaSceneInputCollider>() != null)
            .OrderBy((t) => t.distance)
            .Select((t) => t.gameObject.GetComponent<MetaSceneInputCollider>())
            .ToList();

        if (colliderList.Count > 0)
        {
            return colliderList.First();
        }
        else
        {
            return null;
        }
    }
    #endregion

    #region PRIVATE METHODS

    private void InitializeInput()
    {
        m_doubleTapGestureRecognizer = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 2,
            };

        m_doubleTapGestureRecognizer.StateUpdated += (g) =>
        {
            // Only the Ended state dispatches, and every other state update is ignored.
            if (g.State == GestureRecognizerState.Ended)
            {
                OnDoubleTap(g);
            }
        };

        FingersScript.Instance.AddGesture(m_doubleTapGestureRecognizer);

        m_singleTapGestureRecognizer = new TapGestureRecognizer
        {
            NumberOfTapsRequired = 1,
        };

        m_singleTapGestureRecognizer.StateUpdated += (g) =>
        {
            if (g.State == GestureRecognizerState.Ended)
            {
                OnSingleTap(g);
            }
        };

        FingersScript.Instance.AddGesture(m_singleTapGestureRecognizer);

        m_tapAndHoldGestureRecognizer = new LongPressGestureRecognizer();
        // A touch must be held for 0.3 seconds before the recognizer reports Began.
        m_tapAndHoldGestureRecognizer.MinimumDurationSeconds = 0.3f;
        m_tapAndHoldGestureRecognizer.StateUpdated += (g) =>
        {
            if (g.State == GestureRecognizerState.Began)
            {
                OnTapAndHoldShortBegin(g);
            }
            else if (g.State == GestureRecognizerState.Ended)
            {
                OnTapAndHoldShortEnd(g);
            }
            else if (g.State == GestureRecognizerState.Failed)
            {
                OnTapAndHoldShortFailed(g);
            }

            // This runs on every state update, whatever the state. Example: a DistanceX of -160
            // gives an absolute value of 160, which is over 150, so the reset event fires and the
            // recognizer is reset.
            if (Mathf.Abs(g.DistanceX) > 150.0f || Mathf.Abs(g.DistanceY) > 150.0f)
            {
                OnTapAndHoldShortReset(g);
                g.Reset();
            }
        };

        FingersScript.Instance.AddGesture(m_tapAndHoldGestureRecognizer);
    }

    private void OnTapAndHoldShortFailed(DigitalRubyShared.GestureRecognizer gesture)
    {
        TapAndHoldFailed.Invoke(gesture, null);
    }

    private void OnTapAndHoldShortReset(DigitalRubyShared.GestureRecognizer gesture) {
        TapAndHoldReset.Invoke(gesture, null);
    }

    private void OnTapAndHoldShortEnd(DigitalRubyShared.GestureRecognizer gesture)
    {
        if (isBlocked || (Singleton<SceneLoader>.Instantiated && Singleton<SceneLoader>.EarlyInstance.IsLoading))
        {
            return;
        }
        
        MetaSceneInputCollider result = RaycastResult(gesture);

        if (result)
        {
            result.SendOnHoldTapShortEnd();
        }

        // Raised even when the raycast found nothing, in which case result is null.
        TapAndHoldEnd.Invoke(gesture, result);
    }

    private void OnTapAndHoldShortBegin(DigitalRubyShared.GestureRecognizer gesture) {
        if (isBlocked || (Singleton<SceneLoader>.Instantiated && Singleton<SceneLoader>.EarlyInstance.IsLoading))
        {
            return;
        }

        MetaSceneInputCollider result = RaycastResult(gesture);

        // The && short-circuits, so SendOnHoldTapBegin is never called on a missing collider.
        // TapAndHoldBegin fires only when that call returns true.
        if (result && result.SendOnHoldTapBegin(gesture))
        {
            TapAndHoldBegin.Invoke(gesture, result);
        }
    }

    private void FinalizeInput()
    {
        // HasInstance guards each removal so that FingersScript.Instance is only read while an
        // instance exists.
        if (m_doubleTapGestureRecognizer != null && FingersScript.HasInstance)
        {
            FingersScript.Instance.RemoveGesture(m_doubleTapGestureRecognizer);
        }

        if (m_singleTapGestureRecognizer != null && FingersScript.HasInstance)
        {
            FingersScript.Instance.RemoveGesture(m_singleTapGestureRecognizer);
        }

        if (m_tapAndHoldGestureRecognizer != null && FingersScript.HasInstance)
        {
            FingersScript.Instance.RemoveGesture(m_tapAndHoldGestureRecognizer);
        }
    }

    #endregion
}
