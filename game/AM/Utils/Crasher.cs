/*
 * Throws an exception on enable when the AM_Crash system property equals "true", producing a test
 * crash.
 */
using System;
using AM.Android;
using UnityEngine;

namespace AM.Utils
{
    public sealed class Crasher : MonoBehaviour
    {
        private void OnEnable() {
            if (Platform.GetSystemProperty("AM_Crash") == "true") {
                throw new Exception("This is test crash!");
            }
        }
    }
}
