/*
 * Defines the base component for a UI screen. Each hook is an empty virtual method for subclasses
 * to override. ScreenManager sets context and state and calls the hooks in a fixed order when it
 * shows or hides the screen. The coroutine hooks return null by default, which the manager treats
 * as nothing to wait for.
 */
using System.Collections;
using UnityEngine;

namespace AM.ScreenSystem
{
    [RequireComponent(typeof(Canvas))]
    public abstract class Screen : MonoBehaviour
    {
        #region Public types

        public enum State
        {
            NotInitialized,
            Hidden,
            BeforeShow,
            Showing,
            Shown,
            Hiding,

            // Other names callers use for the states above.
            Opened = Shown,
            Idle = Shown,
            Closing = Hiding,
            Closed = Hidden
        }
        #endregion
        #region Public properties

        public object context { get; set; }
        /// <summary>
        /// Starts as NotInitialized, the enum's zero value. ScreenManager waits one extra frame on
        /// a show only while the state is still NotInitialized, so only the first show waits.
        /// </summary>
        public State state { get; set; }
        #endregion
        #region Life cycle

        public virtual void OnInitialize()
        {
        }

        public virtual void OnFinalize()
        {
        }

        public virtual void OnScreenWillHide()
        {
        }

        public virtual void OnScreenDidHide()
        {
        }

        public virtual void OnScreenWillShow()
        {
        }

        public virtual void OnScreenDidShow()
        {
        }
        #endregion
        #region Screen life cycle

        public virtual IEnumerator ScreenBeforeShow()
        {
            return null;
        }

        public virtual IEnumerator ScreenShowAnim()
        {
            return null;
        }

        public virtual IEnumerator ScreenHideAnim()
        {
            return null;
        }
        #endregion
        #region BackButton handling

        /// <summary>
        /// Returning true makes ScreenManager.GoBack call ScreenGoBack instead of popping its
        /// history.
        /// </summary>
        public virtual bool ScreenCanGoBack()
        {
            return false;
        }

        public virtual void ScreenGoBack()
        {
        }
        #endregion
    }
}
