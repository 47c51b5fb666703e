/*
 * Selection marker that copies a field's index and moves to that field's world position when Init
 * is called.
 */
using UnityEngine;

namespace M3_LevelEditor
{
    public class M3_EditorFieldSelection : MonoBehaviour
    {
        public int Index { get; private set; }

        public void Init(M3_EditorField field)
        {
            Index = field.Index;
            transform.position = field.WorldPosition;
        }
    }
}
