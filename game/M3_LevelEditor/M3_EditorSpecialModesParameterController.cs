/*
 * Shows and reads back a level's special-mode settings: squid count and top and bottom spot
 * columns, coconut count, start stage, fall probability and columns, bird count and columns, the
 * default cloud stage, and feather count and columns. RevertLevelParameters copies these from
 * loader.Match3Level. The coconut controls receive its Licorice values, and the squid controls
 * receive MaxDescendingOrbs and the SpecialSpots lines. The numeric getters parse the text and
 * return 0 when it does not parse. Column lists are handled by M3_EditorColumnsListProvider.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace M3_LevelEditor
{
    public class M3_EditorSpecialModesParameterController : MonoBehaviour
    {
        [SerializeField]
        private InputField m_maxSquidProvider = default;

        [SerializeField]
        private M3_EditorColumnsListProvider m_squidTopColumnsProvider = default;

        [SerializeField]
        private M3_EditorColumnsListProvider m_squidBottomColumnsProvider = default;

        [SerializeField]
        private InputField m_maxCoconutProvider = default;

        [SerializeField]
        private InputField m_coconutStartStageProvider = default;

        [SerializeField]
        private M3_EditorColumnsListProvider m_coconutColumnsProvider = default;

        [SerializeField]
        private InputField m_coconutProbabilityProvider = default;

        [SerializeField]
        private InputField m_birdsMaxCountProvider = default;

        [SerializeField]
        private M3_EditorColumnsListProvider m_birdsColumnsProvider = default;

        [SerializeField]
        private InputField  m_cloudDefaultStage;

        [SerializeField]
        private InputField m_feathersMaxCountProviders = default;

        [SerializeField]
        private M3_EditorColumnsListProvider m_feathersColumnsProvider = default;

        public void RevertLevelParameters(M3_LevelLoader loader)
        {
            m_maxSquidProvider.text = loader.Match3Level.MaxDescendingOrbs.ToString();
            m_squidBottomColumnsProvider.SetColumnList(loader.Match3Level.SpecialSpotsBottomLine);
            m_squidTopColumnsProvider.SetColumnList(loader.Match3Level.SpecialSpotsTopLine);

            m_maxCoconutProvider.text = loader.Match3Level.LicoriceMaxCount.ToString();
            m_coconutStartStageProvider.text = loader.Match3Level.LicoriceStartStage.ToString();
            // The "F" format with the invariant culture writes two decimals and a dot. 0.25 shows
            // as "0.25" and 0.333 as "0.33", so reverting and then saving loses any further
            // digits.
            m_coconutProbabilityProvider.text = loader.Match3Level.LicoriceFallProbability.ToString("F", CultureInfo.InvariantCulture);
            m_coconutColumnsProvider.SetColumnList(loader.Match3Level.LicoriceColumns);
            m_birdsMaxCountProvider.text = loader.Match3Level.BirdsMaxCount.ToString();
            m_birdsColumnsProvider.SetColumnList(loader.Match3Level.BirdsColumns);
            m_cloudDefaultStage.text = loader.Match3Level.CloudsDefaultStage.ToString();
            m_feathersMaxCountProviders.text = loader.Match3Level.FeathersMaxCount.ToString();
            m_feathersColumnsProvider.SetColumnList(loader.Match3Level.FeathersColumns);
        }

        public int GetEditedMaxSquid()
        {
            // int.TryParse writes 0 when the text does not parse, so invalid text gives 0. The
            // other int getters here work the same way.
            int defaultValue = 0;
            int.TryParse(m_maxSquidProvider.text, out defaultValue);
            return defaultValue;
        }

        public List<int> GetEditedTopSquidColumns()
        {
            return m_squidTopColumnsProvider.GetColumnList();
        }

        public List<int> GetEditedBottomSquidColumns()
        {
            return m_squidBottomColumnsProvider.GetColumnList();
        }

        public int GetEditedMaxCoconut()
        {
            int defaultValue = 0;
            int.TryParse(m_maxCoconutProvider.text, out defaultValue);
            return defaultValue;
        }

        public int GetEditedCoconutStartStage()
        {
            int defaultValue = 0;
            int.TryParse(m_coconutStartStageProvider.text, out defaultValue);
            return defaultValue;
        }

        public List<int> GetEditedCoconutColumns()
        {
            return m_coconutColumnsProvider.GetColumnList();
        }

        public float GetEditedCoconutProbability()
        {
            float defaultValue = 0;
            // Commas become dots before the invariant-culture parse, so "0,5" reads as 0.5. Text
            // that does not parse gives 0.
            float.TryParse(m_coconutProbabilityProvider.text.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out defaultValue);
            return defaultValue;
        }

        public int GetEditedMaxBird()
        {
            int defaultValue = 0;
            int.TryParse(m_birdsMaxCountProvider.text, out defaultValue);
            return defaultValue;
        }

        public List<int> GetEditedBirdsColumns()
        {
            return m_birdsColumnsProvider.GetColumnList();
        }

        public int GetEditedMaxFeathers()
        {
            int defaultValue = 0;
            int.TryParse(m_feathersMaxCountProviders.text, out defaultValue);
            return defaultValue;
        }

        public List<int> GetEditedFeathersColumns()
        {
            return m_feathersColumnsProvider.GetColumnList();
        }

        public int GetEditedCloudsDefaultStage()
        {
            int defaultValue = 0;
            int.TryParse(m_cloudDefaultStage.text, out defaultValue);
            return defaultValue;
        }
    }
}
