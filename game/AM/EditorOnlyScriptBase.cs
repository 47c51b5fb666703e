using UnityEngine;

namespace AM
{
    /// <summary>
    /// Base of components that only serve the editor (markers and scene-view helpers).
    /// </summary>
    public abstract class EditorOnlyScriptBase : MonoBehaviour
    {
    }
}
