using UnityEngine;

namespace AM
{
    /// <summary>
    /// Use within any prefab you want to not be destoyed in scene into runmode.
    /// Destroys game objects in edit mode. Just for convenience when working with special prefabs (e.g. auto destroy) in editor mode.
    /// </summary>
    [ExecuteInEditMode]
    public class DestroyIfEditor : MonoBehaviour
    {
        private void OnApplicationQuit() { }

        /// <summary>
        /// ExecuteInEditMode makes these run in the editor, where the object is destroyed
        /// immediately. OnDrawGizmos also catches scene repaints in which Update does not run.
        /// </summary>
        private void Update() {
            if (!Application.isPlaying) {
                DestroyImmediate(gameObject);
            }
        }

        private void OnDrawGizmos() {
            if (!Application.isPlaying) {
                DestroyImmediate(gameObject);
            }
        }
    }
}
