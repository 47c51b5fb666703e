/*
 * Converts a Unity Gradient to and from plain [Serializable] structs, so its alpha keys, color
 * keys and blend mode can be stored as ordinary fields. From builds a snapshot from an existing
 * gradient, and To writes that snapshot back into a gradient.
 */
using System;
using UnityEngine;

[Serializable]
public struct SerializableGradient {
    /// <summary>
    /// Time and alpha of one alpha key, as plain fields.
    /// </summary>
    [Serializable]
    public struct SerializableGradientAlphaKey {
        public float alpha;
        public float time;
    }

    /// <summary>
    /// Time and color of one color key, as plain fields.
    /// </summary>
    [Serializable]
    public struct SerializableGradientColorKey {
        public Color color;
        public float time;
    }

    public SerializableGradientAlphaKey[] alphaKeys;
    public SerializableGradientColorKey[] colorKeys;
    public GradientMode mode;
    
    /// <summary>
    /// Copies the keys in the same count and order as in g, which must not be null.
    /// </summary>
    public static SerializableGradient From(Gradient g) {
        SerializableGradient sg = new SerializableGradient();
        sg.alphaKeys = new SerializableGradientAlphaKey[g.alphaKeys.Length];

        for (int i = 0; i < g.alphaKeys.Length; i++) {
            sg.alphaKeys[i] = new SerializableGradientAlphaKey();
            sg.alphaKeys[i].alpha = g.alphaKeys[i].alpha;
            sg.alphaKeys[i].time = g.alphaKeys[i].time;
        }

        sg.colorKeys = new SerializableGradientColorKey[g.colorKeys.Length];

        for (int i = 0; i < g.colorKeys.Length; i++) {
            sg.colorKeys[i] = new SerializableGradientColorKey();
            sg.colorKeys[i].color = g.colorKeys[i].color;
            sg.colorKeys[i].time = g.colorKeys[i].time;
        }

        sg.mode = g.mode;

        return sg;
    }

    /// <summary>
    /// Fills the given gradient, or a new one when g is null, and returns it; keys already in g are
    /// replaced, not merged. Precondition: both key arrays are set, because a default struct has
    /// null arrays and Length then throws.
    /// </summary>
    public Gradient To(Gradient g) {
        if (g == null) {
            g = new Gradient();
        }

        GradientAlphaKey[] aKey = new GradientAlphaKey[alphaKeys.Length];

        for (int i = 0; i < alphaKeys.Length; i++) {
            aKey[i] = new GradientAlphaKey(alphaKeys[i].alpha, alphaKeys[i].time);
        }

        g.alphaKeys = aKey;

        GradientColorKey[] cKey = new GradientColorKey[colorKeys.Length];

        for (int i = 0; i < colorKeys.Length; i++) {
            cKey[i] = new GradientColorKey(colorKeys[i].color, colorKeys[i].time);
        }

        g.colorKeys = cKey;

        g.mode = mode;

        return g;
    }
}
