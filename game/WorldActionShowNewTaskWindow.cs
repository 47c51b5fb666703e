/*
 * Action that shows a new-task window for a quest resolved in Start. If such a window is already
 * open, the quest is added to it as another entry.
 */
using AM;
using MetaModel;
using UnityEngine;
using MetaContext = MetaWindow_NewTask.NewTaskContext;

public class WorldActionShowNewTaskWindow : WorldActionBase
{
    [SerializeField] private LazyMetaObject m_lazyQuest;
    [SerializeField] private bool m_windowOnRightSide;
    /// <summary>
    /// Resolved in Start, so an action run before Start passes a null quest to the context.
    /// </summary>
    private MetaQuest m_metaQuest;

    public void Start()
    {
        m_metaQuest = LazyUtils.LazyUtils.GetMetaObject<MetaQuest>(m_lazyQuest);
    }

    protected override void ExecuteAction()
    {
        OpenWindow();
    }

    private void OpenWindow()
    {
        var window = AM.WindowSystem.WindowManager.Instance.GetOpenWindow<MetaWindow_NewTask>();
        MetaContext metaContext = new MetaContext(m_metaQuest, m_windowOnRightSide);

        // An open window gets the context added to its list, so several quests can share one
        // window.
        if (window != null)
        {
            window.AddContextToList(metaContext);
        }
        else
        {
            AM.WindowSystem.WindowManager.Instance.OpenWindow<MetaWindow_NewTask>(metaContext);
        }
    }
}
