using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using AM.Extensions;

namespace AM.Utils
{
	/// <summary>
	/// Component that allows handling click and holding.
	/// </summary>
	[RequireComponent(typeof(Button))]
	public class ButtonEventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		/// <summary>
		/// Time in seconds that must elapse between OnDown and OnUp to trigger hold action.
		/// </summary>
		[Range(0.1f, 2.0f), SerializeField]
		private float m_holdTime = 0.5f;

		/// <summary>
		/// Time in seconds that must elapse between two clicks to trigger double click action.
		/// </summary>
		[Range(0.1f, 2.0f), SerializeField]
		private float m_doubleClickTime = 0.75f;

		public bool IsHoldEnabled = true;

		/// <summary>
		/// Event invoked when button has been held.
		/// </summary>
		public event Action OnHold;

		/// <summary>
		/// Event invoked when button has been clicked.
		/// </summary>
		public event Action OnClick;

		/// <summary>
		/// Event invoked when button has been double clicked.
		/// </summary>
		public event Action OnDoubleClick;

		/// <summary>
		/// Task / coroutine which waits required time.
		/// </summary>
		private Coroutine m_pressTimer;

		/// <summary>
		/// Whether the hold action fired during the current press.
		/// </summary>
		private bool m_holdFired;

		/// <summary>
		/// Time of last click.
		/// </summary>
		private int m_lastClickTime;

		public void OnPointerDown(PointerEventData eventData)
		{
			this.m_holdFired = false;

			// A press soon after the previous release is treated as a possible double click and
			// starts no hold timer. Example: 0.75 s gives a 750 ms window.
			if (Environment.TickCount - this.m_lastClickTime < Mathf.RoundToInt(this.m_doubleClickTime * 1000.0f)) {
				return;
			}

			if (!this.IsHoldEnabled) {
				return;
			}

			this.m_pressTimer = this.InvokeAction(this.m_holdTime, () => {
				// Clearing the timer and setting the flag before invoking lets OnPointerUp know the hold already fired;
				// only a hold that someone handles replaces the click.
				this.m_pressTimer = null;
				this.m_holdFired = this.OnHold != null;

				if (this.OnHold != null) {
					this.OnHold();
				}
			});
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if (this.m_pressTimer != null) {
				this.StopCoroutine(this.m_pressTimer);
				this.m_pressTimer = null;
			}

			// Drags and presses that left the button fire no click.
			if (eventData.eligibleForClick && !eventData.dragging && !this.m_holdFired) {
				// Without a double-click subscriber, a quick second click is reported as a normal
				// click.
				if (Environment.TickCount - this.m_lastClickTime < Mathf.RoundToInt(this.m_doubleClickTime * 1000.0f) && this.OnDoubleClick != null) {
					this.OnDoubleClick();
				} else {
					if (this.OnClick != null) {
						this.OnClick();
					}
				}
			}

			// The time is stamped on every release, including drags, and TickCount is in
			// milliseconds.
			this.m_lastClickTime = Environment.TickCount;
		}
	}
}
