/*
 * Opens a window when the optional interact button is pressed. The serialized window is used only
 * for its runtime type, which is what gets passed to WindowManager.
 */
using AM.MetaSystem;
using AM.WindowSystem;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Meta open window view
/// </summary>
public class MetaOpenWindowView : MetaView<MetaObject>
{
    [SerializeField]
    private Button m_interactButton;

    [SerializeField]
    private LandaBexWindow m_window;

    protected override void OnInitialize()
    {
        base.OnInitialize();
        // The null-conditional means that without an assigned button no listener is added.
        m_interactButton?.onClick.AddListener(OnInteract);
    }

    protected virtual void OnInteract()
    {
        if (!WindowManager.Initialized)
        {
            return;
        }

        WindowManager.Instance.OpenWindow(m_window.GetType());
    }
}
