/// <summary>
/// Base for a group of cheat options that is added to the SRDebugger options panel as one option
/// container.
/// </summary>
public abstract class CheatOptionsElement
{
    /// <summary>
    /// Called by the owner once the container has been added, so the options exist (for example to
    /// pin them).
    /// </summary>
    internal virtual void OnInitialize()
    {
    }
}
