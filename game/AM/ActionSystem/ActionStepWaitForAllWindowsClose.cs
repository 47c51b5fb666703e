/*
 * Finishes only once no window is open, optionally waiting first for the window queue to go idle.
 * The queue manager is initialized and awaited only when m_windowQueueMustBeEmpty is set.
 */
using System.Collections;
using AM.WindowSystem;
using UnityEngine;

namespace AM.ActionSystem
{
    public class ActionStepWaitForAllWindowsClose : ActionStep
    {
        #region STEP METHODS

        [SerializeField]
        private bool m_windowQueueMustBeEmpty = true;

        protected override IEnumerator OnInitialize()
        {
            yield return WindowManager.WaitUntilInitialized();

            if (m_windowQueueMustBeEmpty)
            {
                yield return WindowQueueManager.WaitUntilInitialized();
            }
        }

        protected override IEnumerator OnRun()
        {
            if (m_windowQueueMustBeEmpty)
            {
                yield return WindowQueueManager.Instance.WaitForMetaIdle();
            }

            // Checked every frame. A null top window from WindowManager counts as all windows
            // being closed.
            while (WindowsAreClosed() == false)
            {
                yield return null;
            }
        }

        private bool WindowsAreClosed()
        {
            Window top = WindowManager.Instance.GetTopWindow();

            return top == null;
        }
        #endregion
    }
}
