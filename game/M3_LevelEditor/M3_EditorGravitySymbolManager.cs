/*
 * Maps gravity directions to prefabs set in the inspector as direction and prefab pairs.
 * GetDirectionPrefab returns the prefab of the first pair matching a direction, or null when none
 * matches.
 */
using System.Collections.Generic;
using UnityEngine;

namespace M3_LevelEditor
{
    public class M3_EditorGravitySymbolManager : MonoBehaviour
    {
        [SerializeField] List<M3_EditorGravitySymbol> m_symbols;

        public GameObject GetDirectionPrefab(M3_Utils.Direction dir)
        {
            M3_EditorGravitySymbol symbol = m_symbols.Find(x => x.direction == dir);
            return symbol?.prefab;
        }
    }

    [System.Serializable]
    public class M3_EditorGravitySymbol
    {
        public GameObject prefab;
        public M3_Utils.Direction direction;
    }
}
