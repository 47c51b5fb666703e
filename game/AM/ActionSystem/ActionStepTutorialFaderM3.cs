/*
 * Shows the tutorial fader with a mask over a rectangle of match-3 board fields. The field's world
 * position and the board's orb spacing are cached during initialization, after the tutorial helper
 * manager is ready. OnRun then sets the texture, places the mask, and sizes it from the row and
 * column counts converted to canvas space.
 */
using System.Collections;
using AM.CameraSystem;
using AM.Extensions;
using UnityEngine;

namespace AM.ActionSystem
{
    public class ActionStepTutorialFaderM3 : ActionStep
    {
        #region STEP PARAMETERS

        [Space]

        [SerializeField]
        private Vector2Int m_fieldPosition;

        [SerializeField]
        private int m_orbRowCount = 1;

        [SerializeField]
        private int m_orbColumnCount = 1;

        [Space]

        [SerializeField]
        private Sprite m_customMaskTexture;

        [Space]

        [SerializeField]
        private bool m_animate = true;
        #endregion

        #region STEP METHODS

        /// <summary>
        /// This stays null if no board existed at initialization, and then OnRun leaves the mask
        /// position unchanged.
        /// </summary>
        private Vector2? m_maskPosition = null;

        private int m_fieldSize;

        protected override IEnumerator OnInitialize()
        {
            yield return TutorialHelperManager.WaitUntilInitialized();

            if (M3_Board.Instance != null)
            {
                m_maskPosition = M3_Board.Instance.GetFieldWorldPosition(m_fieldPosition);
                m_fieldSize = M3_Board.Instance.OrbDistance;
            }
        }

        /// <summary>
        /// Builds a world rectangle of columnCount by rowCount orbs centred on the field, maps both
        /// corners to canvas space with the main camera, and adds one orb distance to each side.
        /// Example: with orbDistance 100 and one row and one column, the corners sit 50 units
        /// either side of the field. The size is their canvas distance plus 100 on each axis.
        /// </summary>
        private Vector2 CalculateMaskSize(int orbDistance, int rowCount, int columnCount)
        {
            Camera mainCamera = CameraManager.Instance.GetCamera(CameraSystem.AMCameraType.Main).CameraObject;

            Vector2 fieldWorldPosition = M3_Board.Instance.GetFieldWorldPosition(m_fieldPosition);

            Vector2 sizeOffset = new Vector2(columnCount * orbDistance, rowCount * orbDistance) * 0.5f;
            Vector2 bottomLeft = fieldWorldPosition - sizeOffset;
            Vector2 topRight = fieldWorldPosition + sizeOffset;

            Vector3 bottomLeftCanvas = TutorialHelperManager.Instance.MainCanvas.WorldToCanvasPosition(mainCamera, mainCamera, bottomLeft);
            Vector3 topRightCanvas = TutorialHelperManager.Instance.MainCanvas.WorldToCanvasPosition(mainCamera, mainCamera, topRight);

            return new Vector2(topRightCanvas.x - bottomLeftCanvas.x + orbDistance, topRightCanvas.y - bottomLeftCanvas.y + orbDistance);
        }

        protected override IEnumerator OnRun()
        {
            TutorialHelperManager tutorialHelperManager = TutorialHelperManager.Instance;

            tutorialHelperManager.MaskActive = true;

            if (m_customMaskTexture != null)
            {
                tutorialHelperManager.SetMaskTexture(m_customMaskTexture);
            }
            else
            {
                tutorialHelperManager.SetMaskTexture(tutorialHelperManager.DefaultMask);
            }

            if (m_maskPosition != null)
            {
                tutorialHelperManager.SetMaskPosition(m_maskPosition.Value);
            }

            Vector2 maskSize = CalculateMaskSize(m_fieldSize, m_orbRowCount, m_orbColumnCount);

            tutorialHelperManager.SetMaskSize(maskSize);

            tutorialHelperManager.SetFaderActive(true, m_animate);

            yield return null;
        }
        #endregion
    }
}
