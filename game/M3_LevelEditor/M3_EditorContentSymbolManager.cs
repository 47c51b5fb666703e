/*
 * Looks up content symbol components under this object by kind and color. Awake gathers them once.
 * FindSymbol returns an exact kind-and-color match, else the first symbol of that kind with a
 * negative color, else null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace M3_LevelEditor
{
    public class M3_EditorContentSymbolManager : MonoBehaviour
    {
        List<M3_EditorContentSymbol> m_symbols;
        public void Awake()
        {
            m_symbols = new List<M3_EditorContentSymbol>();
            GetComponentsInChildren(m_symbols);
        }

        public M3_EditorContentSymbol FindSymbol(SymbolKind kind, int color)
        {
            M3_EditorContentSymbol symbol = m_symbols.Find(x => x.kind == kind && x.color == color);
            if (symbol == null)
            {
                symbol = m_symbols.Find(x => x.kind == kind && x.color<0);
            }
            return symbol;
        }
    }
}
