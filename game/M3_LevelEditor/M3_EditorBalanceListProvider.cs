/*
 * Moves three lists of balance weights (start, end and alternative end) between the editor's input
 * fields and float lists. The setters write each list into its field array by index and fill any
 * remaining fields with that group's default. The getters parse the fields back, skipping blank or
 * unparseable text, so a returned list can be shorter than its field array and later values move
 * to lower indices. GetBalanceWeights bundles the three reads into one M3_BalanceWeights.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace M3_LevelEditor
{
    public class M3_EditorBalanceListProvider : MonoBehaviour
    {
        [SerializeField]
        private InputField[] m_startBalanceFields;

        [SerializeField]
        private float m_defaultStartValue;

        [SerializeField]
        private InputField[] m_endBalanceFields;

        [SerializeField]
        private float m_defaultEndValue;

        [SerializeField]
        private InputField[] m_alternativeEndBalanceFields;
        [SerializeField]
        private float m_defaultAlternativeEndValue;

        public void SetBalanceView(List<float> startBalanceList, List<float> endBalanceList, List<float> alternativeEndBalanceList)
        {
            SetStartBalanceView(startBalanceList);
            SetEndBalanceView(endBalanceList);
            SetAlternativeBalanceView(alternativeEndBalanceList);
        }

        public void SetStartBalanceView(List<float> startBalanceList)
        {
            FillFieldsWithValueList(m_startBalanceFields, startBalanceList, m_defaultStartValue);
        }

        public void SetEndBalanceView(List<float> endBalanceList)
        {
            FillFieldsWithValueList(m_endBalanceFields, endBalanceList, m_defaultEndValue);
        }

        public void SetAlternativeBalanceView(List<float> alternativeBalanceList)
        {
            FillFieldsWithValueList(m_alternativeEndBalanceFields, alternativeBalanceList, m_defaultAlternativeEndValue);
        }
        
        public List<float> GetStartBalance()
        {
            return BalanceFieldsToBalanceList(m_startBalanceFields);
        }

        public List<float> GetEndBalance()
        {
            return BalanceFieldsToBalanceList(m_endBalanceFields);
        }

        public List<float> GetAlternativeEndBalance()
        {
            return BalanceFieldsToBalanceList(m_alternativeEndBalanceFields);
        }

        public M3_BalanceWeights GetBalanceWeights()
        {
            return new M3_BalanceWeights
            {
                Start = GetStartBalance(),
                End = GetEndBalance(),
                AlternativeEnd = GetAlternativeEndBalance()
            };
        }

        private void FillFieldsWithValue(InputField[] fields, float value)
        {
            foreach (var inputField in fields)
            {
                // The "F" format with the invariant culture gives two decimals with a dot, e.g. 3
                // becomes "3.00", which BalanceFieldsToBalanceList can parse back.
                inputField.text = value.ToString("F", CultureInfo.InvariantCulture);
            }
        }

        private void FillFieldsWithValueList(InputField[] fields, List<float> values, float defaultValue)
        {
            // A default of zero or below becomes an empty string, so those fields stay blank and
            // are dropped on read. Example: three fields, values [1.5] and default 0 give "1.50",
            // "" and "".
            var defaulValueString = defaultValue > 0 ? defaultValue.ToString("F", CultureInfo.InvariantCulture) : "";
            for (var i = 0; i < fields.Length; i++)
            {
                var inputField = fields[i];
                // If values is null, i < values?.Count compares with null and is false, so every
                // field gets the default string.
                inputField.text = i < values?.Count ? values[i].ToString("F", CultureInfo.InvariantCulture) : defaulValueString;
            }
        }

        private List<float> BalanceFieldsToBalanceList(InputField[] fields)
        {
            var result = new List<float>();
            foreach (var inputField in fields)
            {
                if (inputField.text == null)
                    continue;

                // Commas become dots and the field text itself is rewritten; parsing uses the
                // invariant culture, as the fields are filled.
                inputField.text = inputField.text.Replace(",", ".");
                // Blank fields are skipped rather than read as zero, so a gap in the middle shifts
                // every later value down one index in the result.
                if (inputField.text == "")
                    continue;

                float temp;
                if (float.TryParse(inputField.text, NumberStyles.Float, CultureInfo.InvariantCulture, out temp))
                {
                    result.Add(temp);
                }
                else
                {
                    // A value that fails to parse is logged with the object's name and left out of
                    // the result.
                    Debug.LogWarningFormat("{0} - M3_EditorBalanceListProvider: failed to convert string \"{1}\" from input field to float", gameObject.name, inputField.text);
                }
            }

            return result;
        }
    }
}
