/*
 * Singleton event hub. Dialog, camera-lock, scene-scroll, scene-shake, first-map-start and
 * player-name notifications each pair a public event with a Fire method that raises it. Triggers
 * subscribe to these events in Start and unsubscribe when destroyed, while senders only call the
 * Fire methods. Handlers run synchronously, in subscription order, inside the Fire call, and a
 * Fire call with no subscribers does nothing.
 */
using System;
using AM;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Manages and fires events
/// </summary>
[StaticPrefab("Assets/Bundles/Sync/Prefabs/Singletons/(Singleton)EventsManager.prefab")]
public class EventsManager : AM.Singleton<EventsManager>
{
    public event Action<DialogWindowConversation> DialogStart;
    public void FireOnDialogStart(DialogWindowConversation conversation)
    {
        DialogStart?.Invoke(conversation);
    }

    public event Action<DialogWindowConversation> DialogEnd;
    public void FireDialogEnd(DialogWindowConversation conversation)
    {
        DialogEnd?.Invoke(conversation);
    }

    public event Action<DialogWindowConversation, ConversationStep> DialogStepStart;
    public void FireDialogStepStart(DialogWindowConversation conversation, ConversationStep step)
    {
        DialogStepStart?.Invoke(conversation, step);
    }

    public event Action<DialogWindowConversation, ConversationStep> DialogStepEnd;

    public void FireDialogStepEnd(DialogWindowConversation conversation, ConversationStep conversationStep)
    {
        DialogStepEnd?.Invoke(conversation, conversationStep);
    }

    public event Action<bool> CameraSetLockRequest;

    public void FireCameraSetLockRequest(bool isLocked)
    {
        CameraSetLockRequest?.Invoke(isLocked);
    }

    /// <summary>
    /// Target, speed and ease are passed straight to subscribers; the hub itself does no scrolling.
    /// </summary>
    public event Action<Transform, float, Ease> ScrollSceneRequest;
    public void FireScrollSceneRequest(Transform target, float speed, Ease accelerationCurve)
    {
        ScrollSceneRequest?.Invoke(target, speed, accelerationCurve);
    }

    /// <summary>
    /// This event is raised by FireShakeScreenRequest at the end of the class, which passes its int
    /// through unchanged as the shake index.
    /// </summary>
    public event Action<int> ShakeSceneRequest;

    public event Action FirstMetamapStart;

    public void FireFirstMetamapStart()
    {
        FirstMetamapStart?.Invoke();
    }

    public event Action PlayerNameChanged;

    public void FirePlayerNameChanged()
    {
        PlayerNameChanged?.Invoke();
    }
    /// <summary>
    /// The method name says screen while the event name says scene; both refer to the same shake
    /// request.
    /// </summary>
    public void FireShakeScreenRequest(int shakeIndex)
    {
        ShakeSceneRequest?.Invoke(shakeIndex);
    }
}
