/*
 * Passes each gesture on to a configured list of receiver objects. Each send gets the
 * IMetaSceneInputReceiver component from every receiver and calls the matching handler, skipping
 * objects that lack one. The hold begin and end sends call every receiver and return true if any
 * of them reported the gesture as used.
 */
using System;
using System.Collections.Generic;
using DigitalRubyShared;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Collider))]
public class MetaSceneInputCollider : MonoBehaviour {
    [SerializeField] private List<GameObject> m_inputReceivers = new List<GameObject>();

    public List<GameObject> InputReceivers => m_inputReceivers;

    public void SendOnDoubleTap() {
        foreach (GameObject receiver in m_inputReceivers) {
            receiver.GetComponent<IMetaSceneInputReceiver>()?.OnDoubleTap();
        }
    }

    public void SendOnSingleTap() {
        foreach (GameObject receiver in m_inputReceivers) {
            receiver.GetComponent<IMetaSceneInputReceiver>()?.OnSingleTap();
        }
    }

    public bool SendOnHoldTapBegin(GestureRecognizer gesture) {
        bool used = false;

        foreach (GameObject receiver in m_inputReceivers) {
            bool? result = receiver.GetComponent<IMetaSceneInputReceiver>()?.OnHoldTapBegin(gesture);
            if (result ?? false) used = true;
        }

        return used;
    }

    public bool SendOnHoldTapShortEnd() {
        bool used = false;

        foreach (GameObject receiver in m_inputReceivers) {
            // The short hold end goes to the receivers' general OnHoldTapEnd handler.
            bool? result = receiver.GetComponent<IMetaSceneInputReceiver>()?.OnHoldTapEnd();
            if (result ?? false) used = true;
        }

        return used;
    }
}

/// <summary>
/// Serializable so that fields of this event type, carrying the gesture and the collider, can be
/// set up in the Unity inspector.
/// </summary>
[Serializable]
public class GestureUnityEvent : UnityEvent<GestureRecognizer, MetaSceneInputCollider> {
}
