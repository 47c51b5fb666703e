/*
 * One row in the melon list. It stores an id and a size, shows them as text such as "3" and "2x3",
 * and exposes a rotate toggle. Init sets the toggle on, and SetId renumbers the row when an
 * earlier row is removed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace M3_LevelEditor
{
    public class M3_EditorMelonListElement : MonoBehaviour
    {
        [SerializeField]
        public Button removeButton = default;

        [SerializeField]
        private int m_id = default;

        [SerializeField]
        private Text m_idText = default;

        [SerializeField]
        private Text m_sizeText = default;

        [SerializeField]
        private Toggle m_allowRotate = default;

        /// <summary>
        /// The size is kept as a value, because the size text is only for display.
        /// </summary>
        private Vector2Int m_melonSize;

        public void Init(int id, Vector2Int size)
        {
            m_id = id;
            m_idText.text = id.ToString();

            m_melonSize = size;
            m_sizeText.text = $"{size.x}x{size.y}";

            m_allowRotate.isOn = true;
        }

        public void SetAllowRotate(bool allowRotate)
        {
            m_allowRotate.isOn = allowRotate;
        }

        public void SetId(int newId)
        {
            m_id = newId;
            m_idText.text = newId.ToString();
        }

        public Vector2Int GetSize()
        {
            return m_melonSize;
        }

        public bool GetAllowRotate()
        {
            return m_allowRotate.isOn;
        }

        public int GetId()
        {
            return m_id;
        }
    }
}
