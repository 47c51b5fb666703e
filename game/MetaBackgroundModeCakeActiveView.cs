/*
 * Shows a set of objects while the bound cake object is active and past activation, and during
 * that time hides them at night.
 */
using System;
using AM.MetaSystem;
using Spine.Unity;
using UniRx;
using UnityEngine;
using Utils;

public class MetaBackgroundModeCakeActiveView : MetaView<MetaTLECake>
{
    [SerializeField]
    private GameObject[] m_active;

    protected override void OnInitialize()
    {
        if (!MetaBackgroundController.Instantiated)
        {
            return;
        }
        MetaBackgroundController.EarlyInstance.OnBackgroundChanged.Subscribe(OnBackgroundChanged).AddTo(this);
    }

    protected override void OnChanged()
    {
        var ca = GetObject();

        if (ca == null)
        {
            return;
        }

        // Being Active is not enough; the WaitingForActivation status also keeps the objects
        // hidden.
        var isAct = ca.Active && ca.CurrentStatus != MetaTLECake.Status.WaitingForActivation;

        Helpers.SetActive(m_active, isAct);
    }

    private void OnBackgroundChanged(MetaBackgroundController.Skies sky)
    {
        var ca = GetObject();

        if (ca == null)
        {
            return;
        }

        var isAct = ca.Active && ca.CurrentStatus != MetaTLECake.Status.WaitingForActivation;

        // When the cake isn't shown, a sky change leaves the objects as OnChanged set them.
        if (isAct)
        {
            Helpers.SetActive(m_active, sky == MetaBackgroundController.Skies.Day);
        }
    }
}
