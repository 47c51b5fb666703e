using System.Collections.Generic;
using UnityEngine;

namespace AM.Utils
{
	/// <summary>
	/// Class that controls input.
	/// </summary>
	public class InputManager : Singleton<InputManager>
	{
		/// <summary>
		/// Cancel handlers.
		/// Handlers are ordered by priority, the last one in the collection is processed first
		/// when Back (Esc) button is pressed.
		/// </summary>
		private readonly List<IInputCancelHandler> m_CancelHandlers = new List<IInputCancelHandler>();

		/// <summary>
		/// Adds a cancel handler.
		/// </summary>
		public static void AddCancelHandler(IInputCancelHandler handler)
		{
			// During quit the singleton may already be gone, and reaching it here could recreate
			// it.
			if (Singleton.IsApplicationQuiting) {
				return;
			}

			// Calculate new handler's priority
			int handlerPriority = GetPriority(handler);
			List<IInputCancelHandler> handlersList = EarlyInstance.m_CancelHandlers;

			// Inserting before the first handler of higher priority keeps the list sorted
			// ascending and places equal priorities after existing ones, so the newest of a
			// priority is asked first.
			int insertIndex = handlersList.FindIndex(h => GetPriority(h) > handlerPriority);
			if (insertIndex < 0) {
				handlersList.Add(handler);
			} else {
				handlersList.Insert(insertIndex, handler);
			}
		}

		public static void RemCancelHandler(IInputCancelHandler handler)
		{
			if (Singleton.IsApplicationQuiting) {
				return;
			}

			// Removing a handler that is not in the list does nothing.
			EarlyInstance.m_CancelHandlers.Remove(handler);
		}

		/// <summary>
		/// Gets the priority of given handler.
		/// Handler can receive priority from IInputCancelPriorityHandler interface.
		/// </summary>
		private static int GetPriority(IInputCancelHandler handler)
		{
			if (handler is IInputCancelPriorityHandler ipr) {
				return ipr.GetCancelPriority();
			}

			// Handlers without the priority interface all share priority zero.
			return 0;
		}

		#region Singleton

		protected override void OnAfterInitialize()
		{
			base.OnAfterInitialize();
			Cheats.AddCheats(this);
		}

		protected override void OnWillFinalize()
		{
			base.OnWillFinalize();
			Cheats.RemCheats(this);
		}

		#endregion

		#region Mono

		private void Update()
		{
			if (UnityEngine.Input.GetButtonDown("Cancel")) {
				this.InvokeCancelHandler();
			}
		}

		/// <summary>
		/// Handler for cancel command (Back on Android, Esc on PC).
		/// </summary>
		private bool InvokeCancelHandler()
		{
			// Check input blocker
			if (Singleton<InputBlocker>.Initialized && Singleton<InputBlocker>.Instance.IsBlocked) {
				// Reporting the cancel as handled while input is blocked keeps any handler from
				// running.
				return true;
			}

			// Invoke only one handler, first while iterating from the end of the handlers list
			for (int i = this.m_CancelHandlers.Count; i > 0; i--) {
				// Iteration runs from the highest priority down and stops at the first handler
				// that returns true, so at most one handler consumes the key.
				if (this.m_CancelHandlers[i - 1].OnCancel()) {
					return true;
				}
			}

			// False means no handler took the cancel.
			return false;
		}

		[Cheat(Name = "Back", Category = "Input")]
		private void CheatCancelKey()
		{
			this.InvokeCancelHandler();
		}

		#endregion
	}
}
