/*
 * Base for canvas screens that each carry a CanvasScreenHUDConfig, which Awake caches so
 * CanvasScreenHUD can read the screen's HUD layout.
 */
using UnityEngine;

[RequireComponent(typeof(Canvas), typeof(CanvasScreenHUDConfig))]
[DisallowMultipleComponent]
public abstract class CanvasScreen : AM.ScreenSystem.Screen
{
    private CanvasScreenHUDConfig m_HUDConfig;
    public CanvasScreenHUDConfig HUDConfig => m_HUDConfig;

    public override void OnScreenDidShow()
    {
        base.OnScreenDidShow();
    }

    public override void OnScreenWillHide()
    {
        base.OnScreenWillHide();
    }

    /// <summary>
    /// Subclasses that override Awake must call this base method, or HUDConfig stays null.
    /// </summary>
    protected virtual void Awake()
    {
        m_HUDConfig = GetComponent<CanvasScreenHUDConfig>();
    }
}
