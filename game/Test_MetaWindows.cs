/*
 * Opens a set of meta windows for testing. Each method passes the matching Inspector-assigned
 * object as the window context, except the quest window, which opens without one.
 */
using AM;
using AM.WindowSystem;
using MetaModel;
using UnityEngine;

public class Test_MetaWindows : MonoBehaviour 
{
    public MetaHatchQuest m_hatchQuest;

    public MetaQuestGroup m_prizeQuestGroup;

    public MetaNPC m_dragonPresentation;

    public MetaLevelPath m_path;

    public void ShowMetaQuestWindow()
    {
        WindowManager.Instance.OpenWindow<MetaWindow_Quest>();
    }

    /// <summary>
    /// The hatch quest decides what MetaWindow_HatchEgg shows.
    /// </summary>
    public void ShowMetaWindow_HatchEgg() 
    {
        WindowManager.Instance.OpenWindow<MetaWindow_HatchEgg>(m_hatchQuest);


    }

    public void ShowMetaWindow_QuestGroupPrize() 
    {
        WindowManager.Instance.OpenWindow<MetaWindow_QuestGroupPrize>(m_prizeQuestGroup);
    }

    public void ShowMetaWindow_DragonPresentation() 
    {
        WindowManager.Instance.OpenWindow<MetaWindow_DragonPresentation>(m_dragonPresentation);
    }

    public void ShowMetaWindow_AlternativePathReward() {
        WindowManager.Instance.OpenWindow<MetaWindow_AlternativePathPrize>(m_path);
    }
}
