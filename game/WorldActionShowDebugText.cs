/*
 * Action that writes the configured text to the Unity console at the chosen severity: info,
 * warning or error.
 */
using UnityEngine;

public class WorldActionShowDebugText : WorldActionBase
{
    public enum MessageType
    {
        Info,
        Warning,
        Error,
    }
    
    public MessageType m_messageType = MessageType.Info;
    public string m_messageText;
    
    protected override void ExecuteAction()
    {
        // Each enum value maps to the Debug call of the same severity.
        switch (m_messageType)
        {
            case MessageType.Info:
                Debug.Log(m_messageText);
                break;
            case MessageType.Warning:
                Debug.LogWarning(m_messageText);
                break;
            case MessageType.Error:
                Debug.LogError(m_messageText);
                break;
        }
    }
}
