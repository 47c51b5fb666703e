/// <summary>
/// The screen size the world overlay canvases are laid out for (1366x768, as the cameras'
/// visible area).
/// </summary>
public static class CanvasWorldOverlay
{
    public const int DevelopmentWidth = 1366;
    public const int DevelopmentHeight = 768;
}
