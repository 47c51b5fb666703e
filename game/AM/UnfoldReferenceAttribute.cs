using UnityEngine;

namespace AM
{
    /// <summary>
    /// Attribute marks an UnityEngine.Object field to be drawn without object selection field.
    /// </summary>
    public class UnfoldReferenceAttribute : PropertyAttribute
    {
        public UnfoldReferenceAttribute() : base() { }
    }
}
