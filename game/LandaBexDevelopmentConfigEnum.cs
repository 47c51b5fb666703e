/*
 * Development toggles with power-of-two values, so they can be combined as bits.
 */
using UnityEngine;

public enum LandaBexDevelopmentConfigEnum
{
    ShowFingersTouches = 1,
    ShowFPSCounter = 2,
    EnableSRDebugger = 4,
    ShowCheatButtons = 8
}
