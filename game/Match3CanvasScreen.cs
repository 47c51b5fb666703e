/*
 * Base for match-3 screens. It caches the required HUD config component in Awake, and HUDConfig
 * exposes it.
 */
using AM.ScreenSystem;
using UnityEngine;

[RequireComponent(typeof(Canvas), typeof(CanvasScreenMatch3HUDConfig))]
[DisallowMultipleComponent]
public abstract class Match3CanvasScreen : AM.ScreenSystem.Screen
{
    private CanvasScreenMatch3HUDConfig m_HUDConfig;
    public CanvasScreenMatch3HUDConfig HUDConfig => m_HUDConfig;

    protected virtual void Awake()
    {
        m_HUDConfig = GetComponent<CanvasScreenMatch3HUDConfig>();
    }
}
