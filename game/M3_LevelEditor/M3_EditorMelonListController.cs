/*
 * Keeps the list of melon rows. Each row is a prefab instance under m_elementsParent that holds a
 * size and a rotate flag. A row's id is its 1-based position in m_melonList. Removing a row
 * renumbers the rows after it and rebinds their remove buttons, so each button removes its row's
 * current position. RevertMelonList rebuilds the rows from the level's m_melons and m_allowRotate
 * lists. The Get methods return sizes, flags and ids in list order, and the events report a
 * removed id or a full clear.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace M3_LevelEditor
{
    [Serializable]
    public class IntUnityEvent : UnityEvent<int> { }

    public class M3_EditorMelonListController : MonoBehaviour
    {
        [SerializeField]
        private Transform m_elementsParent = default;

        [SerializeField]
        private M3_EditorMelonListElement m_elementPrefab = default;

        [SerializeField]
        private List<M3_EditorMelonListElement> m_melonList = default;

        /// <summary>
        /// The melon sizes offered by CreateMelon(int), chosen by index.
        /// </summary>
        [SerializeField]
        private List<Vector2Int> melonKinds = default;

        public IntUnityEvent OnMelonRemoved;
        public UnityEvent OnMelonListCleared;

        public void RevertMelonList(M3_LevelLoader loader)
        {
            // A fresh list is used because Destroy only takes effect at the end of the frame, and
            // the old children must not be counted as rows.
            m_melonList = new List<M3_EditorMelonListElement>();
            if (m_elementsParent.childCount > 0)
            {
                foreach (Transform child in m_elementsParent)
                {
                    Destroy(child.gameObject);
                }
            }

            List<Vector2Int> loaderMelons = loader.Match3Level.m_levelData.m_melons;
            List<bool> loaderAllowRotate = loader.Match3Level.m_levelData.m_allowRotate;
            for (int i = 0; i < loaderMelons.Count; i++)
            {
                CreateMelon(loaderMelons[i]);
            }

            // Rotate flags are matched to melons by index. Melons beyond the end of the flag list
            // keep the true set in Init, and extra flags are ignored.
            for (int i = 0; i < m_melonList.Count; i++)
            {
                if (i < loaderAllowRotate.Count)
                {
                    m_melonList[i].SetAllowRotate(loaderAllowRotate[i]);
                }
            }
        }

        /// <summary>
        /// The id is 1-based. With rows 1, 2 and 3, removing 2 deletes index 1, and the former row
        /// 3 becomes row 2 and removes position 2. OnMelonRemoved receives the id the row had when
        /// it was removed.
        /// </summary>
        public void RemoveMelon(int id)
        {
            Destroy(m_melonList[id - 1].gameObject);
            m_melonList.RemoveAt(id - 1);
            UpdateMelonIds(id - 1);
            OnMelonRemoved.Invoke(id);
        }

        private void UpdateMelonIds(int firstToChange)
        {
            for (int i = firstToChange; i < m_melonList.Count; i++)
            {
				// newId is declared inside the loop so that each listener captures its own value
				// rather than the final one.
				int newId = i+1;
                m_melonList[i].SetId(newId);
                // Drops the listener that still held the old id. Only runtime listeners are
                // removed, so listeners set up in the Inspector would stay.
                m_melonList[i].removeButton.onClick.RemoveAllListeners();
                m_melonList[i].removeButton.onClick.AddListener(() => { RemoveMelon(newId); });
            }
        }

        /// <summary>
        /// The new row's id is the list count after the add, which is its 1-based position.
        /// </summary>
        public void CreateMelon(Vector2Int size)
        {
            var newElement = Instantiate(m_elementPrefab, m_elementsParent);
            m_melonList.Add(newElement);
            newElement.Init(m_melonList.Count, size);
            // Copied into a local so the button keeps this id until UpdateMelonIds rebinds it.
            int melonId = m_melonList.Count;
            newElement.removeButton.onClick.AddListener(() => { RemoveMelon(melonId); });
        }

        public List<Vector2Int> GetMelonsList()
        {
            List<Vector2Int> allMelons = new List<Vector2Int>();
            foreach (M3_EditorMelonListElement row in m_melonList)
            {
                allMelons.Add(row.GetSize());
            }

            return allMelons;
        }

        public List<bool> GetAllowRotate()
        {
            List<bool> allowRotate = new List<bool>();
            foreach (M3_EditorMelonListElement row in m_melonList)
            {
                allowRotate.Add(row.GetAllowRotate());
            }

            return allowRotate;
        }

        public void CreateMelon(int melonKindIndex)
        {
            CreateMelon(melonKinds[melonKindIndex]);
        }

        public void ClearMelonList()
        {
            m_melonList.Clear();
            foreach (Transform child in m_elementsParent)
            {
                Destroy(child.gameObject);
            }
            OnMelonListCleared.Invoke();
        }

        public List<int> GetMelonIds()
        {
            List<int> melonIds = new List<int>();
            foreach (M3_EditorMelonListElement element in m_melonList)
            {
                melonIds.Add(element.GetId());
            }

            return melonIds;
        }

        /// <summary>
        /// Valid ids run from 1 to the row count.
        /// </summary>
        public bool MelonExists(int melonId) => melonId > 0 && melonId <= m_melonList.Count;
    }
}
