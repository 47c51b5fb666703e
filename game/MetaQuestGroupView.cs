/*
 * Shows a quest group: its description, progress bar, coin and other prizes, and the active quests
 * held in the MetaContainer on the same object. Each change notification updates progress, removes
 * inactive quests and adds newly active ones. When the group reports all quests finished, a
 * one-shot final effect blocks the quest window's input and, after a delay, opens the group prize
 * window. When a task leaves, the tasks below it slide up and the frame's bottom padding shrinks.
 */
using AM.AudioSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using DG.Tweening;
using MetaModel;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(MetaContainer))]
public class MetaQuestGroupView : MetaView<MetaQuestGroup>
{
    [SerializeField] private float m_finalEffectDuration = 1.0f;
    [SerializeField] private float m_taskMoveTime = 0.6f;
    [SerializeField] private Ease m_taskMoveEase = Ease.InOutSine;
    [Space(10)]
    [SerializeField] private TextMeshProUGUI m_descriptionLabel;
    [SerializeField] private SimpleProgressBar m_progressBar;
    [SerializeField] private GameObject m_finalEffect;
    [SerializeField] private AudioSample m_finalEffectSound;
    [SerializeField] private MetaContainer m_coinPrizeContainer;
    [SerializeField] private MetaContainer m_otherPrizeContainer;
    
    private MetaContainer m_questContainer;
    private bool m_firstOpen = true;
    private bool m_finalEffectStarted;
    private VerticalLayoutGroup m_frame;
    private RectTransform m_frameRectTransform;

    protected override void OnInitialize()
    {
        m_questContainer = GetComponent<MetaContainer>();
        // The event is static, so every group view hears each task leaving. MoveTasksUp filters by
        // group, and OnFinalize unsubscribes.
        MetaQuestListView.TaskWentOut += MoveTasksUp;
        LayoutElement layout = GetComponentInChildren<LayoutElement>();
        if (m_progressBar != null)
        {
            // When the bar animation finishes, completion is checked again, so the final effect
            // can start after the progress has visibly filled.
            m_progressBar.AnimationCompleted += CheckAllQuestsFinished;
        }

        m_frame = GetComponent<VerticalLayoutGroup>();
        m_frameRectTransform = m_frame.GetComponent<RectTransform>();
    }

    protected override void OnObjectChanged()
    {
        if (GetObject() == null)
        {
            return;
        }
        
        if(m_descriptionLabel != null)
            m_descriptionLabel.SetText(GetObject().Description);
        
        CheckAllQuestsFinished();
    }
    
    protected override void OnChanged()
    {
        if (GetObject() == null)
        {
            return;
        }

        // m_firstOpen is true only for the first change, so only that progress update is instant.
        SetProgress(m_firstOpen);
        RefreshQuestList();
        m_firstOpen = false;
        
        if(m_descriptionLabel != null)
            m_descriptionLabel.SetText(GetObject().Description);

        SetPrizeInfo();
    }

    private void OnEnable()
    {
        // Re-enabling the view re-arms the final effect.
        m_finalEffectStarted = false;
    }

    protected override void OnFinalize()
    {
        base.OnFinalize();
        MetaQuestListView.TaskWentOut -= MoveTasksUp;
    }

    private void SetProgress(bool instant)
    {
        if (m_progressBar == null)
        {
            return;
        }

        this.m_progressBar.SetProgress(GetObject().Progress, !instant);
    }

    private void SetPrizeInfo()
    {
        m_coinPrizeContainer.Clear();
        m_otherPrizeContainer.Clear();

        var prize = GetObject().Prize;

        if (prize == null)
        {
            return;
        }

        bool hasCoinPrize = false;

        foreach (var content in prize.Content)
        {
            var valueObject = content.ValueObject as MetaResource;
            // is special skin
            if (content.ValueObject is MetaNPCSkin)
            {
                continue;
            }

            MetaContainer container;
            // Only resource contents of type Coins go to the coin container, and every other
            // content goes to the other container. For example, coins plus an item fill both
            // containers, while an item alone hides the coin container.
            if (valueObject != null && valueObject.Type == MetaResourceType.Coins)
            {
                container = m_coinPrizeContainer;
                hasCoinPrize = true;
            }
            else
            {
                container = m_otherPrizeContainer;
            }
            
            container.Add(content);
        }

        m_coinPrizeContainer.gameObject.SetActive(hasCoinPrize);
    }

    private void CheckAllQuestsFinished()
    {
        // The flag keeps the coroutine from starting twice when both the object change and the bar
        // animation report completion.
        if (!m_finalEffectStarted && GetObject().State == MetaQuestGroup.QuestGroupState.AllQuestsFinished)
        {
            m_finalEffectStarted = true;
            StartCoroutine(FinalEffect());
        }
    }

    private IEnumerator FinalEffect()
    {
        AudioManager.PlayOnce(m_finalEffectSound);
        if(m_finalEffect)
            m_finalEffect.SetActive(true);
        MetaWindow_Quest openWindow = AM.Singleton<WindowManager>.Instance.GetOpenWindow<MetaWindow_Quest>();
        if (openWindow != null)
        {
            openWindow.BlockWindowInput();
        }

        // Input stays blocked through the delay. After that, all windows close and the prize
        // window opens for the group read after the wait.
        yield return new WaitForSeconds(m_finalEffectDuration);

        var group = GetObject();

        AM.Singleton<WindowManager>.Instance.CloseAllWindows(true);
        AM.Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_QuestGroupPrize>(group);
    }

    private void RefreshQuestList()
    {
        // The loop walks backwards so RemoveAt does not shift indices still to be visited.
        // Contents whose object is null are kept.
        for (int index = this.m_questContainer.Contents.Count - 1; index >= 0; --index)
        {
            var quest = (MetaQuest) m_questContainer.Contents[index].GetObject();
            if (quest!= null && !quest.IsActive)
            {
                this.m_questContainer.Contents.RemoveAt(index);
            }
        }
        if(GetObject()?.QuestsList != null)
        {
            // Adds each active quest that no content already holds, compared by reference, so a
            // quest is never listed twice.
            foreach (var quest in GetObject().QuestsList)
                if (quest.IsActive)
                    if ((this.m_questContainer.Contents as
                            List<MetaContext>)?.Find(view => view.GetObject() == quest) ==
                        null)
                    {
                        m_questContainer.Add(quest);
                    }
        }
    }

    private void MoveTasksUp(Transform task, MetaQuestGroup group)
    {
        LayoutElement elementToMove = task.GetComponent<LayoutElement>();
        if (group != GetObject())
            return;
        // Only siblings after the leaving task move. Each one's masks slide on local Y by the
        // task's preferred height, and views lacking either mask are skipped.
        for (int i = task.GetSiblingIndex()+1; i < this.transform.childCount; i++)
        {
            MetaQuestListView questListView = transform.GetChild(i).GetComponent<MetaQuestListView>();
            if(questListView == null || questListView.MovingMask == null || questListView.MaskHide == null)
                continue;
            questListView.MovingMask.DOLocalMoveY(elementToMove.preferredHeight, m_taskMoveTime).SetEase(m_taskMoveEase);
            questListView.MaskHide.DOLocalMoveY(elementToMove.preferredHeight, m_taskMoveTime).SetEase(m_taskMoveEase);
        }

        // The bottom padding is tweened down by the rounded task height, rebuilding the layout on
        // each step. For example, a padding of 120 and a task 45.6 high end at 74.
        DOTween.To(() => m_frame.padding.bottom, x => m_frame.padding.bottom = x, m_frame.padding.bottom - Mathf.RoundToInt(elementToMove.preferredHeight), m_taskMoveTime)
            .SetEase(m_taskMoveEase)
            .OnUpdate(()=>UpdateLayout(m_frameRectTransform));
    }

    private void UpdateLayout(RectTransform rect)
    {
        LayoutRebuilder.MarkLayoutForRebuild(rect);
    }
}
