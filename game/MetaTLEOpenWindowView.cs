/*
 * Opens the MetaWindow_TLECake window, tagged with the configured OpenFrom, from a UI button or
 * from a single tap on any of the configured colliders. The button listener is added on
 * initialise. Tap recognizers are built once, on the first object change, registered with
 * FingersScript, and removed again on finalise.
 */
using AM;
using AM.MetaSystem;
using DigitalRubyShared;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class MetaTLEOpenWindowView : MetaView<MetaTLEWinLevels>
{
    [SerializeField]
    private Button m_openTLEWindowButton;
    [SerializeField]
    private MetaWindow_TLECake.OpenFrom m_openFrom;

    [SerializeField] private System.Collections.Generic.List<Collider> m_interactionColliders;

    private System.Collections.Generic.List<TapGestureRecognizer> m_recognizers;

    /// <summary>
    /// Accepts every object passed in, whatever its type.
    /// </summary>
    public override bool AcceptsObject(MetaObject value)
    {
        return true;
    }

    protected override void OnInitialize()
    {
        Helpers.AddListenerOnClick(m_openTLEWindowButton, OpenWindow);
    }

    private void OpenWindow() 
    {
        Singleton<AM.WindowSystem.WindowManager>.Instance.OpenWindow<MetaWindow_TLECake>(
            new MetaWindow_TLECake.TLECakeContext(m_openFrom));
    }

    private TapGestureRecognizer CreateGestureRecognizerForCollider(Collider collider)
    {
        if (collider == null)
        {
            return null;
        }

        var tapG = new TapGestureRecognizer
        {
            NumberOfTapsRequired = 1,
            PlatformSpecificView = collider.gameObject
        };
        // The window opens when a tap gesture reaches the Ended state.
        tapG.StateUpdated += g =>
        {
            if (g.State == GestureRecognizerState.Ended)
            {
                OpenWindow();
            }
        };

        return tapG;
    }

    private void CreateRecognizersIfNeeded()
    {
        // Recognizers are built only once; a non-null list, even an empty one, stops another
        // build.
        if (m_recognizers != null || m_interactionColliders == null)
        {
            return;
        }

        m_recognizers = new System.Collections.Generic.List<TapGestureRecognizer>();

        foreach (var collider in m_interactionColliders)
        {
            if (collider == null)
            {
                continue;
            }

            var rec = CreateGestureRecognizerForCollider(collider);

            if (rec != null)
            {
                FingersScript.Instance.AddGesture(rec);
                m_recognizers.Add(rec);
            }
        }
    }

    protected override void OnFinalize()
    {
        if (m_recognizers == null)
        {
            return;
        }

        // When no FingersScript instance exists there is nothing to remove the gestures from.
        if (FingersScript.HasInstance)
        {
            foreach (var recognizer in m_recognizers)
            {
                FingersScript.Instance.RemoveGesture(recognizer);
            }
        }

        // The list is emptied but kept, so a later OnObjectChanged does not register recognizers
        // again.
        m_recognizers.Clear();
    }

    protected override void OnObjectChanged()
    {
        CreateRecognizersIfNeeded();
    }
}
