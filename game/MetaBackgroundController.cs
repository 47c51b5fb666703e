/*
 * Scene-wide switch between day and night skies: SwitchTo toggles the sky and cloud objects and
 * broadcasts the new sky to subscribers.
 */
using System;
using AM;
using AM.SceneSystem;
using UniRx;
using UnityEngine;
using Utils;

public class MetaBackgroundController : SceneSingleton<MetaBackgroundController>
{
    public enum Skies
    {
        Day,
        Night,
    }

    [SerializeField]
    private GameObject m_daySky;

    [SerializeField]
    private GameObject m_nightSky;

    [SerializeField]
    private GameObject[] m_visibleClouds;

    private Subject<Skies> m_onBackgroundChanged;

    public IObservable<Skies> OnBackgroundChanged
    {
        // The subject is created on first access; before that, SwitchTo has no subject and skips
        // OnNext.
        get { return m_onBackgroundChanged ?? (m_onBackgroundChanged = new Subject<Skies>()); }
    }

    public void SwitchTo(Skies sky)
    {
        Helpers.SetActive(m_daySky, sky == Skies.Day);
        Helpers.SetActive(m_nightSky, sky == Skies.Night);
        Helpers.SetActive(m_visibleClouds, sky == Skies.Day);

        m_onBackgroundChanged?.OnNext(sky);
    }
}
