/*
 * Shows one group of objects and hides the other depending on whether the crystal ball ad can be
 * used right now, and re-evaluates this each time the watched object changes. A null object leaves
 * both groups as they were.
 */
using AM;
using AM.MetaSystem;
using JetBrains.Annotations;
using MetaModel;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

public class MetaCrystalBallAvailableView : MetaView<MetaCrystalBallAd>
{
    [SerializeField] private GameObject[] m_availableGroup;
    [SerializeField] private GameObject[] m_unavailableGroup;

    protected override void OnChanged()
    {
        var crystalBall = GetObject();
        if (crystalBall == null)
        {
            return;
        }

        // Available needs unlocked, enabled and a state other than limit reached or disabled.
        bool available = !crystalBall.Locked && (bool)crystalBall.Enable && crystalBall.CrystalBallState switch
        {
            MetaCrystalBallAd.State.LimitReached => false,
            MetaCrystalBallAd.State.Disable => false,
            _ => true
        };

        // The two groups always receive opposite states, so the available group is shown exactly
        // when the unavailable group is hidden.
        Utils.Helpers.SetActive(m_availableGroup, available);
        Utils.Helpers.SetActive(m_unavailableGroup, !available);
    }
}
