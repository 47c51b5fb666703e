using System.Collections;
using AM;
using AM.WindowSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

/// <summary>
/// The Notifications window context.
/// </summary>
public class NotificationWindowContext
{
    /// <summary>
    /// Carries the title and body text for the window.
    /// </summary>
    public NotificationWindowContext(string title, string information)
    {
        Title = title;
        Information = information;
    }
    
    public string Title { get; set; }
    public string Information { get; set; }
}

/// <summary>
/// The Notifications window.
/// </summary>
[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/System/MetaWindow_Notifications.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/System/MetaWindow_Notifications.unity")]
public class MetaWindow_Notifications : LandaBexWindow
{
    // Properties
    [Header("Notifications properties")]
    [SerializeField]
    private GameObject[] m_sceneLoaderHiddenGroup;

    [Space(10)]
    [SerializeField]
    private Button m_acceptButton;

    [SerializeField]
    private TextMeshProUGUI m_information;

    [SerializeField]
    private TextMeshProUGUI m_instruction;

    [SerializeField]
    private TextMeshProUGUI m_title;

    // Variables
    private bool openSettings = true;

    // Public methods
    /// <summary>
    /// Called before the window is opened or as soon as this has been instantiated.
    /// Necessary operations must be done by overriding this method.
    /// </summary>
    public override IEnumerator WindowBeforeOpen()
    {
        if (Singleton<SceneLoader>.Instantiated)
        {
            // This group is shown only while the scene loader is not visible.
            Helpers.SetActive(m_sceneLoaderHiddenGroup, !Singleton<SceneLoader>.EarlyInstance.IsVisible);
        }

        if (m_acceptButton)
        {
            // A listener is added on every open.
            m_acceptButton.onClick.AddListener(Accept);
        }

        if (context is NotificationWindowContext ctx)
        {
            Helpers.SetText(m_title,ctx.Title);
            Helpers.SetText(m_information,ctx.Information);
        }

        openSettings = true;
        // The settings instruction shows only while system notifications are off.
        Helpers.SetActiveGameObject(m_instruction, openSettings && !Singleton<NotificationPermissionsManager>.EarlyInstance.AreNotificationsEnabledInSystem());

        // Place Notifications Window on the same Layer and sorting layer as SceneLoader Loading screen
        if (Singleton<SceneLoader>.Initialized)
        {
            SceneLoader sceneLoader = Singleton<SceneLoader>.EarlyInstance;
            if (sceneLoader.IsVisible)
            {
                Canvas windowCanvas = GetComponent<Canvas>();
                if (windowCanvas != null)
                {
                    Canvas loaderCanvas = sceneLoader.GetComponentInChildren<Canvas>();
                    if (loaderCanvas != null)
                    {
                        windowCanvas.sortingLayerID = loaderCanvas.sortingLayerID;
                        // Drawn one step above the loading screen so it shows on top of it.
                        windowCanvas.sortingOrder = loaderCanvas.sortingOrder + 1;
                    }
                }
            }
        }

        yield return base.WindowBeforeOpen();
    }

    /// <summary>
    /// Accepts to receive notifications.
    /// </summary>
    private void Accept()
    {
        NotificationManager.Permissions.AreNotificationsEnabledInGame = true;

        // openSettings is always true here, so this path sends the player to system settings.
        if (!Singleton<NotificationPermissionsManager>.EarlyInstance.AreNotificationsEnabledInSystem())
        {
            if (!openSettings)
            {
                NotificationManager.Permissions.RegisterForNotifications();
            }
            else
            {
                NotificationManager.Permissions.OpenSettings();
            }
        }

        Singleton<NotificationManager>.EarlyInstance.RescheduleLocalNotifications();

        CloseWindow(true);
    }

    /// <summary>
    /// Called to close this window specifying a result to the callback.
    /// </summary>
    /// <param name="returnValue">Your return value, if any</param>
    /// <param name="animate">Should the closing animation be played?</param>
    protected override void CloseWindow(object returnValue = null, bool animate = true)
    {
        // Any close that does not pass true turns in-game notifications off; Accept passes true.
        NotificationManager.Permissions.AreNotificationsEnabledInGame = (returnValue != null && (bool)returnValue);

        base.CloseWindow(returnValue, animate);
    }
}
