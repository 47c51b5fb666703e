/*
 * Opens the crystal ball window from UI buttons and from taps on 3D colliders, and passes the
 * configured origin to the rewarded-ads controller. Buttons are subscribed once in OnInitialize.
 * Tap recognizers are built lazily the first time OnChanged sees an unlocked object, are
 * registered with the global gesture script, and are removed again in OnFinalize. Taps are ignored
 * while the winter event window is on top.
 */
using System.Collections.Generic;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using DigitalRubyShared;
using MetaModel;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class MetaCrystalBallOpenWindowView : MetaView<MetaCrystalBallAd>
{
    [SerializeField] private MetaCrystalBallAd.OpenFrom m_openFrom;
    [SerializeField] private Button[] m_interactButtons;
    [SerializeField] private List<Collider> m_interactionColliders;

    /// <summary>
    /// Null until the first build. OnFinalize empties the list but never sets it back to null, so
    /// recognizers are built at most once per instance.
    /// </summary>
    private List<TapGestureRecognizer> m_recognizers;

    protected override void OnInitialize()
    {
        foreach (var button in m_interactButtons) button.OnClickAsObservable().Subscribe(OnInteractButtonClicked).AddTo(this);
    }

    private void OpenWindow()
    {
        if (!Singleton<MetaRewardedAdsController>.Initialized || !Singleton<WindowManager>.Initialized)
        {
            return;
        }
        
        Singleton<MetaRewardedAdsController>.Instance.OpenCrystalBallWindow(m_openFrom);
    }

    private TapGestureRecognizer CreateGestureRecognizerForCollider(Collider collider)
    {
        if (collider == null)
        {
            return null;
        }

        TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer()
        {
            NumberOfTapsRequired = 1, PlatformSpecificView = collider.gameObject
        };
        // This handler fires on every state change, and only the Ended state counts as a completed
        // tap.
        gestureRecognizer.StateUpdated += g =>
        {
            if (g.State != GestureRecognizerState.Ended)
            {
                return;
            }

            // If a tap lands while the winter event window is the top window, it is dropped
            // instead of opening the crystal ball window.
            if (Singleton<WindowManager>.EarlyInstance.GetTopWindow() is MetaWindow_TLEWinterEvent)
            {
                return;
            }

            OpenWindow();
        };
        return gestureRecognizer;
    }

    private void CreateRecognizersIfNeeded()
    {
        // A null collider list makes this return while m_recognizers is still null, so a later
        // call tries again.
        if (m_recognizers != null || m_interactionColliders == null)
        {
            return;
        }

        m_recognizers = new List<TapGestureRecognizer>();
        foreach (Collider collider in m_interactionColliders)
        {
            if (collider == null)
            {
                continue;
            }

            TapGestureRecognizer gestureRecognizer = CreateGestureRecognizerForCollider(collider);
            if (gestureRecognizer == null)
            {
                continue;
            }

            FingersScript.Instance.AddGesture(gestureRecognizer);
            m_recognizers.Add(gestureRecognizer);
        }
    }

    protected override void OnFinalize()
    {
        if (m_recognizers == null)
        {
            return;
        }
        
        // The gesture script may already be gone during teardown. In that case removal is skipped,
        // but the list is still cleared.
        if (FingersScript.HasInstance)
        {
            foreach (TapGestureRecognizer recognizer in m_recognizers)
            {
                FingersScript.Instance.RemoveGesture(recognizer);
            }
        }

        m_recognizers.Clear();
    }

    protected override void OnChanged()
    {
        var crystalBall = GetObject();
        if (crystalBall == null)
        {
            return;
        }

        // A locked object gets no tap handling, and recognizers appear on the first change after
        // it is unlocked.
        if (!crystalBall.Locked)
        {
            CreateRecognizersIfNeeded();
        }
    }

    private void OnInteractButtonClicked(Unit _)
    {
        OpenWindow();
    }
}
