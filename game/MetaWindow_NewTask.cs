/*
 * Slides a task banner in from a screen edge for each queued new-task context, one at a time.
 * WindowBeforeOpen subscribes to the dialog step-end and dialog-end events and queues the first
 * context, which starts the sequence. Each banner slides in, waits until a dialog event marks it
 * ready, then slides out after a minimum display time. When the slide-out completes, the next
 * queued context is shown; if none is left, the window unsubscribes and closes.
 */
using System.Collections;
using AM;
using AM.AudioSystem;
using AM.LazySystem;
using AM.MetaSystem;
using DG.Tweening;
using MetaModel;
using TMPro;
using UnityEngine;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Story/MetaWindow_NewTask.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Story/MetaWindow_NewTask.unity")]
public class MetaWindow_NewTask : LandaBexWindow
{
    [Header("New task properties")]
    [SerializeField] private float m_hideOffsetX = 300.0f;
    [SerializeField] private float m_minDisplayDuration = 1.0f;
    [SerializeField] private float m_windowSlideTime = 1.0f;
    [SerializeField] private DG.Tweening.Ease m_slideEase = DG.Tweening.Ease.OutBack;

    [SerializeField] private LazyImage m_taskImage;
    [SerializeField] private TextMeshProUGUI m_taskName;

    [SerializeField] private RectTransform m_windowMovePart;

    [SerializeField] private AudioSample m_openingSound;
    [SerializeField] private AudioSample m_closingSound;

    /// <summary>
    /// Per-task state: dialog events set ReadyToClose and ShowWindow polls it, while ShowTimeStamp
    /// records when the slide-in finished.
    /// </summary>
    public class NewTaskContext
    {
        public readonly MetaQuest Quest;
        public readonly bool WindowOnRight;

        public bool ReadyToClose { get; set; }
        public float ShowTimeStamp { get; set; }

        public NewTaskContext(MetaQuest quest, bool windowOnRight)
        {
            Quest = quest;
            WindowOnRight = windowOnRight;
        }
    }

    /// <summary>
    /// Anchor and pivot for a right-side banner, the top-right corner (1,1); a left-side banner
    /// uses the top-left corner (0,1).
    /// </summary>
    private readonly Vector2 m_rightSide = Vector2.one;
    private readonly Vector2 m_leftSide = Vector2.up;
    private readonly System.Collections.Generic.List<NewTaskContext> m_contexts = new System.Collections.Generic.List<NewTaskContext>();

    private NewTaskContext m_newTaskContext;

    private float m_hidePosX;
    private float m_showTimestamp;

    /// <summary>
    /// Index into m_contexts of the next banner to show, so banners appear in the order they were
    /// added.
    /// </summary>
    private int m_nextContextIndex;

    public override IEnumerator WindowBeforeOpen()
    {
        m_newTaskContext = (context as NewTaskContext);

        EventsManager.Instance.DialogStepEnd += OnDialogStepEnd;
        EventsManager.Instance.DialogEnd += OnDialogEnd;
        m_nextContextIndex = 0;

        AddContextToList(m_newTaskContext);

        return base.WindowBeforeOpen();
    }

    void OnDialogEnd(DialogWindowConversation conversation)
    {
        OnDialogStepEnd(conversation, null);
    }

    private void RefreshContext(MetaQuest quest)
    {
        if (quest == null)
            return;

        if (m_taskImage != null && quest.Icon != null)
        {
            m_taskImage.sprite = quest.Icon;
        }

        Utils.Helpers.SetText(m_taskName, quest.Description);
    }

    private void HandleOnClose()
    {
        if (m_nextContextIndex >= m_contexts.Count)
        {
            EventsManager.Instance.DialogStepEnd -= OnDialogStepEnd;
            EventsManager.Instance.DialogEnd -= OnDialogEnd;
            CloseWindow();
            return;
        }
        ShowContext();
    }

    private void InstantHideWindow(bool rightSide, NewTaskContext ctx)
    {
        var v = rightSide ? m_rightSide : m_leftSide;

        var mrt = m_windowMovePart;
        mrt.anchorMax = v;
        mrt.anchorMin = v;
        mrt.pivot = v;

        // With the default offset of 300, a right-side banner is parked at x = 300 and a left-side
        // one at x = -300, outward from its anchored corner; ShowWindow then slides it to x = 0.
        m_hidePosX = (ctx.WindowOnRight ? 1 : -1) * m_hideOffsetX;
        mrt.anchoredPosition = new Vector2(m_hidePosX, 0.0f);
    }

    void OnDialogStepEnd(DialogWindowConversation conversation, ConversationStep step)
    {
        // Marks every queued context, including ones not yet shown, so later banners slide out as
        // soon as their minimum display time has passed.
        foreach (var ctx in m_contexts)
            if (ctx != null)
                ctx.ReadyToClose = true;
    }

    public void AddContextToList(NewTaskContext ctx)
    {
        if (ctx == null)
        {
            Debug.LogErrorFormat("Task context not found in window: {0}", name);
            return;
        }
        m_contexts.Add(ctx);
        // Only the first context starts the sequence; later ones wait until HandleOnClose reaches
        // them.
        if (m_contexts.Count == 1)
        {
            ShowContext();
        }
    }

    void ShowContext()
    {
        if (m_nextContextIndex >= m_contexts.Count)
        {
            HandleOnClose();
        }
        var ctx = m_contexts[m_nextContextIndex];
        ++m_nextContextIndex;
        InstantHideWindow(ctx.WindowOnRight, ctx);
        RefreshContext(ctx.Quest);
        StartCoroutine(ShowWindow(ctx));
    }

    private IEnumerator ShowWindow(NewTaskContext ctx)
    {
        AudioManager.PlayOnce(m_openingSound);
        yield return m_windowMovePart.DOAnchorPosX(0.0f, m_windowSlideTime).SetEase(m_slideEase).WaitForCompletion();
        ctx.ShowTimeStamp = Time.time;

        while (!ctx.ReadyToClose)
        {
            yield return null;
        }
        HideWindowWithAnimation(ctx);
    }

    private void HideWindowWithAnimation(NewTaskContext ctx)
    {
        // Example: with m_minDisplayDuration at 1.0 and the dialog step ending 0.4 s after the
        // slide-in finished, the slide-out is delayed by 0.6 s. If more than 1.0 s has passed, it
        // starts at once.
        float timeDiff = Time.time - ctx.ShowTimeStamp;
        float delay = timeDiff < m_minDisplayDuration ? (m_minDisplayDuration - timeDiff) : 0.0f;
        m_windowMovePart.DOAnchorPosX(m_hidePosX, m_windowSlideTime).SetEase(m_slideEase).SetDelay(delay).OnComplete(HandleOnClose);

        AudioManager.PlayOnce(m_closingSound);
    }
}
