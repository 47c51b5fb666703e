/*
 * Wires optional previous and next buttons to a ScrollRectSnap. A click rounds the current
 * fractional snap index and snaps one step on that axis, and every scroll change enables or
 * disables the buttons depending on whether a further snap lies in that direction.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace AM.Utils
{
    [RequireComponent(typeof(ScrollRectSnap))]
    public class ScrollRectSnapButtons : MonoBehaviour
    {
        [SerializeField]
        private Button m_horizontalPrevButton;
        [SerializeField]
        private Button m_horizontalNextButton;
        [SerializeField]
        private Button m_verticalPrevButton;
        [SerializeField]
        private Button m_verticalNextButton;
        private ScrollRectSnap m_ScrollRectSnap;

        private void Awake()
        {
            m_ScrollRectSnap = GetComponent<ScrollRectSnap>();
            // Works because ScrollRectSnap requires a ScrollRect on the same object; button states
            // refresh only when the scroll value changes, not at startup.
            GetComponent<ScrollRect>().onValueChanged.AddListener(OnScrollChanged);
            
            if (m_horizontalPrevButton)
            {
                m_horizontalPrevButton.onClick.AddListener(HorizontalPrev);
            }
            if (m_horizontalNextButton)
            {
                m_horizontalNextButton.onClick.AddListener(HorizontalNext);
            }
            if (m_verticalPrevButton)
            {
                m_verticalPrevButton.onClick.AddListener(VerticalPrev);
            }
            if (m_verticalNextButton)
            {
                m_verticalNextButton.onClick.AddListener(VerticalNext);
            }
        }

        /// <summary>
        /// A 0.9 margin lets a position just short of an end snap count as there. Example: with 4
        /// snaps next stays enabled below 2.1, so at 2.05 it is enabled and at 2.2 disabled; prev
        /// needs an index above 0.9.
        /// </summary>
        private void OnScrollChanged(Vector2 normalizedPos)
        {
            if (m_ScrollRectSnap == null)
                return;
            var index = m_ScrollRectSnap.CalculateHorizontalSnapIndex();
            if(m_horizontalPrevButton)
            {
                m_horizontalPrevButton.interactable = index > 0.9f;
            }
            if (m_horizontalNextButton)
            {
                m_horizontalNextButton.interactable = index < m_ScrollRectSnap.HorizontalSnaps.Count - 1.9f;
            }
            index = m_ScrollRectSnap.CalculateVerticalSnapIndex();
            if (m_verticalPrevButton)
            {
                m_verticalPrevButton.interactable = index > 0.9f;
            }
            if (m_verticalNextButton)
            {
                m_verticalNextButton.interactable = index < m_ScrollRectSnap.VerticalSnaps.Count - 1.9f;
            }
        }

        /// <summary>
        /// Rounding treats the nearest snap as the current one, so index 1.4 snaps to 0 and 1.6
        /// snaps to 1; at index 0 nothing happens.
        /// </summary>
        private void HorizontalPrev()
        {
            if (m_ScrollRectSnap.horizontalAllowed)
            {
                int target = Mathf.RoundToInt(m_ScrollRectSnap.CalculateHorizontalSnapIndex());
                if (target > 0)
                {
                    m_ScrollRectSnap.SnapToIndexHorizontal(target - 1);
                }
            }
        }

        /// <summary>
        /// Stops at the last snap, so with 4 snaps a rounded index of 3 does nothing.
        /// </summary>
        private void HorizontalNext()
        {
            if (m_ScrollRectSnap.horizontalAllowed)
            {
                int target = Mathf.RoundToInt(m_ScrollRectSnap.CalculateHorizontalSnapIndex());
                if (target < m_ScrollRectSnap.HorizontalSnaps.Count - 1)
                {
                    m_ScrollRectSnap.SnapToIndexHorizontal(target + 1);
                }
            }
        }

        /// <summary>
        /// Same stepping as HorizontalPrev, but SnapToIndexVertical jumps instead of easing.
        /// </summary>
        private void VerticalPrev()
        {
            if (m_ScrollRectSnap.verticalAllowed)
            {
                int target = Mathf.RoundToInt(m_ScrollRectSnap.CalculateVerticalSnapIndex());
                if (target > 0)
                {
                    m_ScrollRectSnap.SnapToIndexVertical(target - 1);
                }
            }
        }

        private void VerticalNext()
        {
            if (m_ScrollRectSnap.verticalAllowed)
            {
                int target = Mathf.RoundToInt(m_ScrollRectSnap.CalculateVerticalSnapIndex());
                if (target < m_ScrollRectSnap.VerticalSnaps.Count - 1)
                {
                    m_ScrollRectSnap.SnapToIndexVertical(target + 1);
                }
            }
        }
    }
}
