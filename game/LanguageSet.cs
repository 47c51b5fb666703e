/*
 * Serializable key and value string pair, editable in the Unity inspector.
 */
using UnityEngine;

[System.Serializable]
public struct LanguageSet
{
    public string key;

    public string value;
}
