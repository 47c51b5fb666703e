/*
 * A ScrollRect that hands a drag to a parent ScrollRect when the drag's first movement is mostly
 * along an axis this one cannot scroll. OnBeginDrag decides once per drag and stores it in
 * m_Rerouting; OnDrag and OnEndDrag follow that choice, and OnEndDrag clears it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AM.Utils
{
	/// <summary>
	/// Scroll rect that when nestes within another scroll rect redirects unneeded dragging to it.
	/// For example Vertical scroll rect is nested within horizontal.
	/// </summary>
	public class ScrollRectNested : ScrollRect
	{
		[SerializeField]
		private ScrollRect m_ParentScrollRect;

		private bool m_Rerouting;

		public bool rerouting { 
			get { 
				return m_Rerouting; 
			} 
		}

		public ScrollRect parentScrollRect { 
			get { 
				return m_ParentScrollRect; 
			} 
		}

		public ScrollRect parentScrollRectIfRerouting { 
			get { 
				return m_Rerouting ? m_ParentScrollRect : null; 
			} 
		}

		#region Mono

		/// <summary>
		/// Assigns parent scroll rect if there is no assigned already.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			if (null == m_ParentScrollRect && transform.parent) {
				// Searching from the parent transform keeps GetComponentInParent from returning
				// this ScrollRect itself.
				m_ParentScrollRect = transform.parent.GetComponentInParent<ScrollRect>();
			}
		}

		#endregion

		#region ScrollRect

		public override void OnInitializePotentialDrag(PointerEventData eventData)
		{
			if (m_ParentScrollRect != null) {
				// The parent is prepared for every potential drag, because whether it receives the
				// drag is only decided in OnBeginDrag.
				m_ParentScrollRect.OnInitializePotentialDrag(eventData);
			}
			base.OnInitializePotentialDrag(eventData);
		}

		public override void OnDrag(PointerEventData eventData)
		{
			if (m_Rerouting) {
				// With no parent, a rerouted drag is dropped and neither scroll rect moves.
				if (m_ParentScrollRect != null) {
					m_ParentScrollRect.OnDrag(eventData);
				}
			} else {
				base.OnDrag(eventData);
			}
		}

		public override void OnBeginDrag(PointerEventData eventData)
		{
			// For a vertical-only child, a first delta of (5, 2) goes to the parent while (2, 5)
			// scrolls the child; equal magnitudes are never rerouted.
			if (!horizontal && Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y)) {
				m_Rerouting = true;
			} else if (!vertical && Mathf.Abs(eventData.delta.x) < Mathf.Abs(eventData.delta.y)) {
				m_Rerouting = true;
			} else {
				m_Rerouting = false;
			}
			if (m_Rerouting) {
				if (m_ParentScrollRect != null) {
					m_ParentScrollRect.OnBeginDrag(eventData);
				}
			} else {
				base.OnBeginDrag(eventData);
			}
		}

		public override void OnEndDrag(PointerEventData eventData)
		{
			if (m_Rerouting) {
				if (m_ParentScrollRect != null) {
					m_ParentScrollRect.OnEndDrag(eventData);
				}
			} else {
				base.OnEndDrag(eventData);
			}
			m_Rerouting = false;
		}

		#endregion
	}
}
