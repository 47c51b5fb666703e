/*
 * Darkens the background while any tool controller is in the Waiting state, and hides the
 * darkening once none is.
 */
using System.Collections.Generic;
using System.Linq;
using AM;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class M3DarkenBg : MonoBehaviour
{
    [SerializeField] private float darkenAlphaBg = 0.6f;
    private Image m_image;
    private IEnumerable<ToolsController> m_tools;

    private void Awake()
    {
        // A zero-length fade makes the image fully transparent at once, so it starts hidden.
        m_image = GetComponent<Image>();
        m_image.DOFade(0, 0);
    }

    private void Start()
    {
        // Without initialized controllers nothing is subscribed, so the overlay stays hidden.
        if (!Singleton<MetaControllers>.Initialized)
            return;
        m_tools = Singleton<MetaControllers>.Instance.Get<ToolsController>();
        foreach (var tool in m_tools)
        {
            // Any tool's state change re-checks all tools; AddTo(this) ties each subscription to
            // this component's lifetime.
            tool.State.Subscribe(_ => { RefreshView(); }).AddTo(this);
        }
    }

    private void RefreshView()
    {
        if (m_tools.Any(x => x.State.Value == ToolsController.ToolState.Waiting))
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    private void Show()
    {
        m_image.DOKill();
        // Fades in to darkenAlphaBg over 0.5s, then pulses forever between it and 0.2 less (0.6
        // and 0.4 by default), 1.5s per direction.
        m_image.DOFade(darkenAlphaBg, 0.5f)
            .OnComplete(() => { m_image.DOFade(darkenAlphaBg - 0.2f, 1.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);});
    }

    private void Hide()
    {
        // Killing first stops both the fade-in and the endless pulse, so the fade-out is not
        // overridden.
        m_image.DOKill();
        m_image.DOFade(0, 0.5f);
    }
}
