/*
 * Map screen that is registered as a cancel-input handler only while enabled. On cancel it
 * switches to the menu screen.
 */
using AM;
using AM.Utils;
using System.Collections;
using AM.WindowSystem;

[StaticPrefab("Assets/_Prefabs/MetaScreens/Screen_Map.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaScreens/Screen_Map.unity")]
public class CanvasScreenMap : CanvasScreen, IInputCancelHandler
{
    private IEnumerator Start()
    {
        yield return WindowManager.WaitUntilInitialized();
    }

    public void OnEnable()
    {
        InputManager.AddCancelHandler(this);
    }

    public void OnDisable()
    {
        InputManager.RemCancelHandler(this);
    }

    public override void OnScreenWillShow()
    {
    }

    public override void OnScreenDidHide()
    {
    }

    public bool OnCancel()
    {
        // Returns false when windows are not initialized or the menu is already the current
        // screen.
        if (WindowManager.Initialized && CanvasScreenManager.Instance.Current.GetType() != typeof(CanvasScreenMenu))
        {
            // Cancel is consumed without switching while the scene loader exists and reports that
            // it is outside meta.
            if (SceneLoader.Instantiated && !SceneLoader.EarlyInstance.InMeta)
                return true; // do not close on cancel if not in meta

            CanvasScreenManager.Instance.SwitchScreen<CanvasScreenMenu>();
            return true;
        }
        return false;
    }
}
