/*
 * Tints the sibling SpriteRenderer white by day and with the configured night color by night,
 * following the background controller's sky events.
 */
using System;
using AM.MetaSystem;
using AM.SceneSystem;
using Newtonsoft.Json.Converters;
using Spine.Unity;
using UniRx;
using UnityEngine;
using Utils;

[RequireComponent(typeof(SpriteRenderer))]
public class MetaBackgroundModeColorView : MetaView
{
    [SerializeField]
    private Color m_nightColor;

    private SpriteRenderer m_renderer;

    protected override void OnInitialize()
    {
        if (!MetaBackgroundController.Instantiated)
        {
            return;
        }

        // The renderer is fetched only when the controller exists, which is also the only case in
        // which the handler gets subscribed.
        m_renderer = GetComponent<SpriteRenderer>();

        MetaBackgroundController.EarlyInstance.OnBackgroundChanged.Subscribe(OnBackgroundChanged).AddTo(this);
    }

    public override bool AcceptsObject(MetaObject value)
    {
        return true;
    }

    private void OnBackgroundChanged(MetaBackgroundController.Skies sky)
    {
        m_renderer.SetSpriteColor(sky == MetaBackgroundController.Skies.Day ? Color.white : m_nightColor);
    }
}
