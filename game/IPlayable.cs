/*
 * Animation that plays and stops, exposes its progress, and signals completion through an event or
 * a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public interface IPlayable
{
    event System.Action AnimationComplete;

    float Progress { get; set; }

    void Play();
    void Stop();

    IEnumerator WaitForAnimationComplete();
}
