using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// Members follow the intro and level sequence; Finished is last (4).
/// </summary>
public enum MetaInitialFlowState
{
    Intro1,
    Level1,
    Intro2,
    Level2,
    Finished
}
