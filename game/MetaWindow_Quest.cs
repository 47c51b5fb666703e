/*
 * Lists the active quest groups plus the crystal ball ad entry in a container, or shows a
 * coming-soon label instead of the groups when the hide condition holds. Once the meta manager is
 * initialised, WindowBeforeOpen subscribes to quest group state changes so the list is rebuilt
 * whenever one changes, and OnWindowClosed removes that subscription. Opening activates the
 * container and builds the list. Closing freezes the child list views.
 */
using System.Collections;
using System.Linq;
using UnityEngine.UI;
using AM;
using AM.WindowSystem;
using AM.MetaSystem;
using UnityEngine;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Story/MetaWindow_Quest.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Story/MetaWindow_Quest.unity")]
public class MetaWindow_Quest : LandaBexWindow
{
    [SerializeField] private MetaContainer m_questGroupContainer;
    [SerializeField] private ActionCondition m_hideQuestsCondition;

    [SerializeField] private GameObject m_comingSoonLabel;

    public override IEnumerator WindowBeforeOpen()
    {
        // The base window has no steps before opening (it returns null).
        base.WindowBeforeOpen();
        yield return Singleton<MetaManager>.WaitUntilInitialized();
        MetaDispatcher.AddTypePropertyDependency(typeof(MetaModel.MetaQuestGroup), MetaProperties.QuestGroupState, OnQuestGroupStateChanged);

    }

    public override void OnWindowOpening()
    {
        base.OnWindowOpening();
        m_questGroupContainer.gameObject.SetActive(true);
        RefreshQuestList();
    }

    public override void OnWindowClosing()
    {
        MetaQuestListView.ClearNewViewCreated();
        var comps = GetComponentsInChildren<MetaQuestListView>();
        foreach (var comp in comps)
        {
            comp.FreezeView = true;
        }
    }

    public override void OnWindowClosed()
    {
        MetaDispatcher.RemTypePropertyDependency(typeof(MetaModel.MetaQuestGroup), MetaProperties.QuestGroupState, OnQuestGroupStateChanged);
    }

    void OnQuestGroupStateChanged()
    {
        RefreshQuestList();
    }

    public void RefreshQuestList()
    {
        // Quests are shown when no hide condition is set or when it evaluates to false.
        bool showQuests = m_hideQuestsCondition == null || !m_hideQuestsCondition.GetConditionResult();
        var contexts = new System.Collections.Generic.List<MetaObject>();
        if (showQuests)
        {
            m_comingSoonLabel.SetActive(false);
            contexts.AddRange(Singleton<MetaManager>.Instance.FindObjects<MetaModel.MetaQuestGroup>().Where(g => g.IsActive));
        }
        else
        {
            m_comingSoonLabel.SetActive(true);
        }

        var crystalBall = Singleton<MetaManager>.EarlyInstance.FindObjects<MetaCrystalBallAd>().FirstOrDefault();
        // The crystal ball entry goes after the quest groups, or stands alone when the groups are
        // hidden.
        contexts.Add(crystalBall);

        m_questGroupContainer.Assign(contexts);
        
        // Moves the label to the first child of its parent, ahead of any sibling views.
        m_comingSoonLabel.transform.SetAsFirstSibling();
    }

    public void BlockWindowInput()
    {
        foreach (var closeButton in CloseButtons)
            closeButton.interactable = false;
    }
}
