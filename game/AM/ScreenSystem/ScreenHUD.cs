/*
 * Base for a HUD overlay that ScreenManager creates above the screens and tells, in LateUpdate,
 * which screen is current (possibly null).
 */
using UnityEngine;

namespace AM.ScreenSystem
{
    [RequireComponent(typeof(Canvas))]
    public abstract class ScreenHUD : MonoBehaviour
    {
        #region Public methods

        public virtual void OnScreenChanged(Screen screen)
        {
        }
        #endregion
    }
}
