/*
 * Main menu screen. While enabled, it opens the quit-game window on cancel, blocks meta scene
 * input and requests a camera lock. It undoes all three when disabled. The play button switches to
 * the map screen once the screen manager is initialized.
 */
using System.Collections;
using AM;
using AM.ScreenSystem;
using AM.Utils;
using AM.WindowSystem;
using UnityEngine;
using UnityEngine.UI;
using Utils;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaScreens/Screen_Menu.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaScreens/Screen_Menu.unity")]
public class CanvasScreenMenu : CanvasScreen, IInputCancelHandler
{
    [SerializeField] private Button m_playButton;

    private IEnumerator Start()
    {
        // The click listener is added only after the screen manager is initialized, so clicks can
        // always reach CanvasScreenManager.Instance.
        yield return SceneSingleton<CanvasScreenManager>.WaitUntilInitialized();
        m_playButton.AddListenerOnClick(() =>
        {
            // Disabling the button ignores further clicks during the switch. OnEnable makes it
            // interactable again the next time the menu is shown.
            m_playButton.interactable = false;
            CanvasScreenManager.Instance.SwitchScreen<CanvasScreenMap>();
        });
    }

    public void OnEnable()
    {
        if (m_playButton != null)
            m_playButton.interactable = true;
        
        InputManager.AddCancelHandler(this);
        MetaSceneInputManager.isBlocked = true;

        // The camera lock request is skipped if EventsManager is not yet initialized. OnDisable
        // applies the same guard to the unlock request.
        if (EventsManager.Initialized)
        {
            EventsManager.Instance.FireCameraSetLockRequest(true);
        }
    }

    public void OnDisable()
    {
        InputManager.RemCancelHandler(this);
        MetaSceneInputManager.isBlocked = false;

        if (EventsManager.Initialized)
        {
            EventsManager.Instance.FireCameraSetLockRequest(false);
        }
    }

    public bool OnCancel()
    {
        if (WindowManager.Initialized)
        {
            WindowManager.Instance.OpenWindow<MetaWindow_QuitGame>();
            return true;
        }
        return false;
    }
}
