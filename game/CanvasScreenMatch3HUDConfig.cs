/*
 * Serialized per-screen settings that choose the match-3 HUD mode for its left, right, top, bottom
 * and resources panels. Each setting is exposed read-only. Match3CanvasScreen requires this
 * component and caches it.
 */
using UnityEngine;
using AM;

public class CanvasScreenMatch3HUDConfig : MonoBehaviour
{
    [SerializeField] private CanvasScreenMatch3HUD.LeftPanelMode m_LeftPanelMode;
    public CanvasScreenMatch3HUD.LeftPanelMode LeftPanelMode => m_LeftPanelMode;

    [SerializeField] private CanvasScreenMatch3HUD.RightPanelMode m_RightPanelMode;
    public CanvasScreenMatch3HUD.RightPanelMode RightPanelMode => m_RightPanelMode;

    [SerializeField] private CanvasScreenMatch3HUD.TopPanelMode m_TopPanelMode;
    public CanvasScreenMatch3HUD.TopPanelMode TopPanelMode => m_TopPanelMode;

    [SerializeField] private CanvasScreenMatch3HUD.BottomPanelMode m_BottomPanelMode;
    public CanvasScreenMatch3HUD.BottomPanelMode BottomPanelMode => m_BottomPanelMode;

    /// <summary>
    /// Resources mode is a flags value, so several resources can be on at once. It defaults to
    /// Flames, Coins and Lives combined. EnumFlag(1) controls how it is edited.
    /// </summary>
    [EnumFlag(1)]
    [SerializeField] private CanvasScreenMatch3HUD.ResourcesPanelMode m_ResourcesPanelMode = CanvasScreenMatch3HUD.ResourcesPanelMode.Flames |
                                                                    CanvasScreenMatch3HUD.ResourcesPanelMode.Coins |
                                                                    CanvasScreenMatch3HUD.ResourcesPanelMode.Lives;

    public CanvasScreenMatch3HUD.ResourcesPanelMode ResourcesPanelMode => m_ResourcesPanelMode;
}
