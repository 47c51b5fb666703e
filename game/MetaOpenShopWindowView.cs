/*
 * Button that opens the shop window. The click subscription is made at initialization and tied to
 * this component's lifetime. Each click can first close the current top window, then opens the
 * shop with a context whose ExpandOffers flag comes from the inspector.
 */
using AM.MetaSystem;
using AM.WindowSystem;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Meta Open Shop Window Button
/// </summary>
public class MetaOpenShopWindowView : MetaView
{
	#region Meta
    [SerializeField]
    private Button m_button;

    [SerializeField]
    private bool m_expand;
    
    [SerializeField]
    private bool m_closeTopWindow;
    #endregion

    //------------------------------------------------------------------------//
    // OVERRIDE METHODS                                                       //
    //------------------------------------------------------------------------//
    /// <inheritdoc />
    public override bool AcceptsObject(MetaObject value)
    {
        // Works without any context and component value
        return true;
    }

    /// <inheritdoc />
    protected override void OnInitialize()
    {
        m_button.OnClickAsObservable().Subscribe(OnButtonClicked).AddTo(this);
    }

    private void OpenWindow()
    {
        // A click that arrives before the window manager exists does nothing.
        if (!WindowManager.Initialized)
        {
            return;
        }

        // Closing happens before opening, so the top window at that moment is the one being
        // replaced and never the shop this click opens.
        if (m_closeTopWindow)
        {
            Window lastWindow = WindowManager.Instance.GetTopWindow();
            
            if (lastWindow != null)
            {
                lastWindow.CloseWindow();
            }
        }

        ShopWindowContext context = new ShopWindowContext { ExpandOffers = m_expand };
        WindowManager.Instance.OpenWindow<MetaWindow_Shop>(context);
    }

    private void OnButtonClicked(Unit unit)
    {
        OpenWindow();
    }
}
