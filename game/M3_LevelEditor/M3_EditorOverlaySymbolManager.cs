/*
 * Returns an overlay prefab by a 1-based value: 1 gives the first array entry, while 0, negatives
 * and values past the array length give null.
 */
using UnityEngine;

namespace M3_LevelEditor
{
    public class M3_EditorOverlaySymbolManager : MonoBehaviour
    {
        [SerializeField] GameObject[] m_overlayPrefabs;

        public GameObject GetOverlayPrefab(int overlayValue)
        {
            if (overlayValue > 0 && overlayValue <= (m_overlayPrefabs.Length)) return m_overlayPrefabs[overlayValue-1];
            return null;
        }
    }
}
