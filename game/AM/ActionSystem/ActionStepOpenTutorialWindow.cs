/*
 * Opens the tutorial window through the base open-window step. The window type is fixed to the
 * tutorial window, and the context bundles three localized strings and a content prefab, built
 * when the step runs.
 */
using AM.LocaleSystem;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
    public class ActionStepOpenTutorialWindow : ActionStepOpenWindow
    {
        #region STEP METHODS

        [InfoBox("The window type chosen above will be ignored - Tutorial Window will always be used.", InfoMessageType.Info)]
        [SerializeField]
        [BoxGroup("Tutorial window configuration")]
        private LocaleString m_windowTitleText;

        [SerializeField]
        [BoxGroup("Tutorial window configuration")]
        private LocaleString m_tutorialText;

        [SerializeField]
        [BoxGroup("Tutorial window configuration")]
        private LocaleString m_continueButtonText;

        [SerializeField]
        [BoxGroup("Tutorial window configuration")]
        private GameObject m_contentPrefab;

        protected override object GetWindowContext()
        {
            // The arguments go in this order: title, body text, content prefab, then button text.
            // The strings are converted from LocaleString on each run.
            return new TutorialWindowContext((string)m_windowTitleText, (string)m_tutorialText, m_contentPrefab, (string)m_continueButtonText);
        }

        protected override System.Type GetWindowType()
        {
            return typeof(MetaWindow_Tutorial);
        }
        #endregion
    }
}
