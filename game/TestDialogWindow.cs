/*
 * Opens the dialog window with the conversation assigned in the Inspector as its context.
 */
using DG.Tweening;
using AM.WindowSystem;
using MetaModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AM;

public class TestDialogWindow : MonoBehaviour
{
    public DialogWindowConversation m_conversation;

    public void ShowDialogWindow()
    {
        WindowManager.Instance.OpenWindow<MetaWindow_Dialog>(m_conversation);
    }
}
