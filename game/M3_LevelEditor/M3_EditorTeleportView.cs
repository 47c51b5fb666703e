/*
 * An editor marker for a teleport cell. It shows one or several teleport indexes as text and hides
 * whichever of the start or end graphics doesn't apply.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace M3_LevelEditor
{
    public class M3_EditorTeleportView : MonoBehaviour
    {
        [SerializeField] TextMeshPro m_text;
        [SerializeField] GameObject start;
        [SerializeField] GameObject end;

        public void SetView(int teleportIndex, bool isStart)
        {
            m_text.text = teleportIndex.ToString();
            SetColor(isStart);
        }

        public void SetView(List<int> teleportIndexes, bool isStart)
        {
            // Indexes 2 and 5 show as "2, 5".
            m_text.text = string.Join(", ", teleportIndexes);
            SetColor(isStart);
        }

        /// <summary>
        /// Hides the end graphic for a start and the start graphic for an end; the other graphic is
        /// left as it is.
        /// </summary>
        private void SetColor(bool isStart)
        {
            if (isStart)
            {
                end.gameObject.SetActive(false);
            }
            else
            {
                start.gameObject.SetActive(false);
            }
        }
    }
}
