/*
 * Tutorial window that, at Start, fills its title, body and button texts from a
 * TutorialWindowContext and places the context's content prefab in the content container. It
 * reports a cancel priority of 6 to the input cancel handling.
 */
using AM;
using AM.Utils;
using AM.WindowSystem;
using TMPro;
using UnityEngine;

[StaticPrefab("Assets/_Prefabs/MetaWindows/MetaWindow_Tutorial.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/MetaWindow_Tutorial.unity")]
public class MetaWindow_Tutorial : LandaBexWindow, IInputCancelPriorityHandler, IInputCancelHandler
{
    [SerializeField] private TextMeshProUGUI m_windowTitle;
    [SerializeField] private TextMeshProUGUI m_tutorialText;
    [SerializeField] private Transform m_contentContainer;
    [SerializeField] private TextMeshProUGUI m_buttonText;

    private readonly object m_information;
    
    protected override void Start()
    {
        base.Start();

        // With any other context type, the texts and content stay as authored in the prefab.
        if (context is TutorialWindowContext ctx)
        {
            Utils.Helpers.SetText(m_windowTitle, ctx.WindowTitle);
            Utils.Helpers.SetText(m_buttonText, ctx.ButtonText);
            Utils.Helpers.SetText(m_tutorialText, ctx.TutorialText);

            // The prefab is instantiated only when both the container and the prefab are set.
            if (m_contentContainer != null && ctx.ContentPrefab != null)
            {
                Instantiate(ctx.ContentPrefab, m_contentContainer);
            }
        }
    }

    public int GetCancelPriority()
    {
        return 6;
    }
}
