/*
 * Moves a highlight effect between a quest button and a play button. Start waits for the window
 * manager and quest controller singletons, takes the first child as the effect, listens for quest
 * state changes and picks a hint. It picks again on every later change. Once the stop condition
 * holds, both the effect and this object are deactivated.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class HUDPlayHint : MonoBehaviour
{
    [SerializeField] private Transform m_playHintPositionProvider;
    [SerializeField] private Transform m_questHintPositionProvider;
    [SerializeField] private ActionCondition m_stopHintingCondition;
    [SerializeField] private SlidePanel hudPanel;
    private GameObject fxObject;

    /// <summary>
    /// Object holding fx that highlight you should play level Button or should proceed with quests. 
    /// </summary>

    public IEnumerator Start()
    {
        yield return AM.Singleton<AM.WindowSystem.WindowManager>.WaitUntilInitialized();
        yield return AM.Singleton<MetaQuestsController>.WaitUntilInitialized();
        
        // With no child there is no effect to move, so the object destroys itself and never
        // subscribes.
        if (transform.childCount == 0)
        {
            Debug.LogWarning("HUDPlayHint: Missing fx object! Self-destruction");
            Destroy(gameObject);
            yield break;
        }
        
        fxObject = transform.GetChild(0).gameObject;
        AM.MetaSystem.MetaDispatcher.AddTypePropertyListener(typeof(MetaModel.MetaQuest), MetaProperties.QuestState, OnQuestStateChanged);
        DetermineNextHint();
    }

    /// <summary>
    /// Removes the quest state listener added in Start, so this object is no longer called after it
    /// is destroyed.
    /// </summary>
    public void OnDestroy()
    {
        AM.MetaSystem.MetaDispatcher.RemTypePropertyListener(typeof(MetaModel.MetaQuest), MetaProperties.QuestState, OnQuestStateChanged);
    }

    private void OnQuestStateChanged()
    {
        DetermineNextHint();
    }

    /// <summary>
    /// Check if you can play or if there is a quest available. Show fx over right element then.
    /// </summary>
    private void DetermineNextHint()
    {
        if (CheckStopHintingCondition())
        {
            StopHinting();
            return;
        }
        
        // The quest hint takes priority. It shows when any quest can be started or any quest
        // reports IsDone; only otherwise does the effect go to the play button.
        if (AM.Singleton<MetaQuestsController>.Instance.CanPlayerStartAnyQuest() || AnyQuestDoneButNotFinished())
        {
            HintQuest();
            return;
        }
        
        HintPlay();
    }

    private void HideHint()
    {
        if (fxObject != null)
        {
            fxObject.SetActive(false);
        }
    }

    private bool CheckStopHintingCondition()
    {
        return m_stopHintingCondition.GetConditionResult();
    }
    
    

    private void StopHinting()
    {
        fxObject.SetActive(false);
        gameObject.SetActive(false);
    }

    private void HintQuest()
    {
        ShowFXOnPositionImmediate(m_questHintPositionProvider.transform);
    }

    private void HintPlay()
    {
        ShowFXOnPositionImmediate(m_playHintPositionProvider.transform);
    }

    /// <summary>
    /// Moves fx under target, shows it immediately.
    /// </summary>
    private void ShowFXOnPositionImmediate(Transform targetPosition)
    {
        fxObject.SetActive(true);
        // Reparenting under the target with a zero local position puts the effect at the target's
        // origin and makes it follow that target.
        fxObject.transform.SetParent(targetPosition);
        fxObject.transform.localPosition = Vector3.zero;
    }

    private bool AnyQuestDoneButNotFinished()
    {
        return AM.Singleton<MetaQuestsController>.Instance.Quests.Any(x => x.IsDone);
    }
    
}
