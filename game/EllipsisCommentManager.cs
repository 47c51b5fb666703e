/*
 * Shows a comment-cloud object while a dialog step has the configured character in front, and
 * hides it otherwise. Start waits for WindowManager and EventsManager before Initialize subscribes
 * to the dialog step and dialog end events. OnDestroy removes those subscriptions again.
 */
using System.Collections;
using System.Linq;
using AM;
using AM.WindowSystem;
using UnityEngine;
using Utils;

public class EllipsisCommentManager : MonoBehaviour
{
    [SerializeField]
    private LazyMetaObject m_character;
    
    [SerializeField] protected GameObject m_fakeCommentCloud;

    private IEnumerator Start()
    {
        yield return WindowManager.WaitUntilInitialized();
        yield return EventsManager.WaitUntilInitialized();
        
        Initialize();
    }

    protected virtual void Initialize()
    {
        EventsManager.Instance.DialogStepStart += DialogStepStart;
        EventsManager.Instance.DialogStepEnd += DialogStepEnd;
        
        EventsManager.Instance.DialogEnd += DialogEnd;
    }
    
    private void DialogEnd(DialogWindowConversation obj)
    {
        Helpers.SetActive(m_fakeCommentCloud, false);
    }

    private void DialogStepStart(DialogWindowConversation arg1, ConversationStep arg2)
    {
        // The character is matched by comparing its lazyNpc with m_character. If there is no
        // match, or the character is not in front, the cloud is hidden.
        Character dialogCharacter = arg2.m_characters.FirstOrDefault(ch => ch.lazyNpc == m_character);
        if (dialogCharacter != null && dialogCharacter.front)
        {
            Helpers.SetActive(m_fakeCommentCloud, true);
        }
        else
        {
            Helpers.SetActive(m_fakeCommentCloud, false);
        }
    }

    private void DialogStepEnd(DialogWindowConversation arg1, ConversationStep arg2)
    {
        Helpers.SetActive(m_fakeCommentCloud, false);
    }
    
    protected virtual void OnDestroy()
    {
        // Initialize only subscribes once EventsManager is initialized, so without it there are no
        // handlers to remove.
        if (EventsManager.Initialized)
        {
            EventsManager.Instance.DialogStepStart -= DialogStepStart;
            EventsManager.Instance.DialogStepEnd -= DialogStepEnd;
            
            EventsManager.Instance.DialogEnd -= DialogEnd;
        }
    }
}
