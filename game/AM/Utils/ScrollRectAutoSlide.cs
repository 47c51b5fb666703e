/*
 * Repeatedly scrolls a ScrollRect along one axis from normalized position 1 down to its end,
 * pausing before and after each pass, then jumps back to 1. One coroutine runs the cycle;
 * StartSliding stops any running one first, so enabling or ending a drag restarts the cycle from
 * its start delay, while dragging or disabling stops it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AM.Utils
{
	[RequireComponent(typeof(ScrollRect))]
	public class ScrollRectAutoSlide : MonoBehaviour, IDragHandler, IEndDragHandler
	{
		private enum SlideType
		{
			Horizontal,
			Vertical
		}

		[SerializeField]
		private SlideType m_slideType;

		[SerializeField]
		private float m_startDelay = 1f;

		[SerializeField]
		private float m_endDelay = 1f;

		[SerializeField]
		private float m_scrollingSpeed = 50f;

		private ScrollRect m_scrollRect;
		private ScrollRect ScrollRect {
			get {
				if (!m_scrollRect) {
					return m_scrollRect = GetComponent<ScrollRect>();
				}
				return m_scrollRect;
			}
		}

		private Coroutine m_coroutine;

		private float SlidePosition {
			get {
				return m_slideType == SlideType.Horizontal ? ScrollRect.horizontalNormalizedPosition : ScrollRect.verticalNormalizedPosition;
			}
			set {
				if (m_slideType == SlideType.Horizontal) {
					ScrollRect.horizontalNormalizedPosition = value;
				} else {
					ScrollRect.verticalNormalizedPosition = value;
				}
			}
		}

		private void OnEnable()
		{
			// Clearing leftover velocity before jumping to position 1 keeps the content from
			// drifting off the start.
			ScrollRect.velocity = new Vector2(0, 0);
			SlidePosition = 1;
			StartSliding();
		}

		private void OnDisable()
		{
			StopSliding();
		}

		public void OnDrag(PointerEventData eventData)
		{
			StopSliding();
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			StartSliding();
		}

		private void StartSliding()
		{
			StopSliding();
			m_coroutine = StartCoroutine(SlidingCoroutine());
		}

		private void StopSliding()
		{
			if (m_coroutine != null) {
				StopCoroutine(m_coroutine);
				m_coroutine = null;
			}
		}

		private IEnumerator SlidingCoroutine()
		{
			while (true) {
				yield return new WaitForSeconds(m_startDelay);

				// The loop checks the position along the slide axis, so each mode ends when its
				// own position reaches the end.
				while (SlidePosition >= 0.0001f) {
					// A position at or above 1 is pulled just below it before the velocity is set
					// for this frame.
					if (SlidePosition >= 1f) {
						SlidePosition = 0.9999f;
					}

					// Positive velocity moves content along the slide axis, which lowers its
					// position until the end is reached.
					ScrollRect.velocity = m_slideType == SlideType.Horizontal ? new Vector2(m_scrollingSpeed, 0) : new Vector2(0, m_scrollingSpeed);
					// Yielding one frame lets ScrollRect move the content before the position is
					// checked again; setting the velocity on every pass keeps it at
					// m_scrollingSpeed.
					yield return null;
				}

				ScrollRect.velocity = new Vector2(0, 0);
				yield return new WaitForSeconds(m_endDelay);
				// The content jumps straight back to the start, and the outer loop waits the start
				// delay again.
				SlidePosition = 1;
			}
		}
	}
}
