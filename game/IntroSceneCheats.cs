/// <summary>
/// Cheat state of the intro scenes: set when a cheat skips the initial flow, so the flow and the
/// map scene treat the skipped intro levels as played.
/// </summary>
public static class IntroSceneCheats
{
    public static bool UsingCheatSkip { get; set; }
}
