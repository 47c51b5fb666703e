/*
 * Displays a letter popup whose text comes from a PopupLetterWindowContext passed as the window
 * context. Start copies LetterContent into the popup text; with any other context the text stays
 * as the prefab set it.
 */
using UnityEngine;
using UnityEngine.UI;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using TMPro;
using Utils;

public class PopupLetterWindowContext
{
    public string LetterContent { get; set; }

    public PopupLetterWindowContext(string letterContent)
    {
        LetterContent = letterContent;
    }
}

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Story/MetaWindow_PopupLetter.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Story/MetaWindow_PopupLetter.unity")]
public class MetaWindow_PopupLetter : LandaBexWindow
{
    [Header("Popup properties")]
    [SerializeField] private TextMeshProUGUI m_popupText;

    protected override void Start()
    {
        base.Start();
        if(context is PopupLetterWindowContext cntx)
        {
            Helpers.SetText(m_popupText, cntx.LetterContent);
        }
    }
}
