/*
 * Holds the HUD layout for a screen or window. CanvasScreen caches it in Awake, and
 * CanvasScreenHUD applies it when the screen becomes current or a window carrying it opens or
 * becomes the topmost configured window.
 */
using AM;
using UnityEngine;

public class CanvasScreenHUDConfig : MonoBehaviour
{
    [SerializeField]
    CanvasScreenHUD.LeftPanelMode m_LeftPanelMode;
        
    [SerializeField]
    CanvasScreenHUD.RightPanelMode m_RightPanelMode;
        
    [SerializeField]
    CanvasScreenHUD.TopPanelMode m_TopPanelMode;
    
    [SerializeField]
    CanvasScreenHUD.BottomPanelMode m_BottomPanelMode;

    public CanvasScreenHUD.LeftPanelMode LeftPanelMode
    {
        get => m_LeftPanelMode;
        set => m_LeftPanelMode = value;
    }

    public CanvasScreenHUD.RightPanelMode RightPanelMode
    {
        get => m_RightPanelMode;
        set => m_RightPanelMode = value;
    }

    public CanvasScreenHUD.TopPanelMode TopPanelMode
    {
        get => m_TopPanelMode;
        set => m_TopPanelMode = value;
    }

    public CanvasScreenHUD.BottomPanelMode BottomPanelMode
    {
        get => m_BottomPanelMode;
        set => m_BottomPanelMode = value;
    }

    /// <summary>
    /// Defaults to all three flags (value 7), so every counter shows unless cleared in the
    /// inspector. Unlike the four panel modes, it has no setter.
    /// </summary>
    [EnumFlag(1)]
    [SerializeField]
    CanvasScreenHUD.ResourcesPanelMode m_ResourcesPanelMode = CanvasScreenHUD.ResourcesPanelMode.Flames |  CanvasScreenHUD.ResourcesPanelMode.Coins | CanvasScreenHUD.ResourcesPanelMode.Lives;
    public CanvasScreenHUD.ResourcesPanelMode ResourcesPanelMode => m_ResourcesPanelMode;
}
