/*
 * Opens the popup letter window through the base open-window step: the window type is fixed and
 * the context is built from one localized string.
 */
using AM.LocaleSystem;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
    public class ActionStepOpenPopupLetterWindow : ActionStepOpenWindow
    {
        #region STEP METHODS

        [InfoBox("The window type chosen above will be ignored - Popup Letter Window will always be used.", InfoMessageType.Info)]
        [SerializeField]
        [BoxGroup("Popup window configuration")]
        private LocaleString m_letterContent;

        protected override object GetWindowContext()
        {
            // The LocaleString is cast to string here, and the base OnRun calls this on every run.
            return new PopupLetterWindowContext((string)m_letterContent);
        }

        protected override System.Type GetWindowType()
        {
            return typeof(MetaWindow_PopupLetter);
        }

        #endregion
    }
}
