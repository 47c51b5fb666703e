/*
 * Shows and reads back level-wide parameters: the board size, the background index, three balance
 * sets (colour, majority and goals) and four toggles. RevertLevelParameters copies the values from
 * an M3_LevelLoader into the controls. The GetEdited methods read them back, and a text field that
 * does not parse falls back to a default. Balance editing is handed to
 * M3_EditorBalanceListProvider instances.
 */
using System.Collections.Generic;
using AM;
using UnityEngine;
using UnityEngine.UI;

namespace M3_LevelEditor
{
    public class M3_EditorLevelParametersController : MonoBehaviour
    {
        [SerializeField]
        private InputField m_boardSizeXProvider = default;

        [SerializeField]
        private InputField m_boardSizeYProvider = default;

        [SerializeField]
        private InputField m_backgroundIndexProvider = default;

        [SerializeField]
        private M3_EditorBalanceListProvider m_colorBalance = default;

        [SerializeField]
        private M3_EditorBalanceListProvider m_majorityBalance = default;

        [SerializeField]
        private M3_EditorBalanceListProvider m_goalsBalance = default;

        [SerializeField]
        private Toggle m_showFinalCascadeProvider = null;

        [SerializeField]
        private Toggle m_showGravityProvider = null;

        [SerializeField]
        private Toggle m_isBoosterTutorialLevel = null;

        [SerializeField]
        private Toggle m_allowDragonSpecialOrbs = null;

        public void RevertLevelParameters(M3_LevelLoader loader)
        {
            m_boardSizeXProvider.text = loader.BoardSize.x.ToString();
            m_boardSizeYProvider.text = loader.BoardSize.y.ToString();
            m_backgroundIndexProvider.text = loader.GetBackgroundIndex().ToString();

            // The same three lists are reused as out targets for all three loader calls. Each
            // SetBalanceView receives whatever the call just before it produced.
            List<float> color = null;
            List<float> majority = null;
            List<float> goals = null;
            loader.GetColorBalance(out color, out majority, out goals);
            m_colorBalance.SetBalanceView(color, majority, goals);
            loader.GetMajorityBalance(out color, out majority, out goals);
            m_majorityBalance.SetBalanceView(color, majority, goals);
            loader.GetGoalsBalance(out color, out majority, out goals);
            m_goalsBalance.SetBalanceView(color, majority, goals);
            m_showFinalCascadeProvider.isOn = loader.GetFinalCascadeIsActive();
            m_showGravityProvider.isOn = loader.GetShowGravityVisualisation();
            m_isBoosterTutorialLevel.isOn = loader.IsBoosterTutorialLevel;
            m_allowDragonSpecialOrbs.isOn = loader.AllowDragonSpecialOrbs;
        }

        public M3_BalanceWeights GetEditedColorBalance()
        {
            return m_colorBalance.GetBalanceWeights();
        }

        public M3_BalanceWeights GetEditedMajorityBalance()
        {
            return m_majorityBalance.GetBalanceWeights();
        }

        public M3_BalanceWeights GetEditedGoalsBalance()
        {
            return m_goalsBalance.GetBalanceWeights();
        }

        /// <summary>
        /// int.TryParse sets its out value to 0 on failure, so invalid text gives background 0
        /// whatever the starting value was.
        /// </summary>
        public int GetEditedBackground()
        {
            int defaultValue = 0;
            int.TryParse(m_backgroundIndexProvider.text, out defaultValue);
            return defaultValue;
        }

        /// <summary>
        /// Both fields must parse, or the result is 9x9. For example, "7" and "8" give (7,8), while
        /// "7" and "x" give (9,9). Zero or negative sizes are returned as typed.
        /// </summary>
        public Vector2Int GetEditedBoardSize()
        {
            Vector2Int defaultSize = new Vector2Int(9, 9);

            bool parsedX = int.TryParse(m_boardSizeXProvider.text, out int sizeX);
            bool parsedY = int.TryParse(m_boardSizeYProvider.text, out int sizeY);

            if (parsedX && parsedY)
            {
                defaultSize = new Vector2Int(sizeX, sizeY);
            }

            return defaultSize;
        }

        public bool GetEditedShowFinalCascade()
        {
            return m_showFinalCascadeProvider.isOn;
        }

        public bool GetEditedShowGravityVisualisation()
        {
            return m_showGravityProvider.isOn;
        }

        public bool GetEditedIsBoosterTutorialLevel()
        {
            return m_isBoosterTutorialLevel.isOn;
        }

        public bool GetAllowDragonSpecialOrbs()
        {
            return m_allowDragonSpecialOrbs.isOn;
        }
    }
}
