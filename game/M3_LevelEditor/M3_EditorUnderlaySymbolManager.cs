/*
 * Maps a 1-based underlay value to its editor prefab.
 */
using UnityEngine;

namespace M3_LevelEditor
{
    public class M3_EditorUnderlaySymbolManager : MonoBehaviour
    {
        [SerializeField] private GameObject[] m_underlayPrefabs;

        public GameObject GetUnderlayPrefab(int underlayValue)
        {
            // With three prefabs, value 3 gives index 2, while 0, negatives and 4 give null.
            if (underlayValue > 0 && underlayValue <= m_underlayPrefabs.Length)
                return m_underlayPrefabs[underlayValue - 1];
            return null;
        }
    }
}
