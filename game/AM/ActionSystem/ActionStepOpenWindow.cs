/*
 * Opens a window, either directly or through the window queue, then waits until the window manager
 * reports it open and, optionally, until it reaches the Shown state. Subclasses change what opens
 * by overriding GetWindowType and GetWindowContext, which the sealed OnRun calls in that order.
 * Initialization waits for the window manager first.
 */
using System.Collections;
using AM.WindowSystem;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
    public class ActionStepOpenWindow : ActionStep
    {
        #region STEP METHODS

        [BoxGroup("Action")]
        [SerializeField]
        private bool m_waitToFullyOpen = true;

        /// <summary>
        /// The type name here is resolved by Reflection.GetType, and only the base GetWindowType
        /// reads it.
        /// </summary>
        [BoxGroup("Action")]
        [SerializeField]
        [SubclassType(typeof(LandaBexWindow))]
        private string m_windowType;

        [BoxGroup("Action")]
        [SerializeField]
        private bool m_openInQueue;

        protected override IEnumerator OnInitialize()
        {
            yield return WindowManager.WaitUntilInitialized();
        }

        protected virtual object GetWindowContext()
        {
            return null;
        }

        protected virtual System.Type GetWindowType()
        {
            return Reflection.GetType(m_windowType);
        }

        protected sealed override IEnumerator OnRun()
        {
            System.Type windowType = GetWindowType();
            object context = GetWindowContext();

            if (m_openInQueue)
            {
                WindowQueueManager.EarlyInstance.Add(windowType, context);
            }
            else
            {
                WindowManager.Instance.OpenWindow(windowType, context);
            }

            Window window;
            // Polls every frame until a window of this type is open. If it never opens, for
            // example because it stays queued, the step keeps waiting.
            while ((window = WindowManager.Instance.GetOpenWindow(windowType)) == null)
            {
                yield return null;
            }

            if (m_waitToFullyOpen == false)
            {
                yield break;
            }

            while (window.state != Window.State.Shown)
            {
                yield return null;
            }
        }
        #endregion
    }
}
