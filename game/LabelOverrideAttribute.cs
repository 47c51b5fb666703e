/*
 * Property attribute that carries a replacement label string for a serialized field.
 */
using UnityEngine;

public class LabelOverrideAttribute : PropertyAttribute
{
    public string label;

    public LabelOverrideAttribute(string label) {
        this.label = label;
    }
}
