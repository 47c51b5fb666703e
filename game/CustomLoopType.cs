/// <summary>
/// Repeat modes for a loop: restart, yoyo, incremental, or restart after a delay.
/// </summary>
public enum CustomLoopType
{
    Restart,
    Yoyo,
    Incremental,
    RestartWithDelay
}
