/*
 * Action that opens the dialog window for the configured conversation.
 */
using AM;
using AM.WindowSystem;
using MetaModel;
using UnityEngine;

public class WorldActionInvokeConversation : WorldActionBase
{
    [SerializeField] private DialogWindowConversation m_conversation;

    protected override void ExecuteAction()
    {
        // Adds "Running" to the GameObject's name on every run, so "Npc" becomes "NpcRunning",
        // then "NpcRunningRunning".
        name += "Running";
        
        WindowManager.Instance.OpenWindow<MetaWindow_Dialog>(m_conversation);
    }
}
