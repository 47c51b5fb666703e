/*
 * Opens the piggy bank window when the HUD panel button is clicked, and ignores clicks until the
 * window manager is initialized.
 */
using AM.MetaSystem;
using AM.WindowSystem;
using DG.Tweening;
using MetaModel;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class MetaPiggyBankHUDPanelView : MetaView<MetaPiggyBank>
{
    #region Meta
    
    [SerializeField]
    private Button m_interactButton;
    
    #endregion

    protected override void OnInitialize()
    {
        // AddTo ties the click subscription to this view's lifetime, so it is disposed when the
        // view is destroyed.
        m_interactButton.OnClickAsObservable().Subscribe(OnButtonClicked).AddTo(this);
    }

    private void OpenWindow()
    {
        // Clicking before the window manager exists does nothing.
        if (!WindowManager.Initialized)
        {
            return;
        }

        WindowManager.Instance.OpenWindow<MetaWindow_PiggyBank>();
    }

    private void OnButtonClicked(Unit unit)
    {
        OpenWindow();
    }
}
