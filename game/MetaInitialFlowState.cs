using UnityEngine;

/// <summary>
/// Members follow the intro and level sequence; Finished is last (4).
/// </summary>
public enum MetaInitialFlowState
{
    Intro1,
    Level1,
    Intro2,
    Level2,
    Finished,

    // Steps named after the level just played (MetaWindow_Match3Summary): the step that follows it.
    AfterPlayLevelOne = Intro2,
    AfterPlayLevelFour = Finished
}
