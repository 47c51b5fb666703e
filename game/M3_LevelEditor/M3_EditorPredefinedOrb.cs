/*
 * A cell in the predefined-orbs grid. It raises OnEditorPredefinedOrbPointerDown with itself when
 * pressed, or when the pointer enters it with the left button held, so dragging across cells
 * paints them. SetImageColor tints the Image component that the cell requires.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace M3_LevelEditor
{
    [RequireComponent(typeof(Image))]
    public class M3_EditorPredefinedOrb : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler
    {
        [Serializable]
        public class UnityEventPredefinedOrb : UnityEvent<M3_EditorPredefinedOrb>
        {
        }

        private Image m_image;
        public UnityEventPredefinedOrb OnEditorPredefinedOrbPointerDown;

        public void OnPointerDown(PointerEventData eventData)
        {
            OnEditorPredefinedOrbPointerDown.Invoke(this);
        }

        public void SetImageColor(Color color)
        {
            // The Image is looked up on first use and then cached.
            if(m_image == null)
                m_image = GetComponent<Image>();
            
            m_image.color = color;
        }

        // Инвокнуть события при движении мышки по орбам с нажатой ЛКМ
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (Input.GetMouseButton(0)) // если зажата ЛКМ
                OnEditorPredefinedOrbPointerDown.Invoke(this);
        }
    }
}
