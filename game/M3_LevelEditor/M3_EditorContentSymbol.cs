/*
 * Marks a child object with a symbol kind and color for symbol lookup.
 */
using UnityEngine;

namespace M3_LevelEditor
{
    public class M3_EditorContentSymbol : MonoBehaviour
    {
        public SymbolKind kind;
        public int color;
    }
}
