using System;
using System.Collections;

using AM.Utils;

using UnityEngine;
using UnityEngine.UI;

namespace AM.WindowSystem
{
	/// <summary>
	/// Base of every window. WindowManager makes it, sets its context and drives it through its
	/// states: Initializing (WindowBeforeOpen, before the window's Start), Opening (OnWindowOpening,
	/// then WindowOpeningAnim when animated), Opened (OnWindowOpened, onOpened, once Start has run), Closing (OnWindowClosing, then WindowClosingAnim when animated) and Closed
	/// (OnWindowClosed), after which the window is destroyed. A window destroyed before it has
	/// closed ends Terminated, without OnWindowClosed. The hooks do nothing here, so an override
	/// need not call its base.
	/// From the moment it is opened until it is closed the window is an InputManager cancel
	/// handler: the back key reaches OnCancel, which closes an opened window.
	/// </summary>
	[RequireComponent(typeof(Canvas))]
	public abstract class Window : MonoBehaviour, IInputCancelHandler
	{
		public enum State
		{
			Initializing,
			Opening,
			Opened,
			Closing,
			Closed,
			Terminated,

			// Other names callers use for the states above.
			Open = Opened,
			OPENED = Opened,
			Shown = Opened,
			Active = Opened,
			CLOSED = Closed
		}

		/// <summary>
		/// Each one closes the window when clicked (as CloseWindow()).
		/// </summary>
		[SerializeField]
		protected Button[] CloseButtons;

		/// <summary>
		/// The context the window was opened with.
		/// </summary>
		public object context { get; internal set; }

		public State state { get; internal set; }

		/// <summary>
		/// Set by a window that the pop-up queue should not wait for while it is on top.
		/// </summary>
		public bool ignoredByQueue { get; set; }

		/// <summary>
		/// Raised after OnWindowOpened, each time the window reaches Opened.
		/// </summary>
		public event Action<Window> onOpened;

		protected virtual void Start() { }

		/// <summary>
		/// Runs while the window is Initializing; opening waits for the routine it returns.
		/// </summary>
		public virtual IEnumerator WindowBeforeOpen()
		{
			return null;
		}

		public virtual IEnumerator WindowOpeningAnim()
		{
			return null;
		}

		public virtual IEnumerator WindowClosingAnim()
		{
			return null;
		}

		public virtual void OnWindowOpening() { }

		public virtual void OnWindowOpened() { }

		public virtual void OnWindowClosing() { }

		public virtual void OnWindowClosed() { }

		/// <summary>
		/// The back key. Closes the window when it is opened; returns true, so the key goes no
		/// further, also while the window is still opening or already closing.
		/// </summary>
		public virtual bool OnCancel()
		{
			if (state == State.Opened)
			{
				CloseWindow();
			}
			return true;
		}

		public void CloseWindow()
		{
			CloseWindow(null, true);
		}

		protected void CloseWindow(object returnValue)
		{
			CloseWindow(returnValue, true);
		}

		/// <summary>
		/// Closes without the closing animation.
		/// </summary>
		protected void CloseWindowInstant()
		{
			CloseWindow(null, false);
		}

		/// <summary>
		/// Every close of the window itself comes here. returnValue goes to the result callback
		/// given to OpenWindow.
		/// </summary>
		protected virtual void CloseWindow(object returnValue, bool animate)
		{
			WindowManager.Instance.CloseWindow(this, returnValue, animate);
		}

		internal void AttachCloseButtons()
		{
			if (CloseButtons == null) return;
			for (int i = 0; i < CloseButtons.Length; i++)
			{
				if (CloseButtons[i])
				{
					CloseButtons[i].onClick.AddListener(CloseWindow);
				}
			}
		}

		internal void RaiseOpened()
		{
			if (onOpened != null)
			{
				onOpened.Invoke(this);
			}
		}
	}
}
