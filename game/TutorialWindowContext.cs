/*
 * Holds the texts and the optional content prefab that MetaWindow_Tutorial reads at Start; the
 * constructor takes the prefab before the button text.
 */
using UnityEngine;

public class TutorialWindowContext
{
    public string WindowTitle { get; set; }
    public string TutorialText { get; set; }
    public string ButtonText { get; set; }
    public GameObject ContentPrefab { get; set; }

    public TutorialWindowContext(string windowTitle, string tutorialText,
        GameObject contentPrefab, string buttonText)
    {
        WindowTitle = windowTitle;
        TutorialText = tutorialText;
        ButtonText = buttonText;
        ContentPrefab = contentPrefab;
    }
}
