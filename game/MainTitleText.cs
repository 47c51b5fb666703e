/*
 * Copies this object's TextMeshProUGUI text into every TextMeshProUGUI below it, once at Start,
 * including in edit mode.
 */
using AM.LocaleSystem;
using TMPro;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(LocaleText))]
[RequireComponent(typeof(TextMeshProUGUI))]
[DisallowMultipleComponent]
public class MainTitleText : MonoBehaviour
{
    private TextMeshProUGUI templateText;
    private TextMeshProUGUI[] targetTexts;

    private void Start()
    {
        templateText = GetComponent<TextMeshProUGUI>();
        // This array also contains the object's own component, which is why the loop skips it.
        targetTexts = GetComponentsInChildren< TextMeshProUGUI >();

        SetText();
    }

    private void SetText()
    {
        if (templateText == null)
        {
            return;
        }

        foreach (var text in targetTexts)
        {
            if (text == templateText)
            {
                continue;
            }

            text.text = templateText.text;
        }
    }
}
