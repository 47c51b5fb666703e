/*
 * Action that opens the name-entry window for the player's preferences with a localized title.
 * When that window closes, it reports a player name change through EventsManager.
 */
using AM;
using AM.LocaleSystem;
using AM.WindowSystem;
using MetaModel;
using UnityEngine;
using UnityEngine.EventSystems;

public class WorldActionRenamePlayer : WorldActionBase
{
    [SerializeField] private LocaleString m_renameWindowTitle;
    
    protected override void ExecuteAction()
    {
        MetaPreferences MetaPreferences = MetaPreferences.Instance;
        
        if (WindowManager.Initialized == true)
        {
            WindowManager.Instance.OpenWindow<MetaWindow_NameObject>(
                new NameObjectContext((string)m_renameWindowTitle, MetaPreferences, null, null));

            // Subscribes after the window opens; OnMetaWindowClosed removes the subscription once
            // a name window closes.
            WindowManager.Instance.WindowClosed += OnMetaWindowClosed;
        }
    }

    private void OnMetaWindowClosed(Window window)
    {
        // Windows of other types closing are ignored and leave the subscription in place.
        if (!(window is MetaWindow_NameObject))
        {
            return;
        }
        
        // The event fires only when EventsManager exists, but the handler still unsubscribes
        // either way.
        if (Singleton<EventsManager>.Initialized)
        {
            Singleton<EventsManager>.Instance.FirePlayerNameChanged();
        }
        
        WindowManager.Instance.WindowClosed -= OnMetaWindowClosed;
    }
}
