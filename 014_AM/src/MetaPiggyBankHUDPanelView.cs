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

    private void OpenWindow()
    {
    }

    private void OnButtonClicked(Unit unit)
    {
        OpenWindow();
    }
}
