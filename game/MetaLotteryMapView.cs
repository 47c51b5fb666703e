/*
 * Shows one of two object groups on the map depending on whether the bound lottery configuration
 * is locked. When it is unlocked, each assigned collider becomes a tap target that opens the
 * lottery window. OnChanged drives this: it toggles the groups and, if unlocked, builds the tap
 * recognizers once and registers each with the shared FingersScript instance. OnFinalize
 * unregisters them and resets the flag, so a later unlocked OnChanged builds a fresh set.
 */
using System.Collections.Generic;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using DigitalRubyShared;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class MetaLotteryMapView : MetaView<MetaLotteryConfiguration>
{
    [SerializeField] private List<Collider> m_interactionColliders = new List<Collider>();
    [SerializeField] private GameObject[] m_lotteryActiveGroup;
    [SerializeField] private GameObject[] m_lotteryInactiveGroup;

    /// <summary>
    /// Holds exactly the recognizers this view added to FingersScript, so OnFinalize can remove
    /// those and no others.
    /// </summary>
    private List<TapGestureRecognizer> m_recognizers = new List<TapGestureRecognizer>();
    
    /// <summary>
    /// Set before the loop runs, so repeated OnChanged calls never register duplicates; only
    /// OnFinalize clears it.
    /// </summary>
    private bool m_recognizersCreated;

    // Creates a tap recognizer for a collider
    private TapGestureRecognizer CreateGestureRecognizerForCollider(Collider collider)
    {
        if (collider == null)
        {
            return null;
        }

        var recognizer = new TapGestureRecognizer
        {
            NumberOfTapsRequired = 1,
            PlatformSpecificView = collider.gameObject
        };

        recognizer.StateUpdated += g =>
        {
            // Only the Ended state opens the window, so one tap opens it once rather than on every
            // state update.
            if (g.State == GestureRecognizerState.Ended)
            {
                OnInteract();
            }
        };

        return recognizer;
    }

    // Creates all recognizers if needed
    private void CreateRecognizersIfNeeded()
    {
        if (m_recognizersCreated)
        {
            return;
        }

        m_recognizersCreated = true;

        foreach (var collider in m_interactionColliders)
        {
            // Unity's bool test skips destroyed colliders as well as null entries.
            if (!collider)
            {
                continue;
            }

            var recognizer = CreateGestureRecognizerForCollider(collider);
            
            if (recognizer != null)
            {
                FingersScript.Instance.AddGesture(recognizer);
                m_recognizers.Add(recognizer);
            }
        }
    }

    protected override void OnFinalize()
    {
        base.OnFinalize();
        m_recognizersCreated = false;
        // The HasInstance check avoids touching FingersScript when no instance exists, for example
        // during shutdown; the list is cleared either way.
        if (FingersScript.HasInstance)
        {
            
            foreach (var recognizer in m_recognizers)
            {
                FingersScript.Instance.RemoveGesture(recognizer);
            }
        }

        m_recognizers.Clear();
    }

    private void OnInteract()
    {
        if (Singleton<WindowManager>.Initialized)
        {
            Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_Lottery>(new LotteryWindowContext(GetObject()), null, null, true);
        }
    }

    protected override void OnObjectChanged()
    {
        var lotteryConfig = GetObject();

        if (lotteryConfig == null)
        {
            return;
        }
    }

    protected override void OnChanged()
    {
        base.OnChanged();
        
        var lotteryConfig = GetObject();

        if (lotteryConfig == null)
        {
            return;
        }

        // The two groups are always opposite: a locked configuration shows the inactive group, an
        // unlocked one shows the active group.
        Helpers.SetActive(m_lotteryInactiveGroup, lotteryConfig.Locked);
        Helpers.SetActive(m_lotteryActiveGroup, !lotteryConfig.Locked);
        
        if (!lotteryConfig.Locked)
        {
            CreateRecognizersIfNeeded();
        }
    }
}
