/*
 * Shows or hides the tutorial fader and configures its mask. The NA_ predicates control which
 * fields the inspector shows, and they nest so that mask fields appear only for Show with a mask
 * mode. OnRun, however, applies the mask settings from the serialized values directly. The mask
 * target comes from a direct object reference first, and otherwise from an exposed-object asset
 * resolved through the action manager.
 */
using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
    public class ActionStepTutorialFader : ActionStep
    {
        #region STEP PARAMETERS

        private enum TutorialFadeMode { Show, Hide }

        private enum TutorialMaskMode { Disabled, DefaultMask, CustomMask }

        [BoxGroup("Action")]
        [SerializeField]
        private TutorialFadeMode m_operation;

        [BoxGroup("Action")]
        [HideIf("NA_IsHide")]
        [SerializeField]
        private TutorialMaskMode m_maskMode;

        [BoxGroup("Action")]
        [ShowIf("NA_IsMask")]
        [SerializeField]
        private GameObject m_maskTargetObject;

        [BoxGroup("Action")]
        [ShowIf("NA_IsMask")]
        [SerializeField]
        private ActionExposedObjectAsset m_maskTargetExposedObject;

        [BoxGroup("Action")]
        [ShowIf("NA_IsCustomMask")]
        [SerializeField]
        private Sprite m_customMaskTexture;

        [BoxGroup("Action")]
        [ShowIf("NA_IsMask")]
        [SerializeField]
        private bool m_useCustomMaskSize = true;

        [BoxGroup("Action")]
        [ShowIf("NA_IsCustomMaskSize")]
        [SerializeField]
        private Vector2 m_maskSize = new Vector2(100, 100);

        [BoxGroup("Action")]
        [SerializeField]
        private bool m_animate = true;
        #endregion

        #region STEP METHODS

        private bool NA_IsHide()
        {
            return m_operation == TutorialFadeMode.Hide;
        }

        private bool NA_IsMask()
        {
            return !NA_IsHide() && m_maskMode != TutorialMaskMode.Disabled;
        }

        private bool NA_IsCustomMask()
        {
            return NA_IsMask() && m_maskMode == TutorialMaskMode.CustomMask;
        }

        private bool NA_IsCustomMaskSize()
        {
            return NA_IsMask() && m_useCustomMaskSize;
        }

        protected override IEnumerator OnInitialize()
        {
            yield return TutorialHelperManager.WaitUntilInitialized();
        }

        private GameObject MaskTarget()
        {
            if (m_maskTargetObject != null)
            {
                return m_maskTargetObject;
            }
            
            if (m_maskTargetExposedObject != null)
            {
                return ActionManager.Instance.ResolveExposedObject(m_maskTargetExposedObject);
            }

            return null;
        }
        
        protected override IEnumerator OnRun()
        {
            TutorialHelperManager tutorialHelperManager = TutorialHelperManager.Instance;

            // OnRun checks only m_maskMode, not m_operation. A Hide step whose hidden mask mode is
            // still set will therefore also activate and configure the mask.
            bool maskActive = m_maskMode != TutorialMaskMode.Disabled;

            tutorialHelperManager.MaskActive = maskActive;

            if (maskActive)
            {
                // A custom sprite is used whenever one is assigned, even in DefaultMask mode,
                // because the check looks at the sprite rather than the mode.
                tutorialHelperManager.SetMaskTexture(m_customMaskTexture != null ? m_customMaskTexture : tutorialHelperManager.DefaultMask);

                // With m_useCustomMaskSize off, null is passed, so SetElementPosition receives no
                // explicit size.
                Vector2? maskSize = m_useCustomMaskSize ? m_maskSize : default(Vector2?);
                
                GameObject maskTarget = MaskTarget();
                // Without a resolvable target, the mask is activated and textured but not moved.
                if (maskTarget != null)
                {
                    tutorialHelperManager.SetElementPosition(maskTarget, maskSize);
                }
            }

            // Fader visibility is applied last, after the mask state is set, and m_animate
            // controls whether it animates.
            tutorialHelperManager.SetFaderActive(m_operation == TutorialFadeMode.Show, m_animate);

            yield return null;
        }
        #endregion
    }
}
