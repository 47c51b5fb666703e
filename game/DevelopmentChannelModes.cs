/// <summary>
/// Bit flags for log outputs; bit 1 is only used inside the combined members.
/// </summary>
public enum DevelopmentChannelModes
{
    Disabled = 0,
    File     = 1 << 0,
    Trace    = 1 << 2,

    ConsoleAndFile     = (1 << 1) | File,
    TraceAndFile       = Trace | File,
    TraceConsoleAndFile = Trace | (1 << 1) | File
}
