/*
 * Shows an array-typed bound property as a spinner that steps through its elements. OnBind records
 * the text of each element and widens the value area to fit the longest one. GoToNext and
 * GoToPrevious move a selection index that wraps between 1 and the element count. They then copy
 * the selected element into slot 0 of a copy of the array and write that copy back. The displayed
 * text is the element at the selection index.
 */
using System.Linq;
using SRF.UI;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using SRF;
using UnityEngine;
using UnityEngine.UI;

namespace SRDebugger.UI.Controls.Data
{
    public class ArrayControl: DataBoundControl
    {
        /// <summary>
        /// Text of each element, appended by OnBind. Its count is the upper bound for the selection
        /// index.
        /// </summary>
        private readonly List<string> _names = new List<string>();

        /// <summary>
        /// Index into both _names and the bound array. OnBind sets it to 1, so the element first
        /// shown is the second one.
        /// </summary>
        private int _selection = 0;

        [RequiredField]
        public LayoutElement ContentLayoutElement;
        public GameObject[] DisableOnReadOnly;
        [RequiredField]
        public SRSpinner Spinner;
        [RequiredField]
        public Text Title;
        [RequiredField]
        public Text Value;

        protected override void Start()
        {
            base.Start();
        }

        protected override void OnBind(string propertyName, Type t)
        {
            base.OnBind(propertyName, t);

            Title.text = propertyName;

            // When the property is read-only, the spinner is disabled and every object in
            // DisableOnReadOnly is hidden. That array is optional, so a null one is skipped.
            Spinner.interactable = !IsReadOnly;

            if (DisableOnReadOnly != null)
            {
                foreach (var go in DisableOnReadOnly)
                {
                    go.SetActive(!IsReadOnly);
                }
            }

            // Reads the current array once and appends the ToString text of each element to the
            // names list.
            var items = (Array)Property.GetValue();

            foreach (var e in items)
            {
                _names.Add(e.ToString());
            }

            _selection = 1;

            string longestString = "";

            foreach (var n in _names)
            {
                if (n.Length > longestString.Length)
                {
                    longestString = n;
                }
            }

            // If there are no items we don't need to resize
            if (_names.Count == 0) return;

            // Measuring with unlimited width keeps the longest name on one line. For example,
            // names "a" and "bbb" size the field for "bbb".
            float width = Value.cachedTextGeneratorForLayout.GetPreferredWidth(longestString,
                Value.GetGenerationSettings(new Vector2(float.MaxValue, Value.preferredHeight)));

            ContentLayoutElement.preferredWidth = width;
        }

        protected override void OnValueUpdated(object newValue)
        {
            var arr = (Array) newValue;
            // A selection past the end of the new array, such as index 1 on a one-element array,
            // shows an empty string, and so does a null element.
            var value = _selection < arr.Length ? arr.GetValue(_selection) : null;
            Value.text = value == null ? "" : value.ToString();
        }

        public override bool CanBind(Type type, bool isReadOnly)
        {
            // Accepts any array type, whatever its read-only state.
            return type.IsArray;
        }

        private void SetIndex(int i)
        {
            // Copies the selected entry into slot 0, then writes the whole array back with its own
            // element type and redraws.
            _names[0] = _names[_selection];
            var arr = (Array)((Array)Property.GetValue()).Clone();
            arr.SetValue(arr.GetValue(_selection), 0);
            UpdateValue(arr);
            Refresh();
        }

        public void GoToNext()
        {
            // The field is stepped before Wrap runs. With 4 names, Next from 3 gives 4, which Wrap
            // turns into 1.
            _selection = Wrap(1, _names.Count, ++_selection);
            SetIndex(_selection);
        }

        public void GoToPrevious()
        {
            // Previous from 1 gives 0, which is below the minimum, so it wraps to the last index:
            // 3 when there are 4 names.
            _selection = Wrap(1, _names.Count, --_selection);
            SetIndex(_selection);
        }

        /// <summary>
        /// Keeps the value within [min, max). A value below min becomes max-1, and a value at or
        /// above max becomes min.
        /// </summary>
        private static int Wrap(int min, int max, int value)
        {
            if (value < min)
            {
                return max-1;
            }

            if (value >= max)
            {
                return min;
            }

            return value;
        }
    }
}
