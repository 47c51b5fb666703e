/*
 * Adds a button that exits the application through Application.Quit.
 */
using AM.WindowSystem;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Window used to quit application.
/// </summary>
[AM.StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/System/MetaWindow_QuitGame.prefab"), AM.StaticPrefabScene("Assets/_Scenes/MetaWindows/System/MetaWindow_QuitGame.unity")]
public class MetaWindow_QuitGame : LandaBexWindow
{
    [Header("Quit game properties")]
    [SerializeField] private Button m_quitButton = null;

    /// <inheritdoc/>
    protected override void Start()
    {
        base.Start();

        // The button is optional; with no button assigned, nothing is wired.
        if (m_quitButton)
        {
            m_quitButton.onClick.AddListener(() =>
            {
                Quit();
            });
        }
    }

    private void Quit()
    {
        // Application.Quit has no effect inside the Unity editor.
        Application.Quit();
    }
}
